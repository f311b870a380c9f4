/*
 * Simplifies type expressions bottom-up using only an ITypeComparer, with no Builder or context.
 * Every parameter is simplified recursively first. A union or intersection at the top is then
 * reduced, and TypeFunctions.EvaluateExplicitParameters runs on whatever results. The union and
 * intersection rules match EvaluateType's: duplicates and neutral members are dropped, absorbing
 * members short-circuit, and opposite operators absorb. Two members with the same head and
 * parameter count are merged position by position with variance, bare type variables are never
 * paired, and any pair without a rule stays as it is. Evaluate returns null when the outcome
 * IsSameAs the input.
 */
using System.Collections.Generic;
using System;
using System.Linq;

namespace Pelvetro.Engine
{
    public static class EvaluateUnionIntersection
    {
        private enum UnionIntersection
        {
            Union = 0,
            Intersection = 1,
            Other = 2
        }
        private enum Covariance
        {
            Covariant = 0,
            Contravariant = 1,
        }


        /// <summary>
        /// tt2, when given, times only the recursive parameter pass. Unlike EvaluateType,
        /// "unchanged" is judged structurally with IsSameAs rather than by object identity.
        /// </summary>
        public static MathInfo Evaluate(MathInfo expr, ITypeComparer typeComparer, TotalTimer tt2 = null)
        {
            tt2?.Start();
            MathInfo evalExpr = EvaluateParameters(expr, typeComparer);
            tt2?.Stop();
            evalExpr = EvaluateTypeUnionIntersectionPairs(evalExpr, typeComparer);
            evalExpr = TypeFunctions.EvaluateExplicitParameters(evalExpr, typeComparer);

            if (expr.IsSameAs(evalExpr))
                return null;
            return evalExpr;
        }

        /// <summary>
        /// Recursive calls pass no timer. The original object is returned unless at least one
        /// parameter actually changed, and only then is a new expression built with the same head
        /// and type.
        /// </summary>
        private static MathInfo EvaluateParameters(MathInfo evalExpr, ITypeComparer typeComparer)
        {
            bool evaluated = false;
            var parameters = new List<MathInfo>();
            foreach (var param in evalExpr.Parameters)
            {
                MathInfo paramResult = Evaluate(param, typeComparer);
                if (paramResult != null && !param.IsSameAs(paramResult))
                {
                    parameters.Add(paramResult);
                    evaluated = true;
                }
                else
                {
                    parameters.Add(param);
                }
            }
            if (!evaluated)
                return evalExpr;
            return new MathInfo(evalExpr.NameID, parameters, null, evalExpr.ExpressionType, typeComparer);
        }

