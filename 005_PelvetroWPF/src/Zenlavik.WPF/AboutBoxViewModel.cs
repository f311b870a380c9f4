/*
 * A read-only view model for the about box that forwards every display property to its
 * AboutBoxContent and re-reads it on each get; the content raises the change notifications, so
 * this class keeps no state beyond that reference.
 */
using System;
using System.Windows.Media;

namespace Zenlavik.WPF
{
    public class AboutBoxViewModel : ViewModelBase
    {
        readonly AboutBoxContent content;
        public override ContentBase Content { get { return content; } }

        public ImageSource ApplicationLogo => content.ApplicationLogo;
        public string Title => content.Title;
        public string Description => content.Description;
        public string Version => content.Version;
        public ImageSource PublisherLogo => content.PublisherLogo;
        public string Publisher => content.Publisher;
        public string Copyright => content.Copyright;
        public string HyperlinkText => content.HyperlinkText;  
        public Uri Hyperlink => content.Hyperlink;
        public string AdditionalNotes => content.AdditionalNotes;

        public AboutBoxViewModel(AboutBoxContent content)
        {
            this.content = content;
        }
    }
}
