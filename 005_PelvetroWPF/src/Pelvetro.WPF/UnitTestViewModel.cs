/*
 * Exposes a UnitTestContent's unit test items and totals text to a UnitTestView, and the
 * constructor gives the content a reference back to this view model. Connect and Disconnect act
 * only on a UnitTestView and ignore any other element, base call included. Connect keeps the view
 * and subscribes its TextInput, PreviewKeyDown and KeyDown events to the handlers of the same
 * names; Disconnect removes them and forgets the view. Until a view is connected,
 * KeyboardFocusedControl and Scroller are null.
 */
using System.Collections;
using System.Windows;
using System.Windows.Controls;

namespace Pelvetro.WPF
{
    /// <summary>
    /// View model of a unit test module (the UnitTestView): its unit tests and their totals.
    /// </summary>
    public class UnitTestViewModel : ModuleViewModelBase
    {
        private readonly UnitTestContent unitTestContent;
        private UnitTestView unitTestView;

        public override ContentBase Content => unitTestContent;

        // the unit test items (UnitTestItemViewModel) of the module
        public IList Items => unitTestContent.Items;

        public string TotalsText => unitTestContent.TotalsText;

        public override FrameworkElement KeyboardFocusedControl => unitTestView?.unitTestItemsControl;

        public override ScrollViewer Scroller => unitTestView?.unitTestScrollViewer;

        public override Visibility EditButtonVisiblity => Visibility.Visible;

        public UnitTestViewModel(UnitTestContent content) : base(content)
        {
            unitTestContent = content;
            // The content keeps this back reference to the view model it is shown through.
            unitTestContent.ViewModel = this;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is UnitTestView view)
            {
                base.Connect(frameworkElement);
                unitTestView = view;
                // Each subscription here has its removal in Disconnect; connecting a view twice
                // without disconnecting would run each handler twice.
                view.TextInput += TextInput;
                view.PreviewKeyDown += PreviewKeyDown;
                view.KeyDown += KeyDown;
            }
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            if (frameworkElement is UnitTestView view)
            {
                base.Disconnect(frameworkElement);
                unitTestView = null;
                view.TextInput -= TextInput;
                view.PreviewKeyDown -= PreviewKeyDown;
                view.KeyDown -= KeyDown;
            }
        }
    }
}
