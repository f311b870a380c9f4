/*
 * Registry of built-in functions keyed by name ID. FunctionInfo looks functions up here, and the
 * definitions of one group can be listed as symbolic expressions.
 */
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class InternalFunctions
    {
        private Dictionary<int, IInternalFunction> list = new Dictionary<int, IInternalFunction>();
        public IEnumerable<IInternalFunction> Items
        {
            get { return this.list.Values; }
        }
        public InternalFunctions()
        {
        }
        public void Add(IEnumerable<IInternalFunction> functions)
        {
            foreach (IInternalFunction f in functions)
            {
                // Dictionary.Add throws ArgumentException when two functions share a NameID, so
                // each name can be registered only once.
                this.list.Add(f.NameID, f);
            }
        }
        public IInternalFunction GetBuiltInFunction(int functionNameId)
        {
            IInternalFunction function;
            this.list.TryGetValue(functionNameId, out function);
            return function;
        }
        /// <summary>
        /// Lazy: each definition is converted with ToSym only as the caller enumerates, and null
        /// definitions are skipped.
        /// </summary>
        public IEnumerable<MathInfo> GetFunctionDefinitionList(InternalFunctionGroup group, IObjectDataProvider dataProvider, ITypeComparer typeComparer)
        {
            foreach (IInternalFunction builtInFunction in this.Items.Where(f => f.Group == group))
            {
                foreach (IObjectDefinition objDef in builtInFunction.GetObjectDefinitions(dataProvider))
                {
                    if (objDef != null)
                        yield return objDef.ToSym(typeComparer);
                }
            }
        }
    }
}
