/*
 * Widens the executable test so that any symbol whose root name is in the Settings namespace is
 * also accepted.
 */
namespace Zenlavik.Engine
{
  public class CompareExecutableAndSettings : CompareExecutable
  {
    public CompareExecutableAndSettings(ITypeComparer typeComparer) : base(typeComparer)
    {
    }

    public override bool IsIncluded(SymComparerItem item)
    {
      return IsIncludedExecutable(item) || IsIncludedSetting(item);
    }

    private bool IsIncludedSetting(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);
      var namespaceName = MathCommon.NameList.GetNamespaceName(rootNameID);

      return (namespaceName == "Settings");
    }
  }
}
