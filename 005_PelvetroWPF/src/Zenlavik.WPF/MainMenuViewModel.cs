/*
 * Gives menu bindings access to a MainMenuContent's performance-log toggle, recent-file menu items
 * and two menu texts. Every read and write is passed straight through to the content.
 */
using System.Collections.Generic;
using System.Windows.Controls;

namespace Zenlavik.WPF
{
    public class MainMenuViewModel : ViewModelBase
    {
        private readonly MainMenuContent content;

        public bool PerformanceLogChecked
        {
            get => this.content.PerformanceLogChecked;
            set => this.content.PerformanceLogChecked = value;
        }

        public IEnumerable<MenuItem> RecentFilesItems => this.content.RecentFilesItems;
        public string ExecutionDetailsMenuItemText => this.content.ExecutionDetailsMenuItemText;
        public string DisableCacheMenuItemText => this.content.DisableCacheMenuItemText;

        public override ContentBase Content => this.content;

        public MainMenuViewModel(MainMenuContent content)
        {
            this.content = content;
            // The constructor makes itself the content's view model, so creating a new one
            // replaces any view model the content already had.
            this.content.ViewModel = this;
        }
    }
}
