/*
 * Presents the runner content's test entries and totals to the UI, and registers itself as that
 * content's view model. While connected to a UnitTestRunner control, it watches for double-clicks
 * and opens the container of the entry that was clicked.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;

namespace Pelvetro.WPF
{
  public class UnitTestRunnerViewModel : KeyViewModelBase
  {
    private readonly UnitTestRunnerContent content;
    private UnitTestRunner unitTestRunnerDoc;

    public ObservableCollection<UnitTestRunnerItemViewModel> UnitTestList { get { return content.Items; } }

    public string TotalsText { get { return content.TotalsText; } }

    public override ContentBase Content { get { return content; } }

    /// <summary>
    /// This stays null until Connect has attached a control.
    /// </summary>
    public override FrameworkElement KeyboardFocusedControl { get { return unitTestRunnerDoc?.unitTestRunnerDataGrid; } }

    public UnitTestRunnerViewModel(UnitTestRunnerContent content)
    {
      this.content = content;
      this.content.ViewModel = this;
      CurrentMenu = UnitTestRunnerContextMenu.Menu;
    }

    public override void Connect(FrameworkElement frameworkElement)
    {
      base.Connect(frameworkElement);
      unitTestRunnerDoc = (UnitTestRunner)frameworkElement;
      // The matching unsubscribe in Disconnect stops the control from calling back into this view
      // model once it is detached.
      frameworkElement.PreviewMouseLeftButtonDown += PreviewMouseLeftButtonDown;
    }

    public override void Disconnect(FrameworkElement frameworkElement)
    {
      base.Disconnect(frameworkElement);
      frameworkElement.PreviewMouseLeftButtonDown -= PreviewMouseLeftButtonDown;
    }
    
    private void PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // A preview handler sees the click before the grid handles it, and only double-clicks are
      // acted on.
      if (e.ClickCount == 2)
      {
        FrameworkElement fe = (FrameworkElement)e.OriginalSource;
        // The clicked element's DataContext identifies the row. A click whose DataContext is not a
        // runner entry does nothing.
        UnitTestRunnerItemViewModel item = fe.DataContext as UnitTestRunnerItemViewModel;
        if (item != null)
        {
          content.DataProvider.FormManager.ViewContainer(item.Container, true);
        }
      }
    }
  }
}
