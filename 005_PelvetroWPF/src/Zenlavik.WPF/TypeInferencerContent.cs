/*
 * Lists the 25 slowest entries of TypeInferencer.StatisticsList, sorted by TotalMilliseconds, for
 * display. Refresh and Clear routed commands become action commands that go through the data
 * provider. When they complete, CommandComplete rebuilds the list from the statistics.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Linq;

namespace Zenlavik.WPF
{
    public class TypeInferencerContent : ContentBase
    {
        private readonly IDataProvider dataProvider;
        public override IDataProvider DataProvider { get { return dataProvider; } }

        private readonly ViewModelList<TypeInferencerItemViewModel, TypeInferencerItemContent> typeInferenceList;

        public ObservableCollection<TypeInferencerItemViewModel> Items { get { return typeInferenceList.Items; } }

        public override EditType EditMode { get { return EditType.Unchanged; } }

        /// <summary>
        /// There is no parent content; the list is filled before the view model is created over it.
        /// </summary>
        public TypeInferencerContent(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;
            this.typeInferenceList = new ViewModelList<TypeInferencerItemViewModel, TypeInferencerItemContent>();

            this.Update();
            this.ViewModel = new TypeInferencerViewModel(this);
        }

        public override void CommandComplete(IActionCommand command)
        {
            switch (command.Command)
            {
                // Both commands end in rebuilding from the current statistics; what Clear empties
                // depends on how the provider handles it.
                case ActionCommandType.RefreshTypeInferencerView:
                case ActionCommandType.ClearTypeInferencerView:
                    this.Update();
                    break;
                default:
                    break;
            }

            // evaluate the command with the base handler
            base.CommandComplete(command);
        }

        public override void ProcessCommand(IActionCommand command)
        {
            // The command is recorded locally before the data provider processes it.
            this.UpdateCommand(command);
            this.dataProvider.ProcessCommand(command);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBinding commandBinding = new CommandBinding(CommandList.RefreshTypeInferenceView,
                new ExecutedRoutedEventHandler(this.ExecuteRefreshTypeInferenceView));
            // Class bindings on Window apply to every Window instance, so these commands reach
            // this content from any window.
            CommandManager.RegisterClassCommandBinding(typeof(System.Windows.Window), commandBinding);

            commandBinding = new CommandBinding(CommandList.ClearTypeInferenceView,
                new ExecutedRoutedEventHandler(this.ExecuteClearTypeInferenceView));
            CommandManager.RegisterClassCommandBinding(typeof(System.Windows.Window), commandBinding);

            return base.SetupCommands();
        }

        private void ExecuteRefreshTypeInferenceView(object sender, ExecutedRoutedEventArgs e)
        {
            RefreshTypeInferencerViewCommand command = new RefreshTypeInferencerViewCommand();
            ProcessCommand(command);
        }

        private void ExecuteClearTypeInferenceView(object sender, ExecutedRoutedEventArgs e)
        {
            ClearTypeInferencerViewCommand command = new ClearTypeInferencerViewCommand();
            ProcessCommand(command);
        }

        public void Update()
        {
            this.typeInferenceList.Clear();

            // Take keeps at most 25 entries; fewer statistics give fewer rows, and an empty list
            // leaves the view empty.
            var topItems = TypeInferencer.StatisticsList.OrderByDescending(s => s.TotalMilliseconds).Take(25);

            foreach (var stats in topItems.ToList())
                this.typeInferenceList.Add(new TypeInferencerItemContent(stats, this));
        }
    }
}
