/*
 * Turns a one-parameter class expression into a rendered style by running the notation's
 * stylesheet function on the class value. The constructor finds that function's name id once.
 * ConvertClass infers the parameter's value and passes its parameters to
 * MathContext.ProcessFunction. It returns null for any other expression shape and when nothing is
 * rendered.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController;

public class ClassExprConverter : IClassConverter
{
    private readonly int notationId;
    private readonly int styleSheetFunction;
    private readonly IDataProvider dataProvider;

    public ClassExprConverter(int notationId, IDataProvider dataProvider)
    {
        this.notationId = notationId;
        this.dataProvider = dataProvider;
        // Needs dataProvider and notationId set first, because the lookup reads both; the id stays
        // fixed for this converter's life.
        styleSheetFunction = GetStyleSheetFunction();
    }

    public MathOnlyObj ConvertClass(MathOnlyObj classExpr)
    {
        if (classExpr.NameID == NamesStyleSheets.Class && classExpr.ParameterCount == 1)
        {
            var classValue = TypeInferencer.Inference(classExpr.Parameter(1), dataProvider.TypeComparer, null);
            var renderedStyle = MathContext.ProcessFunction(styleSheetFunction, MathCommon.GetParameters(classValue), dataProvider, dataProvider.TypeComparer);

            if (renderedStyle != null)
                return new MathOnlyObj(renderedStyle);
        }

        return null;
    }

    /// <summary>
    /// Returns the name id of the single argument of the first one-parameter stylesheet property,
    /// scanning definitions in Items order; -1 when the list is null or no such property exists.
    /// </summary>
    private int GetStyleSheetFunction()
    {
        IObjectTypeList typeList = dataProvider.GetObjectDefinitionList(notationId);

        if (typeList != null)
            foreach (IObjectDefinition objDef in typeList.Items)
            foreach (ObjectProperty objProperty in objDef.GetProperties())
                if (objProperty.Expression.NameID == NamesStyleSheets.Stylesheet && objProperty.Expression.ParameterCount == 1)
                    return objProperty.Expression.Parameter(1).NameID;

        return -1;
    }
}
