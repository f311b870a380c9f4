/*
 * Drives the autocomplete popup by turning an AutocompleteListBase into the NameList of row view
 * models that the popup binds to, and by tracking which row is selected and highlighted. Open
 * takes a list and a locator, either directly or as the oldest entry queued by AddPending, and
 * then runs Update. Update cancels any earlier build, rebuilds NameList and selects the list's
 * start row. Keys, mouse clicks and typed shortcut characters move the selection, expand or
 * collapse child rows, or close the popup and hand the chosen item to the list's ApplyResult.
 * While the list is still pending, building or rendering, a commit only sets ApplyPending, and the
 * next Update performs it. Most members read autocompleteList without a null check, so they need
 * Open to have run first.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    public class AutocompleteContent : ContentBase
    {
        /// <summary>
        /// Token for the build started by the latest Update; it is cancelled before a new one is
        /// created so that only one build stays live.
        /// </summary>
        Canceler cancel;
        AutocompleteListBase autocompleteList;
        ILocator locator;

        /// <summary>
        /// Set when a commit key arrives before the list has finished. Update consumes and clears
        /// it once NameList holds the finished rows.
        /// </summary>
        public bool ApplyPending;
        public ScrollViewer Scroller;

        int selectedIndex;
        /// <summary>
        /// Index into NameList, not into autocompleteList.NameList, so children inserted by
        /// ExpandItem shift the indices of later rows. Any value can be stored, including -1 or one
        /// past the end. Out-of-range values simply leave no row highlighted.
        /// </summary>
        public int SelectedIndex
        {
            get
            {
                return selectedIndex;
            }
            set
            {
                // Clear the old one
                if (0 <= selectedIndex && selectedIndex < NameList.Count)
                {
                    NameList[selectedIndex].Highlight = false;
                }

                // Set the new 
                selectedIndex = value;
                if (0 <= selectedIndex && selectedIndex < NameList.Count)
                {
                    AutocompleteItemViewModel item = NameList[selectedIndex];
                    item.Highlight = true;
                    // Asks the row's view to scroll itself into view. Only SelectedName is
                    // notified here, so callers that bind to SelectedIndex raise that change
                    // themselves, as MouseLeftUp does.
                    item.Content.BringIntoViewFlag = true;
                }

                ViewModel.OnPropertyChanged(nameof(SelectedName));
            }
        }

        public string SelectedName
        {
            get 
            {
                // Returns the empty string when no row is selected, for example on an empty list
                // or an index of -1.
                if (0 <= selectedIndex && selectedIndex < NameList.Count)
                    return NameList[selectedIndex].ItemContent.ExprName;

                return string.Empty;
            }
        }

        public bool HasPending
        {
            get
            {
                return pendingList.Count > 0;
            }
        }

        public bool ShowSettingsPaneVisible { get; private set; }

        public Rect PlacementRect
        {
            get
            {
                // With no locator, the placement is default(Rect), which is zero-sized at the
                // origin.
                if (locator == null)
                { 
                    return default(Rect);
                }
                else
                {
                    return locator.PlacementRect;
                }
            }
        }
        public UIElement PlacementTarget
        {
            get
            {
                if(locator != null)
                {
                    return locator.PlacementTarget;
                }
                else
                {
                    return null;
                }
            }
        }
         
        public bool IsOpen { get; private set; }
       
        public MathExpressionContent Expression
        {
            get 
            {
                // Throws if no list has been opened yet.
                return autocompleteList.Content; 
            }
        }

        public ObservableCollection<AutocompleteItemViewModel> NameList { get; private set; }

        public bool AllButtonVisibile
        {
            get
            {
                // False both when no list is open and when the list hides its show-all option.
                return (autocompleteList != null && autocompleteList.ShowAllVisible)? true : false; 
            }
        }

        public bool BottomBarVisibile
        {
            get
            {
                return IsBottomBarVisible(); 
            }
        }

        // Used to handle the pops
        readonly Queue<AutocompleteResult> pendingList = new();

        // Used for settings
        public AutocompleteSettings Settings = new AutocompleteSettings();
        
        /// <summary>
        /// A DocumentModuleContent parent narrows the default Include setting to Objects. Every
        /// other parent keeps the default from AutocompleteSettings.
        /// </summary>
        public AutocompleteContent(ContentBase parentContent)
            : base(parentContent)
        {
            if (parentContent is DocumentModuleContent)
            {
                this.Settings.Include = AutocompleteInclude.Objects;
            }

            NameList = new ObservableCollection<AutocompleteItemViewModel>();
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commandBindings = base.SetupCommands();

            commandBindings.Add(new CommandBinding(CommandList.ExpandAutocompleteItemCommand, ExecuteExpandAutocompleteItem));
            commandBindings.Add(new CommandBinding(CommandList.AutocompleteShowSettingsPane, ExecuteAutocompleteShowSettingsPane));
            
            return commandBindings;
        }

        /// <summary>
        /// Only the Ctrl+Space, expression and space list kinds show the bottom bar. All other list
        /// kinds hide it.
        /// </summary>
        bool IsBottomBarVisible()
        {
            if (autocompleteList is AutocompleteListCtrlSpace)
            { 
                return true; 
            }
            if (autocompleteList is AutocompleteListExpression)
            { 
                return true; 
            }
            if (autocompleteList is AutocompleteListSpace)
            { 
                return true; 
            }

            return false;
        }       

        /// <summary>
        /// Children are inserted directly below the parent row in order. A parent at index 3 with
        /// two children places them at 4 and 5. If the parent's view model is not in NameList,
        /// IndexOf gives -1, so the children go in at the top. Each child is marked as changed so
        /// that the UpdateRendering call that follows queues a render for it.
        /// </summary>
        void ExpandItem(AutocompleteItemContent item)
        {
            if (!item.Expanded)
            {
                int offset = NameList.IndexOf(item.ViewModel as AutocompleteItemViewModel) + 1;
                foreach (AutocompleteItemViewModel child in item.Items)
                {
                    child.Content.SetRenderingChanged(true);
                    NameList.Insert(offset++, child);
                }
                this.UpdateRendering();
                item.Expanded = true;
            }
        }

        /// <summary>
        /// Removes only the item's direct children from NameList. Calling it on a collapsed item
        /// does nothing.
        /// </summary>
        void CollapseItem(AutocompleteItemContent item)
        {
            if (item.Expanded)
            {
                foreach (AutocompleteItemViewModel child in item.Items)
                {
                    NameList.Remove(child);
                }
                item.Expanded = false;
            }
        }       

        /// <summary>
        /// Closes the popup before applying the result, so focus returns to the parent. It assumes
        /// SelectedIndex points at a valid row.
        /// </summary>
        internal void ApplySingleResult()
        {
            this.ClosePopup();
            autocompleteList.ApplyResult(NameList[SelectedIndex].ItemContent);
        }

        /// <summary>
        /// The text handed to the list is always empty, so the list works from its own state plus
        /// Settings. The three named timers split the work into cancelling, list building, and view
        /// building.
        /// </summary>
        internal void Update()
        {
            SymTimer.ClearAll();

            NamedTimer timerUpdate1 = SymTimer.Start("AutocompleteContentUpdate1");

            string sentText = string.Empty;

            // cancel any pending build
            if (cancel != null)
            {
                cancel.Cancel();            
            }

            timerUpdate1.Stop();

            NamedTimer timerUpdate2 = SymTimer.Start("AutocompleteContentUpdate2");

            cancel = new Canceler(null);      
            // The list's Update returns the row to select first, which is applied after
            // BuildNameList.
            int startIndex = autocompleteList.Update(sentText, Settings, cancel);

            timerUpdate2.Stop();

            NamedTimer timerUpdate3 = SymTimer.Start("AutocompleteContentUpdate3");
            
            // Build the selected list
            BuildNameList();

            // Set the initial selected index
            SelectedIndex = startIndex;

            // Update the rendering
            UpdateRendering();
            
            // Check for special actions
            if (ApplyPending)
            {
                // The flag is cleared before the result is applied, so one commit key applies
                // exactly one result.
                ApplyPending = false;
                ClosePopup();
                autocompleteList.ApplyResult(NameList[SelectedIndex].ItemContent);
            }

            timerUpdate3.Stop();
        }

        /// <summary>
        /// Copies the list's top-level items, so any rows expanded earlier are lost. Their content
        /// may still have Expanded set to true.
        /// </summary>
        void BuildNameList()
        {
            NameList.Clear();
            foreach (AutocompleteItemContent item in autocompleteList.NameList)
            {
                NameList.Add(item.ViewModel as AutocompleteItemViewModel);
            }
        }

        /// <summary>
        /// Queue.Dequeue throws when the queue is empty, so callers check HasPending first.
        /// </summary>
        internal void Open()
        {
            AutocompleteResult result = pendingList.Dequeue();
            Open(result.AutocompleteList, result.Locator);
        }

        /// <summary>
        /// Command lists always start with the settings pane hidden. Other list kinds keep its last
        /// state. Scroller must already be set. The final SelectedIndex = 0 overrides the start row
        /// chosen inside Update, so the popup always opens on the first row.
        /// </summary>
        internal void Open(AutocompleteListBase autocompleteList, ILocator locator)
        {
            if (autocompleteList is AutocompleteListCommand)
            {
                ShowSettingsPaneVisible = false;
                ViewModel.OnPropertyChanged("SettingsPaneVisibility");
            }

            UpdateShowProperties();
            this.autocompleteList = autocompleteList;
            this.locator = locator;
            this.Scroller.ScrollToHome();
            Update();
            SelectedIndex = 0;
        }

        /// <summary>
        /// Raises change notifications for the five filter-button images and for NameList, so that
        /// bound controls reread them.
        /// </summary>
        public void UpdateShowProperties()
        {
            this.ViewModel.OnPropertyChanged("ImageSourceAll");
            this.ViewModel.OnPropertyChanged("ImageSourceValid");
            this.ViewModel.OnPropertyChanged("ImageSourceFunctions");
            this.ViewModel.OnPropertyChanged("ImageSourceObjects");
            this.ViewModel.OnPropertyChanged("ImageSourceBoth");
            this.ViewModel.OnPropertyChanged(nameof(NameList));
        }

        public void Show()
        {
            IsOpen = true;
            ViewModel.OnPropertyChanged(nameof(IsOpen));

            UpdateShowProperties();
        }

        /// <summary>
        /// Focus is returned only when the parent's view model is a KeyViewModelBase. Otherwise
        /// focus is left where it is.
        /// </summary>
        public void ClosePopup()
        {
            IsOpen = false;
            ViewModel.OnPropertyChanged(nameof(IsOpen));

            // Return the focus if possible
            KeyViewModelBase keyViewModel = ParentContent.ViewModel as KeyViewModelBase;
            if (keyViewModel != null)
            {
                UICommon.SetFocus(keyViewModel);
            }
        }

        /// <summary>
        /// Queues a list without opening it. Open() later dequeues the pairs in arrival order.
        /// </summary>
        internal void AddPending(AutocompleteListBase autocompleteList, ILocator locator)
        {
            pendingList.Enqueue(new AutocompleteResult(autocompleteList, locator));
        }

        public override bool RenderingChanged
        {
            get
            { 
                return autocompleteList.RenderingChanged; 
            }
        }
        /// <summary>
        /// Each row decides for itself whether it needs a new render, so rows that have not changed
        /// cost nothing.
        /// </summary>
        public override void UpdateRendering()
        {
            foreach (AutocompleteItemViewModel child in NameList)
            {
                child.Content.UpdateRendering();
            }
        }

        public override void Shutdown()
        {
            base.Shutdown();
        }
        /// <summary>
        /// Losing focus while open closes the popup before the base class handles the event.
        /// </summary>
        internal override void LostFocus(object sender, RoutedEventArgs e)
        {
            if (IsOpen)
            {
                ClosePopup();
            }

            // Continue processing
            base.LostFocus(sender, e);    
        }
        internal override void LostKeyboardFocus(object sender, RoutedEventArgs e)
        {
            if (IsOpen)
            {
                ClosePopup();
            }

            // Continue processing
            base.LostKeyboardFocus(sender, e);
        }

        /// <summary>
        /// Rebuilds from the list's refreshed items without cancelling or restarting a build, and
        /// always selects the first row.
        /// </summary>
        internal void UpdateOnSettingsChange()
        {
            autocompleteList.UpdateOnSettingsChange();
            this.BuildNameList();
            UpdateRendering();
            SelectedIndex = 0;
        }

        // Right now, defer back to the doc
        internal override void CanExecuteUndo(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ParentContent is not null)
            {
                ParentContent.CanExecuteUndo(sender, e);
            }
        }
        internal override void ExecuteUndo(object sender, ExecutedRoutedEventArgs e)
        {
            if (ParentContent is not null)
            {
                ParentContent.ExecuteUndo(sender, e);
            }
        }

        internal override void CanExecuteRedo(object sender, CanExecuteRoutedEventArgs e)
        {
            if (ParentContent is not null)
            {
                ParentContent.CanExecuteRedo(sender, e);
            }
        }
        internal override void ExecuteRedo(object sender, ExecutedRoutedEventArgs e)
        {
            if (ParentContent is not null)
            {
                ParentContent.ExecuteRedo(sender, e);
            }
        }

        /// <summary>
        /// The command must come from a Button whose DataContext is a row view model; the cast
        /// throws otherwise. The clicked row becomes selected before it toggles.
        /// </summary>
        private void ExecuteExpandAutocompleteItem(object sender, ExecutedRoutedEventArgs e)
        {
            AutocompleteItemViewModel vm = (AutocompleteItemViewModel)((Button)e.OriginalSource).DataContext;
            if (vm.Content is AutocompleteItemContent item)
            {
                SelectedIndex = NameList.IndexOf(vm);
                if (item.Expanded)
                    CollapseItem(item);
                else
                    ExpandItem(item);
            }
        }

        private void ExecuteAutocompleteShowSettingsPane(object sender, ExecutedRoutedEventArgs e)
        {
            // Each invocation flips the pane's visibility and refreshes both the pane binding and
            // the button caption.
            ShowSettingsPaneVisible = !ShowSettingsPaneVisible;
            ViewModel.OnPropertyChanged("SettingsPaneVisibility");
            ViewModel.OnPropertyChanged("SettingsPaneButtonText");
        }

        // Atuocomplete Commands
        internal override void PreviewKeyDown(ProcessKeyGesture processGesture)
        {
            // Note: this only catches non-text keys da
            switch (processGesture.Gesture.Modifiers)
            {
                case ModifierKeys.None:
                    processGesture.Handled = PreviewKeyDownAutocompleteNone(processGesture.Gesture.Key);
                    break;

                case ModifierKeys.Alt:
                    processGesture.Handled = PreviewKeyDownAutocompleteAlt(processGesture.Gesture.Key);
                    break;

                case ModifierKeys.Control:
                    processGesture.Handled = PreviewKeyDownAutocompleteCtrl(processGesture.Gesture.Key);
                    break;

                default:
                    break;
            }
        }

        private bool PreviewKeyDownAutocompleteNone(Key key)
        {
            bool handled = false;

            switch (key)
            {
                case Key.Down:             
                    // Selection stops at the last row and does not wrap. The key counts as handled
                    // even at the end.
                    if (SelectedIndex < this.NameList.Count - 1)
                    {
                        SelectedIndex++;
                    }
                    handled = true;
                    break;

                // Escape is left unhandled here, so it passes on to the other handlers.
                case Key.Escape:
                    break;

                case Key.Up:
                    if (SelectedIndex > 0)
                    {
                        SelectedIndex--;
                    }
                    handled = true;
                    break;

                case Key.PageUp:
                    // The target y is one viewport above the current offset, clamped to 0. The
                    // loop selects the first item whose top is at or below it. With a 100 high
                    // viewport, an offset of 250 and items 40 high, the target is 150, the tops
                    // run 0, 40, 80, 120, 160, and index 4 is selected. Heights come from each
                    // view's ActualHeight.
                    Scroller.PageUp();
                    // Compute selected index
                    double heightOld = Scroller.ViewportHeight;
                    double yOld = Math.Max(0, Scroller.ContentVerticalOffset - heightOld);
                    double topOld = 0;
                    for (int i = 0; i < autocompleteList.NameList.Count; ++i)
                    {
                        FrameworkElement view = autocompleteList.NameList[i].View;
                        if (topOld >= yOld)
                        {
                            SelectedIndex = i;
                            break;
                        }
                        topOld += view.ActualHeight;                        
                    }
                    handled = true;
                    break;

                case Key.PageDown:
                    // The target y is the current offset plus one viewport. The loop selects the
                    // first item whose bottom reaches it. With an offset of 0, a viewport of 100
                    // and items 40 high, the bottoms run 40, 80, 120, so index 2 is selected. If
                    // no item reaches the target, the selection stays.
                    Scroller.PageDown();
                    // Compute selected index
                    double heightNew = Scroller.ViewportHeight;
                    double yNew = Scroller.ContentVerticalOffset + heightNew;
                    double top = 0;

                    for (int i = 0; i < autocompleteList.NameList.Count; ++i)
                    {
                        FrameworkElement view = autocompleteList.NameList[i].View;
                        top += view.ActualHeight;
                        if (top >= yNew)
                        {
                            SelectedIndex = i;                            
                            break;
                        }
                    }
                    handled = true;
                    break;

                case Key.Left:
                case Key.Right:
                    // Left and Right are consumed only in Expression edit mode. In any other mode
                    // they pass through.
                    handled = (EditMode == EditType.Expression);
                    break;

                case Key.Insert:
                case Key.Delete:
                case Key.Home:                    
                case Key.End:
                    break;
                    
                case Key.Tab:
                case Key.Enter:
                case Key.Space:
                    // A commit needs a valid selection. With no valid row the key is not handled
                    // and passes on.
                    if (0 <= SelectedIndex && SelectedIndex < NameList.Count)
                    {
                        if (autocompleteList.Status == AutocompleteStatus.Pending ||
                            autocompleteList.Status == AutocompleteStatus.Building ||
                            autocompleteList.Status == AutocompleteStatus.Rendering)
                        { 
                            ApplyPending = true; 
                        }
                        else
                        {
                            this.ClosePopup();
                            autocompleteList.ApplyResult(NameList[SelectedIndex].ItemContent);
                        }

                        handled = true;
                    } 
                    break;

                default:
                    break;
            }

            return handled;
        }
        private bool PreviewKeyDownAutocompleteAlt(Key key)
        {
            bool handled = false;

            switch (key)
            {
                case Key.Up:
                    if (0 <= SelectedIndex && SelectedIndex < NameList.Count)
                    {
                        // Steps upward past rows whose Name is empty, stopping at index 0. It then
                        // collapses the row it reaches, which does nothing if that row is not
                        // expanded.
                        while (SelectedIndex > 0 && NameList[SelectedIndex].Name == String.Empty)
                        {
                            SelectedIndex--;
                        }
                        CollapseItem(NameList[SelectedIndex].ItemContent);
                    }
                    handled = true;
                    break;
                case Key.Down:
                    if (0 <= SelectedIndex && SelectedIndex < NameList.Count)
                    {
                        // Expands the selected row, which does nothing if it is already expanded.
                        ExpandItem(NameList[SelectedIndex].ItemContent);
                    }
                    handled = true;
                    break;
                case Key.LeftAlt:
                case Key.RightAlt:
                    handled = true;
                    break;
                default:
                    break;
            }

            return handled;
        }
        private bool PreviewKeyDownAutocompleteCtrl(Key key)
        {
            bool handled = false;

            switch (key)
            {
                case Key.C:
                case Key.S:
                case Key.V:
                case Key.X:
                case Key.Z:
                    // These keys close the popup but leave handled false, so the parent still
                    // processes the copy, save, paste, cut or undo.
                    this.ClosePopup();
                    break;

                case Key.W:
                    break;

                case Key.Y:
                    break;

                default:
                    break;
            }

            return handled;
        }        
        /// <summary>
        /// Clicks never propagate past the popup, because Handled is set in every case, including
        /// right clicks and mouse-down.
        /// </summary>
        internal override void ProcessMouseClick(ContentClickInfo info)
        {
            if (info.ClickCount == 1)
            {
                switch (info.Direction)
                {
                    case ClickDirection.Down:
                        break;
                    case ClickDirection.Up:
                        if (info.Button == ClickButton.Left)
                            MouseLeftUp(info);
                        break;
                }
            }
            else if (info.ClickCount == 2 &&
                     info.Button == ClickButton.Left &&
                     info.Direction == ClickDirection.Up)
            {
                MouseLeftDoubleClick(info);
            }

            info.Handled = true;
        }

        /// <summary>
        /// Applies whatever row is selected. It relies on the first click's MouseLeftUp having
        /// already selected the row under the pointer. Afterwards, if more lists are queued, the
        /// view model is asked to show the popup again.
        /// </summary>
        internal override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            FrameworkElement fe = info.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                if (fe.DataContext is AutocompleteItemViewModel || fe.DataContext is MathExpressionViewModel)
                {       
                    this.ClosePopup();
                    autocompleteList.ApplyResult(NameList[SelectedIndex].ItemContent);
                    info.Handled = true;

                    AutocompleteViewModel avm = ViewModel as AutocompleteViewModel;
                    if (avm is not null)
                    {
                        if (avm.HasPending)
                        {
                            avm.Show();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clicking the row's name expression is traced back through the expression's parent
        /// content to the owning row, so both parts of a row select it.
        /// </summary>
        internal void MouseLeftUp(ContentClickInfo info)
        {
            FrameworkElement fe = info.OriginalSource as FrameworkElement;
            if (fe != null)
            {
                AutocompleteItemViewModel vm = fe.DataContext as AutocompleteItemViewModel;
                if (vm != null)
                {
                    SelectedIndex = NameList.IndexOf(vm);
                    ViewModel.OnPropertyChanged(nameof(SelectedIndex));
                    info.Handled = true;
                }
                else
                {
                    MathExpressionViewModel mvm = fe.DataContext as MathExpressionViewModel;
                    if (mvm is not null)
                    {
                        if(mvm.Content.ParentContent is AutocompleteItemContent item)
                        {
                            vm = (AutocompleteItemViewModel)item.ViewModel;
                            SelectedIndex = NameList.IndexOf(vm);
                            ViewModel.OnPropertyChanged(nameof(SelectedIndex));
                            info.Handled = true;
                        }
                    }
                }
            }          
        }

        /// <summary>
        /// Only the first item whose Keystroke matches the typed character is applied. The loop
        /// then stops, so duplicate shortcuts resolve to the earlier item.
        /// </summary>
        internal void TextInput(ProcessCharGesture processGesture)
        {
            if (autocompleteList.ShortcutsEnabled)
            {
                foreach (AutocompleteItemContent item in autocompleteList.NameList)
                {
                    if(processGesture.Gesture.Matches(item.Keystroke))
                    {
                        ClosePopup();
                        autocompleteList.ApplyResult(item);
                        processGesture.Handled = true;

                        if(ViewModel is AutocompleteViewModel vm && vm.HasPending)
                        {
                            vm.Show();
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Applies the same first-match shortcut rule as TextInput, but for key gestures that
        /// produce no character.
        /// </summary>
        internal void KeyDown(ProcessKeyGesture processGesture)
        {
            if (autocompleteList.ShortcutsEnabled)
            {
                foreach (AutocompleteItemContent item in autocompleteList.NameList)
                {
                    if (processGesture.Gesture.Matches(item.Keystroke))
                    {
                        ClosePopup();                   
                        autocompleteList.ApplyResult(item);
                        processGesture.Handled = true;

                        if(ViewModel is AutocompleteViewModel vm && vm.HasPending)
                        {
                            vm.Show();
                        }

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Holds one queued open request. AddPending creates it and Open() consumes it.
        /// </summary>
        class AutocompleteResult
        {
            public AutocompleteListBase AutocompleteList;
            public ILocator Locator;

            public AutocompleteResult(AutocompleteListBase list, ILocator locator)
            {
                AutocompleteList = list;
                Locator = locator;
            }
        }
    }
}