        /// <summary>
        /// Any head other than union or intersection passes through unchanged. An expression with
        /// no parameters is also returned as it is rather than null.
        /// </summary>
        private static MathInfo EvaluateTypeUnionIntersectionPairs(MathInfo evalExpr, ITypeComparer typeComparer)
        {
            if (evalExpr.NameID != NamesCore.TypeIntersection && evalExpr.NameID != NamesCore.TypeUnion)
                return evalExpr;

            UnionIntersection which = GetEvalType(evalExpr);
            HashSet<MathInfo> parameters = new HashSet<MathInfo>(evalExpr.Parameters);
            if (parameters.Count > 0)
            {
                RemoveTopAndBottom(parameters, which);
                if (parameters.Count == 0)
                {
                    if (which == UnionIntersection.Intersection)
                        return Predefined.TypeObject;
                    if (which == UnionIntersection.Union)
                        return Predefined.TypeNull;
                }

                foreach (MathInfo param in parameters)
                {
                    if (TopOrBottom(param, which))
                        return param;
                }
                // The list order follows the set's enumeration order, so the order in which pairs
                // are tried is not the parameter order.
                var parameterList = new List<MathInfo>(new HashSet<MathInfo>(parameters));
                if (parameterList.Count == 1)
                    return parameterList[0];
                bool evaluated = parameterList.Count != evalExpr.ParameterCount;
                for (int i = 0; i < parameterList.Count; i++)
                {
                    MathInfo parameterI = parameterList[i];
                    // Computed once per i and refreshed after each merge, because the merged
                    // member may no longer be a bare variable.
                    bool parameterIIsIgnorable = IsIgnorable(parameterI, parameterList);
                    for (int j = i + 1; j < parameterList.Count; j++)
                    {
                        var parameterJ = parameterList[j];
                        // Two bare type variables are never combined, and an ignorable first
                        // member skips its whole inner loop.
                        if (parameterIIsIgnorable || BothTypeVariables(parameterI, parameterJ))
                            continue;
                        if (!IsIgnorable(parameterJ, parameterList))
                        {
                            MathInfo typeParamsEvaluated = EvaluateUnionIntersectionPair(parameterI, parameterJ, which, typeComparer);
                            if (typeParamsEvaluated != null && typeParamsEvaluated.NameID != NamesCode.Null)
                            {
                                if (TopOrBottom(typeParamsEvaluated, which))
                                    return typeParamsEvaluated;
                                evaluated = true;
                                parameterList.RemoveAt(j);
                                parameterList[i] = typeParamsEvaluated;
                                parameterI = typeParamsEvaluated;
                                parameterIIsIgnorable = IsIgnorable(parameterI, parameterList);
                                // The loop's j++ makes the next j equal to i+1, so the merged
                                // member is compared with every remaining member again.
                                j = i;
                            }
                        }
                    }
                }
                if (!evaluated)
                    return evalExpr;
                if (parameterList.Count != 1)
                    return new MathInfo(evalExpr.NameID, parameterList, null, evalExpr.ExpressionType, typeComparer);
                else
                    return parameterList[0];
            }
            return evalExpr;
        }

        /// <summary>
        /// True only for two type variables that both have no parameters.
        /// </summary>
        private static bool BothTypeVariables(MathInfo parameterI, MathInfo parameterJ)
        {
            return parameterI.IsTypeVariable && parameterJ.IsTypeVariable && parameterI.ParameterCount == 0 && parameterJ.ParameterCount == 0;
        }

        private static UnionIntersection GetEvalType(MathInfo evalExpr)
        {
            if (evalExpr.NameID == NamesCore.TypeIntersection)
                return UnionIntersection.Intersection;
            if (evalExpr.NameID == NamesCore.TypeUnion)
                return UnionIntersection.Union;
            return UnionIntersection.Other;
        }
        private static bool TopOrBottom(MathInfo expr, UnionIntersection which)
        {
            if (which == UnionIntersection.Union && expr.IsSameAs(Predefined.TypeObject))
                return true;
            if (which == UnionIntersection.Intersection && expr.IsSameAs(Predefined.TypeNull))
                return true;
            return false;
        }
        private static void RemoveTopAndBottom(HashSet<MathInfo> parameters, UnionIntersection which)
        {
            int startNumParams = parameters.Count;
            MathInfo removeExpr = null;
            if (which == UnionIntersection.Union)
                removeExpr = Predefined.TypeNull;
            else if (which == UnionIntersection.Intersection)
                removeExpr = Predefined.TypeObject;
            if (removeExpr != null)
            {
                parameters.RemoveWhere(item => item.IsSameAs(removeExpr));
            }
        }
        private static bool IsIgnorable(MathInfo testParam, List<MathInfo> parameters)
        {
            foreach (MathInfo param in parameters)
            {
                if (param != testParam && param.Contains(testParam))
                    return false;
            }
            if (testParam.Namespace == "TypeVariables" && testParam.ParameterCount == 0)
                return true;
            if (testParam.Namespace == "Variables" && testParam.ParameterCount == 0)
                return true;
            return false;
        }

