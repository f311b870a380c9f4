using System.Diagnostics;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The address that the Edit link dialog creates or changes.
    /// </summary>
    public class EditLinkContent : ContentBase
    {
        private readonly IDataProvider dataProvider;

        public string Hyperlink { get; set; } = string.Empty;

        public override IDataProvider DataProvider => dataProvider;

        public EditLinkContent(IDataProvider dataProvider) : base(null)
        {
            this.dataProvider = dataProvider;
            // Bindings reach Hyperlink through this view model, which writes back into this
            // content.
            ViewModel = new EditLinkViewModel(this);
        }
    }

    public class EditLinkViewModel : ViewModelBase
    {
        private readonly EditLinkContent content;

        public override ContentBase Content => content;

        public string Hyperlink
        {
            get => content.Hyperlink;
            set
            {
                // A null from the binding is stored as empty, so callers can test Hyperlink.Length
                // without a null check.
                content.Hyperlink = value ?? string.Empty;
                OnPropertyChanged(nameof(Hyperlink));
            }
        }

        public EditLinkViewModel(EditLinkContent content)
        {
            this.content = content;
        }
    }

    /// <summary>
    /// The target of a hyperlink in an expression: a web address or a file, opened with the program the system gives it.
    /// </summary>
    public class LinkInfo
    {
        public string LinkText { get; }

        public LinkInfo(string linkText)
        {
            LinkText = linkText;
        }

        public void OpenLink()
        {
            try
            {
                // With UseShellExecute the system opens a web address or a file with the program
                // it gives it, rather than running the text as an executable.
                Process.Start(new ProcessStartInfo(LinkText) { UseShellExecute = true });
            }
            catch (System.Exception ex) when (ex is System.ComponentModel.Win32Exception || ex is System.IO.FileNotFoundException || ex is System.InvalidOperationException)
            {
                // Only failures from a bad or missing target are shown to the user; any other
                // exception propagates.
                UICommon.ShowErrorMessage(string.Format("The link {0} could not be opened: {1}", LinkText, ex.Message));
            }
        }
    }
}
