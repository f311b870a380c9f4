/*
 * Exposes the dialog content's LibraryName for binding. It reads and writes the content's field
 * directly, so validation sees whatever the view entered and may rewrite it.
 */
using System.Net.Http;
using System.Windows;

namespace Zenlavik.WPF {
    public class AddLibraryViewModel : ViewModelBase {
        protected AddLibraryContent content;

        public string LibraryName {
            get { return content.LibraryName; }
            set { content.LibraryName = value; }
        }

        public override ContentBase Content {
            get { return content; }
        }

        public AddLibraryViewModel(AddLibraryContent content) {
            this.content = content;
        }

    }

}
