namespace Pelvetro.Tests;

// What one class sends, the class waiting for it receives: the engine side of the find/replace pane and of
// the execution details switch, run as the program joins them (DocumentController is their host there).
public class CommandNoticeTests
{
    // The engine host: the document's expressions, its object index and the built-in functions that
    // MainWindow registers at start. DocumentController holds WPF types, so the tests host the engine here.
    private sealed class EngineHost : IObjectDataProvider, IBuildData
    {
        private readonly ExprBuilder builder = new();
        private readonly Dictionary<int, IObjectTypeList> objects = new();
        private readonly List<ExprIndexerItem> expressions = new();

        public EngineHost()
        {
            lock (MathCommon.BuiltInFunctions)
                if (MathCommon.BuiltInFunctions.GetBuiltInFunction(NamesCode.Assert) == null)
                    MathCommon.BuiltInFunctions.Add(GetBuiltInFunctions.GetFunctions());
            TypeComparer = new TypesTypeComparer(this, this);
            Functions = new FunctionManager(this);
            foreach (IObjectDefinition assert in MathCommon.BuiltInFunctions.GetBuiltInFunction(NamesCode.Assert).GetObjectDefinitions(this))
                AddObject(new DynamicObjectTypeList((DynamicObjectDefinition)assert));
        }

        public void AddExpression(MathOnlyObj expr) => expressions.Add(new ExprIndexerItem(expr, Guid.NewGuid()));
        public void AddObject(IObjectTypeList list) => objects[list.NameID] = list;

        public IEnumerable<ExprIndexerItem> ExpressionList => expressions;
        public IEnumerable<IObjectTypeList> ObjectList => objects.Values;
        public IObjectTypeList GetObjectDefinitionList(int nameId) => objects.GetValueOrDefault(nameId);
        public ITypeComparer StartupTypeComparer => TypeComparer;
        public ITypeComparer BuildTypeComparer { get; set; }
        public ITypeComparer TypeComparer { get; }
        public int MaxStackDepth => ExprBuilder.MaxAllowedStackDepth;
        public FunctionManager Functions { get; }
        public MemberContainer InternalOwner => null;
        public ExecDetailStatus CalculationDetailsStatus { get; set; }
        public bool CalculationDetailLocked { get; set; }
        public ExecDetailStatus RenderingDetailsStatus { get; set; }
        public void UpdateTypeComparer() { }
        public IEnumerable<MathInfo> GetTypeList() => [];
        public IEnumerable<MemberContainer> GetLibraryContainers(int baseLibraryNameID) => [];
        public IObjectTypeList BuildObjectTypeList(IObjectDefinition objDef) => throw new NotSupportedException();
        public ExprBuilder GetExprBuilder(ExprBuilderVersion whichExprBuilder) => builder;
        public IObjectDefinition GenerateObjectDefinition(int nameId, IEnumerable<MathOnlyObj> types, MathInfo properties)
        {
            var definition = new DynamicObjectDefinition(nameId, MathCommon.NewTypeExpression(types), new DeclaredFunction());
            definition.InitializeTypeDefInfo(TypeComparer);
            return definition;
        }
        public MathInfo GetStyleDefinition(MathOnlyObj className, int notationId) => null;
        public IEnumerable<MathOnlyObj> GetStyleList() => [];
        public MathOnlyObj GetClipboard() => null;
        public void SubmitException(Exception ex) => throw ex;
        public void AddErrorToErrorList(IErrorMessage error) { }
        public void SubmitEvent(string eventString) { }
        public bool IsEditable(MemberContainer container) => false;
        public ITypeComparer GetTypeComparer(MathOnlyObj declarations) => TypeComparer;
        public MathInfo GetDefaultDeclarations() => null;
        public MathOnlyObj ValidateExpression(MathOnlyObj expr, MathOnlyObj moduleSettings) => expr;
    }

