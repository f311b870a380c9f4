/*
 * Checks a set of type-variable candidate sets for circular dependencies. It builds a graph with
 * one vertex per name id and runs a strongly connected component search over it.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class NameVertex : Vertex<int>
    {
        public NameVertex(int typeExpr) : base(typeExpr)
        {
        }

        public override string ToString()
        {
            return string.Format("NameVertex - {0}", Value.ToString());
        }
    }

    internal static class ValidateTypeSets
    {
        /// <summary>
        /// An edge goes from each type set's variable to every variable in any of its current
        /// candidates, and the method returns true only when no cycle is found. For example, if A
        /// may be List(B) and B may be A, the A to B to A cycle makes this return false.
        /// </summary>
        public static bool Validate(Dictionary<MathInfo, TypeSet> typeSets)
        {
            var typeSetToVertex = new Dictionary<int, NameVertex>();
            foreach (var variable in typeSets.Keys)
            {
                foreach (var expr in typeSets[variable].CurrentSet)
                {
                    AddToGraph(variable.NameID, expr, typeSetToVertex);
                }
            }

            var graphRunner = new StronglyConnectedComponentFinder<int>();
            graphRunner.DetectCycle(typeSetToVertex.Values);
            return graphRunner.Cycles().Count() == 0;
        }

        /// <summary>
        /// Vertices are keyed by name id, so different expressions for the same variable name share
        /// one vertex. A type set's variable gets a vertex even when its candidates contain no
        /// variables.
        /// </summary>
        private static void AddToGraph(int typeVarNameId,
            MathInfo expr, Dictionary<int, NameVertex> graph)
        {
            if (!graph.ContainsKey(typeVarNameId))
            {
                graph.Add(typeVarNameId, new NameVertex(typeVarNameId));
            }

            foreach (var variable in TypeFunctions.GetExprVariables(expr))
            {
                var variableId = variable.NameID;

                if (!graph.ContainsKey(variableId))
                {
                    graph.Add(variableId, new NameVertex(variableId));
                }

                graph[typeVarNameId].Dependencies.Add(graph[variableId]);
            }
        }
    }
}
