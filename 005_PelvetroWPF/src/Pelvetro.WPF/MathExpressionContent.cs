/*
 * Wraps one symbolic expression (HighlightExpression) as positioned document content and tracks
 * the highlighted part of it (SubExpr), which drives the caret, clipboard checks, find, namespace
 * and style lookups. SubExpr is null when nothing is highlighted, and equals HighlightExpression
 * when the whole expression is selected; several Can* methods then defer to the parent content.
 * Highlight changes mark the math tree and Flatten it, and when Flatten reports a change they
 * regenerate the display and re-read SubExpr from the expression's marks. Display generation runs
 * Validate, builds settings, calls Generator.Update, updates size and then rebuilds visuals for
 * the VisualViewModel. Edits leave as replace commands through ProcessCommand, CommandComplete
 * refreshes display and SubExpr afterwards, and UpdateBeforeSave writes the edited tree back into
 * the constructor's expression.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public class MathExpressionContent : PositionedContent
    {
        /// <summary>
        /// Local editing switch, changed only through SetEditable and combined with the base
        /// setting in Editable.
        /// </summary>
        private bool editable = true;
        /// <summary>
        /// Expression given to a constructor; null after the parent-only constructor or a null
        /// expr. UpdateBeforeSave copies the current tree into it.
        /// </summary>
        private readonly MathOnlyObj originalExpr;

        protected SymContextMenu menu;

        /// <summary>
        /// True only when both this content's flag and the base class allow editing.
        /// </summary>
        public override bool Editable
        {
            get { return this.editable && base.Editable; }
        }

        public override PositionedPaintObj PositionedObject
        {
            get { return this.HighlightExpression; }
        }

        public override bool PositionChanged
        {
            get { return this.HighlightExpression.PositionChanged; }
        }

        /// <summary>
        /// When true, callers Flatten the math tree, as in ClearHighlight, SetHighlightText and
        /// SetHighlightMultiple.
        /// </summary>
        private bool IsExpanded
        {
            get { return this.IsExpandedTerm(this.HighlightExpression.MathExpr); }
        }

        /// <summary>
        /// Recursive check: true when some node has a direct parameter with its own NameID and that
        /// name's definition list holds an IsMonoid entry. For example, f(f(a), b) with a monoid
        /// definition for f returns true. A same-named child is not searched further, and a
        /// non-monoid match just moves on to the next parameter.
        /// </summary>
        private bool IsExpandedTerm(MathOnlyObj expr)
        {
            if (expr.ParameterCount > 0)
            {
                foreach (MathOnlyObj parameter in expr)
                {
                    if (expr.NameID == parameter.NameID)
                    {
                        // A null list means the name has no definitions, so this pair cannot count
                        // as expanded.
                        IObjectTypeList definition = this.DataProvider.GetObjectDefinitionList(expr.NameID);
                        if (definition != null)
                        {
                            foreach (IObjectDefinition nextDefinition in definition.Items)
                            {
                                if (nextDefinition.IsMonoid)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else
                    {
                        if (this.IsExpandedTerm(parameter))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// The whole expression shown by this content; PositionedObject, RenderingChanged and most
        /// display calls forward to it.
        /// </summary>
        public SymExpression HighlightExpression { get; protected set; }

        /// <summary>
        /// Highlighted part of HighlightExpression, or null when nothing in it is highlighted.
        /// </summary>
        public SymExpression SubExpr { get; protected set; }

        /// <summary>
        /// Node outlined by SetBorder; ClearBorder resets it to null.
        /// </summary>
        public SymExpression BorderedExpr { get; protected set; }

        public override bool RenderingChanged
        {
            get
            {
                return this.HighlightExpression.RenderingChanged;
            }
        }

        /// <summary>
        /// Returns the parent's shared caret only while its owner is SubExpr, so content that does
        /// not hold the caret reports none.
        /// </summary>
        public override CaretDisplayObj Caret
        {
            get
            {
                if (this.SubExpr == null || (this.ParentContent.Caret.Owner != this.SubExpr))
                {
                    return null;
                }

                return this.ParentContent.Caret;
            }
        }

        public Brush LeadingBox { get; set; }

        public ContextMenu CurrentMenu
        {
            get
            {
                return this.menu;
            }
        }

        public string ToolTip { get; set; }

        /// <summary>
        /// Style commands are enabled only when the highlighted part is text, a paragraph or a
        /// content list.
        /// </summary>
        public override bool IsEnabledStyle
        {
            get
            {
                if (this.SubExpr != null)
                {
                    if (this.SubExpr.MathExpr.NameID == NamesText.Text)
                    {
                        return true;
                    }

                    if (this.SubExpr.MathExpr.NameID == NamesRegions.Paragraph)
                    {
                        return true;
                    }
                    
                    if (this.SubExpr.MathExpr.NameID == NamesRegions.ContentList)
                    {
                        return true;
                    }
                }

                return false;
            }
        }

        /// <summary>
        /// Sets neither an expression nor a view model; HighlightExpression and SubExpr have
        /// protected setters for derived types.
        /// </summary>
        public MathExpressionContent(ContentBase parentContent)
            : base(parentContent)
        {
        }

        /// <summary>
        /// With a null expr, HighlightExpression stays unset, but the view model is still created.
        /// </summary>
        public MathExpressionContent(MathOnlyObj expr, SymContextMenu menu, ContentBase parentContent)
            : base(parentContent)
        {
            if (expr != null)
            {
                this.originalExpr = expr;
                SymExpression expression = new SymExpression(expr);
                expression.Owner = this;
                this.HighlightExpression = expression;
            }

            this.menu = menu;
            // The initializer runs after the view model constructor, so this menu replaces its
            // default ExpressionContextMenu.Menu.
            this.ViewModel = new MathExpressionViewModel(this) { CurrentMenu = menu };
        }

        /// <summary>
        /// Reuses an existing SymExpression. Reset receives this content before SubExpr is derived
        /// from the marks already in the tree for the current edit mode.
        /// </summary>
        public MathExpressionContent(SymExpression saveExpr, ContentBase parentContent)
            : base(parentContent)
        {
            this.originalExpr = saveExpr.MathExpr;
            this.HighlightExpression = saveExpr;
            this.HighlightExpression.MathExpr.Flatten(this.TypeComparer, false);

            this.HighlightExpression.Reset(this);
            this.SubExpr = this.HighlightExpression.GetSubExpr(this.EditMode);
            this.ViewModel = new MathExpressionViewModel(this);
        }

        /// <summary>
        /// Resolves the location inside the math tree, then finds the display node that wraps the
        /// result.
        /// </summary>
        internal void SetBorder(MathLocation location)
        {
            MathOnlyObj borderExpression = location.Get(this.HighlightExpression.MathExpr);
            this.BorderedExpr = this.HighlightExpression.Find(borderExpression);
        }

        /// <summary>
        /// Requires BorderedExpr to be set, as SetBorder does. Adorners still returned after
        /// clearing are invalidated so they redraw.
        /// </summary>
        internal void ClearBorder()
        {
            this.BorderedExpr.DisplayExpr.ClearAdorners();
            foreach (IMathAdorner selection in this.BorderedExpr.DisplayExpr.GetAdorners())
            {
                selection.InvalidateVisual();
            }

            this.BorderedExpr = null;
        }

        /// <summary>
        /// Raises the Caret change only when SubExpr reports that it placed the caret.
        /// </summary>
        public void SetCaretPosition()
        {
            if(this.SubExpr != null && this.SubExpr.SetCaretPosition(this.ParentContent.Caret))
            {
                this.ViewModel.OnPropertyChanged("Caret");
            }
        }

        internal void SetEditable(bool editableValue)
        {
            this.editable = editableValue;
        }

        internal override Point GetNearestPointInExpr(Point position)
        {
            return this.HighlightExpression.GetNearestPointInExpr(position);
        }

        /// <summary>
        /// Does nothing when the view model is not a VisualViewModel. Unlike BuildVisuals, it does
        /// not update size first.
        /// </summary>
        protected void VisualsChanged()
        {
            VisualViewModel visualViewModel = this.ViewModel as VisualViewModel;
            if (visualViewModel != null)
            {
                this.HighlightExpression.DisplayExpr.BuildVisuals();
                this.HighlightExpression.SetVisualChanged();
                visualViewModel.VisualsChanged();
            }
        }

        /// <summary>
        /// Size is updated before visuals are rebuilt so they match the new layout. Always reports
        /// true.
        /// </summary>
        public override bool BuildVisuals()
        {
            this.UpdateSize();
            this.HighlightExpression.DisplayExpr.BuildVisuals();
            this.HighlightExpression.SetVisualChanged();
            VisualViewModel visualViewModel = this.ViewModel as VisualViewModel;
            if (visualViewModel != null)
            {
                visualViewModel.VisualsChanged();
            }

            return true;
        }

        internal override void UpdateSize()
        {
            this.HighlightExpression.UpdateSize();
        }

        /// <summary>
        /// Brings the highlight display up to date for the current edit mode before the timed
        /// render pass.
        /// </summary>
        internal override void RenderVisuals(RenderType whichRender)
        {
            this.HighlightExpression.UpdateHighlightDisplay(this.EditMode);
            var timeRenderVisuals = SymTimer.Start("MathExpressionContent - RenderVisuals");
            this.HighlightExpression.RenderVisuals(whichRender);
            timeRenderVisuals.Stop();
        }

        /// <summary>
        /// Name mode needs a highlighted part that is undefined, empty text or a number with a
        /// value.
        /// </summary>
        public override bool CanBeNameMode(ITypeComparer typeComparer)
        {
            if (this.SubExpr == null)
            {
                return false;
            }

            return SymExpression.IsUndefined(this.SubExpr, 0, typeComparer) || SymExpression.IsEmptyText(this.SubExpr) || SymExpression.IsNumWithValue(this.SubExpr);
        }

        /// <summary>
        /// A true value also marks visuals and highlight as changed, and passes the highlight
        /// change to a positioned parent so it redraws as well.
        /// </summary>
        public override void SetRenderingChanged(bool changed)
        {
            this.HighlightExpression.SetRenderingChanged(changed);
            if (changed)
            {
                this.HighlightExpression.SetVisualChanged();
                this.HighlightExpression.SetVisualHighlightChanged();
                var positionedParent = this.HighlightExpression.ParentObj as PositionedPaintObj;
                if (positionedParent != null)
                {
                    positionedParent.SetVisualHighlightChanged();
                }
            }
        }

        /// <summary>
        /// One-shot request: the flag is cleared only after a view is found and the scroll is
        /// queued, so a call without a view leaves it pending.
        /// </summary>
        internal override void BringIntoView()
        {
            if (this.BringIntoViewFlag)
            {
                FrameworkElement selectedView = this.View;
                // Content without its own view inside a DocumentModuleContent scrolls the
                // document's list canvas instead.
                if (this.View == null && this.ParentContent is DocumentModuleContent)
                {
                    selectedView = (this.ParentContent.View as MathDocument)?.listCanvas;
                }

                if (selectedView != null)
                {
                    // ContextIdle priority runs the work after pending layout and render work on
                    // the dispatcher.
                    Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(() => this.ExecuteBringIntoView(selectedView)));
                    this.BringIntoViewFlag = false;
                }
            }
        }

        /// <summary>
        /// Target rectangle: the caret in Name mode when present, else the highlighted part, else
        /// the whole expression.
        /// </summary>
        private void ExecuteBringIntoView(FrameworkElement selectedView)
        {
            Rect rect = this.HighlightExpression.GetDispRect();
            if (this.EditMode == EditType.Name && this.Caret != null)
            {
                rect = this.Caret.GetDispRect();
            }
            else if (this.SubExpr != null)
            {
                rect = this.SubExpr.GetDispRect();
            }

            // Adds 20 units above and below; a rectangle at y 100 with height 10 becomes y 80 with
            // height 50.
            rect.Inflate(0.0, 20.0);
            Application.Current?.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.ContextIdle, new System.Action(()=>selectedView.BringIntoView(rect)));
        }

        internal override bool Contains(PaintObj paintObj)
        {
            return this.HighlightExpression.Contains(paintObj);
        }

        internal override Rect GetDispRect()
        {
            return this.HighlightExpression.GetDispRect();
        }

        /// <summary>
        /// The display expression may be absent, so it is shut down only when present, before the
        /// base shutdown.
        /// </summary>
        public override void Shutdown()
        {
            this.HighlightExpression.DisplayExpr?.Shutdown();
            base.Shutdown();
        }

        /// <summary>
        /// Reference comparison: the original is rewritten only when the content now holds a
        /// different tree object.
        /// </summary>
        internal override void UpdateBeforeSave()
        {
            if (this.originalExpr != null && this.originalExpr != this.HighlightExpression.MathExpr)
            {
                this.originalExpr.ReplaceBy(this.HighlightExpression.MathExpr);
            }
        }

        /// <summary>
        /// Only a find item that targets this exact root expression forces a re-render and reports
        /// a match.
        /// </summary>
        internal override bool UpdateAfterFindReplace(FindItem nxtItem)
        {
            if (this.HighlightExpression.MathExpr == nxtItem.GoToExpr)
            {
                this.SetRenderingChanged(true);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the single parameter of a one-argument Class style property, or null. For a
        /// highlighted paragraph, only its first child's style properties are searched; otherwise
        /// the first match on the highlighted property expression wins.
        /// </summary>
        internal override MathOnlyObj GetClassSetting()
        {
            if (this.SubExpr != null)
            {
                MathOnlyObj clickedExpr = this.SubExpr.MathExpr.FindHighlightProperty();
                if (clickedExpr != null)
                {
                    if (clickedExpr.NameID == NamesRegions.Paragraph)
                    {
                        MathOnlyObj contentItem = this.SubExpr.MathExpr.FirstOrDefault();
                        if (contentItem != null)
                        {
                            foreach (SettingProperty nextProperty in contentItem.GetStyleProperties())
                            {
                                if (nextProperty.Expression.NameID == NamesStyleSheets.Class)
                                {
                                    if (nextProperty.Expression.ParameterCount == 1)
                                    {
                                        return nextProperty.Expression.Parameter(1);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        SettingProperty property = clickedExpr.GetStyleProperties().FirstOrDefault(item => item.Expression.NameID == NamesStyleSheets.Class && item.Expression.ParameterCount == 1);

                        if (property != null)
                        {
                            return property.Expression.Parameter(1);
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Search order: the highlighted property (or every child of a highlighted paragraph),
        /// returning the first match; otherwise SubExpr's own style properties. In that fallback
        /// the last match wins, because ?? keeps each new non-null value: sizes 10 then 12 give 12.
        /// Returns null when nothing is highlighted or nothing matches.
        /// </summary>
        internal override MathOnlyObj GetStyleSetting(int whichSettingId)
        {
            MathOnlyObj styleSetting = null;
            if (this.SubExpr != null)
            {
                MathOnlyObj clickedExpr = this.SubExpr.MathExpr.FindHighlightProperty();
                if (clickedExpr != null)
                {
                    if (clickedExpr.NameID == NamesRegions.Paragraph)
                    {
                        foreach (MathOnlyObj nextItem in this.SubExpr.MathExpr)
                        {
                            foreach (SettingProperty nextProperty in nextItem.GetStyleProperties())
                            {
                                MathOnlyObj contentList = this.GetStyleProperty(whichSettingId, nextProperty);
                                if (contentList != null)
                                {
                                    return contentList;
                                }
                            }
                        }
                    }
                    else
                    {
                        foreach (SettingProperty nextProperty in clickedExpr.GetStyleProperties())
                        {
                            MathOnlyObj nextStyle = this.GetStyleProperty(whichSettingId, nextProperty);
                            if (nextStyle != null)
                            {
                                return nextStyle;
                            }
                        }
                    }
                }

                foreach (SettingProperty nextProperty in this.SubExpr.MathExpr.GetStyleProperties())
                {
                    styleSetting = this.GetStyleProperty(whichSettingId, nextProperty) ?? styleSetting;
                }
            }

            return styleSetting;
        }

        /// <summary>
        /// Handles three shapes: a one-argument Class reference, resolved by this notation's class
        /// converter and then searched for the setting; a List, whose entries are searched; or the
        /// setting itself. Only single-parameter matches return a value.
        /// </summary>
        private MathOnlyObj GetStyleProperty(int whichSettingId, SettingProperty nxtProperty)
        {
            MathOnlyObj nxtSettingExpr = nxtProperty.Expression;
            if (nxtSettingExpr.NameID == NamesStyleSheets.Class && nxtSettingExpr.ParameterCount == 1)
            {
                // Asking for the Class id itself skips conversion, and because the branches are
                // exclusive the method then returns null.
                if (nxtSettingExpr.NameID != whichSettingId)
                {
                    nxtSettingExpr = this.DataProvider.GetClassConverter(this.NotationID).ConvertClass(nxtSettingExpr);
                    // A class the converter cannot resolve yields no setting.
                    if (nxtSettingExpr != null)
                    {
                        foreach (MathOnlyObj nextClassSetting in nxtSettingExpr)
                        {
                            if (nextClassSetting.NameID == whichSettingId && nextClassSetting.ParameterCount == 1)
                            {
                                return nextClassSetting.Parameter(1);
                            }
                        }
                    }
                }
            }
            else if (nxtSettingExpr.NameID == NamesCode.List)
            {
                foreach (MathOnlyObj nextLocalProperty in nxtSettingExpr)
                {
                    if (nextLocalProperty.NameID == whichSettingId)
                    {
                        if (nextLocalProperty.ParameterCount == 1)
                        {
                            return nextLocalProperty.Parameter(1);
                        }
                    }
                }
            }
            else if (nxtSettingExpr.NameID == whichSettingId && nxtSettingExpr.ParameterCount == 1)
            {
                return nxtSettingExpr.Parameter(1);
            }

            return null;
        }

        /// <summary>
        /// Runs only when a DataProvider exists. It updates the generated display but not the size
        /// or visuals, unlike GenerateDisplay.
        /// </summary>
        internal override void GenerateDisplayInTask(System.Windows.Threading.DispatcherPriority priority)
        {
            var genDisplay = SymTimer.Start("GenerateDisplayInTask");
            if(this.DataProvider != null) 
            {
                this.Validate(this.HighlightExpression.MathExpr);
                DocumentSettingInfo settings = new DocumentSettingInfo(this.BuildModuleSettings(), this.GetRequiredType(this.TypeComparer));
                this.Generator.Update(this.HighlightExpression, settings, this.TypeComparer);
            }
            genDisplay.Stop();
        }

        /// <summary>
        /// Order matters: the tree is validated before the generator uses it, and size is updated
        /// before visuals are rebuilt.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            var timeValidate = SymTimer.Start("Validate");
            this.Validate(this.HighlightExpression.MathExpr);
            timeValidate.Stop();
            DocumentSettingInfo settings = new DocumentSettingInfo(this.BuildModuleSettings(), this.GetRequiredType(this.TypeComparer));
            this.Generator.Update(this.HighlightExpression, settings, this.TypeComparer);
            this.HighlightExpression.UpdateSize();
            this.VisualsChanged();
        }

        /// <summary>
        /// The highlight display is refreshed for the incoming mode before the base class records
        /// the mode change.
        /// </summary>
        internal override void UpdateEditMode(EditType newEditMode, bool newUndoGroup, bool hasUndo = true)
        {
            this.HighlightExpression.SetVisualHighlightChanged();
            this.HighlightExpression.UpdateHighlightDisplay(newEditMode);
            base.UpdateEditMode(newEditMode, newUndoGroup, hasUndo);
        }

        /// <summary>
        /// Passes no required type to the settings, so print generation differs from
        /// GenerateDisplay in that input only.
        /// </summary>
        internal void GeneratePrintDisplay()
        {
            DocumentSettingInfo settings = new DocumentSettingInfo(this.BuildModuleSettings(), null);
            this.Generator.Update(this.HighlightExpression, settings, this.TypeComparer);
            this.HighlightExpression.UpdateSize();
            this.VisualsChanged();
        }


        /// <summary>
        /// Adds the ReplaceExpression binding to the bindings the base class builds.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commandList = base.SetupCommands();
            commandList.Add(new CommandBinding(CommandList.ReplaceExpression, this.ExecuteReplaceExpression, this.CanExecuteReplaceExpression));
            return commandList;
        }

        /// <summary>
        /// Text inserts and deletes keep the current highlight and reposition the caret. Any other
        /// replacement re-derives SubExpr and switches to the replacement's NewEditMode without
        /// starting a new undo group. The timer stops before the base completion runs.
        /// </summary>
        public override void CommandComplete(IActionCommand command)
        {
            var commandComplete = SymTimer.Start("MathExpressionContent-CommandComplete");
            DocumentReplaceExpression replaceCommand = command as DocumentReplaceExpression;
            if (replaceCommand != null)
            {
                if (replaceCommand.Replacement is ExpressionReplacementTextInsert)
                {
                    this.UpdateDisplayOnTextEdit();
                }
                else if (replaceCommand.Replacement is ExpressionReplacementTextDelete)
                {
                    this.UpdateDisplayOnTextEdit();
                }
                else
                {
                    this.UpdateDisplayOnReplace();
                    this.UpdateEditMode(replaceCommand.Replacement.NewEditMode, false);
                }
            }

            commandComplete.Stop();
            base.CommandComplete(command);
        }

        /// <summary>
        /// A single expression content is its own only expression.
        /// </summary>
        internal override IEnumerable<MathExpressionContent> GetExpressionList()
        {
            yield return this;
        }

        /// <summary>
        /// It is also its own only content item.
        /// </summary>
        internal override IEnumerable<ContentBase> GetContentList()
        {
            yield return this;
        }


        /// <summary>
        /// False when nothing is highlighted.
        /// </summary>
        internal override bool HasMark(MarkType whichMark)
        {
            return this.SubExpr != null && this.SubExpr.MathExpr.HasMark(whichMark);
        }

        /// <summary>
        /// Only the highlighted part is cleared; with no highlight this does nothing.
        /// </summary>
        internal override void ClearHighlightMark(MarkType whichMark)
        {
            this.SubExpr?.MathExpr.ClearHighlightMark(whichMark);
        }

        internal override bool IsFindReplaceEnabled()
        {
            return true;
        }

        /// <summary>
        /// With nothing highlighted, find searches the whole expression.
        /// </summary>
        internal override MathOnlyObj GetFindExpression()
        {
            if (this.SubExpr == null)
            {
                return this.HighlightExpression.MathExpr;
            }

            return this.SubExpr.MathExpr;
        }

        internal override IPropertiesInfo GetPropertiesInfo()
        {
            return new ExprPropertiesInfo(this);
        }

        /// <summary>
        /// Non-editable content handles no gestures. Unmodified Enter and Insert are handled, and
        /// so is unmodified Delete unless the whole expression is selected. Ctrl+Insert and
        /// Ctrl+Delete are always handled. Every other key or gesture returns false.
        /// </summary>
        internal override bool CanProcess(PelvetroGesture gesture)
        {
            if (!this.Editable)
            {
                return false;
            }

            var keyGesture = gesture as PelvetroKeyGesture;
            if (keyGesture != null)
            {
                if (keyGesture.Modifiers == ModifierKeys.None)
                {
                    switch (keyGesture.Key)
                    {
                        case Key.Enter:
                        case Key.Insert:
                            return true;
                        case Key.Delete:
                            if (this.HighlightExpression != this.SubExpr)
                            {
                                return true;
                            }

                            return false;
                    }
                }
                else if (keyGesture.Modifiers == ModifierKeys.Control)
                {
                    switch (keyGesture.Key)
                    {
                        case Key.Insert:
                        case Key.Delete:
                            return true;
                    }
                }
            }

            return false;
        }

        internal override IInputElement MouseElement()
        {
            return this.View;
        }

        public override string ToString()
        {
            return "MathExpressionContent - " + this.HighlightExpression.MathExpr.ToString();
        }

        /// <summary>
        /// Runs type inference over the whole expression with this content's type comparer.
        /// </summary>
        public override MathInfo ToSym()
        {
            return TypeInferencer.Inference(this.HighlightExpression.MathExpr, this.TypeComparer);
        }
      
        internal override bool HasHighlight()
        {
            return this.HighlightExpression.MathExpr.HasHighlight();      
        }

        /// <summary>
        /// Skipped for content listed in excludedItems. With a highlighted part, a value tooltip is
        /// collapsed back from full display, and an expanded tree is flattened and re-rendered.
        /// SubExpr is then set to null and Caret is announced, because the caret no longer belongs
        /// here.
        /// </summary>
        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            if (excludedItems == null || !excludedItems.Contains(this))
            {
               if (this.SubExpr != null)
                {
                    ValueProperty toolTipProperty = this.SubExpr.MathExpr.Properties.GetValue() as ValueProperty;
                    if (toolTipProperty != null)
                    {
                        this.SubExpr.MathExpr.Value = toolTipProperty.SetFullDisplay(false);
                        this.SetRenderingChanged(true);
                    }

                    this.HighlightExpression.ClearHighlight();
                    if (this.IsExpanded)
                    {
                        this.HighlightExpression.MathExpr.Flatten(this.TypeComparer);
                        this.SetRenderingChanged(true);
                    }

                    this.SubExpr = null;
                    this.ViewModel.OnPropertyChanged("Caret");
                }
                else
                {
                    this.HighlightExpression.ClearHighlight();
                }
            }
        }

        /// <summary>
        /// Highlights the entire expression.
        /// </summary>
        internal override void SetHighlight()
        {
            this.SetHighlightSubExpr(this.HighlightExpression);
        }

        /// <summary>
        /// Clears every highlight in the tree first, so only expr stays highlighted. When Flatten
        /// restructures the tree, the display is regenerated and SubExpr is re-read from the marks
        /// instead of using the passed node.
        /// </summary>
        internal void SetHighlightSubExpr(SymExpression expr)
        {
            if (expr != null)
            {
                this.HighlightExpression.MathExpr.ClearHighlight();
                expr.MathExpr.SetHighlightProperty(1);
                if (this.HighlightExpression.MathExpr.Flatten(this.TypeComparer))
                {
                    this.GenerateDisplay();
                    expr = this.HighlightExpression.GetSubExpr(this.EditMode);
                }

                this.SubExpr = expr;
                this.HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Unlike SetHighlightSubExpr, this clears highlight only within clickedExpr, so marks
        /// elsewhere in the tree remain.
        /// </summary>
        internal void AddHighlightSubExpr(SymExpression clickedExpr)
        {
            if (clickedExpr != null)
            {
                clickedExpr.MathExpr.ClearHighlight();
                clickedExpr.MathExpr.SetHighlightProperty(1);
                if (this.HighlightExpression.MathExpr.Flatten(this.TypeComparer))
                {
                    this.GenerateDisplay();
                    clickedExpr = this.HighlightExpression.GetSubExpr(this.EditMode);
                }

                this.SubExpr = clickedExpr;
                this.HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// When Flatten changes nothing, a background render is enough to remove the highlight;
        /// otherwise the display is regenerated.
        /// </summary>
        internal void ClearHighlightSubExpr(SymExpression clickedExpr)
        {
            if (clickedExpr != null)
            {
                clickedExpr.MathExpr.ClearHighlight();
                if (this.HighlightExpression.MathExpr.Flatten(this.TypeComparer))
                {
                    this.GenerateDisplay();
                }
                else
                {
                    this.RenderVisuals(RenderType.Background);
                }

                this.SubExpr = null;
                this.HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Sets no highlight marks; it only collapses an expanded tree and regenerates the display
        /// before taking subExpr as the highlighted part.
        /// </summary>
        internal void SetHighlightText(SymExpression subExpr)
        {
            if (this.IsExpanded)
            {
                this.HighlightExpression.MathExpr.Flatten(this.TypeComparer);
                this.GenerateDisplay();
            }

            this.SubExpr = subExpr;
        }

        /// <summary>
        /// Marks the whole tree with the given start and end marks, and makes the whole expression
        /// the highlighted part.
        /// </summary>
        internal override void SetHighlightMultiple(MarkType startMark, MarkType endMark)
        {
            this.HighlightExpression.MathExpr.ClearHighlight();
            this.HighlightExpression.MathExpr.SetHighlightProperty(0, 0, startMark, endMark);
            this.SubExpr = this.HighlightExpression;
            if (this.IsExpanded)
            {
                this.HighlightExpression.MathExpr.Flatten(this.TypeComparer);
            }

            this.HighlightExpression.SetVisualHighlightChanged();
        }

        /// <summary>
        /// Factory for the replace command, overridden by content types that need a different
        /// command.
        /// </summary>
        internal virtual DocumentReplaceExpression GetReplaceExprCommand(ExpressionReplacement replacement)
        {
            return new DocumentReplaceExpression(replacement);
        }

        /// <summary>
        /// The replacement records this content, the new expression and an optional location, then
        /// runs as a command.
        /// </summary>
        internal void ReplaceHighlightExpression(MathOnlyObj expr, MathLocation location = null)
        {
            ExpressionReplacement replacement = new ExpressionReplacement(this, expr, location);
            DocumentReplaceExpression command = this.GetReplaceExprCommand(replacement);
            this.ProcessCommand(command);
        }
        
        /// <summary>
        /// SubExpr is re-read only if something was highlighted. If the marks no longer resolve
        /// after regeneration, they are cleared; SubExpr is then null.
        /// </summary>
        internal void UpdateDisplayOnly()
        {
            this.GenerateDisplay();
            if (this.SubExpr != null)
            {
                this.SubExpr = this.HighlightExpression.GetSubExpr(this.EditMode);
                if (this.SubExpr != null)
                {
                    this.SetCaretPosition();
                }
                else
                {
                    this.HighlightExpression.MathExpr.ClearHighlight();
                }
            }
        }

        /// <summary>
        /// Falls back to highlighting the whole expression, so SubExpr is never null when this
        /// returns.
        /// </summary>
        internal void UpdateSubExpr()
        {
            this.SubExpr = this.HighlightExpression.GetSubExpr(this.EditMode);
            if (this.SubExpr == null)
            {
                this.HighlightExpression.ClearHighlight();
                this.HighlightExpression.SetHighlight(true);
                this.SubExpr = this.HighlightExpression;
            }
        }

        /// <summary>
        /// Same fallback to the whole expression, but without setting highlight marks, so
        /// SetCaretPosition has a target.
        /// </summary>
        private void UpdateDisplayOnTextEdit()
        {
            if (this.SubExpr == null)
            {
                this.SubExpr = this.HighlightExpression.GetSubExpr(this.EditMode);
            }

            if (this.SubExpr == null)
            {
                this.SubExpr = this.HighlightExpression;
            }

            this.SetRenderingChanged(true);
            this.SetCaretPosition();
        }

        /// <summary>
        /// Forces a re-render, then re-reads the highlighted part for the current edit mode.
        /// </summary>
        internal void UpdateDisplayOnReplace()
        {
            this.SetRenderingChanged(true);
            this.SubExpr = this.HighlightExpression.GetSubExpr(this.EditMode);
        }

        internal override bool CanCopy()
        {
            return this.SubExpr != null;
        }

        /// <summary>
        /// When the whole expression is selected, cutting removes the content itself, so the parent
        /// decides.
        /// </summary>
        internal override bool CanCut()
        {
            if (this.HighlightExpression == this.SubExpr)
            {
                return this.ParentContent.CanCut();
            }

            return this.Editable && this.SubExpr != null;
        }

        /// <summary>
        /// A partial selection accepts expression, text or image clipboard data. Non-editable
        /// content shows a message and returns false. A whole-expression selection defers to the
        /// parent.
        /// </summary>
        internal override bool CanPaste()
        {
            if (this.HighlightExpression != this.SubExpr)
            {
                if (this.SubExpr != null)
                {
                    if (this.Editable)
                    {
                        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression))
                        {
                            return true;
                        }

                        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Text))
                        {
                            return true;
                        }

                        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Image))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        this.NotEditableMessage();
                    }
                }

                return false;
            }

            return this.ParentContent.CanPaste();
        }

        /// <summary>
        /// Non-editable content never deletes; a whole-expression selection defers to the parent.
        /// </summary>
        internal override bool CanDelete()
        {
            if (this.Editable)
            {
                if (this.HighlightExpression == this.SubExpr)
                {
                    return this.ParentContent.CanDelete();
                }

                return this.SubExpr != null;
            }

            return false;
        }

        /// <summary>
        /// Offered only for a highlighted name that the type comparer has no definition list for.
        /// </summary>
        internal override bool CanSetNamespace()
        {
            if (this.Editable && this.SubExpr != null && this.SubExpr.MathExpr != null && this.TypeComparer.GetObjectDefinitionList(this.SubExpr.MathExpr.NameID) == null)
            {
                return true;
            }

            return false;
        }

        internal override bool CanGoToDefinition()
        {
            return this.SubExpr != null;
        }

        internal override void SetNamespace()
        {
            ShowAutocomplete command = new ShowAutocomplete(AutocompleteMode.Namespace);
            this.ProcessCommand(command);
        }

        /// <summary>
        /// Needs a highlighted part, which CanGoToDefinition checks.
        /// </summary>
        internal override void GoToDefinition()
        {
            GoToDefinition command = new GoToDefinition(this.SubExpr.MathExpr.NameID);
            this.ProcessCommand(command);
        }

        internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
        }
    }
}
