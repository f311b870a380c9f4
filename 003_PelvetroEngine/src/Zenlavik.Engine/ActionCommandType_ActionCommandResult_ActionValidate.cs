/*
 * Declares three plain enumerations for the engine: a long list of command kinds, a three-valued
 * command result and a two-valued validation kind. No member has an explicit value and none of the
 * types is marked as flags, so each member's underlying int is its position in the declaration,
 * counting from zero. Blank lines and grouping inside a body do not affect that numbering.
 * Reordering or inserting members therefore changes the numbers of every later member, while
 * appending at the end keeps existing numbers.
 */
namespace Zenlavik.Engine
{
    /// <summary>
    /// Numbering runs straight through the blank-line groups: AddFolder is 0, AddReference 1,
    /// AddContent 2, AddDocumentModule 3, then AddUnitTest 4 and AddRendering 5. The default value
    /// of this type is AddFolder, so an unassigned field or a default(ActionCommandType) reads as
    /// AddFolder rather than as "no command". Code that stores or compares these as integers
    /// depends on this order staying fixed.
    /// </summary>
    public enum ActionCommandType
    {
        AddFolder,
        AddReference,
        AddContent,
        AddDocumentModule,

        AddUnitTest,

        AddRendering,
        AddRenderingGroup,
        AddImage,

        DeleteLink,
        DeleteObjectDefinition,
        DeleteReference,
        DeleteContent,
        DeleteDocumentModule,

        DeleteFolder,
        DeleteList,
        DeleteRendering,
        DeleteRenderingGroup,

        InsertList,

        ReplaceExprList,

        UpdateAssignedNotation,
        UpdateNotation,
        UpdateMemberName,
        UpdateEditRendering,

        ModuleDeleteObject,
        UpdateModuleObjectName,
        UpdateDynamicObjectModules,

        UpdateChangeParent,
        UpdateChangePositioners,

        UnitTestInsertTest,
        UnitTestDeleteTest,
        UnitTestNewTest,
        UnitTestsUpdateChecked,
        UnitTestsUpdateClear,
        UnitTestDisable,

        ShowUnitTestRunner,
        RunUnitTestsFromRunner,

        /// <summary>
        /// Each File member here is a separate value from its later Complete counterpart near the
        /// end. For example, FileSave and FileSaveComplete are two distinct members with different
        /// numbers.
        /// </summary>
        FileNew,
        FileOpen,
        FileSave,
        FileSaveAs,
        FileSaveLibrary,
        FileRefresh,
        FileSaveAll,
        FileClose,
        ReferenceChange,

        GoToDefinition,
        GoToClause,
        GoToExpression,
        GoToObject,

        HasChanged,
        ShowAutocomplete,
        ShowObjectModule,


        ShowDialog,
        FormViewContainer,
        FormClose,

        /// <summary>
        /// The Notify prefix marks a group only by name. More Notify members appear further down,
        /// such as NotifyClipboardChanged and NotifyBuildChanged, and they are numbered where they
        /// stand, not next to this block.
        /// </summary>
        NotifyBuildProgress,
        NotifyCloseErrorMessage,
        NotifyCommandListCommand,
        NotifyCommandListClear,
        NotifyCommandListGroupUpdate,
        NotifyCommandListDefault,
        NotifyExecDetailsAdd,
        NotifyExecDetailsOnOff,
        NotifyExecDetailsClear,
        NotifyHighlight,
        NotifyHighlightChange,
        NotifyHighlightDrag,
        NotifyKeyboardFocus,
        NotifyErrors,
        NotifyClearErrors,
        NotifyObjectDefinitionChanged,
        NotifyRedraw,
        NotifyRender,
        NotifyAutocompleteClose,
        NotifySetLocationVersion,
        NotifyDeprecated,
        NotifyOpenOnlineDoc,
        NotifyExecutionDetailsVariables,
        NotifySave,
        NotifyShowPositioners,
        NotifyPositionChanged,
        NotifyClearCache,

        ObjectModuleAdd,

