/*
 * Gives the bindings access to a StrtLocationItemContent by passing its name and tooltip straight
 * through and supplying the location image string.
 */
#region Using Directives

using Pelvetro.Engine;

#endregion

namespace Pelvetro.WPF
{
    public class StrtLocationItemViewModel : ViewModelBase
    {
        #region Private Data Members

        private readonly StrtLocationItemContent content;

        #endregion

        public string DisplayName => content.DisplayName;
        public string ToolTip => content.ToolTip;
        /// <summary>
        /// Virtual, so a derived view model can return a different image string.
        /// </summary>
        public virtual string ImageSource => UICommon.GetImageString(ImageType.Location);

        public override ContentBase Content => content;

        #region Constructors

        public StrtLocationItemViewModel(StrtLocationItemContent content)
        {
            this.content = content;
        }

        #endregion
    }
}
