/*
 * Backs the add-library dialog. It holds the library name the user typed and binds OK and Cancel
 * to handlers that close the window with a result. The name must pass a check before OK is
 * accepted.
 */
using System.IO;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF {

    public class AddLibraryContent : ContentBase {

        /// <summary>
        /// Starts empty and is written through the view model; a successful check replaces it with
        /// the final file name, including .eql.
        /// </summary>
        public string LibraryName = "";

        public AddLibraryContent() : base(null) {
            ViewModel = new AddLibraryViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands() {
            CommandBindingCollection mappings = base.SetupCommands();
            mappings.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            mappings.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));

            return mappings;
        }

        private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e) {
            // Setting DialogResult on a window opened with ShowDialog closes it and returns the
            // value to the caller.
            if(View is Window dialog) {
                dialog.DialogResult = false;
            }
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e) {
            // ValidateFileName runs only when View is a Window; on failure it has already shown a
            // message, and the dialog stays open.
            if(View is Window dialog && ValidateFileName()) {
                dialog.DialogResult = true;
            }
        }

        private bool ValidateFileName() {
            string caption = "Invalid file name";
            if(string.IsNullOrWhiteSpace(LibraryName)) {
                MessageBox.Show("The file name can't be empty.", caption);
                return false;
            }

            // The invalid file-name characters include path separators, so the name cannot carry a
            // directory.
            if(LibraryName.IndexOfAny(Path.GetInvalidFileNameChars()) != -1) {
                MessageBox.Show("The filename contains character(s) that are invalid.", caption);
                return false;
            }

            // FileInfo resolves the name against the current directory, so Exists tests there.
            // Example: MyLib has no extension, becomes MyLib.eql and is accepted if no such file
            // exists; MyLib.txt fails the .eql check.
            FileInfo file = new FileInfo(LibraryName);
            if(file.Extension == "") {
                file = new FileInfo(LibraryName + ".eql");
            }

            if(file.Extension != ".eql") {
                MessageBox.Show("A library file must have the .eql extension.", caption);
                return false;
            }

            if(file.Exists) {
                MessageBox.Show(string.Format("There is already a file named {0}.", file.Name), caption);
                return false;
            }

            LibraryName = file.Name;
            return true;
        }

    }

}