        ObjectModuleItemInsert,
        ObjectModuleItemDelete,
        ObjectModuleItemUpdateName,
        ObjectModuleItemInsertProperty,
        ObjectModuleItemDeleteProperty,
        ObjectModuleItemInsertClause,
        ObjectModuleItemDeleteClause,
        ObjectModuleItemEnableClause,
        ObjectModuleItemDeleteClauseList,
        ObjectModuleItemInsertClauseList,
        ObjectModuleItemUpdateDescription,
        ObjectModuleItemAddRenderingFunction,
        ObjectModuleItemDeleteRenderingFunction,

        ObjectModuleNamespaceInsert,
        ObjectModuleNamespaceDelete,

        /// <summary>
        /// ReplaceExpr and ReplaceExpression are distinct members with different values, as is
        /// ReplaceExprList declared earlier. A switch must handle each of them on its own.
        /// </summary>
        ReplaceExpr,
        ReplaceClauseExpr,
        ReplaceTypeExpr,
        ReplaceRenderingDefinitionExpr,
        ReplaceNamespaceExpr,
        ReplacePropertyExpr,
        ReplaceItemList,
        ReplaceExpression,

        WindowCloseAll,
        WindowRefreshAll,
        WindowDefaultScreen,
        WindowShow,

        FindExpression,
        FindReplaceExpression,
        FindMakeReplacements,

        ObjectBrowserGetTree,
        ObjectBrowserQuery,
        BrowseObject,

        SelectResult,
        SelectItemInDocumentExplorer,

        BuildCode,
        BuildCancel,

        RefreshTypeInferencerView,
        ClearTypeInferencerView,

        DeleteUnitTestList,
        InsertUnitTestList,
        RunUnitTests,

        LocationRemove,
        LocationEdit,
        LocationDeleteNode,
        LocationRenameNode,
        LocationNewNode,
        LocationPublish,
        LocationAddLocal,
        LocationAddPublic,
        LocationAddDevelopment,

        /// <summary>
        /// UnitTestsRunAll, RunUnitTests, RunUnitTestsFromRunner and RunAllUnitTestsFromRunner are
        /// four separate values. Matching on one does not cover the others.
        /// </summary>
        UnitTestsRunAll,
        DeleteAutomaticLink,
        ExecuteCommand,

        RunAllUnitTestsFromRunner,
        TestingUnitTestResults,
        EditProperty,
        SetEditMode,
        GroupExpressions,
        TextDelete,
        TextInsert,
        NameDelete,
        Export,
        UpdateDocumentSettings,
        ValidateReferences,
        EditReferences,

        NotifyClipboardChanged,
        ClipboardDelete,
        ClipboardClear,
        ClipboardSelectItem,
        ClipboardSort,
        ClipboardPaste,

        InsertSpace,
        InsertTab,
        SetFont,
        SetMargin,
        SetHighlight,

        AddToContainer,
        RemoveFromContainer,
        ReplaceInContainer,
        UpdateContainer,
        NotifyBuildChanged,
        NotifyModuleMoved,
        NotifyQuickAccessUpdate,
        WindowSelectScreenLayout,
        UpdateScreenLayouts,
        FileRevertComplete,
        FileSaveComplete,
        FileSaveAsComplete,
        FileNewComplete,
        FileOpenComplete,
        PublicDocumentCheckComplete,
        PublicDocumentCheckProgress,
        PublicDocumentLoadList,
        PublicDocumentLoadProgress,
        PublicDocumentLoadComplete,
        UpdateRecentFilesList,
        SetRecentFileIndex,
        OpenRecentFile,
        ClearRecentFiles,
        SetRecentFilePin,
        AddLocation,
        UpdateLocation,
        ValidateLocations,
        /// <summary>
        /// ReloadLocations is the last member and has the highest value. A new member added after
        /// it leaves every existing number unchanged.
        /// </summary>
        ReloadLocations
    }

    /// <summary>
    /// NoAction is 0 and is the default, so a result that is never assigned reads as NoAction.
    /// Update is 1 and ApplyMathCommand is 2.
    /// </summary>
    public enum ActionCommandResult 
    { 
        NoAction, 
        Update, 
        ApplyMathCommand
    }

    /// <summary>
    /// DeleteDocumentSections is 0 and the default, and DeleteChildNodes is 1. A
    /// default-initialized value of this type therefore selects DeleteDocumentSections.
    /// </summary>
    public enum ActionValidateType { DeleteDocumentSections, DeleteChildNodes }
}
