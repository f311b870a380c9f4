/*
 * Holds one location entry of a start list together with its position, and creates the view model
 * that displays it.
 */
using System;
using System.Windows;
using Pelvetro.Locations;
using Zenlavik.WPF.Resources;

namespace Zenlavik.WPF
{
    public class StrtLocationItemContent : ContentBase
    {
        private readonly bool isOnline;

        public PelvetroLocation Location { get; private set; }

        public string DisplayName => Location.LocationName;

        /// <summary>
        /// Online entries show the location's absolute URI, while the others show the location's
        /// own tooltip text.
        /// </summary>
        public string ToolTip => isOnline ? Location.LocationUri.AbsoluteUri : Location.ToolTip;

        public int Index { get; private set; }

        public StrtLocationItemContent(PelvetroLocation location, int index, bool isOnline, ContentBase parentContent)
            : base(parentContent)
        {
            this.Location = location;

            this.Index = index;

            this.isOnline = isOnline;

            // Each content object builds its own view model, so the two are always created in
            // pairs.
            this.ViewModel = new StrtLocationItemViewModel(this);
        }
    }
}
