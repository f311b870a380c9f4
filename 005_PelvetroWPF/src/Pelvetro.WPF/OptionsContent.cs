/*
 * Holds the options edited in the options dialog. When it is constructed, it copies the documents
 * and export directories and the two type-inferencing flags from the configuration. The view model
 * reads and writes straight through to this content, which keeps the edited values until they are
 * read back. Nothing here writes to the configuration.
 */
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The program options edited in the OptionsDlg: where documents and exports are kept, and the type inferencing
    /// settings. They start from the configuration; UIManager.ShowOptionsDialog writes them back when OK is chosen.
    /// </summary>
    public class OptionsContent : ContentBase
    {
        private readonly IDataProvider dataProvider;

        public override IDataProvider DataProvider => dataProvider;

        public string DocumentPath { get; set; }

        public string ExportPath { get; set; }

        public bool DefaultTypeInferencing { get; set; }

        public bool EnableTypeErrorFix { get; set; }

        /// <summary>
        /// This content passes null as its parent and keeps its own data provider, which the
        /// DataProvider override returns.
        /// </summary>
        public OptionsContent(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;
            DocumentPath = UICommon.Configuration.DocumentsDirectory;
            ExportPath = UICommon.Configuration.ExportDirectory;
            DefaultTypeInferencing = UICommon.Configuration.DefaultTypeInferencing;
            EnableTypeErrorFix = UICommon.Configuration.EnableTypeErrorFix;
            ViewModel = new OptionsViewModel(this);
        }
    }

    /// <summary>
    /// View model of the OptionsDlg.
    /// </summary>
    public class OptionsViewModel : ViewModelBase
    {
        private readonly OptionsContent content;

        public override ContentBase Content => content;

        public string DocumentPath
        {
            get => content.DocumentPath;
            // Both path setters raise PropertyChanged, so bound controls refresh when a path is
            // set from code.
            set { content.DocumentPath = value; OnPropertyChanged(nameof(DocumentPath)); }
        }

        public string ExportPath
        {
            get => content.ExportPath;
            set { content.ExportPath = value; OnPropertyChanged(nameof(ExportPath)); }
        }

        public bool DefaultTypeInferencing
        {
            get => content.DefaultTypeInferencing;
            // The two flag setters raise no change notification, so a bound control still pushes
            // its own value but will not see a change made elsewhere.
            set => content.DefaultTypeInferencing = value;
        }

        public bool EnableTypeErrorFix
        {
            get => content.EnableTypeErrorFix;
            set => content.EnableTypeErrorFix = value;
        }

        public OptionsViewModel(OptionsContent content)
        {
            this.content = content;
        }
    }
}
