
/*
 * Test function that rebuilds term pairs from its first parameter, substitutes into them using an
 * Equal expression given as the second parameter, and returns the updated pairs.
 */
namespace Zenlavik.Engine
{
    internal class TermPairsSubstituteIntoPairs : FunctionBase
    {
        public TermPairsSubstituteIntoPairs() :
            base(MathCommon.NameList.RegisterName("TermPairsSubstituteIntoPairs", "Test"))
        {
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings,
            MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The TermPairsSubstituteIntoPairs function must have two parameters."));
                return null;
            }

            var pairsExpr = exprInfo.Parameter(1);

            var substitutions = exprInfo.Parameter(2);
            // The parameter count is checked before the name, so a malformed second parameter
            // reports the count error first. Both checks add an error and return null.
            if (substitutions.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage(
                    $"The second parameter in the TermPairsSubstituteIntoPairs function must have two parameters."));
                return null;
            }
            if (substitutions.NameID != NamesLogic.Equal)
            {
                context.AddError(new ErrorMessage(
                    $"The second parameter in the TermPairsSubstituteIntoPairs function must be the Equal object."));
                return null;
            }

            var termPairs = new TermPairs(pairsExpr, context.TypeComparer);
            // The left and right sides of the Equal are passed, in that order, as the two
            // substitution arguments.
            termPairs.SubstituteIntoPairs(substitutions.Parameter(1), substitutions.Parameter(2),
                context.TypeComparer);
            return termPairs.ToSym(context.TypeComparer);
        }
    }
}
