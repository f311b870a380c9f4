/*
 * Shows the visuals of one IVisual expression plus an optional caret visual. Setting the
 * Expression dependency property removes the old expression's visuals, adds the new ones and
 * subscribes to OnVisualsChanged. When the expression reports a change, every visual that is not a
 * caret is replaced with the expression's current visuals. The subscription is dropped on Unloaded
 * and restored on Loaded, and Width and Height follow the expression's display rectangle.
 */
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Pelvetro.VisualDisplay;
using System;
namespace Pelvetro.WPF;
/// <summary>
/// Special drawing canvas for hosting Expressions, including carets.
/// </summary>
public class ExpressionCanvas:DrawingCanvas
{
    public static readonly DependencyProperty ExpressionProperty =
        DependencyProperty.Register("Expression", typeof(IVisual), typeof(ExpressionCanvas),
            new PropertyMetadata(null, IsExpressionChangedCallback));

    public static readonly DependencyProperty CaretProperty =
        DependencyProperty.Register("Caret", typeof(DrawingVisual), typeof(ExpressionCanvas),
            new FrameworkPropertyMetadata(null, OnCaretChanged));

    public IVisual Expression
    {
        get => (IVisual) GetValue(ExpressionProperty);
        set => SetValue(ExpressionProperty, value);
    }

    /// <summary>
    /// Backing copy of the current expression, used to hold and remove the OnVisualsChanged
    /// subscription; null when no expression is shown.
    /// </summary>
    protected IVisual expression;


    const int minSize = 10;

    protected ScaleTransform scaleTransform;
    protected TranslateTransform translateTransform;


    /// <summary>
    /// Removes the old expression before adding the new one, so the visuals of the two never sit on
    /// the canvas together.
    /// </summary>
    private static void IsExpressionChangedCallback(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if (obj is ExpressionCanvas canvas)
        {
            if (e.OldValue is IVisual expr)
            {
                canvas.RemoveExpr(expr);
            }

            if (e.NewValue is IVisual expr2)
            {
                canvas.AddExpr(expr2);
            }
        }
    }

    public DrawingVisual Caret
    {
        get => (DrawingVisual)GetValue(CaretProperty);
        set => SetValue(CaretProperty, value);
    }

    public ExpressionCanvas()
        : base()
    {
        Unloaded += ExpressionCanvas_Unloaded;
        Loaded += ExpressionCanvas_Loaded;
    }

    /// <summary>
    /// Unsubscribing first means a canvas that is loaded repeatedly keeps exactly one handler on
    /// the expression.
    /// </summary>
    private void ExpressionCanvas_Loaded(object sender, RoutedEventArgs e)
    {
        if (expression != null)
        {
            expression.OnVisualsChanged -= ItemOnVisualsChanged;
            expression.OnVisualsChanged += ItemOnVisualsChanged;
        }
    }

    private void ExpressionCanvas_Unloaded(object sender, RoutedEventArgs e)
    {
        if (expression != null)
        {
            expression.OnVisualsChanged -= ItemOnVisualsChanged;
        }
    }


    /// <summary>
    /// Overriden to deal with coordinates that are out of range.
    /// </summary>
    protected override Size MeasureOverride(Size availableSize)
    {

         // Measures only the visuals that are not carets. Sizes are kept to at least 10, or 1
         // after the NaN checks, and are capped at the available size.
         var rect = expression!=null? GetBounds():Rect.Empty;

        var sz = double.IsInfinity(rect.Height) || double.IsNaN(rect.Height) ||
                 double.IsInfinity(rect.Height) ||
                 double.IsNaN(rect.Height)
            ? new Size(minSize, minSize)
            : new Size(Math.Max(minSize, rect.Right), Math.Max(minSize, rect.Bottom));
        
        if (double.IsNaN(sz.Height)||sz.Height<=1)
        {
            sz.Height = 1;
        }
        if (double.IsNaN(sz.Width) || sz.Width <= 1)
        {
            sz.Width = 1;
        }
        if (sz.Height>availableSize.Height)
        {
            sz.Height = availableSize.Height;
        }
        if (sz.Width>availableSize.Width)
        {
            sz.Width = availableSize.Width;
        }
        return sz;
    }

    /// <summary>
    /// Calls Clear on each of the expression's visuals before adding it, then resizes the canvas to
    /// the expression's display rectangle.
    /// </summary>
    private void AddExpr(IVisual expr)
    {
        expression = Expression;
        expression.OnVisualsChanged += ItemOnVisualsChanged;
        foreach (var next in expr.Visuals)
        {
            next.Clear();
            AddVisual(next);
        }
        UpdateSize();
    }

    /// <summary>
    /// Expects expression to be non-null, because its handler is removed before the visuals are
    /// detached.
    /// </summary>
    private void RemoveExpr(IVisual expr)
    {
        expression.OnVisualsChanged -= ItemOnVisualsChanged;
        foreach (var next in expr.Visuals)
        {
            RemoveVisual(next);
            RemoveLogicalChild(next);
        }

        expression = null;
        UpdateSize();
    }

    private static void OnCaretChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
        if (obj is ExpressionCanvas canvas)
        {
            canvas.OnCaretChanged(e);
        }
    }

    /// <summary>
    /// Only CaretVisual instances are added or removed; a caret of any other DrawingVisual type is
    /// ignored.
    /// </summary>
    private void OnCaretChanged(DependencyPropertyChangedEventArgs e)
    {
        if (e.OldValue is CaretVisual caret)
        {
            RemoveVisual(caret);
        }

        if (e.NewValue is CaretVisual caret2)
        {
            AddVisual(caret2);
        }
    }

    /// <summary>
    /// MathObjVisual children are detached first. The list then drops everything except caret
    /// visuals, so the caret survives and stays earlier in the list than the expression visuals
    /// added afterwards.
    /// </summary>
    private void ItemOnVisualsChanged(IVisual item)
    {
        foreach (var next in visuals)
        {
            if (next is MathObjVisual dv)
            {
                this.RemoveVisualChild(dv);
                this.RemoveLogicalChild(dv);
            }
        }

        visuals.RemoveAll(i => !(i is CaretVisual));
        foreach (var next in item.Visuals)
        {
            AddVisual(next);
        }
        UpdateSize();
    }

    /// <summary>
    /// Seeds with Rect.Empty and unions the content bounds of every visual that is not a caret.
    /// With no such visuals it returns Rect.Empty.
    /// </summary>
    private Rect GetBounds()
    {
        var rect = Rect.Empty;
        foreach (var next in visuals.Where(nxt=>!(nxt is CaretVisual)))
        {
            if (rect == Rect.Empty)
                rect = next.ContentBounds;
            else
            {
                rect.Union(next.ContentBounds);
            }
        }
        return rect;
    }

    /// <summary>
    /// NaN or infinite dimensions count as 0, and one unit is added on each axis. For example, a
    /// 120 by 40 rectangle sets the canvas to 121 by 41, and with no expression both are set to 0.
    /// </summary>
    private void UpdateSize()
    {
        if (expression!= null)
        {
            var rect = expression.GetDispRect();
            if (double.IsNaN(rect.Height)||double.IsInfinity(rect.Height))
            {
                rect.Height = 0;
            }
            if (double.IsNaN(rect.Width)||double.IsInfinity(rect.Width))
            {
                rect.Width = 0;
            }
             Width = rect.Width +1;
            Height = rect.Height +1;
            return;
        }

        Width = 0;
        Height = 0;

    }

  

}
