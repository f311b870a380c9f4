/*
 * Assembles the fixed list of SymTest entries. It adds four open-document tests, then four
 * unit-test runs, each made by its own private factory and added in order. The unit-test factories
 * each pair a display name with a document path and a single-thread flag, and hand them to
 * BuildRunUnitTests, which creates the test from its name.
 */
using Pelvetro.Engine;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
	///<Summary> A class contains unit tests to be run.</Summary>

	internal static class TestBuilder
    {
        /// <summary>
        /// The order of the collection initializer is the order of the returned list. Each call
        /// creates new SymTest objects, so two calls give independent lists.
        /// </summary>
        internal static SymTestList BuildTests(IDataProvider dataProvider)
        {
            var list = new SymTestList
            {
				BuildOpenTest(dataProvider),
                BuildOpenTestMissing(dataProvider),
                BuildOpenOnlineTest(dataProvider),
                BuildOpenOnlineTestMissing(dataProvider),

                BuildRunUnitTestsGeneral(dataProvider),
                BuildRunUnitTestsTypes(dataProvider),
                BuildRunUnitTestsVectors(dataProvider),
                BuildRunUnitTestsUI(dataProvider)
            };

			return list;
        }

        /// <summary>
        /// Each open-test factory returns a SymTest that carries only its display name.
        /// </summary>
        private static SymTest BuildOpenTest(IDataProvider dataProvider)
        {
            var test = new SymTest("Open test");

            return test;
        }

        private static SymTest BuildOpenOnlineTest(IDataProvider dataProvider)
        {
            var test = new SymTest("Open online test");

            return test;
        }

        private static SymTest BuildOpenOnlineTestMissing(IDataProvider dataProvider)
        {
            var test = new SymTest("Open online test - missing");

            return test;
        }

        private static SymTest BuildOpenTestMissing(IDataProvider dataProvider)
        {
            var test = new SymTest("Open test - missing");

            return test;
        }

        private static SymTest BuildRunUnitTestsGeneral(IDataProvider dataProvider)
        {
            var name = "Run unit tests - general";
            string fileName = @"C:\Users\calbebex\source\repos\Sym\Zenlavik.Test\Sym Documents\Public documents\UnitTesting.equ";
            return BuildRunUnitTests(name, fileName, false, dataProvider);
        }

        private static SymTest BuildRunUnitTestsTypes(IDataProvider dataProvider)
        {
            var name = "Run unit tests - types";
            string fileName = @"C:\Users\calbebex\source\repos\Sym\Zenlavik.Test\Sym Documents\Test documents\TypeTesting.equ";
            return BuildRunUnitTests(name, fileName, false, dataProvider);
        }

        private static SymTest BuildRunUnitTestsVectors(IDataProvider dataProvider)
        {
            var name = "Run unit tests - vectors";
            string fileName = @"C:\Users\calbebex\source\repos\Sym\Zenlavik.Test\Sym Documents\Test documents\VectorTesting.equ";
            return BuildRunUnitTests(name, fileName, false, dataProvider);
        }

        /// <summary>
        /// The UI run is the only one that passes true for singleThread; the general, types and
        /// vectors runs pass false.
        /// </summary>
        private static SymTest BuildRunUnitTestsUI(IDataProvider dataProvider)
        {
            var name = "Run unit tests - UI";
            string fileName = @"C:\Users\calbebex\source\repos\Sym\Zenlavik.Test\Sym Documents\Test documents\UITests.equ";
            return BuildRunUnitTests(name, fileName, true, dataProvider);
        }

        /// <summary>
        /// Shared by all four unit-test factories, so a change here affects every unit-test run in
        /// the list.
        /// </summary>
        private static SymTest BuildRunUnitTests(string testName, string fileName, bool singleThread, IDataProvider dataProvider)
        {
            var test = new SymTest(testName);

            return test;
        }
    }
}
