using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Performs the make replacement operation that performs the actual operation. 
    /// </summary>
    public class MakeReplacementCommmand : ActionCommandBase, IActionCommandController, IActionCommandDocChanged
    {
        /// <summary>
        /// Must be set before Execute or GetChangedOwners, since both read the document through it.
        /// </summary>
        public IContentEditor Controller { get; set;}

        /// <summary>
        /// List of items typed from the user to find and replace.
        /// </summary>
        public readonly List<FindItem> Selected;
        private HasChangedType isDocChanged;
        public override HasChangedType IsDocumentChanged
        { get { return this.isDocChanged; } }
        public MemberContainer Owner { get; set; }

        /// <summary>
        /// The constructor for make replacement command.
        /// </summary>
        /// <param name="selected"></param>
        public MakeReplacementCommmand(List<FindItem> selected) : base(ActionCommandType.FindMakeReplacements)
        {
            this.Selected = selected;
        }

        /// <summary>
        /// For each selected item, the member and the found expression are replaced and the item is
        /// marked Replaced. A build change is flagged only when an item carries an object to
        /// reindex or renames a module namespace. The document is always flagged changed.
        /// </summary>
        public override void Execute()
        {
            this.IsBuildChanged = false;
            foreach (FindItem findItem in this.Selected)
            {
                MemberContainer replaceContainer = Controller.Doc.ActiveLinkList.Get(findItem.ContainerID);
                replaceContainer.Member.FindAndReplace(findItem);
                findItem.GoToExpr.ReplaceBy(findItem.ReplaceExpression);
                findItem.Replaced = true;
                if (findItem.Item != null)
                {
                    // The object is reindexed under the owner of the container, not under the
                    // container itself.
                    MemberContainer newOwner = Controller.Doc.ActiveLinkList.Owner(replaceContainer);
                    this.Controller.IndexManager.ReindexObject(findItem.Item, newOwner);
                    this.IsBuildChanged = true;
                }
                if (findItem.IsObjectModuleNamespace)
                {
                    RenameModuleItems(GetModuleNamespace(findItem.GoToExpr, replaceContainer.Member as ObjectModule), replaceContainer, Controller);
                    this.IsBuildChanged = true;
                }
            }
            this.isDocChanged = HasChangedType.SetHasChanged;
            this.Status = ActionCommandStatus.Success;
        }

        /// <summary>
        /// Returns the ModuleNameSpace that matches the MathOnlyObj marking the goto
        /// </summary>
        /// <param name="namespaceExpr"></param>
        /// <param name="member"></param>
        /// <returns></returns>
        private ObjectModuleNamespace GetModuleNamespace(MathOnlyObj namespaceExpr, ObjectModule member)
        {
            // Matches by reference, not by name; returns null when nothing matches.
            foreach (ObjectModuleNamespace moduleNamespace in member.Items)
            {
                if (moduleNamespace.NamespaceExpr == namespaceExpr)
                { return moduleNamespace; }
            }
            return null;
        }

        /// <summary>
        /// Renames the objects in a module.
        /// </summary>
        /// <param name="moduleNamespace"> The module.</param>
        /// <param name="container">Container to receive the renamed objects.</param>
        /// <param name="controller">The content editor.</param>
        private static void RenameModuleItems(ObjectModuleNamespace moduleNamespace, MemberContainer container, IContentEditor controller)
        {
            // The renamed objects are indexed with both the container and its owner.
            MemberContainer newContainer = controller.Doc.ActiveLinkList.Owner(container);
            //Unindex the objects to be changed in case new names take the place of old names
            foreach (ObjectModuleItem moduleItem in moduleNamespace)
            {
                controller.IndexManager.DeleteObjectFromIndexer(moduleItem);
            }
            //Change the names
            foreach (ObjectModuleItem moduleItem in moduleNamespace)
            {
                // Each new name is registered from the item's own name together with the namespace
                // name.
                moduleItem.Rename(MathCommon.NameList.RegisterName(moduleItem.Item.Name, moduleNamespace.NamespaceExpr.Name));
            }
            //Reindex the objects
            foreach (ObjectModuleItem moduleItem in moduleNamespace)
            {
                controller.IndexManager.AddObjectToIndexer(moduleItem, container, newContainer);
                ObjectDefinitionTypeList definitionTypeList = (ObjectDefinitionTypeList)controller.GetObjectDefinitionList(moduleItem.Item.NameID);
                // The definition lists of renamed objects are flagged changed.
                if (definitionTypeList != null)
                { definitionTypeList.Changed = true; }
            }
        }
        /// <summary>
        /// Several items in one container report its owner only once, because the set drops
        /// duplicates.
        /// </summary>
        public IEnumerable<OwnerChanged> GetChangedOwners()
        {
            HashSet<MemberContainer> owners = new HashSet<MemberContainer>();
            foreach (FindItem findItem in this.Selected)
            {
                MemberContainer replaceContainer = Controller.Doc.ActiveLinkList.Get(findItem.ContainerID);
                owners.Add(Controller.Doc.ActiveLinkList.Owner(replaceContainer));
            }
            foreach (MemberContainer owner in owners)
            {
                yield return new OwnerChanged(owner, HasChangedType.SetHasChanged);
            }
        }
    }
}
