/*
 * Holds a module of unit test expressions and derives the bindings declared by its Let tests.
 * GetLetDeclarations turns each two-parameter Let test into a binding of its inferred pattern to
 * its inferred value, rebuilt when the builder succeeds. UpdateTypeInferencing passes those
 * bindings to every test and totals their error counts, while UnitTestConfiguration captures them
 * once. The module is stored as XML, with the tests under a UnitTestList element, and cloning goes
 * through that same XML round trip.
 */
using System.Collections.Generic;
using System.Xml.Linq;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
    public class UnitTestConfiguration
    {
        public MathBindingList BindingList;

        public UnitTestConfiguration(UnitTest unitTestModule, IObjectDataProvider dataProvider)
        {
            // This may be null when the module has no two-parameter Let test, because
            // GetLetDeclarations only creates the list on its first match.
            BindingList = unitTestModule.GetLetDeclarations(dataProvider);
        }
    }

    /// <summary>
    /// Defines items in a module.
    /// </summary>
    [XMLRegistration("UnitTest")]
    public class UnitTest : ContentModule
    {
        private const string unitTestListXmlElement = "UnitTestList";
        public List<UnitTestInfo> UnitTests;

        public override MemberType ExplorerNodeType => MemberType.UnitTest;

        public override MathOnlyObj ParentTypeSetting { get { return parentTypeSetting; } }

        private readonly MathOnlyObj parentTypeSetting = new MathOnlyObj(NamesSettings.UnitTestModule);

        public UnitTest()
            : base()
        {

        }

        /// <summary>
        /// Initializes with the given name and namespace name.  This constructor is for
        /// a module being created from the start rather than being loaded from xml.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="namespaceName"></param>
        public UnitTest(string name, string namespaceName)
            : base(name, namespaceName)
        {
            // A newly created module starts with a single test built by MathCommon.NewUnitTest.
            UnitTests = new List<UnitTestInfo>() { new UnitTestInfo(MathCommon.NewUnitTest()) };
            notationName = new AssignedNotation();
        }

        public override void UpdateTypeInferencing(IObjectDataProvider dataProvider)
        {
            // The comparer is rebuilt only when it is absent or no longer valid; otherwise the
            // existing one is reused.
            if (TypeComparer == null || !TypeComparer.IsValid)
            {
                UpdateTypeComparer(dataProvider);
            }
            var configuration = GetLetDeclarations(dataProvider);
            // The count is reset before summing so repeated calls do not accumulate; for example,
            // three tests reporting 0, 2 and 1 errors leave it at 3.
            TypeInferencingErrorCount = 0;
            foreach (var item in UnitTests)
            {
                TypeInferencingErrorCount += item.UpdateTypeInferencing(dataProvider, configuration, null);
            }
        }

        public override void FindAndReplace(FindItem findItem)
        {
        }

        /// <summary>
        /// Builds module item from xml.
        /// </summary>
        /// <param name="xml"></param>
        public override void FromXml(XElement xml)
        {
            base.FromXml(xml);
            notationName = AssignedNotation.Build(xml);
            var unitTestListXml = xml.Element(unitTestListXmlElement);
            UnitTests = XMLHelper.DeserializeList<UnitTestInfo>(unitTestListXml);
        }

        /// <summary>
        /// Gets xml for the item.
        /// </summary>
        /// <returns></returns>
        public override XElement ToXml()
        {
            XElement result = base.ToXml();
            // Only a non-automatic notation is stored; an automatic one adds nothing to the
            // output.
            if (!notationName.Automatic)
            {
                result.Add(notationName.ToXml());
            }
            result.Add(XMLHelper.SerializeList(UnitTests, unitTestListXmlElement));
            return result;
        }

        public override Member CloneMe()
        {
            // Cloning serializes this module and reloads the XML, so the copy holds only what
            // ToXml writes.
            UnitTest result = new UnitTest();
            result.FromXml(this.ToXml());
            return result;
        }

        public MathBindingList GetLetDeclarations(IObjectDataProvider dataProvider)
        {
            MathBindingList letDeclarations = null;
            foreach(var tcInfo in UnitTests)
            {
                var tcExpr = tcInfo.UnitTestExpression;
                // Only Let tests with exactly a pattern and a value contribute bindings; every
                // other test is skipped.
                if (tcExpr.NameID == NamesCore.Let && tcExpr.ParameterCount == 2)
                {
                    var patInfInfo = TypeInferencer.Inference(tcExpr.Parameter(1), dataProvider.TypeComparer);
                    var valueInferencing = TypeInferencer.Inference(tcExpr.Parameter(2), dataProvider.TypeComparer);
                    var mathContext = new MathContext(dataProvider, dataProvider.TypeComparer);
                    var exprBuilder = dataProvider.GetExprBuilder(ExprBuilderVersion.Version5);
                    var execExpr = ExprBuilder.BuildExecutableExpr(valueInferencing, mathContext);
                    // The inferred value is turned into an executable expression and built with
                    // the version 5 builder; a null result keeps the plain inferred value.
                    var newVI = exprBuilder.Build(execExpr, null, mathContext);
                    if (newVI != null)
                    {
                        valueInferencing = newVI;
                    }
                    MathBinding t1 = new MathBinding(patInfInfo, valueInferencing);
                    // The list is created lazily, so the method returns null when no test matches.
                    if (letDeclarations == null)
                    {
                        letDeclarations = new MathBindingList(dataProvider, dataProvider.TypeComparer, false);
                    }
                    letDeclarations.Add(t1);
                }
            }
            return letDeclarations;
        }
    }
}
