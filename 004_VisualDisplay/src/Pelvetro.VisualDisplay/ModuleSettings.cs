/*
 * Holds a module's page margins and three horizontal position expressions (left, center and right
 * margin) placed along the top margin. The DocumentSettings constructor builds both the margins
 * and the three expressions. The parameterless one copies the resource margins and leaves the
 * expression list empty until FromXml or InitializeHorizontalPositionExpressions fills it.
 * SetDocumentSettings only moves the existing expressions to the new margins. FromXml restores
 * saved margins and expressions, or builds the defaults when no expressions were saved.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    /// <summary>
    /// The page layout of a module: its page margins and the horizontal position expressions (the left, center
    /// and right margin) that expressions and containers can be aligned to.
    /// </summary>
    public class ModuleSettings : XMLRegistered
    {
        private const string horizontalPositionXmlElement = "HorizontalPositionExpr";

        private PageMargins margins;

        public List<SymExpression> HorizontalPositionExpr { get; private set; } = new List<SymExpression>();

        /// <summary>
        /// False when the list is empty; otherwise true as soon as any one expression reports a
        /// changed position.
        /// </summary>
        public bool PositionChanged => HorizontalPositionExpr.Any(expr => expr.PositionChanged);

        public ModuleSettings()
        {
            // HorizontalPositionExpr stays the empty list here, so GetMarginByName returns null
            // until the expressions are built or loaded.
            margins = new PageMargins(ResourceManager.DocumentPageMargins);
        }

        public ModuleSettings(DocumentSettings settings)
        {
            margins = new PageMargins(settings.GetMargins(MemberType.DocumentModule));
            InitializeHorizontalPositionExpressions();
        }

        public PageMargins GetMargins()
        {
            return margins;
        }

        public void SetDocumentSettings(DocumentSettings settings)
        {
            // The expression objects are kept and only relocated, so their LoadIDs and anything
            // connected to them stay valid.
            margins = new PageMargins(settings.GetMargins(MemberType.DocumentModule));
            LocateMargins();
        }

        /// <summary>
        /// Builds the left, center and right margin expressions at the positions of the page margins.
        /// </summary>
        public void InitializeHorizontalPositionExpressions()
        {
            // Replaces the whole list; earlier expression objects are no longer part of it.
            HorizontalPositionExpr = new List<SymExpression>
            {
                new SymExpression(new MathOnlyObj(NamesHidden.LeftMargin) { new MathOnlyObj(NamesHidden.Left) }),
                new SymExpression(new MathOnlyObj(NamesHidden.CenterMargin) { new MathOnlyObj(NamesHidden.Center) }),
                new SymExpression(new MathOnlyObj(NamesHidden.RightMargin) { new MathOnlyObj(NamesHidden.Right) })
            };
            LocateMargins();
        }

        public SymExpression GetMarginByName(int marginNameId)
        {
            // Null when no expression carries that name id.
            return HorizontalPositionExpr.FirstOrDefault(expr => expr.MathExpr.NameID == marginNameId);
        }

        /// <summary>
        /// Adds the margin expressions, by the id they were saved with, to the objects that containers connect to.
        /// </summary>
        public void UpdateConnectionLookup(Dictionary<int, PositionedPaintObj> connectionLookup)
        {
            foreach (SymExpression expr in HorizontalPositionExpr)
            {
                // Expressions with a negative LoadID are skipped; an id already in the lookup is
                // overwritten.
                if (expr.LoadID >= 0) connectionLookup[expr.LoadID] = expr;
            }
        }

        private void LocateMargins()
        {
            foreach (SymExpression expr in HorizontalPositionExpr)
            {
                double x = margins.Left;
                // Example: Left 72 and PageWidth 468 give a center x of 72 + 234 = 306. Every
                // expression is anchored by its top-left corner at margins.Top.
                if (expr.MathExpr.NameID == NamesHidden.CenterMargin) x = margins.Left + margins.PageWidth / 2;
                else if (expr.MathExpr.NameID == NamesHidden.RightMargin) x = margins.PageRight;
                expr.LocateAt(x, margins.Top, DispBoxCorner.TL);
            }
        }

        public override XElement ToXml()
        {
            XElement xml = base.ToXml();
            xml.Add(margins.ToXml());
            xml.Add(XMLHelper.SerializeList(HorizontalPositionExpr, horizontalPositionXmlElement));
            return xml;
        }

        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            XElement marginsXml = XMLHelper.GetElement(nameof(PageMargins), xml);
            if (marginsXml != null)
            {
                // Built at zero and then filled from the xml; without a margins element the
                // margins from the constructor stay.
                margins = new PageMargins(0.0);
                margins.FromXml(marginsXml);
            }

            XElement positionXml = xml.Element(horizontalPositionXmlElement);
            if (positionXml != null)
            {
                // The loaded expressions are not passed through LocateMargins here.
                HorizontalPositionExpr = XMLHelper.DeserializeList<SymExpression>(positionXml);
            }
            else
            {
                // Xml without the element gets the three default expressions placed at the current
                // margins.
                InitializeHorizontalPositionExpressions();
            }
        }
    }
}