    // What the libraries' object modules declare of a built-in function such as Assert: that it is a function.
    private sealed class DeclaredFunction : IObjectDefinition
    {
        public int NameID => throw new NotSupportedException();
        public bool IsListObject => false;
        public bool IsMonoid => false;
        public bool IsCommutative => false;
        public bool IsDeprecated => false;
        public bool IsFunction => true;
        public bool IsType => false;
        public bool IsVariable => false;
        public MathTypeDefinition TypeDefinition => throw new NotSupportedException();
        public MathInfo TypeDefInfo => throw new NotSupportedException();
        public MathInfo TypeDefConditions => throw new NotSupportedException();
        public MathTypeKey Key => throw new NotSupportedException();
        public bool IsValid { get; set; } = true;
        public bool IsCompatibleType(MathInfo typeParam, int paramCount, ITypeComparer typeComparer) => throw new NotSupportedException();
        public IEnumerable<ObjectProperty> GetProperties() => [];
        public void InitializeTypeDefInfo(ITypeComparer typeComparer) { }
        public MathInfo ToSym(ITypeComparer typeComparer) => throw new NotSupportedException();
    }

    // A function of the document with one clause, built as the build hands clauses to the engine.
    private sealed class OneClauseFunction(int nameId, MathOnlyObj body, ITypeComparer typeComparer) : IObjectTypeList
    {
        public int NameID => nameId;
        public bool IsFunction => true;
        public bool IsValid => true;
        public int Count => 0;
        public SymObjectStatus ClauseStatus { get; set; } = SymObjectStatus.SymInitialized;
        public IEnumerable<IObjectDefinition> Items => [];
        public IObjectDefinition GetObjectDefinition(MathInfo expr) => null;
        public IEnumerable<IObjectDefinition> ConsistentObjectDefinitions(MathInfo expr, bool includeDeprecated) => [];
        public void GetClauses(List<MathInfo> exprParamTypes, MathFunction function, List<int> documentOrder, ITypeComparer comparer)
            => function.AddRange([new SymClause(body, 1, nameId) { ExeClauseInfo = TypeInferencer.Inference(body, typeComparer) }]);
        public void PrioritizeBuild() { }
        public MathInfo ToSym(ITypeComparer comparer) => null;
    }

    private static MathOnlyObj Name(string name) => new(MathCommon.NameList.RegisterName(name, "Test"));

    private static MathOnlyObj Pair(MathOnlyObj first, MathOnlyObj second) => new(NamesCode.List) { first, second };

    [Fact]
    public void ReplaceModeFindsTheExpressionAndBuildsItsReplacement()
    {
        var engine = new EngineHost();
        MathOnlyObj a = Name("a"), b = Name("b"), c = Name("c"), d = Name("d");
        engine.AddExpression(Pair(a, c));
        engine.AddExpression(Pair(b, c));

        var processor = new FindAndReplaceProcessor(FindType.Exact, FindIncludeType.All, FindReplaceMode.Replace, engine, new Canceler());
        List<FindItem> found = processor.Find(a, d).ToList();

        FindItem item = Assert.Single(found);
        Assert.Single(item.Results);
        Assert.True(item.ReplaceExpression.IsSameAs(Pair(d, c)), item.ReplaceExpression.ToString());
    }

    [Fact]
    public void MathContextRecordsDetailsOnlyWhenTheyAreOn()
    {
        var engine = new EngineHost();
        int function = MathCommon.NameList.RegisterName("Five", "Test");
        engine.AddObject(new OneClauseFunction(function, MathCommon.NewNumber(5), engine.TypeComparer));

        MathContext Run(ExecDetailStatus status)
        {
            var context = new MathContext(null, engine, engine.TypeComparer, status);
            context.ExecuteFunction(function, MathCommon.NewMatchParametersExpr([], engine.TypeComparer));
            return context;
        }
        MathContext on = Run(ExecDetailStatus.DetailsOn), off = Run(ExecDetailStatus.DetailsOff);

        Assert.Equal(5, MathCommon.GetReal(new MathOnlyObj(on.Result)));
        Assert.Equal(5, MathCommon.GetReal(new MathOnlyObj(off.Result)));
        Assert.NotNull(on.Details?.Root);
        Assert.Null(off.Details);
    }
}
