/*
 * Builds, once per process, the routed UI commands that menus, toolbars, context menus and key
 * presses across the WPF front end refer to. Each command gets a display text, a programmatic name
 * and, for some, input gestures taken from KeyAssignments in Pelvetro.DataController. The
 * properties are getter-only statics, so only an initializer or the static constructor can set
 * them; after the type initializer has run, every read of a property such as
 * CommandList.CopyCommand returns the same object. That shared identity is what lets a
 * CommandBinding declared on one element catch a command raised by a control somewhere else. A
 * RoutedUICommand holds no logic of its own: Execute raises routed events that only a
 * CommandBinding on the element route can handle, so this class supplies identity, text and
 * gestures and nothing else.
 */
using Pelvetro.DataController;
using System.Windows.Input;

namespace Pelvetro.WPF;

/// <summary>
///  A static class containing Sym's application-scope commands.
///  There should be one instance of each command.
/// </summary>
public static class CommandList
{

    /// <summary>
    /// None of these five dialog-style commands gets a gesture, so they run only when a control
    /// names them in its Command property or code calls Execute. A MenuItem that leaves Header
    /// unset takes its caption from the command's Text, so the strings given in the constructor are
    /// what users see by default.
    /// </summary>
    public static RoutedUICommand OkCommand { get; }
    public static RoutedUICommand YesCommand { get; }
    public static RoutedUICommand NoCommand { get; }
    public static RoutedUICommand CancelCommand { get; }
    public static RoutedUICommand ResetCommand { get; }

    /// <summary>
    /// Most of these are built with one gesture from KeyAssignments. WPF's CommandManager matches a
    /// key press against RoutedCommand.InputGestures of commands that have a CommandBinding on the
    /// focused element or its ancestors. A MenuItem showing the command also displays the gesture
    /// text when the gesture is a KeyGesture.
    /// </summary>
    public static RoutedUICommand CopyCommand { get; }
    public static RoutedUICommand CutCommand { get; }
    public static RoutedUICommand PasteCommand { get; }
    public static RoutedUICommand DeleteCommand { get; }
    public static RoutedUICommand EnterCommand { get; }
    public static RoutedUICommand InsertCommand { get; }
    public static RoutedUICommand InsertImageCommand { get; }
    public static RoutedUICommand SaveImageAsCommand { get; }
    public static RoutedUICommand CtrlInsertCommand { get; }
    public static RoutedUICommand PropertiesShowCommand { get; }
    public static RoutedUICommand SetNamespace { get; }

    /// <summary>
    /// DocumentInsertSpace is built with the same gesture object as CtrlInsertCommand. Which of the
    /// two a key press triggers depends on which one has a CommandBinding on the focused element's
    /// route.
    /// </summary>
    public static RoutedUICommand DocumentInsertSpace { get; }
    public static RoutedUICommand DocumentDeleteSpace { get; }

    /// <summary>
    /// GoToDefinition shares its gesture with GoToDetailsCommand further down.
    /// SelectItemInDocumentExplorer has no gesture and is reachable only from a control or code
    /// that names it.
    /// </summary>
    public static RoutedUICommand SelectItemInDocumentExplorer { get; }
    public static RoutedUICommand GoToDefinition { get; }
    public static RoutedUICommand GoToExpression { get; }

    /// <summary>
    /// CreateLink and EditLink are given the same gesture, KeyAssignments.gestureCtrlL. A key press
    /// reaches whichever of them has a binding in scope, so both bound on one element route would
    /// compete for that key. RemoveLink has no gesture.
    /// </summary>
    public static RoutedUICommand CreateLink { get; }
    public static RoutedUICommand OpenLink { get; }
    public static RoutedUICommand EditLink { get; }
    public static RoutedUICommand RemoveLink { get; }

    /// <summary>
    /// Each of these three is built with its own gesture, gestureCtrlF, gestureCtrlH and
    /// gestureCtrlD, so they can also be raised from the keyboard.
    /// </summary>
    public static RoutedUICommand FindExpression { get; }
    public static RoutedUICommand ReplaceExpression { get; }
    public static RoutedUICommand DeprecatedUpdate { get; }

    /// <summary>
    /// Cancel, CancelCommand and CancelDocUnitTestsCommand all show the text Cancel but are three
    /// separate objects. CommandBinding matches commands by reference, not by Text or Name, so a
    /// binding for one never handles the other two.
    /// </summary>
    public static RoutedUICommand Cancel { get; }

    public static RoutedUICommand CancelDocUnitTestsCommand { get; }

    /// <summary>
    /// Undo and Redo carry gestureCtrlZ and gestureCtrlY. The two zoom commands are built without
    /// gestures, so they run only from controls or code that name them.
    /// </summary>
    public static RoutedUICommand UndoCommand { get; }
    public static RoutedUICommand RedoCommand { get; }
    public static RoutedUICommand ZoomOutCommand { get; }
    public static RoutedUICommand ZoomInCommand { get; }
  
    /// <summary>
    /// In the constructor the tool-window commands take gestureShiftF2 through gestureShiftF10 in
    /// declaration order. ShowCommandTesting is the one left without a gesture.
    /// </summary>
    public static RoutedUICommand ShowDocumentExplorer { get; }
    public static RoutedUICommand ShowSymClipboard { get; }
    public static RoutedUICommand ShowObjectBrowser { get; }
    public static RoutedUICommand ShowExecutionDetails { get; }
    public static RoutedUICommand ShowUnitTestRunner { get; }
    public static RoutedUICommand ShowErrorList { get; }
    public static RoutedUICommand ShowCommandList { get; }
    public static RoutedUICommand ShowReferenceSearch { get; }
    public static RoutedUICommand ShowQuickAccessList { get; }
    public static RoutedUICommand ShowCommandTesting { get; }

