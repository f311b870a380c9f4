/*
 * Holds shared logic for graph component definitions, which read optional settings out of a tree
 * of math expressions and turn them into plotting values. Each Build*Property helper finds a
 * property by its name id through GetGraphProperty, which searches nested lists and property
 * containers and returns the first match. The helper then converts the match. Booleans, line
 * styles and marker shapes are matched by name id, colors and text go through converters, and
 * reals and integers are evaluated with the shared type comparer. Subclasses implement
 * BuildProperties and add to errorMessages, and Valid stays true only while that list is empty.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Text;

using ScottPlot;
using ScottPlot.Plottable;

using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

using DrwColor = System.Drawing.Color;
using MedColor = System.Windows.Media.Color;
using MedColors = System.Windows.Media.Colors;

namespace Pelvetro.DataController
{
    internal abstract class GraphDefinitionBase
    {
        /// <summary>
        /// Exposes the same list that subclasses fill, so messages added later are also seen by
        /// callers that hold this sequence.
        /// </summary>
        public IEnumerable<string> ErrorMessages { get {  return errorMessages; } }

        /// <summary>
        /// Valid is derived rather than stored, so any single message added anywhere makes the
        /// whole definition invalid.
        /// </summary>
        public bool Valid {  get { return errorMessages.Count == 0; } }

        /// <summary>
        /// Only the reference is readonly; subclasses append to its contents while they parse their
        /// properties.
        /// </summary>
        protected readonly List<string> errorMessages = new List<string>();

        /// <summary>
        /// Needed only by BuildRealProperty and BuildIntegerProperty, which evaluate expressions;
        /// that is why those two are instance methods while the other helpers are static.
        /// </summary>
        protected readonly ITypeComparer typeComparer;

        public GraphDefinitionBase(ITypeComparer typeComparer)
        {
            this.typeComparer = typeComparer;
        }

        /// <summary>
        /// GraphTextDefinitionBase calls this from its constructor after it reads its own
        /// positional parameters, so the fields set here are ready once construction ends.
        /// </summary>
        protected abstract void BuildProperties(MathInfo properties);

        /// <summary>
        /// Used by GraphTextDefinitionBase as the fallback when no font-name property is given.
        /// </summary>
        protected const string defaultFontName = "Arial";

        /// <summary>
        /// Searches depth-first and returns the first match in order, so when a property appears
        /// twice the earlier one wins. For example, with paramNum 1, a FontSize(14) node whose id
        /// matches yields the node 14.
        /// </summary>
        protected static MathInfo? GetGraphProperty(int propertyNameId, MathInfo expr, int paramNum = 1)
        {
            // Requires at least paramNum parameters. With paramNum 2, a matching property that has
            // only one parameter is not taken here, and the search moves on.
            if (expr.NameID == propertyNameId && expr.ParameterCount >= paramNum)
            {
                return expr.Parameter(paramNum);
            }
            else if (IsPropertyList(expr))
            {
                // Recursion lets properties sit in lists nested to any depth.
                foreach (MathInfo e in expr)
                {
                    MathInfo? prop = GetGraphProperty(propertyNameId, e, paramNum);
                    if (prop is not null)
                    {
                        return prop;
                    }
                }
            }
            // Null means no match was found, or expr is neither the property itself nor a list of
            // properties.
            return null;
        }

        /// <summary>
        /// Compares the root name id, so any name whose root is List counts as a list, as well as
        /// the Properties container.
        /// </summary>
        private static bool IsPropertyList(MathInfo expr)
        {
            return MathCommon.RootNameID(expr.NameID) == NamesCode.List
                || expr.NameID == NamesProperties.Properties;
        }

        /// <summary>
        /// Only a bare True or False with no parameters is accepted. Anything else, such as a
        /// variable or an expression, returns null exactly as if the property were missing, so
        /// callers fall back to their own defaults.
        /// </summary>
        protected static bool? BuildBoolProperty(int propertyNameId, MathInfo properties)
        {
            MathInfo? propertyValue = GetGraphProperty(propertyNameId, properties);
            if (propertyValue is not null)
            {
                if (propertyValue.NameID == NamesLogic.True && propertyValue.ParameterCount == 0)
                {
                    return true;
                }
                else if (propertyValue.NameID == NamesLogic.False && propertyValue.ParameterCount == 0)
                {
                    return false;
                }
            }
            return null;
        }

        /// <summary>
        /// The default applies only when the property is absent; a present value is always passed
        /// to the resource converter.
        /// </summary>
        protected static MedColor? BuildColorProperty(int propertyNameId, MathInfo properties, MedColor? defaultColor = null)
        {
            MathInfo? colorValue = GetGraphProperty(propertyNameId, properties);
            if (colorValue is null)
            {
                return defaultColor;
            }
            return ResourceManager.ConvertExpressionToColor(new MathOnlyObj(colorValue));
        }

        /// <summary>
        /// Returns the text of whatever value node was found, without checking its kind.
        /// </summary>
        protected static string? BuildTextProperty(int propertyNameId, MathInfo properties, string? defaultText = null)
        {
            MathInfo? textValue = GetGraphProperty(propertyNameId, properties);
            if (textValue is null)
            {
                return defaultText;
            }
            return textValue.GetText();
        }

        /// <summary>
        /// Always returns a style: a missing property or an unknown name both give Solid.
        /// </summary>
        protected static LineStyle BuildLineStyleProperty(int propertyNameId, MathInfo properties)
        {
            MathInfo? styleValue = GetGraphProperty(propertyNameId, properties);
            if (styleValue is not null)
            {
                if (styleValue.NameID == NamesRenderingDefinition.Solid)
                {
                    return LineStyle.Solid;
                }
                else if (styleValue.NameID == NamesRenderingDefinition.Dash)
                {
                    return LineStyle.Dash;
                }
                else if (styleValue.NameID == NamesRenderingDefinition.DashDot)
                {
                    return LineStyle.DashDot;
                }
                else if (styleValue.NameID == NamesRenderingDefinition.DashDotDot)
                {
                    return LineStyle.DashDotDot;
                }
                else if (styleValue.NameID == NamesRenderingDefinition.Dot)
                {
                    return LineStyle.Dot;
                }
                else if (styleValue.NameID == NamesRenderingDefinition.Wavy)
                {
                    return LineStyle.Solid; // No support in ScottPlot
                }
            }
            return LineStyle.Solid;
        }

        /// <summary>
        /// Maps each graph marker name to the matching ScottPlot shape, with XShape mapped to eks.
        /// A missing or unknown name returns defaultShape.
        /// </summary>
        protected static MarkerShape BuildMarkerShapeProperty(int propertyNameId, MathInfo properties, MarkerShape defaultShape = MarkerShape.filledCircle)
        {
            MathInfo? styleValue = GetGraphProperty(propertyNameId, properties);
            if (styleValue is not null)
            {
                if (styleValue.NameID == NamesGraph.FilledCircle)
                {
                    return MarkerShape.filledCircle;
                }
                else if (styleValue.NameID == NamesGraph.FilledDiamond)
                {
                    return MarkerShape.filledDiamond;
                }
                else if (styleValue.NameID == NamesGraph.FilledSquare)
                {
                    return MarkerShape.filledSquare;
                }
                else if (styleValue.NameID == NamesGraph.OpenCircle)
                {
                    return MarkerShape.openCircle;
                }
                else if (styleValue.NameID == NamesGraph.OpenDiamond)
                {
                    return MarkerShape.openDiamond;
                }
                else if (styleValue.NameID == NamesGraph.OpenSquare)
                {
                    return MarkerShape.openSquare;
                }
                else if (styleValue.NameID == NamesGraph.Asterisk)
                {
                    return MarkerShape.asterisk;
                }
                else if (styleValue.NameID == NamesGraph.HashTag)
                {
                    return MarkerShape.hashTag;
                }
                else if (styleValue.NameID == NamesGraph.Cross)
                {
                    return MarkerShape.cross;
                }
                else if (styleValue.NameID == NamesGraph.XShape)
                {
                    return MarkerShape.eks;
                }
                else if (styleValue.NameID == NamesGraph.VerticalBar)
                {
                    return MarkerShape.verticalBar;
                }
                else if (styleValue.NameID == NamesGraph.TriangleDown)
                {
                    return MarkerShape.triDown;
                }
                else if (styleValue.NameID == NamesGraph.TriangleUp)
                {
                    return MarkerShape.triUp;
                }
            }
            return defaultShape;
        }

        /// <summary>
        /// Evaluates the value, so arithmetic expressions work as well as literals. Only a valid
        /// numeric result is returned. paramNum lets a property that takes several values, for
        /// example a pair, be read one position at a time.
        /// </summary>
        protected double? BuildRealProperty(int propertyNameId, MathInfo properties, int paramNum = 1)
        {
            MathInfo? propertyValue = GetGraphProperty(propertyNameId, properties, paramNum);
            if (propertyValue is not null)
            {
                EvalResult evalResult = Evaluator.EvaluateExpression(propertyValue, typeComparer);
                if (evalResult.Valid && evalResult.Status == EvaluateStatus.Numeric)
                {
                    return evalResult.Value;
                }
            }
            return null;
        }

        protected int? BuildIntegerProperty(int propertyNameId, MathInfo properties)
        {
            MathInfo? propertyValue = GetGraphProperty(propertyNameId, properties);
            if (propertyValue is not null)
            {
                EvalResult evalResult = Evaluator.EvaluateExpression(propertyValue, typeComparer);
                if (evalResult.Valid && evalResult.Status == EvaluateStatus.Numeric)
                {
                    // Math.Round uses round-half-to-even by default, so 2.5 becomes 2 and 3.5
                    // becomes 4 before the cast.
                    return (int)Math.Round(evalResult.Value);
                }
            }
            return null;
        }
    }
}
