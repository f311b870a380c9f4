/*
 * Backs the version-picker dialog for a library location. The constructor fills a list of
 * formatted version strings and the preselected version from the parent item, then creates the
 * view model. OK and Cancel close the window with true or false. The caller reads SelectedItem
 * afterwards.
 */
using Zenlavik.Engine;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;

namespace Zenlavik.WPF
{
    public class SelectLocationVersionContent : ContentBase
    {
        public string LocationName;
        public List<string> Items = new List<string>();
        public string SelectedItem;

        public SelectLocationVersionContent(ContentBase parentContent, LocationTreeType treeType)
            : base(parentContent)
        {
            // Only a LibraryLocationsItemContent parent provides data. With any other parent,
            // Items stays empty and LocationName stays null.
            if (parentContent is LibraryLocationsItemContent content)
            {
                // The location is validated before its versions are listed.
                content.Location.Validate();
                SelectedItem = content.Version;
                SymLocation location = content.Location;
                foreach (var version in location.Versions)
                {
                    // In the location-list tree the development version is left out; every other
                    // tree type lists all versions.
                    if (treeType != LocationTreeType.LocationList || version != location.DevelopmentVersion)
                    {
                        // Versions are zero-padded to four digits, so 7 becomes 0007.
                        Items.Add(version.ToString("D4"));
                    }
                }
                LocationName = location.LocationName;
            }
            ViewModel = new SelectLocationVersionViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            var commands = base.SetupCommands();
            commands.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            commands.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));
            return commands;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            if (View is Window w)
            {
                w.DialogResult = true;
            }
        }

        private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (View is Window w)
            {
                w.DialogResult = false;
            }
        }
    }
}
