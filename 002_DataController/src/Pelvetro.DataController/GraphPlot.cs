/*
 * Renders a graph expression to a PNG image and returns it as an image math object. Graph
 * translates the expression out of the data namespace, builds it with the provider's expression
 * builder and parses the result into a GraphDefinition. When that definition is valid, BuildGraph
 * draws it with ScottPlot and the bitmap is Base64-encoded into an image-content property.
 * BuildGraph adds each component according to its concrete type, then applies axis, legend, grid
 * and layout settings, renders once so it can map pixels, and draws error messages as red text.
 * ConvertColor bridges WPF media colors to System.Drawing colors and keeps null as null.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;

using ScottPlot;
using ScottPlot.Plottable;

using Pelvetro.Engine;

using DrwColor = System.Drawing.Color;
using MedColor = System.Windows.Media.Color;


namespace Pelvetro.DataController
{
    public static class GraphPlot
    {
        public static MathInfo Graph(MathInfo expr, IObjectDataProvider dataProvider)
        {
            ITypeComparer typeComparer = dataProvider.TypeComparer;
            ExprBuilder exprBuilder = dataProvider.GetExprBuilder();
            MathContext ctx = new MathContext(dataProvider, typeComparer);
            // The comparer built here drives the translation out of the data namespace on the next
            // line, which has to happen before the expression is built.
            ISymComparer regionTranslationDefinition = new CompareExecutableAndSettingsAndRegions(typeComparer);
            expr = expr.FromDataNamespace(regionTranslationDefinition);
            // When the builder returns null, the translated but unbuilt expression is parsed
            // instead.
            MathInfo expr2 = exprBuilder.Build(expr, parentBindings: null, ctx, details: null) ?? expr;
            GraphDefinition graphDef = new GraphDefinition(expr2, typeComparer);
            // An invalid definition produces no image, and the method returns null.
            if (graphDef.Valid)
            {
                using (Bitmap bmp = BuildGraph(graphDef))
                using (MemoryStream ms = new MemoryStream())
                {
                    // The bitmap is encoded as PNG in memory and then as Base64 text, so it can be
                    // stored as a text property of the image object.
                    bmp.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                    string imageContent = Convert.ToBase64String(ms.ToArray());
                    MathOnlyObj mathObj = new MathOnlyObj(NamesText.Image);
                    MathOnlyObj mathObjProp = new MathOnlyObj(NamesProperties.ImageContent);
                    mathObjProp.Properties.SetText(imageContent);
                    mathObj.Add(mathObjProp);
                    // Type inference runs on the new Image object before it is returned, so
                    // callers receive it already typed.
                    return TypeInferencer.Inference(mathObj, typeComparer);
                }
            }
            return null;
        }

        /// <summary>
        /// The order matters here. Components are added first, then axis, legend, grid and layout
        /// settings, then one render so that pixel and coordinate conversions reflect the final
        /// limits and margins. Error text is positioned only after that render.
        /// </summary>
        private static Bitmap BuildGraph(GraphDefinition def)
        {
            Plot plt = new Plot(def.Width, def.Height);
            if (def.Title is not null)
            {
                plt.Title(def.Title.Text, true, ConvertColor(def.Title.Color), def.Title.FontSize, def.Title.FontName);
            }
            if (def.XAxisLabel is not null)
            {
                plt.XAxis.Label(def.XAxisLabel.Text, ConvertColor(def.XAxisLabel.Color), def.XAxisLabel.FontSize, null, def.XAxisLabel.FontName);
            }
            if (def.YAxisLabel is not null)
            {
                plt.YAxis.Label(def.YAxisLabel.Text, ConvertColor(def.YAxisLabel.Color), def.YAxisLabel.FontSize, null, def.YAxisLabel.FontName);
            }
            // A component whose type matches none of the branches below is skipped without any
            // message.
            foreach (GraphDefinitionBase comp in def.Components)
            {
                if (comp is GraphEquationDefinition graphDef)
                {
                    if (graphDef.Valid)
                    {
                        // The first series takes either the explicit color or ScottPlot's
                        // automatic one, and every later series from the same definition is forced
                        // to that color. For example, an equation split into three data pieces
                        // with no color draws all three in the palette color that the first piece
                        // received.
                        DrwColor? commonColor = null;
                        foreach (GraphData data in graphDef.GetGraphData())
                        {
                            ScatterPlot scatter = plt.AddScatter(data.X, data.Y);
                            DrwColor? thisColor = ConvertColor(graphDef.Color);
                            if (thisColor is not null)
                            {
                                scatter.Color = thisColor.Value;
                            }
                            if (commonColor is null)
                            {
                                commonColor = scatter.Color;
                            }
                            else
                            {
                                scatter.Color = commonColor.Value;
                            }
                            scatter.Label = graphDef.Label;
                            scatter.LineWidth = graphDef.LineWidth;
                            scatter.LineStyle = graphDef.LineStyle;
                            scatter.MarkerSize = (float)graphDef.MarkerSize;
                            scatter.MarkerShape = graphDef.MarkerShape;
                        }
                    }
                }
                else if (comp is GraphDataDefinition graphDataDef)
                {
                    if (graphDataDef.Valid)
                    {
                        // Uses the same color-sharing rule as equations, so every series of one
                        // data definition shares a single color.
                        DrwColor? commonColor = null;
                        foreach (GraphData data in graphDataDef.GetGraphData())
                        {
                            ScatterPlot scatter = plt.AddScatter(data.X, data.Y);
                            DrwColor? thisColor = ConvertColor(graphDataDef.Color);
                            if (thisColor is not null)
                            {
                                scatter.Color = thisColor.Value;
                            }
                            if (commonColor is null)
                            {
                                commonColor = scatter.Color;
                            }
                            else
                            {
                                scatter.Color = commonColor.Value;
                            }
                            scatter.Label = graphDataDef.Label;
                            scatter.LineWidth = graphDataDef.LineWidth;
                            scatter.LineStyle = graphDataDef.LineStyle;
                            scatter.MarkerSize = (float)graphDataDef.MarkerSize;
                            scatter.MarkerShape = graphDataDef.MarkerShape;
                        }
                    }
                }
                else if (comp is GraphArrowDefinition graphArrowDef)
                {
                    if (graphArrowDef.Valid)
                    {
                        // ScottPlot's arrow call takes the tip coordinates before the base
                        // coordinates.
                        ArrowCoordinated arrow = plt.AddArrow(graphArrowDef.Tip.X, graphArrowDef.Tip.Y, graphArrowDef.Base.X, graphArrowDef.Base.Y, graphArrowDef.LineWidth, ConvertColor(graphArrowDef.Color));
                        arrow.ArrowheadLength = graphArrowDef.ArrowheadLength;
                        arrow.ArrowheadWidth = graphArrowDef.ArrowheadWidth;
                        arrow.Label = graphArrowDef.Label;
                    }
                }
                else if (comp is GraphPlotPointDefinition graphPlotPointDef)
                {
                    MarkerPlot pt = plt.AddPoint(graphPlotPointDef.Position.X, graphPlotPointDef.Position.Y, ConvertColor(graphPlotPointDef.Color));
                    pt.Label = graphPlotPointDef.Label;
                    pt.MarkerSize = (float)graphPlotPointDef.MarkerSize;
                    pt.MarkerShape = graphPlotPointDef.MarkerShape;
                }
                else if (comp is GraphPolygonDefinition graphPolygonDef)
                {
                    GraphData data = graphPolygonDef.GetGraphData().First(); // There is only one
                    // The definition color is used for both the fill and the outline. When that
                    // color is null, the fill is left to ScottPlot and the outline keeps its
                    // default color.
                    Polygon polygon = plt.AddPolygon(data.X, data.Y, ConvertColor(graphPolygonDef.Color));
                    polygon.LineWidth = graphPolygonDef.LineWidth;
                    DrwColor? lineColor = ConvertColor(graphPolygonDef.Color);
                    if (lineColor is not null)
                    {
                        polygon.LineColor = lineColor.Value;
                    }
                    polygon.Label = graphPolygonDef.Label;
                }
                else if (comp is GraphTextDefinition graphTextDef)
                {
                    // Falls back to 12 points when no font size property was given.
                    float fontSize = 12.0F;
                    if (graphTextDef.FontSize is not null)
                    {
                        fontSize = graphTextDef.FontSize.Value;
                    }
                    Text text = plt.AddText(graphTextDef.Text, graphTextDef.Position.X, graphTextDef.Position.Y);
                    DrwColor? color = ConvertColor(graphTextDef.Color);
                    if (color is not null)
                    {
                        text.Color = color.Value;
                    }
                    text.FontName = graphTextDef.FontName;
                    text.FontSize = fontSize;
                }
                else if (comp is GraphLineDefinition graphLineDef)
                {
                    // HorVer is compared with true, so both false and null draw a vertical line at
                    // x equal to Position, and only true draws a horizontal line at y equal to
                    // Position.
                    if (graphLineDef.HorVer == true)
                    {
                        System.Drawing.Color? lineColor;
                        HLine line = plt.AddHorizontalLine(graphLineDef.Position);
                        lineColor = ConvertColor(graphLineDef.Color);
                        if (lineColor is not null)
                        {
                            line.Color = lineColor.Value;
                        }
                        line.LineWidth = graphLineDef.LineWidth;
                        line.LineStyle = graphLineDef.LineStyle;
                    }
                    else
                    {
                        VLine line = plt.AddVerticalLine(graphLineDef.Position);
                        System.Drawing.Color? lineColor = ConvertColor(graphLineDef.Color);
                        if (lineColor is not null)
                        {
                            line.Color = lineColor.Value;
                        }
                        line.LineWidth = graphLineDef.LineWidth;
                        line.LineStyle = graphLineDef.LineStyle;
                    }
                }
            }
            if (def.Axis is not null)
            {
                GraphAxisDefinition axis = def.Axis;
                // Axis limits come only from the axis definition; without one, ScottPlot's
                // automatic limits stay in effect.
                plt.SetAxisLimits(axis.MinX, axis.MaxX, axis.MinY, axis.MaxY);
                bool tick;
                bool minorTick;
                bool tickLabel;
                // Each tick flag defaults to shown and is overridden only by an explicit property.
                // The flags are reset before the Y axis so that the X settings do not carry over.
                tick = true;
                minorTick = true;
                tickLabel = true;
                if (axis.DisplayTicksX is not null)
                {
                    tick = axis.DisplayTicksX.Value;
                }
                if (axis.DisplayMinorTicksX is not null)
                {
                    minorTick = axis.DisplayMinorTicksX.Value;
                }
                if (axis.DisplayTickLabelsX is not null)
                {
                    tickLabel = axis.DisplayTickLabelsX.Value;
                }
                // The label offsets are applied as axis padding, and only inside this branch, so
                // they have no effect when no axis definition exists.
                if (def.Layout is not null && def.Layout.LabelXOffset is not null)
                {
                    plt.XAxis.Layout(padding: (float)def.Layout.LabelXOffset.Value);
                }
                plt.XAxis.Ticks(tick, minorTick, tickLabel);

                tick = true;
                minorTick = true;
                tickLabel = true;
                if (axis.DisplayTicksY is not null)
                {
                    tick = axis.DisplayTicksY.Value;
                }
                if (axis.DisplayMinorTicksY is not null)
                {
                    minorTick = axis.DisplayMinorTicksY.Value;
                }
                if (axis.DisplayTickLabelsY is not null)
                {
                    tickLabel = axis.DisplayTickLabelsY.Value;
                }
                if (def.Layout is not null && def.Layout.LabelYOffset is not null)
                {
                    plt.YAxis.Layout(padding: (float)def.Layout.LabelYOffset.Value);
                }
                plt.YAxis.Ticks(tick, minorTick, tickLabel);

                // Null font size or font name values are passed through as they are.
                plt.XAxis.TickLabelStyle(fontSize: (float?)axis.FontSize, fontName: axis.FontName);
                plt.YAxis.TickLabelStyle(fontSize: (float?)axis.FontSize, fontName: axis.FontName);
                if (axis.Color is not null)
                {
                    // Value cannot fail here, because axis.Color is non-null and ConvertColor maps
                    // every non-null color to a non-null color.
                    plt.XAxis.Color(ConvertColor(axis.Color).Value);
                    plt.YAxis.Color(ConvertColor(axis.Color).Value);
                }
                if (axis.LogScaleX is not null)
                {
                    plt.XAxis.MinorLogScale((bool)axis.LogScaleX);
                }
                if (axis.LogScaleY is not null)
                {
                    plt.YAxis.MinorLogScale((bool)axis.LogScaleY);
                }
            }
            if (def.Legend is not null)
            {
                GraphLegendDefinition legend = def.Legend;
                // The legend is enabled whenever a legend definition exists, and its location is
                // taken from the definition.
                ScottPlot.Renderable.Legend l = plt.Legend(enable: true, location: legend.LegendLocation);
                l.FontName = legend.FontName;
                if (legend.FontSize is not null)
                {
                    l.FontSize = (float)legend.FontSize;
                }
                DrwColor? drwColor = ConvertColor(legend.FontColor);
                if (drwColor is not null)
                {
                    l.FontColor = drwColor.Value;
                }
                if (legend.FrameColor is not null)
                {
                    l.OutlineColor = ConvertColor(legend.FrameColor).Value;
                }
                if (legend.BackgroundColor is not null)
                {
                    l.FillColor = ConvertColor(legend.BackgroundColor).Value;
                }
            }
            if (def.Grid is not null)
            {
                GraphGridDefinition grid = def.Grid;
                bool enable;
                // Each grid axis defaults to enabled. Color, line width and style are shared by
                // both axes, and null values are passed on to ScottPlot.
                enable = true;
                if (grid.EnableX is not null)
                {
                    enable = grid.EnableX.Value;
                }
                plt.XAxis.MajorGrid(enable: enable, color: ConvertColor(grid.Color), lineWidth: (float?)grid.LineWidth, lineStyle: grid.LineStyle);
                enable = true;
                if (grid.EnableY is not null)
                {
                    enable = grid.EnableY.Value;
                }
                plt.YAxis.MajorGrid(enable: enable, color: ConvertColor(grid.Color), lineWidth: (float?)grid.LineWidth, lineStyle: grid.LineStyle);
            }
            if (def.Layout is not null)
            {
                // Margins that are null are passed as null to ScottPlot's Layout.
                float? left = (float?)def.Layout.Left;
                float? top = (float?)def.Layout.Top;
                float? right = (float?)def.Layout.Right;
                float? bottom = (float?)def.Layout.Bottom;
                plt.Layout(left: left, right: right, bottom: bottom, top: top);
            }
            // Rendering fixes the axis dimensions and the pixel mapping that the error-text
            // placement below depends on.
            plt.Render();
            // The first message is placed 10 px below the top edge of the data area and 10 px to
            // the right of its left edge. If that top edge is at pixel 40, messages go at 50, 75,
            // 100 and so on.
            float valueY = plt.GetPixelY(plt.YAxis.Dims.Max) + 10;
            float x = plt.GetPixelX(plt.XAxis.Dims.Min) + 10;
            foreach (string errorMessage in def.ErrorMessages)
            {
                // The pixel position is converted back to data coordinates because AddText places
                // text in plot coordinates.
                double valueX = plt.GetCoordinateX(x);
                double yy = plt.GetCoordinateY(valueY);
                plt.AddText(errorMessage, valueX, yy).Color = ConvertColor(System.Windows.Media.Colors.Red).Value;
                valueY = valueY + 25;
            }
            Bitmap image = plt.GetBitmap(false);
            const float dpi = 96.0f;    // Use standard DPI
            image.SetResolution(dpi, dpi);  // Adjust resolution to standard DPI
            return image;
        }

        /// <summary>
        /// Copies alpha as well as red, green and blue, so transparency survives the conversion; a
        /// null input gives null.
        /// </summary>
        private static DrwColor? ConvertColor(MedColor? mediaColor)
        {
            DrwColor? result = null;
            if (mediaColor is not null)
            {
                MedColor medColor = mediaColor.Value;
                result = DrwColor.FromArgb(medColor.A, medColor.R, medColor.G, medColor.B);
            }
            return result;
        }
    }
}
