/*
 * A format entry that joins container formatting but adds nothing visible: it has no display
 * expression, its padding is an empty margin, and positioning does nothing. Its size flag starts
 * true and is cleared by the first CalculateSize. GetProcessExpr rebuilds a bare BorderFormat
 * expression, and XML saves and restores only the base data.
 */
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
   public class ContainerBorder : XMLRegistered, IContainerFormat
   {
      public ContainerFormatting ParentObj { get; set; }
      public SymExpression DisplayExpression { get { return null; } }

      bool sizeChanged = true;
      public bool SizeChanged { get { return sizeChanged; } }

      readonly SymMargin margin = new SymMargin();

      public ContainerBorder()
      {
      }

      public ContainerBorder(MathOnlyObj formattingExpr, ContainerFormatting parentObj)
      {
         ParentObj = parentObj;
      }

      public void CalculateSize()
      {
         sizeChanged = false;
      }

      public void LocateAt(double x, double y, DispBoxCorner corner)
      {
      }

      public SymMargin GetPadding()
      {
         return margin;
      }

      public MathOnlyObj GetProcessExpr()
      {
         return new MathOnlyObj(NamesRegions.BorderFormat);
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);
      }

      public override XElement ToXml()
      {
         return base.ToXml();
      }
   }
}
