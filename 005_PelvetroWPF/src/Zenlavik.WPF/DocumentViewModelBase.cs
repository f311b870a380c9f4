/*
 * Exposes a document module's content to WPF bindings by forwarding the toolbar, properties,
 * tooltip, status text and both scroll offsets straight to the wrapped ModuleContentBase. It also
 * filters key presses, so those typed into the properties panel or its autocomplete never reach
 * the document's own key handling.
 */
namespace Zenlavik.WPF
{
    using System.Windows;
    using System.Windows.Input;

    public abstract class DocumentViewModelBase : EditableViewModelBase
    {
        /// <summary>
        /// This is the same object passed to the base constructor, kept with its module type so the
        /// forwarding properties can reach its properties, toolbar and status text.
        /// </summary>
        protected ModuleContentBase documentContent;

        #region Item Source Data
        public MathPropertiesViewModel PropertiesData => this.documentContent.PropertiesData;

        public TextEditToolbarViewModel ToolbarData => this.documentContent.ToolbarData;

        public string ToolTip => this.documentContent.ToolTip;

        /// <summary>
        /// Recomputed on every read; the content raises a change notification under this name when
        /// the status line may have changed.
        /// </summary>
        public string StatusText => documentContent.GetStatusBarText();
        #endregion

        #region Scrolling Properties

        public double ScrollOffsetHorizontal
        {
            get { return this.documentContent.ScrollOffsetHorizontal; }
            set { this.documentContent.ScrollOffsetHorizontal = value; }
        }

        public double ScrollOffsetVertical
        {
            get { return this.documentContent.ScrollOffsetVertical; }
            set { this.documentContent.ScrollOffsetVertical = value; }
        }

        #endregion Scrolling Properties

        public DocumentViewModelBase(ModuleContentBase content)
            : base(content)
        {
            this.documentContent = content;
        }

        #region abstract

        public override void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Returning early skips the base handler entirely, so keys typed in the properties
            // panel are not treated as document edits.
            if (this.IsFromPropertiesWindow(e.OriginalSource as FrameworkElement))
            {
                return;
            }

            base.PreviewKeyDown(sender, e);
        }

        private bool IsFromPropertiesWindow(FrameworkElement element)
        {
            // A null source, a source that is not a FrameworkElement, or one whose DataContext is
            // not a ViewModelBase yields false.
            if (element?.DataContext is ViewModelBase contextViewModel)
            {
                if (contextViewModel is MathPropertiesViewModel)
                {
                    return true;
                }

                // An autocomplete counts only when its content's parent is the properties content,
                // so autocomplete inside the document itself still passes keys through.
                if (contextViewModel is AutocompleteViewModel && 
                    contextViewModel.Content.ParentContent is MathPropertiesContent)
                {
                    return true;
                }
            }

            return false;
        }

        #endregion abstract
    }
}
