/*
 * Exposes an ExecutionDetailsContent to the Execution Details view. On Connect it wires the view's
 * buttons to their commands and builds the tree's item template and container style in code. Each
 * tree item binds two-way to an ExecutionDetailsItemViewModel, so expanding or selecting in the
 * view reaches the content. The item's context menu comes from the item view model's CurrentMenu.
 * The status text and colour are read from the content whenever a binding asks for them.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace Pelvetro.WPF
    {
    /// <summary>
    /// View model of the Execution Details form: the tree of the recorded executions, the details on/off
    /// and lock status, and the bound variables of the selected step.
    /// </summary>
    public class ExecutionDetailsViewModel : ViewModelBase
        {
        private readonly ExecutionDetailsContent content;

        public override ContentBase Content { get { return this.content; } }

        public ObservableCollection<ExecutionDetailsItemViewModel> Items { get { return this.content.Items; } }

        public string DetailsOnOffText { get { return this.content.ExecutionDetailsStatus; } }

        public Brush ExecutionDetailsStatusColor { get { return this.content.ExecutionDetailsStatusColor; } }

        public ExecutionDetailsViewModel(ExecutionDetailsContent content)
            {
            this.content = content;
            }

        public override void Connect(FrameworkElement frameworkElement)
            {
            // The base connection always happens; the wiring below runs only for an
            // ExecutionDetailsView.
            base.Connect(frameworkElement);
            if (frameworkElement is ExecutionDetailsView view)
                {
                view.toggleONOFF.Command = CommandList.ExecutionDetailsOnOffCommand;
                // Source is set explicitly, so the toggle binds to this view model whatever its
                // own DataContext is.
                view.toggleONOFF.SetBinding(ContentControl.ContentProperty, new Binding(nameof(this.DetailsOnOffText)) { Source = this });
                view.toggleONOFF.SetBinding(Control.BackgroundProperty, new Binding(nameof(this.ExecutionDetailsStatusColor)) { Source = this });
                view.toggleLock.Command = CommandList.ExecutionDetailsLockCommand;
                view.btnClear.Command = CommandList.ClearDetailsCommand;

                // each node shows its text and children; expanding, selection and context menu go to its view model
                var text = new FrameworkElementFactory(typeof(TextBlock));
                text.SetBinding(TextBlock.TextProperty, new Binding(nameof(ExecutionDetailsItemViewModel.Text)));
                // Children come from the item view model's Items, and reading it through this
                // binding triggers the content's BuildChildren on first access.
                view.execDetailsTreeView.ItemTemplate = new HierarchicalDataTemplate
                    {
                    ItemsSource = new Binding(nameof(ExecutionDetailsItemViewModel.Items)),
                    VisualTree = text
                    };
                var style = new Style(typeof(TreeViewItem));
                // The two-way bindings let the tree push expand and select changes into the item
                // view models, whose setters forward them to the content.
                style.Setters.Add(new Setter(TreeViewItem.IsExpandedProperty, new Binding(nameof(ExecutionDetailsItemViewModel.IsExpanded)) { Mode = BindingMode.TwoWay }));
                style.Setters.Add(new Setter(TreeViewItem.IsSelectedProperty, new Binding(nameof(ExecutionDetailsItemViewModel.IsSelected)) { Mode = BindingMode.TwoWay }));
                style.Setters.Add(new Setter(FrameworkElement.ContextMenuProperty, new Binding(nameof(ExecutionDetailsItemViewModel.CurrentMenu))));
                style.Setters.Add(new EventSetter(FrameworkElement.ContextMenuOpeningEvent, new ContextMenuEventHandler(ItemContextMenuOpening)));
                view.execDetailsTreeView.ItemContainerStyle = style;
                view.execDetailsTreeView.SetBinding(ItemsControl.ItemsSourceProperty, new Binding(nameof(this.Items)) { Source = this });
                }
            }

        // the event bubbles through the parent items: only the item that was clicked takes it
        private static void ItemContextMenuOpening(object sender, ContextMenuEventArgs e)
            {
            var source = e.OriginalSource as DependencyObject;
            // Walks up the visual tree from the clicked element to the nearest TreeViewItem.
            // Example: right-clicking the text of a child node finds the child's item. When the
            // parent item's handler then runs with the parent as sender, the comparison fails, so
            // only the child opens its menu.
            while (source is not null and not TreeViewItem)
                source = VisualTreeHelper.GetParent(source);
            if (source == sender && sender is TreeViewItem { DataContext: ExecutionDetailsItemViewModel item })
                item.MenuOpening(sender, e);
            }
        }
    }
