/*
 * Print-only expression content: it stores its gap above as a non-negative YOffset and regenerates
 * its display from the module settings before signalling that its visuals changed.
 */
namespace Pelvetro.WPF
{
  using Pelvetro.VisualDisplay;

  public class PrintExpressionContent : MathExpressionContent
  {
    public double YOffset;

    public PrintExpressionContent(SymExpression symExpr, double yOffset, ContentBase parentContent)
      : base(symExpr, parentContent)
    {
      YOffset = System.Math.Abs(yOffset);
    }

    internal void GenerateDisplay()
    {
      var documentSettingInfo = new DocumentSettingInfo(BuildModuleSettings());
      Generator.Update(HighlightExpression, documentSettingInfo, TypeComparer);
      VisualsChanged();
    }
  }
}