    /// <summary>
    /// Of this group only ShowUsersGuide is built with a gesture, gestureF1. The other four depend
    /// entirely on a control or code raising them.
    /// </summary>
    public static RoutedUICommand ShowAboutBox { get; }
    public static RoutedUICommand ShowUsersGuide { get; }
    public static RoutedUICommand SendFeedback { get; }
    public static RoutedUICommand OpenPublicDocument { get; }
    public static RoutedUICommand OpenLocalDocument { get; }

    /// <summary>
    /// New, Open, Save and Print are given gestures. SaveAs, the library and document save
    /// variants, SaveAll, Export, CloseDocument and ExitCommand are not, so they are reachable only
    /// from menus or code.
    /// </summary>
    public static RoutedUICommand StartWindow { get; }
    public static RoutedUICommand New { get; }
    public static RoutedUICommand Open { get; }
    public static RoutedUICommand Save { get; }
    public static RoutedUICommand SaveAs { get; }
    public static RoutedUICommand SaveDocument { get; }
    public static RoutedUICommand SaveLibrary { get; }
    public static RoutedUICommand SaveLibraryAs { get; }
    public static RoutedUICommand SaveAll { get; }
    public static RoutedUICommand Print { get; }
    public static RoutedUICommand Export { get; }
    public static RoutedUICommand CloseDocument { get; }
    public static RoutedUICommand ExitCommand { get; }

    /// <summary>
    /// One command object serves each of these actions. If several menu entries share one, for
    /// example a list of recent files, the entries can be told apart only through the
    /// CommandParameter passed to Execute.
    /// </summary>
    public static RoutedUICommand OpenRecentFile { get; }
    public static RoutedUICommand OpenExampleFile { get; }
    public static RoutedUICommand EditScreenLayouts { get; }
    /// <summary>
    /// Unlike every other command here, this one is created by a property initializer. C# runs
    /// static initializers in textual order before the static constructor body, so
    /// DefaultScreenLayout already exists when the constructor starts assigning the rest.
    /// </summary>
    public static RoutedUICommand DefaultScreenLayout { get; } = new RoutedUICommand("Default screen layout", "DefaultScreenLayout", typeof(CommandList));
    public static RoutedUICommand ApplyScreenLayout { get; }

    /// <summary>
    /// These two act on every open document at once and are built without gestures.
    /// </summary>
    public static RoutedUICommand CloseAllDocuments { get; }
    public static RoutedUICommand RefreshAllDocuments { get; }

    /// <summary>
    /// Build and Build all are bound to gestureF6 and gestureCtrlF6. BuildCodeCancel has no
    /// gesture, so stopping a build needs a control or code that raises it.
    /// </summary>
    public static RoutedUICommand BuildCode { get; }
    public static RoutedUICommand BuildCodeAll { get; }
    public static RoutedUICommand BuildCodeCancel { get; }

    public static RoutedUICommand SymLocationsCommand { get; }

    /// <summary>
    /// Both open option dialogs, judging by their texts, and neither has a gesture.
    /// </summary>
    public static RoutedUICommand OptionsCommand { get; }
    public static RoutedUICommand DocumentOptionsCommand { get; }

    public static RoutedUICommand TestUnhandledException { get; }
    public static RoutedUICommand TestHandledException { get; }

    /// <summary>
    /// The cache and diagnostic commands from here to PerformanceLog are mostly gesture-less.
    /// ClearCache (gestureAltF6) and ForceGC (gestureAltF7) are the exceptions.
    /// </summary>
    public static RoutedUICommand TestAppRegistration { get; }

    public static RoutedUICommand ClearCache { get; }
    public static RoutedUICommand DisableCache { get; }

    public static RoutedUICommand ForceGC { get; }

    public static RoutedUICommand ViewTypeInferencer { get; }
    public static RoutedUICommand DisplayCounters { get; }
    public static RoutedUICommand ClearTimers { get; }
    public static RoutedUICommand TypeInferenceLog { get; }
    public static RoutedUICommand PerformanceLog { get; }

    /// <summary>
    /// SetWindowSize uses gestureCtrlF12, a different gesture object from the gestureF12 used by
    /// GoToDefinition and GoToDetailsCommand, so it does not compete with them.
    /// </summary>
    public static RoutedUICommand SetWindowSize { get; }
    public static RoutedUICommand SaveScreenConfig { get; }

    /// <summary>
    /// Neither command has a gesture. Their texts point to a query action and a tree-item
    /// double-click, which a control or code must raise explicitly through Execute or a Command
    /// property.
    /// </summary>
    public static RoutedUICommand ObjectBrowserQueryCommand { get; }
    public static RoutedUICommand ObjectBrowserTreeItemDoubleClick { get; }

