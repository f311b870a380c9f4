/*
 * Samples an equation of the form f(x) = expression over a range and returns the plotted point
 * series. The constructor takes a relation plus a property list, turns markers off, and reads the
 * base properties followed by the range and sample count. GetGraphData takes the single argument
 * of the left side as the variable. It steps that variable from DataMin to DataMax, substitutes
 * each value into the right side and evaluates it to a number. A non-numeric result splits the
 * curve into separate series, and problems are added to errorMessages.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ScottPlot;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphEquationDefinition : GraphDataDefinition {
        private readonly MathInfo equation;

        /// <summary>
        /// The range is cut into DataPoints intervals and both ends are sampled. With -10..10 and
        /// 200, the step is 0.1 and there are 201 samples.
        /// </summary>
        public double DataPoints = 200;
        public double DataMin = -10;
        public double DataMax = 10;

        public GraphEquationDefinition(MathInfo equExpr, ITypeComparer typeComparer) : base(typeComparer) {
            // 2 parameters: relation + properties
            if (equExpr.ParameterCount == 2) {
                this.MarkerShape = MarkerShape.none;

                var props = equExpr.Parameter(2);
                this.BuildProperties(props);

                this.equation = equExpr.Parameter(1);
            }
        }

        protected override void BuildProperties(MathInfo properties) {
            base.BuildProperties(properties);

            // The first DataMinMax argument sets the minimum and the second sets the maximum;
            // either may be given alone.
            if (this.BuildRealProperty(NamesGraph.DataMinMax, properties, 1) is double xMinHStd) {
                this.DataMin = xMinHStd;
            }

            if (this.BuildRealProperty(NamesGraph.DataMinMax, properties, 2) is double xMaxHStd) {
                this.DataMax = xMaxHStd;
            }

            // Zero or negative counts are ignored and 200 is kept; the upper bound is checked
            // later in Validate.
            if (this.BuildRealProperty(NamesGraph.DataPoints, properties, 1) is double dataPoints) {
                if (dataPoints > 0) {
                    this.DataPoints = dataPoints;
                }
            }
        }

        public override IEnumerable<GraphData> GetGraphData() {
            List<GraphData> result = new List<GraphData>();

            if (this.equation.NameID == NamesLogic.Equal && this.equation.ParameterCount == 2) {
                // Null when the left side does not have exactly one argument. In that case
                // sampling is skipped and no message is added.
                var leftSide = this.ParseLeftSide(this.equation.Parameter(1));
                var rightSide = this.equation.Parameter(2);

                //check if we can create a grapheq
                List<Point> relationList = new List<Point>();

                double increment = Math.Abs(this.DataMax - this.DataMin) / this.DataPoints;
                // The step is added repeatedly in floating point, so the last value can drift just
                // past DataMax. Allowing a thousandth of a step keeps that final sample.
                double epsilon = increment / 1000.0;

                if (leftSide != null && this.Validate()) {
                    for (double val = this.DataMin; val <= this.DataMax + epsilon; val += increment) {
                        double x_value = val;
                        // Despite its name, y_val holds the x value as a typed real. It is used
                        // both for the substitution and as the point's X coordinate.
                        MathInfo y_val = TypeInferencer.Inference(MathCommon.NewReal(x_value), this.typeComparer, null);
                        var exprIns = rightSide.ReplaceMatching(leftSide, y_val);
                        // An exception anywhere in this block drops only that sample. The current
                        // segment continues without a break.
                        try {
                            MathInfo numExpr = null;
                            // A result that is already a number skips evaluation.
                            if (this.IsNumber(exprIns)) {
                                numExpr = exprIns;
                            } else {
                                var exprEval = Evaluator.Evaluate(exprIns, this.typeComparer);
                                if (this.IsNumber(exprEval)) {
                                    numExpr = exprEval;
                                } else if (relationList.Count > 0) {
                                    result.Add(new GraphData(relationList));
                                    relationList.Clear();
                                }
                            }

                            // A value that GetReal cannot convert is plotted as 0.
                            if (y_val != null && numExpr != null) {
                                Point point = new Point {
                                    X = MathCommon.GetReal(new MathOnlyObj(y_val)) ?? 0,
                                    Y = MathCommon.GetReal(new MathOnlyObj(numExpr)) ?? 0
                                };

                                relationList.Add(point);
                            }
                        }
                        catch (Exception) {
                        }
                    }

                    // Flushes the last open segment.
                    if (relationList.Count > 0) {
                        result.Add(new GraphData(relationList));
                    }
                }
            } else {
                this.errorMessages.Add("Invalid equation. The equation should have the form f(x) = (expression containing x).");
            }

            return result;
        }

        /// <summary>
        /// Rejects a range whose maximum is not above its minimum, and a count outside (0, 10000].
        /// The first failing rule adds its message and returns false.
        /// </summary>
        private bool Validate() {
            if (this.DataMax <= this.DataMin) {
                this.errorMessages.Add("Invalid equation. The minimum for the data range must be less than the maximum.");
                return false;
            }

            if (this.DataPoints <= 0 || this.DataPoints > 10000) {
                this.errorMessages.Add("Invalid equation. The number of data points must be between 1 and 10000.");
                return false;
            }


            return true;
        }

        /// <summary>
        /// Counts as a number: a Num node with a value, a unary minus of a number, or a SciNum
        /// whose two parts are both numbers. Every other node is not a number.
        /// </summary>
        private bool IsNumber(MathInfo expr) {
            if (expr == null) {
                return false;
            }

            if (expr.NameID == NamesMath.Minus && expr.ParameterCount == 1) {
                return this.IsNumber(expr.Parameter(1));
            }

            if (expr.NameID == NamesMath.SciNum && expr.ParameterCount == 2) {
                return this.IsNumber(expr.Parameter(1)) && this.IsNumber(expr.Parameter(2));
            }

            return expr.NameID == NamesMath.Num && expr.GetValue() != null;
        }

        private MathInfo ParseLeftSide(MathInfo leftSide) {
            if (leftSide.ParameterCount != 1) {
                return null;
            }

            return leftSide.Parameter(1);
        }

    }
}
