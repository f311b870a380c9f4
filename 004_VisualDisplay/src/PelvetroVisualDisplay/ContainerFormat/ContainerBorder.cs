using System.Xml.Linq;
using Pelvetro.Core.Interfaces;
using Pelvetro.Engine;
using PelvetroShared;

namespace Pelvetro.VisualDisplay
{
   public class ContainerBorder : XMLRegistered, IContainerFormat
   {
      public ContainerFormatting ParentObj { get; set; }
      public PelvetroExpression DisplayExpression { get { return null; } }

      bool sizeChanged = true;
      public bool SizeChanged { get { return sizeChanged; } }

      readonly PelvetroMargin margin = new PelvetroMargin();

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

      public PelvetroMargin GetPadding()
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
