/*
 * Hosts an expression's visuals on a DrawingCanvas, with a caret drawn as a separate visual.
 * Setting Expression subscribes the canvas to the new expression's change event and adds its
 * visuals. When that event fires, the non-caret visuals are dropped and the expression's current
 * visuals are added again. Setting Caret swaps the old caret visual for the new one. Width and
 * Height follow the expression's display rectangle, while the measure pass uses the union of the
 * non-caret visuals' content bounds.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

using Zenlavik.VisualDisplay;
using System.Windows.Threading;

namespace Zenlavik.WPF
{
  public class ExpressionCanvas : DrawingCanvas
  {

    public static readonly DependencyProperty ExpressionProperty = DependencyProperty.Register(
      "Expression", typeof(IVisual), typeof(ExpressionCanvas),
      new PropertyMetadata(null, new PropertyChangedCallback(IsExpressionChangedCallback)));

    public static readonly DependencyProperty CaretProperty = DependencyProperty.Register(
    "Caret", typeof(DrawingVisual), typeof(ExpressionCanvas),
    new FrameworkPropertyMetadata(null, new PropertyChangedCallback(OnCaretChanged)));

    private static void IsExpressionChangedCallback(
      DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ExpressionCanvas canvas = obj as ExpressionCanvas;
      if (canvas != null)
      {
        IVisual newExpr;

        IVisual oldExpr = e.OldValue as IVisual;
        if (oldExpr != null)
        {
          canvas.RemoveExpr(oldExpr);
        }
        newExpr = e.NewValue as IVisual;
        if (newExpr != null)
        {
          canvas.AddExpr(newExpr);
        }
      }
    }

    const int minSize = 10;
    protected IVisual expression;

    protected ScaleTransform scaleTransform;
    protected TranslateTransform translateTransform;
    public IVisual Expression
    {
      get { return (IVisual)GetValue(ExpressionProperty); }
      set { SetValue(ExpressionProperty, value); }
    }

    public DrawingVisual Caret
    {
      get { return (DrawingVisual)GetValue(CaretProperty); }
      set { SetValue(CaretProperty, value); }
    }

    protected override Size MeasureOverride(Size availableSize)
    {
      // With no expression, Rect.Empty has infinite size, so the check below swaps it for a 10 by
      // 10 rect.
      Rect  expressionBounds =  expression != null ? GetBounds() :  Rect.Empty;

      if (double.IsNaN(expressionBounds.Height)  || double.IsInfinity(expressionBounds.Height) ||
          double.IsNaN(expressionBounds.Height) || double.IsInfinity(expressionBounds.Height) )
      {
        expressionBounds = new Rect(0, 0, minSize, minSize);
      }

      // Bounds ending at (4, 25) give a size of 10 by 25. Each side is at least minSize and is
      // then clipped to availableSize.
      Size size = new Size(Math.Max(minSize, expressionBounds.Right), 
                           Math.Max(minSize, expressionBounds.Bottom));

      if (Double.IsNaN(size.Height) || size.Height <= 1)
      {
        size.Height = 1;
      }
      if (Double.IsNaN(size.Width) || size.Width <= 1)
      {
        size.Width = 1;
      }

      if (size.Height > availableSize.Height)
        size.Height = availableSize.Height;

      if (size.Width > availableSize.Width)
        size.Width = availableSize.Width;

      return size;
    }

    private void AddExpr(IVisual expr)
    {
      expression = Expression;
      expression.OnVisualsChanged += new VisualChangedAction(ItemOnVisualsChanged);

      foreach (ViewModelVisual m in expr.Visuals)
      {
        m.Clear();
        AddVisual(m);
      }
      UpdateSize();
    }

    private void RemoveExpr(IVisual expr)
    {
      // A new delegate for the same method and target compares equal, so this unsubscribes the
      // handler added in AddExpr.
      expression.OnVisualsChanged -= new VisualChangedAction(ItemOnVisualsChanged);
      foreach (ViewModelVisual m in expr.Visuals)
      {
        RemoveVisual(m);
        RemoveLogicalChild(m);
      }

      expression = null;

      UpdateSize();
    }

    private static void OnCaretChanged(DependencyObject obj, DependencyPropertyChangedEventArgs e)
    {
      ExpressionCanvas canvas = obj as ExpressionCanvas;
      if (canvas != null)
      {
        canvas.OnCaretChanged(e);
      }
    }

    private void OnCaretChanged(DependencyPropertyChangedEventArgs e)
    {

      CaretVisual newExpr;

      CaretVisual oldExpr = e.OldValue as CaretVisual;
      if (oldExpr != null)
      {
        RemoveVisual(oldExpr);
      }

      newExpr = e.NewValue as CaretVisual;
      if (newExpr != null)
      {
        AddVisual(newExpr);
      }
    }


    private void ItemOnVisualsChanged(IVisual item)
    {
      // MathObjVisual children are detached from the visual and logical trees, and every non-caret
      // entry is dropped from the list. The caret survives the rebuild while the expression's
      // current visuals are added back.
      foreach (DrawingVisual v in visuals)
      {
        MathObjVisual mv = v as MathObjVisual;
        if (mv != null)
        {
          RemoveVisualChild(mv);
          RemoveLogicalChild(mv);
        }
      }
      visuals.RemoveAll((i => !(i is CaretVisual)));

      foreach (ViewModelVisual m in item.Visuals)
      {
        AddVisual(m);
      }
      UpdateSize();
    }

    private Rect GetBounds()
    {
      Rect bounds = Rect.Empty;
      // The caret is left out so its position never affects the measured size. With no other
      // visuals the result stays Rect.Empty.
      foreach (DrawingVisual vis in visuals.Where(nxt => !(nxt is CaretVisual) ))
      {
        if (bounds == Rect.Empty)
          bounds = vis.ContentBounds;
        else
          bounds.Union(vis.ContentBounds);
      }
      return bounds; 
    }

    private void UpdateSize()
    {
      if (expression != null)
      {
        Rect rect = expression.GetDispRect();

        // A NaN or infinite side counts as zero. A display rect of 40 by NaN gives Width 41 and
        // Height 1.
        if( Double.IsNaN(rect.Height) || Double.IsInfinity(rect.Height))
          rect.Height = 0;
        if (Double.IsNaN(rect.Width) || Double.IsInfinity(rect.Width))
          rect.Width = 0;

        Width = (rect.Width + 1);
        Height = (rect.Height + 1);
      }
      else
      {
        this.Width = 0;
        this.Height = 0;
      }
    }
  }
}
