/*
 * Turns the highlighted expressions of a document module into XML and back. The XML is a list
 * element with a SourceId attribute, holding one child per expression with X and Y attributes and
 * the expression's own XML. The content constructor collects the expressions. FromXml parses the
 * text and rebuilds each expression, placing its top-left corner at the stored X and Y.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The expressions dragged out of a document module (the highlighted ones, with their places), as the drag data
    /// carries them (ToXml) and the document they are dropped on reads them back (FromXml).
    /// </summary>
    public class DraggedExpressionListClipboardData
    {
        private const string ListTag = "DraggedExpressionList";
        private const string ExpressionTag = "DraggedExpression";

        // the expressions, each located where it stood in its document
        public List<SymExpression> ExprList { get; } = new List<SymExpression>();

        // the document module content the expressions come from
        public int SourceId { get; }

        public DraggedExpressionListClipboardData(DocumentModuleContent content)
        {
            SourceId = content.ID;
            // Only highlighted MathExpressionContent items are taken; other highlighted items are
            // ignored.
            foreach (MathExpressionContent mathContent in content.GetHighlightedItems().OfType<MathExpressionContent>())
            {
                SymExpression whole = mathContent.HighlightExpression;
                // A fully highlighted expression is added as it is. A highlighted sub-expression
                // is copied into a new expression placed at the sub-expression's absolute
                // top-left. An item with a null SubExpr adds nothing.
                if (mathContent.SubExpr == whole)
                    ExprList.Add(whole);
                else if (mathContent.SubExpr != null)
                {
                    var part = new SymExpression(new MathOnlyObj(mathContent.SubExpr.MathExpr));
                    part.LocateAt(mathContent.SubExpr.AbsX, mathContent.SubExpr.AbsY, DispBoxCorner.TL);
                    ExprList.Add(part);
                }
            }
        }

        private DraggedExpressionListClipboardData(XElement xml)
        {
            // A missing SourceId attribute gives -1.
            SourceId = (int?)xml.Attribute("SourceId") ?? -1;
            foreach (XElement item in xml.Elements(ExpressionTag))
            {
                // The first child element is taken as the expression. An item with no child, or
                // one that builds to null, is skipped. A missing X or Y becomes 0.
                XElement exprXml = item.Elements().FirstOrDefault();
                MathOnlyObj mathExpr = exprXml == null ? null : XMLHelper.BuildObject<MathOnlyObj>(exprXml);
                if (mathExpr != null)
                {
                    var expr = new SymExpression(mathExpr);
                    expr.LocateAt((double?)item.Attribute("X") ?? 0, (double?)item.Attribute("Y") ?? 0, DispBoxCorner.TL);
                    ExprList.Add(expr);
                }
            }
        }

        public XElement ToXml()
        {
            var xml = new XElement(ListTag, new XAttribute("SourceId", SourceId));
            foreach (SymExpression expr in ExprList)
                xml.Add(new XElement(ExpressionTag, new XAttribute("X", expr.AbsX), new XAttribute("Y", expr.AbsY), expr.MathExpr.ToXml()));
            return xml;
        }

        public static DraggedExpressionListClipboardData FromXml(string text)
        {
            XElement xml = XElement.Parse(text);
            // Text whose root has another name gives null. Malformed text makes XElement.Parse
            // throw an XmlException.
            return xml.Name.LocalName == ListTag ? new DraggedExpressionListClipboardData(xml) : null;
        }
    }
}
