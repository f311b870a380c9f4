/*
 * Holds a license holder's name, email and key, which it reads from and writes to an XML file
 * through XMLRegistered. It also builds form-encoded post data that pairs the key with a hardware
 * id.
 */
using Zenlavik.Engine;
using System.IO;
using System.Net.Http;
using System.Xml.Linq;
using System.Web;


namespace Zenlavik.WPF
{
    public class SymLicense : XMLRegistered
    {
        /// <summary>
        /// A missing file yields a new, empty license whose Status is Invalid. Otherwise the object
        /// is built from the file's root element.
        /// </summary>
        public static SymLicense Load(string fileName)
        {
            if (File.Exists(fileName))
            {
                return XMLHelper.BuildObject<SymLicense>(XElement.Load(fileName));
            }
            return new SymLicense();
        }

        public string FirstName = string.Empty;
        public string LastName = string.Empty;
        public string Email = string.Empty;
        public string Key = string.Empty;

        /// <summary>
        /// Neither FromXml nor ToXml reads or writes Status, so it is not saved and comes back as
        /// Invalid.
        /// </summary>
        public LicenseStatus Status = LicenseStatus.Invalid;
        public SymLicense() : base()
        {
            Key = string.Empty;
        }

        /// <summary>
        /// Each child element is optional, and a missing one leaves the field at its current value.
        /// </summary>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            var fn = xml.Element("firstname");
            if(fn != null)
            {
                FirstName = fn.Value;
            }
            var ln = xml.Element("lastname");
            if (ln != null)
            {
                LastName = ln.Value;
            }
            var em = xml.Element("email");
            if(em != null)
            {
                Email = em.Value;
            }
            var key = xml.Element("key");
            if(key != null)
            {
                Key = key.Value;
            }
        }


        /// <summary>
        /// Only non-empty fields are written. An empty field therefore produces no element and
        /// reads back as empty.
        /// </summary>
        public override XElement ToXml()
        {
            var res = base.ToXml();
            if(FirstName != null && FirstName.Length>0)
            {
                res.Add(new XElement("firstname", FirstName));
            }
            if(LastName != null && LastName.Length>0)
            {
                res.Add(new XElement("lastname", LastName));
            }
            if(Email  != null && Email.Length>0)
            {
                res.Add(new XElement("email", Email));

            }
            if(Key != null && Key.Length>0)
            {
                res.Add(new XElement("key", Key));
            }
            return res;
        }

        public bool HasKey()
        {
            return Key != null && Key.Length > 0;
        }

        public string GetPostData()
        {
            // ParseQueryString on an empty string gives an empty collection whose ToString
            // URL-encodes the pairs, as in key=...&hardwareid=....
            var buffer = HttpUtility.ParseQueryString(string.Empty);

            buffer.Add("key", Key);
            buffer.Add("hardwareid", HardwareIDGenerator.Value());

            return buffer.ToString();
            
        }

        public string GetLicenseString()
        {
            return ToXml().ToString();
        }

        /// <summary>
        /// Writes the same XML that GetLicenseString returns, which Load can read back.
        /// </summary>
        internal void Save(string fileName)
        {
             ToXml().Save(fileName);
        }
    }
}
