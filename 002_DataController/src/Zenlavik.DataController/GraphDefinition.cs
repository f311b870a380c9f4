/*
 * Turns a parsed graph expression into the settings needed to draw it. The constructor checks that
 * the root is a Graph with one argument and splits that argument into descriptors: the children of
 * a Properties node, or the node alone. It reads the size first. It then sends each descriptor, by
 * its name id, to the matching component class, keeping the valid components and collecting the
 * error messages of the rest. Finally it looks up the first title, axis label, legend, layout,
 * grid and axis descriptors. The descriptor sequence is lazy, so every lookup walks the expression
 * again.
 */
using System;
using System.Collections.Generic;
using Zenlavik.Engine;

namespace Zenlavik.DataController {
    class GraphDefinition {
        /// <summary>
        /// Set true whenever the root check passes. Rejected components do not clear it; their
        /// messages land in ErrorMessages instead.
        /// </summary>
        public bool Valid;

        // drawing elements
        public int Width;
        /// <summary>
        /// Width defaults to 600 and Height to two thirds of Width; GetSize sets both.
        /// </summary>
        public int Height;

        /// <summary>
        /// Each of these stays null when no descriptor with the matching name is present.
        /// </summary>
        public GraphTextDefinitionBase Title;
        public GraphTextDefinitionBase XAxisLabel;
        public GraphTextDefinitionBase YAxisLabel;

        public GraphLayoutDefinition Layout;
        public GraphLegendDefinition Legend;
        public GraphGridDefinition Grid;
        public GraphAxisDefinition Axis;

        /// <summary>
        /// Holds only components whose Valid was true, in the order their descriptors appear.
        /// </summary>
        public readonly List<GraphDefinitionBase> Components = new List<GraphDefinitionBase>();

        /// <summary>
        /// Gathers the messages of rejected components. ErrorMessages exposes the same list typed
        /// as a plain sequence.
        /// </summary>
        private readonly List<string> errorMessages = new List<string>();
        public IEnumerable<string> ErrorMessages => this.errorMessages;

