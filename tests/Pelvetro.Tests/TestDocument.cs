using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using Pelvetro.VisualDisplay;
using Pelvetro.WPF;

// the tests share the program's static state (the xml type lookup, the task processor): one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelvetro.Tests;

// The document as the build and the engine see it (DocumentController in the program, which holds WPF types): its object
// and expression indexes, its build (SymBuildData), the built-in functions that MainWindow registers at start, one
// expression builder, its type comparers. What only the screens ask of a document answers nothing.
internal sealed class TestDocument : IDataProvider, IBuildData
{
    // the program's UI thread (WPF's dispatcher) doesn't run here: what the build posts to it stays undone
    private sealed class NoUIThread : SynchronizationContext
    {
        /// <summary>
        /// Posted callbacks are dropped, not run.
        /// </summary>
        public override void Post(SendOrPostCallback d, object state) { }
    }

    private readonly ObjectIndexer objectIndex = new();
    private readonly ExpressionIndexer expressionIndex = new();
    private readonly ExprBuilder builder = new();
    private readonly MemberContainer owner = new(new MathFolder("Objects", MemberType.Folder));
    private readonly SymTypeComparer symTypeComparer;
    private SymBuildData build;

    // the program has all its parts loaded when it builds its xml type lookup (MainWindow), so the tests load them first
    [ModuleInitializer]
    internal static void LoadAllParts()
    {
        // A module initializer runs before any test in this assembly, so the Pelvetro parts are
        // loaded before the first lookup is built.
        foreach (AssemblyName part in typeof(ConfigurationData).Assembly.GetReferencedAssemblies())
            if (part.Name.StartsWith("Pelvetro."))
                Assembly.Load(part);
    }

    // built: the document's expressions are typed as after a build (SymTypeComparer), else as at its start
    public TestDocument(bool built = false)
    {
        // The built-in function list is static and shared by every TestDocument. Under the lock,
        // it is filled only once, checked by whether UnitTest is present, so a second document
        // doesn't add the functions again.
        lock (MathCommon.BuiltInFunctions)
        {
            if (MathCommon.BuiltInFunctions.GetBuiltInFunction(NamesCode.UnitTest) is null)
                MathCommon.BuiltInFunctions.Add(GetBuiltInFunctions.GetFunctions());
        }
        Functions = new FunctionManager(this);
        StartupTypeComparer = new TypesTypeComparer(this, this);
        symTypeComparer = new SymTypeComparer(this, this);
        // The comparer is fixed here: a document made with built false keeps the startup comparer
        // even after Build.
        TypeComparer = built ? symTypeComparer : StartupTypeComparer;
        BuildTypeComparer = StartupTypeComparer;
    }

    // An item of an object module, indexed as IndexManager.AddObjectToIndexer indexes it: a built-in function where one
    // has its name, else a function of the document's own. The build makes it known to the type comparers.
    public void Declare(int nameId, ObjectFunction function, params int[] types)
    {
        var item = new ObjectModuleItem(nameId, 0);
        item.Item.TypeDefinition = new MathTypeDefinition(MathCommon.NewTypeExpression(types.Select(type => new MathOnlyObj(type))));
        item.Item.Function = function;
        objectIndex.Add(null, item, owner);
    }

    // The build (F6) as SymBuild.StartBuild runs it: SymBuildData makes each object's built list and its
    // BuildClausesProcessorTask, and BuildClausesTask runs them on the task threads (this thread helps them).
    // BuildType.Changed is F6's build after an edit; All is Ctrl+F6's.
    public void Build(BuildType whichBuild = BuildType.All)
    {
        // SymBuildData is made while NoUIThread is current, so what it posts to the UI thread is
        // dropped. The test's own context is restored before the build's tasks run.
        SynchronizationContext testContext = SynchronizationContext.Current;
        SynchronizationContext.SetSynchronizationContext(new NoUIThread());
        // Both caches are cleared before the new build, so nothing built by an earlier build is
        // evaluated.
        builder.FunctionCache.Clear();   // as DocumentController.BuildCode (ClearCache) and SymBuild.Build (Functions.Clear)
        Functions.Clear();
        build = new SymBuildData(objectIndex, symTypeComparer, this, whichBuild, new Canceler());
        SynchronizationContext.SetSynchronizationContext(testContext);
        build.BuildClausesTask.Start();
        // This thread runs the queued tasks too. The build must complete within 10 seconds or the
        // test fails.
        ThreadedTaskProcessor.Run();
        Assert.True(SpinWait.SpinUntil(() => build.BuildClausesTask.Status == SymTaskStatus.Completed, 10000));
    }

    public void AddExpression(MathOnlyObj expr) => expressionIndex.AddExpression(expr, Guid.NewGuid());

