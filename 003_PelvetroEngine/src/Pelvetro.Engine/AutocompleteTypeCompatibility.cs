/*
 * Decides whether an autocomplete entry fits at a location in an expression. It builds the
 * candidate, runs type inference again, and compares type error counts before and after. The mode
 * passed to the constructor selects one of three checks. Each check sets the entry's DisplayType
 * to Compatible, TypeError or Invalid and returns true only for Compatible. An entry is accepted
 * whenever it adds no type errors, even if errors were already present.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    public class TypeCompatibleInfo
    {
        /// <summary>
        /// Path to the spot being completed. Its last element is that spot's index inside its
        /// parent.
        /// </summary>
        private readonly MathLocation location;
        private readonly MathInfo expression;
        private readonly AutocompleteListMode exprMode;
        private readonly ITypeComparer typeComparer;

        public TypeCompatibleInfo(MathInfo expression, MathLocation location, AutocompleteListMode exprMode, ITypeComparer typeComparer)
        {
            this.expression = expression;
            this.location = location;
            this.exprMode = exprMode;
            this.typeComparer = typeComparer;
        }

        /// <summary>
        /// Yields the parent's parameters in order, with the one at the 0-based parameterIndex
        /// replaced by subExpr. Parameter itself is 1-based, hence i + 1. Example: three parameters
        /// and index 1 give P1, subExpr, P3.
        /// </summary>
        private IEnumerable<MathInfo> GetVariableListInfo(MathInfo parent, int parameterIndex, MathOnlyObj subExpr)
        {
            for (int i = 0; i < parent.ParameterCount; i++)
            {
                if (i == parameterIndex)
                {
                    yield return new MathInfo(subExpr, typeComparer);
                }
                else
                {
                    yield return parent.Parameter(i + 1);
                }
            }
        }

        /// <summary>
        /// Any other mode returns false and leaves DisplayType unchanged.
        /// </summary>
        public bool ValidateTypes(AutocompleteEntry entry, ITypeComparer typeComparer)
        {
            switch (exprMode)
            {
                case AutocompleteListMode.Expression:
                    return ValidateTypesExpr(entry, typeComparer);
                case AutocompleteListMode.Space:
                    return ValidateTypesSpace(entry, typeComparer);
                case AutocompleteListMode.CtrlSpace:
                    return ValidateTypesCtrlSpace(entry, typeComparer);
            }
            return false;
        }

        /// <summary>
        /// Expression mode: the candidate takes the place of the term at location inside its
        /// parent, and the whole parent is inferred again.
        /// </summary>
        public bool ValidateTypesExpr(AutocompleteEntry entry, ITypeComparer typeComparer)
        {
            bool result = false;

            entry.BuildAutocompleteExpression();
            MathOnlyObj subExpr = entry.Expression;
            MathLocation subLocation = new(location);
            // Parent() returns false for a location with no parent. In that case any entry is
            // accepted as Compatible.
            if (subLocation.Parent())
            {
                MathInfo currExpr = subLocation.Get(expression);
                int typeErrors = TypeErrorCount(currExpr);
                // The index is read from the stored location, because subLocation now points at
                // the parent.
                int index = location[location.Count - 1];
                MathInfo parentCurrType = currExpr.ExpressionType;
                MathInfo parentTestWithNew = currExpr.ReplaceParameterAndType(GetVariableListInfo(currExpr, index, subExpr), parentCurrType, null);
                // Inference is seeded with the parent's current type, which is also passed as the
                // new expression's type.
                TypeInferenceConfig config = new(parentCurrType, TypeInferenceProcessing.All);
                MathInfo newExpr = TypeInferencer.Inference(new MathOnlyObj(parentTestWithNew), typeComparer, config);
                int newErrors = TypeErrorCount(newExpr);
                // Example: a parent with 2 errors stays Compatible with 1 or 2 errors after the
                // swap, and becomes TypeError with 3.
                if (newErrors <= typeErrors)
                {
                    entry.DisplayType = AutocompleteDisplayType.Compatible;
                    result = true;
                }
                else
                {
                    entry.DisplayType = AutocompleteDisplayType.TypeError;
                    // index + 1 converts to the 1-based Parameter. The expected type from that
                    // parameter's error is kept so it can be shown to the user.
                    MathInfo invalidParameter = newExpr.Parameter(index + 1);
                    if (invalidParameter.TypeErrorMsg != null)
                    {
                        entry.RequiredType = invalidParameter.TypeErrorMsg.ExpectedType;
                    }
                }
            }
            else
            {
                entry.DisplayType = AutocompleteDisplayType.Compatible;
                result = true;
            }

            return result;
        }

        private bool ValidateTypesSpace(AutocompleteEntry entry, ITypeComparer typeComparer)
        {
            bool result = false;

            MathLocation currLocation = new(location);
            if (currLocation.Parent())
            {
                // Only the parent's first parameter is used, and the error baseline counts that
                // subexpression alone.
                MathInfo subExpression = currLocation.Get(expression).Parameter(1);
                MathOnlyObj subExpr = new(subExpression);
                int typeErrors = TypeErrorCount(subExpression);
                entry.BuildAutocompleteSpace(subExpr);
                // A null result means the entry had no place for the subexpression, so it is
                // marked Invalid.
                if (entry.BuiltExpression != null)
                {
                    MathInfo newExpr = TypeInferencer.Inference(entry.BuiltExpression, typeComparer, null);
                    int newErrors = TypeErrorCount(newExpr);
                    if (newErrors <= typeErrors)
                    {
                        entry.DisplayType = AutocompleteDisplayType.Compatible;
                        result = true;
                    }
                    else
                    {
                        entry.DisplayType = AutocompleteDisplayType.TypeError;
                    }
                }
                else
                {
                    entry.DisplayType = AutocompleteDisplayType.Invalid;
                }
            }
            else
            {
                entry.DisplayType = AutocompleteDisplayType.Invalid;
            }

            return result;
        }

        /// <summary>
        /// Ctrl+Space mode moves all parameters of the parent's first parameter into the entry. At
        /// the root it returns false without setting DisplayType, whereas Space mode marks it
        /// Invalid.
        /// </summary>
        private bool ValidateTypesCtrlSpace(AutocompleteEntry entry, ITypeComparer typeComparer)
        {
            bool result = false;

            MathLocation currLocation = new(location);
            if (currLocation.Parent())
            {
                MathInfo subExpression = currLocation.Get(expression).Parameter(1);
                int typeErrors = TypeErrorCount(subExpression);
                entry.BuildAutocompleteCtrlSpace(subExpression, typeComparer);
                if (entry.BuiltExpression != null)
                {
                    MathInfo newExpr = TypeInferencer.Inference(entry.BuiltExpression, typeComparer, null);
                    int newErrors = TypeErrorCount(newExpr);
                    if (newErrors <= typeErrors)
                    {
                        entry.DisplayType = AutocompleteDisplayType.Compatible;
                        result = true;
                    }
                    else
                    {
                        entry.DisplayType = AutocompleteDisplayType.TypeError;
                    }
                }
                else
                {
                    entry.DisplayType = AutocompleteDisplayType.Invalid;
                }
            }
            return result;
        }

        /// <summary>
        /// Counts every node that carries a TypeErrorMsg, the root included, recursively. Example:
        /// a clean root with two erroneous children gives 2.
        /// </summary>
        private int TypeErrorCount(MathInfo expr)
        {
            int count = 0;
            if (expr.TypeErrorMsg != null)
            {
                count++;
            }
            foreach (MathInfo subExpr in expr.Parameters)
            {
                count += TypeErrorCount(subExpr);
            }
            return count;
        }
    }
}
