/*
 * Makes an ExpressionContainer act as positioned document content. Geometry, hit testing, size and
 * highlight queries are handed straight to the container. The constructor resets the container
 * with this object as its owner, then creates an ExpressionContainerViewModel over it.
 * GenerateDisplay updates each display expression through Generator with settings from the module
 * and builds its visuals. It then marks every visual as changed, clears the rendering flag and
 * notifies the view model. GenerateDisplayInTask does only the update step, and ReadyToRender
 * reports when no expression has pending rendering or size changes.
 */
using Newtonsoft.Json;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
  public class ExpressionContainerContent : PositionedContent
  {
    public ExpressionContainer ExprContainer { get; private set; }
    public ContextMenu CurrentMenu { get { return menu; } }
    /// <summary>
    /// Hides the base menu field, so CurrentMenu returns this field and not the base one.
    /// </summary>
    protected new SymContextMenu menu;
    public string ToolTip { get; set; }
    public override PositionedPaintObj PositionedObject { get { return ExprContainer; } }
    public override bool PositionChanged { get { return ExprContainer.PositionChanged; } }
    public override bool RenderingChanged { get { return ExprContainer.RenderingChanged; } }
    public override bool IsEnabledStyle
    {
      get { return true; }
    }

    public ExpressionContainerContent(ExpressionContainer container, ContentBase parentContent)
      : base(parentContent)
    {
      ExprContainer = container;
      // The container is reset with this content as owner before the view model is built on top of
      // it.
      ExprContainer.Reset(this);
      ViewModel = new ExpressionContainerViewModel(this);
    }

    /// <summary>
    /// Passing false only clears the flag. Passing true also marks the container's visuals and
    /// highlight as changed, plus the highlight of a positioned parent.
    /// </summary>
    public override void SetRenderingChanged(bool changed)
    {
      ExprContainer.SetRenderingChanged(changed);
      if (changed)
      {
        ExprContainer.SetVisualChanged();
        ExprContainer.SetVisualHighlightChanged();
        if (ExprContainer.ParentObj is PositionedPaintObj)
          ((PositionedPaintObj)ExprContainer.ParentObj).SetVisualHighlightChanged();
      }
    }

    internal override void BringIntoView()
    {
      if (BringIntoViewFlag)
      {
        Rect rect;
        FrameworkElement selectedView = View;
        // When this content has no view of its own and sits inside a DocumentModuleContent, the
        // module's listCanvas is scrolled instead.
        if ((View == null) && (ParentContent is DocumentModuleContent))
          selectedView = (ParentContent.View as MathDocument)?.listCanvas;
        if (selectedView != null)
        {
          rect = ExprContainer.GetDispRect();
          // Adds 20 units above and below, so a rect 50 high becomes 90 high and the expression
          // keeps some margin when scrolled to.
          rect.Inflate(0, 20);
          // The scroll is queued at ContextIdle priority, but the flag is cleared at once. If no
          // view was found, the flag stays set and a later call tries again.
          Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new Action(() => { selectedView.BringIntoView(rect); }));
          BringIntoViewFlag = false;
        }
      }
    }

    internal override bool Contains(PaintObj paintObj)
    {
      return ExprContainer.Contains(paintObj);
    }

    internal override Rect GetDispRect()
    {
      return ExprContainer.GetDispRect();
    }

    internal override Point GetNearestPointInExpr(Point position)
    {
      return ExprContainer.GetNearestPointInExpr(position);
    }

    internal override PositionedPaintObj GetNearestContent(Point position)
    {
      // Points outside the display rect return null. Inside it, only the Y coordinate picks the
      // nearest content.
      if (!GetDispRect().Contains(position))
        return null;
      return ExprContainer.GetNearestContent(position.Y);
    }

    internal override void GenerateDisplay(bool normalPriority = true)
    {
      // The settings are built once and shared by every display expression in this pass.
      DocumentSettingInfo settingInfo = new DocumentSettingInfo(BuildModuleSettings(), null);
      foreach (SymExpression displayExpr in ExprContainer.Formatting.DisplayExpressions)
      {
        Generator.Update(displayExpr, settingInfo, TypeComparer);
        displayExpr.BuildVisuals();
      }
      // Every visual is flagged so that the next render redraws all of them.
      foreach (ViewModelVisual viewModelVisual in ExprContainer.Visuals)
        viewModelVisual.HasChanged = true;
      // Generation consumes the rendering-changed flag. Passing false skips marking the visual and
      // highlight changes again.
      SetRenderingChanged(false);
      VisualsChanged();
    }

    internal override void GenerateDisplayInTask(System.Windows.Threading.DispatcherPriority priority)
    {
      // Without a DataProvider nothing happens. Unlike GenerateDisplay, this neither builds
      // visuals nor notifies the view model.
      if (DataProvider != null)
      {
        DocumentSettingInfo settingInfo = new DocumentSettingInfo(BuildModuleSettings(), null);
        foreach (SymExpression displayExpr in ExprContainer.Formatting.DisplayExpressions)
          Generator.Update(displayExpr, settingInfo, TypeComparer);
        SetRenderingChanged(false);
      }
    }

    public override void Shutdown()
    {
      ExprContainer.Shutdown();
      base.Shutdown();
    }

    internal override bool ReadyToRender()
    {
      // Returns false at the first expression with a pending rendering or size change. An empty
      // container is ready.
      foreach (var expr in ExprContainer.Expressions)
      {
        if (expr.RenderingChanged)
          return false;
        if (expr.SizeChanged)
          return false;
      }
      return true;
    }

    internal override void UpdateSize()
    {
      ExprContainer.UpdateSize();
    }

    internal override IEnumerable<MathOnlyObj> GetNumberingGroups()
    {
      return ExprContainer.GetNumberingGroups();
    }
    public override bool BuildVisuals()
    {
      // The size is updated before the visuals are built, and the view model is told afterwards.
      ExprContainer.UpdateSize();
      ExprContainer.BuildVisuals();
      VisualsChanged();
      return true;
    }

    internal override void RenderVisuals(RenderType whichRender)
    {
      // The highlight display is brought in line with the current edit mode before drawing.
      ExprContainer.UpdateHighlightDisplay(EditMode);
      ExprContainer.RenderVisuals(whichRender);
    }

    protected void VisualsChanged()
    {
      // Only a VisualViewModel is notified; any other view model is left alone.
      var visualModel = ViewModel as VisualViewModel;
      if (visualModel != null)
        visualModel.VisualsChanged();
    }

    internal override bool HasHighlight()
    {
      // True if any contained expression has a highlight, otherwise falls back to the container's
      // own flag.
      foreach (var expr in ExprContainer)
        if (expr.HasHighlight())
          return true;
      return ExprContainer.IsHighlighted();
    }

    internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
    {
      // A null list clears the highlight. Otherwise this content is skipped when it appears in the
      // list.
      if ((excludedItems == null) || !excludedItems.Contains(this))
      {
        ExprContainer.SetHighlight(false);
        ExprContainer.SetVisualHighlightChanged();
      }
    }

    internal override void SetHighlight()
    {
      ExprContainer.SetHighlight(true);
      ExprContainer.SetVisualHighlightChanged();
    }

    internal override void SetHighlightMultiple(MarkType startMark, MarkType endMark)
    {
      // Existing highlights are cleared first. The marks are then applied to the container
      // expression at position 0,0, and the container and every expression are flagged for redraw.
      ExprContainer.ClearHighlight();
      ExprContainer.ContainerExpr.SetHighlightProperty(0, 0, startMark, endMark);
      ExprContainer.SetVisualHighlightChanged();
      foreach (var expr in ExprContainer.Expressions)
        expr.SetVisualHighlightChanged();
    }
  }
}
