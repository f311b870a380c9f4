namespace Pelvetro.Tests;

// Unit tests and type inference as the unit-test pane and the type-inferencer view run them, in a document whose
// libraries don't define Build.BuildClause (only the default library on the publisher's server does).
public class OtherJobTests
{
    // The document as the engine sees it (DocumentController in the program): its objects, the registered
    // functions, one expression builder.
    private sealed class Document : IObjectDataProvider, IBuildData
    {
        private readonly Dictionary<int, IObjectTypeList> objects = new();
        private readonly ExprBuilder builder = new();
        private readonly MemberContainer module = new(new MathFolder("Objects", MemberType.Folder));

        public Document()
        {
            TypeComparer = new TypesTypeComparer(this, this);
            Functions = new FunctionManager(this);
        }

        // An object module's item as the object indexer lists it and the build hands it to the type comparers
        // (ObjectDefinitionTypeList.Build, SymBuildData.BuildItem): a built-in function where one has its name.
        public void Declare(int nameId, params int[] types)
        {
            var item = new Pelvetro.VisualDisplay.ObjectModuleItem(nameId, 0);
            item.Item.TypeDefinition = new MathTypeDefinition(MathCommon.NewTypeExpression(types.Select(type => new MathOnlyObj(type))));
            var indexed = new ObjectDefinitionTypeList(new ModuleItemContainer(null, item, module));
            var built = new PelvetroObjectTypeList(indexed);
            var definition = new PelvetroObjectDefinition((MathObjectDefinition)indexed.Items.Single());
            built.Add(definition);
            definition.InitializeClauses(TypeComparer, null);   // as SymBuildData.BuildItem does
            objects[nameId] = built;
        }

        public IEnumerable<IObjectTypeList> ObjectList => objects.Values;
        public IObjectTypeList GetObjectDefinitionList(int nameId) => objects.GetValueOrDefault(nameId);
        public ITypeComparer TypeComparer { get; }
        public FunctionManager Functions { get; }
        public ExprBuilder GetExprBuilder(ExprBuilderVersion whichExprBuilder = ExprBuilderVersion.Version5) => builder;
        public IObjectTypeList BuildObjectTypeList(IObjectDefinition objDef) => new ObjectDefinitionTypeList(objDef);
        public IObjectDefinition GenerateObjectDefinition(int nameId, IEnumerable<MathOnlyObj> types, MathInfo properties = null) => null;
        public IEnumerable<MemberContainer> GetLibraryContainers(int baseLibraryNameID) => [];
        public ITypeComparer GetTypeComparer(MathOnlyObj declarations) => TypeComparer;
        public ITypeComparer StartupTypeComparer => TypeComparer;
        public ITypeComparer BuildTypeComparer { get => TypeComparer; set { } }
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

    private readonly Document document = new();
    private readonly int x, y;

    public OtherJobTests()
    {
        lock (MathCommon.BuiltInFunctions)   // as MainWindow registers them at the start
        {
            if (MathCommon.BuiltInFunctions.GetBuiltInFunction(NamesCode.UnitTest) is null)
                MathCommon.BuiltInFunctions.Add(GetBuiltInFunctions.GetFunctions());
        }
        document.Declare(NamesCode.UnitTest, NamesTypes.Object, NamesTypes.Object, NamesTypes.Void);
        x = MathCommon.NameList.RegisterName("x", "UnitTests");
        y = MathCommon.NameList.RegisterName("y", "UnitTests");
        document.Declare(x, NamesTypes.Integer);
        document.Declare(y, NamesTypes.Integer);
    }

    // UnitTestProcessorTask.Run: inference, BuildExecutableUnitTest, then the build that runs Code.UnitTest.
    private MathInfo RunUnitTest(int actual, int expected)
    {
        var context = new MathContext(null, document, document.TypeComparer, ExecDetailStatus.DetailsOff) { BuildUnitTest = true };
        MathInfo typed = TypeInferencer.Inference(new MathOnlyObj(NamesCode.UnitTest) { new MathOnlyObj(actual), new MathOnlyObj(expected) }, document.TypeComparer);

        MathInfo executable = ExprBuilder.BuildExecutableUnitTest(typed, context, null);
        Assert.True(UnitTestInfo.ValidUnitTest(executable));
        MathInfo result = context.Builder.Build(executable, null, context, null);
        Assert.False(context.HasError);
        Assert.Equal(NamesCode.UnitTestResult, result.NameID);
        return result;
    }

    [Fact]
    public void AUnitTestRunsToPassedOrFailedWithoutBuildClause()
    {
        Assert.Null(document.TypeComparer.GetObjectDefinitionList(NamesBuild.BuildClause));

        Assert.Equal(NamesLogic.True, RunUnitTest(x, x).Parameter(1).NameID);
        Assert.Equal(NamesLogic.False, RunUnitTest(x, y).Parameter(1).NameID);
    }

    [Fact]
    public void AnInferenceAddsItsStatisticsToTheList()
    {
        int z = MathCommon.NameList.RegisterName("z", "Statistics");
        document.Declare(z, NamesTypes.Integer);

        MathInfo typed = TypeInferencer.Inference(new MathOnlyObj(z), document.TypeComparer);

        TypeInferenceStatistics statistics;
        lock (TypeInferencer.StatisticsList)
            statistics = TypeInferencer.StatisticsList.Last(s => s.Expression.NameID == z);
        Assert.Equal(NamesTypes.Integer, statistics.Expression.ExpressionType.NameID);
        Assert.Equal(typed.ToString(), statistics.Expression.ToString());
        Assert.True(statistics.InferenceNumber > 0);
    }
}
