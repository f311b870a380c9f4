/*
 * Wraps a ConfirmationMessageContent for binding. Title and message are read-only, while DontShow
 * writes straight back to the content's public field, which the content's OK handler checks before
 * recording the key.
 */
namespace Pelvetro.WPF
{
    ///
    /// The ConfirmationMessageViewModel view model
    ///
    public class ConfirmationMessageViewModel : ViewModelBase
    {
        private readonly ConfirmationMessageContent content;


        ///
        /// Our content
        ///
        public override ContentBase Content => content;


        public string Title => content.Title;

        public string Message => content.Message;

        public bool DontShow
        {
            get => content.DontShow;
            set => content.DontShow = value;
        }        

        /// 
        /// Constructor
        /// 
        /// The content being viewed
        public ConfirmationMessageViewModel(ConfirmationMessageContent content)
        {
            this.content = content;
        }
    }
}
