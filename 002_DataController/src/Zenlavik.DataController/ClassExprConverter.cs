/*
 * Turns a one-argument class expression into a call of the notation's stylesheet function. The
 * constructor finds that function's name ID once, by scanning the notation's object definitions.
 * ConvertClass then infers the argument's type and evaluates the function on it, and returns null
 * when the input has the wrong shape or evaluation yields nothing.
 */
using System;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController
{
    // Convert class(`x`) to paragraph(style(`x`))
    public class ClassExprConverter : IClassConverter
    {
        private readonly int notationId;
        private readonly int styleSheetFunction;
        private readonly IDataProvider dataProvider;

        public ClassExprConverter(int notationId, IDataProvider dataProvider)
        {
            this.notationId = notationId;
            this.dataProvider = dataProvider;
            // This must run after both fields above are set, because the lookup reads notationId
            // and dataProvider. The cached ID is reused by every ConvertClass call.
            styleSheetFunction = GetStyleSheetFunction();
        }

        public MathOnlyObj ConvertClass(MathOnlyObj classExpr)
        {
            if (classExpr.NameID == NamesStyleSheets.Class &&
                classExpr.ParameterCount == 1)
            {
                // Send it through the TypeInferencer
                MathInfo info = TypeInferencer.Inference(classExpr.Parameter(1), dataProvider.TypeComparer, null);

                // build a stylesheet(X) expression
                MathInfo result = MathContext.ProcessFunction(styleSheetFunction,
                            MathCommon.GetParameters(info), dataProvider,
                            dataProvider.TypeComparer);

                if (result != null)
                {
                    return new MathOnlyObj(result);
                }
            }

            // Null covers two cases: an expression that is not class with exactly one parameter,
            // and a ProcessFunction call that returned null.
            return null;
        }

        private int GetStyleSheetFunction()
        {
            IObjectTypeList objTypeList = dataProvider.GetObjectDefinitionList(notationId);
            if (objTypeList != null)
            {
                foreach (var objDefn in objTypeList.Items)
                {
                    foreach (var prop in objDefn.GetProperties())
                    {
                        // The scan stops at the first property of the form stylesheet(x) in
                        // definition order, so a later one is ignored.
                        if (prop.Expression.NameID == NamesStyleSheets.Stylesheet &&
                            prop.Expression.ParameterCount == 1)
                            return prop.Expression.Parameter(1).NameID;
                    }
                }
            }

            // -1 means the notation has no definition list or no matching property.
            return -1;
        }
    }
}
