/*
 * Collects the autocomplete entries that share one name, together with the display state for the
 * group (DisplayType, Expanded) and the name's expression, namespace and ID. The text Name is
 * looked up once, from the name ID, when the group is constructed.
 */
using Sym.Core;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    public class AutocompleteGroup
    {
        public string Name;
        public AutocompleteDisplayType DisplayType;
        public bool Expanded;
        public bool IsFunction;
        public List<AutocompleteEntry> EntryList = [];

        public MathOnlyObj NameExpression { get; private set; }
        public string ObjectNamespace { get; private set; }
        public int NameID { get; private set; }
        public int ParameterCount
        {
            get
            {
                // Read from the first entry. First() throws InvalidOperationException when
                // EntryList is empty, so an entry must be added before this property or ToString
                // is used.
                return EntryList.First().Expression.ParameterCount;
            }
        }

        public AutocompleteGroup(int nameId, MathOnlyObj nameExpr, string objectNamespace, bool isFunction)
        {
            NameID = nameId;
            Name = MathCommon.NameList.GetName(nameId);
            NameExpression = nameExpr;
            ObjectNamespace = objectNamespace;
            IsFunction = isFunction;
        }

        public override string ToString()
        {
            return string.Format("AutocompleteGroup - {0}, {1} parameters, {2}", Name, ParameterCount, DisplayType);
        }
    }
}
