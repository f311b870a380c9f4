using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Base for detail nodes with children. It keeps an ordered child list and exposes it through
    /// Items, yielding any Error first. Subclasses pick out the ExecutionDetailBindingList children
    /// through MatchList.
    /// </summary>
    public abstract class ExecutionDetailBuild : ExecutionDetailBase
    {
        protected List<IDetailDisplay> items = new List<IDetailDisplay>();
        private bool flattening = false;

        public IEnumerable<ExecutionDetailBindingList> MatchList
        {
            // A lazy filter over the live child list, so each enumeration reflects any additions
            // and removals made since.
            get { return items.Where(item => (item is ExecutionDetailBindingList)).Cast<ExecutionDetailBindingList>(); }
        }

        public override IEnumerable<IDetailDisplay> Items
        {
            get
            {
                if (Error != null) yield return Error;

                foreach (var item in items)
                {
                    yield return item;
                }
            }
        }

        public override void Update()
        {
        }

        public override void Flatten()
        {
            // Guards against re-entry: if flattening a child leads back to Flatten on this same
            // node, the inner call returns at once.
            if (!flattening)
            {
                flattening = true;
                foreach (IDetailDisplay child in items)
                {
                    child.Flatten();
                }
                flattening = false;
            }
        }

        public void RemoveBindingLists()
        {
            items.RemoveAll(item => (item is ExecutionDetailBindingList));
        }

        public override void Add(IDetailDisplay detail)
        {
            // DetailBuilder.ToParent and ExecutionDetailBindingList.GetParentBindings rely on the
            // Parent set here to walk back up the tree.
            detail.Parent = this;
            items.Add(detail);
        }

        public void AddRange(IEnumerable<IDetailDisplay> newItems)
        {
            // Unlike Add, this appends items without touching their Parent.
            items.AddRange(newItems);
        }
    }
}
