using System;
using System.Windows;

namespace Zenlavik.WPF
{
    public class StrtLocationItemContent : ContentBase
    {
        private readonly bool isOnline;

        public SymLocation Location { get; private set; }

        public string DisplayName => Location.LocationName;

        public string ToolTip => isOnline ? Location.LocationUri.AbsoluteUri : Location.ToolTip;

        public int Index { get; private set; }

        public StrtLocationItemContent(SymLocation location, int index, bool isOnline, ContentBase parentContent)
            : base(parentContent)
        {
            this.Location = location;

            this.Index = index;

            this.isOnline = isOnline;

            this.ViewModel = new StrtLocationItemViewModel(this);
        }
    }
}
