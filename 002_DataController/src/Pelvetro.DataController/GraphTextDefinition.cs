/*
 * Places a text string at a point. The text, position and properties can be parsed from an
 * expression, or the text and position can be supplied directly. When parsed, the properties go to
 * the inherited BuildProperties.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    internal class GraphTextDefinition : GraphTextDefinitionBase
    {
        public System.Windows.Point Position;

        public GraphTextDefinition(MathInfo textExpr, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            // Expects the text, position and properties as parameters 1, 2 and 3, in that order.
            Text = textExpr.Parameter(1).GetText();
            var positionExpr = textExpr.Parameter(2);
            Position = BuildPosition(positionExpr);
            var propertyExpr = textExpr.Parameter(3);
            BuildProperties(propertyExpr);
        }

        /// <summary>
        /// Skips BuildProperties, so all styling keeps the base class's initial values.
        /// </summary>
        public GraphTextDefinition(string textStr, System.Windows.Point position, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            Text = textStr;
            Position = position;
        }

        /// <summary>
        /// Returns (0, 0) for anything other than a two-argument point, and sets a coordinate that
        /// cannot be resolved to 0.
        /// </summary>
        private static System.Windows.Point BuildPosition(MathInfo positionExpr)
        {
            System.Windows.Point point = new();
            if (positionExpr.NameID == NamesMath.Point && positionExpr.ParameterCount == 2)
            {
                point.X = MathCommon.GetReal(new MathOnlyObj(positionExpr.Parameter(1))) ?? 0;
                point.Y = MathCommon.GetReal(new MathOnlyObj(positionExpr.Parameter(2))) ?? 0;
            }
            return point;
        }
    }
}
