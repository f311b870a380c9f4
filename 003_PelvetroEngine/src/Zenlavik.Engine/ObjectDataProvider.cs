/*
 * Central provider contract for the engine: it exposes the active expressions, the object type
 * lists and three type comparers (startup, build and current), the function manager and the detail
 * status switches, offers lookups for object definitions, styles, library containers and the
 * clipboard, and accepts exceptions, errors and events. UpdateTypeComparer and GetTypeComparer
 * produce comparers from the current state or from given declarations, and GetExprBuilder hands
 * out an expression builder.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    public interface IObjectDataProvider
    {
        IEnumerable<ExprIndexerItem> ExpressionList { get; }      // The active list of expressions

        IEnumerable<IObjectTypeList> ObjectList { get; }

        ITypeComparer StartupTypeComparer { get; }

        /// <summary>
        /// Unlike the startup and current comparers, the build comparer has a setter, so callers
        /// can replace it.
        /// </summary>
        ITypeComparer BuildTypeComparer { get; set; }

        ITypeComparer TypeComparer { get; }

        int MaxStackDepth { get; }

        FunctionManager Functions { get; }

        MemberContainer InternalOwner { get; }

        ExecDetailStatus CalculationDetailsStatus { get; set; }

        bool CalculationDetailLocked { get; set; }

        ExecDetailStatus RenderingDetailsStatus { get; set; }

        void UpdateTypeComparer();

        IEnumerable<MathInfo> GetTypeList();

        IEnumerable<MemberContainer> GetLibraryContainers(int baseLibraryNameID);

        IObjectTypeList BuildObjectTypeList(IObjectDefinition objDef);

        // Retrieve an expression builder
        ExprBuilder GetExprBuilder(ExprBuilderVersion whichExprBuilder = ExprBuilderVersion.Version5);

        /// <summary>
        /// The properties argument defaults to null, so a definition can be generated from a name
        /// ID and its types alone.
        /// </summary>
        IObjectDefinition GenerateObjectDefinition(int nameId, IEnumerable<MathOnlyObj> types, MathInfo properties=null);

        IObjectTypeList GetObjectDefinitionList(int nameId);

        MathInfo GetStyleDefinition(MathOnlyObj className, int notationId);

        IEnumerable<MathOnlyObj> GetStyleList();

        MathOnlyObj GetClipboard();
                
        void SubmitException(System.Exception ex);

        void AddErrorToErrorList(IErrorMessage error);

        void SubmitEvent(string eventString);

        bool IsEditable(MemberContainer container);

        ITypeComparer GetTypeComparer(MathOnlyObj declarations);

        MathInfo GetDefaultDeclarations();

        MathOnlyObj ValidateExpression(MathOnlyObj expr, MathOnlyObj moduleSettings);       // Used by type inference to refine the expressions
    }
}
