/*
 * Works out type definitions for expressions. When an expression's object definition list is
 * dynamic, it collects a type for each parameter and asks the symbolic DynamicTypeDefinition
 * function to build the result; for non-dynamic objects it wraps the stored type as a
 * TypeDefinition. A parameter's type comes from the type comparer first, then from the first
 * consistent object definition, and otherwise from a fresh type variable. Type variables shared
 * between parameters are then renamed apart. DynamicKey is a name id and parameter count pair with
 * value equality and a matching hash.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;

namespace Zenlavik.Engine
{
    internal class DynamicKey
    {
        internal int NameID;
        internal int ParameterCount;

        internal DynamicKey(int nameID, int parameterCount)
        {
            NameID = nameID;
            ParameterCount = parameterCount;
        }

        /// <summary>
        /// Equal keys always give equal hashes. For example, NameID 2 and ParameterCount 3 hash to
        /// 2*11635 + 3*724 = 25442, and int overflow wraps in an unchecked context.
        /// </summary>
        override public int GetHashCode()
        {
            return (NameID * 11635) + (ParameterCount * 724);
        }

        public override bool Equals(object obj)
        {
            if (obj is DynamicKey other)
            {
                if (NameID != other.NameID) return false;
                if (ParameterCount != other.ParameterCount) return false;

                return true;
            }
            return false;
        }
    }

    public static class DynamicTypeFunctions
    {
        /// <summary>
        /// Returns null when the name has no definition list, when a non-dynamic list has no
        /// definition consistent with expr, or when the dynamic build does not produce a valid type
        /// definition.
        /// </summary>
        public static MathInfo GetTypeDefinition(MathInfo expr,
            MathInfo declarations, ITypeComparer typeComparer, DetailBuilder details)
        {
            var lookup = typeComparer.GetObjectDefinitionList(expr.NameID);
            if (lookup != null)
            {
                if (lookup.IsDynamic)
                {
                    var paramTypeDefs = GetDynamicTypeParameters(expr, typeComparer);
                    return BuildDynamicTypeDefinition(expr, paramTypeDefs, declarations,
                        typeComparer, details);
                }
                else
                {
                    var objDef = typeComparer.GetObjectDefinition(expr);
                    if (objDef != null)
                    {
                        var typeDef = objDef.TypeDefInfo;
                        typeDef = new MathInfo(NamesCode.TypeDefinition, MathCommon.GetParameters(typeDef),
                            null, Predefined.TypeType, typeComparer);
                        return typeDef;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Each unresolved parameter takes the current fresh variable, starting at A, and the
        /// variable then advances. Within one call, unresolved parameters therefore never share a
        /// variable.
        /// </summary>
        public static MathInfo GetDynamicTypeParameters(MathInfo expr, ITypeComparer typeComparer)
        {
            var nextVariable = new MathInfo(MathCommon.NameList.RegisterName("A", "Variables"),
                null, null, Predefined.TypeType, typeComparer);

            var result = new List<MathInfo>();

            foreach (var parameter in expr)
            {
                var typeDef = typeComparer.GetTypeDefinition(parameter, null);
                if (typeDef == null)
                {
                    var lookup = typeComparer.GetObjectDefinitionList(parameter.NameID);
                    if (lookup != null)
                    {
                        var match = lookup.ConsistentObjectDefinitions(parameter).FirstOrDefault();
                        if (match != null)
                        {
                            typeDef = match.TypeDefInfo;
                        }
                    }
                }

                if (typeDef == null)
                {
                    typeDef = nextVariable;
                    nextVariable = VariableFunctions.GenerateNext(nextVariable);
                }
                else if (typeDef.NameID == NamesCode.TypeDefinition && typeDef.ParameterCount == 1)
                {
                    // Both TypeDefinition forms are unwrapped to their type, which drops any
                    // conditions held in a TypeDefinition1's second parameter.
                    typeDef = typeDef.Parameter(1);
                }
                else if (typeDef.NameID == NamesCode.TypeDefinition1 && typeDef.ParameterCount == 2)
                {
                    typeDef = typeDef.Parameter(1);
                }

                // A Value type is replaced by the type of the parameter's own value.
                if (typeDef.NameID == NamesTypes.Value)
                {
                    typeDef = TypeFunctions.GetValueType(parameter);
                }

                // Reduces a map type towards its result by the number of parameters the parameter
                // expression itself has.
                typeDef = GetResultType(parameter, typeDef, typeComparer);
                result.Add(typeDef);
            }

            // Renaming happens only after all types are gathered, so a variable reused across
            // parameters is made distinct.
            result = RemoveDuplicateTypeVariables(result);
            return new MathInfo(NamesCode.List, result, null, Predefined.TypeType, typeComparer);
        }

        /// <summary>
        /// Walks the entries in order, remembering every variable used so far. When an entry reuses
        /// one, that variable is renamed to the first GenerateNext successor that is neither used
        /// before nor used inside the same entry, and the successor is remembered too. The first
        /// entry is therefore never changed.
        /// </summary>
        private static List<MathInfo> RemoveDuplicateTypeVariables(
            List<MathInfo> parameterTypeDefinitions)
        {
            List<MathInfo> result = new List<MathInfo>();
            List<MathInfo> found = new List<MathInfo>();

            foreach (var typeDef in parameterTypeDefinitions)
            {
                var shouldReplace = typeDef;
                var vars = new HashSet<MathInfo>();
                foreach (var v in TypeFunctions.GetTypeVariables(shouldReplace))
                {
                    vars.Add(v);
                }

                foreach (var v in vars)
                {
                    if (found.Contains(v))
                    {
                        var replacement = VariableFunctions.GenerateNext(v);
                        while (found.Contains(replacement) || vars.Contains(replacement))
                        {
                            replacement = VariableFunctions.GenerateNext(replacement);
                        }
                        found.Add(replacement);
                        shouldReplace = shouldReplace.ReplaceMatching(v, replacement);
                    }
                    else
                    {
                        found.Add(v);
                    }
                }

                result.Add(shouldReplace);
            }

            return result;
        }

        /// <summary>
        /// Applies only when typeComparer reports the definition as a map. A map whose first
        /// parameter is a TypeList returns its second parameter at once. Otherwise parameter 2 is
        /// taken once per parameter of expr, switching to CoreNone when a level is not a map. For
        /// example, for an expr with two parameters and a map whose parameter 2 is again a map, the
        /// result is parameter 2 of that inner map. A non-map, or an ordinary map with a
        /// zero-parameter expr, is returned unchanged.
        /// </summary>
        private static MathInfo GetResultType(MathInfo expr, MathInfo typeDefinition,
            ITypeComparer typeComparer)
        {
            var n = expr.ParameterCount;

            if (n >= 0
                && typeComparer.IsMapTri(typeDefinition) == TriState.Yes)
            {
                if (typeDefinition.Parameter(1).NameID == NamesTypes.TypeList)
                {
                    return typeDefinition.Parameter(2);
                }

                while (n > 0)
                {
                    if (typeComparer.IsMapTri(typeDefinition) == TriState.Yes)
                    {
                        typeDefinition = typeDefinition.Parameter(2);
                    }
                    else
                    {
                        typeDefinition = Predefined.CoreNone;
                    }

                    n--;
                }
            }

            return typeDefinition;
        }

        /// <summary>
        /// Accepts the symbolic result only in one of the two shapes IsTypeDefinition checks, so a
        /// null result or any other shape becomes null.
        /// </summary>
        private static MathInfo BuildDynamicTypeDefinition(MathInfo expr,
            MathInfo parameterTypeDefinitions, MathInfo declarations, ITypeComparer typeComparer,
                DetailBuilder details)
        {
            var sym = new List<MathInfo> {
                expr,
                parameterTypeDefinitions,
                declarations
            };

            var dynamicTypeDef = typeComparer.ExecuteFunction(
                NamesSym.DynamicTypeDefinition, sym, details);

            if (!IsTypeDefinition(dynamicTypeDef))
            {
                return null;
            }

            return dynamicTypeDef;
        }

        /// <summary>
        /// True only for TypeDefinition with exactly one parameter or TypeDefinition1 with exactly
        /// two; null gives false.
        /// </summary>
        private static bool IsTypeDefinition(MathInfo dynamicTypeDef)
        {
            if (dynamicTypeDef == null) return false;
            if (dynamicTypeDef.NameID == NamesCode.TypeDefinition && dynamicTypeDef.ParameterCount == 1)
            {
                return true;
            }

            if (dynamicTypeDef.NameID == NamesCode.TypeDefinition1 && dynamicTypeDef.ParameterCount == 2)
            {
                return true;
            }

            return false;
        }
    }
}
