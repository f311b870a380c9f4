/*
 * Exposes an object-definition item's content to its view: each display property reads straight
 * from the wrapped content, the constructor assigns the results context menu, and Connect passes
 * an element to the base class only when it is an ObjectDefinitionItemView.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;

namespace Pelvetro.WPF
{
    public class ObjectDefinitionItemViewModel : ViewModelBase
    {
        private readonly ObjectDefinitionItemContent itemContent;

        public override ContentBase Content => itemContent;

        public String Name => itemContent.Name;
        public String Namespace => itemContent.Namespace;
        /// <summary>
        /// Returns the view model held by the content's type expression, not the expression itself.
        /// </summary>
        public ViewModelBase TypeExpression => itemContent.TypeExpression.ViewModel;

        public String ImageSource => UICommon.GetImageString(ImageType.ObjectDefinition);

        public ObservableCollection<ObjectDefinitionLinkViewModel> Items => itemContent.Items;
        public Brush Background => itemContent.Background;

        public ObjectDefinitionItemViewModel(ObjectDefinitionItemContent itemContent)
	    {
            this.itemContent = itemContent;
            CurrentMenu = ObjectBrowserResultsContextMenu.Menu;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            // Any other element type is silently ignored, so the base connection never runs for
            // it.
            if (frameworkElement is ObjectDefinitionItemView)
            {
                base.Connect(frameworkElement);
            }
        }
    }
}
