/*
 * Simplifies type expressions inside a MathContext. Evaluate first simplifies each parameter
 * recursively, then dispatches on the head name. Union and intersection are reduced pairwise, a
 * type-location expression is resolved through MathLocation, and subtype, result-type and equality
 * expressions are handed to the context's Builder as named functions. For unions and
 * intersections, the neutral member (Null for union, Object for intersection) is dropped and the
 * absorbing member (Object for union, Null for intersection) returns at once. Pairs that no
 * structural rule can merge go to the Builder's EvaluateTypeUnion or EvaluateTypeIntersection
 * functions. Evaluate returns null when it produced nothing new, which lets callers see whether
 * progress was made.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    public static class EvaluateType
    {
        /// <summary>
        /// Other is the fallback for any head that Evaluate does not dispatch on; such expressions
        /// only have their parameters simplified.
        /// </summary>
        private enum UnionIntersection
        {
            Union = 0,
            Intersection = 1,
            Location = 2,
            Subtype = 3,
            ResultType = 4,
            Equality = 5,
            Other = 6
        }

        public static List<MathInfo> EvalTypeList = new List<MathInfo>();
        /// <summary>
        /// The kind is computed before parameter evaluation because EvaluateParameters needs it to
        /// unwrap single-parameter unions or intersections and to short-circuit on absorbing
        /// members. It is computed again afterwards because that step can return a different
        /// expression, such as the unwrapped parameter.
        /// </summary>
        public static MathInfo Evaluate(MathInfo expr, MathContext context, DetailBuilder details)
        {
            MathInfo evalExpr = expr;
            UnionIntersection which = GetEvalType(evalExpr);

            evalExpr = EvaluateParameters(evalExpr, which, context, details); 
            MathInfo result = null;
            which = GetEvalType(evalExpr);
            if (which == UnionIntersection.Intersection || which == UnionIntersection.Union)
                result = EvaluateTypeUnionIntersectionPairs(evalExpr, which, context, details);
            else if (which == UnionIntersection.Location)
                result = EvaluateTypeLocation(evalExpr);
            else if (which == UnionIntersection.Subtype)
                result = EvaluateSubtype(evalExpr, context, details);
            else if (which == UnionIntersection.ResultType)
                result = EvaluateResultType(evalExpr, context, details);
            else if (which == UnionIntersection.Equality)
                result = EvaluateEquality(evalExpr, context, details);
            // A null result, or a result whose NameID is NamesCode.Null, counts as no answer, and
            // the parameter-simplified expression is kept.
            if (result != null && result.NameID != NamesCode.Null)
                evalExpr = result;
                
            MathInfo exprResult = null;
            // When evalExpr is still the incoming expr (by the != test), null is returned to
            // signal that nothing changed.
            if (evalExpr != expr)
                exprResult = evalExpr;
            return exprResult;
        
        }
        /// <summary>
        /// The HashSet collapses duplicate members first. Example: Union(Null, A, A) becomes {Null,
        /// A}, then {A} once Null is removed, and A is returned. If every member was neutral, the
        /// identity is returned: Object for an empty intersection, Null for an empty union. Null is
        /// returned only for an expression with no parameters. evalExpr itself is returned when
        /// nothing merged.
        /// </summary>
        private static MathInfo EvaluateTypeUnionIntersectionPairs(MathInfo evalExpr, UnionIntersection which, MathContext context, DetailBuilder details)
        {
            HashSet<MathInfo> parameters = new HashSet<MathInfo>(evalExpr.Parameters);
            if (parameters.Count > 0)
            {
                RemoveTopAndBottom(parameters, which);
                if(parameters.Count == 0)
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
                var parameterList = parameters.ToList();
                if (parameterList.Count == 1)
                    return parameterList[0];
                // A list shorter than the original parameter count means duplicates or neutral
                // members were removed, which already counts as a change.
                bool evaluated = parameterList.Count != evalExpr.ParameterCount;
                for (int i = 0; i < parameterList.Count; i++)
                {
                    MathInfo parameterI = parameterList[i];
                    for (int j = i + 1; j < parameterList.Count; j++)
                    {
                        var parameterJ = parameterList[j];
                        // Bare variables are not paired unless another member contains them.
                        if (!IsIgnorable(parameterI, parameterList) && !IsIgnorable(parameterJ, parameterList))
                        {
                            // A null result, or one named NamesCode.Null, leaves both members in
                            // place.
                            MathInfo typeParamsEvaluated = EvaluateUnionIntersectionPair(parameterI, parameterJ, which, context, details);
                            if (typeParamsEvaluated != null && typeParamsEvaluated.NameID != NamesCode.Null)
                            {
                                if (TopOrBottom(typeParamsEvaluated, which))
                                    return typeParamsEvaluated;
                                evaluated = true;
                                parameterList.RemoveAt(j);
                                parameterList[i] = typeParamsEvaluated;
                                parameterI = typeParamsEvaluated;
                                // The loop's j++ makes the next j equal to i+1, so the merged
                                // member is compared with every remaining member again.
                                j = i;     //Start at beginning again (with new parameter)
                            }
                        }
                    }
                }
                if (!evaluated)
                    return evalExpr;
                // A single surviving member replaces the whole union or intersection. Otherwise
                // the expression is rebuilt with the same head and the reduced member list.
                if (parameterList.Count != 1)
                    return new MathInfo(evalExpr.NameID, parameterList, null, evalExpr.ExpressionType, context.TypeComparer);
                else
                    return parameterList[0];
            }
            return null;
        }

        /// <summary>
        /// Removes the neutral member: Null from a union or Object from an intersection, compared
        /// with IsSameAs.
        /// </summary>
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
        /// <summary>
        /// A parameter-less name in the "TypeVariables" or "Variables" namespace is skipped in
        /// pairing. This does not apply when another member of the list contains it, because
        /// merging could then lose that relation.
        /// </summary>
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
        /// Parameter(2) must convert into a MathLocation, otherwise null is returned. A list-rooted
        /// first parameter has the location applied to each element and the list is rebuilt; any
        /// other parameter is looked up directly.
        /// </summary>
        private static MathInfo EvaluateTypeLocation(MathInfo exprInfo)
        {
            MathInfo paramInfo = exprInfo.Parameter(1);
            var mathLocation = MathLocation.CreateFromAtExpr(exprInfo.Parameter(2));
            if (mathLocation == null)
                return null;
            if (MathCommon.NameList.RootNamespace(paramInfo.NameID) == NamesCode.List)
            {
                List<MathInfo> newParams = new List<MathInfo>();
                foreach (var param in paramInfo)
                    newParams.Add(mathLocation.Get(param));
                paramInfo = paramInfo.ReplaceParameterAndType(newParams, paramInfo.ExpressionType);
                return paramInfo;
            }
            else
                return mathLocation.Get(paramInfo);
        }



        private static UnionIntersection GetEvalType(MathInfo evalExpr)
        {
            if (evalExpr.NameID == NamesCore.TypeIntersection)
                return UnionIntersection.Intersection;
            if (evalExpr.NameID == NamesCore.TypeUnion)
                return UnionIntersection.Union;
            if (evalExpr.NameID == NamesCore.TypeLocation)
                return UnionIntersection.Location;
            if (evalExpr.NameID == NamesCore.Subtype)
                return UnionIntersection.Subtype;
            if (evalExpr.NameID == NamesCore.ResultType)
                return UnionIntersection.ResultType;
            if (evalExpr.NameID == NamesLogic.Equal)
                return UnionIntersection.Equality;
            return UnionIntersection.Other;
        }
        /// <summary>
        /// Tests for the absorbing member: Object for a union and Null for an intersection. Either
        /// one decides the whole result.
        /// </summary>
        private static bool TopOrBottom(MathInfo expr, UnionIntersection which)
        {
            if (which == UnionIntersection.Union && expr.IsSameAs(Predefined.TypeObject))
                return true;
            if (which == UnionIntersection.Intersection && expr.IsSameAs(Predefined.TypeNull))
                return true;
            return false;
        }

        /// <summary>
        /// A union or intersection with one parameter returns that parameter unevaluated, and
        /// Evaluate then re-dispatches on it. An absorbing parameter returns immediately. Otherwise
        /// each parameter is evaluated recursively and substituted into the expression with
        /// ReplaceMatching.
        /// </summary>
        private static MathInfo EvaluateParameters(MathInfo expr, UnionIntersection which, MathContext context, DetailBuilder details)
        {
            MathInfo evalExpr = expr;
            int p = evalExpr.ParameterCount;
            if(p == 1 && (which == UnionIntersection.Intersection || which == UnionIntersection.Union))
            {
                return evalExpr.Parameter(1);
            }            
            for (int i = 0; i < p; i++)
            {
                MathInfo param = evalExpr.Parameter(i + 1);
                if (which == UnionIntersection.Intersection || which == UnionIntersection.Union)
                {
                    if (TopOrBottom(param, which))
                        return param;
                }
                MathInfo paramResult = Evaluate(param, context, details);
                if(paramResult != null)                
                   evalExpr = evalExpr.ReplaceMatching(param, paramResult);
            }
            return evalExpr;
        }

        /// <summary>
        /// Identical members (other than lists) merge to one. Opposite operators absorb: union of
        /// (A∩B) and (A∩B∩C) shares {A, B}, whose count 2 equals the smaller parameter count, so
        /// the result is A∩B. Union of (A∩B) and A gives A. The same holds with the operators
        /// swapped. All other pairs are sent to the Builder, which may return null.
        /// </summary>
        private static MathInfo EvaluateUnionIntersectionPair(MathInfo param1, MathInfo param2, UnionIntersection which, MathContext context, DetailBuilder details)
        {
            if(param1.IsSameAs(param2) && param1.NameID != NamesCode.List)
                return param1;
            else if (IsOppositeFn(param1.NameID, which))
            {
                if (IsOppositeFn(param2.NameID, which))
                {
                    int pMin = System.Math.Min(param1.ParameterCount, param2.ParameterCount);
                    List<MathInfo> sharedParams = param1.Parameters.Intersect(param2.Parameters).ToList();
                    if (sharedParams.Count == pMin)
                        return new MathInfo(param1.NameID, sharedParams, null, param1.ExpressionType, context.TypeComparer);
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
            int fnName = NamesCore.TypeIntersection;
            if (which == UnionIntersection.Union)
                fnName = NamesCore.TypeUnion;
            MathInfo typeFn = new MathInfo(fnName, MathCommon.GetParameters(param1, param2), null, Predefined.TypeType, context.TypeComparer);
            return ExecuteTypeFunction(typeFn, context, details);
        }

        /// <summary>
        /// Only a single-parameter result-type expression is sent to the Builder. With any other
        /// parameter count, or a null Builder result, the expression is returned unchanged.
        /// </summary>
        private static MathInfo EvaluateResultType(MathInfo expr, MathContext context, DetailBuilder details)
        {
            if (expr.ParameterCount == 1)
            {
                MathInfo callFn = new MathInfo(NamesSym.EvaluateResultType, MathCommon.GetParameters(expr), null, Predefined.TypeType, context.TypeComparer);
                MathInfo result = context.Builder.Build(callFn, null, context, details);
                if (result != null)
                    return result;
            }
            return expr;
        }
        /// <summary>
        /// Only two-parameter equalities go to the Builder's EvaluateEquality. Otherwise, or on a
        /// null result, the expression is returned unchanged.
        /// </summary>
        private static MathInfo EvaluateEquality(MathInfo expr, MathContext context, DetailBuilder details)
        {
            if (expr.ParameterCount == 2)
            {
                MathInfo callFn = new MathInfo(NamesSym.EvaluateEquality, MathCommon.GetParameters(expr), null, Predefined.TypeType, context.TypeComparer);
                MathInfo result = context.Builder.Build(callFn, null, context, details);
                if (result != null)
                    return result;
            }
            return expr;
        }
        /// <summary>
        /// Only a two-parameter subtype test is sent to the Builder as IsSubtype. Otherwise, or on
        /// a null result, the input expression comes back.
        /// </summary>
        private static MathInfo EvaluateSubtype(MathInfo expr, MathContext context, DetailBuilder details)
        {
            if (expr.ParameterCount == 2)
            {
                MathInfo callFn = new MathInfo(NamesSym.IsSubtype, MathCommon.GetParameters(expr.Parameter(1), expr.Parameter(2)), null, Predefined.TypeType, context.TypeComparer);
                MathInfo result = context.Builder.Build(callFn, null, context, details);
                if (result != null)
                    return result;
            }
            return expr;
        }

        /// <summary>
        /// Accepts only union or intersection heads and throws NotImplementedException for any
        /// other head. Its only caller builds one of those two heads.
        /// </summary>
        private static MathInfo ExecuteTypeFunction(MathInfo typeExpr, MathContext context, DetailBuilder details)
        {
            int fnName;
            if (typeExpr.NameID == NamesCore.TypeIntersection)
                fnName = NamesSym.EvaluateTypeIntersection;
            else if (typeExpr.NameID == NamesCore.TypeUnion)
                fnName = NamesSym.EvaluateTypeUnion;
            else
                throw new System.NotImplementedException();
            MathInfo unionFn =  new MathInfo(fnName, MathCommon.GetParameters(typeExpr), null, Predefined.TypeType, context.TypeComparer);
            return context.Builder.Build(unionFn, null, context, details);
        }
        /// <summary>
        /// True when nameId is the other operator: an intersection inside a union, or a union
        /// inside an intersection.
        /// </summary>
        private static bool IsOppositeFn(int nameId, UnionIntersection which)
        {
            if (which == UnionIntersection.Union && nameId == NamesCore.TypeIntersection)
                return true;
            if (which == UnionIntersection.Intersection && nameId == NamesCore.TypeUnion)
                return true;
            return false;
        }
    }
}
