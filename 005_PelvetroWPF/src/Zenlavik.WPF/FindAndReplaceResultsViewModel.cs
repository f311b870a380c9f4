/*
 * Connects the results pane to WPF. Items and ReplaceBtnVisibility are read straight from the
 * FindAndReplaceResultsContent. Connect and Disconnect recognize elements by name: the outer view
 * goes to the base class, and the tree view gets a selection handler. A selection change moves the
 * Selected flag from the old ActiveItem to the new one, and that is how the content learns which
 * row the GoTo commands act on.
 */
using Zenlavik.Engine;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public class FindAndReplaceResultsViewModel : ViewModelBase
    {
        private readonly FindAndReplaceResultsContent content;
        public override ContentBase Content { get { return content; } }


        /// <summary>
        /// Returns null when no content is set.
        /// </summary>
        public ObservableCollection<FindResultsDocumentViewModel> Items{get{return content?.Items;}}

        public RoutedUICommand FindResultsClearCommand { get; } = new RoutedUICommand("Clear", "FindResultsClearCommand", typeof(FindAndReplaceResultsViewModel));

        public Visibility ReplaceBtnVisibility
        {
            get
            {
                // Shown only in Replace mode; the content's Mode setter raises the change
                // notification for this property.
                if ((content == null) || (content.Mode != FindReplaceMode.Replace))
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        public FindAndReplaceResultsViewModel(FindAndReplaceResultsContent content)
        {
            this.content = content;
        }

        /// <summary>
        /// Elements with any other name are ignored. The cast assumes the element named
        /// findResultsTreeView is a TreeView.
        /// </summary>
        public override void Connect(FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "findResultsView")
            {
                base.Connect(frameworkElement);
            }
            else if (frameworkElement.Name == "findResultsTreeView")
            {
                TreeView treeView = (TreeView)frameworkElement;
                treeView.SelectedItemChanged += SelectedItemChanged;
            }
        }

        /// <summary>
        /// Mirrors Connect, so the handler added there is removed here.
        /// </summary>
        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement.Name == "findResultsView")
            {
                base.Disconnect(frameworkElement);
            }
            else if (frameworkElement.Name == "findResultsTreeView")
            {
                TreeView treeView = (TreeView)frameworkElement;
                treeView.SelectedItemChanged -= SelectedItemChanged;
            }
        }

        private void SelectedItemChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
            // The old item is deselected first, so at most one node has Selected true. For an
            // expression node this also clears its highlight.
            if (content.ActiveItem != null)
            {
                content.ActiveItem.Selected = false;
            }
            FindResultsItemViewModel selectedItem = e.NewValue as FindResultsItemViewModel;
            if (selectedItem != null)
            {
                content.ActiveItem = (FindResultsItemContent)selectedItem.Content;
                content.ActiveItem.Selected = true;
            }
            else
            {
                // Any selection that is not a FindResultsItemViewModel, including a null one,
                // leaves no active item.
                content.ActiveItem = null;
            }
        }
    }
}
