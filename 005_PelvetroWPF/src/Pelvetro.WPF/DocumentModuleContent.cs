/*
 * Shows a document module as a free-form canvas of positioned items: math expressions and
 * expression containers, each wrapped in a view-model kept in contentList, plus three margin
 * visuals drawn on the MathDocument list canvas. Construction, and a member rename that swaps the
 * container, rebuild the items from Module.Items(), clear the highlight, rebuild the margins and
 * then render. CommandComplete changes contentList for add, delete and list commands before
 * handing on to the base class. The class also binds WPF commands for list formatting, alignment,
 * vertical spacing and export, works out mouse hit-testing and shift-click range selection, and
 * serializes the module through ToSym.
 */
using Exceptionless;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;

namespace Pelvetro.WPF
{
    public class DocumentModuleContent : ModuleContentBase
    {
        /// <summary>
        /// Null when there is no container, or when its Member is not a DocumentModule.
        /// </summary>
        public DocumentModule Module
        {
            get
            {
                return container?.Member as DocumentModule;
            }
        }
        /// <summary>
        /// The getter has a side effect: a module comparer whose IsValid is false is rebuilt from
        /// the data provider before it is returned. The data provider's own comparer is used only
        /// when the module, or its comparer, is missing.
        /// </summary>
        public override ITypeComparer TypeComparer
        {
            get
            {
                if (Module != null && Module.TypeComparer != null)
                {
                    if (!Module.TypeComparer.IsValid) Module.UpdateTypeComparer(DataProvider);
                    return Module.TypeComparer;
                }
                return DataProvider.TypeComparer;
            }
        }
        /// <summary>
        /// Starts false and is flipped only by ExecuteShowPositioners. UpdateDisplayPositioners
        /// copies the value to every item's adorners and to the margin visuals.
        /// </summary>
        public bool ShowPositioners { get; private set; } = false;
        /// <summary>
        /// A lazy filter that runs again on each enumeration, so it always reflects the current
        /// contentList. Container items are excluded.
        /// </summary>
        private IEnumerable<MathExpressionContent> MathExpressions
        {
            get { return contentList.Where(nxt => nxt is MathExpressionContent).Cast<MathExpressionContent>(); }
        }
        /// <summary>
        /// The observable item collection that the view binds to. It holds the same items that
        /// contentList enumerates.
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<VisualViewModel> Expressions { get { return contentList.Items; } }
        /// <summary>
        /// Keeps the margin visuals so they can be taken off the canvas before a rebuild. It stays
        /// empty while the View is not a MathDocument.
        /// </summary>
        private readonly List<MarginVisual> marginVisuals = new List<MarginVisual>();
        private readonly ViewModelList<VisualViewModel, PositionedContent> contentList =
            new ViewModelList<VisualViewModel, PositionedContent>();

        public override ModuleSettings ModuleSettings { get { return Module.ModuleSettings; } }
        /// <summary>
        /// True when either the base content or the module settings report a moved position.
        /// </summary>
        public override bool PositionChanged { get { return base.PositionChanged || Module.ModuleSettings.PositionChanged; } }

