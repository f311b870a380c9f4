/*
 * Represents a link to another definition of an object, shown with a name, a tooltip, an icon and
 * a beige background while highlighted. Go to definition and Find both act on the linked item. The
 * view model forwards the display properties. Because Background is computed from Highlight, the
 * content raises its change notice through the view model each time the highlight is set or
 * cleared.
 */
using System.Windows;
using System.Windows.Media;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Zenlavik.WPF
{
    /// <summary>
    /// A link from an object module item to another definition of the same object (in another module or library);
    /// Go to definition opens that module.
    /// </summary>
    public class ObjectDefinitionLinkContent : HighlightedContentBase
    {
        public ModuleItemContainer ModuleItem { get; }

        public string Name
        {
            get { return ModuleItem.ToString() + " - " + ModuleItem.Container.Member.Name; }
        }

        public string ToolTip
        {
            get { return ModuleItem.Owner.Member.Name + ": " + ModuleItem.Container.Member.Name; }
        }

        public string ImageSource
        {
            get { return UICommon.GetImageForMember(ModuleItem.Container.Member, false); }
        }

        public Brush Background
        {
            get { return Highlight ? Brushes.Beige : Brushes.Transparent; }
        }

        public ObjectDefinitionLinkContent(ModuleItemContainer moduleItem, ContentBase parentContent)
            : base(parentContent)
        {
            ModuleItem = moduleItem;
            ViewModel = new ObjectDefinitionLinkViewModel(this);
        }

        internal override void SetHighlight()
        {
            base.SetHighlight();
            // Background has no setter that could raise a notification, so the binding refreshes
            // only through this explicit notice; ClearHighlight does the same.
            ViewModel.OnPropertyChanged("Background");
        }

        internal override void ClearHighlight(System.Collections.Generic.IEnumerable<ContentBase> excludedItems = null)
        {
            base.ClearHighlight(excludedItems);
            ViewModel.OnPropertyChanged("Background");
        }

        internal override bool CanGoToDefinition()
        {
            // Go to definition is offered for every link, with no condition.
            return true;
        }

        internal override void GoToDefinition()
        {
            // The jump is sent through ProcessCommand as a GoToObject command for the linked item,
            // rather than opening the module directly.
            ProcessCommand(new GoToObject(ModuleItem));
        }

        internal override bool IsFindReplaceEnabled()
        {
            return true;
        }

        internal override MathOnlyObj GetFindExpression()
        {
            // The search expression is built from the linked item's name id and type definition,
            // so Find looks for that object.
            return MathCommon.NewFindExpression(ModuleItem.Item.NameID, ModuleItem.Item.TypeDefinition);
        }
    }

    public class ObjectDefinitionLinkViewModel : ViewModelBase
    {
        private readonly ObjectDefinitionLinkContent content;

        public override ContentBase Content
        {
            get { return content; }
        }

        public string Name
        {
            get { return content.Name; }
        }

        public string ToolTip
        {
            get { return content.ToolTip; }
        }

        public string ImageSource
        {
            get { return content.ImageSource; }
        }

        public Brush Background
        {
            get { return content.Background; }
        }

        public ObjectDefinitionLinkViewModel(ObjectDefinitionLinkContent content)
        {
            this.content = content;
            // Every link view model uses the one shared link context menu.
            CurrentMenu = ObjectDefinitionLinkContextMenu.Menu;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            // Disconnect removes exactly these two handlers, so an element that is disconnected
            // and connected again does not end up with them attached twice.
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
        }
    }
}
