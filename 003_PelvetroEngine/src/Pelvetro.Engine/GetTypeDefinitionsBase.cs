/*
 * Builds a tree of type settings from the results of type inference. BuildTermTypeDefinitions
 * looks up each node's term, assembles TypeSetting(node name, type) with an optional
 * TypeCondition, and calls BuildChildren. BuildChildren calls back into BuildTermTypeDefinitions
 * for each parameter. The two methods recurse together down the whole expression.
 */
#nullable disable
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine;

internal abstract class GetTypeDefinitionsBase : TypeFunctionBase
{
    public GetTypeDefinitionsBase(int nameId)
        : base(nameId)
    {
    }

    /// <summary>
    /// Result shape: a node with no parameters gives TypeSetting. One parameter gives
    /// Tree(TypeSetting, child). More parameters give Tree(TypeSetting, PlainList of children).
    /// </summary>
    protected MathInfo BuildTermTypeDefinitions(MathInfo expr, TermListV45 terms, ITypeComparer typeComparer)
    {
        TermTypeInfo term = terms.Get(expr);

        // Both the type and the conditions are subscripted with every defined type of the term,
        // followed by its condition types.
        MathInfo masterType = TypeFunctions.BuildSubscriptedExpr(term.EffectiveTypeDefinition, GetDefinedTypes(term), typeComparer);

        // Conditions headed by DynamicTyping are left out, so the type is used without a
        // TypeCondition wrapper.
        if (term.TypeDefinitionConditions != null && term.TypeDefinitionConditions.NameID != NamesCore.DynamicTyping)
        {
            MathInfo conditionTypes = TypeFunctions.BuildSubscriptedExpr(term.TypeDefinitionConditions, GetDefinedTypes(term), typeComparer);
            // Master type first, conditions second. After the In rewrite this becomes
            // TypeCondition(type, conditions), typed Type.
            List<MathInfo> conditionParams = [masterType, conditionTypes];
            ConvertInListToInSet(conditionParams);
            masterType = new MathInfo(NamesCore.TypeCondition, conditionParams, null, Predefined.TypeType, typeComparer);
        }

        // Keeps only the node's name and expression type without its parameters, so the setting
        // names this node rather than the whole subtree.
        MathInfo info2 = new MathInfo(expr.NameID, null, null, expr.ExpressionType, typeComparer);
        MathInfo typeDef = new MathInfo(NamesCore.TypeSetting, MathCommon.GetParameters(info2, masterType), null, Predefined.TypeVoid, typeComparer);

        MathInfo children = BuildChildren(expr, terms, typeComparer);
        if (children != null)
        {
            return new MathInfo(NamesCore.Tree, MathCommon.GetParameters(typeDef, children), null, Predefined.TypeVoid, typeComparer);
        }

        return typeDef;
    }

    /// <summary>
    /// Yields everything from All() and then ConditionTypes. A type found in both is yielded twice.
    /// </summary>
    private static IEnumerable<DefinedType> GetDefinedTypes(TermTypeInfo term)
    {
        foreach (DefinedType node in term.DefinedTypes.All())
        {
            yield return node;
        }

        foreach (DefinedType conditionType in term.DefinedTypes.ConditionTypes)
        {
            yield return conditionType;
        }
    }

    /// <summary>
    /// Rewrites entries in place. For example, In(x, List(a, b)) becomes In(x, Set(a, b)) and keeps
    /// the item's expression type. Only the top-level entries are examined, and anything else is
    /// left as it is.
    /// </summary>
    private static void ConvertInListToInSet(List<MathInfo> param)
    {
        for (int index = 0; index < param.Count; index++)
        {
            MathInfo item = param[index];
            if (item.NameID == NamesCore.In && item.ParameterCount == 2)
            {
                MathInfo element = item.Parameter(1);
                MathInfo collection = item.Parameter(2);
                if (collection.NameID == NamesCode.List)
                {
                    collection = collection.Rename(NamesCore.Set);
                    param[index] = item.ReplaceParameterAndType(MathCommon.GetParameters(element, collection), item.ExpressionType);
                }
            }
        }
    }

    /// <summary>
    /// Zero parameters return null, so the caller emits a bare TypeSetting. A single child is
    /// returned directly, and several children are wrapped in a PlainList.
    /// </summary>
    private MathInfo BuildChildren(MathInfo expr, TermListV45 terms, ITypeComparer typeComparer)
    {
        if (expr.ParameterCount == 0)
        {
            return null;
        }

        if (expr.ParameterCount == 1)
        {
            return BuildTermTypeDefinitions(expr.Parameter(1), terms, typeComparer);
        }

        IEnumerable<MathInfo> list = expr.Parameters.Select(p => BuildTermTypeDefinitions(p, terms, typeComparer));
        return new MathInfo(NamesCore.PlainList, list, null, Predefined.TypeVoid, typeComparer);
    }
}
