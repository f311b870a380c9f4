/*
 * A base drawing surface that turns a tree of display objects into drawing commands. Each instance
 * holds one display object and a transform group that scales first and then translates. The render
 * methods walk the object's children, dispatch each by type, and convert absolute positions to
 * local units by subtracting this object's absolute position and dividing by the current scale.
 * Children whose scale differs from this surface are wrapped in new ScaledVisual children instead
 * of being drawn here, so subclasses that redraw must first clear Children. Disconnect detaches
 * the visual from a connector parent and drops its object and transform.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Zenlavik.Engine;

namespace Zenlavik.VisualDisplay;

public abstract class SymVisualBase : DrawingVisual
{
    /// <summary>
    /// A process-wide counter, so IDs increase in order of creation starting at 0.
    /// </summary>
    private static int nextId;
    /// <summary>
    /// Shared with subclasses: UpdatePosition writes into these two transforms, and every render
    /// method divides by scale to draw in pre-scale units.
    /// </summary>
    protected TranslateTransform translate;
    protected ScaleTransform     scale;
    public    int                ID;

    /// <summary>
    /// This is raised only through OnChangeInvoke.
    /// </summary>
    public event ChangeEventHandler OnChange;

    /// <summary>
    /// This is null after Disconnect; renderers that can run afterwards check it before drawing.
    /// </summary>
    protected VisualPaintObj displayObject;

    public SymVisualBase(VisualPaintObj displayObject)
    {
        this.displayObject = displayObject;
        // The display object must be assigned before InitializeTransform, which reads its top-left
        // corner.
        ID                 = nextId++;

        InitializeTransform();
    }

    protected void OnChangeInvoke()
    {
        OnChange?.Invoke();
    }

    /// <summary>
    /// This only swaps the object; the transform and the drawing stay as they were until the next
    /// position update and render.
    /// </summary>
    public virtual void UpdateDisplayObject(VisualPaintObj displayObject)
    {
        this.displayObject = displayObject;
    }

    protected abstract void Render();

    public Rect GetDispRect()
    {
        return displayObject.GetDispRect();
    }

    /// <summary>
    /// The visual removes itself only if its parent implements IVisualConnector. Clearing the
    /// object and the transform then stops later renders from drawing stale content.
    /// </summary>
    public void Disconnect()
    {
        if(Parent is IVisualConnector connector) connector.RemoveVisual(this);
        displayObject = null;
        Transform     = null;
    }

    /// <summary>
    /// Transform children apply in order, so local points are scaled first and then moved, and the
    /// translation is never scaled. Without a display object the translation starts at 0,0.
    /// </summary>
    protected void InitializeTransform()
    {
        var group = new TransformGroup();

        translate = displayObject != null
                        ? new TranslateTransform(displayObject.GetCornerX(DispBoxCorner.TL),
                                                 displayObject.GetCornerY(DispBoxCorner.TL))
                        : new TranslateTransform();
        scale = new ScaleTransform(1, 1);

        group.Children.Add(scale);
        group.Children.Add(translate);
        Transform = group;
    }

    /// <summary>
    /// Each child is handled by the first test it passes. Parameters recurse into their own
    /// expression, groups are passed on whatever their scale, children at this surface's scale are
    /// drawn here, and any other child gets its own ScaledVisual.
    /// </summary>
    protected void RenderMathObj(DrawingContext dc, MathObj expr)
    {
        foreach(var child in expr.Group)
        {
            if(child is ParamDispObj)
            {
                // Parameter special case
                RenderParameter(dc, child);
            }
            else if(child is MathGroupObj)
            {
                // Group special case currently just passes through.  
                RenderChild(dc, child);
            }
            else if(child.MatchesScale(scale))
            {
                RenderChild(dc, child);
            }
            else
            {
                // Instead of rendering this as child on current surface
                // children may match current surface's scale, create a new
                // visual which will adjust scale.
                RenderScaledChild(child);
            }
        }
    }

    /// <summary>
    /// The offset is the child's absolute position minus this object's position; for example, child
    /// AbsX 120 and object AbsX 100 give 20.
    /// </summary>
    protected void RenderScaledChild(MathDispObj childObj)
    {
        double xOffset      = childObj.AbsX - displayObject.AbsX;
        double yOffset      = childObj.AbsY - displayObject.AbsY;
        var    scaledVisual = new ScaledVisual(xOffset, yOffset, childObj);

        Children.Add(scaledVisual);
    }

    /// <summary>
    /// A type dispatch where the first match wins. Text, name and value objects all share
    /// RenderText, and a child of any other type draws nothing.
    /// </summary>
    protected void RenderChild(DrawingContext dc, VisualPaintObj child)
    {
        if(child is MathGroupObj groupObj)
        {
            RenderGroup(dc, groupObj);
            return;
        }
            
        if(child is SymLineObj lineObj)
        {
            RenderLine(dc, lineObj);
            return;
        }
            
        if(child is SymStrObj symStrObj)
        {
            RenderSymbol(dc, symStrObj);
            return;
        }
            
        if(child is TextDispObj textObj)
        {
            RenderText(dc, textObj);
            return;
        }
            
        if(child is NameDispObj nameObj)
        {
            RenderText(dc, nameObj);
            return;
        }
            
        if(child is ValueDispObj valueObj)
        {
            RenderText(dc, valueObj);
            return;
        }
            
        if(child is ImageDispObj imageObj)
        {
            RenderImage(dc, imageObj);
            return;
        }

        if(child is GridDispObj gridObj)
        {
            RenderGrid(dc, gridObj);
            return;
        }

        if(child is ParagraphDispObj paragraphObj)
        {
            RenderParagraph(dc, paragraphObj);
        }
    }

    /// <summary>
    /// Grid lines are stored relative to the grid's parent, so each end point is shifted by the
    /// parent's position minus this object's position. Parameters are drawn after the lines so that
    /// they appear on top.
    /// </summary>
    protected void RenderGrid(DrawingContext dc, GridDispObj gridObj)
    {
        double xOffset = gridObj.ParentObj.AbsX - displayObject.AbsX;
        double yOffset = gridObj.ParentObj.AbsY - displayObject.AbsY;

        foreach(var gridline in gridObj.Lines)
        {
            var pt1 = gridline.GetStartPoint();
            var pt2 = gridline.GetEndPoint();

            pt1.X += xOffset;
            pt1.Y += yOffset;
            pt2.X += xOffset;
            pt2.Y += yOffset;

            ResourceManager.DrawLine(dc, pt1, pt2, gridline);
        }

        foreach(var param in gridObj.Parameters)
        {
            // Render parameters as special text parameter.
            RenderParameter(dc, param);
        }
    }

    /// <summary>
    /// The image is placed at its stored position and size without any offset; a null image draws
    /// nothing.
    /// </summary>
    protected virtual void RenderImage(DrawingContext dc, ImageDispObj imageObj)
    {
        if(imageObj.Image != null)
        {
            var imageRect = new Rect(imageObj.XImagePos, imageObj.YImagePos, imageObj.XImageSize,
                                     imageObj.YImageSize);
            dc.DrawImage(imageObj.Image, imageRect);
        }
    }

    /// <summary>
    /// The offset is divided by the scale because the transform multiplies it again: symbol AbsX
    /// 130, object AbsX 100 and ScaleX 1.5 give a local x of 20, which is drawn at 30.
    /// </summary>
    protected void RenderSymbol(DrawingContext dc, SymStrObj symbol)
    {
        var timer   = SymTimer.StartTotal("RenderSymbols");
        var xOffset = symbol.AbsX - displayObject.AbsX;
        var yOffset = symbol.AbsY - displayObject.AbsY;
        
        symbol.Draw(dc, new Point(xOffset / scale.ScaleX, yOffset / scale.ScaleY));
        timer.Stop();
    }

    /// <summary>
    /// Draws a symbol's text as a Times New Roman glyph run at a fixed size, instead of through the
    /// symbol's own Draw. It throws if the typeface has no glyph typeface. Any failure while
    /// building or drawing the run, such as a character missing from the glyph map, is swallowed,
    /// and nothing is drawn.
    /// </summary>
    private void GlyphTest(DrawingContext dc, SymStrObj symbol)
    {
        var xOffset = symbol.AbsX - displayObject.AbsX;
        var yOffset = symbol.AbsY - displayObject.AbsY;

        // Create a typeface
        var typeface = new Typeface(new FontFamily("Times New Roman"), FontStyles.Normal, FontWeights.Normal,
                                    FontStretches.Normal);

        // Create Glyph Run
        if(!typeface.TryGetGlyphTypeface(out GlyphTypeface glyphTypeface))
            throw new InvalidOperationException("No glyphTypeface found");

        double size = 12;
        // The em size is 1.3333 × 12 ≈ 16; every glyph advances by the width of glyph index 0 at
        // that size.
        double renderingEmSize = 1.3333 * size;
        double advanceWidth = glyphTypeface.AdvanceWidths[0] * renderingEmSize;
        double advanceHeight = (glyphTypeface.Height) * renderingEmSize;

        var baselineOrigin = new Point(xOffset, yOffset + (glyphTypeface.Baseline * renderingEmSize));
        string line = symbol.DisplayText;

        try
        {
            var glyphRun = ConvertTextLinesToGlyphRun(glyphTypeface, renderingEmSize, advanceWidth,
                                                      advanceHeight, baselineOrigin, line);

            // Draw the glyph run to the DrawingContext of the control.
            dc.DrawGlyphRun(Brushes.Black, glyphRun);
        }
        catch
        {
        }
    }

    /// <summary>
    /// Glyphs are placed through glyphOffsets rather than advance widths, which are all 0. The
    /// offsets start at baselineOrigin and step by advanceWidth, so an advance of 8 gives x values
    /// of X, X+8, X+16 and so on. advanceHeight is accepted but not used.
    /// </summary>
    private static GlyphRun ConvertTextLinesToGlyphRun(GlyphTypeface glyphTypeface, double renderingEmSize,
                                                       double advanceWidth, double advanceHeight,
                                                       Point baselineOrigin, string line)
    {
        var glyphIndices = new List<ushort>();
        var advanceWidths = new List<double>();
        var glyphOffsets = new List<Point>();
        double yOffset = baselineOrigin.Y;
        double xOffset = baselineOrigin.X;

        for(int index = 0; index < line.Length; index++)
        {
            ushort glyphIndex = glyphTypeface.CharacterToGlyphMap[line[index]];
            glyphIndices.Add(glyphIndex);
            advanceWidths.Add(0);
            glyphOffsets.Add(new Point(xOffset, yOffset));
            xOffset += advanceWidth;
        }

        return new GlyphRun(glyphTypeface, 0, false, renderingEmSize, 1.0f, glyphIndices,
                            baselineOrigin, advanceWidths, glyphOffsets, null, null, null,
                            null, null);
    }

    /// <summary>
    /// Line end points are relative to the line's parent. After the parent's offset is added, the
    /// sum is divided by the line's own Scale rather than the surface scale: StartPoint.X 10 plus
    /// an offset of 20 at Scale 2 gives 15.
    /// </summary>
    private void RenderLine(DrawingContext dc, SymLineObj lineObj)
    {
        var parentObj = lineObj.ParentObj;
        double xOffset = parentObj.AbsX - displayObject.AbsX;
        double yOffset = parentObj.AbsY - displayObject.AbsY;

        var pt1 = new Point((lineObj.StartPoint.X + xOffset) / lineObj.Scale,
                            (lineObj.StartPoint.Y + yOffset) / lineObj.Scale);
        var pt2 = new Point((lineObj.EndPoint.X + xOffset) / lineObj.Scale,
                            (lineObj.EndPoint.Y + yOffset) / lineObj.Scale);

        ResourceManager.DrawLine(dc, pt1, pt2, lineObj);
    }

    /// <summary>
    /// This works like RenderMathObj, except that nested groups also pass through the scale test
    /// before RenderChild sends them back here.
    /// </summary>
    protected void RenderGroup(DrawingContext dc, MathGroupObj group)
    {
        foreach(var child in group)
        {
            // Parameter special case
            if(child is ParamDispObj)
            {
                RenderParameter(dc, child as ParamDispObj);
            }
            else if(child.MatchesScale(scale))
            {
                RenderChild(dc, child);
            }
            else
            {
                // Instead of rendering this as child on current surface
                // children may match current surface's scale, create a new
                // visual which will adjust scale.
                RenderScaledChild(child);
            }
        }
    }

    /// <summary>
    /// Name, value and text objects all draw through their shared base type at a scale-adjusted
    /// local position.
    /// </summary>
    private void RenderText(DrawingContext dc, EditableTextDispBase textObj)
    {
        var xPos = textObj.AbsX - displayObject.AbsX;
        var yPos = textObj.AbsY - displayObject.AbsY;

        textObj.Draw(dc, new Point(xPos / scale.ScaleX, yPos / scale.ScaleY));
    }

    /// <summary>
    /// Objects that are not parameters are ignored. A parameter recurses through RenderMathObj, so
    /// off-scale content inside it also adds ScaledVisual children to this visual.
    /// </summary>
    protected void RenderParameter(DrawingContext dc, MathDispObj child)
    {
        if(child is ParamDispObj paramObj)
        {
            RenderMathObj(dc, paramObj.MExpr.DisplayExpr);
        }
    }

    /// <summary>
    /// The paragraph text is drawn first and its embedded parameters afterwards, so the parameters
    /// sit on top.
    /// </summary>
    protected void RenderParagraph(DrawingContext dc, ParagraphDispObj paragraphObj)
    {
        var xPos = paragraphObj.AbsX - displayObject.AbsX;
        var yPos = paragraphObj.AbsY - displayObject.AbsY;

        paragraphObj.Draw(dc, new Point(xPos / scale.ScaleX, yPos / scale.ScaleY));

        foreach(var param in paragraphObj.Parameters)
        {
            RenderParameter(dc, param);
        }
    }
}
