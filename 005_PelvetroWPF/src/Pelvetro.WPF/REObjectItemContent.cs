/*
 * Builds a definition node for a math object, whose label always reads the object's current name.
 * Its children come from the object's group. UpdateCenterLines passes that same group to the
 * inherited overload.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Represents a definition node in RETreeView
    /// </summary>
    public class REObjectItemContent : RETreeItemContent
    {
        private readonly MathObj mathObj;
        public override string DisplayName => mathObj.Name;
        public override string ImageSource => UICommon.GetImageString(ImageType.ObjectDefinition);
        public override PaintObj DisplayObject => mathObj;
        public override bool ShowSymbol => false;

        public REObjectItemContent(MathObj mathObj, ContentBase parentContent) : base(parentContent)
        {
            this.mathObj = mathObj;
            items = new ViewModelList<RETreeItemViewModel, RETreeItemContent>();
            CurrentMenu = RenderingEditorObjectContextMenu.Menu;
            // Child nodes come from the object's group, not from the object itself.
            BuildChildNodes(mathObj.Group);
            ViewModel = new RETreeItemViewModel(this);
        }

        internal void UpdateCenterLines()
        {
            UpdateCenterLines(mathObj.Group);
        }
    }
}
