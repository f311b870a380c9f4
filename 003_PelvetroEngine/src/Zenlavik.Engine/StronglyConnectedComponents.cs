using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    /// <summary>
    /// A vertex of a directed graph: its value and the vertices it depends on (its edges).
    /// </summary>
    public class Vertex<T>
    {
        public T Value { get; private set; }

        public ICollection<Vertex<T>> Dependencies { get; } = new List<Vertex<T>>();

        // Used by StronglyConnectedComponentFinder
        internal int Index = -1;
        /// <summary>
        /// Index -1 marks a vertex not yet visited in the current search. LowLink is the smallest
        /// Index reachable through vertices still on the stack.
        /// </summary>
        internal int LowLink;

        public Vertex(T value)
        {
            Value = value;
        }
    }

    /// <summary>
    /// A set of vertices that all reach each other.
    /// </summary>
    public class StronglyConnectedComponent<T>
    {
        private readonly List<Vertex<T>> vertices = new List<Vertex<T>>();

        /// <summary>
        /// True if the component is a cycle: more than one vertex, or one vertex that depends on itself.
        /// </summary>
        public bool IsCycle
        {
            // A single vertex without a self-dependency is its own component but not a cycle.
            get { return vertices.Count > 1 || (vertices.Count == 1 && vertices[0].Dependencies.Contains(vertices[0])); }
        }

        internal void Add(Vertex<T> vertex)
        {
            vertices.Add(vertex);
        }

        public bool Contains(T value)
        {
            // Compares values with the default equality comparer of T.
            return vertices.Any(v => EqualityComparer<T>.Default.Equals(v.Value, value));
        }
    }

    /// <summary>
    /// Finds the strongly connected components of a graph (Tarjan's algorithm), e.g. to detect circular definitions.
    /// </summary>
    public class StronglyConnectedComponentFinder<T>
    {
        private List<StronglyConnectedComponent<T>> components = new List<StronglyConnectedComponent<T>>();
        private Stack<Vertex<T>> stack;
        private HashSet<Vertex<T>> onStack;
        private int index;

        /// <summary>
        /// Components are returned so that each appears after every component it depends on.
        /// </summary>
        public IEnumerable<StronglyConnectedComponent<T>> DetectCycle(IEnumerable<Vertex<T>> graph)
        {
            // All search state is reset, so one finder can run several graphs; Cycles reads this
            // latest list.
            components = new List<StronglyConnectedComponent<T>>();
            stack = new Stack<Vertex<T>>();
            onStack = new HashSet<Vertex<T>>();
            index = 0;
            var vertices = graph.ToList();
            foreach (var vertex in vertices)
            {
                // Indexes left from an earlier run are cleared before any vertex is visited.
                vertex.Index = -1;
            }
            foreach (var vertex in vertices)
            {
                if (vertex.Index < 0)
                {
                    // The search is recursive, so its depth grows with the longest dependency
                    // chain.
                    StrongConnect(vertex);
                }
            }
            return components;
        }

        /// <summary>
        /// The components found by DetectCycle that are cycles.
        /// </summary>
        public IEnumerable<StronglyConnectedComponent<T>> Cycles()
        {
            return components.Where(c => c.IsCycle);
        }

        private void StrongConnect(Vertex<T> vertex)
        {
            vertex.Index = index;
            vertex.LowLink = index;
            index++;
            stack.Push(vertex);
            onStack.Add(vertex);

            foreach (var dependency in vertex.Dependencies)
            {
                if (dependency.Index < 0)
                {
                    StrongConnect(dependency);
                    vertex.LowLink = System.Math.Min(vertex.LowLink, dependency.LowLink);
                }
                else if (onStack.Contains(dependency))
                {
                    // A dependency still on the stack lies in the current component; its Index,
                    // not its LowLink, is used.
                    vertex.LowLink = System.Math.Min(vertex.LowLink, dependency.Index);
                }
            }

            // The vertex is the root of a component, and the component is everything on the stack
            // down to it.
            if (vertex.LowLink == vertex.Index)
            {
                var component = new StronglyConnectedComponent<T>();
                Vertex<T> member;
                do
                {
                    member = stack.Pop();
                    onStack.Remove(member);
                    component.Add(member);
                } while (member != vertex);
                components.Add(component);
            }
        }
    }
}