        /// <summary>
        /// Returns null when no rule applies, which leaves both members in the list. Besides the
        /// identity and absorption rules, two expressions with the same head and parameter count
        /// are merged into one of that head.
        /// </summary>
        private static MathInfo EvaluateUnionIntersectionPair(MathInfo param1, MathInfo param2, UnionIntersection which, ITypeComparer typeComparer)
        {
            if(param1.IsSameAs(param2) && param1.NameID != NamesCode.List)
                return param1;
            else if (IsOppositeFn(param1.NameID, which))
            {
                if (IsOppositeFn(param2.NameID, which))
                {
                    int pMin = Math.Min(param1.ParameterCount, param2.ParameterCount);
                    List<MathInfo> sharedParams = param1.Parameters.Intersect(param2.Parameters).ToList();
                    if (sharedParams.Count == pMin)
                        return new MathInfo(param1.NameID, sharedParams, null, param1.ExpressionType, typeComparer);
                }
                else
                {
                    foreach (var param1ChildParam in param1.Parameters)
                    {
                        if (param1ChildParam.IsSameAs(param2))
                            return param2;
                    }
                }
            }
            else if (IsOppositeFn(param2.NameID, which))
            {
                foreach (var param2ChildParam in param2.Parameters)
                {
                    if (param2ChildParam.IsSameAs(param1))
                        return param1;
                }
            }
            else if (BothAreSameObject(param1, param2))
            {
                var objectName = param1.NameID;
                var newParams = BuildParameters(which, param1, param2, typeComparer);
                return new MathInfo(objectName, newParams, null, Predefined.TypeType, typeComparer);
            }

            return null;
        }
        /// <summary>
        /// Position i combines the two i-th parameters under the operator chosen by variance, calls
        /// Flatten on the result, and simplifies it recursively. Example: Union(To(A,B), To(C,D))
        /// becomes To(Intersection(A,C), Union(B,D)). The iterator runs lazily when the caller's
        /// MathInfo constructor consumes it.
        /// </summary>
        private static IEnumerable<MathInfo> BuildParameters(UnionIntersection which, MathInfo param1, MathInfo param2, ITypeComparer typeComparer)
        {
            //param1 and param2 are same object
            for (int i = 1; i <= param1.ParameterCount; i++)
            {
                int nameID = GetObjectName(which, GetCovariance(param1.NameID, i));
                MathInfo newParam = new MathInfo(nameID, MathCommon.GetParameters(param1.Parameter(i), param2.Parameter(i)), null, Predefined.TypeType, typeComparer);
                newParam = newParam.Flatten();
                MathInfo evalType = EvaluateUnionIntersection.Evaluate(newParam, typeComparer);
                if (evalType != null)
                    newParam = evalType;
                yield return newParam;
            }
        }
        /// <summary>
        /// Covariant positions keep the operator and contravariant positions swap it.
        /// UnionIntersection.Other reaches the NotImplementedException.
        /// </summary>
        private static int GetObjectName(UnionIntersection which, Covariance covariance)
        {
            if(covariance == Covariance.Covariant)
            {
                if (which == UnionIntersection.Union)
                    return NamesCore.TypeUnion;
                if (which == UnionIntersection.Intersection)
                    return NamesCore.TypeIntersection;
            }
            else if (covariance == Covariance.Contravariant)
            {
                if (which == UnionIntersection.Union)
                    return NamesCore.TypeIntersection;
                if (which == UnionIntersection.Intersection)
                    return NamesCore.TypeUnion;
            }
            throw new NotImplementedException();
        }

        /// <summary>
        /// Only the first parameter of To is contravariant; every other position of every head is
        /// covariant.
        /// </summary>
        private static Covariance GetCovariance(int nameID, int index)
        {
            if (nameID == NamesTypes.To && index == 1)
                return Covariance.Contravariant;
            return Covariance.Covariant;
        }
        /// <summary>
        /// Compares only head name and parameter count, not the parameters themselves, so List(A)
        /// and List(B) qualify.
        /// </summary>
        private static bool BothAreSameObject(MathInfo param1, MathInfo param2)
        {
            return (param1.NameID == param2.NameID && param1.ParameterCount == param2.ParameterCount);
        }
        private static bool IsOppositeFn(int nameId, UnionIntersection which)
        {
            if (which == UnionIntersection.Union)
                return (nameId == NamesCore.TypeIntersection);
            if (which == UnionIntersection.Intersection)
                return (nameId == NamesCore.TypeUnion);
            return false;
        }

    }
}
