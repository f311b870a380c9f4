/*
 * Wraps a symbol's name and parameter count for comparer tests and for use as a hash key; the
 * namespace is kept only for display in ToString.
 */
namespace Zenlavik.Engine
{
  /// <summary>
  /// Store the <see cref="MathOnlyObj.NameID"/> and <see cref="MathOnlyObj.ParameterCount"/>
  /// of a <see cref="MathOnlyObj"/> or a <see cref="MathInfo"/>
  /// </summary>
  public class SymComparerItem
  {
    public SymComparerItem(MathOnlyObj expr)
    {
      NameID = expr.NameID;
      ParameterCount = expr.ParameterCount;
      NamespaceName = expr.MemberNamespace;
    }

    public SymComparerItem(MathInfo expr)
    {
      NameID = expr.NameID;
      ParameterCount = expr.ParameterCount;
      NamespaceName = expr.Namespace;
    }

    public int NameID { get; private set; }
    public int ParameterCount { get; private set; }
    public string NamespaceName { get; private set; }

    /// <summary>
    /// Equality ignores the namespace, so items with the same name and parameter count are equal
    /// even when they come from different namespaces. The hash mixes the same two fields: for
    /// example, name 5 with 2 parameters gives 5 + 2274234 = 2274239.
    /// </summary>
    public override int GetHashCode()
    {
      return NameID + 1137117 * ParameterCount;
    }

    public override bool Equals(object obj)
    {
      var item = obj as SymComparerItem;
      return item != null && NameID == item.NameID && ParameterCount == item.ParameterCount;
    }

    public override string ToString()
    {
      string name = MathCommon.NameList.GetName(NameID);
      return base.ToString() + $" ({NamespaceName}.{name}, {ParameterCount})";
    }
  }
}
