/*
 * Leaf detail carrying an error message. ExecutionDetailBuild yields it ahead of a node's children
 * when that node's Error is set. It has no expression and reports no matches. Add, SetResult and
 * CloneMe throw, and Update and Flatten do nothing.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class ExecutionDetailError : IDetailDisplay
    {
        /// <summary>
        /// One static list is shared by every instance. Nothing in this class adds to it, so Items
        /// is always empty.
        /// </summary>
        static readonly List<IDetailDisplay> items = new List<IDetailDisplay>();
        public IErrorMessage ErrorMessage;

        public ExecutionDetailError(IErrorMessage errorMsg)
        {
            ErrorMessage = errorMsg;
        }

        public override string ToString()
        {
            return String.Format("Error: {0}", ErrorMessage.Text);
        }

        #region IDetailDisplay Members

        public IDetailDisplay Parent { get; set; }
        public ITypeComparer TypeComparer { get; set; }

        public System.Collections.Generic.IEnumerable<IDetailDisplay> Items
        {
            get { return items; }
        }

        public MathOnlyObj Expression
        {
            get { return null; }
        }

        /// <summary>
        /// Nothing in this class assigns Result, so it stays null here.
        /// </summary>
        public MathInfo Result { get; protected set; }

        public bool HasMatches
        {
            get { return false; }
        }


        public void Update()
        {
        }

        public void Add(IDetailDisplay detail)
        {
            // should never add details 
            throw new NotSupportedException();
        }

        public void SetResult(MathInfo result)
        {
            // should never need to add results
            throw new NotSupportedException();
        }

        public IDetailDisplay CloneMe()
        {
            // should never need to clone error
            throw new NotSupportedException();
        }

        public void Flatten()
        {
            // Nothing to do
        }


        #endregion
    }
}
