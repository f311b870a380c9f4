/*
 * Static helpers that inspect and rewrite type expressions held as MathInfo trees, where a map
 * type is a "To" node with two parameters (argument first, result second). Several methods walk
 * that right-hand spine to count arguments, list argument types or reach the final result. Others
 * collect type variables, map type variables or type locations, split expressions into their union
 * and intersection parts, and distribute an intersection over a union. The list helpers treat a
 * List node as a set of alternatives and combine pairs through the ITypeComparer's union,
 * intersection and subtype checks. The ".Type"-named TypeN helpers read InstanceList properties to
 * expand a type into its instances.
 */
using Pelvetro;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    public static class TypeFunctions
    {
        /// <summary>
        /// True only when the registered name starts with ".Type" and is longer than that prefix,
        /// so a node named exactly ".Type" is not counted.
        /// </summary>
        public static bool IsTypeN(MathInfo typeExpr)
        {
            var name = MathCommon.NameList.GetName(typeExpr.NameID);
            return name.Length > 5 && name.Substring(0, 5) == ".Type";
        }

        /// <summary>
        /// Builds a map variable typed as TypeType whose parameters are the generated ".v0", ".v1",
        /// ... placeholders, one per requested parameter.
        /// </summary>
        internal static MathInfo BuildMapVariable(int nameID, int parameterCount, ITypeComparer typeComparer)
        {
            return new MathInfo(nameID, BuildMapVariableParameters(parameterCount), null, Predefined.TypeType, typeComparer);
        }

        /// <summary>
        /// The names are registered lazily, one per enumeration step, in the "Variables" namespace;
        /// IsMapParameterVariable recognises exactly this ".v" prefix in that namespace. A count of
        /// zero yields nothing.
        /// </summary>
        internal static IEnumerable<MathInfo> BuildMapVariableParameters(int parameterCount)
        {
            for (int index = 0; index < parameterCount; index++)
            {
                var pNameId = MathCommon.NameList.RegisterName(".v" + index, "Variables");
                yield return new MathInfo(pNameId, Predefined.TypeType.NameID);
            }
        }

        /// <summary>
        /// Descends through the second parameter of To and ProductType nodes until it reaches a
        /// node that is neither, so To(A, ProductType(B, C)) gives C. A To or ProductType node
        /// without exactly two parameters is returned as it is.
        /// </summary>
        internal static MathInfo EvaluateResultType(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesTypes.To || typeExpr.NameID == NamesTypes.ProductType)
            {
                if (typeExpr.ParameterCount == 2)
                {
                   return EvaluateResultType(typeExpr.Parameter(2));
                }
            }
            return typeExpr;
        }

        /// <summary>
        /// Leaf nodes are tested directly; a node with parameters is never tested itself, only its
        /// descendants, and the search stops at the first match.
        /// </summary>
        public static bool ContainsTypeN(MathInfo setting)
        {
            if (setting.ParameterCount == 0)
            {
                if (IsTypeN(setting))
                    return true;
            }
            else
            {
                foreach (var item in setting.Parameters)
                {
                    if (ContainsTypeN(item))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Leaves score 0 for Real and 1 for anything else; each compound node adds 2 plus the
        /// ranks of its items, so To(Real, T) with T a type variable scores 2 + 0 + 1 = 3.
        /// </summary>
        internal static int DefaultRank(MathInfo typeExpr)
        {
            if (typeExpr.ParameterCount > 0)
            {
                var rank = 2;
                foreach (var item in typeExpr)
                {
                    rank += DefaultRank(item);
                }
                return rank;
            }
            else
            {
                return typeExpr.NameID == NamesTypes.Real ? 0 : 1; //Unknown and type variables
            }
        }

        /// <summary>
        /// Counts the To nodes along the result spine: To(A, To(B, C)) has order 2, and any non-map
        /// expression has order 0.
        /// </summary>
        public static int CalculateMapOrder(MathInfo typeExpr)
        {
            var order = 0;
            var type = typeExpr;
            for (;type.NameID == NamesTypes.To && type.ParameterCount == 2; type = type.Parameter(2))
            {
                order++;
            }
            return order;
        }

        /// <summary>
        /// Same spine walk as the MathInfo overload, for MathOnlyObj expressions.
        /// </summary>
        public static int CalculateMapOrder(MathOnlyObj typeExpr)
        {
            var order = 0;
            var type = typeExpr;
            for (; type.NameID == NamesTypes.To && type.ParameterCount == 2; type = type.Parameter(2))
            {
                order++;
            }
            return order;
        }

        /// <summary>
        /// True when the first parameter is a TypeList node; a null or parameterless expression
        /// gives false before Parameter(1) is read.
        /// </summary>
        internal static bool IsListObject(MathInfo typeExpr)
        {
            return typeExpr != null && typeExpr.ParameterCount > 0 && typeExpr.Parameter(1).NameID == NamesTypes.TypeList;
        }

        internal static bool IsListObject(MathOnlyObj typeExpr)
        {
            return typeExpr != null && typeExpr.ParameterCount > 0 && typeExpr.Parameter(1).NameID == NamesTypes.TypeList;
        }

        /// <summary>
        /// An expression without a value is treated as Real rather than failing.
        /// </summary>
        public static MathInfo GetValueType(MathInfo expr)
        {
            var vp = expr.Value;
            if (vp == null)
                return Predefined.TypeReal;
            return vp.GetTypeExpression();
        }

        /// <summary>
        /// Wraps the pair as Subscript(typeExpr, typeVariable), typed as TypeType.
        /// </summary>
        internal static MathInfo GetSubscriptTypeVariable(MathInfo typeExpr, MathInfo typeVariable, ITypeComparer typeComparer)
        {
            return new MathInfo(NamesCore.Subscript, MathCommon.GetParameters(typeExpr, typeVariable), null, Predefined.TypeType, typeComparer);
        }

        /// <summary>
        /// For type variables, generic types and result types whose unique form differs from the
        /// original, replaces the original everywhere in typeDef with Subscript(original, unique).
        /// </summary>
        internal static MathInfo BuildSubscriptedExpr(MathInfo typeDef, IEnumerable<DefinedType> typeList, ITypeComparer typeComparer)
        {
            var replaced = new HashSet<MathInfo>();
            foreach (var type in typeList)
            {
                switch (type.Category)
                {
                    case TypeCategory.TypeVariable:
                    case TypeCategory.GenericType:
                    case TypeCategory.ResultType:
                        if (!type.OriginalType.IsSameAs(type.UniqueType))
                        {
                            // The set keeps the first entry for each original type; later entries
                            // with an equal original (by MathInfo equality) are skipped, so the
                            // order of typeList decides which unique type is used.
                            if (!replaced.Contains(type.OriginalType))
                            { 
                                var subscriptedType = GetSubscriptTypeVariable(type.OriginalType, type.UniqueType, typeComparer);
                                typeDef = typeDef.ReplaceMatching(type.OriginalType, subscriptedType);
                                replaced.Add(type.OriginalType);
                            }
                        }
                        break;
                }
            }
            return typeDef;
        }

        /// <summary>
        /// Follows the second parameter while the comparer answers Yes to IsMapTri, so A -&gt; (B
        /// -&gt; C) gives C; an answer of No or unknown stops the walk and returns the current
        /// node.
        /// </summary>
        internal static MathInfo ResultType(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            var validMap = typeComparer.IsMapTri(typeExpr) == TriState.Yes;
            if (validMap)
            {
                while (validMap)
                {
                    typeExpr = typeExpr.Parameter(2);
                    validMap = typeComparer.IsMapTri(typeExpr) == TriState.Yes;
                }
                return typeExpr;
            }
            return typeExpr;
        }

        /// <summary>
        /// Yields each argument type along the map spine and then the final result, so A -&gt; (B
        /// -&gt; C) yields A, B, C; a non-map expression yields only itself.
        /// </summary>
        public static IEnumerable<MathInfo> GetDefinedTypes(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            while (typeComparer.IsMapTri(typeExpr) == TriState.Yes)
            {
                yield return typeExpr.Parameter(1);
                typeExpr = typeExpr.Parameter(2);
            }
            yield return typeExpr;
        }

        /// <summary>
        /// Counts the To nodes on the result spine, the same count CalculateMapOrder returns.
        /// </summary>
        internal static int GetParameterCount(MathOnlyObj typeExpr)
        {
            var count = 0;
            var type = typeExpr;
            while (typeExpr != null && type.NameID == NamesTypes.To && type.ParameterCount == 2)
            {
                count++;
                type = type.Parameter(2);
            }
            return count;
        }

        internal static int GetParameterCount(MathInfo typeExpr)
        {
            var count = 0;
            var type = typeExpr;
            while (typeExpr != null && type.NameID == NamesTypes.To && type.ParameterCount == 2)
            {
                count++;
                type = type.Parameter(2);
            }
            return count;
        }

        /// <summary>
        /// Inside a map node, true if any parameter other than typeVar itself (compared by
        /// reference) contains it; outside a map it searches the parameters recursively, and a
        /// non-map leaf gives false.
        /// </summary>
        private static bool MapContains(MathInfo typeVar, MathInfo expr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (var item in expr.Parameters)
                {
                    if (!object.ReferenceEquals(item, typeVar) && item.Contains(typeVar))
                        return true;
                }
            }
            else
            {
                foreach (var item in expr.Parameters)
                {
                    if (MapContains(typeVar, item, typeComparer))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// False as soon as any node in the tree is a type variable or map type variable; a leaf
        /// that is neither counts as explicit.
        /// </summary>
        internal static bool IsExplicitType(MathInfo typeExpr)
        {
            if (typeExpr.IsTypeVariable || typeExpr.IsMapTypeVariable)
                return false;
            foreach (var item in typeExpr)
            {
                if (!IsExplicitType(item))
                    return false;
            }
            return true;
        }

        /// <summary>
        /// Yields variable nodes in left-to-right order without looking inside a variable's own
        /// parameters.
        /// </summary>
        internal static IEnumerable<MathInfo> GetVariables(MathInfo expr)
        {
            if (expr.IsVariable)
            {
                yield return expr;
            }
            else
            {
                foreach (var item in expr.Parameters)
                {
                    foreach (var v in GetVariables(item))
                    {
                        yield return v;
                    }
                }
            }
        }

        /// <summary>
        /// Also yields a whole TypeLocation node with two parameters whose first parameter is a
        /// type variable; such a node is not searched further, so it produces one result rather
        /// than its inner variable.
        /// </summary>
        internal static IEnumerable<MathInfo> GetExtendedTypeVariables(MathInfo expr)
        {
            if (expr.IsTypeVariable)
            {
                yield return expr;
            }
            else if (expr.NameID == NamesCore.TypeLocation && expr.ParameterCount == 2 && expr.Parameter(1).IsTypeVariable)
            {
                yield return expr;
            }
            else
            {
                foreach (var item in expr.Parameters)
                {
                    foreach (var v in GetExtendedTypeVariables(item))
                    {
                        yield return v;
                    }
                }
            }
        }

        /// <summary>
        /// Unlike GetVariables, a matching node is yielded and its parameters are still searched,
        /// so nested type variables are reported too.
        /// </summary>
        public static IEnumerable<MathInfo> GetTypeVariables(this MathInfo expr)
        {
            if (expr.IsTypeVariable)
            {
                yield return expr;
            }
            else if (expr.IsMapTypeVariable)
            {
                // A map type variable is reported rebuilt with null in place of its parameters,
                // keeping its expression type.
                yield return expr.ReplaceParameterAndType(null, expr.ExpressionType, null);
            }

            foreach (var item in expr.Parameters)
            {
                foreach (var v in GetTypeVariables(item))
                {
                    yield return v;
                }
            }
        }

        /// <summary>
        /// Each map type variable is rebuilt with the generated ".v" placeholders in place of its
        /// arguments, so the yielded form does not carry the arguments from the place it was found;
        /// its parameters are still searched afterwards.
        /// </summary>
        internal static IEnumerable<MathInfo> GetMapTypeVariables(MathInfo expr)
        {
            if (expr.IsMapTypeVariable)
            {
                yield return expr.ReplaceParameterAndType(BuildMapVariableParameters(expr.ParameterCount), expr.ExpressionType, null);
            }
            foreach (var item in expr.Parameters)
            {
                foreach (var v in GetMapTypeVariables(item))
                {
                    yield return v;
                }
            }
        }

        /// <summary>
        /// When every parameter is explicit (including the zero-parameter case) the whole
        /// expression is evaluated. When some, but more than one, are explicit, only those are
        /// combined: for A ∩ B ∩ T with T a type variable, A ∩ B is evaluated and put back next to
        /// T. A single explicit parameter among non-explicit ones leaves the expression unchanged,
        /// and a null evaluation keeps the previous form.
        /// </summary>
        internal static MathInfo EvaluateExplicitParameters(MathInfo updatedExpr, ITypeComparer typeComparer)
        {
            var explicitParameters = ExplicitParameters(updatedExpr).ToList();
            if (explicitParameters.Count == updatedExpr.ParameterCount)
            {
                var evaluatedTypeExpr = typeComparer.EvaluateType(updatedExpr);
                if (evaluatedTypeExpr != null)
                    updatedExpr = evaluatedTypeExpr;
            }
            else if (explicitParameters.Count > 1)
            {
                if (updatedExpr.NameID == NamesCore.TypeIntersection)
                {
                    var testIntersection = new MathInfo(updatedExpr.NameID, explicitParameters, null, updatedExpr.ExpressionType, typeComparer);
                    testIntersection = typeComparer.EvaluateType(testIntersection);
                    if (testIntersection != null)
                    {
                        // A Null result for the explicit part makes the whole intersection Null,
                        // since intersecting the remaining parameters with it cannot give anything
                        // else.
                        if (testIntersection.IsSameAs(Predefined.TypeNull))
                        {
                            updatedExpr = testIntersection;
                        }
                        else
                        {
                            // Otherwise the explicit parameters are removed and replaced by their
                            // single evaluated intersection.
                            updatedExpr = updatedExpr.Remove(explicitParameters);
                            updatedExpr = updatedExpr.Add(testIntersection);
                        }
                    }
                }
                else if (updatedExpr.NameID == NamesCore.TypeUnion)
                {
                    var testUnion = new MathInfo(updatedExpr.NameID, explicitParameters, null, updatedExpr.ExpressionType, typeComparer);
                    testUnion = typeComparer.EvaluateType(testUnion);
                    if (testUnion != null)
                    {
                        // An Object result for the explicit part makes the whole union Object;
                        // otherwise the explicit parameters are replaced by their evaluated union.
                        if (testUnion.IsSameAs(Predefined.TypeObject))
                        {
                            updatedExpr = testUnion;
                        }
                        else
                        {
                            updatedExpr = updatedExpr.Remove(explicitParameters);
                            updatedExpr = updatedExpr.Add(testUnion);
                        }
                    }
                }
                else
                {
                    // For other node kinds with a partly explicit parameter list, the whole
                    // expression is evaluated as it is.
                    var evaluatedTypeExpr = typeComparer.EvaluateType(updatedExpr);
                    if (evaluatedTypeExpr != null)
                        updatedExpr = evaluatedTypeExpr;
                }
            }
            return updatedExpr;
        }

        /// <summary>
        /// A parameter counts as explicit unless it is a type variable, map type variable,
        /// function, TypeLocation, union or intersection; nested contents are not checked.
        /// </summary>
        internal static IEnumerable<MathInfo> ExplicitParameters(MathInfo updatedExpr)
        {
            foreach (var item in updatedExpr.Parameters)
            {
                if (!item.IsTypeVariable && !item.IsMapTypeVariable && !item.IsFunction
                    && item.NameID != NamesCore.TypeLocation
                    && item.NameID != NamesCore.TypeUnion
                    && item.NameID != NamesCore.TypeIntersection)
                    yield return item;
            }
        }

        /// <summary>
        /// Passes through map nodes and through unions and intersections, yielding every
        /// intersection node met (outer ones before inner ones). Unions are searched but not
        /// yielded, and any other node yields nothing.
        /// </summary>
        internal static IEnumerable<MathInfo> SplitIntersectionExpression(MathInfo expr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (var item in expr.Parameters)
                {
                    foreach (var newValue in SplitIntersectionExpression(item, typeComparer))
                    {
                        yield return newValue;
                    }
                }
            }
            else if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                if (expr.NameID == NamesCore.TypeIntersection)
                {
                    yield return expr;
                }
                foreach (var item in expr)
                {
                    foreach (var typeChoice in SplitIntersectionExpression(item, typeComparer))
                    {
                        yield return typeChoice;
                    }
                }
            }
        }

        /// <summary>
        /// Same traversal as SplitIntersectionExpression, but yields the union or intersection
        /// nodes whose name equals selectedNameId.
        /// </summary>
        internal static IEnumerable<MathInfo> SplitExpression(MathInfo expr, int selectedNameId, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (var item in expr.Parameters)
                {
                    foreach (var newValue in SplitExpression(item, selectedNameId, typeComparer))
                    {
                        yield return newValue;
                    }
                }
            }
            else if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                if (expr.NameID == selectedNameId)
                {
                    yield return expr;
                }
                foreach (var item in expr)
                {
                    foreach (var typeChoice in SplitExpression(item, selectedNameId, typeComparer))
                    {
                        yield return typeChoice;
                    }
                }
            }
        }

        /// <summary>
        /// Same traversal, yielding every union and intersection node, each before the nodes nested
        /// in it.
        /// </summary>
        internal static IEnumerable<MathInfo> SplitMapExpression(MathInfo expr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(expr) == TriState.Yes)
            {
                foreach (var item in expr.Parameters)
                {
                    foreach (var newValue in SplitMapExpression(item, typeComparer))
                    {
                        yield return newValue;
                    }
                }
            }
            else if (expr.NameID == NamesCore.TypeIntersection || expr.NameID == NamesCore.TypeUnion)
            {
                yield return expr;
                foreach (var item in expr)
                {
                    foreach (var typeChoice in SplitMapExpression(item, typeComparer))
                    {
                        yield return typeChoice;
                    }
                }
            }
        }

        /// <summary>
        /// Flattens nested map nodes into their non-map parts, so A -&gt; (B -&gt; C) yields A, B,
        /// C; an argument that is itself a map is flattened too.
        /// </summary>
        internal static IEnumerable<MathInfo> GetMapParameters(MathInfo equalityExpr, ITypeComparer typeComparer)
        {
            if (typeComparer.IsMapTri(equalityExpr) == TriState.Yes)
            {
                foreach (var parameter in equalityExpr.Parameters)
                {
                    foreach (var mapParam in GetMapParameters(parameter, typeComparer))
                    {
                        yield return mapParam;
                    }
                }
            }
            else
            {
                yield return equalityExpr;
            }
        }

        /// <summary>
        /// For a TypeN expression with properties, yields the parameters of the argument of each
        /// single-argument InstanceList property. It yields nothing when no such property exists,
        /// and yields the expression itself when it is not TypeN or has no properties.
        /// </summary>
        public static IEnumerable<MathInfo> GetTypeNInstances(MathInfo typeExpr)
        {
            if(IsTypeN(typeExpr) && typeExpr.Properties != null)
            {
                foreach (var property in typeExpr.Properties)
                {
                    if (property is MathInfoProperty mathInfoProperty)
                    {
                        if(mathInfoProperty.Expression.NameID == NamesCore.InstanceList && mathInfoProperty.Expression.ParameterCount == 1)
                        {
                            var paramExpr = mathInfoProperty.Expression.Parameter(1);
                            foreach (var item in paramExpr.Parameters)
                            {
                                yield return item;
                            }
                        }
                    }
                }
            }
            else
            {
                yield return typeExpr;
            }
        }

        /// <summary>
        /// Returns the final result of the To spine, the node GetDefinedTypes yields last.
        /// </summary>
        internal static MathInfo GetLastTypeVariable(MathInfo typeExpr)
        {
            var param = typeExpr;
            while (param.NameID == NamesTypes.To && param.ParameterCount == 2)
            {
                param = param.Parameter(2);
            }
            return param;
        }

        /// <summary>
        /// Returns the list from the first single-argument InstanceList property; when that
        /// argument has the form Equal(x, list), the right-hand side is returned instead. Null when
        /// the expression is not TypeN, has no properties or has no such property.
        /// </summary>
        public static MathInfo GetTypeNInstanceList(MathInfo typeExpr)
        {
            if (IsTypeN(typeExpr) && typeExpr.Properties != null)
            {
                foreach (var property in typeExpr.Properties)
                {
                    if (property is MathInfoProperty mathInfoProperty)
                    {
                        if (mathInfoProperty.Expression.NameID == NamesCore.InstanceList && mathInfoProperty.Expression.ParameterCount == 1)
                        {
                            var listExpr = mathInfoProperty.Expression.Parameter(1);
                            if (listExpr.NameID == NamesLogic.Equal && listExpr.ParameterCount == 2)
                                return listExpr.Parameter(2);
                            else
                                return mathInfoProperty.Expression.Parameter(1);
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Yields the argument of every single-argument InstanceList property as it stands, without
        /// unwrapping an Equal form.
        /// </summary>
        public static IEnumerable<MathInfo> GetTypeNInstanceLists(MathInfo typeExpr)
        {
            if (IsTypeN(typeExpr) && typeExpr.Properties != null)
            {
                foreach (var property in typeExpr.Properties)
                {
                    if (property is MathInfoProperty mathInfoProperty)
                    {
                        if (mathInfoProperty.Expression.NameID == NamesCore.InstanceList && mathInfoProperty.Expression.ParameterCount == 1)
                        {
                            yield return mathInfoProperty.Expression.Parameter(1);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A List on the child side is checked first, and is compatible if any of its elements is;
        /// then a List on the parent side is compatible if any element accepts the child. So
        /// List(A, B) against List(C, D) is true when any single pair matches.
        /// </summary>
        public static bool IsListCompatible(MathInfo childType, MathInfo parentType, ITypeComparer typeComparer)
        {
            if (childType.NameID == NamesCode.List)
            {
                foreach (var childParam in childType.Parameters)
                {
                    if (IsListCompatible(childParam, parentType, typeComparer))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (parentType.NameID == NamesCode.List)
            {
                foreach (var parentParam in parentType.Parameters)
                {
                    if (IsListCompatible(childType, parentParam, typeComparer))
                    {
                        return true;
                    }
                }
                return false;
            }
            // A subtype answer of Yes or unknown is accepted; only a definite No moves on to the
            // conditions.
            if (typeComparer.IsSubTypeTri(childType, parentType) != TriState.No)
            {
                return true;
            }
            var found = false;
            // Every condition must be a Subtype pair whose two sides are themselves
            // list-compatible; any other condition fails at once, and an empty set of conditions
            // gives false.
            foreach (var condition in typeComparer.GetSubtypeConditions(childType, parentType))
            {
                if (condition.NameID != NamesCore.Subtype)
                {
                    return false;
                }
                found = true;
                if (!IsListCompatible(condition.Parameter(1), condition.Parameter(2), typeComparer))
                {
                    return false;
                }
            }
            return found;
        }

        /// <summary>
        /// Follows the same pattern as IsListCompatible, expanding TypeN instances instead of List
        /// elements. A TypeN with properties but no InstanceList has no instances and is therefore
        /// incompatible.
        /// </summary>
        public static bool IsTypeNCompatible(MathInfo childType, MathInfo parentType, ITypeComparer typeComparer)
        {
            if (IsTypeN(childType) && childType.Properties != null)
            {
                foreach (var child in TypeFunctions.GetTypeNInstances(childType))
                {
                    if (IsTypeNCompatible(child, parentType, typeComparer))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (IsTypeN(parentType) && parentType.Properties != null)
            {
                foreach (var parent in GetTypeNInstances(parentType))
                {
                    if (IsTypeNCompatible(childType, parent, typeComparer))
                    {
                        return true;
                    }
                }
                return false;
            }
            if (typeComparer.IsSubTypeTri(childType, parentType) != TriState.No)
            {
                return true;
            }
            var found = false;
            // Unlike IsListCompatible, the condition's name is not checked; each condition's first
            // and second parameters are tested recursively and all must pass.
            foreach (var condition in typeComparer.GetSubtypeConditions(childType, parentType))
            {
                found = true;
                if (!IsTypeNCompatible(condition.Parameter(1), condition.Parameter(2), typeComparer))
                {
                    return false;
                }
            }
            return found;
        }

        /// <summary>
        /// Decided only by the namespace the name was registered in.
        /// </summary>
        internal static bool IsMapTypeVariable(MathInfo lhs)
        {
            return (MathCommon.NameList.GetNamespaceName(lhs.NameID) == "MapTypeVariables");
        }

        /// <summary>
        /// Matches names registered by BuildMapVariableParameters: namespace "Variables" and a name
        /// longer than ".v" that starts with it.
        /// </summary>
        internal static bool IsMapParameterVariable(MathInfo expr)
        {
            if (MathCommon.NameList.GetNamespaceName(expr.NameID) == "Variables")
            {
                var name = MathCommon.NameList.GetName(expr.NameID);
                if (name.Length > 2 && name.Substring(0, 2) == ".v")
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gives a deterministic order, by parameter count and then by name text, to results
        /// collected in a HashSet; a null input yields nothing.
        /// </summary>
        internal static IEnumerable<MathInfo> OrderedTypes(IEnumerable<MathInfo> options)
        {
            if (options != null)
            {
                foreach (var item in options.OrderBy(t => t.ParameterCount).ThenBy(t => MathCommon.NameList.GetName(t.NameID)))
                {
                    yield return item;
                }
            }
        }

        /// <summary>
        /// Keeps only the items that the comparer does not definitely (Yes) place under another
        /// item of the list; items are compared against every other item by reference, so the cost
        /// is quadratic in the list length.
        /// </summary>
        internal static IEnumerable<MathInfo> RemoveSubtypes(List<MathInfo> typeList, ITypeComparer typeComparer)
        {
            foreach (var item in typeList)
            {
                var subTypeFound = false;
                foreach (var test in typeList)
                {
                    if (!object.ReferenceEquals(item, test))
                    {
                        if (typeComparer.IsSubTypeTri(item, test) == TriState.Yes)
                        {
                            subTypeFound = true;
                            break;
                        }
                    }
                }
                if(!subTypeFound)
                    yield return item;
            }
        }

        /// <summary>
        /// Accepts a structurally identical entry or a definite Yes from the subtype check; an
        /// unknown answer does not count.
        /// </summary>
        internal static bool IsSubTypeOfAny(MathInfo typeChoice, IEnumerable<MathInfo> typeList, ITypeComparer typeComparer)
        {
            foreach (var item in typeList)
            {
                if (typeChoice.IsSameAs(item))
                    return true;
                if (typeComparer.IsSubTypeTri(typeChoice, item) == TriState.Yes)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Picks, among the right-hand sides recorded as subtypes for key, the one that conflicts
        /// with the fewest other entries. Each candidate has the current substitutions applied
        /// first. Candidates that still contain key or reduce to Null are skipped.
        /// </summary>
        internal static MathInfo FindTypeForError(MathInfo key, SymSettingList settings, TermPairs originalPairsList, ITypeComparer typeComparer)
        {
            var subtypeList = originalPairsList.GetSubtypeList(key);
            var min = int.MaxValue;
            MathInfo bestChoice = null;
            foreach (var setting in subtypeList)
            {
                var lhsCount = 0;
                var typeChoice = settings.MakeSubstitutions(setting.RHSType.UniqueType, true, typeComparer);
                if (!typeChoice.Contains(key) && typeChoice.NameID != NamesTypes.Null)
                {
                    foreach (var test in subtypeList)
                    {
                        if (!object.ReferenceEquals(setting, test))
                        {
                            var testType = settings.MakeSubstitutions(test.RHSType.UniqueType, true, typeComparer);
                            // A conflict is another entry whose substituted type is neither key
                            // itself nor list-compatible with the candidate.
                            if (!testType.IsSameAs(key) && !TypeFunctions.IsListCompatible(typeChoice, testType, typeComparer))
                            {
                                lhsCount++;
                            }
                        }
                    }
                    // Strict comparison keeps the earliest candidate on ties: conflict counts 1,
                    // 0, 0 select the second candidate. With no usable candidate Object is
                    // returned.
                    if (lhsCount < min)
                    {
                        bestChoice = typeChoice;
                        min = lhsCount;
                    }
                }
            }
            return (bestChoice != null) ? bestChoice : Predefined.TypeObject;
        }

        /// <summary>
        /// Collects type variables, but for a two-parameter TypeLocation only its first parameter
        /// is searched, so anything in the second parameter is ignored.
        /// </summary>
        internal static IEnumerable<MathInfo> GetExprVariables(MathInfo expr)
        {
            if (expr.IsTypeVariable)
            {
                yield return expr;
            }
            else if (expr.NameID == NamesCore.TypeLocation && expr.ParameterCount == 2)
            {
                var param = expr.Parameter(1);
                foreach (var item in GetExprVariables(param))
                {
                    yield return item;
                }
            }
            else
            {
                foreach (var item in expr)
                {
                    foreach (var typeChoice in GetExprVariables(item))
                    {
                        yield return typeChoice;
                    }
                }
            }
        }

        /// <summary>
        /// Distributes over List nodes on either side, with param1 expanded first: List(A, B) with
        /// C gives A∪C and B∪C. Nested List results are merged into one set, so duplicates
        /// collapse; a single result is returned bare, several are wrapped in an ordered List, and
        /// none gives null.
        /// </summary>
        public static MathInfo ListTypeUnion(MathInfo param1, MathInfo param2, ITypeComparer typeComparer)
        {
            var results = new HashSet<MathInfo>();
            if (param1.NameID == NamesCode.List)
            {
                foreach (var item in param1)
                {
                    var newResult = ListTypeUnion(item, param2, typeComparer);
                    AddResults(newResult, false, results);
                }
            }
            else if (param2.NameID == NamesCode.List)
            {
                foreach (var item in param2)
                {
                    var newResult = ListTypeUnion(param1, item, typeComparer);
                    AddResults(newResult, false, results);
                }
            }
            else
            {
                var typeUnion = typeComparer.TypeUnion(param1, param2);
                AddResults(typeUnion, false, results);
            }
            if (results.Count == 1)
                return results.First();
            else if (results.Count > 0)
                return new MathInfo(NamesCode.List, OrderedTypes(results), null, Predefined.TypeType, typeComparer);
            else
                return null;
        }

        /// <summary>
        /// Same distribution as ListTypeUnion, but Null intersections are dropped, so if every pair
        /// intersects to Null the result is null rather than a Null type.
        /// </summary>
        public static MathInfo ListTypeIntersection(MathInfo param1, MathInfo param2, ITypeComparer typeComparer)
        {
            var results = new HashSet<MathInfo>();
            if (param1.NameID == NamesCode.List)
            {
                foreach (var item in param1)
                {
                    var newResult = ListTypeIntersection(item, param2, typeComparer);
                    AddResults(newResult, true, results);
                }
            }
            else if (param2.NameID == NamesCode.List)
            {
                foreach (var item in param2)
                {
                    var newResult = ListTypeIntersection(param1, item, typeComparer);
                    AddResults(newResult, true, results);
                }
            }
            else
            {
                var typeIntersection = typeComparer.TypeIntersection(param1, param2);
                AddResults(typeIntersection, true, results);
            }
            if (results.Count == 1)
                return results.First();
            else if (results.Count > 0)
                return new MathInfo(NamesCode.List, OrderedTypes(results), null, Predefined.TypeType, typeComparer);
            else
                return null;
        }

        /// <summary>
        /// Flattens List results element by element into the set, so no List ends up nested inside
        /// another; a null result adds nothing.
        /// </summary>
        private static void AddResults(MathInfo newResult, bool excludeNull, HashSet<MathInfo> results)
        {
            if (newResult != null)
            {
                if (newResult.NameID == NamesCode.List) //combine list results
                {
                    foreach (var result in newResult)
                    {
                        AddResults(result, excludeNull, results);
                    }
                }
                else if (!excludeNull || newResult.NameID != NamesTypes.Null)
                {
                    results.Add(newResult);
                }
            }
        }

        /// <summary>
        /// Yields each two-parameter TypeLocation node without searching inside it.
        /// </summary>
        internal static IEnumerable<MathInfo> GetTypeLocations(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
                yield return typeExpr;
            else
            {
                foreach (var item in typeExpr)
                {
                    foreach (var itemResult in GetTypeLocations(item))
                    {
                        yield return itemResult;
                    }
                }
            }
        }

        /// <summary>
        /// For a union or intersection, folds the parameters left to right: the first result seeds
        /// the fold and each later one is combined with it through ListTypeIntersection or
        /// ListTypeUnion. Nested unions and intersections are evaluated first.
        /// </summary>
        public static MathInfo EvaluateTypeIntersectionAndUnionOfLists(MathInfo typeExpr, ITypeComparer typeComparer)
        {
            MathInfo result = null;
            if (typeExpr.NameID == NamesCore.TypeIntersection || typeExpr.NameID == NamesCore.TypeUnion)
            {
                foreach (var item in typeExpr.Parameters)
                {
                    MathInfo itemResult;
                    if (item.Contains(NamesCore.TypeIntersection) || item.Contains(NamesCore.TypeUnion))
                    {
                        itemResult = EvaluateTypeIntersectionAndUnionOfLists(item, typeComparer);
                    }
                    else
                    {
                        itemResult = item;
                    }
                    // Whenever the running result is null, the next item's result seeds it again
                    // instead of being combined.
                    if (result == null)
                    {
                        result = itemResult;
                    }
                    else if (itemResult != null)
                    {
                        if (typeExpr.NameID == NamesCore.TypeIntersection)
                        {
                            result = ListTypeIntersection(itemResult, result, typeComparer);
                            // An empty intersection cannot become non-empty again, so the fold
                            // stops and null is returned.
                            if (result == null)
                            {
                                break;
                            }
                        }
                        else
                        {
                            result = ListTypeUnion(itemResult, result, typeComparer);
                        }
                    }
                }
            }
            else
            {
                // For any other node, only parameters that contain a union or intersection are
                // evaluated; null results are dropped. If no parameter remains, including a node
                // with no parameters at all, the result is null.
                var newParams = new List<MathInfo>();
                foreach (var item in typeExpr.Parameters)
                {
                    MathInfo itemResult;
                    if (item.Contains(NamesCore.TypeIntersection) || item.Contains(NamesCore.TypeUnion))
                    {
                        itemResult = EvaluateTypeIntersectionAndUnionOfLists(item, typeComparer);
                    }
                    else
                    {
                        itemResult = item;
                    }
                    if (itemResult != null)
                    {
                        newParams.Add(itemResult);
                    }
                }
                if (newParams.Count > 0)
                {
                    result = typeExpr.ReplaceParameterAndType(newParams, typeExpr.ExpressionType, null);
                }
            }
            return result;
        }

        //(A u c) i B = (A i B) u (C i B)
        public static MathInfo ConvertIntersectionOfUnion(MathInfo setting, ITypeComparer typeComparer)
        {
            // Only intersections are distributed here; a union is handled by converting each of
            // its members. Any other expression, or an intersection with no union parameter, is
            // returned unchanged.
            if (setting.NameID == NamesCore.TypeIntersection && setting.ParameterCount > 1)
            {
                var union = GetUnionExpression(setting, typeComparer);
                if (union != null)
                {
                    return union;
                }
            }
            else if (setting.NameID == NamesCore.TypeUnion && setting.ParameterCount > 1)
            {
                var replaced = false;
                var newPList = new List<MathInfo>();
                foreach (var param in setting)
                {
                    var newParam = ConvertIntersectionOfUnion(param, typeComparer);
                    if (!newParam.IsSameAs(param))
                    {
                        replaced = true;
                    }
                    newPList.Add(newParam);
                }
                // The union is rebuilt only when some member changed, and is flattened so that
                // unions produced by the members merge into it.
                if (replaced)
                {
                    var newSetting = new MathInfo(NamesCore.TypeUnion, newPList, null, setting.ExpressionType, typeComparer);
                    return newSetting.Flatten();
                }
            }
            return setting;
        }

        /// <summary>
        /// Distributes over the first union parameter at position i, using 1-based indexes. The
        /// parameters before it form beforeType and those after it form afterType; each is a single
        /// node when one parameter remains, an intersection when several remain, and null when
        /// there are none. A(B∪C)D at i = 2 gives before A and after D, producing (A∩B∩D) ∪
        /// (A∩C∩D). Returns null when there is no union parameter.
        /// </summary>
        private static MathInfo GetUnionExpression(MathInfo setting, ITypeComparer typeComparer)
        {
            for (int index = 1; index <= setting.ParameterCount; index++)
            {
                var param = setting.Parameter(index);
                if (param.NameID == NamesCore.TypeUnion)
                {
                    var params1 = new List<MathInfo>();
                    MathInfo beforeType = null;
                    MathInfo afterType = null;
                    if (index == 2)
                    {
                        beforeType = setting.Parameter(1);
                    }
                    else if (index > 2)
                    {
                        beforeType = new MathInfo(NamesCore.TypeIntersection, GetParametersBefore(index, setting), null, setting.ExpressionType, typeComparer);
                    }
                    if (index == setting.ParameterCount - 1)
                    {
                        afterType = setting.Parameter(setting.ParameterCount);
                    }
                    else if (index < setting.ParameterCount - 1)
                    {
                        afterType = new MathInfo(NamesCore.TypeIntersection, GetParametersAfter(index, setting), null, setting.ExpressionType, typeComparer);
                        // The tail may contain further unions, so it is distributed before being
                        // combined.
                        afterType = ConvertIntersectionOfUnion(afterType, typeComparer);
                    }
                    foreach (var unionType in param.Parameters)
                    {
                        var newParam1 = new MathInfo(NamesCore.TypeIntersection, MathCommon.GetParameters(beforeType, unionType, afterType), null, setting.ExpressionType, typeComparer);
                        // Each new intersection is converted again, so later unions are
                        // distributed too, and it is flattened before being added.
                        newParam1 = ConvertIntersectionOfUnion(newParam1, typeComparer);
                        params1.Add(newParam1.Flatten());
                    }
                    var newSetting = new MathInfo(NamesCore.TypeUnion, params1, null, setting.ExpressionType, typeComparer);
                    return newSetting.Flatten();
                }
            }
            return null;
        }

        /// <summary>
        /// Parameters 1 to index - 1, in order.
        /// </summary>
        private static IEnumerable<MathInfo> GetParametersBefore(int index, MathInfo setting)
        {
            for (int j = 1; j < index; j++)
            {
                yield return setting.Parameter(j);
            }
        }

        /// <summary>
        /// Parameters index + 1 to ParameterCount, in order.
        /// </summary>
        private static IEnumerable<MathInfo> GetParametersAfter(int index, MathInfo setting)
        {
            for (int j = index + 1; j <= setting.ParameterCount; j++)
            {
                yield return setting.Parameter(j);
            }
        }
    }
}
