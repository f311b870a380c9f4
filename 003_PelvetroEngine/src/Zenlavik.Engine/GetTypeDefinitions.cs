/*
 * Turns the inferred types of an expression tree into a tree of type settings.
 * GetTypeDefinitionsFunction runs inference on a MatchParameters call. BuildTermTypeDefinitions
 * and BuildChildren then recurse over the expression together. Each node yields a TypeSetting of
 * its bare name and its effective type definition, wrapped with its condition when there is one.
 * Nodes with parameters add their children's results under a Tree.
 */
using MathCommon;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    abstract class GetTypeDefinitionsBase : TypeFunctionBase
    {
        public GetTypeDefinitionsBase(int nameId)
            : base(nameId)
        {
        }

        /// <summary>
        /// Requires terms to hold an entry for expr and for every descendant, because each
        /// recursive step looks its node up with terms.Get.
        /// </summary>
        protected MathInfo BuildTermTypeDefinitions(MathInfo expr, TermListV45 terms, ITypeComparer typeComparer)
        {
            TermTypeInfo ti = terms.Get(expr);

            MathInfo typeDef = TypeFunctions.BuildSubscriptedExpr(ti.EffectiveTypeDefinition, GetDefinedTypes(ti), typeComparer);
            // Conditions marked DynamicTyping are left out. Any other condition turns the type
            // into TypeCondition(type, condition).
            if (ti.TypeDefinitionConditions != null &&
                ti.TypeDefinitionConditions.NameID != NamesCore.DynamicTyping)
            {
                MathInfo cond = TypeFunctions.BuildSubscriptedExpr(ti.TypeDefinitionConditions, GetDefinedTypes(ti), typeComparer);
                var param = new List<MathInfo> { typeDef, cond };

                // Among these two entries, rewrites In(x, List(...)) into In(x, Set(...)) and
                // leaves every other entry as it is. For example, In(a, List(b, c)) becomes In(a,
                // Set(b, c)), and the In node keeps its type.
                ConvertInListToInSet(param);

                typeDef = new MathInfo(NamesCore.TypeCondition, param, null, Predefined.TypeType, typeComparer);
            }

            // The name node drops the original parameters and keeps only the name and the type, so
            // the children appear separately under the Tree.
            MathInfo name = new MathInfo(expr.NameID, null, null, expr.ExpressionType, typeComparer);
            MathInfo nameType = new MathInfo(NamesCore.TypeSetting, MathCommon.GetParameters(name, typeDef), null, Predefined.TypeVoid, typeComparer);

            MathInfo children = BuildChildren(expr, terms, typeComparer);
            if (children != null)
                return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(nameType, children), null, Predefined.TypeVoid, typeComparer);
            else
                return nameType;
        }

        private IEnumerable<DefinedType> GetDefinedTypes(TermTypeInfo term)
        {
            foreach (var t in term.DefinedTypes.All())
                yield return t;

            foreach (var t in term.DefinedTypes.ConditionTypes)
                yield return t;
        }

        private void ConvertInListToInSet(List<MathInfo> param)
        {
            for (int i = 0; i < param.Count; i++)
            {
                MathInfo p = param[i];
                if (p.NameID == NamesCore.In && p.ParameterCount ==2)
                {
                    MathInfo p2 = p.Parameter(1);
                    MathInfo p3 = p.Parameter(2);
                    if (p3.NameID == NamesCode.List)
                    {
                        p3 = p3.Rename(NamesCore.Set);
                        param[i] = p.ReplaceParameterAndType(MathCommon.GetParameters(p2, p3), p.ExpressionType);
                    }
                }
            }
        }

        /// <summary>
        /// Returns null for a leaf, so the caller emits the TypeSetting alone. A single child's
        /// result is returned directly, without a PlainList wrapper.
        /// </summary>
        private MathInfo BuildChildren(MathInfo expr, TermListV45 terms, ITypeComparer typeComparer)
        {
            if (expr.ParameterCount == 0)
                return null;

            if (expr.ParameterCount == 1)
                return BuildTermTypeDefinitions(expr.Parameter(1), terms, typeComparer);

            var parameters = expr.Parameters.Select(p => BuildTermTypeDefinitions(p, terms, typeComparer));
            return new MathInfo(NamesCore.PlainList, parameters, null, Predefined.TypeVoid, typeComparer);
        }
    }

    internal class GetTypeDefinitionsFunction : GetTypeDefinitionsBase
    {
        public GetTypeDefinitionsFunction()
            : base(NamesCore.GetTypeDefinitions)
        {
            processing = TypeInferenceProcessing.TypeDefinitions;
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(string.Format("The GetTypeDefinitions function must have one or two parameters.")));
                return null;
            }

            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer);

            // Only a MatchParameters call is handled. Any other shape returns null without adding
            // an error.
            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
                return BuildTermTypeDefinitions(terms.Expr, terms, context.TypeComparer);
            }

            return null;
        }
    }
}
