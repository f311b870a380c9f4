/*
 * Gathers into FunctionNameList the name IDs of functions that Sym-namespace functions call,
 * directly or through other such functions, leaving out calls whose member namespace is Sym,
 * Internal or Code. Construction runs the whole search: a seeding pass over the enabled clauses of
 * every Sym function, then repeated passes over newly found functions until no pass adds an ID.
 * Items that are not MathObjectDefinition and disabled clauses add nothing.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
    internal class SymFunctionCallList
    {
        public HashSet<int> FunctionNameList = new HashSet<int>();
        private readonly ObjectIndexer buildData;

        public SymFunctionCallList(ObjectIndexer buildData)
        {
            this.buildData = buildData;
            BuildFunctionList();
        }

        private void BuildFunctionList()
        {
            foreach (var objDefList in buildData)
            {
                if (IsSymFunction(objDefList))
                {
                    foreach (var objDefItem in objDefList.Items)
                    {
                        AddNonSymFunctionCalls(objDefItem);
                    }
                }
            }

            var parsedSet = new HashSet<int>();
            int lastCount;
            // Each pass expands only IDs not yet in parsedSet and stops when a pass adds nothing.
            // Example: Sym.F calls A, A calls B, and B calls A. Seeding gives {A}. Pass one
            // expands A and adds B. Pass two expands B, finds A already present, and the count
            // stays at 2, so the loop ends.
            do
            {
                lastCount = FunctionNameList.Count;
                // Iterating a copy lets the passes add to FunctionNameList without invalidating
                // the enumeration.
                var nextFunctionsList = FunctionNameList.ToList();
                foreach (var nextID in nextFunctionsList)
                {
                    if (!parsedSet.Contains(nextID))
                    {
                        parsedSet.Add(nextID);
                        foreach (var objDefItem in buildData.GetObjectDefinitionList(nextID).Items)
                        {
                            AddNonSymFunctionCalls(objDefItem);
                        }
                    }
                }                
            } while (FunctionNameList.Count > lastCount);
        }

        private void AddNonSymFunctionCalls(IObjectDefinition objDefItem)
        {
            if (objDefItem is MathObjectDefinition objDef)
            {
                foreach (var container in objDef.ModuleItems)
                {
                    if (container.Item.Function != null)
                    {
                        foreach (var clause in container.Item.Function)
                        {
                            if (clause.Enabled)
                            {
                                AddNonSymFunctions(clause.Clause);
                            }
                        }
                    }
                }
            }
        }

        private void AddNonSymFunctions(MathOnlyObj expr)
        {
            // Recursion continues into the children even of allowed calls, so excluded namespaces
            // never hide what their arguments call.
            if (IsFunction(expr) && !AllowedFunctionCall(expr))
            {
                FunctionNameList.Add(expr.NameID);
            }

            foreach (MathOnlyObj p in expr)
            {
                AddNonSymFunctions(p);
            }
        }

        private static bool AllowedFunctionCall(MathOnlyObj expr)
        {
            if (expr.MemberNamespace == "Sym")
                {
                    return true;
                }

                if (expr.MemberNamespace == "Internal")
                {
                    return true;
                }

                if (expr.MemberNamespace == "Code")
                {
                    return true;
                }

            return false;
        }

        private bool IsFunction(MathOnlyObj expr)
        {
            // This matches by NameID against every definition list, so each visited node costs a
            // full scan of the build data.
            foreach (var odl in buildData)
            {
                if (odl.NameID == expr.NameID && odl.IsFunction)
                {
                    return true;
                }
            }

            return false;
        }

        private bool IsSymFunction(ObjectDefinitionTypeList nxtObjDefList)
        {
            return MathCommon.NameList.GetNamespaceName(nxtObjDefList.NameID) == "Sym" && nxtObjDefList.IsFunction;
        }
    }
}
