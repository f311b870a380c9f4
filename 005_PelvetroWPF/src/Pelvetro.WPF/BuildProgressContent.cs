/*
 * Tracks the document build for its view: it registers with the data provider, and
 * ExternalCommandComplete passes each NotifyBuildProgressCommand to Update. Update keeps whether a
 * build is running and its percentage, then tells the view model to re-raise both. Shutdown must
 * unregister from the provider.
 */
using System.Windows;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The progress of the document build shown above the Document Explorer tree:
    /// follows the NotifyBuildProgressCommand sent by the build (starting, in progress, completed).
    /// </summary>
    public class BuildProgressContent : ContentBase
    {
        private readonly IDataProvider dataProvider;

        public override IDataProvider DataProvider => dataProvider;

        public int PercentComplete { get; private set; }

        public bool InProgress { get; private set; }

        public BuildProgressContent(ContentBase parentContent, IDataProvider dataProvider)
            : base(parentContent)
        {
            this.dataProvider = dataProvider;
            // Registering is what makes ExternalCommandComplete receive the build notifications.
            dataProvider.AddCommandProcessor(this);
            ViewModel = new BuildProgressViewModel(this);
        }

        public override void Shutdown()
        {
            dataProvider.RemoveCommandProcessor(this);
            base.Shutdown();
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            if (command is NotifyBuildProgressCommand progress)
                Update(progress.BuildStatus, progress.PercentComplete);
        }

        internal void Update(BuildProgress status, int percentComplete)
        {
            // Only Starting and InProgress count as running, so any other status hides the bar.
            InProgress = status == BuildProgress.Starting || status == BuildProgress.InProgress;
            // Completed forces 100 whatever percentage came with it. For example, Completed with
            // 87 gives 100 and InProgress false.
            PercentComplete = status == BuildProgress.Completed ? 100 : percentComplete;
            ((BuildProgressViewModel)ViewModel)?.Update();
        }
    }
}
