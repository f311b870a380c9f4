/*
 * Parses a whole graph expression into what drawing needs: a size, a list of drawable components,
 * and optional title, axis-label, legend, layout, grid and axis settings. The constructor accepts
 * only a graph head with one parameter, flattens that parameter into entries, and scans them
 * several times: once for size, once to build components, and once for each optional setting.
 * Components that fail validation are left out, and their messages are gathered into ErrorMessages
 * instead. Valid becomes true for any well-formed graph head, even when some components were
 * rejected.
 */
using Pelvetro.Engine;
using ScottPlot;
using System;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    internal class GraphDefinition
    {
        /// <summary>
        /// Stays false when the expression is not a one-parameter graph; every other field then
        /// keeps its default and Components stays empty.
        /// </summary>
        public bool Valid = false;
        public int Width;
        public int Height;
        public GraphTextDefinitionBase? Title;
        public GraphTextDefinitionBase? XAxisLabel;
        public GraphTextDefinitionBase? YAxisLabel;
        public GraphLayoutDefinition? Layout;
        public GraphLegendDefinition? Legend;
        public GraphGridDefinition? Grid;
        public GraphAxisDefinition? Axis;
        private readonly List<string> errorMessages = new();
        public IEnumerable<string> ErrorMessages { get { return errorMessages; } }
        public readonly List<GraphDefinitionBase> Components =  new ();

        public GraphDefinition(MathInfo expr, ITypeComparer typeComparer)
        {
            var parseExpr = expr.ClearHighlightObjects(false);
            if (parseExpr.NameID == NamesGraph.Graph && parseExpr.ParameterCount == 1)
            {
                // paramList is a lazy iterator, so each later pass (GetSize, the component loop,
                // every GetGraphDefinition call) walks parseExpr again instead of a stored list.
                var paramList = GetGraphParameters(parseExpr.Parameter(1));
                GetSize(paramList);

                foreach (var subExpr in paramList)
                {
                    GraphDefinitionBase? component = null;
                    // Entries are matched by head; any other head, including the title, label,
                    // legend, layout, grid and axis entries handled below, yields no component
                    // here.
                    if (subExpr.NameID == NamesGraph.Equation)
                    {
                        component = new GraphEquationDefinition(subExpr, typeComparer);
                    }
                    else if (subExpr.NameID == NamesGraph.Data)
                    {
                        component = new GraphDataDefinition(subExpr, typeComparer);
                    }
                    else if (subExpr.NameID == NamesGraph.Arrow)
                    {
                        component = new GraphArrowDefinition(subExpr, typeComparer);
                    }
                    else if (subExpr.NameID == NamesGraph.Text)
                    {
                        component = new GraphTextDefinition(subExpr, typeComparer);
                    }
                    else if (subExpr.NameID == NamesGraph.PlotPoint)
                    {
                        component = new GraphPlotPointDefinition(subExpr, typeComparer);
                    }
                    else if (subExpr.NameID == NamesGraph.Polygon)
                    {
                        component = new GraphPolygonDefinition(subExpr, typeComparer);
                    }
                    else if (subExpr.NameID == NamesGraph.HorizontalLine)
                    {
                        component = new GraphLineDefinition(subExpr, typeComparer);
                    }
                    else if (subExpr.NameID == NamesGraph.VerticalLine)
                    {
                        component = new GraphLineDefinition(subExpr, typeComparer);
                    }

                    // A rejected component is dropped from Components and only its messages are
                    // kept; it does not make the graph invalid.
                    if (component != null)
                    {
                        if (component.Valid)
                        {
                            Components.Add(component);
                        }
                        else
                        {
                            foreach (string message in component.ErrorMessages)
                            {
                                errorMessages.Add(message);
                            }
                        }
                    }
                }

                // Each optional setting comes from the first entry with its head, so any later
                // duplicate is ignored.
                MathInfo? title = GetGraphDefinition(NamesGraph.Title, paramList);
                if (title != null)
                {
                    Title = new GraphTextDefinitionBase(title, typeComparer);
                }

                MathInfo? xLabel = GetGraphDefinition(NamesGraph.XAxisLabel, paramList);
                if (xLabel != null)
                {
                    XAxisLabel = new GraphTextDefinitionBase(xLabel, typeComparer);
                }

                MathInfo? yLabel = GetGraphDefinition(NamesGraph.YAxisLabel, paramList);
                if (yLabel != null)
                {
                    YAxisLabel = new GraphTextDefinitionBase(yLabel, typeComparer);
                }

                MathInfo? legend = GetGraphDefinition(NamesGraph.Legend, paramList);
                if (legend != null)
                {
                    Legend = new GraphLegendDefinition(legend, typeComparer);
                }

                MathInfo? layout = GetGraphDefinition(NamesGraph.Layout, paramList);
                if (layout != null)
                {
                    Layout = new GraphLayoutDefinition(layout, typeComparer);
                }

                MathInfo? grid = GetGraphDefinition(NamesGraph.Grid, paramList);
                if (grid != null)
                {
                    Grid = new GraphGridDefinition(grid, typeComparer);
                }

                MathInfo? axis = GetGraphDefinition(NamesGraph.Axis, paramList);
                if (axis != null)
                {
                    Axis = new GraphAxisDefinition(axis, typeComparer);
                }

                Valid = true;
            }
        }

        /// <summary>
        /// Flattens the graph's single parameter: a properties list yields each of its children in
        /// order, and anything else yields itself, so one bare entry is handled like a one-element
        /// list.
        /// </summary>
        private static IEnumerable<MathInfo> GetGraphParameters(MathInfo parseExpr)
        {
            if (parseExpr.NameID == NamesProperties.Properties)
            {
                foreach (MathInfo paramExpr in parseExpr)
                {
                    yield return paramExpr;
                }
            }
            else
            {
                yield return parseExpr;
            }
        }

        /// <summary>
        /// Linear search that returns the first entry whose head matches, or null when none does.
        /// </summary>
        private static MathInfo? GetGraphDefinition(int definitionNameId, IEnumerable<MathInfo> paramList)
        {
            foreach (var paramExpr in paramList)
            {
                if (paramExpr.NameID == definitionNameId)
                {
                    return paramExpr;
                }
            }
            return null;
        }

        /// <summary>
        /// Width defaults to 600, and height follows from width at a 3:2 ratio unless given: no
        /// size entries give 600×400, width 900 alone gives 900×600, and width 601 gives 400.67,
        /// rounded to 401.
        /// </summary>
        private void GetSize(IEnumerable<MathInfo> paramList)
        {
            Width = 600;
            const int ratioWidth = 3;
            const int ratioHeight = 2;
            const double diagRatio = ratioHeight / (double)ratioWidth;
            MathInfo? widthExpr = GetGraphDefinition(NamesProperties.Width, paramList);
            if (widthExpr != null && widthExpr.ParameterCount == 1)
            {
                // A width whose value GetInteger returns as null keeps 600, and a width entry with
                // other than one parameter is ignored.
                Width = MathCommon.GetInteger(widthExpr.Parameter(1)) ?? Width;
            }
            // Height is derived only after width is settled, so an explicit width also scales the
            // default height; an explicit height then replaces it without touching width.
            Height = (int)Math.Round(diagRatio * Width);
            MathInfo? heightExpr = GetGraphDefinition(NamesProperties.Height, paramList);
            if (heightExpr != null && heightExpr.ParameterCount == 1)
            {
                Height = MathCommon.GetInteger(heightExpr.Parameter(1)) ?? Height;
            }
        }
    }
}
