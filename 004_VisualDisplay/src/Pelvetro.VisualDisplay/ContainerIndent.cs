/*
 * Holds a fixed four-sided margin as a container format. The margin comes either from a
 * MarginFormat expression, read in the order left, right, top, bottom, or from a Margin XML
 * element. GetPadding hands that margin to ContainerFormatting, and GetProcessExpr turns it back
 * into a MarginFormat expression with the same parameter order. It draws nothing, so it has no
 * display expression and LocateAt is empty, and its size flag is cleared by the first
 * CalculateSize.
 */
using System.Globalization;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
   public class ContainerIndent : XMLRegistered, IContainerFormat
   {
      const string marginXMLName = "Margin";
      private SymMargin margin;

      public ContainerFormatting ParentObj { get; set; }
      public SymExpression DisplayExpression { get { return null; } }

      bool sizeChanged = true;
      public bool SizeChanged { get { return sizeChanged; } }

      public ContainerIndent()
      {
      }

      public ContainerIndent(MathOnlyObj marginExpr, ContainerFormatting parentObj)
      {
         // Each side defaults to 0. A side stays at zero when the expression has the wrong name or
         // parameter count, or when that side's parameter has no ValueProperty.
         int left = 0;
         int right = 0;
         int top = 0;
         int bottom = 0;

         if (marginExpr.NameID == NamesRegions.MarginFormat && marginExpr.ParameterCount == 4)
         {
            MathOnlyObj leftExpr = marginExpr.Parameter(1);
            MathOnlyObj rightExpr = marginExpr.Parameter(2);
            MathOnlyObj topExpr = marginExpr.Parameter(3);
            MathOnlyObj bottomExpr = marginExpr.Parameter(4);

            // Each side is read on its own. For example, parameters 12, x, 0, 4, where x has no
            // ValueProperty, give Left 12, Right 0, Top 0, Bottom 4.
            if (leftExpr.Properties.GetValue() is ValueProperty valueProperty)
               left = (int)valueProperty.Value;

            if (rightExpr.Properties.GetValue() is ValueProperty valueProperty1)
               right = (int)valueProperty1.Value;

            if (topExpr.Properties.GetValue() is ValueProperty valueProperty2)
               top = (int)valueProperty2.Value;

            if (bottomExpr.Properties.GetValue() is ValueProperty valueProperty3)
               bottom = (int)valueProperty3.Value;

         }
         margin = new SymMargin() { Left = left, Right = right, Top = top, Bottom = bottom };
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
         MathOnlyObj result = new MathOnlyObj(NamesRegions.MarginFormat);
         result.Add(MathCommon.NewNumber(margin.Left));
         result.Add(MathCommon.NewNumber(margin.Right));
         result.Add(MathCommon.NewNumber(margin.Top));
         result.Add(MathCommon.NewNumber(margin.Bottom));

         return result;
      }

      public override XElement ToXml()
      {
         XElement xml = base.ToXml();
         // Each side is written as an attribute of one Margin child, and FromXml reads it back by
         // the same name.
         XElement marginXML = new (marginXMLName);
         marginXML.Add(new XAttribute("Left", margin.Left));
         marginXML.Add(new XAttribute("Top", margin.Top));
         marginXML.Add(new XAttribute("Right", margin.Right));
         marginXML.Add(new XAttribute("Bottom", margin.Bottom));

         xml.Add(marginXML);
         return xml;
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         // Without a Margin element the margin is left as it was, which after the parameterless
         // constructor is null. Parsing with the invariant culture means the decimal separator
         // does not depend on the machine's locale.
         XElement marginXML = xml.Element(marginXMLName);
         if (marginXML is not null)
         {
            double left = double.Parse(marginXML.Attribute("Left").Value, CultureInfo.InvariantCulture);
            double top = double.Parse(marginXML.Attribute("Top").Value, CultureInfo.InvariantCulture);
            double right = double.Parse(marginXML.Attribute("Right").Value, CultureInfo.InvariantCulture);
            double bottom = double.Parse(marginXML.Attribute("Bottom").Value, CultureInfo.InvariantCulture);
            margin = new SymMargin() { Left = left, Right = right, Top = top, Bottom = bottom };
         }
      }
   }
}
