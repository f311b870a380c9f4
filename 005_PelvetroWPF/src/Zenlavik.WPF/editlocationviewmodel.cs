/*
 * Exposes EditLocationContent's name, location URI and redirect URI to bindings, reading and
 * writing its fields directly. The content raises RedirectUri change notifications itself when the
 * picker changes the value.
 */
namespace Zenlavik.WPF
{
    public class EditLocationViewModel : ViewModelBase
    {
        protected EditLocationContent content;

        public string LocationName
        {
            get => content.LocationName;
            set => content.LocationName = value;
        }

        public string LocationUri
        {
            get => content.LocationUri;
            set => content.LocationUri = value;
        }

        public string RedirectUri
        {
            get => content.RedirectUri;
            set => content.RedirectUri = value;
        }

        /// <summary>
        /// Read-only; it is true whenever the content's redirect is non-empty.
        /// </summary>
        public bool IsRedirectCheckboxEnabled => content.IsRedirectCheckboxEnabled;

        public override ContentBase Content => content;

        public EditLocationViewModel(EditLocationContent content)
        {
            this.content = content;
        }
    }
}
