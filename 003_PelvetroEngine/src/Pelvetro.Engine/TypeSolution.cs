/*
 * Collects type results keyed by integer id and reports how many of them carry an error message.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    internal class TypeSolution
    {

        internal int ErrorCount;
        private readonly int id;

        internal Dictionary<int, TypeResult> ResultTypes { get; private set; }
        /// <summary>
        /// Counted on every read from ResultTypes, so it reflects results changed after
        /// construction.
        /// </summary>
        internal int TypeErrorCount
        {
            get
            {
                return ResultTypes.Values.Count(t => t.ErrorMessage != null);
            }
        }
        internal bool Valid = true;

        internal TypeSolution(int id)
        {
            this.id = id;
            ResultTypes = new Dictionary<int, TypeResult>();
        }

        internal TypeSolution(Dictionary<int, TypeResult> solution)
        {
            ResultTypes = solution;
        }

        public override string ToString()
        {
            // Needs a result stored under id, because the dictionary indexer throws
            // KeyNotFoundException for a missing key.
            return string.Format("TypeSolution: {0}, Error count = {1}", ResultTypes[id].Type.ToString(), TypeErrorCount);
        }

    }
}
