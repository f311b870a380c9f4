/*
 * Empty leaf detail. It has no children, rejects Add and does nothing on Update or Flatten.
 * Expression stays null, and Result stays null unless SetResult is called.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public class ExecutionDetailPlaceholder : ExecutionDetailBase
    {

        public override IEnumerable<IDetailDisplay> Items
        {
            get
            {
                yield break;
            }
        }

        public override void Add(IDetailDisplay detail)
        {
            throw new NotSupportedException();
        }

        public override void Flatten()
        {
        }
        public override void Update()
        {
        }
    }
}
