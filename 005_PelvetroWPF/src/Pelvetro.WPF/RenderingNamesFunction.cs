/*
 * Lists the rendering names available for an object expression. The object definition is first
 * looked up directly. If that fails, the first definition with the same name and the same
 * parameter count is used. The rendering groups of each module item are then scanned. Each group
 * that is a rendering definition and has a rendering fitting the expression's arity contributes
 * the inferred first parameter of its definition expression. The collected names come back as a
 * list sorted by name text, or as null when none were found.
 */
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using Pelvetro.DataController;

namespace Pelvetro.WPF;

class RenderingNamesFunction : FunctionBase
{
    public RenderingNamesFunction()
        : base(NamesInternal.RenderingNames) { }

    protected override IEnumerable<MathOnlyObj> GetTypes()
    {
        yield return new MathOnlyObj(NamesTypes.Object);
        yield return new MathOnlyObj(NamesTypes.RenderingName);
    }

    public override MathInfo Execute(
        MathInfo exprInfo,
        MathBindingList bindings,
        MathContext context,
        DetailBuilder details
    )
    {
        // The result stays null unless at least one rendering is found, so an empty list is never
        // returned.
        MathInfo result = null;

        if (exprInfo.ParameterCount != 1)
        {
            context.AddError(
                new ErrorMessage(
                    "The RenderingNames function must have one parameter."
                )
            );
            return null;
        }

        MathInfo varDefExpr = exprInfo.Parameter(1);

        IDataProvider provider = (IDataProvider)context.DataProvider;
        MathObjectDefinition objDef = provider.GetObjectDefinition(varDefExpr);

        // This fallback matches by name and then by parameter count, and the first match in list
        // order wins. For example, f(x, y) takes the first definition named f whose type
        // definition has two parameters.
        if (objDef == null)
        {
            IObjectTypeList objList = provider.GetObjectDefinitionList(
                varDefExpr.NameID
            );

            if (objList != null)
            {
                foreach (IObjectDefinition objDefEntry in objList.Items)
                {
                    if (
                        objDefEntry.TypeDefinition.ParameterCount
                        == varDefExpr.ParameterCount
                    )
                    {
                        // The cast throws if the matching entry is an IObjectDefinition of another
                        // concrete type.
                        objDef = (MathObjectDefinition)objDefEntry;
                        break;
                    }
                }
            }
        }

        List<MathInfo> renderings = new List<MathInfo>();

        if (objDef != null)
        {
            foreach (ModuleItemContainer moduleItem in objDef.ModuleItems)
            {
                foreach (
                    RenderingGroupDefinition group in moduleItem.ObjectItem.Groups
                )
                {
                    MathOnlyObj renderingDef = group.RenderingDefinitionExpr;

                    // Both conditions must hold: the group's expression is a rendering definition,
                    // and the group has a rendering for this arity.
                    if (
                        NamesObjectDefinition.IsRenderingDefinition(
                            renderingDef
                        ) && HasRendering(group, varDefExpr.ParameterCount)
                    )
                    {
                        // Parameter 1 of the rendering definition is the name that gets collected.
                        // Duplicates are kept, so the same name coming from two groups appears
                        // twice.
                        MathInfo renderingName =
                            TypeInferencer.Inference(
                                renderingDef.Parameter(1),
                                provider.TypeComparer
                            );
                        renderings.Add(renderingName);
                    }
                }
            }
        }

        if (renderings.Count > 0)
        {
            // OrderBy is a stable sort on the name strings using the default string comparer, so
            // groups with equal names keep the order in which they were collected.
            result = new MathInfo(
                NamesCode.List,
                renderings.OrderBy(item =>
                    MathCommon.NameList.GetName(item.NameID)
                ),
                null,
                Predefined.TypeObject,
                context.TypeComparer
            );
        }

        return result;
    }

    /// <summary>
    /// A group whose definition is RenderingDefinition1 is accepted for any arity. Otherwise the
    /// first item that is a list object when the arity exceeds 1, or whose parameter count equals
    /// the arity, accepts the group. For example, arity 3 is accepted by a list item, while arity 1
    /// needs an item with exactly one parameter.
    /// </summary>
    private static bool HasRendering(
        RenderingGroupDefinition group,
        int parameterCount
    )
    {
        bool result = false;

        if (
            group.RenderingDefinitionExpr.NameID
            == NamesObjectDefinition.RenderingDefinition1
        )
        {
            result = true;
        }
        else
        {
            foreach (ObjectRendering objRendering in group.Items)
            {
                if (objRendering.IsListObject && parameterCount > 1)
                {
                    result = true;
                    break;
                }

                if (objRendering.ParameterCount == parameterCount)
                {
                    result = true;
                    break;
                }
            }
        }

        return result;
    }
}
