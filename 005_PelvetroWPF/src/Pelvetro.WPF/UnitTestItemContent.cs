/*
 * Represents one unit test row in a unit-test module editor. It owns the test's expression content
 * and, when the test has failed, a read-only actual-result content, and it forwards highlighting,
 * rendering, display generation and layout invalidation to both. A type comparer is built from the
 * test's declarations plus the module's let declarations, and is rebuilt lazily whenever it stops
 * being valid. After a run, UpdateAfterExecute calls Update, which rebuilds the comparer, replaces
 * or drops the actual result according to the test status, formats the error text, and raises
 * property-change notices on the paired view model so bound images and text refresh. The Enter,
 * Insert and Remove keys add or remove sibling tests through the parent UnitTestContent's item
 * list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using Pelvetro.Engine;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;
using System.Windows.Threading;
using Pelvetro;
using System.Windows;
using System.Windows.Input;
using Exceptionless;

namespace Pelvetro.WPF
{
    class UnitTestItemContent : ContentBase
    {
        /// <summary>
        /// Cached comparer. The TypeComparer getter rebuilds it when it is null or no longer valid,
        /// and Update and UpdateTypeComparer replace it directly.
        /// </summary>
        ITypeComparer typeComparer;

        public override ITypeComparer TypeComparer
        {
            get
            {
                // Rebuilding here means callers never receive a comparer whose IsValid has turned
                // false, at the cost of re-reading the module's let declarations.
                if (typeComparer == null || !typeComparer.IsValid)
                {                    
                    UpdateTypeComparer();
                }

                return typeComparer;
            }
        }

        public UnitTestInfo TestInfo;
        public UnitTestExpressionContent Expression { get; private set; }

        /// <summary>
        /// The expression is the part that carries the highlight, so it is reported as the
        /// highlighted content. The view model uses this to choose which context menu to show.
        /// </summary>
        public override ContentBase HighlightedContent
        {
            get { return Expression; }
        }

        public string ImageSource
        {
            get
            {
                if (TestInfo != null)
                {
                    // Failed and Error share the red icon. New, NotUnitTest and any other status
                    // fall through to the blank image, as does a null TestInfo.
                    switch (TestInfo.TestStatus)
                    {
                        case UnitTestStatus.Failed:
                        case UnitTestStatus.Error:
                            return UICommon.GetImageString(ImageType.RedX);

                        case UnitTestStatus.Passed:
                            return UICommon.GetImageString(ImageType.GreenCheck);
                        case UnitTestStatus.Running:
                            return UICommon.GetImageString(ImageType.UnitTestRunning);
                    }
                }
                return UICommon.GetImageString(ImageType.Blank);
            }
        }

        public string DisabledImageSource
        {
            get
            {
                // Disabled state is shown in a separate image slot, so a disabled test can show
                // both its status icon and the yellow exclamation.
                return TestInfo != null && TestInfo.Disabled ? UICommon.GetImageString(ImageType.YellowExclamation) : UICommon.GetImageString(ImageType.Blank);
            }
        }

        public UnitTestActualResult ActualResult { get; private set; }
        public string ErrorMessage { get; private set; }

        public override bool RenderingChanged
        {
            get
            {
                // Reports a change if either child changed. ActualResult can be null, which is why
                // it is checked first.
                return Expression.RenderingChanged || (ActualResult != null && ActualResult.RenderingChanged);
            }
        }

        public UnitTestItemContent(UnitTestInfo info, ContentBase parentContent)
            : base(parentContent)
        {
            this.TestInfo = info;
            // The let declarations are read through the parent, so the parent must be a
            // UnitTestContent whose container member is a UnitTest, or the casts in
            // GetLetDeclarationsFromModule fail.
            var letDeclarations = GetLetDeclarationsFromModule();
            typeComparer = DataProvider.GetTypeComparer(this.TestInfo.GetDeclarations(DataProvider, letDeclarations));

            //expression
            Expression = new UnitTestExpressionContent(info.UnitTestExpression, UnitTestItemContextMenu.Menu, this);
            ErrorMessage = string.Empty;
            // The view model constructor also assigns itself to this content's ViewModel, so the
            // pair is linked both ways.
            ViewModel = new UnitTestItemViewModel(this);

            //actual result
            if (TestInfo.TestStatus == UnitTestStatus.Failed)
            {
                // A test that is loaded as Failed shows its stored actual result at once, made
                // read-only. Other statuses start without one.
                ActualResult = new UnitTestActualResult(TestInfo.ActualResult, null, this);
                ActualResult.SetEditable(false);
            }            
        }

        internal override void UpdateBeforeSave()
        {
            Expression.UpdateBeforeSave();
        }

        public override void Shutdown()
        {
            if (Expression != null)
                Expression.Shutdown();
            if (ActualResult != null)
                ActualResult.Shutdown();
            base.Shutdown();
        }

        public override void CommandComplete(IActionCommand command)
        {
            //clear test results
            if (command.Command == ActionCommandType.ReplaceExpression)
            {
                // Replacing the test expression makes any earlier result stale. The status goes
                // back to New, and the result, error text and icons are cleared before the base
                // handling runs.
                ClearResult();
            }

            base.CommandComplete(command);
        }

        private MathBindingList GetLetDeclarationsFromModule()
        {
            // The cast chain goes from the parent content to UnitTestContent, then from its
            // container member to UnitTest. The constructor, UpdateTypeComparer and Update all
            // depend on this shape.
            var module = (UnitTest)(ParentContent as UnitTestContent).Container.Member;
            var letDeclarations = module.GetLetDeclarations(DataProvider);
            return letDeclarations;
        }

        public override void UpdateTypeComparer()
        {
            var letDeclarations = GetLetDeclarationsFromModule();
            typeComparer = DataProvider.GetTypeComparer(TestInfo.GetDeclarations(DataProvider, letDeclarations));
        }

        internal override bool Contains(PaintObj paintObj)
        {
            return Expression.Contains(paintObj) || base.Contains(paintObj);
        }

        internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            UnitTestItemContextMenu.Menu.Update(this.TestInfo);
            base.ContextMenuOpening(sender, e);
        }

        internal override void SetHighlight()
        {
            Expression.SetHighlight();
        }

        public override void SetRenderingChanged(bool changed)
        {
            Expression.SetRenderingChanged(changed);
            if (ActualResult != null)
                ActualResult.SetRenderingChanged(changed);
        }

        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            Expression.ClearHighlight(excludedItems);
            if (ActualResult != null)
                ActualResult.ClearHighlight(excludedItems);
        }

        internal override bool HasID(int id)
        {
            return Expression.HasID(id) || base.HasID(id);
        }

        internal override void GenerateDisplay(bool normalPriority = true)
        {
            Expression.GenerateDisplay(normalPriority);
            if (ActualResult != null)
                ActualResult.GenerateDisplay(normalPriority);
        }

        public override void UpdateRendering()
        {
            Expression.UpdateRendering();
            if (ActualResult != null)
                ActualResult.UpdateRendering();
        }

        internal override bool HasBringIntoViewFlag()
        {
            // Only this item and its expression are checked; the actual result's flag is not
            // consulted.
            if (BringIntoViewFlag)
                return true;
            if (Expression.BringIntoViewFlag)
                return true;
            return false;
        }

        internal override void BringIntoView()
        {
            Expression.BringIntoView();
            base.BringIntoView();
        }

        #region UnitTest controller functions

        private void ClearResult()
        {
            ClearActualResult();
            ErrorMessage = string.Empty;
            // Both the cached ErrorMessage and the one on TestInfo are reset, so a later Update,
            // which recomputes ErrorMessage from TestInfo, keeps it empty.
            TestInfo.ErrorMessage = null;
            TestInfo.TestStatus = UnitTestStatus.New;
                        
            // These names must match the UnitTestItemViewModel properties that the view binds to.
            // Each notice makes the binding re-read the value through the view model's getters.
            ViewModel.OnPropertyChanged("DisabledImageSource");
            ViewModel.OnPropertyChanged("ImageSource");
            ViewModel.OnPropertyChanged("ActualResult");
            ViewModel.OnPropertyChanged("ErrorMessage");
        }

        private void ClearActualResult()
        {
            if (ActualResult != null)
            {
                // The outgoing result's view element is captured before ActualResult is set to
                // null, because after that the view model's ActualResult getter returns null.
                FrameworkElement frameworkElement = null;
                if (ViewModel is UnitTestItemViewModel value)
                {
                    frameworkElement = value.ActualResult.View;
                }

                ActualResult = null;
                ViewModel.OnPropertyChanged("ActualResult");

                if (frameworkElement != null)
                {
                    // Forcing a new measure pass lets the layout shrink once the result view is
                    // gone.
                    frameworkElement.InvalidateMeasure();
                }
            }
        }

        internal void Update()
        {
            var letDeclarations = GetLetDeclarationsFromModule();
            typeComparer = DataProvider.GetTypeComparer(TestInfo.GetDeclarations(DataProvider, letDeclarations));

            //update the actual result
            switch (TestInfo.TestStatus)
            {
                case UnitTestStatus.Error:
                    ClearActualResult();                            
                    break;
                case UnitTestStatus.Failed:
                    // A failed result is rebuilt from scratch. The stale highlight on the stored
                    // result is cleared and the old content is dropped. A new content then has its
                    // display generated in a task at idle priority, its size and visuals built,
                    // and editing turned off.
                    TestInfo.ActualResult.ClearHighlight();
                    ClearActualResult();
                    ActualResult = new UnitTestActualResult(TestInfo.ActualResult, null, this);
                    ActualResult.GenerateDisplayInTask(DispatcherPriority.ApplicationIdle);
                    ActualResult.UpdateSize();
                    ActualResult.BuildVisuals();
                    ActualResult.SetEditable(false);
                    break;
                case UnitTestStatus.New:
                case UnitTestStatus.Passed:
                case UnitTestStatus.Running:
                    ClearActualResult();
                    break;
                case UnitTestStatus.NotUnitTest:
                    // NotUnitTest only shows a warning; the current actual result is left as it
                    // was.
                    MessageBox.Show("The selected expression in not a valid unit test.",
                                      "Invalid unit test", MessageBoxButton.OK);
                    break;

            }

            // For example, an engine error whose text is "x undefined" is shown as "Error: x
            // undefined", and a null error gives an empty string.
            ErrorMessage = TestInfo.ErrorMessage != null ? ("Error: " + TestInfo.ErrorMessage.Text) : string.Empty;


            ViewModel.OnPropertyChanged("DisabledImageSource");
            ViewModel.OnPropertyChanged("ImageSource");
            ViewModel.OnPropertyChanged("Expression");            
            ViewModel.OnPropertyChanged("ActualResult");
            ViewModel.OnPropertyChanged("ErrorMessage");
        }

        internal void UpdateAfterExecute(ExecutionDetailUnitTest details, List<OverflowEntry> overflowStack)
        {
            Update();

            // The parent's totals text depends on the status of the items, so it is refreshed
            // after each item update.
            ParentContent.ViewModel.OnPropertyChanged("TotalsText");

            if (details != null)
            {
                //output the resuls
                var command = new NotifyCommandExecutionDetails(details, overflowStack, TypeComparer);
                DataProvider.ProcessCommand(command);
            }
        }
        internal void Reset()
        {
            // Unlike ClearResult, this sets ErrorMessage to null, leaves the actual result in
            // place and raises no property-change notices, so the view keeps showing the old
            // values until something such as Update refreshes it.
            ErrorMessage = null;
            TestInfo.ErrorMessage = null;
            TestInfo.TestStatus = UnitTestStatus.New;
        }

        internal override bool HasHighlight() => Expression.HasHighlight();

        /// <summary>
        /// Yields at most two items, the expression and then the actual result, each only when it
        /// currently has a highlight.
        /// </summary>
        internal override IEnumerable<ContentBase> GetHighlightedItems()
        {
            if (Expression.HasHighlight())
                yield return Expression;
            if (ActualResult != null && ActualResult.HasHighlight())
                yield return ActualResult;
            yield break;
        }

        internal override void MouseMove(MouseInfo info)
        {
            Cursor cursor = null;
            // The mouse position is made relative to the expression. A hyperlink under it switches
            // the cursor to a hand; otherwise the override is set to null, which restores the
            // normal cursor.
            var link = Expression.HighlightExpression.GetHyperlink(GetRelativeMousePosition(info, Expression));
            if (link != null)
                cursor = Cursors.Hand;

            Mouse.OverrideCursor = cursor;
        }

        internal override IEnumerable<PelvetroClipboardFormat> SupportedClipboardFormats()
        {
            yield return PelvetroClipboardFormat.Expression;
            yield return PelvetroClipboardFormat.Expression;
            yield break;
        }

        internal override string ClipboardData(PelvetroClipboardFormat format)
        {
            switch (format)
            {
                case PelvetroClipboardFormat.Text:
                    // The Text format returns the test expression serialised as XML text.
                    return TestInfo.UnitTestExpression.ToXml().ToString();
                case PelvetroClipboardFormat.Expression:
                    // The Expression format is delegated to the active child content; when this
                    // item is itself active, null is returned.
                    if (ActiveContent != this)
                        return ActiveContent.ClipboardData(format);
                    break;
            }
            return null;
        }

        internal override bool CanCopy()
        {
            // The highlight being equal to SubExpr means the whole test expression is selected. A
            // failed test's result can be copied whenever it has a sub-expression.
            if (Expression.HighlightExpression == Expression.SubExpr)
                return true;
            if (ActualResult != null && ActualResult.SubExpr != null)
                return true;
            return false;
        }

        internal override bool CanPaste()
        {
            return PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression);
        }

        internal override bool CopyDefault()
        {
            if (Expression.HighlightExpression == Expression.SubExpr)
                return Expression.CopyDefault();
            if (ActualResult != null && ActualResult.SubExpr != null)
                return ActualResult.CopyDefault();
            return false;
        }

        internal override bool Enter()
        {
            if (Editable)
            {
                // With several items highlighted, Enter is handled by the parent instead.
                if (ParentContent != null && ParentContent.HasMultipleHighlights)
                    return ParentContent.Enter();

                if (Expression.HighlightExpression == Expression.SubExpr)
                {
                    // Enter on a fully selected test clears the highlight and inserts an empty
                    // test right after this one; for example, from index 2 the new test goes in at
                    // index 3. A highlight change is then announced.
                    var parent = (UnitTestContent)this.ParentContent;
                    parent.ClearHighlight(null);
                    var index = parent.Items.IndexOf((UnitTestItemViewModel)this.ViewModel);
                    InsertUnitTest command = new InsertUnitTest(null, index + 1, parent);
                    this.ProcessCommand(command);
                    this.ProcessCommand(new NotifyHighlightChange(true));
                    return true;
                }
            }
            else
                NotEditableMessage();
            return false;
        }

        internal override bool Insert()
        {
            if (Editable)
            {
                if (ParentContent != null && ParentContent.HasMultipleHighlights)
                    return false;

                if (Expression.HighlightExpression == Expression.SubExpr)
                {
                    // Insert places the new test at this item's own index, which puts it before
                    // this test. With multiple highlights it does nothing and returns false.
                    var parent = (UnitTestContent)this.ParentContent;
                    var index = parent.Items.IndexOf((UnitTestItemViewModel)this.ViewModel);
                    InsertUnitTest command = new InsertUnitTest(null, index, parent);
                    this.ProcessCommand(command);
                    this.ProcessCommand(new NotifyHighlightChange(true));
                }
            }
            else
                NotEditableMessage();
            return true;
        }

        internal override bool Remove(ContentBase content)
        {
            // Removal is passed to the parent only when the whole expression is selected; a
            // partial selection is not removed here.
            if (Expression.HighlightExpression == Expression.SubExpr)
            {
                if (ParentContent != null)
                    return ParentContent.Remove(content);
            }
            return false;
        }

        #endregion
    }
}
