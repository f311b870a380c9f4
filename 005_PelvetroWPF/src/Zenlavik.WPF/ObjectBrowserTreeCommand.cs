/*
 * Builds the object browser's top-level tree into TreeNodes when executed. Execute creates four
 * root nodes (library, type, namespace and additional) and fills each with child nodes. Each child
 * holds a selector object for its entry. The library, type and namespace children come from the
 * Controller, which must be assigned before Execute. The additional root gets six fixed folders,
 * and the command ends with Status set to Done.
 */
using Zenlavik.Engine;
using Zenlavik.DataController;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.WPF
{
    public class ObjectBrowserTreeCommand : ActionCommandBase, IActionCommandController
    {
        private readonly ObjectBrowserTreeContent treeContent;
        /// <summary>
        /// The controller that sends this command
        /// </summary>
        public IContentEditor Controller { get; set; }

        /// <summary>
        /// After Execute this holds the four root nodes in library, type, namespace, additional
        /// order.
        /// </summary>
        public List<ObjectBrowserTreeItemContent> TreeNodes = new List<ObjectBrowserTreeItemContent>();

        public ObjectBrowserTreeCommand(ObjectBrowserTreeContent treeContent)
            : base(Zenlavik.Engine.ActionCommandType.ObjectBrowserTreeCommand)
        {
            this.treeContent = treeContent;
        }

        public override void Execute()
        {
            // Each root takes the tree content as its parent and no selector, and its label comes
            // from OBSelector.GroupName.
            var libraryRoot = new ObjectBrowserTreeItemContent(treeContent,
                OBSelector.GroupName(OBSelectorType.Library), ImageType.LibraryRoot, null);

            var typeRoot = new ObjectBrowserTreeItemContent(treeContent, 
                OBSelector.GroupName(OBSelectorType.Type), ImageType.Folder, null);

            var namespaceRoot = new ObjectBrowserTreeItemContent(treeContent,
                OBSelector.GroupName(OBSelectorType.Namespace), ImageType.Folder, null);

            var additionalRoot = new ObjectBrowserTreeItemContent(treeContent,
                OBSelector.GroupName(OBSelectorType.Additional), ImageType.Folder, null);

            TreeNodes.Add(libraryRoot);
            TreeNodes.Add(typeRoot);
            TreeNodes.Add(namespaceRoot);
            TreeNodes.Add(additionalRoot);

            // Add libraries
            foreach (MemberContainer item in Controller.GetLibraryContainers(-1).Reverse().ToList())
            {
                // Libraries are added in the reverse of the order the controller returns them.
                // Each selector keeps only the container ID, and the label is the member name.
                var selector = new OBLibrarySelectorItem(item.ID);
                var node = new ObjectBrowserTreeItemContent(libraryRoot, item.Member.Name, ImageType.Library, selector);

                libraryRoot.Add(node);
            }

            // Add variables
            var variableTypeNode = new ObjectBrowserTreeItemContent(typeRoot, "Variable type", 
                ImageType.ObjectDefinition, new OBTypeVariableSelectorItem());
            // The Variable type entry is added before the loop, so it stays first, ahead of the
            // sorted type names.
            typeRoot.Add(variableTypeNode);

            // Add types
            foreach (var name in 
                Controller.GetTypeList().Select(t => MathCommon.NameList.GetName(t.NameID)).OrderBy(name => name))
            {
                // Each type node's selector is keyed by the type's name text rather than by an ID.
                var selector = new OBTypeSelectorItem(name);
                var node = new ObjectBrowserTreeItemContent(typeRoot, name, ImageType.ObjectDefinition, selector);
                typeRoot.Add(node);
            }

            // Add namespaces
            var link = Controller.Doc.ActiveLinkList.GetSingleNode(MemberType.Namespace);
            // GetSingleNode must find a namespace node in the active link list, because a null
            // result makes link.Child throw NullReferenceException.
            foreach (var item in Controller.GetNamespaceList(link.Child))
            {
                var selector = new OBNamespaceSelectorItem(item);
                var node = new ObjectBrowserTreeItemContent(namespaceRoot, item, ImageType.ObjectDefinition, selector);
                namespaceRoot.Add(node);
            }

            // The six additional folders reuse these two locals, and each folder gets its own
            // selector type and a fixed label, in the order shown.
            OBSelectorItem selectorItem;
            ObjectBrowserTreeItemContent selectorNode;

            // Additional - Built in objects
            selectorItem = new OBBuiltInObjectSelector();
            selectorNode = new ObjectBrowserTreeItemContent(additionalRoot, "Built in objects",
                ImageType.Folder, selectorItem);
            additionalRoot.Add(selectorNode);

            // Additional - Built in functions
            selectorItem = new OBBuiltInFunctionSelector();
            selectorNode = new ObjectBrowserTreeItemContent(additionalRoot, "Built in functions",
                ImageType.Folder, selectorItem);
            additionalRoot.Add(selectorNode);

            // Additional - Sym functions
            selectorItem = new OBSymFunctionSelector();
            selectorNode = new ObjectBrowserTreeItemContent(additionalRoot, "Sym functions",
                ImageType.Folder, selectorItem);
            additionalRoot.Add(selectorNode);

            // Additional - Evaluated objects
            selectorItem = new OBEvaluatedObjectSelector();
            selectorNode = new ObjectBrowserTreeItemContent(additionalRoot, "Evaluated objects",
                ImageType.Folder, selectorItem);
            additionalRoot.Add(selectorNode);

            // Additional - Is type
            selectorItem = new OBIsTypeSelector();
            selectorNode = new ObjectBrowserTreeItemContent(additionalRoot, "Is type",
                ImageType.Folder, selectorItem);
            additionalRoot.Add(selectorNode);

            // Additional - Other objects
            selectorItem = new OBOtherObjectSelector();
            selectorNode = new ObjectBrowserTreeItemContent(additionalRoot, "Other objects",
                ImageType.Folder, selectorItem);
            additionalRoot.Add(selectorNode);

            Status = Engine.ActionCommandStatus.Done;
        }
    }
}