    public IEnumerable<ExprIndexerItem> ExpressionList => expressionIndex.ExpressionList;
    /// <summary>
    /// This is empty until the first Build.
    /// </summary>
    public IEnumerable<IObjectTypeList> ObjectList => build?.ObjectList ?? [];
    /// <summary>
    /// The build's view answers from SymBuildData and gives null before a build, while the public
    /// method below answers from the object index, whether built or not.
    /// </summary>
    IObjectTypeList IBuildData.GetObjectDefinitionList(int nameId) => build?.GetObjectDefinitionList(nameId);
    public IObjectTypeList GetObjectDefinitionList(int nameId) => objectIndex.GetObjectDefinitionList(MathCommon.NameList.RootNamespace(nameId));
    public ITypeComparer TypeComparer { get; }
    public ITypeComparer StartupTypeComparer { get; }
    public ITypeComparer BuildTypeComparer { get; set; }
    public FunctionManager Functions { get; }
    public ExprBuilder GetExprBuilder(ExprBuilderVersion whichExprBuilder = ExprBuilderVersion.Version5) => builder;
    public IEnumerable<MemberContainer> GetLibraryContainers(int baseLibraryNameID) => [owner];
    public IObjectTypeList BuildObjectTypeList(IObjectDefinition objDef) => new ObjectDefinitionTypeList(objDef);
    public IObjectDefinition GenerateObjectDefinition(int nameId, IEnumerable<MathOnlyObj> types, MathInfo properties = null) => null;
    public ITypeComparer GetTypeComparer(MathOnlyObj declarations) => TypeComparer;
    public int MaxStackDepth => ExprBuilder.MaxAllowedStackDepth;
    public ExecDetailStatus CalculationDetailsStatus { get; set; }
    public ExecDetailStatus RenderingDetailsStatus { get; set; }
    public bool CalculationDetailLocked { get; set; }
    public MemberContainer InternalOwner => null;
    public void UpdateTypeComparer() { }
    public IEnumerable<MathInfo> GetTypeList() => [];
    public MathInfo GetStyleDefinition(MathOnlyObj className, int notationId) => null;
    public IEnumerable<MathOnlyObj> GetStyleList() => [];
    public MathOnlyObj GetClipboard() => null;
    /// <summary>
    /// Errors are thrown rather than collected, so a test fails at the first one reported.
    /// </summary>
    public void SubmitException(Exception ex) => throw ex;
    public void AddErrorToErrorList(IErrorMessage error) => throw new InvalidOperationException(error.Text);
    public void SubmitEvent(string eventString) { }
    public bool IsEditable(MemberContainer container) => true;
    public MathInfo GetDefaultDeclarations() => Predefined.CoreNone;   // as DocumentController answers where no library defines them
    public MathOnlyObj ValidateExpression(MathOnlyObj expr, MathOnlyObj moduleSettings) => expr;

    public ActiveDocument Doc => null;
    public MemberContainer AutogeneratedObjectLibrary => null;
    public IFormManager FormManager { get; set; }
    public SymLog Logging { get; set; }
    public IIndexID IndexID => objectIndex;
    public MathObjectGenerator Generator => null;
    public void AddCommandProcessor(IMathCommandSource commandSource) { }
    public void RemoveCommandProcessor(IMathCommandSource commandSource) { }
    public int GetUsageCount(ModuleItem objectDef) => 0;
    public string GetOwnerDocumentName(MemberContainer memberContainer) => null;
    public IClassConverter GetClassConverter(int notationId) => null;
    public PelvetroGesture GetShortcut(PelvetroGesture gesture) => null;
    public PelvetroCommand GetCommand(PelvetroGesture gesture) => null;
    public PelvetroCommand GetCommand(int nameId) => null;
    public void UpdateCommandPanelList(Dictionary<PelvetroGesture, PelvetroCommand> cmdList) { }
    public IEnumerable<PelvetroGesture> GetAvailableShortcuts(MemberContainer owner, PelvetroGesture current) => [];
    public IEnumerable<ObjectNameMatch> GetAutocompleteList(string objName) => objectIndex.GetAutocompleteList(objName);
    public IEnumerable<int> GetNotationList() => [];
    public IEnumerable<MemberContainer> GetUnitTestList() => [];
    public IEnumerable<string> GetNamespaceList(MemberContainer container) => [];
    public int GetNotationID(MemberContainer container) => 0;
    public MathObjectDefinition GetObjectDefinition(MathInfo expr) => null;
    public void UpdateChangedLibraries(List<MemberLink> removedLibraries, List<MemberLink> newLibraries) { }
    public void ProcessCommand(IActionCommand command) { }
    public void UpdateLibraryOrdering() { }
    public int LibraryOrderIndex(Guid guid) => 0;
    public void ClearCache() { }
    public bool CacheEnabled { get; set; }
}
