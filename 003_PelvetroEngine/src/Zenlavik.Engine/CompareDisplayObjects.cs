/*
 * Selects display objects by root name and parameter count: Highlight1 with two parameters,
 * Highlight with one, or Settings with two.
 */
namespace Zenlavik.Engine
{
  public class CompareDisplayObjects : ISymComparer
  {
    public bool IsIncluded(SymComparerItem item)
    {
      var rootNameID = MathCommon.RootNameID(item.NameID);

      if (rootNameID == NamesSettings.Highlight1 && item.ParameterCount == 2)
      {
        return true;
      }

      if (rootNameID == NamesSettings.Highlight && item.ParameterCount == 1)
      {
        return true;
      }

      if (rootNameID == NamesSettings.Settings && item.ParameterCount == 2)
      {
        return true;
      }

      return false;
    }
  }
}
