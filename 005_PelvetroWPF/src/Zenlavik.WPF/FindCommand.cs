/*
 * Commands behind find and replace. FindCommand and ReplaceCommand only open the find/replace form
 * in the matching mode with a starting expression, and clear SetHasChanged.
 * MakeReplacementCommmand applies the FindItems the user selected: it looks each one up by
 * container ID in the document's active link list, replaces it in the member and in its
 * expression, and reindexes it when it touches an object or a module namespace. GetChangedOwners
 * then reports each owning container once, so callers know which owners changed.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using Zenlavik.Core;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using Zenlavik.DataController;

namespace Zenlavik.WPF
{
    public class FindCommand : ActionCommandBase, IActionCommandController
    {
        public IContentEditor Controller { get; set; }
        public MathOnlyObj FindExpr;
        public FindCommand(MathOnlyObj findExpr) : base(ActionCommandType.Find)
        {
            FindExpr = findExpr;
        }

        public override void Execute()
        {
            Controller.FormManager.ShowFindReplace(FindReplaceMode.Find, FindExpr);

            SetHasChanged = false;
            Status = ActionCommandStatus.Executed;
        }

    }

    public class ReplaceCommand : ActionCommandBase, IActionCommandController
    {
        public IContentEditor Controller { get; set; }
        public MathOnlyObj FindExpr;
        public MathOnlyObj ReplaceExpr;

        public ReplaceCommand(MathOnlyObj findExpr) : base(ActionCommandType.Replace)
        {
            FindExpr = findExpr;
        }

        public override void Execute()
        {
            Controller.FormManager.ShowFindReplace(FindReplaceMode.Replace, FindExpr);
            SetHasChanged = false;
            Status = ActionCommandStatus.Executed;
        }
    }
    public class MakeReplacementCommmand : ActionCommandBase, IActionCommandController, IActionCommandDocChanged
    {
        public readonly List<FindItem> Selected;
        /// <summary>
        /// Keeps its default value until Execute finishes, then becomes OwnerChanged; it is read
        /// through IsDocumentChanged.
        /// </summary>
        HasChangedType isDocChanged;
        public override HasChangedType IsDocumentChanged
        {
            get { return isDocChanged; }
        }
        public MemberContainer Owner { get; set; }
        public IContentEditor Controller { get; set; }
        public MakeReplacementCommmand(List<FindItem> selected) : base(ActionCommandType.ReplacementMade)
        {
            Selected = selected;
        }
        public override void Execute()
        {
            // Starts false and becomes true only when a replacement touches an object item or a
            // module namespace, so plain expression edits request no build.
            IsBuildChanged = false;
            foreach (FindItem found in Selected)
            {
                MemberContainer container = (Controller.Doc.ActiveLinkList as MemberLinkList).Get(found.ContainerID);
                container.Member.FindAndReplace(found);
                // FindAndReplace updates the member's data, and the expression the find result
                // points at is swapped for ReplaceExpression; Replaced marks the item as done.
                found.GoToExpr.ReplaceBy(found.ReplaceExpression);
                found.Replaced = true;
                if (found.Item != null)
                {
                    // An object item is reindexed under the owner of its container, the same owner
                    // that GetChangedOwners reports.
                    MemberContainer containerParent = (Controller.Doc.ActiveLinkList as MemberLinkList).Owner(container);
                    Controller.IndexManager.ReindexObject(found.Item, containerParent);
                    IsBuildChanged = true;
                }
                if (found.IsObjectModuleNamespace)
                {
                    RenameModuleItems(GetModuleNamespace(found.GoToExpr, container.Member as ObjectModule), container, Controller);
                    IsBuildChanged = true;
                }
            }
            isDocChanged = HasChangedType.OwnerChanged;
            Status = ActionCommandStatus.Executed;
        }




        /// <summary>
        /// Returns the module namespace whose expression compares == to the replaced expression, or
        /// null if none matches.
        /// </summary>
        private ObjectModuleNamespace GetModuleNamespace(MathOnlyObj namespaceExpr, ObjectModule member)
        {
            foreach (var ns in member.Items)
            {
                if (ns.NamespaceExpr == namespaceExpr)
                {
                    return ns;
                }
            }
            return null;
        }

        // this handles module namespace expressions
        private static void RenameModuleItems(ObjectModuleNamespace moduleNamespace, MemberContainer container, IContentEditor controller)
        {
            // Works in three passes over the whole namespace: every item leaves the indexer, every
            // item is registered again under the namespace expression's current name, and then
            // every item is indexed again and its definition list, if one exists, is flagged
            // Changed.
            MemberContainer parent = (controller.Doc.ActiveLinkList as MemberLinkList).Owner(container);
            foreach (var item in moduleNamespace)
            {
                controller.IndexManager.DeleteObjectFromIndexer(item);
            }
            foreach (var item in moduleNamespace)
            {
                item.Rename(MathCommon.NameList.RegisterName(item.Item.Name, moduleNamespace.NamespaceExpr.Name));
            }
            foreach (var item in moduleNamespace)
            {
                controller.IndexManager.AddObjectToIndexer(item, container, parent);
                ObjectDefinitionTypeList def = (ObjectDefinitionTypeList)controller.GetObjectDefinitionList(item.Item.NameID);
                if (def != null)
                    def.Changed = true;
            }
        }

        /// <summary>
        /// The HashSet collapses repeats: three replacements in containers under the same owner
        /// yield a single OwnerChanged entry.
        /// </summary>
        public IEnumerable<OwnerChanged> GetChangedOwners()
        {
            HashSet<MemberContainer> containers = new HashSet<MemberContainer>();
            foreach (var found in Selected)
            {
                MemberContainer container = (Controller.Doc.ActiveLinkList as MemberLinkList).Get(found.ContainerID);
                containers.Add((Controller.Doc.ActiveLinkList as MemberLinkList).Owner(container));
            }
            foreach (var item in containers)
            {
                yield return new OwnerChanged(item, HasChangedType.OwnerChanged);
            }
        }
    }
}
