/*
 * Holds a named function's ordered list of clauses and serializes it under one ClauseList element.
 * Positional editing (index, insert relative to a clause, remove) and the enumerator see every
 * clause, whereas GetClauses yields only the enabled ones, so disabled clauses stay stored and
 * saved but are skipped by GetClauses.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Zenlavik.Engine.Shared;

namespace Zenlavik.Engine
{
	public class ObjectFunction : XMLRegistered
	{
		const string clauseListXmlElement = "ClauseList";
		public MathFunctionProcessingType FunctionType;

		static public MathOnlyObj GenerateTemplate(ModuleItem definition)
		{
			// We want to generate the following:
			// Assert(MatchParameters(<definition>, []), <cursor>)
			return new MathOnlyObj(NamesCode.Assert)
			{
				MathCommon.NewAutocompleteExpression(NamesCode.MatchParameters, 
													 definition.NumberOfParameters),
				MathCommon.NewEmptyBox()
			};
		}

		/// <summary>
		/// Counts disabled clauses as well, matching the indexer and not GetClauses.
		/// </summary>
		public int Count { get { return this.clauseList.Count; } }
		public int NameID { get; set;}

		List<ObjectClause> clauseList = new List<ObjectClause>();

		public ObjectFunction() { }
		public ObjectFunction(int nameId)
		{
			this.NameID = nameId;
		}

		/// <summary>
		/// The filter is lazy, so enabling or disabling a clause between enumerations changes what
		/// callers see.
		/// </summary>
		public IEnumerable<ObjectClause> GetClauses()
		{
			return this.clauseList.Where(c => c.Enabled == true);
		}

		public override void FromXml(XElement xml)
		{
			base.FromXml(xml);

			var clauseListXml = xml.Element(clauseListXmlElement);
			this.clauseList = (clauseListXml != null) ?
				XMLHelper.DeserializeList<ObjectClause>(clauseListXml) : new List<ObjectClause>();
		}


		public override XElement ToXml()
		{
			XElement xml = base.ToXml();
			xml.Add(XMLHelper.SerializeList(this.clauseList, clauseListXmlElement));
			return xml;
		}

		#region EnumberatorVariables

		/// <summary>
		/// A public GetEnumerator lets foreach walk this object directly; it yields all clauses,
		/// disabled ones included.
		/// </summary>
		public IEnumerator<ObjectClause> GetEnumerator()
		{
			return this.clauseList.GetEnumerator();
		}

		#endregion

		#region ClauseListVariables

		public ObjectClause this[int index]
		{
			get { return this.clauseList[index]; }
		}

		public void Add(MathOnlyObj expr)
		{
			this.clauseList.Add(new ObjectClause(expr));
		}

		public void Insert(int index, ObjectClause newClause)
		{
			this.clauseList.Insert(index, newClause);
		}

		/// <summary>
		/// if (after) and (selectedClause doesn't exist), put it at the end.
		/// if (!after) and (selectedClause doesn't exist), put it at the beginning.
		/// </summary>
		/// <param name="newClause"></param>
		/// <param name="selectedClause"></param>
		/// <param name="after"></param>
		public int Insert(ObjectClause newClause, ObjectClause selectedClause, bool after)
		{
			// With clauses [A, B, C], inserting N after B puts it at index 2, giving [A, B, N, C];
			// inserting before B puts it at index 1. The index of the new clause is returned.
			if (this.clauseList.Contains(selectedClause))
			{
				int index = this.clauseList.IndexOf(selectedClause);
				if (after == true)
				{
					index++;
				}
				else
				{
					if (index < 0)
					{
						index = 0;
					}
				}
				this.clauseList.Insert(index, newClause);
				return index;
			}
			else
			{
				if (after)
				{
					this.clauseList.Add(newClause);
					return this.clauseList.Count - 1;
				}
				else
				{
					this.clauseList.Insert(0, newClause);
					return 0;
				}
			}
		}
		/// <summary>
		/// Returns the index the clause had before removal, or -1 when it was not in the list and
		/// nothing was removed.
		/// </summary>
		public int Remove(ObjectClause clause)
		{
			int index = this.clauseList.IndexOf(clause);
			this.clauseList.Remove(clause);
			return index;
		}
		#endregion

		public override string ToString()
		{
			return "MathFunction : " + MathCommon.NameList.GetName(this.NameID);
		}
	}
}