    //Object browser context menu
    public static RoutedUICommand SelectObject { get; }
    /// <summary>
    /// DisableClauseCommand at the end of this group is built with gestureF9, the same gesture
    /// later given to DisableUnitTestCommand. Which one a key press runs depends on where each is
    /// bound.
    /// </summary>
    public static RoutedUICommand ViewContainer { get; }
    public static RoutedUICommand RenameMember { get; }
    public static RoutedUICommand EditReferences { get; }
    public static RoutedUICommand AddFolder { get; }
    public static RoutedUICommand AddObjectModule { get; }
    public static RoutedUICommand AddUnitTestDoc { get; }
    public static RoutedUICommand ShowProperties { get; }
    public static RoutedUICommand ViewDocumentModule { get; }
    public static RoutedUICommand AddDocumentModule { get; }
    public static RoutedUICommand EditPluginConfiguration { get; }
    public static RoutedUICommand RenameObjectCommand { get; }
    public static RoutedUICommand AddPropertyCommand { get; }
    public static RoutedUICommand DisableClauseCommand { get; }


    //Edit of rendering
    public static RoutedUICommand AddRenderingNameCommand { get; }
    /// <summary>
    /// None of the rendering commands carries a gesture, so each runs only from the menu or control
    /// that names it.
    /// </summary>
    public static RoutedUICommand AddRenderingFunctionCommand { get; }
    public static RoutedUICommand RemoveRenderingFunctionCommand { get; }
    public static RoutedUICommand AddRenderingCommand { get; }
    public static RoutedUICommand EditRenderingCommand { get; }
    public static RoutedUICommand EditObjectDescriptionCommand { get; }

    //Browse object context menu
    public static RoutedUICommand BrowseObjectCommand { get; }

    //Document explorer context menu
    public static RoutedUICommand RunSelectedDocUnitTestsCommand { get; }
    /// <summary>
    /// RunUnitTestCommand gets gestureF8 and DisableUnitTestCommand gets gestureF9. The other
    /// document-explorer test commands are built without gestures.
    /// </summary>
    public static RoutedUICommand RunAllDocUnitTestsCommand { get; }
    public static RoutedUICommand RunUnitTestCommand { get; }
    public static RoutedUICommand DisableUnitTestCommand { get; }
    public static RoutedUICommand GenerateUnitTestsCommand { get; }
    public static RoutedUICommand RunDebugDocUnitTestsCommand { get; }

    //Unit test runner context menu
    public static RoutedUICommand ViewUnitTestsCommand { get; }
    /// <summary>
    /// All of these unit-test runner commands are built without gestures. RunAllUnitTestsCommand
    /// and RunAllDocUnitTestsCommand share the caption "Run all unit tests" but remain distinct
    /// objects, and bindings tell them apart only by reference.
    /// </summary>
    public static RoutedUICommand RunModuleUnitTestsCommand { get; }
    public static RoutedUICommand MakeValidUnitTestsCommand { get; }
    public static RoutedUICommand RunAllUnitTestsCommand { get; }
    public static RoutedUICommand RunAllUnitTestsDebugCommand { get; }
    public static RoutedUICommand RunSelectedUnitTestsCommand { get; }
    public static RoutedUICommand CheckHighlightedUnitTestsCommand { get; }
    public static RoutedUICommand UncheckAllUnitTestsCommand { get; }
    public static RoutedUICommand ClearUnitTestsCommand { get; }

    //Execution Details command menu
    public static RoutedUICommand ExecutionDetailsOnOffCommand { get; }
    /// <summary>
    /// These commands use the F5 and F7 gesture family: gestureF5, gestureCtrlF5, gestureAltF5,
    /// gestureF7 and gestureCtrlF7. Their texts read like switch states, for example "Lock ON", but
    /// each is one fixed string on one shared object.
    /// </summary>
    public static RoutedUICommand ExecutionDetailsLockCommand { get; }
    public static RoutedUICommand ClearDetailsCommand { get; }
    public static RoutedUICommand ShowHideAllClausesCommand { get; }
    public static RoutedUICommand ShowHideAllMatchesCommand { get; }
    //Execution Results menu commands
    public static RoutedUICommand ExpandThisResultCommand { get; }
    /// <summary>
    /// GoToDetailsCommand is built with gestureF12, the same gesture as GoToDefinition. Whichever
    /// command has a binding on the focused element's route receives the key press.
    /// </summary>
    public static RoutedUICommand CopyAsUnitTestCommand { get; }
    public static RoutedUICommand GoToDetailsCommand { get; }
    public static RoutedUICommand GoToParentClauseCommand { get; }

    //Find Results commands
    public static RoutedUICommand ExecuteFindCommand { get; }
    /// <summary>
    /// No find-results command has a gesture. Some of their Name strings are shortened forms that
    /// differ from the property names, which does not matter for routing because commands are
    /// matched by reference.
    /// </summary>
    public static RoutedUICommand FindResultsClearCommand { get; }
    public static RoutedUICommand FindResultsNextCommand { get; }
    public static RoutedUICommand FindResultsPrevCommand { get; }
    public static RoutedUICommand FindResultsCheckAllCommand { get; }
    public static RoutedUICommand FindResultsUncheckAllCommand { get; }
    public static RoutedUICommand FindResultsReplaceSelectedCommand { get; }
    public static RoutedUICommand FindResultsReplaceAllCommand { get; }
    public static RoutedUICommand FindResultsReplaceCommand { get; }

    //Reference Search
    public static RoutedUICommand ResumeLastFileCommand { get; }


    /************ 
     * Document commands
     *************/


    //Parameter Explorer
    public static RoutedUICommand AddParameterCommand { get; }
    /// <summary>
    /// Both parameter-explorer commands are built without gestures.
    /// </summary>
    public static RoutedUICommand AddParamCopyCommand { get; }

