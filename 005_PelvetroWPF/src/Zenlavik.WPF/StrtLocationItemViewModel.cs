/*
 * Exposes a location entry's name and tooltip to bindings by reading them from its content on
 * every access, and supplies the location image.
 */
using System.Windows;
using Pelvetro.WPF;
using Pelvetro.Locations;
using Zenlavik.WPF.Resources;

namespace Zenlavik.WPF
{
    public class StrtLocationItemViewModel : ViewModelBase
    {
        private readonly StrtLocationItemContent content;

        public string DisplayName => content.DisplayName;

        public string ToolTip => content.ToolTip;

        /// <summary>
        /// Virtual, so a derived view model may return another image.
        /// </summary>
        public virtual string ImageSource { get => UICommon.GetImageString(ImageType.Location); }

        public override ContentBase Content => content;

        public StrtLocationItemViewModel(StrtLocationItemContent content)
        {
            this.content = content;
        }
    }
}
