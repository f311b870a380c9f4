/*
 * Gives the bindings access to a StrtRecentFileItemContent by passing its name and tooltip
 * straight through and supplying the document image string.
 */
#region Using Directives

using Pelvetro.Engine;

#endregion

namespace Pelvetro.WPF
{
    public class StrtRecentFileItemViewModel : ViewModelBase
    {
        private readonly StrtRecentFileItemContent content;

        public string DisplayName => content.DisplayName;
        public string ToolTip => content.ToolTip;
        /// <summary>
        /// Virtual, so a derived view model can return a different image string.
        /// </summary>
        public virtual string ImageSource => UICommon.GetImageString(ImageType.Document);

        public override ContentBase Content => content;

        public StrtRecentFileItemViewModel(StrtRecentFileItemContent content)
        {
            this.content = content;
        }
    }
}