    //Symbol Editor
    public static RoutedUICommand AddSymbolCommand { get; }
    /// <summary>
    /// The symbol-editor commands have no gestures. ViewModeCommand's caption, "Show connections",
    /// is a single fixed Text shared by every MenuItem that takes its caption from this command.
    /// </summary>
    public static RoutedUICommand AddLineCommand { get; }
    public static RoutedUICommand AddGroupCommand { get; }
    public static RoutedUICommand EditSymbolCommand { get; }
    public static RoutedUICommand ViewModeCommand { get; }

    //Scaling Toolbox
    public static RoutedUICommand EditScalingCommand { get; }
    /// <summary>
    /// The scaling toolbox commands are all gesture-less, so entering, changing and leaving scaling
    /// each depend on a control raising the matching command.
    /// </summary>
    public static RoutedUICommand AddScalingCommand { get; }
    public static RoutedUICommand SetScalingDirection { get; }
    public static RoutedUICommand ExitScalingCommand { get; }

    //Clipboard
    public static RoutedUICommand AddParameterToScalingCommand { get; }
    /// <summary>
    /// DeleteClipboardCommand and ClearClipboardCommand are separate from DeleteCommand and any
    /// clear commands elsewhere. A binding for one never catches the others, even where captions
    /// such as Delete or Clear coincide.
    /// </summary>
    public static RoutedUICommand DeleteClipboardCommand { get; }
    public static RoutedUICommand ClearClipboardCommand { get; }
    public static RoutedUICommand SortClipboardCommand { get; }

    //Type Inference View
    public static RoutedUICommand RefreshTypeInferenceView { get; }
    /// <summary>
    /// Both type-inference view commands are built without gestures.
    /// </summary>
    public static RoutedUICommand ClearTypeInferenceView { get; }

    //Autocomplete window
    public static RoutedUICommand ExpandAutocompleteItemCommand { get; }
    /// <summary>
    /// Only AutocompleteShowCommand has a gesture, gestureAltA. The other autocomplete commands
    /// must be raised by the autocomplete window's own controls or code.
    /// </summary>
    public static RoutedUICommand AutocompleteUpdate { get; }
    public static RoutedUICommand AutocompleteShowSettingsPane { get; }
    public static RoutedUICommand AutocompleteShowCommand { get; }

    /// <summary>
    /// This command has no gesture and its caption reads "Generate execution details", so menus
    /// show that text rather than the property name.
    /// </summary>
    public static RoutedUICommand GenerateErrorDetailsCommand { get; }

    public static RoutedUICommand DragModeCommand { get; }

    /// <summary>
    /// ShowPositioners is bound to gestureF4, while ValidatePositioners has no gesture.
    /// </summary>
    public static RoutedUICommand ShowPositioners { get; }

    public static RoutedUICommand ValidatePositioners { get; }

