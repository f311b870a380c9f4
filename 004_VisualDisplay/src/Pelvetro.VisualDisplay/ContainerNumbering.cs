/*
 * Shows an automatic number in front of a container. The NumberedFormat expression is kept as
 * given. The displayed number starts as the text "1", and UpdateNumbering replaces it with an
 * AutoNumberValue expression built from what the AutoNumber object returns for that format. The
 * number's width drives the left padding. A change of number marks both the number and the owning
 * ContainerFormatting as needing a new size.
 */
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
   public class ContainerNumbering : XMLRegistered, IContainerFormat
   {
      private MathOnlyObj formattingExpr;
      private SymExpression numberExpr;

      public ContainerFormatting ParentObj { get; set; }
      public SymExpression DisplayExpression { get { return numberExpr; } }
      public bool SizeChanged { get { return numberExpr.SizeChanged; } }

      public ContainerNumbering()
      {

      }

      public ContainerNumbering(MathOnlyObj formattingExpr, ContainerFormatting parentObj)
      {
         this.formattingExpr = formattingExpr;
         ParentObj = parentObj;
         numberExpr = new SymExpression(MathCommon.NewText("1"));
      }

      public void CalculateSize()
      {
         numberExpr.CalculateSize();
      }

      public void LocateAt(double x, double y, DispBoxCorner corner)
      {
         numberExpr.LocateAt(x, y, corner);
      }

      public SymMargin GetPadding()
      {
         // Only left padding is set: a number 14 wide gives a left margin of 20.
         SymMargin margin = new () { Left = numberExpr.XSize + 6 };
         return margin;
      }

      internal bool UpdateNumbering(AutoNumber autoNumberer)
      {
         MathOnlyObj number = autoNumberer.Update(formattingExpr);

         // The current number is only compared when the display already holds an AutoNumberValue
         // with two parameters. The initial text "1" never matches, so the first update always
         // rewrites it.
         MathOnlyObj numericValue = null;
         if (numberExpr is not null && numberExpr.MathExpr.NameID == NamesRegions.AutoNumberValue && numberExpr.MathExpr.ParameterCount == 2)
            numericValue = numberExpr.MathExpr.Parameter(1);

         // Returning false tells the caller nothing changed, so no resize is triggered.
         if (numericValue is not null && numericValue.IsSameAs(number))
            return false;

         MathOnlyObj autoNumberValueExpr = new MathOnlyObj(NamesRegions.AutoNumberValue);
         autoNumberValueExpr.Add(number);
         // Parameter 2 of the format expression is carried along next to the number.
         autoNumberValueExpr.Add(formattingExpr.Parameter(2));

         MathOnlyObj otherUISetting = new MathOnlyObj(NamesSettings.RenderingName);
         otherUISetting.Add(new MathOnlyObj(NamesRender.Formatting));
         autoNumberValueExpr.Properties.Add(new SettingProperty(otherUISetting));

         // The expression is replaced in place inside the existing SymExpression. Setting
         // ParentObj.SizeChanged also flags the PaintObj above it.
         numberExpr.MathExpr.ReplaceBy(autoNumberValueExpr);
         numberExpr.SizeChanged = true;
         ParentObj.SizeChanged = true;
         return true;
      }

      public MathOnlyObj GetProcessExpr()
      {
         return new (formattingExpr);
      }

      internal MathOnlyObj GetNumberingGroup()
      {
         // Returns the first parameter of an AutoNumberGroup, but only when that group is the
         // first parameter of a two-parameter NumberedFormat. Any other shape gives null.
         if (formattingExpr.NameID == NamesRegions.NumberedFormat && formattingExpr.ParameterCount == 2)
         {
            MathOnlyObj groupExpr = formattingExpr.Parameter(1);
            if (groupExpr.NameID == NamesRegions.AutoNumberGroup && groupExpr.ParameterCount == 2)
            {
               return groupExpr.Parameter(1);
            }
         }
         return null;
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         XElement formatExprXML = XMLHelper.GetElement("MathOnlyObj", xml);
         formattingExpr = XMLHelper.BuildObject<MathOnlyObj>(formatExprXML);

         XElement numericValueXML = XMLHelper.GetElement("SymExpression", xml);
         if (numericValueXML is not null)
            numberExpr = XMLHelper.BuildObject<SymExpression>(numericValueXML);
         else
            numberExpr = new SymExpression(MathCommon.NewText("1"));
      }

      public override XElement ToXml()
      {
         XElement xml = base.ToXml();

         xml.Add(formattingExpr.ToXml());
         xml.Add(numberExpr.ToXml());

         return xml;
      }
   }
}
