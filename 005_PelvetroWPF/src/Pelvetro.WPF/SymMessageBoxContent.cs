/*
 * Holds the text of a two-button message box and wraps it in a view model that the view binds to.
 * The view model reads each value from its content, so button texts changed after construction are
 * returned on its next read, but no change notice is raised for them.
 */
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    /// <summary>
    /// What the program's message box shows: the message, its caption and the texts of its two buttons.
    /// </summary>
    public class SymMessageBoxContent : ContentBase
    {
        private readonly IDataProvider dataProvider;

        public string Message { get; }
        public string Caption { get; }
        public string Button1String { get; set; } = "OK";
        public string Button2String { get; set; } = "Cancel";

        public override IDataProvider DataProvider => dataProvider;

        /// <summary>
        /// Passes null to the base, so the message box has no parent content. The view model is
        /// built last, after the fields it reads have been set.
        /// </summary>
        public SymMessageBoxContent(string message, string caption, IDataProvider dataProvider) : base(null)
        {
            Message = message;
            Caption = caption;
            this.dataProvider = dataProvider;
            ViewModel = new SymMessageBoxViewModel(this);
        }
    }

    public class SymMessageBoxViewModel : ViewModelBase
    {
        private readonly SymMessageBoxContent content;

        public override ContentBase Content => content;
        public string Message => content.Message;
        public string Caption => content.Caption;
        public string Button1String => content.Button1String;
        public string Button2String => content.Button2String;

        public SymMessageBoxViewModel(SymMessageBoxContent content)
        {
            this.content = content;
        }
    }
}
