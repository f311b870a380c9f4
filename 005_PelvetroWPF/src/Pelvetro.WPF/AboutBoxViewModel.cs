/*
 * Exposes an AboutBoxContent to the view as read-only properties that each read straight through
 * to the content, so no values are copied and reads always reflect the content's current state.
 * The property names match the names the content passes to OnPropertyChanged, which lets a setter
 * on the content refresh the matching binding here.
 */
using System;
using System.Windows.Media;

namespace Pelvetro.WPF
{
    ///
    /// The AboutBox view model
    ///
    public class AboutBoxViewModel : ViewModelBase
    {
        private readonly AboutBoxContent content;

        ///
        /// Our content
        ///
        public override ContentBase Content => content;

        ///
        /// Publically available accessors matching content
        ///
        public ImageSource ApplicationLogo => content.ApplicationLogo;

        public string Title => content.Title;

        public string Description => content.Description;

        /// <summary>
        /// Returns the content's formatted version, trimmed to three parts when
        /// IsSemanticVersioning is set.
        /// </summary>
        public string Version => content.Version;

        public ImageSource PublisherLogo => content.PublisherLogo;

        public string Publisher => content.Publisher;

        public string Copyright => content.Copyright;

        public string HyperlinkText => content.HyperlinkText;

        public Uri Hyperlink => content.Hyperlink;

        public string AdditionalNotes => content.AdditionalNotes;

        /// 
        /// Constructor
        /// 
        /// The content being viewed
        public AboutBoxViewModel(AboutBoxContent content)
        {
            this.content    = content;
        }
    }
}
