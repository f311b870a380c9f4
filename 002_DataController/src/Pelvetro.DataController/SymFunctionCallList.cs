/*
 * Collects the name IDs of functions that are reachable from Sym-namespace functions, leaving out
 * calls whose member namespace is Sym, Internal or Code. The constructor does all the work. It
 * first seeds the set from the enabled clauses of each Sym function. It then expands newly found
 * functions until the set stops growing, so FunctionNameList is complete once construction
 * returns.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;

namespace Pelvetro.DataController {
    class SymFunctionCallList {
        private readonly ObjectIndexer buildData;

        public HashSet<int> FunctionNameList = new HashSet<int>();

        public SymFunctionCallList(ObjectIndexer buildData) {
            this.buildData = buildData;
            BuildFunctionList();
        }

        private void BuildFunctionList() {
            foreach (var objDefList in buildData) {
                if (IsSymFunction(objDefList)) {
                    foreach (var objDefItem in objDefList.Items) {
                        AddNonSymFunctionCalls(objDefItem);
                    }
                }
            }

            var ns = new HashSet<int>();
            int ct;
            // Fixed-point expansion. Example: Sym.F calls A, and A calls B. Seeding adds A. The
            // first pass expands A and adds B, so the count goes from 1 to 2. The second pass
            // expands only B, adds nothing, and the loop ends.
            do {
                ct = FunctionNameList.Count;
                // ToList takes a snapshot because adding to a HashSet while enumerating it would
                // throw. The set ns keeps each ID from being expanded twice, which also ends
                // recursive or mutually recursive calls.
                foreach (var fnNameId in FunctionNameList.ToList()) {
                    if (ns.Add(fnNameId)) {
                        foreach (var objDefItem in buildData.GetObjectDefinitionList(fnNameId).Items) {
                            AddNonSymFunctionCalls(objDefItem);
                        }
                    }
                }
            } while (FunctionNameList.Count > ct);
        }

        private void AddNonSymFunctionCalls(IObjectDefinition objDefItem) {
            if (objDefItem is MathObjectDefinition mathDef) {
                foreach (var modItemCnr in mathDef.ModuleItems) {
                    var fn = modItemCnr.Item.Function;
                    if (fn != null) {
                        foreach (var functionCall in fn) {
                            if (functionCall.Enabled) {
                                AddNonSymFunctions(functionCall.Clause);
                            }
                        }
                    }
                }
            }
        }

        private void AddNonSymFunctions(MathOnlyObj expr) {
            // Allowed namespaces are excluded, but the walk still descends into their arguments,
            // so a disallowed call nested inside a Sym call is still recorded.
            if (IsFunction(expr) && !AllowedFunctionCall(expr)) {
                FunctionNameList.Add(expr.NameID);
            }
            foreach (var p in expr) {
                AddNonSymFunctions(p);
            }
        }

        private static bool AllowedFunctionCall(MathOnlyObj expr) {
            if (expr.MemberNamespace == "Sym") {
                return true;
            } else if (expr.MemberNamespace == "Internal") {
                return true;
            } else if (expr.MemberNamespace == "Code") {
                return true;
            } else {
                return false;
            }
        }

        private bool IsFunction(MathOnlyObj expr) {
            var definitions = buildData;
            foreach (var item in definitions) {
                if ((item.NameID == expr.NameID) && item.IsFunction) {
                    return true;
                }
            }
            return false;
        }

        private static bool IsSymFunction(ObjectDefinitionTypeList nxtObjDefList) {
            return MathCommon.NameList.GetNamespaceName(nxtObjDefList.NameID) == "Sym" && nxtObjDefList.IsFunction;
        }
    }
}
