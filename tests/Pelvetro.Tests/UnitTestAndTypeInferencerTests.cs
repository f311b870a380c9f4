using Pelvetro.VisualDisplay;
using Pelvetro.WPF;

namespace Pelvetro.Tests;

// Unit tests and type inference as the unit-test pane and the type-inferencer view run them, in a document whose
// libraries don't define Build.BuildClause (only the default library on the publisher's server does).
public class UnitTestAndTypeInferencerTests
{
    private readonly TestDocument document = new();
    private readonly int x, y, z;

    public UnitTestAndTypeInferencerTests()
    {
        // UnitTest takes two Object arguments, matching the actual and expected pair that Test
        // builds.
        document.Declare(NamesCode.UnitTest, null, NamesTypes.Object, NamesTypes.Object, NamesTypes.Void);
        x = MathCommon.NameList.RegisterName("x", "UnitTests");
        y = MathCommon.NameList.RegisterName("y", "UnitTests");
        z = MathCommon.NameList.RegisterName("z", "Statistics");
        document.Declare(x, null, NamesTypes.Integer);
        document.Declare(y, null, NamesTypes.Integer);
        document.Declare(z, null, NamesTypes.Integer);
        document.Build();
    }

    // Run All: each unit test of the module runs in its UnitTestProcessorTask, as UnitTestRunnerItemTask makes them
    [Fact]
    public void AUnitTestRunsToPassedOrFailedWithoutBuildClause()
    {
        var module = new UnitTest("Tests", "UnitTests");
        // Test(x, x) compares x with itself and passes, while Test(x, y) fails, so the statuses
        // are Passed then Failed.
        module.UnitTests = [Test(x, x), Test(x, y)];
        var configuration = new UnitTestConfiguration(module, document);

        foreach (UnitTestInfo info in module.UnitTests)
        {
            // Each test gets its own context and Canceler.
            var context = new MathContext(new Canceler(), document, document.TypeComparer, ExecDetailStatus.DetailsOff);
            new UnitTestProcessorTask(info, context, configuration, document, null).Process(null);
        }

        Assert.Equal([UnitTestStatus.Passed, UnitTestStatus.Failed], module.UnitTests.Select(info => info.TestStatus));
    }

    private static UnitTestInfo Test(int actual, int expected) => new(new MathOnlyObj(NamesCode.UnitTest) { new MathOnlyObj(actual), new MathOnlyObj(expected) });

    [Fact]
    public void AnInferenceAddsItsStatisticsToTheList()
    {
        TypeInferencer.Inference(new MathOnlyObj(z), document.TypeComparer);

        TypeInferenceStatistics statistics;
        // StatisticsList is static and shared with every inference, so it is read under its lock,
        // taking the latest entry for z.
        lock (TypeInferencer.StatisticsList)
            statistics = TypeInferencer.StatisticsList.Last(s => s.Expression.NameID == z);
        Assert.Equal(NamesTypes.Integer, statistics.Expression.ExpressionType.NameID);
        Assert.True(statistics.InferenceNumber > 0);
    }
}
