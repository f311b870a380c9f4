/*
 * Identifies a library file by an absolute location URI plus a relative file name, either of which
 * may be null. Equals and GetHashCode use both parts and compare the URI by its AbsoluteUri text.
 * FromXml and ToXml carry the two parts as the Location and FileName attributes and skip any part
 * that is null.
 */
using System;
using System.IO;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
    public class LibraryKey : XMLRegistered
    {
        public string RelativeFileName;

        public Uri LocationUri;

        public string Key
        {
            get
            {
                // The text is lowercased, so URIs that differ only in letter case give the same
                // Key.
                if (this.LocationUri != null)
                {
                    return this.LocationUri.AbsoluteUri.ToLower();
                }

                return "(none)";
            }
        }

        public string FileName
        {
            get
            {
                // Only the last path segment is returned; for example "sub/a.lib" gives "a.lib".
                if (this.RelativeFileName != null)
                {
                    return new FileInfo(this.RelativeFileName).Name;
                }

                return "(none)";
            }
        }

        public LibraryKey()
        {
        }

        public LibraryKey(Uri locationUri, string relativeFileName)
        {
            this.LocationUri = locationUri;
            this.RelativeFileName = relativeFileName;
        }

        public override int GetHashCode()
        {
            // Adds the hashes of the parts that are set, so a key with both parts null hashes to
            // 0.
            int code = 0;

            if (this.RelativeFileName != null)
            {
                code += this.RelativeFileName.GetHashCode();
            }

            if (this.LocationUri != null)
            {
                code += this.LocationUri.AbsoluteUri.GetHashCode();
            }

            return code;
        }

        public override bool Equals(object obj)
        {
            LibraryKey other = obj as LibraryKey;
            if (other != null)
            {
                if (other.RelativeFileName != this.RelativeFileName)
                {
                    return false;
                }

                // Null URIs become null strings, so two null locations compare equal and a null
                // location never equals a set one.
                var otherUri = other.LocationUri == null ? null : other.LocationUri.AbsoluteUri;
                var uri = LocationUri == null ? null : LocationUri.AbsoluteUri;
                if (uri != otherUri)
                {
                    return false;
                }

                return true;
            }

            return false;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);

            XAttribute uri = xml.Attribute("Location");
            if (uri != null)
            {
                Uri res = null;
                // Only an absolute URI is accepted; a relative or malformed Location attribute
                // leaves LocationUri unchanged.
                if (Uri.TryCreate(uri.Value, UriKind.Absolute, out res))
                {
                    this.LocationUri = res;
                }
            }

            XAttribute fileName = xml.Attribute("FileName");
            if (fileName != null)
            {
                this.RelativeFileName = fileName.Value;
            }
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            if (this.LocationUri != null)
            {
                xml.Add(new XAttribute("Location", this.LocationUri.AbsoluteUri));
            }

            if (this.RelativeFileName != null)
            {
                xml.Add(new XAttribute("FileName", this.RelativeFileName));
            }

            return xml;
        }

        public override string ToString()
        {
            // Backslashes become forward slashes; for example, relative "sub\\a.lib" with no
            // location gives "(none)/sub/a.lib".
            string relative = this.RelativeFileName != null ? this.RelativeFileName.Replace("\\", "/") : "(none)";
            string uri = this.Key;
            return uri + "/" + relative;
        }
    }
}
