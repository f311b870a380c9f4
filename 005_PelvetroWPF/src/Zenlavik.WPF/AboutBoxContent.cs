/*
 * Holds the text, images and link shown in the about box, filled once in the constructor from the
 * entry assembly's name, version and attributes. Each setter stores its value and, when it
 * changes, raises a change notification under the matching name through the AboutBoxViewModel made
 * in the constructor. That view model's same-named read-only properties read the current values
 * back from this object, so bound views refresh.
 */
using System.Windows.Media;
using System.Reflection;
using System;

namespace Zenlavik.WPF
{
    public class AboutBoxContent : ContentBase
    {
        ImageSource applicationLogo;
        public ImageSource ApplicationLogo
        {
            get
            {
                return applicationLogo;
            }

            set
            {
                if (applicationLogo != value)
                {
                    applicationLogo = value;
                    ViewModel.OnPropertyChanged("ApplicationLogo");
                }
            }
        }

        string title;

        public string Title
        {
            get
            {
                return title;
            }

            set
            {
                if (title != value)
                {
                    title = value;
                    ViewModel.OnPropertyChanged("Title");
                }
            }
        }

        string description;

        public string Description
        {
            get
            {
                return description;
            }

            set
            {
                if (description != value)
                {
                    description = value;
                    ViewModel.OnPropertyChanged("Description");
                }
            }
        }

        bool isSemanticVersioning;
        public bool IsSemanticVersioning
        {
            get
            { return isSemanticVersioning; }
            // Raises "Version" rather than its own name, because the flag only changes what the
            // Version getter returns; it notifies even when the value is unchanged.
            set
            {
                isSemanticVersioning = value;
                ViewModel.OnPropertyChanged("Version");
            }
        }

        string version;
        public string Version
        {
            get
            {
                if (IsSemanticVersioning)
                {
                    string[] parts = version.Split('.');
                    return string.Format("{0}.{1}.{2}", parts[0], parts[1], parts[2]);
                }
                else
                    return version;
            }

            set
            {
                if (version != value)
                {
                    version = value;
                    ViewModel.OnPropertyChanged("Version");
                }
            }
        }

        ImageSource publisherLogo;
        public ImageSource PublisherLogo
        {
            get
            {
                return publisherLogo;
            }

            set
            {
                if (publisherLogo != value)
                {
                    publisherLogo = value;
                    ViewModel.OnPropertyChanged("PublisherLogo");
                }
            }
        }

        string publisher;
        public string Publisher
        {
            get
            {
                return publisher;
            }

            set
            {
                if (publisher != value)
                {
                    publisher = value;
                    ViewModel.OnPropertyChanged("Publisher");
                }
            }
        }


        string copyright;

        public string Copyright
        {
            get
            {
                return copyright;
            }

            set
            {
                if (copyright != value)
                {
                    copyright = value;
                    ViewModel.OnPropertyChanged("Copyright");
                }
            }
        }

        string additionalNotes;

        public string AdditionalNotes
        {
            get
            {
                return additionalNotes;
            }

            set
            {
                if (additionalNotes != value)
                {
                    additionalNotes = value;
                    ViewModel.OnPropertyChanged("AdditionalNotes"); ;
                }
            }
        }
        
        string hyperlinkText;
        public string HyperlinkText
        {
            get 
            { 
                return hyperlinkText; 
            }
            set
            {
                // new Uri throws for null or for text that is not an absolute URI, and the empty
                // catch then leaves both HyperlinkText and Hyperlink unchanged, so only parseable
                // text is stored; on success Hyperlink raises its own notification before
                // HyperlinkText's.
                try
                {
                    Hyperlink = new Uri(value);
                    hyperlinkText = value;
                    ViewModel.OnPropertyChanged("HyperlinkText");
                }
                catch
                {
                }
            }
        }
        
        Uri hyperlink;

        public Uri Hyperlink
        {
            get
            {
                return hyperlink;
            }

            set
            {
                if (hyperlink != value)
                {
                    hyperlink = value;
                    ViewModel.OnPropertyChanged("Hyperlink");
                }
            }
        }



        /// <summary>
        /// There is no parent content; the view model must exist before any setter runs, since
        /// every setter notifies through it.
        /// </summary>
        public AboutBoxContent():base(null)
        {
            ViewModel = new AboutBoxViewModel(this);


            // Get values
            Assembly asm = Assembly.GetEntryAssembly();
            // Assigning the fields directly rather than the properties raises no notifications
            // while the object is still being built.
            this.version = asm.GetName().Version.ToString();
            this.title = asm.GetName().Name;
            
            this.description = "Sym is a tool for creating and manipulating a wide variety of symbolic content.";

            AssemblyCopyrightAttribute copyright = Attribute.GetCustomAttribute(asm, typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute;
            AssemblyDescriptionAttribute description = Attribute.GetCustomAttribute(asm, typeof(AssemblyDescriptionAttribute)) as AssemblyDescriptionAttribute;
            AssemblyCompanyAttribute company = Attribute.GetCustomAttribute(asm, typeof(AssemblyCompanyAttribute)) as AssemblyCompanyAttribute;
        
            this.copyright = copyright.Copyright;
            this.description = description.Description;
            this.publisher = company.Company;

            // A pack URI addresses an image compiled as a resource into the named assembly;
            // ImageSourceConverter turns the string into an ImageSource the same way XAML does for
            // an image source attribute.
            string packUri = "pack://application:,,,/Pelvetro.WPF;component/Images/Sym.ico";

            ImageSourceConverter converter = new ImageSourceConverter();
            this.applicationLogo = converter.ConvertFromString(packUri) as ImageSource;

        }
    }
}
