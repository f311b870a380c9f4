/*
 * Hands out MathFunction objects for calls and memoizes them in two thread-safe tables. Function
 * infos are stored by name ID and are always cached. Built functions are stored by MathFunctionKey
 * and are cached only while Enabled is set. Get builds the key from the info and the call, and on
 * a miss GetFunction loads clauses from the function's object definitions. Cached entries are not
 * rebuilt until Clear empties both tables.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public class FunctionManager
    {
        readonly IObjectDataProvider dataProvider;

        public FunctionManager(IObjectDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
        }
        private ConcurrentDictionary<int, FunctionInfo> infoLookup = new ConcurrentDictionary<int, FunctionInfo>();
        public bool Enabled;
        private ConcurrentDictionary<MathFunctionKey, MathFunction> functions = new ConcurrentDictionary<MathFunctionKey, MathFunction>();
        /// <summary>
        /// Concurrent callers may each construct an info for the same name. Only one is stored, and
        /// each caller returns the one it built.
        /// </summary>
        public FunctionInfo GetInfo(int functionNameId)
        {
            FunctionInfo info = null;
            this.infoLookup.TryGetValue(functionNameId, out info);
            if (info == null)
            {
                info = new FunctionInfo(functionNameId, this.dataProvider.TypeComparer);
                if (!this.infoLookup.ContainsKey(functionNameId))
                {
                    this.infoLookup.TryAdd(functionNameId, info);
                }
            }
            return info;
        }
        public MathFunction Get(MathInfo paramExpr, int functionNameId, int baseLibraryNameId, ITypeComparer typeComparer)
        {
            FunctionInfo info = this.GetInfo(functionNameId);
            MathFunctionKey key = new MathFunctionKey(info, paramExpr, baseLibraryNameId);
            MathFunction function;
            // A null result is never stored, so a function that fails to build is tried again on
            // the next call.
            if (this.Enabled)
            {
                this.functions.TryGetValue(key, out function);
                if (function == null)
                {
                    function = this.GetFunction(key, typeComparer);
                    if (function != null && !this.functions.ContainsKey(key))
                    {
                        this.functions.TryAdd(key, function);
                    }
                }
            }
            else
            {
                function = this.GetFunction(key, typeComparer);
            }
            return function;
        }
        /// <summary>
        /// Returns null when the name has neither object definitions nor a built-in implementation,
        /// or when its definitions report BuildError.
        /// </summary>
        private MathFunction GetFunction(MathFunctionKey key, ITypeComparer typeComparer)
        {
            MathFunction mathFunc = null;
            IObjectTypeList objectDefs = key.Info.ObjectDefinition;
            if (objectDefs != null)
            {
                typeComparer.VerifyObjectBuildStatus(key.Info.FunctionNameID, objectDefs);
                if (objectDefs.ClauseStatus != SymObjectStatus.BuildError)
                {
                    mathFunc = new MathFunction(key);
                    // Clauses are loaded only for non-built-in functions whose definitions reached
                    // TypesInitialized or SymInitialized; in any other status the function is
                    // returned without clauses. The member name IDs of the base library's
                    // containers are passed as the names to import.
                    if (mathFunc.BuiltInFunction == null && (
                        objectDefs.ClauseStatus == SymObjectStatus.TypesInitialized ||
                        objectDefs.ClauseStatus == SymObjectStatus.SymInitialized)
                        )
                    {
                        List<int> namesToImport = dataProvider
                            .GetLibraryContainers(key.BaseLibraryID)
                            .Select(c => c.Member.NameID)
                            .ToList();

                        objectDefs.GetClauses(key.ExprParamTypes, mathFunc, namesToImport, typeComparer);
                    }

                }
            }
            else if (key.Info.BuiltInFunction != null)
            {
                mathFunc = new MathFunction(key);
            }
            return mathFunc;
        }
        public void Clear()
        {
            infoLookup.Clear();
            functions.Clear();
        }

    }

}
