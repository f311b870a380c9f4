namespace Pelvetro.Tests;

// The document as the engine sees it (DocumentController in the program, which holds WPF types): its objects and
// expressions, the built-in functions that MainWindow registers at start, one expression builder, its type comparers.
internal sealed class TestDocument : IObjectDataProvider, IBuildData
{
    private readonly Dictionary<int, IObjectTypeList> objects = new();
    private readonly List<ExprIndexerItem> expressions = new();
    private readonly ExprBuilder builder = new();
    private readonly MemberContainer owner = new(new MathFolder("Objects", MemberType.Folder));

    // built: the document's expressions are typed as after a build (SymTypeComparer), else as at its start
    public TestDocument(bool built = false)
    {
        lock (MathCommon.BuiltInFunctions)
        {
            if (MathCommon.BuiltInFunctions.GetBuiltInFunction(NamesCode.UnitTest) is null)
                MathCommon.BuiltInFunctions.Add(GetBuiltInFunctions.GetFunctions());
        }
        StartupTypeComparer = new TypesTypeComparer(this, this);
        TypeComparer = built ? new SymTypeComparer(this, this) : StartupTypeComparer;
        BuildTypeComparer = StartupTypeComparer;
        Functions = new FunctionManager(this);
    }

    // An object module's item as the object indexer lists it and the build hands it to the type comparers
    // (ObjectDefinitionTypeList.Build, SymBuildData.BuildItem): a built-in function where one has its name; a function
    // of the document's own has its clauses built as BuildClausesProcessorTask.Run builds them.
    public void Declare(int nameId, ObjectFunction function, params int[] types)
    {
        var item = new Pelvetro.VisualDisplay.ObjectModuleItem(nameId, 0);
        item.Item.TypeDefinition = new MathTypeDefinition(MathCommon.NewTypeExpression(types.Select(type => new MathOnlyObj(type))));
        item.Item.Function = function;
        var indexed = new ObjectDefinitionTypeList(new ModuleItemContainer(null, item, owner));
        var built = new PelvetroObjectTypeList(indexed);
        var definition = new PelvetroObjectDefinition((MathObjectDefinition)indexed.Items.Single());
        built.Add(definition);
        definition.InitializeClauses(BuildTypeComparer, null);
        if (function != null)
        {
            definition.BuildClauses(this, BuildTypeComparer, false, null);
            built.ClauseStatus = SymObjectStatus.SymInitialized;
        }
        objects[nameId] = built;
    }

    public void AddExpression(MathOnlyObj expr) => expressions.Add(new ExprIndexerItem(expr, Guid.NewGuid()));

    public IEnumerable<ExprIndexerItem> ExpressionList => expressions;
    public IEnumerable<IObjectTypeList> ObjectList => objects.Values;
    public IObjectTypeList GetObjectDefinitionList(int nameId) => objects.GetValueOrDefault(nameId);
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
    public void SubmitException(Exception ex) => throw ex;
    public void AddErrorToErrorList(IErrorMessage error) => throw new InvalidOperationException(error.ToString());
    public void SubmitEvent(string eventString) { }
    public bool IsEditable(MemberContainer container) => true;
    public MathInfo GetDefaultDeclarations() => null;
    public MathOnlyObj ValidateExpression(MathOnlyObj expr, MathOnlyObj moduleSettings) => expr;
}
