/*
 * Code-behind for a tabbed search control. It scrolls three viewers back to the top on request and
 * passes inner tab changes to the view model in DataContext. When the main tab changes, it focuses
 * that tab's text box, or on the third tab refreshes the view model's display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelvetro.WPF;

public partial class ReferenceSearch : UserControl
{
    public ReferenceSearch()
    {
        InitializeComponent();
    }

    public void ScrollToTop()
    {
        fulltextScrollViewer.ScrollToVerticalOffset(0);
        referencesScrollViewer.ScrollToVerticalOffset(0);
        citationsScrollViewer.ScrollToVerticalOffset(0);
    }
    
    private void TabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // DataContext must be a ReferenceSearchViewModel, or this cast throws.
        var viewModel = (ReferenceSearchViewModel)DataContext;
        viewModel.UpdateDisplay(sender, e);

    }
    
    private void MainTabs_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        // Runs later at Input priority, so focus is set once the newly selected tab's content is
        // in place. Indexes other than 0, 1 and 2 do nothing.
        Dispatcher.BeginInvoke(
            System.Windows.Threading.DispatcherPriority.Input,
            new Action(() =>
            {
                if (mainTabs.SelectedIndex == 0)
                {
                    fullTextSearchTextBox.Focus();
                    Keyboard.Focus(fullTextSearchTextBox);
                }
                else if (mainTabs.SelectedIndex == 1)
                {
                    doiTextBox.Focus();
                    Keyboard.Focus(doiTextBox);
                }
                else if (mainTabs.SelectedIndex == 2)
                {
                    var viewModel = (ReferenceSearchViewModel)DataContext;
                    viewModel.UpdateDisplay(sender, e);
                }
            }));        
    }
}
