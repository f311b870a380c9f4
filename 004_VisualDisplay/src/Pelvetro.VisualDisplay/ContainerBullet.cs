/*
 * Wraps a bullet symbol as a container format. The single parameter of a BulletFormat expression
 * becomes a SymExpression that is sized, positioned and saved alongside the content, and its width
 * sets the left padding. If the expression has the wrong shape, or the XML has no SymExpression
 * element, the bullet stays null. Sizing, positioning and padding then do nothing.
 */
using System;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
   public class ContainerBullet : XMLRegistered, IContainerFormat
   {
      private SymExpression bulletExpr; 

      public ContainerFormatting ParentObj { get; set; }
      public SymExpression DisplayExpression { get { return bulletExpr; }  }

      public bool SizeChanged { get { return bulletExpr.SizeChanged; } }

      public ContainerBullet()
      {

      }

      public ContainerBullet(MathOnlyObj formattingExpr, ContainerFormatting parentObj)
      {
         // Only a BulletFormat with exactly one parameter yields a bullet; parameters are numbered
         // from 1.
         if (formattingExpr.NameID == NamesRegions.BulletFormat && formattingExpr.ParameterCount == 1)
         {
            MathOnlyObj bulletMath = formattingExpr.Parameter(1);
            bulletExpr = new SymExpression(bulletMath);
         }
         ParentObj = parentObj;
      }

      public void CalculateSize()
      {
         bulletExpr?.CalculateSize();
      }

      public void LocateAt(double x, double y, DispBoxCorner corner)
      {
         bulletExpr?.LocateAt(x, y, corner);
      }

      public SymMargin GetPadding()
      {
         SymMargin margin = new SymMargin();

         // Left padding is the bullet width plus 6, but at least 30: a width of 10 gives 30, and a
         // width of 40 gives 46.
         if (bulletExpr is not null)
            margin.Left = Math.Max(bulletExpr.XSize + 6, 30);

         return margin;
      }

      public MathOnlyObj GetProcessExpr()
      {
         MathOnlyObj formatExpr = new (bulletExpr.MathExpr);
         MathOnlyObj result = new MathOnlyObj(NamesRegions.BulletFormat);
         result.Add(formatExpr);

         return result;
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         XElement bulletXML = XMLHelper.GetElement("SymExpression", xml);
         if (bulletXML is not null)
            bulletExpr = XMLHelper.BuildObject<SymExpression>(bulletXML);
      }

      public override XElement ToXml()
      {
         XElement xml = base.ToXml();

         if (bulletExpr is not null)
            xml.Add(bulletExpr.ToXml());
         return xml;
      }
   }
}
