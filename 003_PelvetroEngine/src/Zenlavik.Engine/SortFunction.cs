/*
 * Internal Sort function that orders a code list with a user-supplied comparison function.
 * SortComparer calls the named function on each pair of items and reads the sign of its numeric
 * result.
 */
using System;
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class SortFunction : FunctionBase
    {

        /// <summary>
        /// Turns the result of the comparison function applied to x and y into -1, 0 or 1 for
        /// List.Sort.
        /// </summary>
        private class SortComparer : IComparer<MathInfo>
        {
            private readonly int compareFunctionNameID;
            private readonly MathContext context;

            internal SortComparer(int sortFunctionNameID, MathContext context)
            {
                this.compareFunctionNameID = sortFunctionNameID;
                this.context = context;
            }

            public int Compare(MathInfo x, MathInfo y)
            {
                // The function is evaluated through MathContext.ProcessFunction, with x and y as
                // its first two parameters and the remaining three slots null.
                var compareExprInfo = MathContext.ProcessFunction(compareFunctionNameID, MathCommon.GetParameters(x, y, null, null, null), context.DataProvider, context.TypeComparer);
                if (compareExprInfo != null)
                {
                    // Only a number result decides the order. A null or non-number result counts
                    // as equal, and so does a number whose value casts to 0. For example, 7 gives
                    // 1 and -3 gives -1.
                    if (compareExprInfo.NameID == NamesMath.Num)
                    {
                        var resultValue = (int)compareExprInfo.GetValue().Value;
                        if (resultValue > 0)
                        {
                            return 1;
                        }
                        else if (resultValue < 0)
                        {
                            return -1;
                        }
                    }
                }
                return 0;
            }
        }

        public SortFunction()
            :base(NamesInternal.Sort)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            // The same name ID is used for the first and last type entries, so both refer to one
            // type variable, U.
            var nameIdU = MathCommon.NameList.RegisterName("U", "Variables");

            yield return new MathOnlyObj(nameIdU);
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(nameIdU);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            const int codeListParam = 1;
            const int formulaParam = 2;
            // Exactly two parameters are required, the list and the comparison function. Otherwise
            // an error is recorded and null is returned.
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The Sort function must have two parameters."));
                return null;
            }

            var codeListParamInfo = exprInfo.Parameter(codeListParam);
            var formulaParamInfo = exprInfo.Parameter(formulaParam);

            var result = new List<MathInfo>();
            foreach (var codeInfo in codeListParamInfo)
            {
                result.Add(codeInfo);
                // The comparer calls the function named by the head of the second parameter.
                var customComparer = new SortComparer(formulaParamInfo.NameID, context);
                result.Sort(customComparer);
            }

            return null;
        }

    }
}
