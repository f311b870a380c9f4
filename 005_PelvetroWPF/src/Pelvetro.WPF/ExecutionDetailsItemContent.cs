using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.WPF
    {
    /// <summary>
    /// A node of the execution details tree: one step of an execution (a function call, a clause, a list of
    /// bindings, a binding, a condition, an error) as the engine recorded it in an <see cref="IDetailDisplay"/>.
    /// The children of a node are built when the tree first shows the node.
    /// </summary>
    public class ExecutionDetailsItemContent : ContentBase
        {
        private readonly ITypeComparer typeComparer;
        private readonly ViewModelList<ExecutionDetailsItemViewModel, ExecutionDetailsItemContent> items;
        /// <summary>
        /// This stays false until Items is first read or the node is first expanded.
        /// </summary>
        private bool childrenBuilt;
        private bool isSelected;

        public IDetailDisplay Details { get; }

        public ObservableCollection<ExecutionDetailsItemViewModel> Items
            {
            get
                {
                if (!this.childrenBuilt)
                    this.BuildChildren();
                return this.items.Items;
                }
            }

        public override ITypeComparer TypeComparer { get { return this.typeComparer; } }

        public bool IsExpanded { get; set; }

        public bool IsSelected
            {
            get { return this.isSelected; }
            set
                {
                this.isSelected = value;
                // Selecting a node makes it the active content of the form. Deselecting leaves the
                // previous active content in place.
                if (value && this.Root is ExecutionDetailsContent root)
                    root.SetActiveContent(this);
                }
            }

        public bool HasResult { get { return this.Details.Result != null; } }

        // filtering of the children: all clauses or only those that matched / gave a result, and the same for the matches
        public bool ShowAllClauses { get; protected set; }
        public bool ShowAllMatches { get; protected set; }

        public string Text
            {
            get
                {
                MathOnlyObj expr = this.Details.Expression;
                return expr != null ? expr.ToString() : this.Details.ToString();
                }
            }

        private ContentBase Root
            {
            get
                {
                // Walks up through item nodes. The first parent that is not an item is the form
                // content, or null if the chain ends.
                ContentBase root = this.ParentContent;
                while (root is ExecutionDetailsItemContent item)
                    root = item.ParentContent;
                return root;
                }
            }

        protected ExecutionDetailsItemContent(IDetailDisplay details, ITypeComparer typeComparer, ContentBase parentContent)
            : base(parentContent)
            {
            this.Details = details;
            this.typeComparer = typeComparer;
            this.items = new ViewModelList<ExecutionDetailsItemViewModel, ExecutionDetailsItemContent>();
            this.ViewModel = new ExecutionDetailsItemViewModel(this);
            }

        // builds the node for the details: a function, a clause or any other step
        internal static ExecutionDetailsItemContent BuildItem(IDetailDisplay details, ITypeComparer typeComparer, ContentBase parentContent)
            {
            // Update runs before the type test, so the node is built from current details.
            details.Update();
            return details switch
                {
                ExecutionDetailFunction function => new ExecDetailsItemFunction(function, typeComparer, parentContent),
                ExecutionDetailClause clause => new ExecDetailsItemClause(clause, typeComparer, parentContent),
                _ => new ExecutionDetailsItemContent(details, typeComparer, parentContent),
                };
            }

        public override void Shutdown()
            {
            this.items.Shutdown();
            base.Shutdown();
            }

        // a child is shown unless it is filtered out
        protected virtual bool IsVisible(IDetailDisplay child)
            {
            // Binding lists are filtered unless all matches are shown. With a result, only those
            // with a result stay; without one, only those that matched stay.
            if (child is ExecutionDetailBindingList && !this.ShowAllMatches)
                return this.HasResult ? child.Result != null : child.HasMatches;
            return true;
            }

        protected bool CanShow<T>()
            {
            return this.Details.Items != null && this.Details.Items.OfType<T>().Any();
            }

        public bool CanShowAllMatches { get { return this.CanShow<ExecutionDetailBindingList>(); } }

        internal void BuildChildren()
            {
            // The flag is set first, so reading Items during the rebuild does not start a second
            // build. The old children are shut down before the filtered set is added.
            this.childrenBuilt = true;
            this.items.Shutdown();
            if (this.Details.Items != null)
                {
                foreach (IDetailDisplay child in this.Details.Items.Where(this.IsVisible).ToList())
                    this.items.Add(BuildItem(child, this.typeComparer, this));
                }
            }

        // the view expands the node
        internal void Expanding()
            {
            this.IsExpanded = true;
            // Only the first expansion builds the children and notifies the view. Later expansions
            // keep the existing nodes.
            if (!this.childrenBuilt)
                this.Refresh();
            }

        internal void ShowMatches()
            {
            this.ShowAllMatches = !this.ShowAllMatches;
            this.Refresh();
            }

        protected void Refresh()
            {
            this.BuildChildren();
            this.ViewModel?.OnPropertyChanged("Items");
            }

        // the clause this step was called from
        internal ExecDetailsItemClause GetParentClause()
            {
            // The search starts at the parent, so a clause item returns its enclosing clause, not
            // itself.
            ContentBase parent = this.ParentContent;
            while (parent is ExecutionDetailsItemContent item)
                {
                if (item is ExecDetailsItemClause clause)
                    return clause;
                parent = item.ParentContent;
                }
            return null;
            }

        // expands the steps that produced the result of this node, down to the last one, and returns it
        internal ExecutionDetailsItemContent ExpandThisResult()
            {
            // At each level this follows the last child whose result is the same as the current
            // one, or else the last child with any result. It stops at a node whose children have
            // no result, and returns null if the first level has none.
            ExecutionDetailsItemContent current = this;
            ExecutionDetailsItemContent found = null;
            while (current.HasResult)
                {
                current.Expanding();
                current.IsExpanded = true;
                current.ViewModel?.OnPropertyChanged("IsExpanded");
                List<ExecutionDetailsItemContent> withResult = current.items.Where(item => item.HasResult).ToList();
                ExecutionDetailsItemContent next = withResult.LastOrDefault(item => item.Details.Result.IsSameAs(current.Details.Result))
                    ?? withResult.LastOrDefault();
                if (next == null)
                    break;
                found = next;
                current = next;
                }
            return found;
            }
        }
    }
