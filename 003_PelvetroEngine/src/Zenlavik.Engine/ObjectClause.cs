/*
 * A serializable clause of a function: one MathOnlyObj plus an enabled flag, with the flag written
 * to XML only when it is false and read as true when absent.
 */
using System;
using System.Linq;
using System.Xml.Linq;

namespace Zenlavik.Engine
{
	public class ObjectClause : XMLRegistered
	{
		/// <summary>
		/// Shared across all instances and never written to XML, so each clause gets the next
		/// number in this process, and a clause read back from XML receives a new ID.
		/// </summary>
		static int clauseID;
		public MathOnlyObj Clause;
		public int ID { get; private set; }

		public bool Enabled = true;

		public ObjectClause()
		{
			ID = clauseID++;
		}

		public ObjectClause(MathOnlyObj clause)
		{
			ID = clauseID++;
			Clause = clause;
		}

		public override void FromXml(XElement xml)
		{
			base.FromXml(xml);

			var enabledAttribute = xml.Attribute("enabled");
			Enabled = (enabledAttribute == null) ? true : Boolean.Parse(enabledAttribute.Value);

			Clause = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements().ElementAt(0));
		}

		public override XElement ToXml()
		{
			var xml = base.ToXml();
			if (!Enabled)
			{
				xml.Add(new XAttribute("enabled", (this.Enabled)));
			}
			xml.Add(this.Clause.ToXml());
			return xml;
		}

		public override string ToString()
		{
			return "ObjectClause: " + Clause.ToString();
		}
	}
}
