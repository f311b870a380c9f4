/*
 * Exposes the location name and URL to bindings. Both properties read and write straight through
 * to the shared AddPublicLocationContent, which keeps the actual values.
 */
namespace Zenlavik.WPF
{
    public class AddPublicLocationViewModel : ViewModelBase
    {
        protected AddPublicLocationContent content;

        public string LocationName
        {
            get => content.LocationName;
            set => content.LocationName = value;
        }

        public string LocationURL
        {
            get => content.LocationURL;
            set => content.LocationURL = value;
        }

        /// <summary>
        /// This is the same object the constructor received.
        /// </summary>
        public override ContentBase Content => content;

        public AddPublicLocationViewModel(AddPublicLocationContent content)
        {
            this.content = content;
        }
    }
}
