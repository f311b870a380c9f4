/*
 * Gathers the autocomplete entries that share one name, together with the name's identifier and
 * text, its namespace, and display and expansion flags.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
  public class AutocompleteGroup
  {
    public List<AutocompleteEntry> EntryList = new List<AutocompleteEntry>();

    public AutocompleteGroup(int nameId, MathOnlyObj nameExpr, string objectNamespace, bool isFunction)
    {
      NameID = nameId;
      Name = MathCommon.NameList.GetName(nameId);
      NameExpression = nameExpr;
      ObjectNamespace = objectNamespace;
      IsFunction = isFunction;
    }

    public MathOnlyObj NameExpression
    {
      get; private set;
    }

    public string ObjectNamespace { get; private set; }

    public int NameID { get; private set; }

    public string Name;

    /// <summary>
    /// Reads the first entry's parameter count, so the group needs at least one entry before this
    /// or ToString is used, because First throws on an empty list.
    /// </summary>
    public int ParameterCount { get => EntryList.First().Expression.ParameterCount; }

    public AutocompleteDisplayType DisplayType;

    public bool Expanded;

    public bool IsFunction;

    public override string ToString()
    {
      return string.Format("AutocompleteGroup - {0}, {1} parameters, {2}",
          Name, ParameterCount, DisplayType);
    }
  }
}
