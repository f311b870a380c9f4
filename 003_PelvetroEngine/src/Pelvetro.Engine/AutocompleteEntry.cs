/*
 * Holds one autocomplete candidate and builds a concrete expression from it in one of three ways:
 * the candidate as it stands, the candidate with one existing subexpression put into it, or the
 * candidate with every parameter of an existing expression moved into it. The result goes into
 * BuiltExpression. When a build fails, BuiltExpression is left as it was, so on a fresh entry it
 * stays null and the type checks treat the entry as not fitting. Function-style entries fill
 * empty-box placeholders depth first. Other entries replace parameters by position, using the type
 * comparer's object definitions to tell list objects apart.
 */
using Sym.Core;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    public class AutocompleteEntry
    {
        /// <summary>
        /// Set only by the MathInfo constructor and false for entries made from a MathOnlyObj. When
        /// true, the Ctrl+Space build may append extra empty boxes instead of failing.
        /// </summary>
        private readonly bool isMonoid;

        public MathOnlyObj Expression { get; set; }
        /// <summary>
        /// Set only by the Build methods, and only when the build succeeds.
        /// </summary>
        public MathOnlyObj BuiltExpression { get; private set; }
        public AutocompleteDisplayType DisplayType;
        public MathInfo RequiredType { get; set; }
        /// <summary>
        /// Chooses the box-filling path over the parameter-position path in both
        /// BuildAutocompleteSpace and BuildAutocompleteCtrlSpace.
        /// </summary>
        public bool IsAutocompleteFunction;

        public AutocompleteEntry(MathOnlyObj expr)
        {
            Expression = expr;
        }

        public AutocompleteEntry(MathInfo expr)
        {
            isMonoid = expr.IsMonoid;
            Expression = new MathOnlyObj(expr);
        }

        /// <summary>
        /// Case-insensitive prefix test under the current culture, e.g. "si" matches "Sin". An
        /// empty search string matches every name, because StartsWith with an empty string returns
        /// true.
        /// </summary>
        public static bool Matches(string search, string autocompleteEntryName)
        {
            return autocompleteEntryName.StartsWith(search, StringComparison.CurrentCultureIgnoreCase);
        }

        public void BuildAutocompleteExpression()
        {
            // Assigns the same object reference, so BuiltExpression and Expression are one
            // instance after this call.
            BuiltExpression = Expression;
        }

        public void BuildAutocompleteSpace(MathOnlyObj subExpr)
        {
            if (IsAutocompleteFunction)
            {
                // Boxes are filled in a new MathOnlyObj built from Expression, not in Expression
                // itself.
                MathOnlyObj expr = new(Expression);
                // If the function has no empty box, nothing is assigned.
                if (ReplaceFirstEmptyBox(expr, subExpr))
                {
                    BuiltExpression = expr;
                }
            }
            else
            {
                // An entry with no parameters builds nothing in this mode.
                if (Expression.ParameterCount > 0)
                {
                    BuiltExpression = new MathOnlyObj(Expression);
                    BuiltExpression.Parameter(1).ReplaceBy(subExpr, false);
                }
            }
        }

        public void BuildAutocompleteCtrlSpace(MathInfo subExpr, ITypeComparer typeComparer)
        {
            if (IsAutocompleteFunction)
            {
                MathOnlyObj expr = new(Expression);
                bool replaced = true;
                // Each child of subExpr fills the next free box in turn. Example: a function with
                // two boxes and a subExpr with three children. The third child finds no box; a
                // monoid appends one more box to the top level and fills it, while any other entry
                // drops the whole build.
                foreach (MathInfo subSubExpr in subExpr)
                {
                    MathOnlyObj subSubExprOnly = new(subSubExpr);
                    if (!ReplaceFirstEmptyBox(expr, subSubExprOnly))
                    {
                        if (isMonoid)
                        {
                            expr.Add(MathCommon.NewEmptyBox());
                            ReplaceFirstEmptyBox(expr, subSubExprOnly);
                        }
                        else
                        {
                            replaced = false;
                            break;
                        }
                    }
                }
                if (replaced)
                {
                    BuiltExpression = expr;
                }
            } else
            {
                bool foundListObject = false;
                // If any definition for the entry's name is a list object, the parameters are
                // taken over as they are, with no padding.
                IObjectTypeList typeList = typeComparer.GetObjectDefinitionList(Expression.NameID);
                if (typeList != null)
                {
                    foreach (IObjectDefinition definition in typeList.Items)
                    {
                        if (definition.IsListObject)
                        {
                            foundListObject = true;
                            break;
                        }
                    }
                }

                // Example: an Expression with 3 parameters and a subExpr with 2 children. The list
                // holds both children plus parentInfo.Parameter(3), so the third parameter keeps
                // its original value.
                if (!foundListObject && Expression.ParameterCount >= subExpr.ParameterCount)
                {
                    MathInfo parentInfo = new(Expression, typeComparer);
                    List<MathInfo> parameterList = [.. from subSubExpr in subExpr select subSubExpr];
                    for (int i = parameterList.Count + 1; i <= parentInfo.ParameterCount; i++)
                    {
                        parameterList.Add(parentInfo.Parameter(i));
                    }
                    parentInfo = parentInfo.Replace(parameterList);
                    BuiltExpression = new MathOnlyObj(parentInfo);
                } else if (foundListObject && Expression.ParameterCount >= 2)
                {
                    MathInfo parentInfo = new(Expression, typeComparer);
                    List<MathInfo> parameterList = [.. from subSubExpr in subExpr select subSubExpr];
                    parentInfo = parentInfo.Replace(parameterList);
                    BuiltExpression = new MathOnlyObj(parentInfo);
                }
            }
        }

        /// <summary>
        /// Pre-order search that tests the node itself before its children and returns true at the
        /// first hit, so each call replaces at most one box.
        /// </summary>
        private static bool ReplaceFirstEmptyBox(MathOnlyObj expr, MathOnlyObj replacement)
        {
            if (expr.NameID == NamesCore.EmptyBox)
            {
                expr.ReplaceBy(replacement);
                return true;
            } else
            {
                foreach (MathOnlyObj subExpr in expr)
                {
                    if (ReplaceFirstEmptyBox(subExpr, replacement))
                    {
                        return true;
                    }
                }
                return false;
            }
        }

        public override string ToString()
        {
            return string.Format("AutocompleteEntry : {0}", Expression);
        }
    }
}
