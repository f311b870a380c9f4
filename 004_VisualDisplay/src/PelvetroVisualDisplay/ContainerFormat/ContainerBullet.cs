using System;
using System.Xml.Linq;
using Pelvetro.Core.Interfaces;
using Pelvetro.Engine;
using PelvetroShared;

namespace Pelvetro.VisualDisplay
{
   public class ContainerBullet : XMLRegistered, IContainerFormat
   {
      private PelvetroExpression bulletExpr; 

      public ContainerFormatting ParentObj { get; set; }
      public PelvetroExpression DisplayExpression { get { return bulletExpr; }  }

      public bool SizeChanged { get { return bulletExpr.SizeChanged; } }

      public ContainerBullet()
      {

      }

      public ContainerBullet(MathOnlyObj formattingExpr, ContainerFormatting parentObj)
      {
         if (formattingExpr.NameID == NamesRegions.BulletFormat && formattingExpr.ParameterCount == 1)
         {
            MathOnlyObj bulletMath = formattingExpr.Parameter(1);
            bulletExpr = new PelvetroExpression(bulletMath);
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

      public PelvetroMargin GetPadding()
      {
         PelvetroMargin margin = new PelvetroMargin();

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

         XElement bulletXML = XMLHelper.GetElement("PelvetroExpression", xml);
         if (bulletXML is not null)
            bulletExpr = XMLHelper.BuildObject<PelvetroExpression>(bulletXML);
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
