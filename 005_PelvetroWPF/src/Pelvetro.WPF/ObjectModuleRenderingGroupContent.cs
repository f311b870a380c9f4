/*
 * Shows one rendering group of an object module item: its definition expression, edited through
 * RenderingGroupExpressionContent, above its list of renderings. Insertions and deletions of
 * renderings or of the whole group are sent as commands through ProcessCommand. AddItem and
 * DeleteRendering are what change the list of rendering contents. Queries that depend on the
 * highlight give the group's own highlight and the definition expression precedence over the
 * renderings. Ctrl and Shift clicks on renderings extend the highlight through the
 * HighlightableList. The view model hooks the mouse buttons and the shared context menu.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// One rendering group of an object module item: its rendering definition expression
    /// (the group's name, and optionally its rendering function) and the renderings of the group.
    /// </summary>
    public class ObjectModuleRenderingGroupContent : HighlightedContentBase
    {
        /// <summary>
        /// Using a HighlightableList lets Ctrl and Shift clicks highlight several renderings and
        /// answers highlight, ID and clipboard queries across them.
        /// </summary>
        private readonly HighlightableList<MathExpressionViewModel, ObjectModuleRenderingItemContent> renderings;

        public ObjectModuleItem ObjectItem { get; }
        public RenderingGroupDefinition Group { get; }
        /// <summary>
        /// Read live from Group, so the parameter edits in ChangeRenderingDefinitionFunction act on
        /// the model expression itself.
        /// </summary>
        public MathOnlyObj RenderingDefinitionExpr => Group.RenderingDefinitionExpr;
        public RenderingGroupExpressionContent DefinitionExpr { get; }
        public ObservableCollection<MathExpressionViewModel> Renderings => renderings.Items;

        public Brush Background => Highlight ? Brushes.Beige : Brushes.Transparent;

        public override bool RenderingChanged =>
            DefinitionExpr.RenderingChanged || renderings.Any(r => r.RenderingChanged);

        public ObjectModuleRenderingGroupContent(ObjectModuleItem item, RenderingGroupDefinition group, ContentBase parentContent) : base(parentContent)
        {
            ObjectItem = item;
            Group = group;
            DefinitionExpr = new RenderingGroupExpressionContent(group.RenderingDefinitionExpr, this);
            renderings = new HighlightableList<MathExpressionViewModel, ObjectModuleRenderingItemContent>();
            foreach (ObjectRendering rendering in group.Items)
                renderings.Add(new ObjectModuleRenderingItemContent(rendering, this));

            ViewModel = new ObjectModuleRenderingGroupViewModel(this);
        }

        /// <summary>
        /// The display is generated immediately because the item joins a list whose display already
        /// exists.
        /// </summary>
        public ObjectModuleRenderingItemContent AddItem(ObjectRendering rendering)
        {
            ObjectModuleRenderingItemContent item = new ObjectModuleRenderingItemContent(rendering, this);
            renderings.Add(item);
            item.GenerateDisplay(true);
            return item;
        }

        public void DeleteRendering(ObjectRendering rendering)
        {
            // A rendering that this group does not show is ignored. The item is removed from the
            // list before it is shut down.
            ObjectModuleRenderingItemContent item = renderings.FirstOrDefault(r => r.Rendering == rendering);
            if (item != null)
            {
                renderings.Remove(item);
                item.Shutdown();
            }
        }

        /// <summary>
        /// Whether the group already holds a rendering for the object with the given number of parameters.
        /// </summary>
        public bool HasRendering(int parameterCount)
        {
            // Checks the model's Group.Items, not the displayed list. For example, with renderings
            // of 0 and 2 parameters, HasRendering(2) is true and HasRendering(1) is false.
            return Group.Items.Any(r => r.ParameterCount == parameterCount);
        }

        /// <summary>
        /// Adds a generated rendering for the object with the given number of parameters.
        /// </summary>
        public void AddRendering(int nameId, int parameterCount)
        {
            // The rendering is generated from an object expression with this name id and
            // parameterCount parameters. It is inserted through a command rather than through
            // AddItem.
            MathOnlyObj expr = new MathOnlyObj(nameId, parameterCount);
            ObjectRendering rendering = new ObjectRendering(ObjectRendering.GeneratePSPRendering(expr));
            ProcessCommand(new ObjectModuleItemInsertRendering(rendering, this));
        }

        /// <summary>
        /// Adds (an empty box for) or removes the rendering function, the second parameter of the rendering definition.
        /// </summary>
        public void ChangeRenderingDefinitionFunction(bool addFunction)
        {
            // Only a switch from one parameter to two, or from two to one, changes the expression.
            // Adding when there are already two, or removing when there is one, leaves it as it
            // is. Parameter(2) is the second parameter.
            if (addFunction && RenderingDefinitionExpr.ParameterCount == 1)
                RenderingDefinitionExpr.Add(MathCommon.NewEmptyBox());
            else if (!addFunction && RenderingDefinitionExpr.ParameterCount == 2)
                RenderingDefinitionExpr.Remove(RenderingDefinitionExpr.Parameter(2));

            // These steps run in every case: the highlight is reset against the possibly changed
            // expression, which is then marked changed and redisplayed.
            DefinitionExpr.HighlightExpression.Reset(DefinitionExpr);
            DefinitionExpr.SetRenderingChanged(true);
            DefinitionExpr.GenerateDisplay(true);
        }

        internal ContentBase GetActiveContent()
        {
            // A highlighted definition wins, then the first highlighted rendering, then the group
            // itself.
            if (DefinitionExpr.HasHighlight())
                return DefinitionExpr;
            return renderings.GetHighlightedItems().FirstOrDefault() ?? (ContentBase)this;
        }

        public override void Shutdown()
        {
            renderings.Shutdown();
            DefinitionExpr.Shutdown();
            base.Shutdown();
        }

        internal override void GenerateDisplay(bool normalPriority = true)
        {
            DefinitionExpr.GenerateDisplay(normalPriority);
            foreach (ObjectModuleRenderingItemContent item in renderings)
                item.GenerateDisplay(normalPriority);
        }

        public override void UpdateRendering()
        {
            DefinitionExpr.UpdateRendering();
            foreach (ObjectModuleRenderingItemContent item in renderings)
                item.UpdateRendering();
        }

        public override IEnumerable<GenerateRenderingTask> BuildRenderingTasks()
        {
            // Tasks are yielded lazily, the definition's first and then each rendering's, in list
            // order.
            foreach (MathExpressionContent expr in GetExpressionList())
            {
                foreach (GenerateRenderingTask task in expr.BuildRenderingTasks())
                    yield return task;
            }
        }

        internal override bool HasHighlight()
        {
            return DefinitionExpr.HasHighlight() || renderings.HasHighlight() || base.HasHighlight();
        }

        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            // The children are cleared before the group's own highlight, and the derived
            // Background is re-read afterwards.
            DefinitionExpr.ClearHighlight(excludedItems);
            foreach (ObjectModuleRenderingItemContent item in renderings)
                item.ClearHighlight(excludedItems);
            base.ClearHighlight(excludedItems);
            ViewModel.OnPropertyChanged("Background");
        }

        internal override void SetHighlight()
        {
            base.SetHighlight();
            ViewModel.OnPropertyChanged("Background");
        }

        internal override IEnumerable<ContentBase> GetHighlightedItems()
        {
            // Items come in the order group, definition, renderings.
            if (Highlight)
                yield return this;
            if (DefinitionExpr.HasHighlight())
                yield return DefinitionExpr;
            foreach (ObjectModuleRenderingItemContent item in renderings.GetHighlightedItems())
                yield return item;
        }

        internal override bool HasID(int id)
        {
            return DefinitionExpr.HasID(id) || renderings.HasID(id) || base.HasID(id);
        }

        internal override IEnumerable<MathExpressionContent> GetExpressionList()
        {
            // The definition comes first, so each group's expressions follow the displayed order.
            yield return DefinitionExpr;
            foreach (ObjectModuleRenderingItemContent item in renderings)
                yield return item;
        }

        internal override IEnumerable<ContentBase> GetContentList()
        {
            return GetExpressionList();
        }

        internal override string ClipboardData(PelvetroClipboardFormat format)
        {
            // The definition's highlight takes precedence over the renderings' highlights.
            if (DefinitionExpr.HasHighlight())
                return DefinitionExpr.ClipboardData(format);
            return renderings.ClipboardData(format);
        }

        internal bool HighlightGoToExpr(GoToExpression gotoExpr)
        {
            // Only the definition expression is matched, not the renderings. A match highlights
            // it, flags it to be brought into view and marks it changed so it is redrawn.
            if (RenderingDefinitionExpr == gotoExpr.Expr)
            {
                DefinitionExpr.SetHighlight();
                DefinitionExpr.BringIntoViewFlag = true;
                DefinitionExpr.SetRenderingChanged(true);
                return true;
            }
            return false;
        }

        internal override bool DeleteNoneBefore()
        {
            // A highlighted group is deleted as a whole through a command when its parent is the
            // rendering list. The method reports true either way.
            if (Highlight)
            {
                if (ParentContent is ObjectModuleRenderingContent renderingContent)
                    ProcessCommand(new ObjectModuleItemDeleteRenderingGroup(this, renderingContent));
                return true;
            }

            // Only the first highlighted rendering is deleted in each call.
            ObjectModuleRenderingItemContent item = renderings.GetHighlightedItems().FirstOrDefault();
            if (item != null)
            {
                ProcessCommand(new ObjectModuleItemDeleteRendering(item.Rendering, this));
                return true;
            }
            return false;
        }

        internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            ObjectModuleRenderingGroupContextMenu.Menu.Update(this);
        }

        internal override void MouseLeftUpControl(ContentClickInfo info)
        {
            // A Ctrl click on a rendering is handled as far as CtrlHighlight reports. Clicks on
            // other content stay unhandled.
            if (info.ClickedContent is ObjectModuleRenderingItemContent item)
                info.Handled = renderings.CtrlHighlight(item);
        }

        internal override void MouseLeftUpShift(ContentClickInfo info)
        {
            if (info.ClickedContent is ObjectModuleRenderingItemContent item)
                info.Handled = renderings.ShiftHighlight(item);
        }
    }

    public class ObjectModuleRenderingGroupViewModel : ViewModelBase
    {
        private readonly ObjectModuleRenderingGroupContent content;
        public override ContentBase Content => content;

        public ViewModelBase DefinitionExpression => content.DefinitionExpr.ViewModel;
        public ObservableCollection<MathExpressionViewModel> Renderings => content.Renderings;
        public Brush Background => content.Background;

        public ObjectModuleRenderingGroupViewModel(ObjectModuleRenderingGroupContent content)
        {
            this.content = content;
            // Every group shares the static group menu, and ContextMenuOpening updates it for the
            // group that opens it.
            CurrentMenu = ObjectModuleRenderingGroupContextMenu.Menu;
        }

        public override void Connect(FrameworkElement frameworkElement)
        {
            base.Connect(frameworkElement);
            // These handlers are added after the base Connect and removed again in Disconnect.
            frameworkElement.MouseLeftButtonDown += MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp += MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown += MouseRightButtonDown;
        }

        public override void Disconnect(FrameworkElement frameworkElement)
        {
            base.Disconnect(frameworkElement);
            frameworkElement.MouseLeftButtonDown -= MouseLeftButtonDown;
            frameworkElement.MouseLeftButtonUp -= MouseLeftButtonUp;
            frameworkElement.MouseRightButtonDown -= MouseRightButtonDown;
        }
    }

    /// <summary>
    /// The rendering definition expression of a rendering group: RenderingDefinition(name) or RenderingDefinition(name, function).
    /// </summary>
    public class RenderingGroupExpressionContent : MathExpressionContent
    {
        /// <summary>
        /// Null when the parent is not a rendering group content.
        /// </summary>
        private ObjectModuleRenderingGroupContent GroupContent => ParentContent as ObjectModuleRenderingGroupContent;

        public RenderingGroupExpressionContent(MathOnlyObj expr, ContentBase parentContent)
            : base(expr, ObjectModuleRenderingDefinitionMenu.Menu, parentContent)
        {
            LeadingBox = ResourceManager.RenderingLeadBox;
        }

        internal override DocumentReplaceExpression GetReplaceExprCommand(ExpressionReplacement replacement)
        {
            // A replacement inside the definition becomes a document command bound to the group's
            // object item and group.
            return new DocumentReplaceRenderingDefinitionExpression(replacement, GroupContent.ObjectItem, GroupContent.Group);
        }

        internal override void ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // The shared definition menu is updated for the owning group before it opens.
            ObjectModuleRenderingDefinitionMenu.Menu.Update(GroupContent);
        }
    }
}
