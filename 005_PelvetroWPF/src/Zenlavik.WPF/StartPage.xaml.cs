/*
 * Code-behind for the start page control. Hyperlinks are handed to the operating system, and a
 * mouse click on a list entry runs the matching open command. Each click handler reads the entry's
 * view model from the clicked element's DataContext and acts only when no file load is in
 * progress. Recent and example entries pass their list index, while location entries pass the
 * content object itself.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Navigation;
using Zenlavik.WPF;

namespace Zenlavik.WPF {
  public partial class StartPage : UserControl {
    public StartPage() {
      InitializeComponent();
    }

    private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e) {
      Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
      // Marking the event handled stops the hosting control from also processing the navigation.
      e.Handled = true;
    }

    private void RecentFileMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      // OriginalSource is the innermost element that was hit, so the item's view model is reached
      // through the DataContext that element inherits.
      if(e.OriginalSource is FrameworkElement element && element.DataContext is StrtRecentFileItemViewModel model 
                          && model.Content is StrtRecentFileItemContent content && !UICommon.FileLoadInProgress) {
        CommandList.OpenRecentFile.Execute(content.Index, null);
      }
    }

    private void ExampleFileMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      if(e.OriginalSource is FrameworkElement element && element.DataContext is StrtRecentFileItemViewModel model 
                          && model.Content is StrtRecentFileItemContent content && !UICommon.FileLoadInProgress) {
        CommandList.OpenExampleFile.Execute(content.Index, null);
      }
    }

    private void OnlineLocationMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      if(e.OriginalSource is FrameworkElement element && element.DataContext is StrtLocationItemViewModel model 
                          && model.Content is StrtLocationItemContent content && !UICommon.FileLoadInProgress) {
        CommandList.OpenPublicDocument.Execute(content, null);
      }
    }

    private void LocalLocationMouseLeftButtonDown(object sender, MouseButtonEventArgs e) {
      if(e.OriginalSource is FrameworkElement element && element.DataContext is StrtLocationItemViewModel model 
                          && model.Content is StrtLocationItemContent content && !UICommon.FileLoadInProgress) {
        CommandList.OpenLocalDocument.Execute(content, null);
      }
    }
  }
}
