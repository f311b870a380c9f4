/*
 * Runs type inference on the first argument, with optional settings in the second. It returns the
 * base solution's term pairs as one list, followed by its equality settings and instance list when
 * those are present. Subclasses reuse ExecuteGetTermPairs through the protected constructor,
 * passing their own name.
 */
using MathCommon;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class GetTermPairsFunction : TypeFunctionBase
    {
        public GetTermPairsFunction()
            : base(NamesCore.GetTermPairs)
        {
            // GetTermList copies this mode into the inference config, so it decides which
            // inference work is done.
            processing = TypeInferenceProcessing.TermPairs;
        }

        protected GetTermPairsFunction(int nameId)
            : base(nameId)
        {
            processing = TypeInferenceProcessing.TermPairs;
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(string.Format("The GetTermPairs function must have one or two parameters.")));
                return null;
            }

            return ExecuteGetTermPairs(exprInfo, context.TypeComparer);
        }

        protected MathInfo ExecuteGetTermPairs(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), typeComparer);

            TermListV45 terms = GetTermList(exprInfo, typeComparer);

            MathInfo expr = new MathInfo(NamesCore.PlainList, GetList(terms, typeComparer), null, Predefined.TypeVoid, typeComparer);
            // A list with a single entry is unwrapped, so one pair comes back as itself rather
            // than as a one-item list. An empty list stays a list.
            if (expr.ParameterCount == 1)
                expr = expr.Parameter(1);

            return expr;
        }

        /// <summary>
        /// The sequence is lazy, so pairs are produced while the PlainList is built. The
        /// equality-settings tree and the instance list are appended only when they are not null.
        /// </summary>
        private IEnumerable<MathInfo> GetList(TermListV45 terms, ITypeComparer typeComparer)
        {
            foreach (TermPair pair in terms.BaseSolution.Pairs)
                yield return pair.ToSym(typeComparer);

            MathInfo eqSettingInfo = TypeFunctionBase.ToSymEqualitySettingList(terms.BaseSolution.EqualitySettingList(typeComparer), typeComparer);
            if (eqSettingInfo != null)
                yield return eqSettingInfo;

            MathInfo instInfo = terms.BaseSolution.ToSymInstanceList(typeComparer);
            if (instInfo != null)
                yield return instInfo;
        }
    }
}
