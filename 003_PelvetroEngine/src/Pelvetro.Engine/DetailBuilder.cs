/*
 * Builds a tree of IDetailDisplay nodes with a movable cursor. Current marks the node that
 * receives new children, AddChild attaches under it and can move the cursor down, and ToParent
 * moves it back up, so each pushed AddChild is normally paired with a later ToParent. Details
 * queued through AddParameterDetails wait until the next AddChild, which adopts them as its own
 * children before it joins the tree. ExecutionDetailBase gives nodes a shared result rule and a
 * recursive match test, and ExecutionDetailError and ExecutionDetailPlaceholder are leaf nodes
 * whose Add throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    public class DetailBuilder
    {
        public IDetailDisplay Root { get; private set; }
        public IDetailDisplay Current { get; private set; }
        /// <summary>
        /// Details waiting for the next AddChild. They are attached in insertion order and the
        /// buffer is then cleared, so each queued item goes to exactly one node.
        /// </summary>
        private readonly List<IDetailDisplay> parameterDetails = new List<IDetailDisplay>();
        public bool ExecuteNextFunction = true;
        
        /// <summary>
        /// root may be null, in which case the first AddChild becomes both Root and Current.
        /// </summary>
        public DetailBuilder(IDetailDisplay root)
        {
            Root = root;
            Current = root;
        }

        public void AddParameterDetails(IDetailDisplay details)
        {
            parameterDetails.Add(details);
        }

        public IDetailDisplay AddChild(IDetailDisplay details, bool push)
        {
            if (details == null) throw new Exception("Invalid details");
            
            // Queued parameter details become children of the new node before the node is
            // attached, so they end up under it rather than beside it.
            if(parameterDetails.Count > 0)
            {
                foreach (IDetailDisplay child in parameterDetails)
                {
                    details.Add(child);
                }

                parameterDetails.Clear();
            }

            // With no root yet, the node becomes Root and Current whatever push says, because
            // there is no parent to attach it to.
            if(Root == null)
            {
                Root = details;
                Current = details;
            }
            else
            {
                // With push false the cursor stays put, so the next AddChild adds a sibling.
                // Example: AddChild(a, true) then AddChild(b, false) leaves b under a and Current
                // still a.
                Current.Add(details);
                if(push)
                {
                    Current = details;
                }
            }

            return details;
        }

        public void ToParent()
        {
            // Calling this at a node with no Parent, such as Root, throws instead of leaving
            // Current null.
            if (Current.Parent == null) throw new Exception("Invalid call to ToParent");
            Current = Current.Parent;
        }

        internal void SetCurrent(IDetailDisplay detailItem)
        {
            // Null is rejected so that later Add calls on Current always have a target.
            if (detailItem == null) throw new Exception("Invalid call to SetCurrent");
            Current = detailItem;
        }

        /// <summary>
        /// Unlike SetCurrent this accepts null, which returns the builder to the no-root state
        /// where the next AddChild becomes the root.
        /// </summary>
        internal void Reset(IDetailDisplay detailItem)
        {
            Root = detailItem;
            Current = detailItem;
        }
    }

    public class ExecutionDetailError : IDetailDisplay
    {
        public IErrorMessage ErrorMessage;
        public ExecutionDetailError(IErrorMessage errorMsg)
        {
            this.ErrorMessage = errorMsg;
        }

        public override string ToString()
        {
            // Reads ErrorMessage.Text, so the message passed to the constructor must be non-null
            // for this to format.
            return String.Format("Error: {0}", this.ErrorMessage.Text);
        }

        /// <summary>
        /// One static list shared by every error node. Nothing here adds to it, and Add throws, so
        /// Items always enumerates empty.
        /// </summary>
        private static readonly List<IDetailDisplay> items = new List<IDetailDisplay>();

        public IDetailDisplay Parent { get; set; }
        public ITypeComparer TypeComparer { get; set; }
        public IEnumerable<IDetailDisplay> Items { get { return items; } }
        public MathOnlyObj Expression { get { return null; } }
        public MathInfo Result { get; protected set; }
        public bool HasMatches { get { return false; } }
        public void Update() { /* no-op */ }
        public void Add(IDetailDisplay detail) { throw new NotImplementedException(); }
        public void SetResult(MathInfo result) { throw new NotImplementedException(); }
        public IDetailDisplay CloneMe() { throw new NotImplementedException(); }
        public void Flatten() { /* no-op for simple error node */ }
    }

    public abstract class ExecutionDetailBase : IDetailDisplay
    {
        public ExecutionDetailError Error { get; protected set; }

        public IDetailDisplay Parent { get; set; }
        public MathOnlyObj Expression { get; protected set; }
        public MathInfo Result { get; protected set; }

        public List<ExecutionDetailClause> Clauses = new List<ExecutionDetailClause>();

        public abstract IEnumerable<IDetailDisplay> Items { get; }

        /// <summary>
        /// True as soon as any direct item reports HasMatches. Because each item answers through
        /// its own HasMatches, the test recurses down the tree and stops at the first match.
        /// </summary>
        public virtual bool HasMatches
        {
            get
            {
                if(Items != null)
                {
                    foreach(IDetailDisplay item in Items)
                    {
                        if(item.HasMatches)
                        {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        public virtual IEnumerable<MathBindingBase> GetParentBindings()
        {
            yield break;
        }

        public virtual IDetailDisplay CloneMe()
        {
            throw new NotImplementedException();
        }

        public abstract void Update();

        public abstract void Add(IDetailDisplay detail);

        /// <summary>
        /// Only a Null name with zero parameters is treated as no result. A Null expression that
        /// has parameters is kept as the result.
        /// </summary>
        public void SetResult(MathInfo result)
        {
            Result = result;
            if(Result != null && Result.NameID == NamesCode.Null && Result.ParameterCount == 0)
            {
                //Discard null result
                Result = null;
            }
        }

        public abstract void Flatten();
    }

    public class ExecutionDetailPlaceholder : ExecutionDetailBase
    {
        /// <summary>
        /// A placeholder never has items, so its inherited HasMatches is always false.
        /// </summary>
        public override IEnumerable<IDetailDisplay> Items
        {
            get
            {
                yield break;
            }
        }
        public override void Add(IDetailDisplay detail)
        {
            throw new NotImplementedException();
        }

        public override void Flatten()
        {
        }
        public override void Update()
        {
        }
    }
}
