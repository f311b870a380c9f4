/*
 * Backs a dialog for adding a public location by holding the entered name and URL and binding
 * Test, Ok and Cancel commands. Ok sets the dialog result to true only when the URL is non-empty,
 * and Cancel sets it to false. Test resolves the URL and reports the outcome in a message box. For
 * a file URL, Test checks the folder and creates it if needed; for other schemes it reports the
 * Error of a SymList built from the URI.
 */
using Zenlavik.Engine;
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public class AddPublicLocationContent : ContentBase
    {
        public string LocationName;
        public string LocationURL;
        public bool Valid;

        public AddPublicLocationContent(ContentBase parentContent)
            : base(parentContent)
        {
            ViewModel = new AddPublicLocationViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            // The base bindings are kept and these three are appended, so inherited commands still
            // work.
            var commands = base.SetupCommands();
            commands.Add(new CommandBinding(LocationsCommands.TestCommand, ExecuteTest, CanExecuteTest));
            commands.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            commands.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));
            return commands;
        }

        private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (View is Window w)
            {
                w.DialogResult = false;
            }
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            // The && short-circuits, so ValidateInput and its message box run only when View is a
            // Window.
            if (View is Window w && ValidateInput())
            {
                w.DialogResult = true;
            }
        }


        private void CanExecuteTest(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            // Marking it handled stops the CanExecute query from routing further, so Test stays
            // enabled for any input.
            e.Handled = true;
        }

        private void ExecuteTest(object sender, ExecutedRoutedEventArgs e)
        {
            string caption = $"Validated {LocationURL}";
            string message;

            var uri = HTTPComm.GetUri(LocationURL);
            // A null URI means the text could not be turned into a location, so the test ends with
            // the invalid message.
            if (uri == null)
            {
                message = $"Error - The location {LocationURL} is invalid.";
            }
            else
            {
                if (uri.Scheme == "file")
                {
                    // For a file URL, a missing folder is created, so a successful test can leave
                    // a new directory behind.
                    var dirInfo = new DirectoryInfo(UICommon.GetUriText(uri));
                    if (!dirInfo.Exists)
                    {
                        try { dirInfo.Create(); }
                        catch (Exception) { } // a folder that can't be made is reported invalid below
                    }
                    // DirectoryInfo caches its Exists state, so without Refresh it would still
                    // read false after Create.
                    dirInfo.Refresh();
                    message = dirInfo.Exists ? "Success!" : $"Error - The location {LocationURL} is invalid.";
                }
                else
                {
                    SymList map = new SymList(uri);
                    message = map.Error == null ? "Success!" : $"Error - {map.Error}";
                }
            }
            MessageBox.Show(message, caption);
        }

        protected bool ValidateInput()
        {
            // Only null or empty text is rejected; a whitespace-only URL passes.
            if (string.IsNullOrEmpty(LocationURL))
            {
                MessageBox.Show("The URL for the location must not be blank", "Input error");
                return false;
            }

            return true;
        }
    }
}
