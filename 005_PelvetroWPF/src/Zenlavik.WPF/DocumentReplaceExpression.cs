/*
 * Commands that apply an ExpressionReplacement to the document and record how to reverse it. The
 * base Execute calls MakeReplacement, which performs the change and returns the inverse
 * replacement. That inverse is wrapped in a new command of the same subclass and stored as Undo,
 * and then the UpdateIndexingAndCache hook runs. Subclasses carry extra context (object item,
 * rendering group, property, namespace) so that their undo commands can rebuild the same indexing,
 * and some validate or re-index around the base step. The list command applies several
 * replacements in one step and records a single undo command for all of them.
 */
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using Zenlavik.DataController;
using static Zenlavik.Engine.MathCommon;
using System.Windows;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class DocumentReplaceExpression : ActionCommandContainer
    {
        public ExpressionReplacement Replacement { get; private set; }

        public DocumentReplaceExpression(ExpressionReplacement replacement)
            : this(ActionCommandType.DocumentReplaceExpression, replacement)
        {
        }

        /// <summary>
        /// Defaults to Not, but the constructor always overwrites it with the replacement's
        /// NewAutocomplete value.
        /// </summary>
        public AutocompleteSetting ShowsAutocomplete = AutocompleteSetting.Not;

        public DocumentReplaceExpression(ActionCommandType cmdType, ExpressionReplacement replacement)
            : base(cmdType)
        {
            Replacement = replacement;
            ShowsAutocomplete = replacement.NewAutocomplete;
        }

        /// <summary>
        /// Sequence: apply the replacement, mark the content for re-rendering, build the undo
        /// command, refresh the index hook, then report Finished. Only the replacement and the
        /// rendering mark are timed.
        /// </summary>
        public override void Execute()
        {
            var clock2 = SymTimer.Start("DocumentReplaceExpression - MakeReplacement");
            // MakeReplacement returns the inverse replacement, which can restore the previous
            // expression.
            ExpressionReplacement undo = Replacement.MakeReplacement();
            // The undo command copies this value into ShowsAutocomplete in its constructor, so
            // undoing a change never opens autocomplete.
            undo.NewAutocomplete = AutocompleteSetting.Not;
            Replacement.ExprContent.SetRenderingChanged(true);
            clock2.Stop();

            BuildUndo(undo);
            UpdateIndexingAndCache();
            Status = ActionCommandStatus.Finished;
        }

        /// <summary>
        /// Hook that runs after the undo command is built; the base class does no index work.
        /// </summary>
        protected virtual void UpdateIndexingAndCache()
        {
        }

        /// <summary>
        /// Undo is only assigned when it is empty, so running the command again keeps the first
        /// undo. When that undo runs, it builds its own undo in turn, which acts as the redo.
        /// </summary>
        protected virtual void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                Undo = new DocumentReplaceExpression(undo) { CommandSource = CommandSource };
            }
        }
    }

    public class DocumentReplaceTypeExpression : DocumentReplaceExpression
    {
        public ObjectModuleItem ObjectItem { get; }

        public DocumentReplaceTypeExpression(ExpressionReplacement replacement, ObjectModuleItem objectItem)
            : base(ActionCommandType.DocumentReplaceTypeExpression, replacement)
        {
            // A type replacement always counts as a build change.
            IsBuildChanged = true;
            ObjectItem = objectItem;
        }

        protected override void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                Undo = new DocumentReplaceTypeExpression(undo, ObjectItem) { CommandSource = CommandSource };
            }
        }

        protected override void UpdateIndexingAndCache()
        {
            // Re-indexing happens only on the initial processing pass and only when the result
            // reports a changed document; other passes leave the index as it is.
            if (Processing == ActionCommandProcessing.Initial && Result == ActionCommandResult.DocumentChanged)
            {
                Controller.Doc.ActiveLinkList.Owner(Container);
                Controller.IndexManager.ReindexObject(ObjectItem.Item, Owner);
            }
        }
    }

    public class DocumentReplaceRenderingDefinitionExpression : DocumentReplaceExpression
    {
        private readonly ObjectModuleItem objectItem;
        private readonly RenderingGroupDefinition group;

        public DocumentReplaceRenderingDefinitionExpression(ExpressionReplacement replacement, ObjectModuleItem objectItem, RenderingGroupDefinition group)
            : base(ActionCommandType.DocumentReplaceRenderingDefinitionExpression, replacement)
        {
            this.objectItem = objectItem;
            this.group = group;
            IsBuildChanged = true;
        }

        /// <summary>
        /// Replaces the base Execute: a duplicate group name fails the command before anything is
        /// changed, so no undo is built.
        /// </summary>
        public override void Execute()
        {
            if (ValidReplacement())
            {
                ExpressionReplacement undo = Replacement.MakeReplacement();
                BuildUndo(undo);
                UpdateIndexingAndCache();
                Status = ActionCommandStatus.Finished;
            }
            else
            {
                Status = ActionCommandStatus.Failed;
            }
        }

        /// <summary>
        /// Only a new expression that is a rendering definition is checked. Parameter 1 is the
        /// group name. The name is rejected only when it belongs to a different group, so keeping a
        /// group's own name passes.
        /// </summary>
        private bool ValidReplacement()
        {
            if (NamesObjectDefinition.IsRenderingDefinition(Replacement.NewHighlightExpr))
            {
                MathOnlyObj name = Replacement.NewHighlightExpr.Parameter(1);
                RenderingGroupDefinition theOne = objectItem.GetGroup(name);
                if (theOne != null && theOne != group)
                {
                    string title = "Duplicate rendering group";
                    MessageBox.Show(
                        $"There is already a rendering group {name.Name}.\r\n\r\n" +
                        "Each rendering group must have a unique name.",
                        title,
                        MessageBoxButton.OK
                    );
                    return false;
                }
            }
            return true;
        }

        protected override void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                var copy = new DocumentReplaceRenderingDefinitionExpression(undo, objectItem, group) { CommandSource = CommandSource };
                Undo = copy;
            }
        }

        /// <summary>
        /// Flags the object's definition list as changed instead of re-indexing the object.
        /// </summary>
        protected override void UpdateIndexingAndCache()
        {
            int nameID = objectItem.Item.NameID;
            Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID).Changed = true;
        }
    }

    public class DocumentReplaceClauseExpression : DocumentReplaceExpression
    {
        public DocumentReplaceClauseExpression(ExpressionReplacement replacement, ObjectModuleItem item)
            : base(ActionCommandType.DocumentReplaceClauseExpression, replacement)
        {
            // Counts as a build change only when the new highlighted expression differs from the
            // current one, compared with IsSameAs.
            IsBuildChanged = !replacement.ExprContent.HighlightExpression.MathExpr.IsSameAs(replacement.NewHighlightExpr);
            ObjectItem = item;
        }

        protected override void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                Undo = new DocumentReplaceClauseExpression(undo, ObjectItem) { CommandSource = CommandSource };
            }
        }

        protected override void UpdateIndexingAndCache()
        {
            int nameID = ObjectItem.Item.NameID;
            Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID).Changed = true;
        }

        public ObjectModuleItem ObjectItem { get; private set; }
    }

    public class DocumentReplacePropertyExpression : DocumentReplaceExpression, IObjectPropertyCommand
    {
        public ObjectProperty Property { get; private set; }

        public DocumentReplacePropertyExpression(ExpressionReplacement replacement, ObjectProperty property, ObjectModuleItem item)
            : base(ActionCommandType.DocumentReplacePropertyExpression, replacement)
        {
            IsBuildChanged = true;
            Property = property;
            ObjectItem = item;
        }

        protected override void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                Undo = new DocumentReplacePropertyExpression(undo, Property, ObjectItem) { CommandSource = CommandSource };
            }
        }

        /// <summary>
        /// Updates the property's index entry first, then flags the owning object's definition list
        /// as changed.
        /// </summary>
        protected override void UpdateIndexingAndCache()
        {
            Controller.IndexManager.ReplacePropertyExpr(Property, ObjectItem.Item, Owner);

            int nameID = ObjectItem.Item.NameID;
            Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID).Changed = true;
        }

        public ObjectModuleItem ObjectItem { get; }
    }

    public class DocumentReplaceNamespaceExpression : DocumentReplaceExpression, IObjectNamespaceCommand
    {
        /// <summary>
        /// Stays -1 until Execute records the namespace's NameID from before the replacement.
        /// </summary>
        public int OriginalNamespaceNameID = -1;

        public DocumentReplaceNamespaceExpression(ExpressionReplacement replacement, ObjectModuleNamespace moduleNamespace)
            : base(ActionCommandType.DocumentReplaceNamespaceExpression, replacement)
        {
            IsBuildChanged = true;
            ModuleNamespace = moduleNamespace;
        }

        /// <summary>
        /// Every item in the namespace is removed from the indexer first and added back at the end,
        /// whether or not the replacement succeeds. A failed replacement therefore still restores
        /// the index entries.
        /// </summary>
        public override void Execute()
        {
            foreach (ObjectModuleItem item in ModuleNamespace)
            {
                Controller.IndexManager.DeleteObjectFromIndexer(item);
            }

            OriginalNamespaceNameID = ModuleNamespace.NamespaceExpr.NameID;
            MathOnlyObj expr = Replacement.NewHighlightExpr;
            // The new expression must be a namespace definition with exactly one parameter; that
            // parameter becomes the new namespace expression.
            if (expr.NameID == NamesCode.NamespaceDefinition && expr.ParameterCount == 1)
            {
                // Runs the base replacement, which builds the undo and sets Finished, before the
                // namespace expression and item names are updated.
                base.Execute();
                expr = expr.Parameter(1);

                ModuleNamespace.NamespaceExpr.ReplaceBy(expr);
                foreach (ObjectModuleItem item in ModuleNamespace)
                {
                    // Each item is registered again under its existing name within the new
                    // namespace, so its full name follows the rename.
                    item.Rename(NameList.RegisterName(item.Item.Name, ModuleNamespace.NamespaceExpr.Name));
                }
            }
            else
            {
                Status = ActionCommandStatus.Failed;
            }

            foreach (ObjectModuleItem mod in ModuleNamespace)
            {
                Controller.IndexManager.AddObjectToIndexer(mod, Container, Owner);
            }
        }

        protected override void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                Undo = new DocumentReplaceNamespaceExpression(undo, ModuleNamespace) { CommandSource = CommandSource };
            }
        }

        public ObjectModuleNamespace ModuleNamespace { get; }
    }


    public class DocumentReplaceExpressionList : ActionCommandContainer
    {
        private readonly List<ExpressionReplacement> replaceList;

        public DocumentReplaceExpressionList(List<ExpressionReplacement> replaceList)
            : base(ActionCommandType.DocumentReplaceExpressionList)
        {
            this.replaceList = replaceList;
        }

        /// <summary>
        /// Replacements are applied in list order. Each inverse is collected in the same order into
        /// one undo command. No index or rendering updates are made here.
        /// </summary>
        public override void Execute()
        {
            var newList = new List<ExpressionReplacement>();
            foreach (var replacement in replaceList)
            {
                ExpressionReplacement undoReplacement = replacement.MakeReplacement();
                newList.Add(undoReplacement);
            }

            Status = ActionCommandStatus.Finished;
            if (Undo == null)
            {
                Undo = new DocumentReplaceExpressionList(newList) { CommandSource = CommandSource };
            }
        }
    }
}
