/*
 * Shows a unit test module's tests as one item per UnitTestInfo and keeps itemList in step with
 * UnitTestModule.UnitTests. InsertUnitTest and DeleteUnitTest change both lists together, and
 * BuildItemList rebuilds the display from the module. User edits go through ProcessCommand as
 * command objects rather than direct calls. A run started by ExecuteRunUnitTest sets Cancel. While
 * Cancel is set, the run and disable commands are unavailable; a completion notification from the
 * module clears it in UpdateAfterRun. Rendering, bring-into-view, save and highlight queries are
 * passed down to each item.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The content of a unit test module: one <see cref="UnitTestItemContent"/> per unit test of the module,
    /// which are inserted, deleted and run (through the UnitTestModuleTask) from here.
    /// </summary>
    public class UnitTestContent : ModuleContentBase
    {
        /// <summary>
        /// Kept in the same order as UnitTestModule.UnitTests, so an index means the same test in
        /// both lists.
        /// </summary>
        private readonly ViewModelList<UnitTestItemViewModel, UnitTestItemContent> itemList;

        /// <summary>
        /// The cast throws if the container's member is not a UnitTest.
        /// </summary>
        public UnitTest UnitTestModule => (UnitTest)Container.Member;

        internal ObservableCollection<UnitTestItemViewModel> Items => itemList.Items;

        // set while the tests of the module run; cancels them
        public Canceler Cancel { get; set; }

        /// <summary>
        /// Copied to a list, so callers can delete items while going through the result.
        /// </summary>
        internal IEnumerable<UnitTestItemContent> HighlightedItems => itemList.Where(item => item.HasHighlight()).ToList();

        public string TotalsText
        {
            get
            {
                var tests = UnitTestModule.UnitTests;
                var enabled = tests.Where(t => !t.Disabled).ToList();
                // Example: 10 tests with 2 disabled report 2 disabled. Passed, failed and errors
                // are counted among the 8 enabled only. The NotUnitTest statuses count as errors.
                // An enabled test in any other status is in none of the counts, so the parts need
                // not add up to the total.
                return string.Format("{0} tests: {1} passed, {2} failed, {3} errors, {4} disabled",
                    tests.Count,
                    enabled.Count(t => t.TestStatus == UnitTestStatus.Passed),
                    enabled.Count(t => t.TestStatus == UnitTestStatus.Failed),
                    enabled.Count(t => t.TestStatus == UnitTestStatus.Error || t.TestStatus == UnitTestStatus.NotUnitTest || t.TestStatus == UnitTestStatus.NotUnitTestErrorMessage),
                    tests.Count - enabled.Count);
            }
        }

        public UnitTestContent(MemberContainer container, IDataProvider dataProvider, bool updateRendering = false)
            : base(container, dataProvider, null)
        {
            itemList = new ViewModelList<UnitTestItemViewModel, UnitTestItemContent>();
            // The items exist before the view model is created with this content.
            BuildItemList();
            ViewModel = new UnitTestViewModel(this);

            // Rendering is only refreshed when the caller asks for it.
            if (updateRendering)
                UpdateRendering();
        }

        private void BuildItemList()
        {
            itemList.Clear();
            foreach (UnitTestInfo info in UnitTestModule.UnitTests)
                itemList.Add(new UnitTestItemContent(info, this));
        }

        public override void Shutdown()
        {
            // Cancels a running test run before the items are shut down.
            Cancel?.Cancel();
            itemList.Shutdown();
            base.Shutdown();
        }

        protected override void RebuildDisplay()
        {
            // The old items are shut down before new ones are built from the module's current
            // list.
            itemList.Shutdown();
            BuildItemList();
        }

        #region Unit test list

        // inserts the unit test into the module and the display
        internal void InsertUnitTest(int index, UnitTestItemContent item)
        {
            // An out-of-range index, including -1, appends. Example: with 3 items, index 7 becomes
            // 3.
            if (index < 0 || index > itemList.Count)
                index = itemList.Count;
            // Both lists are inserted at the same index to keep them aligned.
            UnitTestModule.UnitTests.Insert(index, item.TestInfo);
            item.ParentContent = this;
            itemList.Insert(index, item);
            // The new item becomes the only highlight, is scrolled into view, and the totals are
            // refreshed.
            ClearHighlight();
            item.SetHighlight();
            item.BringIntoViewFlag = true;
            ViewModel?.OnPropertyChanged(nameof(TotalsText));
        }

        // removes the unit test from the module and the display, and returns where it was
        internal int DeleteUnitTest(UnitTestItemContent item)
        {
            // When the item is not in the list this returns -1 and the module is left unchanged.
            int index = itemList.IndexOf(item);
            if (index >= 0)
            {
                UnitTestModule.UnitTests.Remove(item.TestInfo);
                itemList.Remove(item);
            }
            return index;
        }

        // highlights the unit test that took the place of a deleted one
        internal void SetHighlightAfterIndex(int index)
        {
            ClearHighlight();
            if (itemList.Count == 0)
                return;
            // Example: deleting the last of 4 items at index 3 leaves 3 items, so index 3 is
            // clamped to 2.
            if (index >= itemList.Count)
                index = itemList.Count - 1;
            itemList[index].SetHighlight();
            itemList[index].BringIntoViewFlag = true;
        }

        internal override int GetItemIndex(ContentBase nxtExpr)
        {
            // Any content other than a unit test item gives -1.
            return nxtExpr is UnitTestItemContent item ? itemList.IndexOf(item) : -1;
        }

        internal override bool Remove(ContentBase content)
        {
            // Checked in order: an item deletes itself; otherwise several highlighted items are
            // deleted by one command; otherwise content inside an item deletes that item.
            if (content is UnitTestItemContent item)
            {
                ProcessCommand(new DeleteUnitTest(item));
                return true;
            }
            var selected = HighlightedItems.ToList();
            if (selected.Count > 1)
            {
                ProcessCommand(new DeleteUnitTestList(selected, this));
                return true;
            }
            // A null content does not match this pattern, so the method returns false.
            if (content?.ParentContent is UnitTestItemContent parentItem)
            {
                ProcessCommand(new DeleteUnitTest(parentItem));
                return true;
            }
            return false;
        }

        // a new unit test at the end of the module (the items insert before or after themselves)
        internal override bool Insert()
        {
            // Index itemList.Count places the new test at the end.
            ProcessCommand(new InsertUnitTest(null, itemList.Count, this));
            ProcessCommand(new NotifyHighlightChange(true));
            return true;
        }

        #endregion

        #region Items

        public override IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
        {
            foreach (UnitTestItemContent item in itemList)
            {
                foreach (GenerateRenderingTask task in item.BuildRenderingTasks())
                    yield return task;
            }
        }

        public override void UpdateRendering()
        {
            foreach (UnitTestItemContent item in itemList)
                item.UpdateRendering();
        }

        internal override bool HasBringIntoViewFlag()
        {
            return itemList.Any(item => item.HasBringIntoViewFlag());
        }

        internal override void BringIntoView()
        {
            foreach (UnitTestItemContent item in itemList)
                item.BringIntoView();
        }

        internal override void UpdateBeforeSave()
        {
            foreach (UnitTestItemContent item in itemList)
                item.UpdateBeforeSave();
        }

        internal override ContentBase GetActiveContent()
        {
            foreach (UnitTestItemContent item in itemList)
            {
                // The first highlighted item's expression is active; with none highlighted, the
                // module content itself is.
                if (item.HasHighlight())
                    return item.Expression;
            }
            return this;
        }

        internal override IEnumerable<MathExpressionContent> GetExpressionList()
        {
            foreach (UnitTestItemContent item in itemList)
                yield return item.Expression;
        }

        internal override IEnumerable<ContentBase> GetContentList()
        {
            foreach (UnitTestItemContent item in itemList)
                yield return item;
        }

        internal override IEnumerable<ContentBase> GetHighlightedItems()
        {
            foreach (UnitTestItemContent item in itemList)
            {
                foreach (ContentBase highlighted in item.GetHighlightedItems())
                    yield return highlighted;
            }
        }

        #endregion

        #region Command handling

        internal override CommandBindingCollection SetupCommands()
        {
            var bindings = base.SetupCommands();
            bindings.Add(new CommandBinding(CommandList.InsertCommand, ExecuteInsert));
            bindings.Add(new CommandBinding(CommandList.RunUnitTestCommand, ExecuteRunUnitTest, CanExecuteHighlightedUnitTest));
            bindings.Add(new CommandBinding(CommandList.DisableUnitTestCommand, ExecuteDisableUnitTest, CanExecuteHighlightedUnitTest));
            return bindings;
        }

        private void ExecuteInsert(object sender, ExecutedRoutedEventArgs e)
        {
            // Handled as an Insert key press, so the menu command and the key take the same path.
            KeyDown(new ProcessKeyGesture(new PelvetroKeyGesture(Key.Insert, ModifierKeys.None)));
            e.Handled = true;
        }

        private void CanExecuteHighlightedUnitTest(object sender, CanExecuteRoutedEventArgs e)
        {
            // Unavailable while a run is in progress, that is while Cancel is not null.
            e.CanExecute = HighlightedItems.Any() && Cancel == null;
            e.Handled = true;
        }

        // runs the highlighted unit tests through the task that Run Selected starts
        private void ExecuteRunUnitTest(object sender, ExecutedRoutedEventArgs e)
        {
            // Cancel is set before the task starts so the CanExecute check already sees the run.
            // Requerying then greys out Run and Disable.
            Cancel = new Canceler();
            new UnitTestModuleTask(this, true, SynchronizationContext.Current).Start();
            CommandManager.InvalidateRequerySuggested();
            e.Handled = true;
        }

        // disables the highlighted unit tests, or enables them when the first is disabled
        private void ExecuteDisableUnitTest(object sender, ExecutedRoutedEventArgs e)
        {
            if (Editable)
            {
                var items = HighlightedItems.ToList();
                // The first highlighted item decides for all of them. Example: if the first is
                // disabled and the second enabled, both become enabled.
                bool disabled = !items[0].TestInfo.Disabled;
                foreach (UnitTestItemContent item in items)
                    ProcessCommand(new DisableUnitTest(Container, item, disabled));
            }
            else
                NotEditableMessage();
            e.Handled = true;
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            base.ExternalCommandComplete(command);
            UpdateAfterRun(command);
        }

        // the tests of this module ran (from the module or from the unit test runner): show their results
        private void UpdateAfterRun(IActionCommand command)
        {
            // Only these two notifications carry a container; any other command gives null and
            // returns.
            MemberContainer ranContainer = command switch
            {
                NotifyRunUnitTestsFromModule fromModule => fromModule.Container,
                NotifyRunUnitTestsFromRunner fromRunner => fromRunner.Container,
                _ => null
            };
            // Results from another module's run are ignored.
            if (ranContainer == null || ranContainer != Container)
                return;
            // After a run from this module only Cancel is cleared here; after a run from the
            // runner each item is updated.
            if (command is NotifyRunUnitTestsFromModule)
                Cancel = null;
            else
            {
                foreach (UnitTestItemContent item in itemList)
                    item.Update();
            }
            // In both cases the totals and the command availability are refreshed.
            ViewModel?.OnPropertyChanged(nameof(TotalsText));
            System.Windows.Input.CommandManager.InvalidateRequerySuggested();
        }

        #endregion
    }
}
