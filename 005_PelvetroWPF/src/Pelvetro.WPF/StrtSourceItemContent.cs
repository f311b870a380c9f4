/*
 * Holds the display name, tooltip and list position for one start window file entry, and is used
 * for recent files, example files and the resume item. On construction it creates its own
 * StrtRecentFileItemViewModel after setting the values that view model reads.
 */
#region Using Directives

using System;
using Pelvetro.Engine;

#endregion

namespace Pelvetro.WPF
{
    public class StrtRecentFileItemContent : ContentBase
    {
        #region Public Properties

        public string DisplayName { get; }
        public string ToolTip { get; }
        public int Index { get; private set; }

        #endregion

        #region Constructors

        public StrtRecentFileItemContent(string displayName, string toolTip, int index, ContentBase parentContent)
            : base(parentContent)
        {
            DisplayName = displayName;
            ToolTip = toolTip;
            Index = index;

            ViewModel = new StrtRecentFileItemViewModel(this);
        }

        #endregion
    }
}
