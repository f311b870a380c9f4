/*
 * Exposes a RegistrationContent's first name, last name and email to the registration dialog. Gets
 * and sets go straight to the content, so what is typed into the form is what Validate and
 * GetPostData later read. No change notifications are raised.
 */
namespace Zenlavik.WPF
{
    using System.Windows;
    using System.Windows.Automation;
    using System.Windows.Automation.Peers;
    using System.Windows.Controls;
    using System.Windows.Controls.Primitives;

    public class RegistrationViewModel : ViewModelBase
    {
        readonly RegistrationContent content;

        public string FirstName { get => content.FirstName; set => content.FirstName = value; }
        public string LastName { get => content.LastName; set => content.LastName = value; }
        public string Email { get => content.Email; set => content.Email = value; }

        public override ContentBase Content { get { return content; } }

        public RegistrationViewModel(RegistrationContent content)
        {
            this.content = content;
        }
    }
}
