/*
 * Declares the application's shared routed UI commands as static get-only properties, each built
 * once during CommandList's static initialization and then reused by every control, menu and
 * binding that refers to it. Each command pairs a display Text, which a MenuItem without its own
 * Header shows, with a Name and typeof(CommandList) as owner type; many also take a key gesture
 * from KeyAssignments. The commands hold no behavior: a key press or a control's Command setting
 * raises one, and it runs only where a CommandBinding on the routed path from the focused element
 * handles it. Commands are told apart by instance, not by Text or Name, so entries that share a
 * label or a gesture can still reach different handlers.
 */
using System.Windows;
using System.Windows.Input;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    /// <summary>
    /// Shared commands
    /// </summary>
    /// <remarks>
    /// <para>
    /// Command use is described here: https://www.codeproject.com/Articles/690709/Command-Management-in-WPF-for-Beginners
    /// </para>
    /// <para>
    /// Gold standard approach to hooking up commands to buttons: https://stackoverflow.com/posts/45869607/revisions
    /// </para>
    /// </remarks>
    public static class CommandList
    {
        // General
        public static RoutedUICommand OkCommand { get; } = new RoutedUICommand("Ok", "OkCommand", typeof(CommandList));
        /// <summary>
        /// YesCommand, NoCommand and CancelCommand pass no gesture collection, so they are raised
        /// only by a control whose Command is set to them or by code that calls Execute on them.
        /// </summary>
        public static RoutedUICommand YesCommand { get; } = new RoutedUICommand("Yes", "YesCommand", typeof(CommandList));
        /// <summary>
        /// RoutedCommand matching is by object identity, so a CommandBinding for YesCommand never
        /// handles NoCommand, even though both are built from the same constructor overload with
        /// only the strings changed.
        /// </summary>
        public static RoutedUICommand NoCommand { get; } = new RoutedUICommand("No", "NoCommand", typeof(CommandList));
        /// <summary>
        /// CancelCommand and the later Cancel property both display "Cancel" but are separate
        /// instances, with Names "CancelCommand" and "CancelCmd"; CancelDocUnitTestsCommand is a
        /// third "Cancel". A handler bound to one of them does not see the others.
        /// </summary>
        public static RoutedUICommand CancelCommand { get; } = new RoutedUICommand("Cancel", "CancelCommand", typeof(CommandList));

        // Copy/cut/paste
        public static RoutedUICommand CopyCommand { get; } = new RoutedUICommand("Copy", "CopyCommand", typeof(CommandList),
            new InputGestureCollection() {KeyAssignments.gestureCtrlC});

        /// <summary>
        /// These clipboard commands are new instances, not WPF's ApplicationCommands.Cut, Copy or
        /// Paste, so bindings written for the built-in commands do not handle them. Their gestures
        /// are read from KeyAssignments during static initialization; InputGestureCollection
        /// rejects a null gesture, so a null field there would make the whole CommandList type fail
        /// to initialize.
        /// </summary>
        public static RoutedUICommand CutCommand { get; } = new RoutedUICommand("Cut", "CutCommand", typeof(CommandList),
            new InputGestureCollection() {KeyAssignments.gestureCtrlX});

        /// <summary>
        /// Ctrl+V raises PasteCommand only where some element on the focus route has a
        /// CommandBinding for it; WPF's CommandManager matches the key press against the
        /// InputGestures of the commands bound along that route.
        /// </summary>
        public static RoutedUICommand PasteCommand { get; } = new RoutedUICommand("Paste", "PasteCommand", typeof(CommandList),
            new InputGestureCollection() {KeyAssignments.gestureCtrlV});

        // Delete
        public static RoutedUICommand DeleteCommand { get; } = new RoutedUICommand("Delete", "DeleteCommand", typeof(CommandList),
            new InputGestureCollection() {KeyAssignments.gestureDelete});

        // Menu ctrl+enter
        public static RoutedUICommand EnterCommand { get; } = new RoutedUICommand("Enter", "EnterCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureEnter });

        // Menu insert
        public static RoutedUICommand InsertCommand { get; } = new RoutedUICommand("Insert", "InsertCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureInsert });

        // Insert image
        public static RoutedUICommand InsertImageCommand { get; } = new RoutedUICommand("Insert image...", "InsertImageCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureAltInsert });

        // Save image as..
        public static RoutedUICommand SaveImageAsCommand { get; } = new RoutedUICommand("Save image as...", "SaveImageAsCommand", typeof(CommandList));

        // Ctrl+Insert
        public static RoutedUICommand CtrlInsertCommand { get; } = new RoutedUICommand("Ctrl + Insert", "CtrlInsertCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlInsert });

        // Properties
        public static RoutedUICommand PropertiesShowCommand { get; } = new RoutedUICommand("Properties", "PropertiesShowCommand", typeof(CommandList),
            new InputGestureCollection() {KeyAssignments.gestureAltP});

        // Set namespace
        public static RoutedUICommand SetNamespace { get; } = new RoutedUICommand("Set namespace...", "SetNamespace", typeof(CommandList),
            new InputGestureCollection() {KeyAssignments.gestureAltN});

        // Insert space
        public static RoutedUICommand DocumentInsertSpace { get; } = new RoutedUICommand("Insert space", "DocumentInsertSpace", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlInsert });

        // Ctrl+Del
        public static RoutedUICommand DocumentDeleteSpace { get; } = new RoutedUICommand("Delete space", "DocumentDeleteSpace", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlDelete });

        // Select item in document explorer tree
        public static RoutedUICommand SelectItemInDocumentExplorer { get; } = new RoutedUICommand("Select in Document Explorer tree", "SelectItemInDocumentExplorer", typeof(CommandList));

        // All commands
        public static RoutedUICommand AllCommands { get; } = new RoutedUICommand("Commands...", "AllCommands", typeof(CommandList));

        // Go to definition
        public static RoutedUICommand GoToDefinition { get; } = new RoutedUICommand("Go to definition...", "GoToDefinition", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureF12 });

        // Go to expression
        public static RoutedUICommand GoToExpression { get; } = new RoutedUICommand("Go to expression...", "GoToExpression", typeof(CommandList),
            new InputGestureCollection() {KeyAssignments.gestureF11});

        // Open link
        public static RoutedUICommand OpenLink { get; } = new RoutedUICommand("Open link...", "OpenLink", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureShiftEnter });

        // Find/replace
        public static RoutedUICommand FindExpression { get; } = new RoutedUICommand("Find...", "FindExpression", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureCtrlF });

        /// <summary>
        /// ReplaceExpression takes Ctrl+H and FindExpression above takes Ctrl+F; as separate
        /// commands, each needs its own binding.
        /// </summary>
        public static RoutedUICommand ReplaceExpression { get; } = new RoutedUICommand("Replace...", "ReplaceExpression", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlH });

        // Update deprecated
        public static RoutedUICommand DeprecatedUpdate { get; } = new RoutedUICommand("Update deprecated...", "DeprecatedUpdate", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureCtrlD });

        /// <summary>
        /// The second constructor argument becomes the command's Name, here "CancelCmd", which
        /// differs from the property name; anything that looks commands up by Name must use that
        /// string.
        /// </summary>
        public static RoutedUICommand Cancel { get; } = new RoutedUICommand("Cancel", "CancelCmd", typeof(CommandList));

        // Cancel doc unit tests
        public static RoutedUICommand CancelDocUnitTestsCommand { get; } = new RoutedUICommand("Cancel", "CancelDocUnitTestsCommand", typeof(CommandList));

        // Global event log
        public static RoutedUICommand UndoCommand { get; } = new RoutedUICommand("Undo", "UndoCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlZ });
        /// <summary>
        /// UndoCommand and RedoCommand use Ctrl+Z and Ctrl+Y; like the clipboard group, they are
        /// separate from ApplicationCommands.Undo and Redo.
        /// </summary>
        public static RoutedUICommand RedoCommand { get; } = new RoutedUICommand("Redo", "RedoCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlY });

        // View commands
        public static RoutedUICommand ShowDocumentExplorer { get; } = new RoutedUICommand("Document Explorer", "ShowDocumentExplorer", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF2 });
        /// <summary>
        /// The view commands take Shift+F2 through Shift+F9 in order: Document Explorer, Clipboard,
        /// Object Browser, Execution Details, Unit Test Runner, Error List, Command List and
        /// Reference Search.
        /// </summary>
        public static RoutedUICommand ShowSymClipboard { get; } = new RoutedUICommand("Clipboard", "ShowSymClipboard", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF3 });
        /// <summary>
        /// Shift+F4 goes to the Object Browser, while plain F4 belongs to ShowPositioners further
        /// down, so the modifier alone separates the two.
        /// </summary>
        public static RoutedUICommand ShowObjectBrowser { get; } = new RoutedUICommand("Object Browser", "ShowObjectBrowser", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF4 });
        /// <summary>
        /// Shift+F5 is distinct from F5, Ctrl+F5 and Alt+F5, which the execution details group uses
        /// for its on/off, lock and clear commands.
        /// </summary>
        public static RoutedUICommand ShowExecutionDetails { get; } = new RoutedUICommand("Execution Details", "ShowExecutionDetails", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF5 });
        /// <summary>
        /// Shift+F6 sits beside F6, Ctrl+F6 and Alt+F6, which go to BuildCode, BuildCodeAll and
        /// ClearCache.
        /// </summary>
        public static RoutedUICommand ShowUnitTestRunner { get; } = new RoutedUICommand("Unit Test Runner", "ShowUnitTestRunner", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF6 });
        /// <summary>
        /// Shift+F7 here; plain F7 and Ctrl+F7 toggle clause and match display in the execution
        /// details group.
        /// </summary>
        public static RoutedUICommand ShowErrorList { get; } = new RoutedUICommand("Error List", "ShowErrorList", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF7 });
        /// <summary>
        /// Shift+F8 here; plain F8 runs RunUnitTestCommand in the unit test runner group.
        /// </summary>
        public static RoutedUICommand ShowCommandList { get; } = new RoutedUICommand("Command List", "ShowCommandList", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF8 });
        /// <summary>
        /// Shift+F9 here, while plain F9 is listed by both DisableClauseCommand and
        /// DisableUnitTestCommand.
        /// </summary>
        public static RoutedUICommand ShowReferenceSearch { get; } = new RoutedUICommand("Reference Search", "ShowReferenceSearch", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureShiftF9 });
        /// <summary>
        /// ShowCommandTesting is the only view command without a gesture, so it is reachable only
        /// from a control or code.
        /// </summary>
        public static RoutedUICommand ShowCommandTesting { get; } = new RoutedUICommand("Command Testing", "ShowCommandTesting", typeof(CommandList));

        // Help menu commands
        public static RoutedUICommand ShowAboutBox { get; } = new RoutedUICommand("About", "ShowAboutBox", typeof(CommandList));
        /// <summary>
        /// F1 opens the user's guide; ShowAboutBox and SendFeedback have no gestures.
        /// </summary>
        public static RoutedUICommand ShowUsersGuide { get; } = new RoutedUICommand("View User's Guide", "ShowUsersGuide", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureF1 });
        public static RoutedUICommand SendFeedback { get; } = new RoutedUICommand("Send Feedback", "SendFeedback", typeof(CommandList));

        // File menu commands
        public static RoutedUICommand OpenPublicDocument { get; } = new RoutedUICommand("Open public document...", "OpenPublicDocument", typeof(CommandList));
        /// <summary>
        /// OpenPublicDocument, OpenLocalDocument and StartWindow have no gestures; in the file
        /// group only New, Open, Save and Print carry one.
        /// </summary>
        public static RoutedUICommand OpenLocalDocument { get; } = new RoutedUICommand("Open local document...", "OpenLocalDocument", typeof(CommandList));
        public static RoutedUICommand StartWindow { get; } = new RoutedUICommand("Open start window", "StartWindow", typeof(CommandList));
        /// <summary>
        /// New, Open, Save and Print pass their gesture collections on the same line; the
        /// constructor overload is the same four-argument one used by the wrapped declarations.
        /// </summary>
        public static RoutedUICommand New { get; } = new RoutedUICommand("New...", "New", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureCtrlN });
        public static RoutedUICommand Open { get; } = new RoutedUICommand("Open...", "Open", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureCtrlO });
        /// <summary>
        /// Save holds Ctrl+S; SaveLibrary below shows the same Text "Save" with no gesture, so
        /// pressing Ctrl+S never raises SaveLibrary.
        /// </summary>
        public static RoutedUICommand Save { get; } = new RoutedUICommand("Save", "Save", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureCtrlS });
        /// <summary>
        /// SaveAs and SaveLibraryAs both display "Save as..." and differ only in instance and Name.
        /// </summary>
        public static RoutedUICommand SaveAs { get; } = new RoutedUICommand("Save as...", "SaveAs", typeof(CommandList));
        /// <summary>
        /// "Save document only" is what a MenuItem bound to SaveDocument shows when it has no
        /// Header of its own.
        /// </summary>
        public static RoutedUICommand SaveDocument { get; } = new RoutedUICommand("Save document only", "SaveDocument", typeof(CommandList));
        public static RoutedUICommand SaveLibrary { get; } = new RoutedUICommand("Save", "SaveLibrary", typeof(CommandList));
        public static RoutedUICommand SaveLibraryAs { get; } = new RoutedUICommand("Save as...", "SaveLibraryAs", typeof(CommandList));
        public static RoutedUICommand SaveAll { get; } = new RoutedUICommand("Save all", "SaveAll", typeof(CommandList));
        public static RoutedUICommand Print { get; } = new RoutedUICommand("Print", "Print", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureCtrlP });
        /// <summary>
        /// Export's Name is "Export" while its Text reads "Export module...".
        /// </summary>
        public static RoutedUICommand Export { get; } = new RoutedUICommand("Export module...", "Export", typeof(CommandList));
        /// <summary>
        /// CloseDocument and CloseAllDocuments are separate commands; binding a handler to one does
        /// not make the other executable.
        /// </summary>
        public static RoutedUICommand CloseDocument { get; } = new RoutedUICommand("Close", "CloseDocument", typeof(CommandList));
        public static RoutedUICommand ExitCommand { get; } = new RoutedUICommand("Exit", "ExitCommand", typeof(CommandList));
        /// <summary>
        /// The command object carries no file of its own; whatever picks the file must reach the
        /// handler separately, for example as the parameter that routed execution passes along.
        /// </summary>
        public static RoutedUICommand OpenRecentFile { get; } = new RoutedUICommand("Open recent file", "OpenRecentFile", typeof(CommandList));
        public static RoutedUICommand OpenExampleFile { get; } = new RoutedUICommand("Open example file", "OpenExampleFile", typeof(CommandList));
        /// <summary>
        /// DefaultScreenLayout and the later SaveScreenConfig are independent commands, neither
        /// with a gesture.
        /// </summary>
        public static RoutedUICommand DefaultScreenLayout { get; } = new RoutedUICommand("Default screen layout", "DefaultScreenLayout", typeof(CommandList));
        public static RoutedUICommand CloseAllDocuments { get; } = new RoutedUICommand("Close all", "CloseAllDocuments", typeof(CommandList));
        public static RoutedUICommand RefreshAllDocuments { get; } = new RoutedUICommand("Refresh all", "RefreshAllDocuments", typeof(CommandList));

        // Menu commands (build commands)
        public static RoutedUICommand BuildCode { get; } = new RoutedUICommand("Build", "BuildCode", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureF6 });
        /// <summary>
        /// BuildCodeAll adds Ctrl to BuildCode's F6; with Alt+F6 on ClearCache and Shift+F6 on the
        /// unit test runner, the F6 key serves four commands told apart by modifier.
        /// </summary>
        public static RoutedUICommand BuildCodeAll { get; } = new RoutedUICommand("Build all", "BuildCodeAll", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureCtrlF6 });
        /// <summary>
        /// BuildCodeCancel has no gesture and is separate from both Cancel commands above, so a
        /// binding for either of those does not cancel a build.
        /// </summary>
        public static RoutedUICommand BuildCodeCancel { get; } = new RoutedUICommand("Cancel build", "BuildCodeCancel", typeof(CommandList));

        // Menu commands (other)
        public static RoutedUICommand SymLocationsCommand { get; } = new RoutedUICommand("Location list...", "SymLocationsCommand", typeof(CommandList));
        /// <summary>
        /// OptionsCommand and DocumentOptionsCommand are distinct instances, so application-wide
        /// and per-document options need separate bindings.
        /// </summary>
        public static RoutedUICommand OptionsCommand { get; } = new RoutedUICommand("Options...", "OptionsCommand", typeof(CommandList));
        public static RoutedUICommand DocumentOptionsCommand { get; } = new RoutedUICommand("Document options...", "DocumentOptionsCommand", typeof(CommandList));

        // Internal use
        public static RoutedUICommand TestUnhandledException { get; } = new RoutedUICommand("Test unhandled exception", "TestUnhandledException", typeof(CommandList));
        public static RoutedUICommand TestHandledException { get; } = new RoutedUICommand("Test unhandled exception", "TestUnhandledException", typeof(CommandList));
        /// <summary>
        /// In the internal-use group only ClearCache carries a gesture; the rest are raised solely
        /// by controls or code that name them.
        /// </summary>
        public static RoutedUICommand TestAppRegistration { get; } = new RoutedUICommand("Test app registration", "TestAppRegistration", typeof(CommandList));
        /// <summary>
        /// ClearCache takes Alt+F6, written inline on the same line as its declaration.
        /// </summary>
        public static RoutedUICommand ClearCache { get; } = new RoutedUICommand("Clear cache", "ClearCache", typeof(CommandList), new InputGestureCollection() { KeyAssignments.gestureAltF6 });
        /// <summary>
        /// DisableCache carries no on/off state; the command object only raises CanExecute and
        /// Executed on its route, so any toggling lives in its handler.
        /// </summary>
        public static RoutedUICommand DisableCache { get; } = new RoutedUICommand("Disable cache", "DisableCache", typeof(CommandList));
        public static RoutedUICommand ForceGC { get; } = new RoutedUICommand("Force GC", "ForceGC", typeof(CommandList));
        /// <summary>
        /// ViewTypeInferencer is separate from RefreshTypeInferenceView and ClearTypeInferenceView
        /// further down.
        /// </summary>
        public static RoutedUICommand ViewTypeInferencer { get; } = new RoutedUICommand("View type inferencer", "ViewTypeInferencer", typeof(CommandList));
        public static RoutedUICommand DisplayCounters { get; } = new RoutedUICommand("Display counters", "DisplayCounters", typeof(CommandList));
        public static RoutedUICommand ClearTimers { get; } = new RoutedUICommand("Clear timers", "ClearTimers", typeof(CommandList));
        public static RoutedUICommand TypeInferenceLog { get; } = new RoutedUICommand("Type inference log", "TypeInferenceLog", typeof(CommandList));
        public static RoutedUICommand PerformanceLog { get; } = new RoutedUICommand("Performance log", "PerformanceLog", typeof(CommandList));

        // Window size command
        public static RoutedUICommand SetWindowSize { get; } = new RoutedUICommand("Set window size", "SetWindowSize", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlF12 });

        // Screen config commands
        public static RoutedUICommand SaveScreenConfig { get; } = new RoutedUICommand("Save screen config", "SaveScreenConfig", typeof(CommandList));

        // Object browser
        public static RoutedUICommand ObjectBrowserQueryCommand { get; } = new RoutedUICommand("Object browser query", "ObjectBrowserQueryCommand", typeof(CommandList));
        /// <summary>
        /// The object browser commands have no gestures; they are raised only by controls or code
        /// that name them.
        /// </summary>
        public static RoutedUICommand ObjectBrowserTreeItemDoubleClick { get; } = new RoutedUICommand("Object browser doubleclick", "ObjectBrowserTreeItemDoubleClick", typeof(CommandList));
        public static RoutedUICommand SelectObject { get; } = new RoutedUICommand("Object select", "SelectObject", typeof(CommandList));
        public static RoutedUICommand ViewContainer { get; } = new RoutedUICommand("View", "ViewContainer", typeof(CommandList));
        /// <summary>
        /// RenameMember here and RenameObjectCommand in the command list group are separate
        /// instances, each needing its own binding.
        /// </summary>
        public static RoutedUICommand RenameMember { get; } = new RoutedUICommand("Rename", "RenameMember", typeof(CommandList));
        public static RoutedUICommand EditReferences { get; } = new RoutedUICommand("Edit references...", "EditReferences", typeof(CommandList));

        // Document explorer
        public static RoutedUICommand AddFolder { get; } = new RoutedUICommand("Add folder", "AddFolder", typeof(CommandList));
        /// <summary>
        /// None of the document explorer commands carries a gesture.
        /// </summary>
        public static RoutedUICommand AddObjectModule { get; } = new RoutedUICommand("Add object module", "AddObjectModule", typeof(CommandList));
        public static RoutedUICommand AddUnitTestDoc { get; } = new RoutedUICommand("Add unit tests", "AddUnitTestDoc", typeof(CommandList));
        /// <summary>
        /// ShowProperties shows the same Text "Properties" as PropertiesShowCommand, but only
        /// PropertiesShowCommand has Alt+P.
        /// </summary>
        public static RoutedUICommand ShowProperties { get; } = new RoutedUICommand("Properties", "ShowProperties", typeof(CommandList));
        public static RoutedUICommand ViewDocumentModule { get; } = new RoutedUICommand("View document module", "ViewDocumentModule", typeof(CommandList));
        /// <summary>
        /// AddDocumentModule and ViewDocumentModule are separate commands despite their related
        /// labels.
        /// </summary>
        public static RoutedUICommand AddDocumentModule { get; } = new RoutedUICommand("Add document module", "AddDocumentModule", typeof(CommandList));

        // Command list
        public static RoutedUICommand RenameObjectCommand { get; } = new RoutedUICommand("Rename object", "RenameObjectCommand", typeof(CommandList));
        public static RoutedUICommand AddPropertyCommand { get; } = new RoutedUICommand("Add property", "AddPropertyCommand", typeof(CommandList));
        /// <summary>
        /// DisableClauseCommand and DisableUnitTestCommand both list F9; when both are bound, the
        /// key raises whichever bound command CommandManager reaches first while walking out from
        /// the focused element.
        /// </summary>
        public static RoutedUICommand DisableClauseCommand { get; } = new RoutedUICommand("Disable clause", "DisableClauseCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureF9 });
        /// <summary>
        /// The rendering commands for adding a name, adding or removing a function, adding and
        /// editing have no gestures.
        /// </summary>
        public static RoutedUICommand AddRenderingNameCommand { get; } = new RoutedUICommand("Add rendering name", "AddRenderingNameCommand", typeof(CommandList));
        public static RoutedUICommand AddRenderingFunctionCommand { get; } = new RoutedUICommand("Add rendering function", "AddRenderingFunctionCommand", typeof(CommandList));
        public static RoutedUICommand RemoveRenderingFunctionCommand { get; } = new RoutedUICommand("Remove rendering function", "RemoveRenderingFunctionCommand", typeof(CommandList));
        public static RoutedUICommand AddRenderingCommand { get; } = new RoutedUICommand("Add rendering", "AddRenderingCommand", typeof(CommandList));
        public static RoutedUICommand EditRenderingCommand { get; } = new RoutedUICommand("Edit rendering", "EditRenderingCommand", typeof(CommandList));
        /// <summary>
        /// EditObjectDescriptionCommand displays "Edit description", shorter than its Name.
        /// </summary>
        public static RoutedUICommand EditObjectDescriptionCommand { get; } = new RoutedUICommand("Edit description", "EditObjectDescriptionCommand", typeof(CommandList));

        // Reference search
        public static RoutedUICommand BrowseObjectCommand { get; } = new RoutedUICommand("Browse object", "BrowseObjectCommand", typeof(CommandList));

        // Unit test runner
        public static RoutedUICommand RunSelectedDocUnitTestsCommand { get; } = new RoutedUICommand("Run selected unit tests", "RunSelectedDocUnitTestsCommand", typeof(CommandList));
        /// <summary>
        /// RunAllDocUnitTestsCommand and RunAllUnitTestsCommand both display "Run all unit tests",
        /// just as RunSelectedDocUnitTestsCommand and RunSelectedUnitTestsCommand both display "Run
        /// selected unit tests"; each pair is two instances, so menus with the same label may reach
        /// different handlers.
        /// </summary>
        public static RoutedUICommand RunAllDocUnitTestsCommand { get; } = new RoutedUICommand("Run all unit tests", "RunAllDocUnitTestsCommand", typeof(CommandList));
        /// <summary>
        /// F8 here; Shift+F8 is taken by ShowCommandList.
        /// </summary>
        public static RoutedUICommand RunUnitTestCommand { get; } = new RoutedUICommand("Run unit test", "RunUnitTestCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureF8 });
        /// <summary>
        /// F9 here repeats DisableClauseCommand's gesture, so which one a key press raises depends
        /// on where focus sits.
        /// </summary>
        public static RoutedUICommand DisableUnitTestCommand { get; } = new RoutedUICommand("Disable unit test", "DisableUnitTestCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureF9 });
        public static RoutedUICommand GenerateUnitTestsCommand { get; } = new RoutedUICommand("Generate unit tests...", "GenerateUnitTestsCommand", typeof(CommandList));
        /// <summary>
        /// RunDebugDocUnitTestsCommand and RunAllUnitTestsDebugCommand are separate debug commands,
        /// neither with a gesture.
        /// </summary>
        public static RoutedUICommand RunDebugDocUnitTestsCommand { get; } = new RoutedUICommand("Run unit test (debug)", "RunDebugDocUnitTestsCommand", typeof(CommandList));
        public static RoutedUICommand ViewUnitTestsCommand { get; } = new RoutedUICommand("View unit tests", "ViewUnitTestsCommand", typeof(CommandList));
        public static RoutedUICommand RunModuleUnitTestsCommand { get; } = new RoutedUICommand("Run unit tests", "RunModuleUnitTestsCommand", typeof(CommandList));
        /// <summary>
        /// MakeValidUnitTestsCommand displays "Set all unit tests passing", worded differently from
        /// its Name.
        /// </summary>
        public static RoutedUICommand MakeValidUnitTestsCommand { get; } = new RoutedUICommand("Set all unit tests passing", "MakeValidUnitTestsCommand", typeof(CommandList));
        public static RoutedUICommand RunAllUnitTestsCommand { get; } = new RoutedUICommand("Run all unit tests", "RunAllUnitTestsCommand", typeof(CommandList));
        public static RoutedUICommand RunAllUnitTestsDebugCommand { get; } = new RoutedUICommand("Run all (debug)", "RunAllUnitTestsDebugCommand", typeof(CommandList));
        public static RoutedUICommand RunSelectedUnitTestsCommand { get; } = new RoutedUICommand("Run selected unit tests", "RunSelectedUnitTestsCommand", typeof(CommandList));
        /// <summary>
        /// CheckHighlightedUnitTestsCommand and UncheckAllUnitTestsCommand are distinct from
        /// FindResultsCheckAllCommand and FindResultsUncheckAllCommand, though the uncheck pair
        /// shares the Text "Uncheck all".
        /// </summary>
        public static RoutedUICommand CheckHighlightedUnitTestsCommand { get; } = new RoutedUICommand("Check highlighted", "CheckHighlightedUnitTestsCommand", typeof(CommandList));
        public static RoutedUICommand UncheckAllUnitTestsCommand { get; } = new RoutedUICommand("Uncheck all", "UncheckAllUnitTestsCommand", typeof(CommandList));
        /// <summary>
        /// ClearUnitTestsCommand, ClearDetailsCommand, FindResultsClearCommand and
        /// ClearClipboardCommand all display "Clear" but are four separate instances.
        /// </summary>
        public static RoutedUICommand ClearUnitTestsCommand { get; } = new RoutedUICommand("Clear", "ClearUnitTestsCommand", typeof(CommandList));

        // Execution details
        public static RoutedUICommand ExecutionDetailsOnOffCommand { get; } = new RoutedUICommand("Execution details ON", "ExecutionDetailsOnOffCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureF5 });
        /// <summary>
        /// Text is fixed here as "Lock ON", as it is "Execution details ON" for
        /// ExecutionDetailsOnOffCommand; the command objects hold no toggle state.
        /// </summary>
        public static RoutedUICommand ExecutionDetailsLockCommand { get; } = new RoutedUICommand("Lock ON", "ExecutionDetailsLockCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlF5 });
        /// <summary>
        /// Alt+F5 clears details, completing F5, Ctrl+F5 and Alt+F5 on the three execution details
        /// controls.
        /// </summary>
        public static RoutedUICommand ClearDetailsCommand { get; } = new RoutedUICommand("Clear", "ClearDetailsCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureAltF5 });
        /// <summary>
        /// ShowHideAllClausesCommand takes F7 and ShowHideAllMatchesCommand Ctrl+F7; both Texts
        /// start in their "Show" form.
        /// </summary>
        public static RoutedUICommand ShowHideAllClausesCommand { get; } = new RoutedUICommand("Show all clauses", "ShowHideAllClausesCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureF7 });
        public static RoutedUICommand ShowHideAllMatchesCommand { get; } = new RoutedUICommand("Show all matches", "ShowHideAllMatchesCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureCtrlF7 });
        public static RoutedUICommand ExpandThisResultCommand { get; } = new RoutedUICommand("Expand this result", "ExpandThisResultCommand", typeof(CommandList));
        /// <summary>
        /// CopyAsUnitTestCommand has no gesture and is separate from CopyCommand's Ctrl+C.
        /// </summary>
        public static RoutedUICommand CopyAsUnitTestCommand { get; } = new RoutedUICommand("Copy as unit test", "CopyAsUnitTestCommand", typeof(CommandList));
        /// <summary>
        /// GoToDetailsCommand reuses F12, GoToDefinition's gesture; the focus route decides which
        /// of the two a key press raises.
        /// </summary>
        public static RoutedUICommand GoToDetailsCommand { get; } = new RoutedUICommand("Go to function", "GoToDetailsCommand", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureF12 });
        /// <summary>
        /// GoToParentClauseCommand has no gesture.
        /// </summary>
        public static RoutedUICommand GoToParentClauseCommand { get; } = new RoutedUICommand("Go to parent clause", "GoToParentClauseCommand", typeof(CommandList));

        // Find/replace results
        public static RoutedUICommand ExecuteFindCommand { get; } = new RoutedUICommand("Find", "FindCommand", typeof(CommandList));
        /// <summary>
        /// ExecuteFindCommand above has Name "FindCommand"; none of the find results commands has a
        /// gesture, so Next and Prev are not bound to keys here.
        /// </summary>
        public static RoutedUICommand FindResultsClearCommand { get; } = new RoutedUICommand("Clear", "FindResultsClearCommand", typeof(CommandList));
        public static RoutedUICommand FindResultsNextCommand { get; } = new RoutedUICommand("Next", "FindResultsNextCommand", typeof(CommandList));
        public static RoutedUICommand FindResultsPrevCommand { get; } = new RoutedUICommand("Prev", "FindResultsPrevCommand", typeof(CommandList));
        public static RoutedUICommand FindResultsCheckAllCommand { get; } = new RoutedUICommand("Check all", "FindResultsCheckAllCommand", typeof(CommandList));
        public static RoutedUICommand FindResultsUncheckAllCommand { get; } = new RoutedUICommand("Uncheck all", "FindResultsUncheckAllCommand", typeof(CommandList));
        /// <summary>
        /// The replace commands use Names beginning with "FR" while their property names spell out
        /// FindResults.
        /// </summary>
        public static RoutedUICommand FindResultsReplaceSelectedCommand { get; } = new RoutedUICommand("Replace selected", "FRReplaceSelectedCommand", typeof(CommandList));
        public static RoutedUICommand FindResultsReplaceAllCommand { get; } = new RoutedUICommand("Replace all", "FRReplaceAllCommand", typeof(CommandList));

        // Deprecated update
        public static RoutedUICommand FindResultsReplaceCommand { get; } = new RoutedUICommand("Replace", "FRReplaceCommand", typeof(CommandList));
        /// <summary>
        /// ResumeLastFileCommand has Text "Search" and Name "DeprecatedUpdateSearchCommand";
        /// lookups by Name use that string, not the property name.
        /// </summary>
        public static RoutedUICommand ResumeLastFileCommand { get; } = new RoutedUICommand("Search", "DeprecatedUpdateSearchCommand", typeof(CommandList));

        // Symbol diagram
        public static RoutedUICommand AddParameterCommand { get; } = new RoutedUICommand("Add parameter", "AddParameterCommand", typeof(CommandList));
        /// <summary>
        /// The symbol diagram commands carry no gestures.
        /// </summary>
        public static RoutedUICommand AddParamCopyCommand { get; } = new RoutedUICommand("Add copy", "AddParamCopyCommand", typeof(CommandList));
        public static RoutedUICommand AddSymbolCommand { get; } = new RoutedUICommand("Add symbol", "AddSymbolCommand", typeof(CommandList));
        public static RoutedUICommand AddLineCommand { get; } = new RoutedUICommand("Add line", "AddLineCommand", typeof(CommandList));
        public static RoutedUICommand AddGroupCommand { get; } = new RoutedUICommand("Add group", "AddGroupCommand", typeof(CommandList));
        public static RoutedUICommand EditSymbolCommand { get; } = new RoutedUICommand("Edit symbol", "EditSymbolCommand", typeof(CommandList));
        /// <summary>
        /// ViewModeCommand displays "Show connections".
        /// </summary>
        public static RoutedUICommand ViewModeCommand { get; } = new RoutedUICommand("Show connections", "ViewModeCommand", typeof(CommandList));

        // Scaling
        public static RoutedUICommand EditScalingCommand { get; } = new RoutedUICommand("Edit scaling", "EditScalingCommand", typeof(CommandList));
        /// <summary>
        /// The scaling commands carry no gestures.
        /// </summary>
        public static RoutedUICommand AddScalingCommand { get; } = new RoutedUICommand("Add scaling", "AddScalingCommand", typeof(CommandList));
        public static RoutedUICommand SetScalingDirection { get; } = new RoutedUICommand("Set scaling direction", "SetScalingDirection", typeof(CommandList));
        public static RoutedUICommand ExitScalingCommand { get; } = new RoutedUICommand("Exit scaling", "ExitScalingCommand", typeof(CommandList));
        /// <summary>
        /// AddParameterToScalingCommand is separate from AddParameterCommand in the symbol diagram
        /// group.
        /// </summary>
        public static RoutedUICommand AddParameterToScalingCommand { get; } = new RoutedUICommand("Add to scaling", "AddParameterToScalingCommand", typeof(CommandList));

        // Clipboard commands
        public static RoutedUICommand DeleteClipboardCommand { get; } = new RoutedUICommand("Delete", "DeleteClipboardCommand", typeof(CommandList));
        /// <summary>
        /// DeleteClipboardCommand has no gesture, so the Delete key raises DeleteCommand where that
        /// one is bound, never this one.
        /// </summary>
        public static RoutedUICommand ClearClipboardCommand { get; } = new RoutedUICommand("Clear", "ClearClipboardCommand", typeof(CommandList));
        public static RoutedUICommand SortClipboardCommand { get; } = new RoutedUICommand("Sort", "SortClipboardCommand", typeof(CommandList));

        // Features view commands
        public static RoutedUICommand RefreshTypeInferenceView { get; } = new RoutedUICommand("Refresh type inferencer", "RefreshTypeInferenceView", typeof(CommandList));
        /// <summary>
        /// RefreshTypeInferenceView and ClearTypeInferenceView have no gestures.
        /// </summary>
        public static RoutedUICommand ClearTypeInferenceView { get; } = new RoutedUICommand("Clear type inferencer", "ClearTypeInferenceView", typeof(CommandList));

        // Autocomplete commands
        public static RoutedUICommand ExpandAutocompleteItemCommand { get; } = new RoutedUICommand("Expand autocomplete", "ExpandAutocompleteItemCommand", typeof(CommandList));
        public static RoutedUICommand AutocompleteUpdate { get; } = new RoutedUICommand("Autocomplete udpate", "AutocompleteUpdate", typeof(CommandList));
        /// <summary>
        /// AutocompleteShowSettingsPane displays "Settings pane visibility".
        /// </summary>
        public static RoutedUICommand AutocompleteShowSettingsPane { get; } = new RoutedUICommand("Settings pane visibility", "AutocompleteShowSettingsPane", typeof(CommandList));
        /// <summary>
        /// The Name "AutoCompleteShowCommand" capitalizes "Complete" unlike the property; the
        /// command takes Alt+A.
        /// </summary>
        public static RoutedUICommand AutocompleteShowCommand { get; } = new RoutedUICommand("Show autocomplete", "AutoCompleteShowCommand", typeof(CommandList), 
            new InputGestureCollection() { KeyAssignments.gestureAltA });

        // Generate error details
        public static RoutedUICommand GenerateErrorDetailsCommand { get; } = new RoutedUICommand("Generate execution details", "GenerateErrorDetailsCommand", typeof(CommandList));

        // Positioners
        public static RoutedUICommand DragModeCommand { get; } = new RoutedUICommand("Drag mode", "DragModeCommand", typeof(CommandList));
        /// <summary>
        /// F4 here; Shift+F4 opens the Object Browser.
        /// </summary>
        public static RoutedUICommand ShowPositioners { get; } = new RoutedUICommand("Show positioners", "ShowPositioners", typeof(CommandList),
            new InputGestureCollection() { KeyAssignments.gestureF4 });
        /// <summary>
        /// ValidatePositioners and DragModeCommand have no gestures.
        /// </summary>
        public static RoutedUICommand ValidatePositioners { get; } = new RoutedUICommand("Validate positioners", "ValidatePositioners", typeof(CommandList));
    }
}
