/*
 * Shows modal two-button message boxes owned by the main window and plays the system beep; an
 * AvalonDock document class also sits here. The two-argument overload supplies "Ok" and "Cancel"
 * as the button captions.
 */
using System.Windows;
using System.Windows.Controls;
using Zenlavik.Engine;
using Zenlavik.DataController;
using System.Media;

namespace Zenlavik.WPF
{
    public partial class TestControl : Xceed.Wpf.AvalonDock.Layout.LayoutDocument
    {
        public TestControl()
        {
            InitializeComponent();
        }
    }

    public class MessageDialog : IMessageDialog
    {
        readonly IDataProvider dataProvider;
        readonly Window mainForm;

        public MessageDialog(Window mainForm, IDataProvider dataProvider)
        {
            this.mainForm = mainForm;
            this.dataProvider = dataProvider;
        }

        public bool MessageBox(string message, string caption)
        {
            return MessageBox(message, caption, "Ok", "Cancel");
        }

        public bool MessageBox(string message, string caption, string button1, string button2)
        {
            var theOwner = mainForm;
            // Button captions go on the content object, and its ViewModel, not the object itself,
            // becomes the dialog's DataContext.
            var vm = new SymMessageBoxContent(message, caption, dataProvider) { Button1String = button1, Button2String = button2 };
            // The dialog is owned by the main window but centered on the screen rather than on
            // that owner.
            var theDialog = new SymMessageBox() { DataContext = vm.ViewModel, WindowStartupLocation = WindowStartupLocation.CenterScreen, Owner = theOwner };
            // ShowDialog returns a nullable bool, and null is reported as false.
            return theDialog.ShowDialog() ?? false;
        }

        public void WarningBeep()
        {
            SystemSounds.Beep.Play();
        }
    }
}
