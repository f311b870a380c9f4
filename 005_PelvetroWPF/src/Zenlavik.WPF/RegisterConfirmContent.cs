/*
 * Backs the dialog shown after registration, which asks the user to confirm their email address.
 * The Email field feeds the view model. The send-again command posts the license data in the
 * background, and the email-confirmed command closes the dialog with a positive result.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public class RegisterConfirmContent : ContentBase
    {
        public RegisterConfirmContent (string email) : base(null)
        {
            Email = email;
            ViewModel = new RegisterConfirmViewModel(this);
        }
        public string Email;
        internal override CommandBindingCollection SetupCommands()
        {
            var commandBindings = base.SetupCommands();
            commandBindings.Add(new CommandBinding(RegisterConfirmCommands.EmailConfirmed, ExecuteEmailConfirmed));
            commandBindings.Add(new CommandBinding(RegisterConfirmCommands.SendAgain, ExecuteSendAgain));
            return commandBindings;
        }

        private void ExecuteSendAgain(object sender, ExecutedRoutedEventArgs e)
        {
            Window view = View as Window;
            if (view != null)
            {
                // The post runs on a task that is not awaited, so the message box appears without
                // waiting for it; the message takes the address from UICommon.LicenseData, not
                // from Email.
                Task.Run(() => { return ResendConfirmationEmail(); });
                MessageBox.Show(string.Format("Confirmation email was resent to {0}", UICommon.LicenseData.Email), "Confirmation email");
            }
        }

        private static async Task ResendConfirmationEmail()
        {
            var uri = new Uri("http://vendor.example//Register/ResendConfirmation");
            // The request body comes from UICommon.LicenseData.GetPostData and is sent with
            // HTTPComm.PostAsync to the resend endpoint.
            string postData = UICommon.LicenseData.GetPostData();
            await HTTPComm.PostAsync(uri, postData);
        }

        private void ExecuteEmailConfirmed(object sender, ExecutedRoutedEventArgs e)
        {
            Window view = View as Window;
            if (view != null)
            {
                view.DialogResult = true;
            }
        }
    }
    public class RegisterConfirmViewModel : ViewModelBase
    {
        private readonly RegisterConfirmContent content;
        public override ContentBase Content { get { return content; } }
        public string Email { get { return content.Email; } }
        public RegisterConfirmViewModel (RegisterConfirmContent content)
        {
            this.content = content;
        }
    }


}
