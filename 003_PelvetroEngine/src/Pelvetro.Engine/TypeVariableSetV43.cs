
/*
 * Decides whether a type expression belongs to this variable set. It does if it is one of
 * IncludedVariables, if any operand of a non-empty union or intersection belongs, or if the first
 * operand of a two-operand location belongs.
 */
namespace Pelvetro.Engine;
#pragma warning disable CS1591
internal class TypeVariableSetV43 : TypeVariableSet
{	internal TypeVariableSetV43(MathInfo typeVariable, IEnumerable<MathInfo> settingList, IEnumerable<TermPair> originalPairs, TypeConditionList conditions, ITypeComparer typeComparer)
			:base(typeVariable, settingList, originalPairs, conditions, typeComparer)
	{
	}
	
	protected override bool InSetPairTerm(MathInfo typeExpr)
	{	if (IncludedVariables.Contains(typeExpr))
			return true;
		// An empty union or intersection falls through to the location check and so returns false.
		if (typeExpr.NameID == NamesCore.TypeIntersection || typeExpr.NameID == NamesCore.TypeUnion)
		{	if (typeExpr.ParameterCount > 0)
			{	foreach (MathInfo p in typeExpr.Parameters)
				{	if (InSetPairTerm(p))
						return true;
				}
				return false;
			}
		}
		if (typeExpr.NameID == NamesCore.TypeLocation && typeExpr.ParameterCount == 2)
			return InSetPairTerm(typeExpr.Parameter(1));
		return false;
	}
}
#pragma warning restore CS1591
