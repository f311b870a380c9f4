using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The configuration of a plugin, edited in the PluginConfigurationEditor: the items the plugin asks for, with the
    /// values saved for it. OK hands the edited items to the plugin manager, which saves them and reloads the plugin.
    /// </summary>
    public class PluginConfigurationContent : ContentBase
    {
        public PluginContainer Plugin { get; }

        /// <summary>
        /// When the plugin did not load, the file name stands in for the plugin name.
        /// </summary>
        public string PluginName => Plugin.Plugin?.Name ?? System.IO.Path.GetFileName(Plugin.PluginFileName);

        public string Version => Plugin.VersionInfo;

        public ObservableCollection<PluginConfigurationItem> Items { get; } = new ObservableCollection<PluginConfigurationItem>();

        public PluginConfigurationContent(ContentBase parentContent, PluginContainer plugin) : base(parentContent)
        {
            Plugin = plugin;

            // the plugin's items, with the values saved for it where there are any
            var saved = UICommon.Configuration.PluginConfigurationData.GetConfigurationData(plugin)?.Items ?? new List<PluginConfigurationItem>();
            // A loaded plugin decides which item names appear. Otherwise the saved items are
            // listed as they are.
            var items = plugin.Plugin?.GetConfigurationItems() ?? saved;
            foreach (var item in items)
            {
                // A saved value overrides the plugin's default, matched by name. Example: the
                // plugin offers A=1 and B=2, and A=5 is saved, so the editor shows A=5 and B=2.
                // Saved names the plugin no longer asks for are dropped.
                var value = saved.FirstOrDefault(s => s.Name == item.Name)?.Value ?? item.Value;
                Items.Add(new PluginConfigurationItem(item.Name, value));
            }

            ViewModel = new PluginConfigurationViewModel(this);
        }

        internal override CommandBindingCollection SetupCommands()
        {
            CommandBindingCollection commands = base.SetupCommands();
            commands.Add(new CommandBinding(CommandList.OkCommand, ExecuteOk));
            commands.Add(new CommandBinding(CommandList.CancelCommand, ExecuteCancel));
            return commands;
        }

        private void ExecuteOk(object sender, ExecutedRoutedEventArgs e)
        {
            // Saves the items and reloads the plugin before the window closes.
            DocumentController.PluginManager.UpdateConfiguration(Plugin, Items.ToList());
            // DialogResult is set only when the view is a Window. The command is marked handled
            // either way.
            if (View is Window window)
                window.DialogResult = true;
            e.Handled = true;
        }

        private void ExecuteCancel(object sender, ExecutedRoutedEventArgs e)
        {
            if (View is Window window)
                window.DialogResult = false;
            e.Handled = true;
        }
    }

    /// <summary>
    /// View model of the PluginConfigurationEditor: the plugin and its configuration items (Name, Value).
    /// </summary>
    public class PluginConfigurationViewModel : ViewModelBase
    {
        private readonly PluginConfigurationContent content;

        public override ContentBase Content => content;

        public string PluginName => content.PluginName;

        public string Version => content.Version;

        public ObservableCollection<PluginConfigurationItem> Items => content.Items;

        public PluginConfigurationViewModel(PluginConfigurationContent content)
        {
            this.content = content;
        }
    }
}
