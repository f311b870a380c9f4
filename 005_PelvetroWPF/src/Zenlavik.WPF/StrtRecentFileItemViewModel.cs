/*
 * Passes a recent-file entry's name and tooltip from its content to bindings, reading them on
 * every access, and supplies the document image.
 */
using System.Windows;
using Pelvetro.WPF;

namespace Zenlavik.WPF
{
    public class StrtRecentFileItemViewModel : ViewModelBase
    {
        private readonly StrtRecentFileItemContent content;

        public string DisplayName => content.DisplayName;

        public string ToolTip => content.ToolTip;

        /// <summary>
        /// Virtual, so a derived view model may return another image.
        /// </summary>
        public virtual string ImageSource { get => UICommon.GetImageString(ImageType.Document); }

        public override ContentBase Content => content;

        public StrtRecentFileItemViewModel(StrtRecentFileItemContent content)
        {
            this.content = content;
        }
    }
}
