using System.Collections.Generic;

namespace Zenlavik.Engine
{
    /// <summary>
    /// Holds the state and defaults shared by execution detail nodes: a parent link, a display
    /// Expression and a Result. Subclasses implement Update to rebuild Expression, and Add and
    /// Flatten to manage children. By default a node yields no parent bindings and refuses cloning.
    /// </summary>
    public abstract class ExecutionDetailBase : IDetailDisplay
    {
        public List<ExecutionDetailClause> Clauses = new List<ExecutionDetailClause>();

        public ExecutionDetailError Error { get; protected set; }

        public IDetailDisplay Parent { get; set; }

        public abstract IEnumerable<IDetailDisplay> Items { get; }

        public MathOnlyObj Expression { get; protected set; }
        public MathInfo Result { get; protected set; }

        // For the UI
        public virtual bool HasMatches
        {
            get
            {
                // Returns true as soon as any child reports a match, checking each child through
                // its own HasMatches. A node with no children reports false.
                if (Items != null)
                {
                    foreach (var detail in Items)
                    {
                        if (detail.HasMatches)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public abstract void Update();

        public virtual IEnumerable<MathBindingBase> GetParentBindings()
        {
            yield break;
        }

        public virtual IDetailDisplay CloneMe()
        {
            throw new System.NotSupportedException();
        }

        public void SetResult(MathInfo result)
        {
            Result = result;
            // A bare Null with no parameters counts as no result, so Result becomes null and the
            // Update methods show NamesCode.Null in its place. A Null that has parameters is kept.
            if (Result != null && Result.NameID == NamesCode.Null && Result.ParameterCount == 0)
            {
                Result = null;
            }
        }

        public abstract void Add(IDetailDisplay detail);

        public abstract void Flatten();
    }
}
