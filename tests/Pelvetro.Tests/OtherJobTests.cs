namespace Pelvetro.Tests;

// Unit tests and type inference as the unit-test pane and the type-inferencer view run them, in a document whose
// libraries don't define Build.BuildClause (only the default library on the publisher's server does).
public class OtherJobTests
{
    private readonly TestDocument document = new();
    private readonly int x, y;

    public OtherJobTests()
    {
        document.Declare(NamesCode.UnitTest, null, NamesTypes.Object, NamesTypes.Object, NamesTypes.Void);
        x = MathCommon.NameList.RegisterName("x", "UnitTests");
        y = MathCommon.NameList.RegisterName("y", "UnitTests");
        document.Declare(x, null, NamesTypes.Integer);
        document.Declare(y, null, NamesTypes.Integer);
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
        document.Declare(z, null, NamesTypes.Integer);

        MathInfo typed = TypeInferencer.Inference(new MathOnlyObj(z), document.TypeComparer);

        TypeInferenceStatistics statistics;
        lock (TypeInferencer.StatisticsList)
            statistics = TypeInferencer.StatisticsList.Last(s => s.Expression.NameID == z);
        Assert.Equal(NamesTypes.Integer, statistics.Expression.ExpressionType.NameID);
        Assert.Equal(typed.ToString(), statistics.Expression.ToString());
        Assert.True(statistics.InferenceNumber > 0);
    }
}
