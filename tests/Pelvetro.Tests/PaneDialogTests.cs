using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using Pelvetro.WPF;

// the tests share the program's static state (the xml type lookup, the task processor): one at a time
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Pelvetro.Tests
{
    // The rules below the panes and dialogs: the unit test runner's aggregator task, the configuration's location list.
    public class PaneDialogTests
    {
        // the program has all its parts loaded when it builds its xml type lookup (MainWindow), so the tests load them first
        [ModuleInitializer]
        internal static void LoadAllParts()
        {
            foreach (AssemblyName part in typeof(ConfigurationData).Assembly.GetReferencedAssemblies())
                if (part.Name.StartsWith("Pelvetro."))
                    Assembly.Load(part);
        }

        // an aggregator holding one child, as UnitTestModuleTask holds its unit tests
        private sealed class OneChildTask : AggregatorTaskBase
        {
            public OneChildTask(ISymTask child) : base(null, new Canceler()) { taskList.TryAdd(child.ID, child); }
            public override SymTaskType TaskType => SymTaskType.Test;
        }

        [Fact]
        public void AggregatorTaskRunsItsChildWhenNotCanceled()
        {
            var child = new NullTask(null, new Canceler());
            var aggregator = new OneChildTask(child);

            aggregator.Process(SynchronizationContext.Current);

            Assert.Equal(SymTaskStatus.Completed, child.Status);
            Assert.Equal(SymTaskStatus.Completed, aggregator.Status);
        }

        [Fact]
        public void LocationListIsReadBackFromTheConfigurationXml()
        {
            XMLHelper.AddObjectLookup(new RegisteredTypeList());   // as the main window does at start
            var configuration = new ConfigurationData();
            configuration.PelvetroLocations.Add(SymLocation.CreateLocalLocation("Own location", Path.GetTempPath()));

            var readBack = ConfigurationData.LoadFromSetting(new XDocument(configuration.ToXml()).ToString(), null);

            Assert.Contains(readBack.PelvetroLocations.Items, location => location.LocationName == "Own location");
        }
    }
}