        /// <summary>
        /// The order matters. BuildExpressions needs Module to fill contentList, the highlight is
        /// cleared once items exist, and the positioner step relies on the margins that were just
        /// built. Rendering happens here only when the caller asks for it.
        /// </summary>
        public DocumentModuleContent(MemberContainer container, IDataProvider dataProvider, bool updateRendering = false)
            : base(container, dataProvider, null)
        {
            BuildExpressions();
            ClearHighlight();
            BuildMarginVisuals();
            UpdateDisplayPositioners();
            if (updateRendering) UpdateRendering();
        }
        /// <summary>
        /// Old visuals are removed from the canvas before new ones are made, so repeated calls do
        /// not stack duplicates. Left, center and right margins are created in that order. The list
        /// is left untouched when the View is not a MathDocument.
        /// </summary>
        private void BuildMarginVisuals()
        {
            if (View is MathDocument document)
            {
                foreach (var nextMarginVisual in marginVisuals) document.listCanvas.RemoveVisual(nextMarginVisual);
                marginVisuals.Clear();
                var marginExpr = ModuleSettings.GetMarginByName(NamesHidden.LeftMargin);
                var marginVisual = new MarginVisual(document.listCanvas, marginExpr);
                marginVisuals.Add(marginVisual);
                document.listCanvas.AddVisual(marginVisual);
                marginExpr = ModuleSettings.GetMarginByName(NamesHidden.CenterMargin);
                marginVisual = new MarginVisual(document.listCanvas, marginExpr);
                marginVisuals.Add(marginVisual);
                document.listCanvas.AddVisual(marginVisual);
                marginExpr = ModuleSettings.GetMarginByName(NamesHidden.RightMargin);
                marginVisual = new MarginVisual(document.listCanvas, marginExpr);
                marginVisuals.Add(marginVisual);
                document.listCanvas.AddVisual(marginVisual);
            }
        }
        private void BuildExpressions()
        {
            // Iterates over a snapshot, because removing items from the live list while
            // enumerating it would break the enumeration.
            foreach (var nxtExpr in contentList.ToList()) contentList.Remove(nxtExpr);
            // Module items that are neither a SymExpression nor an ExpressionContainer get no
            // view-model.
            foreach (var nextExpr in Module.Items())
            {
                if (nextExpr is SymExpression symExpr)
                {
                    var mathContent = new MathExpressionContent(symExpr, this);
                    contentList.Add(mathContent);
                }
                else if (nextExpr is ExpressionContainer container)
                {
                    var exprContainerContent = new ExpressionContainerContent(container, this);
                    contentList.Add(exprContainerContent);
                }
            }
            // Flags every new item so the next GenerateDisplay draws all of them.
            foreach (var content in contentList)
            {
                content.SetRenderingChanged(true);
            }
        }
        /// <summary>
        /// Margin visuals are refreshed only while positioners are shown, and only those reporting
        /// HasChanged. After that, each item whose RenderingChanged flag is set regenerates its own
        /// display.
        /// </summary>
        internal override void GenerateDisplay(bool normalPriority = true)
        {
            if (ShowPositioners)
            {
                foreach (var marginVisual in marginVisuals)
                {
                    if (marginVisual.HasChanged) marginVisual.Update();
                }
            }
            foreach (var nxtExpr in GetContentList())
            {
                if (nxtExpr.RenderingChanged) nxtExpr.GenerateDisplay();
            }
        }
        /// <summary>
        /// Forwards to the list canvas, and does nothing without a MathDocument view.
        /// </summary>
        public override void InvalidateMeasure()
        {
            if (View is MathDocument document)
            {
                document.listCanvas.InvalidateMeasure();
            }
        }
        /// <summary>
        /// Rebuilds only the item list. Margins and highlight are left as they are.
        /// </summary>
        protected override void RebuildDisplay()
        {
            BuildExpressions();
        }
        public override void UpdateTypeComparer()
        {
            Module.UpdateTypeComparer(DataProvider);
        }
        /// <summary>
        /// Positioner state is synced before the base update runs, so the update sees current
        /// adorner flags.
        /// </summary>
        internal override void UpdateModuleDisplay()
        {
            UpdateDisplayPositioners();
            base.UpdateModuleDisplay();
        }
        /// <summary>
        /// The adorner flag is written, and a highlight redraw requested, only for items whose flag
        /// differs. This avoids needless redraws. Margins are built lazily if none exist yet, and
        /// every margin then gets Enabled set and Update called without any check.
        /// </summary>
        private void UpdateDisplayPositioners()
        {
            foreach (var content in contentList)
            {
                if (content != null)
                {
                    if (content.PositionedObject.PositionAdorners != ShowPositioners)
                    {
                        content.PositionedObject.PositionAdorners = ShowPositioners;
                        content.PositionedObject.SetVisualHighlightChanged();
                    }
                }
            }
            if (marginVisuals.Count == 0) BuildMarginVisuals();
            foreach (var marginVisual in marginVisuals)
            {
                marginVisual.Enabled = ShowPositioners;
                marginVisual.Update();
            }
        }
        /// <summary>
        /// Clearing the DataContexts of the popup, properties grid and toolbar detaches those
        /// controls from this content before the list and the base class shut down.
        /// </summary>
        public override void Shutdown()
        {
            if (View is MathDocument document)
            {
                document.autocompletePopup.DataContext = null;
                document.propertiesGrid.DataContext = null;
                document.textToolbar.DataContext = null;
            }
            contentList.Shutdown();
            base.Shutdown();
        }
        internal override void UpdateBeforeSave()
        {
            foreach (var content in contentList) content.UpdateBeforeSave();
        }
        /// <summary>
        /// Returns the first item whose caret-marked child is the item's own object, meaning the
        /// caret sits on the whole item. When no item qualifies, the module itself counts as
        /// active.
        /// </summary>
        internal override ContentBase GetActiveContent()
        {
            foreach (var nxtContent in contentList)
            {
                if (nxtContent.PositionedObject.GetMarkedChild(MarkType.Caret) == nxtContent.PositionedObject) return nxtContent;
            }
            return this;
        }
        internal override IEnumerable<MathExpressionContent> GetExpressionList()
        {
            return MathExpressions;
        }
        internal override IEnumerable<ContentBase> GetContentList()
        {
            return contentList;
        }
        internal override int GetItemIndex(ContentBase nxtExpr)
        {
            // Content that is not a PositionedContent gets -1.
            if (nxtExpr is PositionedContent nxtPositioned) { return contentList.IndexOf(nxtPositioned); }
            return -1;
        }
        internal override void Disconnect()
        {
            // The caret is disabled before the base disconnect runs.
            Caret.Enabled = false;
            base.Disconnect();
        }
        /// <summary>
        /// Yields the math object of each expression's highlight expression in reading order, as
        /// given by DocumentOrderedExpressions. Containers are skipped.
        /// </summary>
        internal override IEnumerable<MathOnlyObj> GetExportList()
        {
            foreach (var mathContent in DocumentOrderedExpressions().Where(item => item is MathExpressionContent).Cast<MathExpressionContent>())
            {
                yield return mathContent.HighlightExpression.MathExpr;
            }
        }
        /// <summary>
        /// Only the first expression whose math object equals the target is used. The old highlight
        /// is cleared first, so only the target ends up highlighted. The bring-into-view and
        /// rendering flags make it scroll into view on the next draw. If nothing matches, nothing
        /// changes.
        /// </summary>
        private void HighlightGoToExpr(GoToExpression gotoCmd)
        {
            foreach (var nxtMathExpressionContent in MathExpressions)
            {
                if (nxtMathExpressionContent.HighlightExpression.MathExpr == gotoCmd.Expr)
                {
                    ClearHighlight();
                    nxtMathExpressionContent.SetHighlight();
                    nxtMathExpressionContent.BringIntoViewFlag = true;
                    nxtMathExpressionContent.SetRenderingChanged(true);
                    ProcessCommand(new NotifyHighlightChange());
                    return;
                }
            }
        }
        /// <summary>
        /// Handles commands that finished elsewhere. A GoTo is acted on only when it targets this
        /// container. Save and render notifications map to UpdateBeforeSave and UpdateRendering,
        /// and everything else goes to the base class.
        /// </summary>
        public override void ExternalCommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.GoToExpression:
                    var gotoCmd = (GoToExpression)command;
                    if (gotoCmd.Container == Container) HighlightGoToExpr(gotoCmd);
                    break;
                case ActionCommandType.UpdateMemberName:
                    // Looks up the container by LoadID in the active link list. The same object
                    // means nothing to do, and no entry means the member is gone, so the form is
                    // closed. A different object means this content rebinds to it and rebuilds in
                    // the constructor's order, this time always rendering.
                    var visibleListMember = DataProvider.Doc.ActiveLinkList.GetByLoadID(container.LoadID);
                    if (visibleListMember != container)
                    {
                        if (visibleListMember == null)
                        {
                            DataProvider.FormManager.CloseContainer(container);
                        }
                        else
                        {
                            container = visibleListMember;
                            BuildExpressions();
                            ClearHighlight();
                            BuildMarginVisuals();
                            UpdateRendering();
                        }
                    }
                    break;
                case ActionCommandType.NotifySave:
                    UpdateBeforeSave();
                    break;
                case ActionCommandType.NotifyRender:
                    UpdateRendering();
                    break;
                default:
                    base.ExternalCommandComplete(command);
                    break;
            }
        }
        /// <summary>
        /// Only selections whose ContainerID is this container are considered. Each expression
        /// whose math object matches a find's GoToExpr is replaced and flagged for redraw. The
        /// highlight is notified once at the end, whether or not anything matched.
        /// </summary>
        protected override void ExternalCmdCompleteFindReplace(MakeReplacementCommmand findReplaceCmd)
        {
            var highlightedFinds = findReplaceCmd.Selected.Where(nxt => nxt.ContainerID == container.ID);
            foreach (var nextFind in highlightedFinds)
            {
                foreach (var nxtExpr in MathExpressions)
                {
                    if (nxtExpr.HighlightExpression.MathExpr == nextFind.GoToExpr)
                    {
                        nxtExpr.HighlightExpression.MathExpr.ReplaceBy(nextFind.GoToExpr);
                        nxtExpr.SetRenderingChanged(true);
                    }
                }
            }
            highlight.CommandComplete(new NotifyHighlightChange());
        }
        internal override IInputElement MouseElement()
        {
            // Mouse input needs the MathDocument canvas, so any other view throws.
            if (View is not MathDocument document) throw new Exception("Invalid View");
            return document.listCanvas;
        }
        internal override IEnumerable<MathInfo> ToSymData()
        {
            foreach (var nxtContent in contentList)
            {
                // One symbolic entry per item, in list order.
                yield return nxtContent.ToSym();
            }
        }
        /// <summary>
        /// Containers report highlight through ExprContainer.IsHighlighted, and other items through
        /// HasHighlight. The result is lazy and keeps list order, so callers that enumerate it
        /// several times repeat the scan each time.
        /// </summary>
        internal override IEnumerable<ContentBase> GetHighlightedItems()
        {
            foreach (var nxtContent in contentList)
            {
                if (nxtContent is ExpressionContainerContent exprContainer)
                {
                    if (exprContainer.ExprContainer.IsHighlighted()) yield return exprContainer;
                }
                else if (nxtContent.HasHighlight())
                {
                    yield return nxtContent;
                }
            }
        }
        /// <summary>
        /// Toggles between Connect and Basic. Any mode other than Connect moves to Connect. The
        /// status and drag-mode texts are refreshed only when a view-model exists.
        /// </summary>
        public override void NextDragMode()
        {
            if (dragMode == DragMode.Connect)
            {
                dragMode = DragMode.Basic;
            }
            else
            {
                dragMode = DragMode.Connect;
            }
            if (ViewModel != null)
            {
                ViewModel.OnPropertyChanged(nameof(ModuleViewModelBase.StatusText));
                ViewModel.OnPropertyChanged(nameof(DocumentModuleViewModel.DragModeText));
            }
        }
        internal override void BringIntoView()
        {
            foreach (var content in contentList)
            {
                content.BringIntoView();
            }
        }
        internal override IEnumerable<PelvetroClipboardFormat> SupportedClipboardFormats()
        {
            // Both expression formats are offered only when at least one highlighted item is a
            // math expression. Otherwise the sequence is empty.
            if (GetHighlightedItems().Count(nxt => nxt is MathExpressionContent) > 0)
            {
                yield return PelvetroClipboardFormat.Expression;
                yield return PelvetroClipboardFormat.DragExpressions;
            }
        }
        /// <summary>
        /// Returns null instead of an empty DataObject when no format produced data, so callers can
        /// skip starting a drag.
        /// </summary>
        internal DataObject BuildDragDataObject()
        {
            var anyFormats = false;
            var output = new DataObject();
            if (AddDragData(output, PelvetroClipboardFormat.DragExpressions))
            {
                anyFormats = true;
            }
            if (!anyFormats) return null;
            return output;
        }
        private bool AddDragData(DataObject dataObject, PelvetroClipboardFormat format)
        {
            var data = GetDragData(format);
            if (data != null)
            {
                // Data is stored under the name that PelvetroClipboard.FormatName gives for the
                // format.
                dataObject.SetData(PelvetroClipboard.FormatName(format), data);
                return true;
            }
            return false;
        }
        /// <summary>
        /// Only DragExpressions produces data. The result is the XML of the dragged expression
        /// list, or null when that list is empty or the format is different.
        /// </summary>
        private string GetDragData(PelvetroClipboardFormat format)
        {
            if (format == PelvetroClipboardFormat.DragExpressions)
            {
                var content = new DraggedExpressionListClipboardData(this);
                if (content.ExprList.Count > 0) return content.ToXml().ToString();
            }
            return null;
        }
        /// <summary>
        /// Places the expression's top-left corner at the drop point, then inserts it through an
        /// insert command carrying the caller's undo grouping. The display is generated straight
        /// after, so the pasted item is drawn at once.
        /// </summary>
        internal override void PasteExpression(SymExpression expr, Point location, bool isNewUndoGroup)
        {
            expr.LocateAt(location.X, location.Y, DispBoxCorner.TL);
            var mathContent = new MathExpressionContent(expr, this);
            var command = new DocumentInsertPositionedContent(mathContent) { NewUndoGroup = isNewUndoGroup };
            ProcessCommand(command);
            mathContent.GenerateDisplay();
        }
        /// <summary>
        /// Only math expressions are removed, through an undoable delete command. Containers and
        /// other content return false.
        /// </summary>
        internal override bool Remove(ContentBase content)
        {
            if (content is MathExpressionContent mathContent)
            {
                var remove = new DocumentDeletePositionedContent(mathContent);
                ProcessCommand(remove);
                return true;
            }
            return false;
        }
        internal override bool RemovedById(int id, bool newUndoGroup)
        {
            // Uses the first item with the matching ID. Missing IDs and non-math items return
            // false.
            var content = contentList.FirstOrDefault(item => item.ID == id);
            if (content != null)
            {
                if (content is MathExpressionContent mathContent)
                {
                    var command = new DocumentDeletePositionedContent(mathContent);
                    ProcessCommand(command);
                    return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Keeps contentList in step with finished document commands, and calls the base handler
        /// for every command afterwards. Added items are flagged for rendering, and single add or
        /// delete also refreshes properties.
        /// </summary>
        public override void CommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                case ActionCommandType.AddContent:
                    // A command of type AddContent that is not a DocumentInsertPositionedContent
                    // is ignored here.
                    var insertCmd = command as DocumentInsertPositionedContent;
                    if (insertCmd != null)
                    {
                        contentList.Add(insertCmd.Positioned);
                        insertCmd.Positioned.SetRenderingChanged(true);
                        UpdateProperties();
                    }
                    break;
                case ActionCommandType.DeleteContent:
                    if (command is DocumentDeletePositionedContent deleteCmd)
                    {
                        RemoveContent(deleteCmd.PositionedContent);
                        UpdateProperties();
                    }
                    break;
                case ActionCommandType.DeleteList:
                    if (command is DocumentDeleteExpressionList deleteListCmd)
                    {
                        RemoveExpressionList(deleteListCmd.ContentList);
                    }
                    break;
                case ActionCommandType.InsertList:
                    if (command is DocumentInsertExpressionList insertListCmd)
                    {
                        // The typed foreach casts each element, so every element of ExprList must
                        // be a MathExpressionContent or the cast throws.
                        foreach (MathExpressionContent expr in insertListCmd.ExprList)
                        {
                            contentList.Add(expr);
                            expr.SetRenderingChanged(true);
                        }
                    }
                    break;
                default:
                    break;
            }
            base.CommandComplete(command);
        }
        /// <summary>
        /// Outside the module's display rectangle a press always starts drag-and-drop. Inside it, a
        /// math item is draggable when in Expression or Name mode with its whole SubExpr
        /// highlighted, or in Text mode with the pointer inside the highlight box. A highlighted
        /// container is always draggable. Every other case is an ordinary mouse-down for selection.
        /// </summary>
        internal override DragType CanDrag(ClickInfo info)
        {
            if (GetDispRect().Contains(info.ScrolledPosition))
            {
                var highlightedItem = GetHighlightedItems().FirstOrDefault();
                if (highlightedItem is MathExpressionContent mathContent)
                {
                    if ((EditMode == EditType.Expression || EditMode == EditType.Name)
                    && mathContent.HighlightExpression == mathContent.SubExpr)
                    {
                        return DragType.DragDrop;
                    }
                    if (EditMode == EditType.Text
                    && mathContent.HighlightExpression.InBox(info.ScrolledPosition))
                    {
                        return DragType.DragDrop;
                    }
                }
                else if (highlightedItem is ExpressionContainerContent)
                {
                    return DragType.DragDrop;
                }
                return DragType.MouseDown;
            }
            return DragType.DragDrop;
        }
        internal override void MouseLeftUpShift(ContentClickInfo info)
        {
            // Extends the selection from the Start mark to the clicked item, within the nearest
            // container shared by both. Name mode is first switched to Expression mode. Each
            // sibling is then marked by position. Example: caret at 1 and click at 4 in six items
            // gives 0 cleared, 1 Start, 2 and 3 plain highlight, 4 Caret, 5 cleared.
            if (info.ClickedContent is PositionedContent positionedContent) // otherwise nothing to select
            {
                var activeContainer = GetActiveContainer();
                var commonContainer = GetCommonContainer(positionedContent.PositionedObject.ParentObj as ExpressionContainer, activeContainer);
                if (commonContainer != null)
                {
                    if (EditMode == EditType.Name)
                    {
                        ActiveContent.SetRenderingChanged(true);
                        ProcessCommand(new EditModeChangeCommand(EditMode, EditType.Expression, true));
                    }
                    var clickIndex = commonContainer.IndexOfChild(positionedContent.PositionedObject);
                    var caretIndex = commonContainer.GetMarkIndex(MarkType.Start);
                    // If either index is missing from the common container, the selection is left
                    // unchanged and no notification is sent.
                    if (clickIndex >= 0 && caretIndex >= 0)
                    {
                        for (var indx = 0; indx < commonContainer.Count; indx++)
                        {
                            var positionedExpr = commonContainer[indx];
                            var nextContent = GetPositionedContent(positionedExpr);
                            // When the caret and the click share an index, the caret branch runs
                            // first, so that item gets only the Start mark.
                            if (indx < caretIndex && indx < clickIndex) nextContent.HighlightedContent.ClearHighlight();
                            else if (indx == caretIndex) nextContent.HighlightedContent.SetHighlightMultiple(MarkType.Start, MarkType.None);
                            else if (indx == clickIndex) nextContent.HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.Caret);
                            else if (IsBetween(indx, caretIndex, clickIndex)) nextContent.HighlightedContent.SetHighlightMultiple(MarkType.None, MarkType.None);
                            else nextContent.HighlightedContent.ClearHighlight();
                        }
                        var notifyCmd = new NotifyHighlightChange() { UpdateProperties = true };
                        ProcessCommand(notifyCmd);
                    }
                }
            }
        }
        /// <summary>
        /// The test is strictly exclusive and works in either direction. For example, IsBetween(3,
        /// 4, 1) is true, but IsBetween(1, 1, 4) is false.
        /// </summary>
        private static bool IsBetween(int index, int startPos, int caretPos)
        {
            if (index > startPos && index < caretPos) return true;
            if (index > caretPos && index < startPos) return true;
            return false;
        }
        /// <summary>
        /// Climbs from container through its ancestors. At each level it checks equality or
        /// containment both ways against activeContainer, and returns the outer of the two when one
        /// holds the other. A null at either side, including running past the top, gives null,
        /// which makes shift-click do nothing.
        /// </summary>
        private static ExpressionContainer GetCommonContainer(ExpressionContainer container, ExpressionContainer activeContainer)
        {
            if (container != null && activeContainer != null)
            {
                if (container == activeContainer) return container;
                if (container.ContainsChild(activeContainer)) return container;
                if (activeContainer.ContainsChild(container)) return activeContainer;
                var common = GetCommonContainer(container.ParentObj as ExpressionContainer, activeContainer);
                if (common != null) return common;
            }
            return null;
        }
        /// <summary>
        /// The parent of the active item when that parent is an ExpressionContainer, otherwise
        /// null.
        /// </summary>
        private ExpressionContainer GetActiveContainer()
        {
            var positionedContent = ActiveContent as PositionedContent;
            if (positionedContent != null && positionedContent.PositionedObject.ParentObj is ExpressionContainer container)
                return container;
            return null;
        }
        /// <summary>
        /// In Expression mode a double-click makes an empty box, and in Text mode an empty text.
        /// Other modes do nothing.
        /// </summary>
        internal override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            if (EditMode == EditType.Expression)
            {
                InsertNewEmptyBox(info.ScrolledPosition);
            }
            else if (EditMode == EditType.Text)
            {
                InsertNewEmptyText(info.ScrolledPosition);
            }
        }
        internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // With exactly one highlighted math item, the expression menu is bound to it. With
            // several highlighted items, or one that is not math, the same menu is bound to null.
            // With nothing highlighted, the document menu is used. Each GetHighlightedItems call
            // rescans the list.
            if (GetHighlightedItems().Count() == 1 && GetHighlightedItems().First() is MathExpressionContent mathContent)
            {
                ExpressionContextMenu.Menu.Update(mathContent);
                ViewModel.CurrentMenu = ExpressionContextMenu.Menu;
            }
            else if (GetHighlightedItems().Any())
            {
                ExpressionContextMenu.Menu.Update(null);
                ViewModel.CurrentMenu = ExpressionContextMenu.Menu;
            }
            else
            {
                DocumentModuleContextMenu.Update(this);
                ViewModel.CurrentMenu = DocumentModuleContextMenu.Menu;
            }
        }
        /// <summary>
        /// Sets the drag cursor from the drag mode. Marking the event handled every time stops WPF
        /// from applying its default drag cursors.
        /// </summary>
        internal override void GiveFeeback(object sender, GiveFeedbackEventArgs e)
        {
            switch (dragMode)
            {
                case DragMode.Connect:
                    Mouse.SetCursor(Cursors.SizeAll);
                    break;
                case DragMode.Basic:
                    Mouse.SetCursor(Cursors.Arrow);
                    break;
                default:
                    break;
            }
            e.Handled = true;
        }
        public override MathInfo ToSym()
        {
            // Registers the module's name through the shared name list, then serializes with the
            // returned ID.
            int docModId = MathCommon.NameList.RegisterName("DocumentModule", "UITest");
            return ToSymDocModule(docModId);
        }
        /// <summary>
        /// Repeats until no container qualifies, searching again after each one because every pass
        /// reshapes the tree. The container's highlight passes to its children, and the children
        /// are taken out. When nested, the container is removed from its parent and the children
        /// are spliced in at its old index in their original order. The container's content is then
        /// deleted. Example: parent [A, C(x, y), B] becomes [A, x, y, B].
        /// </summary>
        public void DeleteUnnecessaryContainers(ProcessInfo info)
        {
            ExpressionContainerContent unnecessaryContainer = UnnecessaryContainer();
            while (unnecessaryContainer != null)
            {
                MoveHighlight(unnecessaryContainer);
                var exprsToMove = unnecessaryContainer.ExprContainer.ToList();
                foreach (var nextExpr in exprsToMove)
                {
                    ProcessCommandInfo(new DocumentRemoveFromContainer(nextExpr, unnecessaryContainer.ExprContainer), info);
                }
                if (unnecessaryContainer.ExprContainer.ParentObj is ExpressionContainer parentContainer)
                {
                    var index = parentContainer.IndexOf(unnecessaryContainer.ExprContainer);
                    ProcessCommandInfo(new DocumentRemoveFromContainer(unnecessaryContainer.ExprContainer, parentContainer), info);
                    foreach (var nextExpr in exprsToMove)
                    {
                        ProcessCommandInfo(new DocumentAddToContainer(nextExpr, parentContainer, index++), info);
                    }
                }
                ProcessCommandInfo(new DocumentDeletePositionedContent(unnecessaryContainer), info);
                unnecessaryContainer = UnnecessaryContainer();
            }
        }
        /// <summary>
        /// The first container item, in list order, that ShouldDelete accepts. Null when none does.
        /// </summary>
        private ExpressionContainerContent UnnecessaryContainer()
        {
            return GetContentList()
                .Where(item => item is ExpressionContainerContent container && ShouldDelete(container.ExprContainer))
                .Cast<ExpressionContainerContent>().FirstOrDefault();
        }
        /// <summary>
        /// A container is redundant when it is empty, or when it is a ContentList holding a single
        /// child, or a ContentList nested directly in another ContentList.
        /// </summary>
        private static bool ShouldDelete(ExpressionContainer exprContainer)
        {
            if (exprContainer.Count <= 0) return true;
            if (exprContainer.ContainerExpr.NameID == NamesRegions.ContentList && exprContainer.Count == 1) return true;
            if (exprContainer.ContainerExpr.NameID == NamesRegions.ContentList)
            {
                if (exprContainer.ParentObj is ExpressionContainer parentContainer && parentContainer.ContainerExpr.NameID == NamesRegions.ContentList)
                    return true;
            }
            return false;
        }
        /// <summary>
        /// A highlighted container hands its highlight to each child before it is dissolved, so the
        /// selection survives the cleanup. Every child must be a PositionedPaintObj for the foreach
        /// cast.
        /// </summary>
        private static void MoveHighlight(ExpressionContainerContent unnecessaryContainer)
        {
            if (unnecessaryContainer.ExprContainer.IsHighlighted())
            {
                foreach (PositionedPaintObj positionedExpr in unnecessaryContainer.ExprContainer)
                {
                    positionedExpr.SetHighlight(true);
                }
            }
        }
        /// <summary>
        /// Only the first command takes the caller's NewUndoGroup, and the flag is then set to
        /// false. This makes the whole cleanup one undo step. Commands go through
        /// info.ProcessContent, not through this object.
        /// </summary>
        private static void ProcessCommandInfo(IActionCommand command, ProcessInfo info)
        {
            command.NewUndoGroup = info.NewUndoGroup;
            info.ProcessContent.ProcessCommand(command);
            info.NewUndoGroup = false;
        }
        internal override bool CanPaste()
        {
            if (ActiveContent == null) return true;  // Nothing selected, can paste as new element
            if (ActiveContent is MathExpressionContent)
            {
                return true;
            }
            return true;
        }
        /// <summary>
        /// Among items whose rectangle holds the point, picks the one with the smallest height,
        /// then the smallest width. With nested or overlapping items this chooses the tightest one.
        /// </summary>
        internal PositionedContent GetMouseOverContent(Point mouseLocation)
        {
            return
                contentList.Where(item => item.PositionedObject.GetDispRect().Contains(mouseLocation))
                           .OrderBy(item => item.PositionedObject.YSize)
                           .ThenBy(item => item.PositionedObject.XSize)
                           .FirstOrDefault();
        }
        /// <summary>
        /// Only items reporting a moved position recompute it.
        /// </summary>
        internal override void UpdatePositions()
        {
            foreach (var content in contentList)
            {
                if (content.PositionChanged) content.PositionedObject.UpdatePosition();
            }
        }
        /// <summary>
        /// Extends the base bindings. The two list-select commands reuse the can-execute tests of
        /// the plain bulleted and numbered commands.
        /// </summary>
        internal override CommandBindingCollection SetupCommands()
        {
            var commands = base.SetupCommands();
            commands.Add(new CommandBinding(CommandList.Export, ExecuteExport));
            commands.Add(new CommandBinding(TextEditCommandList.IncreaseIndentCommand, ExecuteIncreaseIndent, CanExecuteIncreaseIndent));
            commands.Add(new CommandBinding(TextEditCommandList.DecreaseIndentCommand, ExecuteDecreaseIndent, CanExecuteDecreaseIndent));
            commands.Add(new CommandBinding(TextEditCommandList.BulletedListCommand, ExecuteBulleted, CanExecuteBulleted));
            commands.Add(new CommandBinding(TextEditCommandList.NumberedListCommand, ExecuteNumbered, CanExecuteNumbered));
            commands.Add(new CommandBinding(TextEditCommandList.BulletedListSelectCommand, ExecuteBulletedListSelect, CanExecuteBulleted));
            commands.Add(new CommandBinding(TextEditCommandList.NumberedListSelectCommand, ExecuteNumberedListSelect, CanExecuteNumbered));
            commands.Add(new CommandBinding(TextEditCommandList.AlignLeftCommand, ExecuteAlignLeft, CanExecuteAlign));
            commands.Add(new CommandBinding(TextEditCommandList.AlignCenterCommand, ExecuteAlignCenter, CanExecuteAlign));
            commands.Add(new CommandBinding(TextEditCommandList.AlignRightCommand, ExecuteAlignRight, CanExecuteAlign));
            commands.Add(new CommandBinding(TextEditCommandList.ClearStylesCommand, ExecuteClearStyles, CanExecuteClearStyles));
            commands.Add(new CommandBinding(CommandList.EnterCommand, ExecuteEnter));
            commands.Add(new CommandBinding(CommandList.InsertCommand, ExecuteInsert));
            commands.Add(new CommandBinding(CommandList.DocumentInsertSpace, ExecuteInsertSpace));
            commands.Add(new CommandBinding(CommandList.DocumentDeleteSpace, ExecuteDeleteSpace));
            commands.Add(new CommandBinding(CommandList.SelectItemInDocumentExplorer, ExecuteSelectItemInDocumentExplorer));
            commands.Add(new CommandBinding(CommandList.DragModeCommand, ExecuteDragModeCommand));
            commands.Add(new CommandBinding(CommandList.ShowPositioners, ExecuteShowPositioners));
            commands.Add(new CommandBinding(CommandList.ValidatePositioners, ExecuteValidatePositioners));
            return commands;
        }
        /// <summary>
        /// The two list popups exclude each other: opening the numbered one closes the bullet one,
        /// and the numbered one toggles. The numbered popup content is refreshed even when the
        /// toolbar view is some other type.
        /// </summary>
        private void ExecuteNumberedListSelect(object sender, ExecutedRoutedEventArgs e)
        {
            if (toolbarContent.View is TextEditToolbar toolbar)
            {
                toolbar.PopupBullet.IsOpen = false;
                toolbar.PopupNumbered.IsOpen = !toolbar.PopupNumbered.IsOpen;
            }
            toolbarContent.UpdateNumberListPopup();
        }
        /// <summary>
        /// Mirrors the numbered case, closing the numbered popup and toggling the bullet popup.
        /// </summary>
        private void ExecuteBulletedListSelect(object sender, ExecutedRoutedEventArgs e)
        {
            if (toolbarContent.View is TextEditToolbar toolbar)
            {
                toolbar.PopupNumbered.IsOpen = false;
                toolbar.PopupBullet.IsOpen = !toolbar.PopupBullet.IsOpen;
            }
            toolbarContent.UpdateBulletPopup();
        }
        /// <summary>
        /// A math item qualifies only when its whole SubExpr is highlighted, and a container item
        /// always qualifies. Any other active content, such as the module itself, qualifies when
        /// more than one item is highlighted.
        /// </summary>
        private bool CanExecuteFormatting()
        {
            if (ActiveContent is MathExpressionContent exprContent)
            {
                if (exprContent.HighlightExpression == exprContent.SubExpr) return true;
            }
            else if (ActiveContent is ExpressionContainerContent)
            {
                return true;
            }
            else
            {
                if (GetHighlightedItems().Count() > 1) return true;
            }
            return false;
        }
        private void CanExecuteBulleted(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteFormatting();
            e.Handled = true;
        }
        private void ExecuteBulleted(object sender, ExecutedRoutedEventArgs e)
        {
            // When the parameter is not a BulletType, a bullet type wrapping NamesCore.None is
            // used. The command is sent only when a math item or container is active, but popups
            // close either way.
            var bulletType = e.Parameter as BulletType ?? new BulletType(new MathOnlyObj(NamesCore.None));
            if (ActiveContent is MathExpressionContent || ActiveContent is ExpressionContainerContent)
            {
                e.Handled = highlight.ProcessSymCommandNameId(NamesCommands.BulletedList, bulletType.BulletExpr);
            }
            toolbarContent.ClosePopups();
        }
        private void CanExecuteNumbered(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteFormatting();
            e.Handled = true;
        }
        private void ExecuteNumbered(object sender, ExecutedRoutedEventArgs e)
        {
            // Same fallback as bullets, wrapping NamesCore.None in a NumberingType.
            var numberingType = e.Parameter as NumberingType ?? new NumberingType(new MathOnlyObj(NamesCore.None));
            if (ActiveContent is MathExpressionContent || ActiveContent is ExpressionContainerContent)
                e.Handled = highlight.ProcessSymCommandNameId(NamesCommands.NumberedList, numberingType.NumberingExpr);
            toolbarContent.ClosePopups();
        }
        private void CanExecuteIncreaseIndent(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteFormatting();
            e.Handled = true;
        }
        /// <summary>
        /// The indent command runs only when a math expression is active. Popups close in every
        /// case.
        /// </summary>
        private void ExecuteIncreaseIndent(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is MathExpressionContent)
                e.Handled = highlight.ProcessSymCommandNameId(NamesCommands.IncreaseIndent, null);
            toolbarContent.ClosePopups();
        }
        private void CanExecuteDecreaseIndent(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteFormatting();
            e.Handled = true;
        }
        private void ExecuteDecreaseIndent(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is MathExpressionContent)
                e.Handled = highlight.ProcessSymCommandNameId(NamesCommands.DecreaseIndent, null);
            toolbarContent.ClosePopups();
        }
        /// <summary>
        /// Alignment applies only to top-level items, those with no parent object, and then follows
        /// the formatting rule.
        /// </summary>
        private void CanExecuteAlign(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ActiveContent is PositionedContent content && content.PositionedObject.ParentObj == null)
            {
                e.CanExecute = CanExecuteFormatting();
            }
            else
            {
                e.CanExecute = false;
            }
            e.Handled = true;
        }
        private void ExecuteAlignLeft(object sender, ExecutedRoutedEventArgs e)
        {
            SetMargin(NamesHidden.LeftMargin);
            toolbarContent.ClosePopups();
        }
        private void ExecuteAlignCenter(object sender, ExecutedRoutedEventArgs e)
        {
            SetMargin(NamesHidden.CenterMargin);
            toolbarContent.ClosePopups();
        }
        private void ExecuteAlignRight(object sender, ExecutedRoutedEventArgs e)
        {
            SetMargin(NamesHidden.RightMargin);
            toolbarContent.ClosePopups();
        }
        /// <summary>
        /// Maps the margin expression's name to an alignment. Any other name gives None.
        /// </summary>
        private static AlignmentType LookupAlignment(SymExpression marginExpr)
        {
            if (marginExpr.MathExpr.NameID == NamesHidden.LeftMargin) return AlignmentType.Left;
            if (marginExpr.MathExpr.NameID == NamesHidden.CenterMargin) return AlignmentType.Center;
            if (marginExpr.MathExpr.NameID == NamesHidden.RightMargin) return AlignmentType.Right;
            return AlignmentType.None;
        }
        /// <summary>
        /// Each highlighted positioned item gets a SetMarginCommand through its own ProcessCommand.
        /// Only the first opens a new undo group, so one alignment change undoes as a single step.
        /// Items that are not positioned are skipped.
        /// </summary>
        private void SetMargin(int marginNameId)
        {
            bool isUndoGroup = true;
            var alginType = LookupAlignment(ModuleSettings.GetMarginByName(marginNameId));
            foreach (var item in GetHighlightedItems())
            {
                if (item is PositionedContent positionedContent)
                {
                    item.ProcessCommand(new SetMarginCommand(positionedContent.PositionedObject, alginType) { NewUndoGroup = isUndoGroup });
                    isUndoGroup = false;
                }
            }
            ProcessCommand(new NotifyHighlightChange());
        }
        /// <summary>
        /// CanExecute is set only when a positioned item is active. Otherwise it keeps the event's
        /// default, while the event is still marked handled.
        /// </summary>
        private void CanExecuteClearStyles(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ActiveContent is PositionedContent)
            {
                e.CanExecute = ActiveContent.IsEnabledStyle || ClearStylesEnabled();
            }
            e.Handled = true;
        }
        /// <summary>
        /// True as soon as any highlighted math item's SubExpr carries a rendering setting
        /// property.
        /// </summary>
        private bool ClearStylesEnabled()
        {
            foreach (var item in GetHighlightedItems())
            {
                if (item is MathExpressionContent mathExprContent)
                {
                    var subExpr = mathExprContent.SubExpr;
                    if (subExpr != null && HasStyleProperty(subExpr.MathExpr))
                        return true;
                }
            }
            return false;
        }
        /// <summary>
        /// Looks for a SettingProperty whose expression name is the rendering setting.
        /// </summary>
        private static bool HasStyleProperty(MathOnlyObj expr)
        {
            foreach (var nxtProperty in expr.Properties.Items)
            {
                if (nxtProperty is SettingProperty settingProperty && settingProperty.Expression.NameID == NamesSettings.RenderingName)
                    return true;
            }
            return false;
        }
        private void ExecuteClearStyles(object sender, ExecutedRoutedEventArgs e)
        {
            e.Handled = highlight.ProcessSymCommandNameId(NamesCommands.ClearStyles, null);
            toolbarContent.ClosePopups();
        }
        /// <summary>
        /// On OK the module's export info is cleared of changes, then given the chosen file and the
        /// exporter at the selected index, and an export command runs. A command error is shown
        /// only when it carries a message. Any exception raised while building or running the
        /// dialog is caught and shown in a message box.
        /// </summary>
        private void ExecuteExport(object sender, ExecutedRoutedEventArgs e)
        {
            try
            {
                var exportInfo = Module.ExportInfo;
                var content = new ExportModuleContent(this, exportInfo);
                var exportModule = new ExportModule { DataContext = content.ViewModel };
                if (exportModule.ShowDialog() == true)
                {
                    exportInfo.ClearChanged();
                    exportInfo.ExportFile = content.ExportFile;
                    exportInfo.Exporter = content.ExportList[content.ExportSelectedIndex];

                    ExportModuleCommand command = new ExportModuleCommand(this);
                    ProcessCommand(command);
                    if (command.Status == ActionCommandStatus.Error && command.ErrorMessage != null)
                        MessageBox.Show(string.Format("Error: {0}", command.ErrorMessage), "Error in export");
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(string.Format("The following error occurred in the export: {0}", ex.Message), "Error during export");
            }
        }
        private void ExecuteDragModeCommand(object sender, ExecutedRoutedEventArgs e)
        {
            NextDragMode();
        }
        private void ExecuteValidatePositioners(object sender, ExecutedRoutedEventArgs e)
        {
            // Opens a modal validation window over contentList and the module settings, centered
            // on screen and owned by the main form.
            var content = new PositionerValidationContent(this.contentList, Module.ModuleSettings);
            var positionerValidation = new PositionerValidation
            {
                DataContext = content.ViewModel,
                WindowStartupLocation = WindowStartupLocation.CenterScreen,
                ShowInTaskbar = true,
                Owner = UICommon.MainForm,
            };
            positionerValidation.ShowDialog();
        }
        private void ExecuteShowPositioners(object sender, ExecutedRoutedEventArgs e)
        {
            // Toggles the flag, syncs adorners and margins, and then broadcasts the new state.
            ShowPositioners = !ShowPositioners;
            UpdateDisplayPositioners();
            ProcessCommand(new NotifyShowPositionersCommand(ShowPositioners));
        }
        /// <summary>
        /// With an item active, Enter is replayed to it as a key gesture. At module level, an empty
        /// box is inserted at the last click.
        /// </summary>
        private void ExecuteEnter(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is PositionedContent)
            {
                var keyDown = new ProcessKeyGesture(new PelvetroKeyGesture(Key.Enter, ModifierKeys.None));
                KeyDown(keyDown);
            }
            else if (ActiveContent is DocumentModuleContent)
            {
                InsertNewEmptyBox(LastClick);
            }
        }
        /// <summary>
        /// Same routing as Enter, but with the Insert key.
        /// </summary>
        private void ExecuteInsert(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is PositionedContent)
            {
                var keyDown = new ProcessKeyGesture(new PelvetroKeyGesture(Key.Insert, ModifierKeys.None));
                KeyDown(keyDown);
            }
            else if (ActiveContent is DocumentModuleContent)
            {
                InsertNewEmptyBox(LastClick);
            }
        }
        /// <summary>
        /// With an item active, Ctrl+Insert is replayed to it. At module level, top-level items
        /// below the last click move down by 120.
        /// </summary>
        private void ExecuteInsertSpace(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is PositionedContent)
            {
                var keyDown = new ProcessKeyGesture(new PelvetroKeyGesture(Key.Insert, ModifierKeys.Control));
                KeyDown(keyDown);
            }
            else if (ActiveContent is DocumentModuleContent)
            {
                AddSpace(LastClick.Y, 120);
            }
        }
        /// <summary>
        /// At module level, this closes the gap below the last click, capped at 200. Example: click
        /// Y 300, tops at 250 (bottom 280), 400 and 520. minNextY is 400 and maxNextYStart is 280,
        /// so 120 is removed. With nothing above, the gap is measured from 0, and a gap of zero or
        /// less does nothing.
        /// </summary>
        private void ExecuteDeleteSpace(object sender, ExecutedRoutedEventArgs e)
        {
            if (ActiveContent is PositionedContent)
            {
                var keyDown = new ProcessKeyGesture(new PelvetroKeyGesture(Key.Delete, ModifierKeys.Control));
                KeyDown(keyDown);
            }
            else if (ActiveContent is DocumentModuleContent)
            {
                var yPos = LastClick.Y;
                var exprsBelow = MathExpressions.Where(nxt => nxt.HighlightExpression.GetCornerY(DispBoxCorner.TL) > yPos);
                if (exprsBelow.Any())
                {
                    var minNextY = exprsBelow.Min(nxt => nxt.HighlightExpression.GetCornerY(DispBoxCorner.TL));
                    var exprsAbove = MathExpressions.Where(nxt => nxt.HighlightExpression.GetCornerY(DispBoxCorner.TL) <= yPos);
                    double maxNextYStart = 0;
                    if (exprsAbove.Any()) maxNextYStart = exprsAbove.Max(nxt => nxt.HighlightExpression.GetCornerY(DispBoxCorner.BL));
                    var spaceDeleted = Math.Min(minNextY - maxNextYStart, 200);
                    if (spaceDeleted > 0) AddSpace(LastClick.Y, -spaceDeleted);
                }
            }
        }
        private void ExecuteSelectItemInDocumentExplorer(object sender, ExecutedRoutedEventArgs e)
        {
            // Asks the document explorer to select this module's container, by ID.
            var selectItem = new SelectItemInDocumentExplorer(container.ID);
            ProcessCommand(selectItem);
        }
        /// <summary>
        /// Returns the next sibling inside the parent container. It is null at the last index or
        /// when the parent is not a container. Example: index 2 of 3 gives null.
        /// </summary>
        internal override PositionedPaintObj NextExpression(PositionedPaintObj subExpr)
        {
            if (subExpr.ParentObj is ExpressionContainer container)
            {
                var index = container.IndexOf(subExpr);
                if (index < container.Count - 1) return container[index + 1];
            }
            return null;
        }
        /// <summary>
        /// Returns the previous sibling. It is null at index 0 or when the parent is not a
        /// container.
        /// </summary>
        internal override PositionedPaintObj PreviousExpression(PositionedPaintObj subExpr)
        {
            if (subExpr.ParentObj is ExpressionContainer container)
            {
                var index = container.IndexOf(subExpr);
                if (index > 0) return container[index - 1];
            }
            return null;
        }
        /// <summary>
        /// Prints the current items with settings built by the base class.
        /// </summary>
        public override System.Windows.Documents.DocumentPaginator Print(Size pageSize)
        {
            var printContent = new PrintContent(DataProvider, contentList, BuildModuleSettings());
            return printContent.Print(pageSize);
        }
        /// <summary>
        /// Lists items inside the rectangle. An item with a container parent is left out when that
        /// parent also passes InRect, so a caught container is not repeated through its children.
        /// </summary>
        public override IEnumerable<PositionedContent> InRect(Rect rect)
        {
            foreach (var content in contentList)
            {
                if (content.PositionedObject.InRect(rect))
                {
                    if (content.PositionedObject.ParentObj is ExpressionContainer parentContainer)
                    {
                        if (!parentContainer.InRect(rect)) yield return content;
                    }
                    else
                    {
                        yield return content;
                    }
                }
            }
        }
        /// <summary>
        /// Returns the first hit, in list order, from any positioned item's own hit test.
        /// </summary>
        internal override PositionedPaintObj GetContentAt(Point startPoint)
        {
            foreach (var content in GetContentList())
            {
                if (content is PositionedContent positioned)
                {
                    var contentAt = positioned.PositionedObject.GetContentAt(startPoint);
                    if (contentAt != null) return contentAt;
                }
            }
            return null;
        }
        /// <summary>
        /// Uses three passes in order of priority. First, a math highlight box that holds the
        /// point. Second, whatever a container reports as nearest. Third, the math item whose
        /// nearest point is closest by straight-line distance, for example 5 for a point at (0, 0)
        /// and a nearest point at (3, 4). It is null when there are no math items.
        /// </summary>
        internal override PositionedPaintObj GetNearestContent(Point position)
        {
            PositionedPaintObj nearestContent = null;
            foreach (var content in GetContentList())
            {
                if (content is MathExpressionContent mathContent)
                {
                    if (mathContent.HighlightExpression.InBox(position))
                    {
                        return mathContent.HighlightExpression;
                    }
                }
            }
            foreach (var content in GetContentList())
            {
                if (content is ExpressionContainerContent containerContent)
                {
                    var foundObj = containerContent.GetNearestContent(position);
                    if (foundObj != null) return foundObj;
                }
            }
            var distance = Double.MaxValue;
            foreach (var content in GetContentList())
            {
                if (content is MathExpressionContent mathContent)
                {
                    var nextPoint = mathContent.PositionedObject.GetNearestPointInExpr(position);
                    var nextDistance = Math.Sqrt(Math.Pow(nextPoint.X - position.X, 2) + Math.Pow(nextPoint.Y - position.Y, 2));
                    if (nextDistance < distance)
                    {
                        distance = nextDistance;
                        nearestContent = mathContent.PositionedObject;
                    }
                }
            }
            return nearestContent;
        }
        /// <summary>
        /// Reading order sorts by Y and then by X. Items at (50, 100), (10, 200) and (20, 100) come
        /// out as (20, 100), (50, 100), (10, 200).
        /// </summary>
        internal override IEnumerable<PositionedContent> DocumentOrderedExpressions()
        {
            return contentList.OrderBy(expr => expr.PositionedObject.AbsY).ThenBy(expr => expr.PositionedObject.AbsX);
        }
        /// <summary>
        /// Yields every item whose rectangle holds the point, so overlapping items all come back.
        /// The module itself is yielded only when none match.
        /// </summary>
        internal IEnumerable<ContentBase> ObjectsAt(Point position)
        {
            var found = false;
            foreach (var item in contentList)
            {
                if (item.GetDispRect().Contains(position))
                {
                    yield return item;
                    found = true;
                }
            }
            if (!found) yield return this;
        }
        /// <summary>
        /// Adds the base data first, then the items. A single item is added directly, several are
        /// wrapped in a plain list, and none adds nothing.
        /// </summary>
        protected MathInfo ToSymDocModule(int docModId)
        {
            var output = new MathInfo(docModId, null, null, Predefined.TypeObject, TypeComparer);
            output = output.Add(base.ToSym());
            var dataList = ToSymData().ToList();
            if (dataList.Count == 1)
            {
                output = output.Add(dataList[0]);
            }
            else if (dataList.Count > 0)
            {
                output = output.Add(new MathInfo(NamesCore.PlainList, dataList, null, Predefined.TypeObject, TypeComparer));
            }
            return output;
        }
        private void RemoveContent(PositionedContent positionedContent)
        {
            contentList.Remove(positionedContent);
        }
        private void RemoveExpressionList(IEnumerable<PaintObj> list)
        {
            // The matches are copied to a list first, because removing from contentList during the
            // filtered enumeration would break it. Only math items whose highlight expression is
            // in the given list are removed.
            foreach (var content in MathExpressions.Where(item => list.Contains(item.HighlightExpression)).ToList())
            {
                contentList.Remove(content);
            }
        }
        /// <summary>
        /// The new box is given highlight property 1, and its position is clamped to non-negative
        /// values, so (-15, 40) becomes (0, 40). It is inserted with a bring-into-view flag, and
        /// the highlight change is announced afterwards.
        /// </summary>
        private void InsertNewEmptyBox(Point position)
        {
            ClearHighlight();
            var mathExpr = new SymExpression(MathCommon.NewEmptyBox());
            mathExpr.MathExpr.SetHighlightProperty(1);
            var boundedPosition = new Point(Math.Max(0, position.X), Math.Max(0, position.Y));
            mathExpr.LocateAt(boundedPosition.X, boundedPosition.Y, DispBoxCorner.TL);
            var command = new DocumentInsertPositionedContent(new MathExpressionContent(mathExpr, this) { BringIntoViewFlag = true });
            ProcessCommand(command);
            ProcessCommand(new NotifyHighlightChange());
        }
        /// <summary>
        /// Same flow as the empty box, but it inserts an empty text with highlight property 0.
        /// </summary>
        private void InsertNewEmptyText(Point position)
        {
            ClearHighlight();
            var mathExpr = new SymExpression(MathCommon.NewText(""));
            mathExpr.MathExpr.SetHighlightProperty(0);
            var boundedPosition = new Point(Math.Max(0, position.X), Math.Max(0, position.Y));
            mathExpr.LocateAt(boundedPosition.X, boundedPosition.Y, DispBoxCorner.TL);
            var command = new DocumentInsertPositionedContent(new MathExpressionContent(mathExpr, this) { BringIntoViewFlag = true });
            ProcessCommand(command);
            ProcessCommand(new NotifyHighlightChange());
        }
        /// <summary>
        /// Moves only top-level items whose top edge lies strictly below yPos. A negative amount
        /// pulls them up.
        /// </summary>
        private void AddSpace(double yPos, double spaceAdded)
        {
            var addSpace = new DocumentInsertSpace(contentList.Where(item => item.PositionedObject.ParentObj == null
            && item.PositionedObject.GetCornerY(DispBoxCorner.TL) > yPos).ToList(), spaceAdded);
            ProcessCommand(addSpace);
        }
        /// <summary>
        /// Resolves the clicked objects before the highlight sees the click, then closes any open
        /// toolbar popups.
        /// </summary>
        internal override void ProcessPreviewMouseClick(ContentClickInfo info)
        {
            info.SetClickedContent(ObjectsAt(info.ScrolledPosition));
            highlight.ProcessPreviewMouseClick(info);
            toolbarContent.ClosePopups();
        }
        /// <summary>
        /// Resolves the clicked objects the same way before the base handling runs.
        /// </summary>
        internal override void ProcessMouseClick(ContentClickInfo info)
        {
            info.SetClickedContent(ObjectsAt(info.ScrolledPosition));
            base.ProcessMouseClick(info);
            toolbarContent.ClosePopups();
        }
    }
}
