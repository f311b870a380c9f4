namespace Pelvetro.WPF
{
    using System.Windows;
    using System.Windows.Input;
    using static Pelvetro.Engine.MathCommon;

    ///
    /// The ConfirmationMessageContent content model
    ///
    public class ConfirmationMessageContent : ContentBase
    {
        ///
        /// The Dont Show feature. Read from persisted config where it is saved
        /// if the DontShowKey is found. This variable should only be directly accessed for
        /// display, it should be accessed through the IsDontShow method.
        ///
        public bool DontShow = false;

        ///
        /// The Don't Show Key created by the application to indentify if they
        /// Dont show this messge again flag is enabled for this key
        ///
        public string DontShowKey { get; }

        ///
        /// Title of the confirmation message which is the title of the window and the additional heading
        ///
        public string Title { get; }

        ///
        /// The message to show the user
        ///
        public string Message { get; }


        /// 
        /// Constructor
        /// 
        /// Parent containing content of a shared application service
        public ConfirmationMessageContent(ContentBase parentContent, string title, string message, string dontShowKey) : base(parentContent)
        {
            this.Title          = title;
            this.Message        = message;
            this.DontShowKey    = dontShowKey;

            // The key is checked once, when the content is built, so a message already suppressed
            // starts with DontShow set.
            if (UICommon.Configuration.DontShowMessages.Contains(DontShowKey))
            {
                this.DontShow   = true;
            }

            ViewModel = new ConfirmationMessageViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection newCommandBindings = base.SetupCommands();

            // setup the commands to respond as test actions
            newCommandBindings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            newCommandBindings.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));

            return newCommandBindings;
        }

        /// <summary>
        /// Cancel reports false to whoever showed the dialog and marks the command handled.
        /// </summary>
        private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (View is Window window)
            {
                window.DialogResult = false;
            }

            e.Handled = true;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            // The key is stored only when the user confirms with OK. Cancel leaves the
            // configuration as it was, even with DontShow ticked.
            if (this.DontShow)
            {
                UICommon.Configuration.DontShowMessages.Add(this.DontShowKey);
            }

            // DialogResult is set only when the view is a Window. Setting it ends a dialog shown
            // with ShowDialog.
            if (View is Window window)
            {
                window.DialogResult = true;
            }
        }
    }
}
