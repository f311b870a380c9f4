/*
 * Wraps one ExecutionDetailsItemContent for a tree view item. Every property reads or writes the
 * content, so the node's state stays in the content and this class only adds change notifications.
 * Reading Items makes the content build its children on first access. Opening the context menu
 * selects the node before the content updates its menu.
 */
using System.Collections.ObjectModel;

namespace Pelvetro.WPF
    {
    /// <summary>
    /// A node of the execution details tree view.
    /// </summary>
    public class ExecutionDetailsItemViewModel : ViewModelBase
        {
        private readonly ExecutionDetailsItemContent content;

        public override ContentBase Content { get { return this.content; } }

        public ObservableCollection<ExecutionDetailsItemViewModel> Items { get { return this.content.Items; } }

        public string Text { get { return this.content.Text; } }

        public bool IsExpanded
            {
            get { return this.content.IsExpanded; }
            set
                {
                this.content.IsExpanded = value;
                // The content's IsExpanded is a plain property, so this notification is what keeps
                // two-way bindings in step.
                this.OnPropertyChanged(nameof(this.IsExpanded));
                }
            }

        public bool IsSelected
            {
            get { return this.content.IsSelected; }
            set
                {
                this.content.IsSelected = value;
                this.OnPropertyChanged(nameof(this.IsSelected));
                }
            }

        public ExecutionDetailsItemViewModel(ExecutionDetailsItemContent content)
            {
            this.content = content;
            }

        // called by the view when the tree item is expanded
        public void Expanding()
            {
            this.content.Expanding();
            }

        // the context menu of the item shows its current filters
        internal void MenuOpening(object sender, System.Windows.Controls.ContextMenuEventArgs e)
            {
            // Selecting first makes the right-clicked node the active content of the root, before
            // its menu is updated.
            this.IsSelected = true;
            this.content.ContextMenuOpening(sender, e);
            }
        }
    }
