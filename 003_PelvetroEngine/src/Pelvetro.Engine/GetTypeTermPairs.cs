/*
 * These classes turn type-inference term pairs into function results. Each Execute checks its
 * parameter count, and the refined and partial variants also require a MatchParameters expression.
 * They then call the inherited GetTermList and flatten the solution into a plain list: the term
 * pairs first, then an optional equality-settings entry, then an optional instance-settings entry.
 * A list with exactly one item is unwrapped to that item. The refined subclasses differ only in
 * their processing mode and the name shown in error text, while the partial variants build their
 * own config whose step index comes from the second parameter.
 */
using System.Collections;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    internal class GetTermPairsFunction : TypeFunctionBase
    {
        public GetTermPairsFunction() : base(NamesCore.GetTermPairs)
        {
            // Both constructors set TermPairs, so a subclass built through the protected
            // constructor keeps this mode unless it assigns the field again.
            processing = TypeInferenceProcessing.TermPairs;
        }

        protected GetTermPairsFunction(int nameId) : base(nameId)
        {
            processing = TypeInferenceProcessing.TermPairs;
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            // Only one or two parameters are accepted; zero or three or more adds an error and
            // returns null.
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage($"The GetTermPairs function must have one or two parameters."));
                return null;
            }

            // Unlike the refined variants, there is no NameID check, so any expression with a
            // valid count is processed.
            return ExecuteGetTermPairs(exprInfo, context.TypeComparer);
        }

        protected MathInfo ExecuteGetTermPairs(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            exprInfo = new MathInfo(new MathOnlyObj(exprInfo), typeComparer); // Convert to MathOnly to ignore type settings

            TermListV45 terms = GetTermList(exprInfo, typeComparer);

            // The list's items come from GetList, and it is built with a void type.
            MathInfo result = new MathInfo(NamesCore.PlainList, GetList(terms, typeComparer), null, Predefined.TypeVoid, typeComparer);
            // For example, one pair and no settings would give a one-item list, so the pair itself
            // is returned instead of a wrapper list.
            if (result.ParameterCount == 1)
            {
                result = result.Parameter(1);
            }

            return result;
        }

        /// <summary>
        /// Yields each pair through ToSym in solution order, then the equality-settings list and
        /// the instance list, each only when non-null. For example, three pairs with equality
        /// settings and no instances yield four items.
        /// </summary>
        private static IEnumerable<MathInfo> GetList(TermListV45 terms, ITypeComparer typeComparer)
        {
            foreach (TermPair pair in terms.BaseSolution.Pairs)
            {
                yield return pair.ToSym(typeComparer);
            }

            MathInfo eqSettings = ToSymEqualitySettingList(terms.BaseSolution.EqualitySettingList(typeComparer), typeComparer);
            if (eqSettings != null)
            {
                yield return eqSettings;
            }

            MathInfo instanceSettings = terms.BaseSolution.ToSymInstanceList(typeComparer);
            if (instanceSettings != null)
            {
                yield return instanceSettings;
            }
        }
    }

    internal class GetRefinedTermPairsFunction : TypeFunctionBase
    {
        /// <summary>
        /// Used only in error messages. The int constructor leaves it unset, and an unset (null)
        /// string interpolates as empty, so subclasses assign it after calling base.
        /// </summary>
        protected string functionName;

        public GetRefinedTermPairsFunction() : base(NamesCore.GetRefinedTermPairs)
        {
            processing = TypeInferenceProcessing.RefineTermPairs;
            functionName = "GetRefinedTermPairs";
        }

        /// <summary>
        /// Sets RefineTermPairs as a default; the derived constructors below overwrite processing
        /// with their own mode right after this runs.
        /// </summary>
        public GetRefinedTermPairsFunction(int nameId) : base(nameId)
        {
            processing = TypeInferenceProcessing.RefineTermPairs;
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1 && exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage($"The {functionName} function must have one or two parameters."));
                return null;
            }

            // Only MatchParameters expressions are processed; any other expression falls through
            // to return null without adding an error.
            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer); // Convert to MathOnly to ignore type settings
                TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
                // Passes BaseSolution to the protected GetList overload, which the subclasses
                // share.
                MathInfo result = new MathInfo(NamesCore.PlainList, GetList(terms.BaseSolution, context.TypeComparer), null, Predefined.TypeVoid, context.TypeComparer);
                if (result.ParameterCount == 1)
                {
                    result = result.Parameter(1);
                }

                return result;
            }

            return null;
        }

        protected static IEnumerable<MathInfo> GetList(TypeVariableSolutionV45 terms, ITypeComparer typeComparer)
        {
            foreach (TermPair pair in terms.Pairs)
            {
                yield return pair.ToSym(typeComparer);
            }

            MathInfo eqSettings = ToSymEqualitySettingList(terms.EqualitySettingList(typeComparer), typeComparer);
            if (eqSettings != null)
            {
                yield return eqSettings;
            }

            MathInfo instanceSettings = terms.ToSymInstanceList(typeComparer);
            if (instanceSettings != null)
            {
                yield return instanceSettings;
            }
        }
    }

    /// <summary>
    /// Reuses the base class's mode and list building but overrides Execute to demand exactly two
    /// parameters.
    /// </summary>
    internal class GetRefinedTermPairsWithDeclarations : GetRefinedTermPairsFunction
    {
        public GetRefinedTermPairsWithDeclarations() : base(NamesCore.GetRefinedTermPairsWithDeclarations)
        {
            processing = TypeInferenceProcessing.RefineTermPairs;
            functionName = "GetRefinedTermPairsWithDeclarations";
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            // One parameter is rejected here even though the base class accepts it.
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage($"The {functionName} function must have two parameters."));
                return null;
            }

            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                exprInfo = new MathInfo(new MathOnlyObj(exprInfo), context.TypeComparer); // Convert to MathOnly to ignore type settings
                TermListV45 terms = GetTermList(exprInfo, context.TypeComparer);
                MathInfo result = new MathInfo(NamesCore.PlainList, GetList(terms.BaseSolution, context.TypeComparer), null, Predefined.TypeVoid, context.TypeComparer);
                if (result.ParameterCount == 1)
                {
                    result = result.Parameter(1);
                }

                return result;
            }

            return null;
        }
    }

    /// <summary>
    /// Inherits Execute unchanged, so it still accepts one or two parameters and needs
    /// MatchParameters; only the processing mode and the error name differ.
    /// </summary>
    internal class GetRefineOrderFunction : GetRefinedTermPairsFunction
    {
        public GetRefineOrderFunction() : base(NamesCore.GetRefineOrder)
        {
            processing = TypeInferenceProcessing.RefineOrder;
            functionName = "GetRefineOrder";
        }
    }

    internal class GetRefinedTermPairs2Function : GetRefinedTermPairsFunction
    {
        public GetRefinedTermPairs2Function() : base(NamesCore.GetRefinedTermPairs2)
        {
            processing = TypeInferenceProcessing.RefineTermPairs2;
            functionName = "GetRefinedTermPairs2";
        }
    }

    internal class GetRefinedTermPairs3Function : GetRefinedTermPairsFunction
    {
        public GetRefinedTermPairs3Function() : base(NamesCore.GetRefinedTermPairs3)
        {
            processing = TypeInferenceProcessing.RefineTermPairs3;
            functionName = "GetRefinedTermPairs3";
        }
    }

    /// <summary>
    /// Does not set processing. ExecutePartial builds its own TypeInferenceConfig with a fixed
    /// RefineTermPairsPartial mode instead.
    /// </summary>
    internal class GetRefinedTermPairsPartialFunction : TypeFunctionBase
    {
        protected string functionName;

        public GetRefinedTermPairsPartialFunction() : base(NamesCore.GetRefinedTermPairsPartial)
        {
            functionName = "GetRefinedTermPairsPartial";
        }

        /// <summary>
        /// Leaves functionName unset; the subclass assigns it after this call.
        /// </summary>
        public GetRefinedTermPairsPartialFunction(int nameId) : base(nameId)
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            // Two or three parameters are allowed because the second one carries the step index.
            if (exprInfo.ParameterCount != 2 && exprInfo.ParameterCount != 3)
            {
                context.AddError(new ErrorMessage($"The {functionName} function must have two or three parameters."));
                return null;
            }

            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                return ExecutePartial(exprInfo, context);
            }

            return null;
        }

        protected MathInfo ExecutePartial(MathInfo exprInfo, MathContext context)
        {
            // The parameter's value is unboxed straight to int, so it must hold a boxed int. For
            // example, a value of 4 becomes DoneStepIndex 4.
            int stepIndex = (int)exprInfo.Parameter(2).Value.Value;
            // The config is fixed to Predefined.TypeObject and the partial refine mode, whatever
            // the instance's processing field holds.
            TypeInferenceConfig config = new TypeInferenceConfig(Predefined.TypeObject, TypeInferenceProcessing.RefineTermPairsPartial);
            config.Limits.DoneStepIndex = stepIndex;

            // Unlike the other functions, the expression is not wrapped in MathOnlyObj first. This
            // overload takes the whole context and the prepared config, so the step limit applies
            // to this run.
            TermListV45 terms = GetTermList(exprInfo, context, config);
            TypeVariableSolutionV45 solutionV45 = terms.BaseSolution;
            if (solutionV45 == null)
            {
                return null;
            }

            // HitLimit is read from the same config after GetTermList returns; when it is set,
            // null is returned instead of a list built from that solution.
            if (config.Limits.HitLimit)
            {
                return null;
            }

            // Same list shape and one-item unwrapping as the non-partial functions.
            MathInfo result = new MathInfo(NamesCore.PlainList, GetList(solutionV45, context.TypeComparer), null, Predefined.TypeVoid, context.TypeComparer);
            if (result.ParameterCount == 1)
            {
                result = result.Parameter(1);
            }

            return result;
        }

        /// <summary>
        /// Builds the same pair, equality-settings and instance-settings sequence as
        /// GetRefinedTermPairsFunction.GetList, kept separate because this class does not derive
        /// from it.
        /// </summary>
        protected static IEnumerable<MathInfo> GetList(TypeVariableSolutionV45 terms, ITypeComparer typeComparer)
        {
            foreach (TermPair pair in terms.Pairs)
            {
                yield return pair.ToSym(typeComparer);
            }

            MathInfo eqSettings = ToSymEqualitySettingList(terms.EqualitySettingList(typeComparer), typeComparer);
            if (eqSettings != null)
            {
                yield return eqSettings;
            }

            MathInfo instanceSettings = terms.ToSymInstanceList(typeComparer);
            if (instanceSettings != null)
            {
                yield return instanceSettings;
            }
        }
    }

    internal class GetRefinedTermPairsPartialWithDeclarationsFunction : GetRefinedTermPairsPartialFunction
    {
        public GetRefinedTermPairsPartialWithDeclarationsFunction() : base(NamesCore.GetRefinedTermPairsPartialWithDeclarations)
        {
            functionName = "GetRefinedTermPairsPartialWithDeclarations";
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            // Exactly three parameters are required here, so the two-parameter form accepted by
            // the base class is rejected.
            if (exprInfo.ParameterCount != 3)
            {
                context.AddError(new ErrorMessage($"The {functionName} function must have three parameters."));
                return null;
            }

            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                // Shares ExecutePartial, so the step index is still read from the second
                // parameter.
                return ExecutePartial(exprInfo, context);
            }

            return null;
        }
    }
}