    /// <summary>
    /// The type initializer runs once, before the first read of any CommandList member, and after
    /// the DefaultScreenLayout initializer. It reads many static gesture members of KeyAssignments,
    /// so if KeyAssignments fails to initialize, this constructor fails too. The runtime then
    /// throws TypeInitializationException here and on every later access to CommandList.
    /// </summary>
    static CommandList()
    {
        // The arguments are, in order, the display Text, the Name, and the owner type, which is
        // always typeof(CommandList). Text is what a MenuItem shows by default, and Name is only a
        // label: bindings never look commands up by it.
        OkCommand = new RoutedUICommand("Ok", "OkCommand", typeof(CommandList));
        YesCommand = new RoutedUICommand("Yes", "YesCommand", typeof(CommandList));
        NoCommand = new RoutedUICommand("No", "NoCommand", typeof(CommandList));
        CancelCommand = new RoutedUICommand("Cancel", "CancelCommand", typeof(CommandList));
        ResetCommand = new RoutedUICommand("Reset", "ResetCommand", typeof(CommandList));

        // Each command gets a freshly built InputGestureCollection filled by a collection
        // initializer. One gesture object from KeyAssignments may therefore sit in several
        // commands' collections while each command keeps its own list, and changing one command's
        // gestures later leaves the others alone.
        CopyCommand = new RoutedUICommand("Copy", "CopyCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlC });
        CutCommand = new RoutedUICommand("Cut", "CutCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlX });
        PasteCommand = new RoutedUICommand("Paste", "PasteCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlV });
        DeleteCommand = new RoutedUICommand("Delete", "DeleteCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureDelete });
        EnterCommand = new RoutedUICommand("Enter", "EnterCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureEnter });
        InsertCommand = new RoutedUICommand("Insert", "InsertCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureInsert });
        // gestureAltInsert is a different gesture from gestureInsert (InsertCommand) and
        // gestureCtrlInsert (CtrlInsertCommand), so these three insert commands can coexist in one
        // binding scope without competing for the same key press.
        InsertImageCommand = new RoutedUICommand("Insert image...", "InsertImageCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureAltInsert });
        SaveImageAsCommand = new RoutedUICommand("Save image as...", "SaveImageAsCommand", typeof(CommandList));
        // CtrlInsertCommand and DocumentInsertSpace, two statements below, both hold
        // KeyAssignments.gestureCtrlInsert. When that gesture is pressed, the command triggered is
        // the one with a CommandBinding on the focused element or its ancestors.
        CtrlInsertCommand = new RoutedUICommand("Ctrl + Insert", "CtrlInsertCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlInsert });
        PropertiesShowCommand = new RoutedUICommand("Properties", "PropertiesShowCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureAltP });
        SetNamespace = new RoutedUICommand("Set namespace...", "SetNamespace", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureAltN });
        DocumentInsertSpace = new RoutedUICommand("Insert space", "DocumentInsertSpace", typeof(CommandList), new InputGestureCollection()
        {KeyAssignments.gestureCtrlInsert });
        DocumentDeleteSpace = new RoutedUICommand("Delete space", "DocumentDeleteSpace", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlDelete });

        SelectItemInDocumentExplorer = new RoutedUICommand("Select in Document Explorer tree", "SelectItemInDocumentExplorer", typeof(CommandList));
        // gestureF12 also appears on GoToDetailsCommand, and gestureF11 is used only here.
        GoToDefinition = new RoutedUICommand("Go to definition...", "GoToDefinition", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureF12 });
        GoToExpression = new RoutedUICommand("Go to expression...", "GoToExpression", typeof(CommandList), new InputGestureCollection()
        {KeyAssignments.gestureF11 });

        // CreateLink and EditLink, two statements below, both receive gestureCtrlL. OpenLink uses
        // gestureShiftEnter, which differs from EnterCommand's gestureEnter, so OpenLink and
        // EnterCommand do not compete for the same press.
        CreateLink = new RoutedUICommand("Create link...", "CreateLink", typeof(CommandList), new InputGestureCollection()
        {KeyAssignments.gestureCtrlL});
        OpenLink = new RoutedUICommand("Open link...", "OpenLink", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftEnter });
        EditLink = new RoutedUICommand("Edit link...", "EditLink", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlL });
        RemoveLink = new RoutedUICommand("Remove link", "RemoveLink", typeof(CommandList));

        FindExpression = new RoutedUICommand("Find...", "FindExpression", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlF });
        ReplaceExpression = new RoutedUICommand("Replace...", "ReplaceExpression", typeof(CommandList),new InputGestureCollection()
        { KeyAssignments.gestureCtrlH });
        DeprecatedUpdate = new RoutedUICommand("Update deprecated...", "DeprecatedUpdate", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlD });

        // The Name "CancelCmd" need not match the property name. Routing compares command objects,
        // so the Name string has no effect on which binding runs.
        Cancel = new RoutedUICommand("Cancel", "CancelCmd", typeof(CommandList));

        CancelDocUnitTestsCommand = new RoutedUICommand("Cancel", "CancelDocUnitTestsCommand", typeof(CommandList));

        UndoCommand = new RoutedUICommand("Undo", "UndoCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlZ });
        RedoCommand = new RoutedUICommand("Redo", "RedoCommand", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlY });
        ZoomOutCommand = new RoutedUICommand("Zoom out", "ZoomOutCommand", typeof(CommandList));
        ZoomInCommand = new RoutedUICommand("Zoom in", "ZoomInCommand", typeof(CommandList));

        // From here to ShowQuickAccessList, the gestures run from gestureShiftF2 to
        // gestureShiftF10, one per tool window, in the same order as the property declarations.
        ShowDocumentExplorer = new RoutedUICommand( "Document Explorer", "ShowDocumentExplorer", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF2});
        ShowSymClipboard = new RoutedUICommand("Clipboard", "ShowSymClipboard", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF3 });
        ShowObjectBrowser = new RoutedUICommand("Object Browser", "ShowObjectBrowser", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF4 });
        ShowExecutionDetails = new RoutedUICommand("Execution Details", "ShowExecutionDetails", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF5 });
        ShowUnitTestRunner = new RoutedUICommand("Unit Test Runner", "ShowUnitTestRunner", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF6});
        ShowErrorList = new RoutedUICommand("Error List", "ShowErrorList", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF7 });
        ShowCommandList = new RoutedUICommand("Command List", "ShowCommandList", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF8 });
        ShowReferenceSearch = new RoutedUICommand("Reference Search", "ShowReferenceSearch", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF9 });
        ShowQuickAccessList = new RoutedUICommand("Quick Access List", "ShowQuickAccessList", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureShiftF10 });
        ShowCommandTesting = new RoutedUICommand("Command Testing", "ShowCommandTesting", typeof(CommandList));

        ShowAboutBox = new RoutedUICommand("About", "ShowAboutBox", typeof(CommandList));
        ShowUsersGuide = new RoutedUICommand("View User's Guide", "ShowUsersGuide", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureF1 });
        SendFeedback = new RoutedUICommand("Send Feedback", "SendFeedback", typeof(CommandList));
        OpenPublicDocument = new RoutedUICommand("Open public document...", "OpenPublicDocument", typeof(CommandList));
        OpenLocalDocument = new RoutedUICommand("Open local document...", "OpenLocalDocument", typeof(CommandList));

        StartWindow = new RoutedUICommand( "Open start window", "StartWindow", typeof(CommandList));

        // New, Open, Save and Print are the only file commands given gestures in this block.
        New = new RoutedUICommand( "New...", "New", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlN });

        Open = new RoutedUICommand("Open...", "Open", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlO });
        Save = new RoutedUICommand("Save", "Save", typeof(CommandList), new InputGestureCollection()
        { KeyAssignments.gestureCtrlS });
        SaveAs = new RoutedUICommand( "Save as...", "SaveAs", typeof(CommandList));
        SaveDocument = new RoutedUICommand("Save document only", "SaveDocument", typeof(CommandList));
        // SaveLibrary and SaveLibraryAs reuse the captions "Save" and "Save as..." from Save and
        // SaveAs. They are separate objects, so a menu showing both relies on its placement to
        // tell users which is which.
        SaveLibrary = new RoutedUICommand("Save", "SaveLibrary", typeof(CommandList));
        SaveLibraryAs = new RoutedUICommand("Save as...", "SaveLibraryAs", typeof(CommandList));
        SaveAll = new RoutedUICommand("Save all", "SaveAll", typeof(CommandList));
        Print = new RoutedUICommand("Print", "Print", typeof(CommandList), new InputGestureCollection() 
        { KeyAssignments.gestureCtrlP });
        Export = new RoutedUICommand("Export module...", "Export", typeof(CommandList));
        CloseDocument = new RoutedUICommand("Close", "CloseDocument", typeof(CommandList));
        ExitCommand = new RoutedUICommand("Exit", "ExitCommand", typeof(CommandList));

        OpenRecentFile = new RoutedUICommand("Open recent file", "OpenRecentFile", typeof(CommandList));
        OpenExampleFile = new RoutedUICommand("Open example file", "OpenExampleFile", typeof(CommandList));
        EditScreenLayouts = new RoutedUICommand("Edit screen layouts", "EditScreenLayouts", typeof(CommandList));
        ApplyScreenLayout = new RoutedUICommand("Apply screen layout", "ApplyScreenLayout", typeof(CommandList));

        CloseAllDocuments = new RoutedUICommand("Close all", "CloseAllDocuments", typeof(CommandList));
        RefreshAllDocuments = new RoutedUICommand("Refresh all", "RefreshAllDocuments", typeof(CommandList));

        // This form omits the parentheses after InputGestureCollection. A collection initializer
        // with or without them calls the same parameterless constructor and then Add for each
        // gesture.
        BuildCode = new RoutedUICommand("Build", "BuildCode", typeof(CommandList),new InputGestureCollection { KeyAssignments.gestureF6 } );
        BuildCodeAll = new RoutedUICommand("Build all", "BuildCodeAll", typeof(CommandList),new InputGestureCollection { KeyAssignments.gestureCtrlF6} );
        BuildCodeCancel = new RoutedUICommand("Cancel build", "BuildCodeCancel", typeof(CommandList));

        SymLocationsCommand = new RoutedUICommand("Location list...", "SymLocationsCommand", typeof(CommandList));

        OptionsCommand = new RoutedUICommand("Options...", "OptionsCommand", typeof(CommandList));
        DocumentOptionsCommand = new RoutedUICommand("Document options...", "DocumentOptionsCommand", typeof(CommandList));

        TestUnhandledException = new RoutedUICommand("Test unhandled exception", "TestUnhandledException", typeof(CommandList));
        TestHandledException = new RoutedUICommand("Test unhandled exception", "TestUnhandledException", typeof(CommandList));

        TestAppRegistration = new RoutedUICommand("Test app registration", "TestAppRegistration", typeof(CommandList));

        // The cache and garbage-collection diagnostics sit on the Alt+F6 and Alt+F7 gestures from
        // KeyAssignments, which none of the other commands here use.
        ClearCache = new RoutedUICommand("Clear cache", "ClearCache", typeof(CommandList),new InputGestureCollection {KeyAssignments.gestureAltF6});
        DisableCache = new RoutedUICommand( "Disable cache", "DisableCache", typeof(CommandList));

        ForceGC = new RoutedUICommand("Force GC", "ForceGC", typeof(CommandList), new InputGestureCollection { KeyAssignments.gestureAltF7 });

        ViewTypeInferencer = new RoutedUICommand("View type inferencer", "ViewTypeInferencer", typeof(CommandList));
        DisplayCounters = new RoutedUICommand("Display counters", "DisplayCounters", typeof(CommandList));
        ClearTimers = new RoutedUICommand("Clear timers", "ClearTimers", typeof(CommandList));
        TypeInferenceLog = new RoutedUICommand("Type inference log", "TypeInferenceLog", typeof(CommandList));
        PerformanceLog = new RoutedUICommand("Performance log", "PerformanceLog", typeof(CommandList));

        // This is the only command here built with gestureCtrlF12.
        SetWindowSize = new RoutedUICommand("Set window size", "SetWindowSize", typeof(CommandList), new InputGestureCollection
        { KeyAssignments.gestureCtrlF12});
        SaveScreenConfig = new RoutedUICommand("Save screen config", "SaveScreenConfig", typeof(CommandList));

        ObjectBrowserQueryCommand = new RoutedUICommand("Object browser query", "ObjectBrowserQueryCommand", typeof(CommandList));
        ObjectBrowserTreeItemDoubleClick = new RoutedUICommand("Object browser doubleclick", "ObjectBrowserTreeItemDoubleClick", typeof(CommandList));

        SelectObject = new RoutedUICommand("Object select", "SelectObject", typeof(CommandList));
        ViewContainer = new RoutedUICommand("View", "ViewContainer", typeof(CommandList));
        RenameMember = new RoutedUICommand("Rename", "RenameMember", typeof(CommandList));
        EditReferences = new RoutedUICommand("Edit references...", "EditReferences", typeof(CommandList));
        AddFolder = new RoutedUICommand("Add folder", "AddFolder", typeof(CommandList));
        AddObjectModule = new RoutedUICommand("Add object module", "AddObjectModule", typeof(CommandList));
        AddUnitTestDoc = new RoutedUICommand("Add unit tests", "AddUnitTestDoc", typeof(CommandList));
        ShowProperties = new RoutedUICommand("Properties", "ShowProperties", typeof(CommandList));
        ViewDocumentModule = new RoutedUICommand("View document module", "ViewDocumentModule", typeof(CommandList));
        AddDocumentModule = new RoutedUICommand("Add document module", "AddDocumentModule", typeof(CommandList));
        EditPluginConfiguration = new RoutedUICommand("Edit plugin configuration", "EditPluginConfiguration", typeof(CommandList));
        RenameObjectCommand = new RoutedUICommand("Rename object", "RenameObjectCommand", typeof(CommandList));
        AddPropertyCommand = new RoutedUICommand("Add property", "AddPropertyCommand", typeof(CommandList));
        // DisableClauseCommand and DisableUnitTestCommand both use gestureF9. A press of that
        // gesture reaches the one whose binding lies on the focused element's route.
        DisableClauseCommand = new RoutedUICommand("Disable clause", "DisableClauseCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureF9 });

        AddRenderingNameCommand = new RoutedUICommand("Add rendering name", "AddRenderingNameCommand", typeof(CommandList));
        AddRenderingFunctionCommand = new RoutedUICommand("Add rendering function", "AddRenderingFunctionCommand", typeof(CommandList));
        RemoveRenderingFunctionCommand = new RoutedUICommand("Remove rendering function", "RemoveRenderingFunctionCommand", typeof(CommandList));
        AddRenderingCommand = new RoutedUICommand("Add rendering", "AddRenderingCommand", typeof(CommandList));
        EditRenderingCommand = new RoutedUICommand("Edit rendering", "EditRenderingCommand", typeof(CommandList));
        EditObjectDescriptionCommand = new RoutedUICommand("Edit description", "EditObjectDescriptionCommand", typeof(CommandList));

        BrowseObjectCommand = new RoutedUICommand("Browse object", "BrowseObjectCommand", typeof(CommandList));

        RunSelectedDocUnitTestsCommand = new RoutedUICommand("Run selected unit tests", "RunSelectedDocUnitTestsCommand", typeof(CommandList));
        RunAllDocUnitTestsCommand = new RoutedUICommand("Run all unit tests", "RunAllDocUnitTestsCommand", typeof(CommandList));
        // gestureF8 is used only by RunUnitTestCommand. DisableUnitTestCommand on the next line
        // shares gestureF9 with DisableClauseCommand.
        RunUnitTestCommand = new RoutedUICommand("Run unit test", "RunUnitTestCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureF8 });
        DisableUnitTestCommand = new RoutedUICommand("Disable unit test", "DisableUnitTestCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureF9 });

        GenerateUnitTestsCommand = new RoutedUICommand("Generate unit tests...", "GenerateUnitTestsCommand", typeof(CommandList));
        RunDebugDocUnitTestsCommand = new RoutedUICommand("Run unit test (debug)", "RunDebugDocUnitTestsCommand", typeof(CommandList));
        ViewUnitTestsCommand = new RoutedUICommand("View unit tests", "ViewUnitTestsCommand", typeof(CommandList));
        RunModuleUnitTestsCommand = new RoutedUICommand("Run unit tests", "RunModuleUnitTestsCommand", typeof(CommandList));
        MakeValidUnitTestsCommand = new RoutedUICommand("Set all unit tests passing", "MakeValidUnitTestsCommand", typeof(CommandList));
        RunAllUnitTestsCommand = new RoutedUICommand("Run all unit tests", "RunAllUnitTestsCommand", typeof(CommandList));
        RunAllUnitTestsDebugCommand = new RoutedUICommand("Run all (debug)", "RunAllUnitTestsDebugCommand", typeof(CommandList));
        RunSelectedUnitTestsCommand = new RoutedUICommand("Run selected unit tests", "RunSelectedUnitTestsCommand", typeof(CommandList));
        CheckHighlightedUnitTestsCommand = new RoutedUICommand("Check highlighted", "CheckHighlightedUnitTestsCommand", typeof(CommandList));
        UncheckAllUnitTestsCommand = new RoutedUICommand("Uncheck all", "UncheckAllUnitTestsCommand", typeof(CommandList));
        ClearUnitTestsCommand = new RoutedUICommand("Clear", "ClearUnitTestsCommand", typeof(CommandList));

        // Every MenuItem that takes its caption from this shared object shows "Execution details
        // ON". Assigning a new Text to the command would change that caption everywhere the
        // command is shown, not just in one menu.
        ExecutionDetailsOnOffCommand = new RoutedUICommand("Execution details ON", "ExecutionDetailsOnOffCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureF5 });
        ExecutionDetailsLockCommand = new RoutedUICommand("Lock ON", "ExecutionDetailsLockCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureCtrlF5 });
        ClearDetailsCommand = new RoutedUICommand("Clear", "ClearDetailsCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureAltF5 });
        ShowHideAllClausesCommand = new RoutedUICommand("Show all clauses", "ShowHideAllClausesCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureF7 });
        ShowHideAllMatchesCommand = new RoutedUICommand("Show all matches", "ShowHideAllMatchesCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureCtrlF7 });
        ExpandThisResultCommand = new RoutedUICommand("Expand this result", "ExpandThisResultCommand", typeof(CommandList));
        CopyAsUnitTestCommand = new RoutedUICommand("Copy as unit test", "CopyAsUnitTestCommand", typeof(CommandList));
        // The caption "Go to function" differs from the property name. The gestureF12 gesture here
        // is the same object given to GoToDefinition.
        GoToDetailsCommand = new RoutedUICommand("Go to function", "GoToDetailsCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureF12 });
        GoToParentClauseCommand = new RoutedUICommand("Go to parent clause", "GoToParentClauseCommand", typeof(CommandList));

        // The Name "FindCommand" is a different string from the property name ExecuteFindCommand.
        // As with every command here, bindings match the object itself, not this string.
        ExecuteFindCommand = new RoutedUICommand("Find", "FindCommand", typeof(CommandList));
        FindResultsClearCommand = new RoutedUICommand("Clear", "FindResultsClearCommand", typeof(CommandList));
        FindResultsNextCommand = new RoutedUICommand("Next", "FindResultsNextCommand", typeof(CommandList));
        FindResultsPrevCommand = new RoutedUICommand("Prev", "FindResultsPrevCommand", typeof(CommandList));
        FindResultsCheckAllCommand = new RoutedUICommand("Check all", "FindResultsCheckAllCommand", typeof(CommandList));
        FindResultsUncheckAllCommand = new RoutedUICommand("Uncheck all", "FindResultsUncheckAllCommand", typeof(CommandList));
        FindResultsReplaceSelectedCommand = new RoutedUICommand("Replace selected", "FRReplaceSelectedCommand", typeof(CommandList));
        FindResultsReplaceAllCommand = new RoutedUICommand("Replace all", "FRReplaceAllCommand", typeof(CommandList));
        FindResultsReplaceCommand = new RoutedUICommand("Replace", "FRReplaceCommand", typeof(CommandList));

        ResumeLastFileCommand = new RoutedUICommand("Search", "ResumeListFileCommand", typeof(CommandList));

        AddParameterCommand = new RoutedUICommand("Add parameter", "AddParameterCommand", typeof(CommandList));
        AddParamCopyCommand = new RoutedUICommand("Add copy", "AddParamCopyCommand", typeof(CommandList));

        AddSymbolCommand = new RoutedUICommand("Add symbol", "AddSymbolCommand", typeof(CommandList));
        AddLineCommand = new RoutedUICommand("Add line", "AddLineCommand", typeof(CommandList));
        AddGroupCommand = new RoutedUICommand("Add group", "AddGroupCommand", typeof(CommandList));
        EditSymbolCommand = new RoutedUICommand("Edit symbol", "EditSymbolCommand", typeof(CommandList));
        ViewModeCommand = new RoutedUICommand("Show connections", "ViewModeCommand", typeof(CommandList));

        EditScalingCommand = new RoutedUICommand("Edit scaling", "EditScalingCommand", typeof(CommandList));
        AddScalingCommand = new RoutedUICommand("Add scaling", "AddScalingCommand", typeof(CommandList));
        SetScalingDirection = new RoutedUICommand("Set scaling direction", "SetScalingDirection", typeof(CommandList));
        ExitScalingCommand = new RoutedUICommand("Exit scaling", "ExitScalingCommand", typeof(CommandList));

        AddParameterToScalingCommand = new RoutedUICommand("Add to scaling", "AddParameterToScalingCommand", typeof(CommandList));
        DeleteClipboardCommand = new RoutedUICommand("Delete", "DeleteClipboardCommand", typeof(CommandList));
        ClearClipboardCommand = new RoutedUICommand("Clear", "ClearClipboardCommand", typeof(CommandList));
        SortClipboardCommand = new RoutedUICommand("Sort", "SortClipboardCommand", typeof(CommandList));

        RefreshTypeInferenceView = new RoutedUICommand("Refresh type inferencer", "RefreshTypeInferenceView", typeof(CommandList));
        ClearTypeInferenceView = new RoutedUICommand("Clear type inferencer", "ClearTypeInferenceView", typeof(CommandList));

        ExpandAutocompleteItemCommand = new RoutedUICommand("Expand autocomplete", "ExpandAutocompleteItemCommand", typeof(CommandList));
        AutocompleteUpdate = new RoutedUICommand("Autocomplete udpate", "AutocompleteUpdate", typeof(CommandList));
        AutocompleteShowSettingsPane = new RoutedUICommand("Settings pane visibility", "AutocompleteShowSettingsPane", typeof(CommandList));
        // The Name "AutoCompleteShowCommand" differs in capitalisation from the property name,
        // which has no effect on routing. gestureAltA is given to no other command here.
        AutocompleteShowCommand = new RoutedUICommand( "Show autocomplete", "AutoCompleteShowCommand", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureAltA});

        GenerateErrorDetailsCommand = new RoutedUICommand("Generate execution details", "GenerateErrorDetailsCommand", typeof(CommandList));

        DragModeCommand = new RoutedUICommand("Drag mode", "DragModeCommand", typeof(CommandList));

        // gestureF4 is used only by this command.
        ShowPositioners = new RoutedUICommand("Show positioners", "ShowPositioners", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureF4 });
        // The extra parentheses around the new expression change nothing: this assignment, like
        // the others, creates one command that the property then holds for the rest of the
        // process.
        ValidatePositioners = (new RoutedUICommand("Validate positioners", "ValidatePositioners", typeof(CommandList)));
    }
}
