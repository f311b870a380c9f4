/*
 * Wraps one object browser result for display: its name, namespace, read-only type expression and
 * one link per module item that defines the object. The pane sets and clears the highlight as the
 * result is selected, and the highlight picks the Background brush. Go To Definition follows the
 * links, and Find builds its expression from the result's name id and type definition.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// One object found by the object browser: its name, namespace and type definition,
    /// with a link to each object module item that defines it.
    /// </summary>
    public class ObjectDefinitionItemContent : HighlightedContentBase
    {
        private readonly ViewModelList<ObjectDefinitionLinkViewModel, ObjectDefinitionLinkContent> items;

        public OBResultItem ResultItem { get; }
        public string Name => ResultItem.Name;
        public string Namespace => ResultItem.Namespace;
        public MathExpressionContent TypeExpression { get; }
        public ObservableCollection<ObjectDefinitionLinkViewModel> Items => items.Items;

        /// <summary>
        /// This value is computed from Highlight, so both highlight overrides raise a "Background"
        /// change for the binding to re-read it.
        /// </summary>
        public Brush Background => Highlight ? Brushes.Beige : Brushes.Transparent;

        public ObjectDefinitionItemContent(OBResultItem resultItem, ContentBase parentContent) : base(parentContent)
        {
            ResultItem = resultItem;
            // The type expression gets no context menu and is made read-only. The pane generates
            // its display after adding the item.
            TypeExpression = new MathExpressionContent(resultItem.TypeDefinition, null, this);
            TypeExpression.SetEditable(false);

            items = new ViewModelList<ObjectDefinitionLinkViewModel, ObjectDefinitionLinkContent>();
            // Only math object definitions and object definitions supply module items. Any other
            // kind gets no links, which makes CanGoToDefinition false.
            IEnumerable<ModuleItemContainer> moduleItems = resultItem.ObjectDefinition switch
            {
                MathObjectDefinition mathDefinition => mathDefinition.ModuleItems,
                PelvetroObjectDefinition objectDefinition => objectDefinition.ModuleItems,
                _ => Enumerable.Empty<ModuleItemContainer>()
            };
            foreach (ModuleItemContainer moduleItem in moduleItems)
                items.Add(new ObjectDefinitionLinkContent(moduleItem, this));

            ViewModel = new ObjectDefinitionItemViewModel(this);
        }

        internal override void SetHighlight()
        {
            base.SetHighlight();
            ViewModel.OnPropertyChanged("Background");
        }

        internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
        {
            // The links are cleared before the item's own highlight.
            foreach (ObjectDefinitionLinkContent item in items)
                item.ClearHighlight(excludedItems);
            base.ClearHighlight(excludedItems);
            ViewModel.OnPropertyChanged("Background");
        }

        internal override bool CanGoToDefinition()
        {
            return items.Count > 0;
        }

        /// <summary>
        /// Goes to the first module item that defines the object.
        /// </summary>
        internal override void GoToDefinition()
        {
            // Only the first link is followed because the loop exits after it. With no links
            // nothing happens.
            foreach (ObjectDefinitionLinkContent item in items)
            {
                item.GoToDefinition();
                break;
            }
        }

        internal override bool IsFindReplaceEnabled()
        {
            return true;
        }

        internal override MathOnlyObj GetFindExpression()
        {
            // Searches by the object's name id together with the type definition of its object
            // definition.
            return MathCommon.NewFindExpression(ResultItem.NameID, ResultItem.ObjectDefinition.TypeDefinition);
        }

        public override void UpdateRendering()
        {
            TypeExpression.UpdateRendering();
        }

        public override void Shutdown()
        {
            items.Shutdown();
            TypeExpression.Shutdown();
            base.Shutdown();
        }
    }

    /// <summary>
    /// Context menu of an object in the object browser results.
    /// </summary>
    public class ObjectBrowserResultsContextMenu : ContextMenu
    {
        /// <summary>
        /// A single shared instance serves every result item.
        /// </summary>
        public static ObjectBrowserResultsContextMenu Menu = new ObjectBrowserResultsContextMenu();

        public ObjectBrowserResultsContextMenu()
            : base()
        {
            Items.Add(new MenuItem() { Command = CommandList.GoToDefinition });
            Items.Add(new MenuItem() { Command = CommandList.FindExpression });
        }
    }
}
