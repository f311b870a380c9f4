/*
 * Builds a tree of detail nodes by keeping a root and a cursor, Current. AddChild attaches a node
 * under the cursor and can move the cursor into it, ToParent walks back up through Parent links,
 * and SetCurrent and Reset move the cursor directly. Details queued with AddParameterDetails wait
 * until the next AddChild, which makes them children of the new node. A builder made with a null
 * root takes the first node added as its root.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    // NOTE: the builder should never be referenced by the details.
    public class DetailBuilder
    {
        public IDetailDisplay Root { get; private set; }
        public IDetailDisplay Current { get; private set; }

        /// <summary>
        /// Queued by AddParameterDetails, these wait here until the next AddChild uses them.
        /// </summary>
        private readonly List<IDetailDisplay> parameterDetails = new List<IDetailDisplay>();

        public bool ExecuteNextFunction = true;

        public DetailBuilder(IDetailDisplay root)
        {
            Root = root;
            Current = root;
        }

        public void AddParameterDetails(IDetailDisplay details)
        {
            parameterDetails.Add(details);
        }

        /// <summary>
        /// Queued parameter details go under the new node first, and the queue is then emptied so
        /// each is used once. With no root yet, the node becomes both root and Current even when
        /// push is false. Otherwise it goes under Current and becomes Current only when push is
        /// true.
        /// </summary>
        public IDetailDisplay AddChild(IDetailDisplay details, bool push)
        {
            if (details == null)
            {
                throw new Exception("Invalid details");
            }

            if (parameterDetails.Count > 0)
            {
                foreach (var param in parameterDetails)
                {
                    details.Add(param);
                }
                parameterDetails.Clear();
            }

            if (Root == null)
            {
                Root = details;
                Current = details;
            }
            else
            {
                Current.Add(details);
                if (push)
                {
                    Current = details;
                }
            }

            return details;
        }

        /// <summary>
        /// Moves the cursor up one level. It throws at the root and at any node whose Parent was
        /// never set, so it relies on the node's Add assigning Parent, as ExecutionDetailBuild.Add
        /// does.
        /// </summary>
        public void ToParent()
        {
            if (Current.Parent == null)
            {
                throw new Exception("Invalid call to ToParent");
            }
            Current = Current.Parent;
        }

        internal void SetCurrent(IDetailDisplay detailItem)
        {
            if (detailItem == null)
            {
                throw new Exception("Invalid call to SetCurrent");
            }
            Current = detailItem;
        }

        internal void Reset(IDetailDisplay detailItem)
        {
            Root = detailItem;
            Current = detailItem;
        }

    }
}
