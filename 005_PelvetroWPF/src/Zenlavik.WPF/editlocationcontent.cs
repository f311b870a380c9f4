/*
 * Holds the editable copy of a SymLocation for the edit dialog and handles its commands. The
 * constructor copies the location's name and URIs into public fields and creates the view model.
 * Select Path opens a directory picker for the redirect. OK validates the fields before closing
 * the window with a true result, and Cancel closes it with false. The caller then calls Update to
 * write the name and redirect back to the location.
 */
using Zenlavik.Engine;
using Microsoft.WindowsAPICodePack.Dialogs;
using System;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public class EditLocationContent : ContentBase
    {
        /// <summary>
        /// Set while the directory picker is open, so Select Path is disabled and a second picker
        /// cannot be opened.
        /// </summary>
        private bool selectShowing = false;
        private readonly SymLocation location;

        public string LocationName;
        public string LocationUri;
        public string RedirectUri;

        /// <summary>
        /// True only when a redirect is set; the constructor uses an empty string, not null, to
        /// mean none.
        /// </summary>
        public bool IsRedirectCheckboxEnabled
        {
            get => RedirectUri != null && RedirectUri.Length > 0;
        }

        public EditLocationContent(SymLocation location)
            : base(null)
        {
            this.location = location;
            LocationName = location.LocationName;
            LocationUri = UICommon.GetUriText(location.LocationUri);
            // A missing redirect becomes an empty string, so later Length checks never see null.
            RedirectUri = location.RedirectUri != null ? UICommon.GetUriText(location.RedirectUri) : string.Empty;
            ViewModel = new EditLocationViewModel(this);
        }

        /// <summary>
        /// Call only after ValidateInput has passed, because new Uri throws on a non-empty string
        /// that is not a valid URI. LocationUri is not copied back.
        /// </summary>
        public void Update()
        {
            location.LocationName = LocationName;
            // An empty redirect clears the location's redirect to null.
            location.RedirectUri = RedirectUri.Length > 0 ? new Uri(RedirectUri) : null;
            location.Validate();
        }

        private bool ValidateInput()
        {
            if (LocationName.Length == 0)
            {
                MessageBox.Show("The location name must not be blank", "Input error");
                return false;
            }

            // An empty redirect is allowed. A non-empty one must parse as an absolute URI; for
            // example, C:\docs is accepted and docs is rejected.
            if (RedirectUri.Length > 0)
            {
                if (!Uri.TryCreate(RedirectUri, UriKind.Absolute, out _))
                {
                    MessageBox.Show($"The path \"{RedirectUri}\" is not valid", "Input error");
                    return false;
                }
            }

            return true;
        }

        internal override CommandBindingCollection SetupCommands()
        {
            var commands = base.SetupCommands();
            commands.Add(new CommandBinding(LocationsCommands.SelectPathCommand, ExecuteSelectPath, CanExecuteSelectPath));
            commands.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            commands.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));
            return commands;
        }

        private void CanExecuteSelectPath(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = !selectShowing;
            e.Handled = true;
        }

        private void ExecuteSelectPath(object sender, ExecutedRoutedEventArgs e)
        {
            // The picker starts from the current redirect value.
            var dialog = UICommon.MakeDirectoryDialog("Select redirect path", RedirectUri);
            selectShowing = true;
            try
            {
                var parent = (Window)View;
                // The picker's result is tested against CommonFileDialogResult.Ok, so a cancelled
                // picker leaves RedirectUri unchanged.
                if (dialog.ShowDialog(parent) == CommonFileDialogResult.Ok)
                {
                    RedirectUri = dialog.FileName;
                    // The field is set directly, so the binding has to be told about the change by
                    // name.
                    ViewModel.OnPropertyChanged("RedirectUri");
                }
            }
            finally
            {
                // This runs even if the dialog throws, so Select Path becomes usable again.
                selectShowing = false;
            }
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
            // If validation fails, a message is shown and the window stays open. Setting
            // DialogResult to true closes a window that was opened with ShowDialog.
            if (View is Window w && ValidateInput())
            {
                w.DialogResult = true;
            }
        }
    }
}
