namespace Pelvetro.WPF
{
    using System;
    using System.ComponentModel;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Media;
    using static Pelvetro.Engine.MathCommon;

    ///
    /// The AboutBox content model
    ///
    public class AboutBoxContent : ContentBase
    {
        /// <summary>
        /// Text fields start empty rather than null, so a getter returns an empty string for any
        /// value the constructor or a caller never set.
        /// </summary>
        private string title = string.Empty;
        private string description = string.Empty;
        private string version = string.Empty;
        private string copyright = string.Empty;
        private string additionalNotes = string.Empty;
        private string hyperlinkText = string.Empty;
        private string publisher = string.Empty;

        /// <summary>
        /// Image and link fields start null; the constructor fills only applicationLogo and
        /// hyperlink, so PublisherLogo stays null until a caller sets it.
        /// </summary>
        private ImageSource applicationLogo;
        private ImageSource publisherLogo;
        private Uri hyperlink;
        private bool isSemanticVersioning;        

        ///
        /// The view-supplied application logo to display
        ///
        public ImageSource ApplicationLogo
        {
            get => applicationLogo;
            set
            {
                // ImageSource is compared by reference, so assigning the same image object again
                // raises no notification.
                if (this.applicationLogo != value)
                {
                    this.applicationLogo = value;
                    this.ViewModel.OnPropertyChanged("ApplicationLogo");
                }
            }
        }

        ///
        /// The title
        ///
        public string Title
        {
            get => this.title;
            set
            {
                if (this.title != value)
                {
                    this.title = value;
                    this.ViewModel.OnPropertyChanged("Title");
                }
            }
        }

        ///
        /// The description
        ///
        public string Description
        {
            get => this.description;
            set
            {
                if (this.description != value)
                {
                    this.description = value;
                    this.ViewModel.OnPropertyChanged("Description");
                }
            }
        }

        /// <summary>
        /// Raises a change for Version rather than for this flag, because the flag only changes how
        /// the Version getter formats the stored string; there is no equality check, so every
        /// assignment notifies.
        /// </summary>
        public bool IsSemanticVersioning
        {
            get => isSemanticVersioning;
            set
            {
                this.isSemanticVersioning = value;
                this.ViewModel.OnPropertyChanged("Version");
            }
        }

        ///
        /// The version
        ///
        public string Version
        {
            get
            {
                if (IsSemanticVersioning)
                {
                    // get the major.minor.build
                    var items = this.version.Split('.');
                    return $"{items[0]}.{items[1]}.{items[2]}";
                }

                return this.version;
            }
            set
            {
                if (this.version != value)
                {
                    // The unformatted string is stored and formatting happens in the getter, so
                    // switching IsSemanticVersioning later still has the full value to work from.
                    this.version = value;
                    this.ViewModel.OnPropertyChanged("Version");
                }
            }
        }

        ///
        /// The view-supplied publisher logo to display
        ///
        public ImageSource PublisherLogo
        {
            get => publisherLogo;
            set
            {
                if (this.publisherLogo != value)
                {
                    this.publisherLogo = value;
                    this.ViewModel.OnPropertyChanged("PublisherLogo");
                }
            }
        }

        ///
        /// The publisher
        ///
        public string Publisher
        {
            get => this.publisher;
            set
            {
                if (this.publisher != value)
                {
                    this.publisher = value;
                    this.ViewModel.OnPropertyChanged("Publisher");
                }
            }
        }

        ///
        /// The copyright
        ///
        public string Copyright
        {
            get => this.copyright;
            set
            {
                if (this.copyright != value)
                {
                    this.copyright = value;
                    this.ViewModel.OnPropertyChanged("Copyright");
                }
            }
        }

        ///
        ///  The chosen hyperlink text
        ///
        public string HyperlinkText
        {
            get => hyperlinkText;
            set
            {
                // Unlike the setters above, HyperlinkText, Hyperlink and AdditionalNotes notify on
                // every assignment, even when the value is unchanged.
                this.hyperlinkText = value;
                this.ViewModel.OnPropertyChanged("HyperlinkText");
            }
        }

        ///
        /// The url
        ///
        public Uri Hyperlink
        {
            get => hyperlink;
            set
            {
                this.hyperlink = value;
                this.ViewModel.OnPropertyChanged("Hyperlink");
            }
        }

        ///
        /// The additional notes
        ///
        public string AdditionalNotes
        {
            get => additionalNotes;
            set
            {
                this.additionalNotes = value;
                this.ViewModel.OnPropertyChanged("AdditionalNotes");
            }
        }   

        /// 
        /// Constructor
        /// 
        public AboutBoxContent() : base(null)
        {
            // A view model is needed to get content from a window view that uses the ContentProperty            
            ViewModel = new AboutBoxViewModel(this);

            // These two go through the property setters, which call ViewModel.OnPropertyChanged,
            // so the view model must already exist here.
            Hyperlink               = new Uri(@"https://sysania.example", UriKind.Absolute);
            HyperlinkText           = "sysania.example";

            // The entry assembly is the executable that started the process, so the title and
            // version describe the application rather than this library.
            var assembly    = Assembly.GetEntryAssembly();

            version     = assembly.GetName().Version.ToString();
            title       = assembly.GetName().Name;
            // Fallback text, used only when the entry assembly has no
            // AssemblyDescriptionAttribute; it is replaced a few lines below otherwise.
            description = "Sym is a tool for creating and manipulating a wide variety of symbolic content.";

            // grab the copyright info, if available
            var copyrightAttribute  = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;            
            if (copyrightAttribute != null)
            {
                copyright   = copyrightAttribute.Copyright;
            }

            // grab the description info, if available
            var descriptionProp    = Attribute.GetCustomAttribute(assembly, typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute;            
            if (descriptionProp != null)
            {
                description   = descriptionProp.Description;
            }

            // grab the company info, if available
            var companyAttribute    = Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;          
            if (companyAttribute != null)
            {
                // The company attribute becomes the publisher; without it the publisher stays
                // empty.
                publisher   = companyAttribute.Company;
            }

            // have to hardcode where to get the logo
            string appLogoElementPath   = @"pack://application:,,,/Sym.WPF;component/Images/Sym.ico";
            ImageSourceConverter cvtr   = new ImageSourceConverter();
            // Resolves the pack URI to an image resource in the referenced assembly and stores it
            // in the field directly, so, like the other field writes here, it raises no
            // notification.
            applicationLogo = (ImageSource)cvtr.ConvertFromString(appLogoElementPath);
        }
    }
}
