/*
 * Describes a text label placed at a point. It is built either from a three-argument descriptor
 * (text, position, properties) or directly from a string and a position.
 */
using System.Windows;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphTextDefinition : GraphTextDefinitionBase {
        public Point Position;

        public GraphTextDefinition(MathInfo textExpr, ITypeComparer typeComparer) : base(typeComparer) {
            // Reads arguments 1 to 3 without checking the argument count.
            this.Text = textExpr.Parameter(1).GetText();
            var pos = textExpr.Parameter(2);
            this.Position = this.BuildPosition(pos);
            var props = textExpr.Parameter(3);
            this.BuildProperties(props);
        }

        /// <summary>
        /// This overload sets only text and position; no properties are read.
        /// </summary>
        public GraphTextDefinition(string textStr, Point position, ITypeComparer typeComparer) : base(typeComparer) {
            this.Text = textStr;
            this.Position = position;
        }

        /// <summary>
        /// Returns (0, 0) unless the expression is a two-coordinate Point. A coordinate that cannot
        /// be converted becomes 0.
        /// </summary>
        private Point BuildPosition(MathInfo positionExpr) {
            Point position = new Point();
            if (positionExpr.NameID == NamesMath.Point && positionExpr.ParameterCount == 2) {
                position.X = MathCommon.GetReal(new MathOnlyObj(positionExpr.Parameter(1))) ?? 0;
                position.Y = MathCommon.GetReal(new MathOnlyObj(positionExpr.Parameter(2))) ?? 0;
            }

            return position;
        }
    }
}
