/*
 * Decides whether a symbol is executable: its root name is in the Code, Variables or
 * VariableArrays namespace, or one of its definitions is a function. Subclasses widen the test
 * through IsIncludedExecutable.
 */
namespace Zenlavik.Engine
{
  public class CompareExecutable : ISymComparer
  {
    private readonly ITypeComparer typeComparer;

    public CompareExecutable(ITypeComparer typeComparer)
    {
      this.typeComparer = typeComparer;
    }

    public virtual bool IsIncluded(SymComparerItem item)
    {
      return IsIncludedExecutable(item);
    }

    protected bool IsIncludedExecutable(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);
      var namespaceName = MathCommon.NameList.GetNamespaceName(rootNameID);

      if (namespaceName == "Code") return true;

      if (namespaceName == "Variables") return true;

      if (namespaceName == "VariableArrays") return true;

      // One function definition among the name's definitions is enough, and a name without a
      // definition list is excluded.
      IObjectTypeList objDefList = typeComparer.GetObjectDefinitionList(rootNameID);
      if (objDefList != null)
      {
        foreach (var objDef in objDefList.Items)
        {
          if (objDef.IsFunction) return true;
        }
      }

      return false;
    }
  }
}
