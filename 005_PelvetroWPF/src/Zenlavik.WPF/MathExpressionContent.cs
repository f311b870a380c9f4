/*
 * Wraps one mathematical expression as a document content item and keeps three views of it.
 * HighlightExpression is the whole expression with its highlight marks. SubExpr is the part being
 * edited, and BorderedExpr is the part drawn with a border. The highlight methods set or clear
 * marks on the underlying MathExpr and then flatten it. When Flatten returns true they regenerate
 * the display and pick SubExpr again with GetSubExpr(EditMode). GenerateDisplay validates the
 * expression, runs Generator.Update with module settings, updates the size and rebuilds the
 * visuals. Edits are sent as DocumentReplaceExpression commands through ProcessCommand, and
 * CommandComplete refreshes the display afterwards. When SubExpr is the whole expression, the
 * clipboard and delete checks pass the decision to ParentContent.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    /// <summary>
    /// The document content item of the view model for a mathematical expression.
    /// </summary>
    public class MathExpressionContent : PositionedContent
    {
        /// <summary>
        /// Local switch that can only narrow base.Editable. It starts true and changes only through
        /// SetEditable.
        /// </summary>
        private bool editable = true;

        /// <summary>
        /// The expression this item was built from. UpdateBeforeSave compares it by reference with
        /// HighlightExpression.MathExpr and replaces it in place when they differ. It stays null
        /// when the parent-only constructor is used or a null expression is passed.
        /// </summary>
        private readonly MathOnlyObj originalExpr;

        /// <summary>
        /// Menu passed to the second constructor. It is also handed to the view model as its
        /// CurrentMenu, and the CurrentMenu property returns it.
        /// </summary>
        protected SymContextMenu menu;

        public override bool Editable
        {
            // True only when both this item's flag and the base class allow editing.
            get { return editable && base.Editable; }
        }

        public override PositionedPaintObj PositionedObject
        {
            get { return HighlightExpression; }
        }

        public override bool PositionChanged
        {
            get { return HighlightExpression.PositionChanged; }
        }

        private bool IsExpanded
        {
            // Callers flatten the expression when this is true, so the display shows the term in
            // flattened form again.
            get { return IsExpandedTerm(HighlightExpression.MathExpr); }
        }

        /// <summary>
        /// Depth-first test for a term that contains a parameter with its own NameID, where that
        /// name has a monoid definition. For example, a term named n with a parameter also named n
        /// counts only if some definition listed for n has IsMonoid set. A same-named parameter
        /// without a monoid is not searched further, and the loop moves on to the next parameter.
        /// Parameters with a different NameID are searched recursively. A term with no parameters
        /// gives false.
        /// </summary>
        private bool IsExpandedTerm(MathOnlyObj expr)
        {
            if (expr.ParameterCount > 0)
            {
                foreach (MathOnlyObj parmExpr in expr)
                {
                    if (expr.NameID == parmExpr.NameID)
                    {
                        // A null list means the name has no definitions, so this parameter cannot
                        // make the term expanded.
                        IObjectTypeList typeList = DataProvider.GetObjectDefinitionList(expr.NameID);
                        if (typeList != null)
                        {
                            foreach (IObjectDefinition objDef in typeList.Items)
                            {
                                if (objDef.IsMonoid)
                                {
                                    return true;
                                }
                            }
                        }
                    }
                    else if (IsExpandedTerm(parmExpr))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        ///  Gets the expression that has the highlighting marks.
        /// </summary>
        public SymExpression HighlightExpression { get; protected set; }

        /// <summary>
        ///  Gets the expression that is being edited.
        /// </summary>
        public SymExpression SubExpr { get; protected set; }

        /// <summary>
        ///  Gets the expression that has a border drawn around it.
        /// </summary>
        public SymExpression BorderedExpr { get; protected set; }

        /// <summary>
        /// Gets whether the rendering changed.
        /// </summary>
        public override bool RenderingChanged
        {
            get { return HighlightExpression.RenderingChanged; }
        }

        /// <summary>
        /// Gets the caret that gives the position in the expression where edits take place.
        /// </summary>
        public override CaretDisplayObj Caret
        {
            get
            {
                // Returns the parent's shared caret only while that caret belongs to this item's
                // SubExpr. Other expression items therefore see null instead of a caret placed
                // elsewhere.
                if (SubExpr == null || ParentContent.Caret.Owner != SubExpr)
                {
                    return null;
                }
                return ParentContent.Caret;
            }
        }

        public Brush LeadingBox { get; set; }

        public ContextMenu CurrentMenu
        {
            get { return menu; }
        }

        public string ToolTip { get; set; }

        /// <summary>
        /// Gets whether the edited sub-expression is text, a paragraph or a content list.
        /// </summary>
        public override bool IsEnabledStyle
        {
            get
            {
                // Only three names enable styling: text, a paragraph or a content list. With no
                // SubExpr the result is false.
                if (SubExpr != null)
                {
                    if (SubExpr.MathExpr.NameID == NamesText.Text)
                    {
                        return true;
                    }
                    if (SubExpr.MathExpr.NameID == NamesRegions.Paragraph)
                    {
                        return true;
                    }
                    if (SubExpr.MathExpr.NameID == NamesRegions.ContentList)
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parentContent">The expression's parent document content item.</param>
        public MathExpressionContent(ContentBase parentContent) : base(parentContent)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="expr">The expression to create the content with.</param>
        /// <param name="parentContent">The paren document content item.</param>
        public MathExpressionContent(MathOnlyObj expr, SymContextMenu menu, ContentBase parentContent) : base(parentContent)
        {
            // With a null expression, HighlightExpression and originalExpr stay null.
            if (expr != null)
            {
                originalExpr = expr;
                SymExpression symExpr = new SymExpression(expr);
                // Sets this item as the wrapper's owner, so the SymExpression refers back to this
                // content item.
                symExpr.Owner = this;
                HighlightExpression = symExpr;
            }
            this.menu = menu;
            // Set after the menu field, and the passed menu replaces the default menu that the
            // view model constructor assigns.
            ViewModel = new MathExpressionViewModel(this) { CurrentMenu = menu };
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="saveExpr">The display expression data used to construct the instance.</param>
        /// <param name="parentContent">Tthe paren document content item.</param>
        public MathExpressionContent(SymExpression saveExpr, ContentBase parentContent) : base(parentContent)
        {
            // A restored item starts from the saved wrapper. The expression is flattened and the
            // wrapper is reset to this owner before SubExpr is chosen for the current EditMode.
            // The view model gets no menu here, so it keeps its default menu, and the menu field
            // stays null.
            originalExpr = saveExpr.MathExpr;
            HighlightExpression = saveExpr;
            HighlightExpression.MathExpr.Flatten(TypeComparer, false);
            HighlightExpression.Reset(this);
            SubExpr = HighlightExpression.GetSubExpr(EditMode);
            ViewModel = new MathExpressionViewModel(this);
        }

        /// <summary>
        /// Resolves the location against the math tree, then maps that node to its display wrapper.
        /// BorderedExpr is whatever Find returns.
        /// </summary>
        internal void SetBorder(MathLocation location)
        {
            MathOnlyObj expr = location.Get(HighlightExpression.MathExpr);
            BorderedExpr = HighlightExpression.Find(expr);
        }

        /// <summary>
        /// Expects BorderedExpr to be set, because it is read without a null check. Adorners are
        /// cleared first, then each adorner GetAdorners still returns is invalidated so it redraws,
        /// and only then is the reference dropped.
        /// </summary>
        internal void ClearBorder()
        {
            BorderedExpr.DisplayExpr.ClearAdorners();
            foreach (IMathAdorner adorner in BorderedExpr.DisplayExpr.GetAdorners())
            {
                adorner.InvalidateVisual();
            }
            BorderedExpr = null;
        }

        /// <summary>
        /// Sets the caret position before text editing has started.
        /// </summary>
        public void SetCaretPosition()
        {
            if (SubExpr != null)
            {
                // Raises the Caret change only when SubExpr reports that it moved the caret, which
                // avoids needless binding updates.
                if (SubExpr.SetCaretPosition(ParentContent.Caret))
                {
                    ViewModel.OnPropertyChanged("Caret");
                }
            }
        }

        internal void SetEditable(bool editableValue)
        {
            editable = editableValue;
        }

        /// <summary>
        /// Gets the nearest point of a sub-expression in the expression.
        /// </summary>
        /// <param name="position">The position relative to the expression.</param>
        /// <returns>The nearest point in the expression.</returns>
        internal override Point GetNearestPointInExpr(Point position)
        {
            return HighlightExpression.GetNearestPointInExpr(position);
        }

        protected void VisualsChanged()
        {
            // Does work only when the view model is a VisualViewModel. Unlike BuildVisuals, it
            // skips UpdateSize and builds no visuals without such a view model.
            VisualViewModel viewModel = ViewModel as VisualViewModel;
            if (viewModel != null)
            {
                HighlightExpression.DisplayExpr.BuildVisuals();
                HighlightExpression.SetVisualChanged();
                viewModel.VisualsChanged();
            }
        }

        /// <summary>
        /// Builds the visuals of the expression.
        /// </summary>
        /// <returns>Always true.</returns>
        public override bool BuildVisuals()
        {
            // The size is updated before the visuals are built, so they are laid out from the
            // current size. The result is always true.
            UpdateSize();
            HighlightExpression.DisplayExpr.BuildVisuals();
            HighlightExpression.SetVisualChanged();
            VisualViewModel viewModel = ViewModel as VisualViewModel;
            if (viewModel != null)
            {
                viewModel.VisualsChanged();
            }
            return true;
        }

        /// <summary>
        ///  Updates the size of the display expression.
        /// </summary>
        internal override void UpdateSize()
        {
            HighlightExpression.UpdateSize();
        }

        /// <summary>
        /// Updates the view model visuals to represent the data model.
        /// </summary>
        internal override void RenderVisuals(RenderType whichRender)
        {
            // The highlight display is brought in line with EditMode before rendering, so the
            // render shows the current highlighting. Only the render step is timed.
            HighlightExpression.UpdateHighlightDisplay(EditMode);
            NamedTimer subTimer = SymTimer.Start("MathExpressionContent - RenderVisuals");
            HighlightExpression.RenderVisuals(whichRender);
            subTimer.Stop();
        }

        /// <summary>
        /// Gets whether the content can be set to Name mode, the content is an undefined expression, empty text, or a number.
        /// </summary>
        /// <returns>True if the content can be set to Name mode, otherwise false.</returns>
        public override bool CanBeNameMode(ITypeComparer typeComparer)
        {
            // With nothing selected there is nothing to switch to Name mode.
            if (SubExpr == null)
            {
                return false;
            }
            // True for an undefined expression, empty text, or a number that has a value.
            return SymExpression.IsUndefined(SubExpr, 0, typeComparer) || SymExpression.IsEmptyText(SubExpr) || SymExpression.IsNumWithValue(SubExpr);
        }

        public override void SetRenderingChanged(bool changed)
        {
            // Passing false only clears the rendering flag. Passing true also marks the visuals
            // and the highlighting as changed on this expression and on its positioned parent, if
            // there is one.
            HighlightExpression.SetRenderingChanged(changed);
            if (changed)
            {
                HighlightExpression.SetVisualChanged();
                HighlightExpression.SetVisualHighlightChanged();
                PositionedPaintObj parentObj = HighlightExpression.ParentObj as PositionedPaintObj;
                if (parentObj != null)
                {
                    parentObj.SetVisualHighlightChanged();
                }
            }
        }

        internal override void BringIntoView()
        {
            // Runs only when the flag is set. The flag is cleared only after an element is found,
            // so a request made before any view exists is tried again on a later call.
            if (BringIntoViewFlag)
            {
                FrameworkElement bringIntoViewElement = View;
                // An item without its own view inside a module falls back to the parent document's
                // list canvas.
                if (View == null && ParentContent is DocumentModuleContent)
                {
                    bringIntoViewElement = (ParentContent.View as MathDocument)?.listCanvas;
                }
                if (bringIntoViewElement != null)
                {
                    // Scheduled at ContextIdle, so the rectangle is measured after pending layout
                    // and input work is done.
                    Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() => ExecuteBringIntoView(bringIntoViewElement)));
                    BringIntoViewFlag = false;
                }
            }
        }

        private void ExecuteBringIntoView(FrameworkElement selectedView)
        {
            // Target rectangle: the caret while text is edited and a caret exists, else the
            // selected part, else the whole expression.
            Rect elementRect = HighlightExpression.GetDispRect();
            if (EditMode == EditType.EditText && Caret != null)
            {
                elementRect = Caret.GetDispRect();
            }
            else if (SubExpr != null)
            {
                elementRect = SubExpr.GetDispRect();
            }
            // Adds 20 units above and below. A rectangle at y=100 with height 30 becomes y=80 with
            // height 70, leaving a margin when scrolled to.
            elementRect.Inflate(0.0, 20.0);
            // The scroll is deferred once more, again at ContextIdle.
            Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.ContextIdle, (Action)(() => selectedView.BringIntoView(elementRect)));
        }

        internal override bool Contains(PaintObj paintObj)
        {
            return HighlightExpression.Contains(paintObj);
        }

        /// <summary>
        /// Gets the rectangle that bounds the highlight expression.
        /// </summary>
        /// <returns>The bounding rectangle for the expression.</returns>
        internal override Rect GetDispRect()
        {
            return HighlightExpression.GetDispRect();
        }

        public override void Shutdown()
        {
            HighlightExpression.DisplayExpr?.Shutdown();
            base.Shutdown();
        }

        internal override void UpdateBeforeSave()
        {
            // Copies the edited tree into the original object instead of swapping references, so
            // code that holds originalExpr sees the edits.
            if (originalExpr != null && originalExpr != HighlightExpression.MathExpr)
            {
                originalExpr.ReplaceBy(HighlightExpression.MathExpr);
            }
        }

        internal override bool UpdateAfterFindReplace(FindItem nxtItem)
        {
            // Acts only when the find step targets this expression: it drops the old highlight,
            // regenerates the display and renders it. It returns true when it did so.
            if (HighlightExpression.MathExpr == nxtItem.GoToExpr)
            {
                ClearHighlight();
                GenerateDisplay();
                RenderVisuals(RenderType.NothingChanged);
                return true;
            }
            return false;
        }

        internal override MathOnlyObj GetClassSetting()
        {
            MathOnlyObj classSetting = null;
            if (SubExpr != null)
            {
                // Takes the first style property named Class that has exactly one parameter. That
                // parameter is the result.
                var classProperty = SubExpr.MathExpr.GetStyleProperties().FirstOrDefault(item => (item.Expression.NameID == NamesStyleSheets.Class) && (item.Expression.ParameterCount == 1));
                if (classProperty != null)
                {
                    return classProperty.Expression.Parameter(1);
                }
            }
            return classSetting;
        }

        /// <summary>
        /// Scans every style property of SubExpr, and a later match overwrites an earlier one, so
        /// the last match wins. A one-parameter Class property is converted by the notation's class
        /// converter, falling back to the unconverted property when the converter returns null, and
        /// its children are searched for the setting. A List property has its children searched
        /// directly. For example, for a List holding X(v), asking for X returns v. The result is
        /// null when SubExpr is null or nothing matches.
        /// </summary>
        internal override MathOnlyObj GetStyleSetting(int whichSettingId)
        {
            MathOnlyObj styleProperty = null;
            if (SubExpr!=null)
            {
                foreach (SettingProperty conditionProperty in SubExpr.MathExpr.GetStyleProperties())
                {
                    MathOnlyObj ifExpr = conditionProperty.Expression;
                    if (ifExpr.NameID == NamesStyleSheets.Class && ifExpr.ParameterCount == 1)
                    {
                        // When the Class setting itself is requested, the Class property is used
                        // as it stands without conversion.
                        if (whichSettingId != ifExpr.NameID)
                        {
                            ifExpr = DataProvider.GetClassConverter(NotationID).ConvertClass(ifExpr) ?? ifExpr;
                            if (ifExpr != null)
                            {
                                foreach (MathOnlyObj classExpr in ifExpr)
                                {
                                    if (classExpr.NameID == whichSettingId)
                                    {
                                        ifExpr = classExpr;
                                    }
                                }
                            }
                        }
                    }
                    else if (ifExpr.NameID == NamesCode.List)
                    {
                        foreach (MathOnlyObj ifSetting in ifExpr)
                        {
                            if (ifSetting.NameID == whichSettingId)
                            {
                                ifExpr = ifSetting;
                            }
                        }
                    }
                    // Only a matching setting with exactly one parameter supplies a value.
                    if (ifExpr.NameID == whichSettingId && ifExpr.ParameterCount == 1)
                    {
                        styleProperty = ifExpr.Parameter(1);
                    }
                }
            }
            return styleProperty;
        }

        /// <summary>
        /// Generates the display of the expression.
        /// </summary>
        internal override void GenerateDisplayInTask(DispatcherPriority priority)
        {
            NamedTimer subTimer = SymTimer.Start("GenerateDisplayInTask");
            // Does nothing except timing when DataProvider is null. Unlike GenerateDisplay, it
            // neither updates the size nor rebuilds the visuals.
            if (DataProvider != null)
            {
                Validate(HighlightExpression.MathExpr);
                DocumentSettingInfo docSettingInfo = new DocumentSettingInfo(BuildModuleSettings(), GetRequiredType(TypeComparer));
                Generator.Update(HighlightExpression, docSettingInfo, TypeComparer);
            }
            subTimer.Stop();
        }

        /// <summary>
        /// Generates the display of the expression.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            NamedTimer subTimer = SymTimer.Start("Validate");
            // Validation runs before the generator, so the display is built from a checked
            // expression.
            Validate(HighlightExpression.MathExpr);
            subTimer.Stop();
            DocumentSettingInfo docSettingInfo = new DocumentSettingInfo(BuildModuleSettings(), GetRequiredType(TypeComparer));
            Generator.Update(HighlightExpression, docSettingInfo, TypeComparer);
            HighlightExpression.UpdateSize();
            VisualsChanged();
        }

        /// <summary>
        /// Update the edit mode, which determines whether to edit the symbol or what symbol it is.
        /// </summary>
        /// <param name="newEditMode">The new edit mode.</param>
        /// <param name="newUndoGroup">Indicates a new undo group should be created for undos.</param>
        internal override void UpdateEditMode(EditType newEditMode, bool newUndoGroup, bool hasUndo = true)
        {
            // Marks the highlight as changed before the base class switches modes, so the next
            // render redraws it for the new mode.
            HighlightExpression.SetVisualHighlightChanged();
            base.UpdateEditMode(newEditMode, newUndoGroup, hasUndo);
        }

        internal void GeneratePrintDisplay()
        {
            // Same steps as GenerateDisplay, but with no required type and no validation.
            DocumentSettingInfo docSettingInfo = new DocumentSettingInfo(BuildModuleSettings(), (MathInfo)null);
            Generator.Update(HighlightExpression, docSettingInfo, TypeComparer);
            HighlightExpression.UpdateSize();
            VisualsChanged();
        }

        /// <summary>
        /// Sets up the UI based commands for the view.
        /// </summary>
        /// <returns>The command binding collection used by the view or null.</returns>
        internal override CommandBindingCollection SetupCommands()
        {
            // Extends the base bindings with ReplaceExpression. The base collection is expected to
            // be non-null, because Add is called on it directly.
            CommandBindingCollection bindingCollection = base.SetupCommands();
            bindingCollection.Add(new CommandBinding(CommandList.ReplaceExpression, ExecuteReplaceExpression, CanExecuteReplaceExpression));
            return bindingCollection;
        }

        /// <summary>
        /// Cleans up data after a commmand has executed.
        /// </summary>
        /// <param name="command">The command that was executed.</param>
        public override void CommandComplete(IActionCommand command)
        {
            NamedTimer subTimer = SymTimer.Start("MathExpressionContent-CommandComplete");
            DocumentReplaceExpression command2 = command as DocumentReplaceExpression;
            if (command2 != null)
            {
                // Text inserts and deletes keep SubExpr and EditMode and only redraw and
                // reposition the caret.
                if (command2.Replacement is ExpressionReplacementTextInsert)
                {
                    UpdateDisplayOnTextEdit();
                }
                else if (command2.Replacement is ExpressionReplacementTextDelete)
                {
                    UpdateDisplayOnTextEdit();
                }
                else
                {
                    // Any other replacement picks SubExpr again and switches to the replacement's
                    // NewEditMode without starting a new undo group.
                    UpdateDisplayOnReplace();
                    UpdateEditMode(command2.Replacement.NewEditMode, false, true);
                }
            }
            subTimer.Stop();
            // The base handler runs after this item's display has been updated.
            base.CommandComplete(command);
        }

        /// <summary>
        /// Gets a sequence of expression contents.
        /// </summary>
        /// <returns>The collection of expression contents.</returns>
        internal override IEnumerable<MathExpressionContent> GetExpressionList()
        {
            // A single expression lists only itself.
            yield return this;
        }

        /// <summary>
        /// Gets a sequence of document content that corresponds to the expression or document contents for a module.
        /// </summary>
        /// <returns>
        /// The list of document content for a module or a expression.
        /// </returns>
        internal override IEnumerable<ContentBase> GetContentList()
        {
            yield return this;
        }

        /// <summary>
        /// Gets whether an expression has an annotation item for it.
        /// </summary>
        /// <param name="whichMark">The type of mark to look for.</param>
        /// <returns>True if expression has an annotation item, otherwise false.</returns>
        internal override bool HasMark(MarkType whichMark)
        {
            // Without a selected part there are no marks to report.
            return SubExpr != null && SubExpr.MathExpr.HasMark(whichMark);
        }

        /// <summary>
        /// Clears all marks of the specified type.
        /// </summary>
        /// <param name="whichMark">The type of marks to clear.</param>
        internal override void ClearHighlightMark(MarkType whichMark)
        {
            SubExpr?.MathExpr.ClearHighlightMark(whichMark);
        }

        /// <summary>
        /// Gets whether a find and replace operation can be performed on an expression.
        /// </summary>
        /// <returns>Always true.</returns>
        internal override bool IsFindReplaceEnabled()
        {
            return true;
        }

        /// <summary>
        /// Gets the expression whose parameters will be searched.
        /// </summary>
        /// <returns>The expression whose children will be searched.</returns>
        internal override MathOnlyObj GetFindExpression()
        {
            if (SubExpr == null)
            {
                // With nothing selected, the whole expression is searched.
                return HighlightExpression.MathExpr;
            }
            return SubExpr.MathExpr;
        }

        /// <summary>
        /// Gets the information for the selected item's properties.
        /// </summary>
        internal override IPropertiesInfo GetPropertiesInfo()
        {
            return new ExprPropertiesInfo(this);
        }

        /// <summary>
        /// Gets whether this expression content is enabled to process the gesture.
        /// </summary>
        /// <param name="gesture">The gesture to check.</param>
        /// <returns>True is the gesture can be processed.</returns>
        internal override bool CanProcess(SymGesture gesture)
        {
            // A non-editable item accepts no gesture.
            if (!Editable)
            {
                return false;
            }
            SymKeyGesture keyGesture = gesture as SymKeyGesture;
            if (keyGesture != null)
            {
                if (keyGesture.Modifiers == ModifierKeys.None)
                {
                    switch (keyGesture.Key)
                    {
                        case Key.Return:
                        case Key.Insert: return true;
                        // Delete alone applies only when a part smaller than the whole expression
                        // is selected. Deleting the whole expression is left to other handlers.
                        case Key.Delete: return HighlightExpression != SubExpr;
                    }
                }
                else if ((keyGesture.Modifiers == ModifierKeys.Control) && (keyGesture.Key == Key.Insert || keyGesture.Key == Key.Delete))
                {
                    // Ctrl+Insert and Ctrl+Delete are always accepted. Other keys and non-key
                    // gestures fall through to false.
                    return true;
                }
            }
            return false;
        }

        internal override IInputElement MouseElement()
        {
            return View;
        }

        /// <summary>
        /// Returns a string that represent the item's data.
        /// </summary>
        /// <returns>A string representing the item's data.</returns>
        public override string ToString()
        {
            return "MathExpressionContent - " + HighlightExpression.MathExpr.ToString();
        }

        /// <summary>
        /// Converts the item to a Math symbol expression.
        /// </summary>
        /// <returns>An equivalent Sym database expression.</returns>
        public override MathInfo ToSym()
        {
            // Type inference runs over the whole expression, not only the selected part.
            return TypeInferencer.Inference(HighlightExpression.MathExpr, TypeComparer, null);
        }

        internal override bool HasHighlight()
        {
            return HighlightExpression.MathExpr.HasHighlight();
        }

        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            // Items in the excluded list keep their highlight.
            if (excludedItems == null || !excludedItems.Contains(this))
            {
                if (SubExpr != null)
                {
                    HighlightExpression.ClearHighlight();
                    // Any expanded term is flattened back once the selection goes away.
                    if (IsExpanded)
                    {
                        HighlightExpression.MathExpr.Flatten(TypeComparer, false);
                    }
                    SubExpr = null;
                    // Caret now returns null because SubExpr is null, so bindings are told to
                    // refresh.
                    ViewModel.OnPropertyChanged("Caret");
                }
                else
                {
                    HighlightExpression.ClearHighlight();
                }
            }
        }

        internal override void SetHighlight()
        {
            SetHighlightSubExpr(HighlightExpression);
        }

        /// <summary>
        /// Replaces the selection: all marks on the whole expression are cleared before expr is
        /// marked. If Flatten returns true, the display is regenerated and SubExpr is taken from
        /// the new display instead of the passed wrapper.
        /// </summary>
        internal void SetHighlightSubExpr(SymExpression expr)
        {
            if (expr != null)
            {
                HighlightExpression.MathExpr.ClearHighlight();
                expr.MathExpr.SetHighlightProperty(1);
                if (HighlightExpression.MathExpr.Flatten(TypeComparer, false))
                {
                    GenerateDisplay(true);
                    expr = HighlightExpression.GetSubExpr(EditMode);
                }
                SubExpr = expr;
                HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Adds to the selection: only marks inside clickedExpr are cleared, so highlights
        /// elsewhere in the expression stay.
        /// </summary>
        internal void AddHighlightSubExpr(SymExpression clickedExpr)
        {
            if (clickedExpr != null)
            {
                clickedExpr.MathExpr.ClearHighlight();
                clickedExpr.MathExpr.SetHighlightProperty(1);
                if (HighlightExpression.MathExpr.Flatten(TypeComparer, false))
                {
                    GenerateDisplay(true);
                    clickedExpr = HighlightExpression.GetSubExpr(EditMode);
                }
                SubExpr = clickedExpr;
                HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Removes marks under clickedExpr. A full regeneration happens only when Flatten returns
        /// true; otherwise a plain re-render is enough. Afterwards nothing is selected.
        /// </summary>
        internal void ClearHighlightSubExpr(SymExpression clickedExpr)
        {
            if (clickedExpr != null)
            {
                clickedExpr.MathExpr.ClearHighlight();
                if (HighlightExpression.MathExpr.Flatten(TypeComparer, false))
                {
                    GenerateDisplay(true);
                }
                else
                {
                    RenderVisuals(RenderType.NothingChanged);
                }
                SubExpr = null;
                HighlightExpression.SetVisualHighlightChanged();
            }
        }

        /// <summary>
        /// Marks are left as they are. The display is flattened and regenerated only if an expanded
        /// term exists, then the given part becomes SubExpr.
        /// </summary>
        internal void SetHighlightText(SymExpression subExpr)
        {
            if (IsExpanded)
            {
                HighlightExpression.MathExpr.Flatten(TypeComparer, false);
                GenerateDisplay(true);
            }
            SubExpr = subExpr;
        }

        internal override void SetHighlightMultiple(MarkType startMark, MarkType endMark)
        {
            HighlightExpression.MathExpr.ClearHighlight();
            // Marks the whole expression from startMark to endMark, and the whole expression
            // becomes the selection.
            HighlightExpression.MathExpr.SetHighlightProperty(0, 0, startMark, endMark);
            SubExpr = HighlightExpression;
            if (IsExpanded)
            {
                HighlightExpression.MathExpr.Flatten(TypeComparer, false);
            }
            HighlightExpression.SetVisualHighlightChanged();
        }

        /// <summary>
        /// Overridable so derived items can supply their own replacement command type.
        /// </summary>
        internal virtual DocumentReplaceExpression GetReplaceExprCommand(ExpressionReplacement replacement)
        {
            return new DocumentReplaceExpression(replacement);
        }

        internal void ReplaceHighlightExpression(MathOnlyObj expr, MathLocation location = null)
        {
            // The replacement targets this item, and location may be null. CommandComplete later
            // refreshes the display according to the replacement kind.
            ExpressionReplacement replacement = new ExpressionReplacement(this, expr, location);
            DocumentReplaceExpression command = GetReplaceExprCommand(replacement);
            ProcessCommand(command);
        }

        /// <summary>
        /// Regenerates the display, then selects again only if something was selected before. If no
        /// part matches the current EditMode, the marks are cleared instead of leaving an empty
        /// selection.
        /// </summary>
        internal void UpdateDisplayOnly()
        {
            GenerateDisplay(true);
            if (SubExpr != null)
            {
                SubExpr = HighlightExpression.GetSubExpr(EditMode);
                if (SubExpr != null)
                {
                    SetCaretPosition();
                }
                else
                {
                    HighlightExpression.MathExpr.ClearHighlight();
                }
            }
        }

        internal void UpdateSubExpr()
        {
            // Falls back to highlighting and selecting the whole expression, so SubExpr is never
            // null afterwards.
            SubExpr = HighlightExpression.GetSubExpr(EditMode);
            if (SubExpr == null)
            {
                HighlightExpression.ClearHighlight();
                HighlightExpression.SetHighlight(true);
                SubExpr = HighlightExpression;
            }
        }

        /// <summary>
        /// Keeps an existing selection. Otherwise it tries GetSubExpr, and then the whole
        /// expression, so the caret always has an owner.
        /// </summary>
        private void UpdateDisplayOnTextEdit()
        {
            if (SubExpr == null)
            {
                SubExpr = HighlightExpression.GetSubExpr(EditMode);
            }
            if (SubExpr == null)
            {
                SubExpr = HighlightExpression;
            }
            SetRenderingChanged(true);
            SetCaretPosition();
        }

        internal void UpdateDisplayOnReplace()
        {
            SetRenderingChanged(true);
            // Unlike UpdateSubExpr, this may leave SubExpr null when no part matches EditMode.
            SubExpr = HighlightExpression.GetSubExpr(EditMode);
        }

        internal override bool CanCopy()
        {
            return SubExpr != null;
        }

        internal override bool CanCut()
        {
            // Cutting the whole expression is a decision for the parent container.
            if (HighlightExpression == SubExpr)
            {
                return ParentContent.CanCut();
            }
            return Editable && SubExpr != null;
        }

        internal override bool CanPaste()
        {
            // For a selected part, paste needs an editable item and clipboard data in one of three
            // formats. A non-editable item shows a message and refuses. With nothing selected the
            // result is false, and a whole-expression selection goes to the parent.
            if (HighlightExpression != SubExpr)
            {
                if (SubExpr != null)
                {
                    if (Editable)
                    {

                        if (SymClipboard.ContainsData(SymClipboardFormat.SymExpressionDataFormat))
                        {
                            return true;
                        }
                        if (SymClipboard.ContainsData(SymClipboardFormat.MathMLDataFormat))
                        {
                            return true;
                        }
                        if (SymClipboard.ContainsData(SymClipboardFormat.InkMLDataFormat))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        NotEditableMessage();
                    }
                }
                return false;
            }
            return ParentContent.CanPaste();
        }

        internal override bool CanDelete()
        {
            // A non-editable item refuses even when the whole expression is selected.
            if (Editable)
            {
                if (HighlightExpression == SubExpr)
                {
                    return ParentContent.CanDelete();
                }
                return SubExpr != null;
            }
            return false;
        }

        internal override bool CanSetNamespace()
        {
            // Offered only for a selected name with no object definition known to TypeComparer.
            if (Editable && SubExpr != null && SubExpr.MathExpr != null && TypeComparer.GetObjectDefinitionList(SubExpr.MathExpr.NameID) == null)
            {
                return true;
            }
            return false;
        }

        internal override bool CanGoToDefinition()
        {
            return (SubExpr != null);
        }

        internal override void SetNamespace()
        {
            // Opens autocomplete in namespace mode through the command pipeline.
            ShowAutocomplete command = new ShowAutocomplete(AutocompleteMode.GoToNamespace);
            ProcessCommand(command);
        }

        internal override void GoToDefinition()
        {
            // Reads SubExpr without a check, so CanGoToDefinition must hold first.
            GoToDefinition command = new GoToDefinition(SubExpr.MathExpr.NameID);
            ProcessCommand(command);
        }
    }
}