        public GraphDefinition(MathInfo expr, ITypeComparer typeComparer) {
            // Every check below runs on the result of ClearHighlightObjects, not on expr itself.
            var leanExpr = expr.ClearHighlightObjects(false);

            // Check if its really a graph
            if (leanExpr.NameID == NamesGraph.Graph && leanExpr.ParameterCount == 1) {
                // we need to separate the given elements
                var paramList = this.GetGraphParameters(leanExpr.Parameter(1));

                // size
                this.GetSize(paramList);

                // go over the parameters and translate all valid expressions into the appropriate graph classes
                foreach (var graphExpr in paramList) {
                    // Stays null for any other name, such as Title or Width. Those descriptors are
                    // skipped here and read by the lookups further down.
                    GraphDefinitionBase graphComponentStd = null;
                    if (graphExpr.NameID == NamesGraph.Equation) {
                        graphComponentStd = new GraphEquationDefinition(graphExpr, typeComparer);
                    } else if (graphExpr.NameID == NamesGraph.Data) {
                        graphComponentStd = new GraphDataDefinition(graphExpr, typeComparer);
                    } else if (graphExpr.NameID == NamesGraph.Arrow) {
                        graphComponentStd = new GraphArrowDefinition(graphExpr, typeComparer);
                    } else if (graphExpr.NameID == NamesGraph.Text) {
                        graphComponentStd = new GraphTextDefinition(graphExpr, typeComparer);
                    } else if (graphExpr.NameID == NamesGraph.PlotPoint) {
                        graphComponentStd = new GraphPlotPointDefinition(graphExpr, typeComparer);
                    } else if (graphExpr.NameID == NamesGraph.Polygon) {
                        graphComponentStd = new GraphPolygonDefinition(graphExpr, typeComparer);
                    } else if (graphExpr.NameID == NamesGraph.HorizontalLine) {
                        // Both line kinds share one class, which tells them apart by the
                        // descriptor's own name.
                        graphComponentStd = new GraphLineDefinition(graphExpr, typeComparer);
                    } else if (graphExpr.NameID == NamesGraph.VerticalLine) {
                        graphComponentStd = new GraphLineDefinition(graphExpr, typeComparer);
                    }

                    // if we could build the graph component ...
                    if (graphComponentStd != null) {
                        // ... we check if it was valid and add it to the component list 
                        if (graphComponentStd.Valid) {
                            this.Components.Add(graphComponentStd);
                        } else {
                            // A component that was built but is not valid contributes only its
                            // messages.
                            foreach (var errorMessage in graphComponentStd.ErrorMessages) {
                                this.errorMessages.Add(errorMessage);
                            }
                        }
                    }
                }

                // now titles, labels, legend, layout
                // titles
                if (this.GetGraphDefinition(NamesGraph.Title, paramList) is MathInfo titleExpr) {
                    // GetGraphDefinition returns only the first match, so a second Title
                    // descriptor is ignored; the same holds for every lookup below.
                    this.Title = new GraphTextDefinitionBase(titleExpr, typeComparer);
                }

                // x-axis
                if (this.GetGraphDefinition(NamesGraph.XAxisLabel, paramList) is MathInfo xaxisLabelExpr) {
                    this.XAxisLabel = new GraphTextDefinitionBase(xaxisLabelExpr, typeComparer);
                }

                // y-axis
                if (this.GetGraphDefinition(NamesGraph.YAxisLabel, paramList) is MathInfo yaxisLabelExpr) {
                    this.YAxisLabel = new GraphTextDefinitionBase(yaxisLabelExpr, typeComparer);
                }

                // legend
                if (this.GetGraphDefinition(NamesGraph.Legend, paramList) is MathInfo legendExpr) {
                    this.Legend = new GraphLegendDefinition(legendExpr, typeComparer);
                }

                // layout
                if (this.GetGraphDefinition(NamesGraph.Layout, paramList) is MathInfo layoutExpr) {
                    this.Layout = new GraphLayoutDefinition(layoutExpr, typeComparer);
                }
                
                // grid
                if (this.GetGraphDefinition(NamesGraph.Grid, paramList) is MathInfo gridExpr) {
                    this.Grid = new GraphGridDefinition(gridExpr, typeComparer);
                }

                // axis
                if (this.GetGraphDefinition(NamesGraph.Axis, paramList) is MathInfo axisExpr) {
                    this.Axis = new GraphAxisDefinition(axisExpr, typeComparer);
                }

                // everything will throw exceptions anyway if there is some problem; we can get away with it
                this.Valid = true;
            }
        }

        /// <summary>
        /// A Properties node yields each of its children; any other node is yielded as a
        /// one-element sequence.
        /// </summary>
        private IEnumerable<MathInfo> GetGraphParameters(MathInfo parseExpr) {
            if (parseExpr.NameID == NamesProperties.Properties) {
                foreach (var graphDescr in parseExpr) {
                    yield return graphDescr;
                }
            } else {
                yield return parseExpr;
            }
        }

        /// <summary>
        /// Linear scan that returns the first descriptor whose name id matches, or null when none
        /// does.
        /// </summary>
        private MathInfo GetGraphDefinition(int definitionNameId, IEnumerable<MathInfo> paramList) {
            foreach (var graphDescr in paramList) {
                if (graphDescr.NameID == definitionNameId) {
                    return graphDescr;
                }
            }

            return null;
        }

        /// <summary>
        /// Width must be set before Height, because the default height is derived from the final
        /// width.
        /// </summary>
        private void GetSize(IEnumerable<MathInfo> paramList) {
            // size
            this.Width = 600;
            if (this.GetGraphDefinition(NamesProperties.Width, paramList) is MathInfo widthStd) {
                if (widthStd.ParameterCount == 1) {
                    // If the value is not an integer, GetInteger gives null and 600 is kept. A
                    // Width descriptor without exactly one argument is ignored.
                    this.Width = MathCommon.GetInteger(widthStd.Parameter(1)) ?? this.Width;
                }
            }

            // the height is set to 2 / 3 of the width if auto
            this.Height = (int) Math.Round(2.0 * this.Width / 3.0);

            // For example, width 600 gives height 400, and width 1000 gives 666.67, which rounds
            // to 667. An explicit Height replaces the derived value.
            if (this.GetGraphDefinition(NamesProperties.Height, paramList) is MathInfo heightStd) {
                if (heightStd.ParameterCount == 1) {
                    this.Height = MathCommon.GetInteger(heightStd.Parameter(1)) ?? this.Height;
                }
            }
        }
    }
}
