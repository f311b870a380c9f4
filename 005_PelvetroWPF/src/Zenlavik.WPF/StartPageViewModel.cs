/*
 * View model for the start page. It hands out the content's four collections directly, so the view
 * binds to the same ObservableCollection instances that the content clears and refills. It offers
 * no keyboard-focused control.
 */
using System.Collections.ObjectModel;
using System.Windows;
using Zenlavik.Engine;

namespace Zenlavik.WPF {
  public class StartPageViewModel : KeyViewModelBase {
    private readonly StartPageContent content;

    public override FrameworkElement KeyboardFocusedControl {
      get { return null; }
    }
    public ObservableCollection<StrtRecentFileItemViewModel> RecentItems {
      get { return content.RecentItems; }
    }
    public ObservableCollection<StrtRecentFileItemViewModel> ExampleItems {
      get { return content.ExampleItems; }
    }
    public ObservableCollection<StrtLocationItemViewModel> OnlineLocations {
      get { return content.OnlineLocations; }
    }
    public ObservableCollection<StrtLocationItemViewModel> LocalLocations {
      get { return content.LocalLocations; }
    }
    public override ContentBase Content {
      get { return content; }
    }

    public StartPageViewModel(StartPageContent content) {
      this.content                      = content;
    }
  }
}
