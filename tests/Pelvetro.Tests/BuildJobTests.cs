namespace Pelvetro.Tests;

// The build (F6): a function that a document's object module defines, once the build has built its clauses,
// evaluates: the engine (FunctionManager) asks the built list (PelvetroObjectTypeList) for its clauses.
public class BuildJobTests
{
    // The document as the engine sees it: its built objects, its functions, its type comparers.
    private sealed class Document : IObjectDataProvider, IBuildData
    {
        private readonly Dictionary<int, IObjectTypeList> objects = new();
        private readonly ExprBuilder builder = new();
        public readonly MemberContainer Owner = new(new MathFolder("Document", MemberType.Folder));

        public Document()
        {
            StartupTypeComparer = new TypesTypeComparer(this, this);
            TypeComparer = new SymTypeComparer(this, this);
            Functions = new FunctionManager(this);
        }

        public void Add(IObjectTypeList list) => objects[list.NameID] = list;
        public IEnumerable<IObjectTypeList> ObjectList => objects.Values;
        public IObjectTypeList GetObjectDefinitionList(int nameId) => objects.GetValueOrDefault(nameId);
        public ITypeComparer TypeComparer { get; }
        public ITypeComparer StartupTypeComparer { get; }
        public ITypeComparer BuildTypeComparer { get => StartupTypeComparer; set { } }
        public FunctionManager Functions { get; }
        public ExprBuilder GetExprBuilder(ExprBuilderVersion whichExprBuilder = ExprBuilderVersion.Version5) => builder;
        public IEnumerable<MemberContainer> GetLibraryContainers(int baseLibraryNameID) => [Owner];
        public IObjectTypeList BuildObjectTypeList(IObjectDefinition objDef) => new ObjectDefinitionTypeList(objDef);
        public IObjectDefinition GenerateObjectDefinition(int nameId, IEnumerable<MathOnlyObj> types, MathInfo properties = null) => null;
        public ITypeComparer GetTypeComparer(MathOnlyObj declarations) => TypeComparer;
        public int MaxStackDepth => ExprBuilder.MaxAllowedStackDepth;
        public ExecDetailStatus CalculationDetailsStatus { get; set; }
        public ExecDetailStatus RenderingDetailsStatus { get; set; }
        public bool CalculationDetailLocked { get; set; }
        public IEnumerable<ExprIndexerItem> ExpressionList => [];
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

    [Fact]
    public void AFunctionOfAnObjectModuleEvaluatesAfterTheBuild()
    {
        var document = new Document();
        int five = MathCommon.NameList.RegisterName("Five", "BuildJob");
        var item = new Pelvetro.VisualDisplay.ObjectModuleItem(five, 0);
        item.Item.TypeDefinition = new MathTypeDefinition(MathCommon.NewTypeExpression([new MathOnlyObj(NamesTypes.Integer)]));
        item.Item.Function = new ObjectFunction(five);
        item.Item.Function.Add(MathCommon.NewNumber(5));

        // ObjectDefinitionTypeList.Build, then BuildClausesProcessorTask.Run (its IDataProvider holds WPF types).
        var indexed = new ObjectDefinitionTypeList(new ModuleItemContainer(null, item, document.Owner));
        var built = new PelvetroObjectTypeList(indexed);
        var definition = new PelvetroObjectDefinition((MathObjectDefinition)indexed.Items.Single());
        built.Add(definition);
        definition.InitializeClauses(document.BuildTypeComparer, null);
        definition.BuildClauses(document, document.BuildTypeComparer, false, null);
        built.ClauseStatus = SymObjectStatus.SymInitialized;
        document.Add(built);

        var context = new MathContext(null, document, document.TypeComparer, ExecDetailStatus.DetailsOff);
        context.ExecuteFunction(five, MathCommon.NewMatchParametersExpr([], document.TypeComparer));

        Assert.False(context.HasError, context.Result?.ToString());
        Assert.Equal(5, MathCommon.GetReal(new MathOnlyObj(context.Result)));
    }
}
