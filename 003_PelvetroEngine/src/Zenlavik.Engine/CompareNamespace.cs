/*
 * Accepts a symbol when the namespace of its root name equals the constructor's name, compared as
 * an exact, case-sensitive string.
 */
namespace Zenlavik.Engine
{
  public class CompareNamespace : ISymComparer
  {
    private readonly string namespaceName;

    public CompareNamespace(string namespaceName)
    {
      this.namespaceName = namespaceName;
    }

    public bool IsIncluded(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);
      return MathCommon.NameList.GetNamespaceName(rootNameID) == namespaceName;
    }
  }
}
