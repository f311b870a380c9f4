/*
 * Plots an equation of the form f(x) = expression by sampling x across DataMin to DataMax,
 * substituting each sample into the right side and evaluating it. The constructor reads the
 * properties first and then stores the equation, and each GetGraphData call redoes the sampling.
 * The output is split into separate series wherever the right side fails to give a number, leaving
 * gaps in the plot. Problems with the equation form, range or point count are appended to the
 * inherited errorMessages, and markers default to none so the result draws as a line.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    internal class GraphEquationDefinition : GraphDataDefinition
    {
        /// <summary>
        /// Counts intervals rather than samples: with the default range of -10 to 10 and 200, the
        /// step is 0.1 and the loop visits 201 x values.
        /// </summary>
        public double DataPoints = 200;
        public double DataMin = -10;
        public double DataMax = 10;
        /// <summary>
        /// The f(x) = ... expression, assigned only when the definition has exactly two parameters.
        /// </summary>
        readonly MathInfo equation;

        public GraphEquationDefinition(MathInfo equExpr, ITypeComparer typeComparer)
            : base(typeComparer)
        {
            if (equExpr.ParameterCount == 2)
            {
                // Set before BuildProperties so the inherited marker-shape lookup falls back to
                // none, drawing a plain line unless the properties name a shape.
                MarkerShape = ScottPlot.MarkerShape.none;
                var propertyExpr = equExpr.Parameter(2);
                BuildProperties(propertyExpr);
                equation = equExpr.Parameter(1);
            }
        }

        protected override void BuildProperties(MathInfo properties)
        {
            base.BuildProperties(properties);
            // One range property carries both bounds, with argument 1 as the minimum and argument
            // 2 as the maximum; either may be missing and keep its default.
            double? dataMin = BuildRealProperty(NamesGraph.DataMinMax, properties, 1);
            if (dataMin != null)
            {
                DataMin = dataMin.Value;
            }
            double? dataMax = BuildRealProperty(NamesGraph.DataMinMax, properties, 2);
            if (dataMax != null)
            {
                DataMax = dataMax.Value;
            }
            double? dataPoints = BuildRealProperty(NamesGraph.DataPoints, properties);
            // Zero or negative counts are ignored here and keep the current value; the upper limit
            // of 10000 is checked later in Validate.
            if (dataPoints != null && dataPoints.Value > 0)
            {
                DataPoints = dataPoints.Value;
            }
        }

        public override IEnumerable<GraphData> GetGraphData()
        {
            List<GraphData> dataList = new();
            List<System.Windows.Point> pointList = new();
            if (equation.NameID == NamesLogic.Equal && equation.ParameterCount == 2)
            {
                // Takes the single argument of the left side, e.g. x in f(x), which is then
                // replaced in the right side by each sample value.
                var leftSide = ParseLeftSide(equation.Parameter(1));
                var rightSide = equation.Parameter(2);
                double step = Math.Abs(DataMax - DataMin) / DataPoints;
                // A thousandth of a step widens the loop bound so rounding error from repeated
                // additions does not drop the final sample at DataMax.
                double smallStep = step / 1000.0;

                if (leftSide != null && Validate())
                {
                    for (double x = DataMin; x <= DataMax + smallStep; x += step)
                    {
                        // Each sample is wrapped as a typed real expression so it can replace the
                        // variable inside the right-side tree.
                        var xNumExpr = TypeInferencer.Inference(MathCommon.NewReal(x), typeComparer, null);
                        var subbedExpr = rightSide.ReplaceMatching(leftSide, xNumExpr);
                        // Any exception thrown while evaluating one sample is swallowed, so that
                        // sample is skipped without ending the current segment.
                        try
                        {
                            MathInfo? resolvedExpr = null;
                            // A right side that is already a plain number after substitution skips
                            // the evaluator.
                            if (IsNumber(subbedExpr))
                            {
                                resolvedExpr = subbedExpr;
                            }
                            else
                            {
                                var evaluatedExpr = Evaluator.Evaluate(subbedExpr, typeComparer);
                                if (IsNumber(evaluatedExpr))
                                {
                                    resolvedExpr = evaluatedExpr;
                                }
                                else
                                {
                                    // A non-numeric result closes the current segment so the line
                                    // is not drawn across the gap; further failures in a row add
                                    // nothing because the list is already empty.
                                    if (pointList.Count > 0)
                                    {
                                        dataList.Add(new GraphData(pointList));
                                        pointList.Clear();
                                    }
                                }
                            }
                            if (xNumExpr != null && resolvedExpr != null)
                            {
                                System.Windows.Point point = new()
                                {
                                    X = MathCommon.GetReal(new MathOnlyObj(xNumExpr)) ?? 0,
                                    Y = MathCommon.GetReal(new MathOnlyObj(resolvedExpr)) ?? 0
                                };
                                pointList.Add(point);
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                    // Flushes the last segment. The list comes back empty when every sample
                    // failed, when the left side has no single argument, or when Validate rejected
                    // the settings.
                    if (pointList.Count > 0)
                    {
                        dataList.Add(new GraphData(pointList));
                    }
                }
            }
            else
            {
                errorMessages.Add("Invalid equation. The equation should have the form f(x) = (expression containing x).");
            }
            return dataList;
        }

        /// <summary>
        /// Rejects an empty or reversed range, and any point count that is not positive or exceeds
        /// 10000. It adds one message and stops at the first failure.
        /// </summary>
        private bool Validate()
        {
            if (DataMax <= DataMin)
            {
                errorMessages.Add("Invalid equation. The minimum for the data range must be less than the maximum.");
                return false;
            }
            if (DataPoints <= 0 || DataPoints > 10000)
            {
                errorMessages.Add("Invalid equation. The number of data points must be between 1 and 10000.");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Treats as a number a Num holding a value, a unary minus wrapping a number, or a SciNum
        /// whose two parts are both numbers. An expression that still contains a variable or an
        /// unevaluated operation fails.
        /// </summary>
        private static bool IsNumber(MathInfo? expr)
        {
            if (expr == null)
            {
                return false;
            }
            if (expr.NameID == NamesMath.Minus && expr.ParameterCount == 1)
            {
                return IsNumber(expr.Parameter(1));
            }
            if (expr.NameID == NamesMath.SciNum && expr.ParameterCount == 2)
            {
                return IsNumber(expr.Parameter(1)) && IsNumber(expr.Parameter(2));
            }
            return expr.NameID == NamesMath.Num && expr.GetValue() != null;
        }

        /// <summary>
        /// Returns null unless the left side has exactly one argument; GetGraphData then plots
        /// nothing and adds no error message.
        /// </summary>
        private static MathInfo? ParseLeftSide(MathInfo leftSide)
        {
            if (leftSide.ParameterCount != 1)
            {
                return null;
            }
            return leftSide.Parameter(1);
        }
    }
}
