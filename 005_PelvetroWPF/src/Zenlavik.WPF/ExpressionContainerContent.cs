/*
 * Wraps an ExpressionContainer as positioned document content and passes position, rendering,
 * size, hit-testing and highlight queries on to that container. The constructor calls the
 * container's Reset with this object before it creates the view model. Display generation runs the
 * Generator over each of the container's display expressions, using settings from
 * BuildModuleSettings, and then clears the rendering-changed flag. The synchronous path also
 * builds visuals for each expression and notifies the view model. Setting rendering changed to
 * true also marks the container's visuals and highlight as dirty.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public class ExpressionContainerContent : PositionedContent 
    {
        /// <summary>
        /// Exposed through CurrentMenu; nothing in this class assigns it.
        /// </summary>
        protected SymContextMenu menu;

        public ExpressionContainer ExprContainer { get; private set; }
        public ContextMenu CurrentMenu => menu;
        public string ToolTip { get; set; }
        public override PositionedPaintObj PositionedObject => ExprContainer;
        public override bool PositionChanged => ExprContainer.PositionChanged;
        public override bool RenderingChanged => ExprContainer.RenderingChanged;
        public override bool IsEnabledStyle => true;

        /// <summary>
        /// The container is reset with this object as its owner before the view model, which
        /// reaches the container through this object, is created.
        /// </summary>
        public ExpressionContainerContent(ExpressionContainer container, ContentBase parentContent) : base(parentContent)
        {
            ExprContainer = container;
            ExprContainer.Reset(this);
            ViewModel = new ExpressionContainerViewModel(this);
        }

        #region MathContent Members

        /// <summary>
        /// False only clears the container's flag. True also marks the container's visuals and
        /// highlight as changed, and marks the parent's highlight too when the parent object is a
        /// PositionedPaintObj.
        /// </summary>
        public override void SetRenderingChanged(bool changed)
        {
            ExprContainer.SetRenderingChanged(changed);
            if (changed)
            {
                ExprContainer.SetVisualChanged();
                ExprContainer.SetVisualHighlightChanged();
                if (ExprContainer.ParentObj is PositionedPaintObj positionedParent)
                    positionedParent.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Runs only while BringIntoViewFlag is set. The flag is cleared only after a target view
        /// is found, so a call made before any view exists is tried again on the next call.
        /// </summary>
        internal override void BringIntoView()
        {
            if (BringIntoViewFlag)
            {
                var selectedView = View;
                // Without a view of its own, this falls back to the module document's list canvas
                // when the parent is a DocumentModuleContent.
                if (View == null && ParentContent is DocumentModuleContent moduleContent)
                    selectedView = (moduleContent.View as MathDocument)?.listCanvas;

                if (selectedView != null)
                {
                    var rect = ExprContainer.GetDispRect();
                    // Adds 20 units above and below the rectangle. For example, Y=100 and
                    // Height=30 become Y=80 and Height=70.
                    rect.Inflate(0, 20);
                    // Queued at ContextIdle priority. With no current Application nothing is
                    // queued, but the flag below is still cleared.
                    Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle,
                        new Action(() => selectedView.BringIntoView(rect)));
                    BringIntoViewFlag = false;
                }
            }
        }

        internal override bool Contains(PaintObj paintObj) => ExprContainer.Contains(paintObj);
        internal override Rect GetDispRect() => ExprContainer.GetDispRect();
        internal override Point GetNearestPointInExpr(Point position) => ExprContainer.GetNearestPointInExpr(position);

        /// <summary>
        /// Returns null when the point lies outside the display rectangle; otherwise the container
        /// picks the nearest content by the Y coordinate alone.
        /// </summary>
        internal override PositionedPaintObj GetNearestContent(Point position)
        {
            return !GetDispRect().Contains(position) 
                ? null 
                : ExprContainer.GetNearestContent(position.Y);
        }

        /// <summary>
        /// Unlike GenerateDisplayInTask, this also builds each expression's visuals and notifies
        /// the view model.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            var settingInfo = new DocumentSettingInfo(BuildModuleSettings());
            foreach (var symExpression in ExprContainer.Formatting.DisplayExpressions)
            {
                Generator.Update(symExpression, settingInfo, TypeComparer);
                symExpression.BuildVisuals();
            }
            // Passing false takes the short path, so only the rendering flag is cleared and the
            // visual and highlight flags are left alone.
            SetRenderingChanged(false);
            VisualsChanged();
        }

        /// <summary>
        /// Does nothing when DataProvider is null, which leaves the rendering flag set. Visuals are
        /// left to BuildVisuals.
        /// </summary>
        internal override void GenerateDisplayInTask(System.Windows.Threading.DispatcherPriority priority)
        {
            if (DataProvider != null)
            {
                var settingInfo = new DocumentSettingInfo(BuildModuleSettings());
                foreach (var symExpression in ExprContainer.Formatting.DisplayExpressions)
                {
                    Generator.Update(symExpression, settingInfo, TypeComparer);
                }
                SetRenderingChanged(false);
            }
        }

        public override void Shutdown()
        {
            ExprContainer.Shutdown();
            base.Shutdown();
        }

        /// <summary>
        /// Any expression with a pending rendering or size change makes the whole container not
        /// ready. An empty container counts as ready.
        /// </summary>
        internal override bool ReadyToRender()
        {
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

        internal override System.Collections.Generic.IEnumerable<MathOnlyObj> GetNumberingGroups()
        {
            return ExprContainer.GetNumberingGroups();
        }

        /// <summary>
        /// Size is refreshed before visuals are built, and the result is always true.
        /// </summary>
        public override bool BuildVisuals()
        {
            ExprContainer.UpdateSize();
            ExprContainer.BuildVisuals();
            VisualsChanged();
            return true;
        }

        /// <summary>
        /// Highlight display is brought in line with the current EditMode before the container
        /// renders.
        /// </summary>
        internal override void RenderVisuals(RenderType whichRender)
        {
            ExprContainer.UpdateHighlightDisplay(EditMode);
            ExprContainer.RenderVisuals(whichRender);
        }

        /// <summary>
        /// Does nothing when the view model is not a VisualViewModel.
        /// </summary>
        protected void VisualsChanged()
        {
            if (ViewModel is VisualViewModel visualViewModel)
                visualViewModel.VisualsChanged();
        }

        /// <summary>
        /// True if any contained expression, or the container itself, is highlighted.
        /// </summary>
        internal override bool HasHighlight()
        {
            foreach (var expr in ExprContainer)
            {
                if (expr.HasHighlight())
                    return true;
            }
            return ExprContainer.IsHighlighted();
        }

        /// <summary>
        /// With a null exclusion list this content is always cleared; otherwise it is skipped when
        /// the list contains it.
        /// </summary>
        internal override void ClearHighlight(System.Collections.Generic.IEnumerable<ContentBase> excludedItems = null)
        {
            if (excludedItems == null || !excludedItems.Contains(this))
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

        /// <summary>
        /// Drops any existing highlight before applying the start and end marks to ContainerExpr.
        /// It then uses the true path of SetRenderingChanged so visuals and highlights are redrawn.
        /// </summary>
        internal override void SetHighlightMultiple(MarkType startMark, MarkType endMark)
        {
            ExprContainer.ClearHighlight();
            ExprContainer.ContainerExpr.SetHighlightProperty(0, 0, startMark, endMark);
            SetRenderingChanged(true);
        }

        #endregion
    }
}
