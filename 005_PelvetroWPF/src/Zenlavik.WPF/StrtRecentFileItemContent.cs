/*
 * Holds a recent-file entry's display name, tooltip and position, all fixed at construction, and
 * creates the view model that displays it.
 */
using System;
using System.Windows;
using Pelvetro.Locations;
using Zenlavik.WPF.Resources;

namespace Zenlavik.WPF
{
    public class StrtRecentFileItemContent : ContentBase
    {
        public string DisplayName { get; }

        public string ToolTip { get; }

        public int Index { get; private set; }

        public StrtRecentFileItemContent(string displayName, string toolTip, int index, ContentBase parentContent)
            : base(parentContent)
        {
            this.DisplayName = displayName;
            this.ToolTip = toolTip;

            this.Index = index;

            // Created last, after the values it exposes are assigned.
            this.ViewModel = new StrtRecentFileItemViewModel(this);
        }
    }
}
