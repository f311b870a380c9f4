/*
 * Wraps one SymLocation for the start window's location lists, remembers its list index and
 * whether it was listed as online, and creates its view model last.
 */
#region Using Directives

using System;
using Pelvetro.Engine;

#endregion

namespace Pelvetro.WPF
{
    public class StrtLocationItemContent : ContentBase
    {
        #region Private Data Members

        private readonly bool isOnline;

        #endregion

        public SymLocation Location { get; private set; }
        public string DisplayName => Location.LocationName;
        /// <summary>
        /// Online items show the location's absolute URI, so they need a non-null LocationUri,
        /// which BuildOnlineLocations checks before creating them; local items use the location's
        /// own tooltip.
        /// </summary>
        public string ToolTip { get { return isOnline ? Location.LocationUri.AbsoluteUri : Location.ToolTip; } }
        public int Index { get; private set; }

        #region Constructors

        public StrtLocationItemContent(SymLocation location, int index, bool isOnline, ContentBase parentContent)
            : base(parentContent)
        {
            Location = location;
            Index = index;
            this.isOnline = isOnline;

            ViewModel = new StrtLocationItemViewModel(this);
        }

        #endregion
    }
}
