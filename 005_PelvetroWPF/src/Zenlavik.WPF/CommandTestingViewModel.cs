/*
 * Connects a command testing view to its content object. The view model passes the content's
 * items, active item and steps through to bindings, and hooks the view's tree so that selecting a
 * node sets the content's active item. Connect must run with the view before tree selection has
 * any effect. It stores the view and then calls itself again with the view's tree control to
 * subscribe.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;

namespace Zenlavik.WPF
{
   public class CommandTestingViewModel : KeyViewModelBase
   {
      private CommandTestingView view;

      private readonly CommandTestingContent content;

      public ObservableCollection<CommandTestingItemViewModel> Items => content.Items;

      public CommandTestingItemContent ActiveContent => content.ActiveItem;

      public Visibility RecordButtonVisiblity
      {
         get
         {
            if (content == null)
               return Visibility.Hidden;

            if (content.RecordButtonVisible)
               return Visibility.Visible;

            return Visibility.Hidden;
         }
      }

      public IEnumerable<CommandTestingStepViewModel> ActiveContentSteps => content.ActiveContentSteps;

      /// <summary>
      /// Requires Connect to have stored the view first; until then view is null.
      /// </summary>
      public override FrameworkElement KeyboardFocusedControl => view.commandTestTreeView;

      public override ContentBase Content => content;

      public CommandTestingViewModel(CommandTestingContent content)
      {
         this.content = content;
      }

      public override void Connect(FrameworkElement frameworkElement)
      {
         var view = frameworkElement as CommandTestingView;
         if (view != null)
         {
            base.Connect(frameworkElement);
            this.view = view;
            // The tree control is not a CommandTestingView, so this call takes the name branch
            // below and subscribes to selection changes.
            Connect(view.commandTestTreeView);
         }
         else if (frameworkElement.Name == "commandTestTreeView")
         {
            var treeView = (TreeView)frameworkElement;
            treeView.SelectedItemChanged += SelectedItemChanged;
         }
      }
      private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
      {
         // Only CommandTestingItemViewModel nodes become active. Any other selection, or a cleared
         // one, sets no active item, and only the item branch raises the ActiveContentSteps
         // change.
         var itemViewModel = e.NewValue as CommandTestingItemViewModel;
         if (itemViewModel != null)
         {
            content.ActiveItem = (CommandTestingItemContent)itemViewModel.Content;
            OnPropertyChanged("ActiveContentSteps");
         }
         else
         {
            content.ActiveItem = null;
         }
      }
   }
}
