/*
 * Describes a tree of detail nodes: each has a settable parent, child items added through Add, an
 * expression, a result stored through SetResult, and it can be cloned or flattened.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public interface IDetailDisplay
    {
        IDetailDisplay Parent { get; set; }
        IEnumerable<IDetailDisplay> Items { get; }
        MathOnlyObj Expression { get; }     // For building the display
        void Update();
        MathInfo Result { get; }            // For determining if the rule matches
        bool HasMatches { get; }

        void Add(IDetailDisplay detail);
        void SetResult(MathInfo result);
        IDetailDisplay CloneMe();
        void Flatten();
    }
}
