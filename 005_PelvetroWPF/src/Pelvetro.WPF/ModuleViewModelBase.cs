/*
 * View model base for modules. It forwards the properties, toolbar, tooltip, status text, scroll
 * offsets and zoom to the ModuleContentBase it wraps, so the view binds to the content's state.
 * Key presses that start in the properties panel, or in an autocomplete owned by that panel, are
 * kept away from the editor's key handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using MessageBox = Xceed.Wpf.Toolkit.MessageBox;

namespace Pelvetro.WPF
{
    public abstract class ModuleViewModelBase : EditableViewModelBase
    {
        #region Constructor

        protected ModuleContentBase documentContent;

        public ModuleViewModelBase(ModuleContentBase content) : base(content)
        {
            documentContent = content;
        }

        public MathPropertiesViewModel PropertiesData
        {
            get { return documentContent.PropertiesData; }
        }

        public TextEditToolbarViewModel ToolbarData
        {
            get { return documentContent.ToolbarData; }
        }

        public string ToolTip
        {
            get { return documentContent.ToolTip; }
        }

        /// <summary>
        /// Rebuilt on every read; the content raises PropertyChanged for StatusText so that
        /// bindings read it again.
        /// </summary>
        public string StatusText => documentContent.GetStatusBarText();

        public double ScrollOffsetHorizontal
        {
            get => documentContent.ScrollOffsetHorizontal;
            // The setters write through to the content, and the zoom commands read those values
            // when they rescale.
            set => documentContent.ScrollOffsetHorizontal = value;
        }

        public double ScrollOffsetVertical
        {
            get => documentContent.ScrollOffsetVertical;
            set => documentContent.ScrollOffsetVertical = value;
        }

        public int ZoomSetting => documentContent.ZoomSetting;

        public ScaleTransform Zoom => documentContent.Zoom;
        #endregion Constructor

        public override void PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Returns without calling the base, so the editor's key handling does not act on
            // typing in the properties panel.
            if (IsFromPropertiesWindow(e.OriginalSource as FrameworkElement))
                return;

            base.PreviewKeyDown(sender, e);
        }

        private static bool IsFromPropertiesWindow(FrameworkElement element)
        {
            // Decided by the element's DataContext: either a MathPropertiesViewModel, or an
            // AutocompleteViewModel whose content's parent is the properties content.
            if (element.DataContext is ViewModelBase viewModelBase)
            {
                if (viewModelBase is MathPropertiesViewModel)
                    return true;
                if (viewModelBase is AutocompleteViewModel
                    && viewModelBase.Content.ParentContent is MathPropertiesContent)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
