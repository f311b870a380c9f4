/*
 * Document-level edits run as action commands: a settings update, several kinds of expression
 * replacement, adding or deleting document references, and module export. The replacement commands
 * share one pattern. `ExpressionReplacement.MakeReplacement` changes the live expression and
 * returns an inverse replacement, and `BuildUndo` wraps that inverse in a new command of the same
 * subclass. The virtual `UpdateIndexingAndCache` hook then lets each subclass reindex or mark its
 * object definition list as changed. Export goes from `Execute` through `WriteExportFile` to
 * `Export`. `Export` runs the module content through the ExportModule command function, with the
 * exporter setting forced to the module's exporter, and the result is written one expression per
 * line.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Pelvetro.Engine;
using Pelvetro.DataController;
using Pelvetro.VisualDisplay;
using System.Linq;
using System.Windows;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Copies five option values from the options content into the document settings and reports
    /// `Update` only when at least one of them differs.
    /// </summary>
    public class UpdateDocumentSettingsCommand : ActionCommandBase, IActionCommandDocChanged, IActionCommandContainer
    {
        private readonly DocumentOptionsContent content;

        public UpdateDocumentSettingsCommand(DocumentOptionsContent content) : base(ActionCommandType.UpdateDocumentSettings)
        {
            this.content = content;
            // The owner reported to listeners is the child of the single root node in the active
            // link list, resolved once at construction.
            Owner = content.DataProvider.Doc.ActiveLinkList.GetSingleNode(MemberType.Root).Child;
        }

        public MemberContainer Owner { get; set; }
        public MemberContainer Container => Owner;

        public override void Execute()
        {
            var docSettings = content.DataProvider.Doc.Settings;
            // The flag goes true if any one of the five values differs. For example, if only
            // `PasteImporter` differs, the flag is true and all five are still copied below.
            bool valueChanged = false;

            if (content.CopyExporter != docSettings.CopyExporter)
            {
                valueChanged = true;
            }
            if (content.PasteImporter != docSettings.PasteImporter)
            {
                valueChanged = true;
            }
            if (content.ObjectModuleNotationID != docSettings.ObjectModuleNotationID)
            {
                valueChanged = true;
            }
            if (content.UnitTestModuleNotationID != docSettings.UnitTestModuleNotationID)
            {
                valueChanged = true;
            }
            if (content.DocumentModuleNotationID != docSettings.DocumentModuleNotationID)
            {
                valueChanged = true;
            }

            // All five values are written together, so the settings always end up matching the
            // options content as a whole.
            if (valueChanged)
            {
                docSettings.CopyExporter = content.CopyExporter;
                docSettings.PasteImporter = content.PasteImporter;
                docSettings.ObjectModuleNotationID = content.ObjectModuleNotationID;
                docSettings.UnitTestModuleNotationID = content.UnitTestModuleNotationID;
                docSettings.DocumentModuleNotationID = content.DocumentModuleNotationID;
                Result = ActionCommandResult.Update;
            }
            else
            {
                Result = ActionCommandResult.NoAction;
            }
            // Status is `Success` even when nothing changed; the caller tells the two apart
            // through `Result`.
            Status = ActionCommandStatus.Success;
        }

        public IEnumerable<OwnerChanged> GetChangedOwners()
        {
            // With no owner nothing is yielded; otherwise exactly one owner-change entry is
            // produced.
            if (Owner == null)
            {
                yield break;
            }
            
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }

    }

    /// <summary>
    /// Base replacement command. It takes the old highlight expression out of the index, applies
    /// the replacement in place, indexes the new content, and keeps the inverse replacement as its
    /// undo.
    /// </summary>
    public class DocumentReplaceExpression : ActionCommandContainer
    {
        public DocumentReplaceExpression(ExpressionReplacement replacement) : this(ActionCommandType.ReplaceExpression, replacement)
        {
        }

        /// <summary>
        /// Set from the replacement's `NewAutocomplete` in the constructor, so the initializer
        /// value only survives if that property is `NoChange`.
        /// </summary>
        public AutocompleteSetting ShowsAutocomplete = AutocompleteSetting.NoChange;

        public DocumentReplaceExpression(ActionCommandType cmdType, ExpressionReplacement replacement) : base(cmdType)
        {
            Replacement = replacement;
            ShowsAutocomplete = replacement.NewAutocomplete;
        }

        public override void Execute()
        {
            NamedTimer timer = SymTimer.Start("DocumentReplaceExpression - MakeReplacement");
            var hlExpr = Replacement.ExprContent.HighlightExpression.MathExpr;

            // Removal must come before `MakeReplacement`, which calls `ReplaceBy` on this same
            // expression object; afterwards the index could no longer see the old content it has
            // to remove.
            Controller.IndexManager.DeleteExprFromIndexer(hlExpr, Container);

            ExpressionReplacement newUndo = Replacement.MakeReplacement();
            // The inverse is given `NoChange`, so undoing an edit does not re-trigger the
            // autocomplete behaviour that the forward edit requested.
            newUndo.NewAutocomplete = AutocompleteSetting.NoChange;

            var newExpr = Replacement.ExprContent.HighlightExpression.MathExpr;
            Controller.IndexManager.AddExprToIndexer(newExpr, Container);

            // Marks the content so the display redraws the replaced expression.
            Replacement.ExprContent.SetRenderingChanged(true);

            timer.Stop();

            // The undo is built before the subclass hook runs, so a hook that depends on `Result`
            // or `Processing` sees the command's existing state.
            BuildUndo(newUndo);
            UpdateIndexingAndCache();

            Status = ActionCommandStatus.Success;
        }

        protected virtual void UpdateIndexingAndCache()
        {
        }

        /// <summary>
        /// An existing `Undo` is kept and the new inverse is dropped, so only the first execution
        /// supplies the undo. The command source is carried over so the undo is attributed like the
        /// original.
        /// </summary>
        protected virtual void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                Undo = new DocumentReplaceExpression(undo) { CommandSource = CommandSource };
            }
        }

        public ExpressionReplacement Replacement { get; private set; }
    }

    /// <summary>
    /// Replacement of a type expression in an object module. It always flags a build change and
    /// reindexes the whole object after a forward update.
    /// </summary>
    public class DocumentReplaceTypeExpression : DocumentReplaceExpression
    {
        public DocumentReplaceTypeExpression(ExpressionReplacement replacement, ObjectModuleItem objectItem) : base(ActionCommandType.ReplaceTypeExpr, replacement)
        {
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
            // Reindexing happens only during forward execution with an `Update` result; any other
            // processing mode or result leaves the object index as it is.
            if (Processing == ActionCommandProcessing.Execute && Result == ActionCommandResult.Update)
            {
                Controller.IndexManager.ReindexObject(ObjectItem.Item, Owner);
            }
        }

        public ObjectModuleItem ObjectItem { get; }
    }

    /// <summary>
    /// Replacement of a rendering-definition expression. It overrides `Execute` completely, so the
    /// base index delete and add and the rendering-changed flag are not applied here. It first
    /// rejects a new group name that another group already uses.
    /// </summary>
    public class DocumentReplaceRenderingDefinitionExpression : DocumentReplaceExpression
    {
        public DocumentReplaceRenderingDefinitionExpression(ExpressionReplacement replacement, ObjectModuleItem objectItem, RenderingGroupDefinition group) : base(ActionCommandType.ReplaceRenderingDefinitionExpr, replacement)
        {
            this.objectItem = objectItem;
            this.group = group;
            IsBuildChanged = true;
        }

        readonly ObjectModuleItem objectItem;
        readonly RenderingGroupDefinition group;

        public override void Execute()
        {
            // When validation fails the expression is not touched and no undo is built; only an
            // error status is set.
            if (ValidReplacement())
            {
                ExpressionReplacement newUndo = Replacement.MakeReplacement();
                BuildUndo(newUndo);
                UpdateIndexingAndCache();
                Status = ActionCommandStatus.Success;
            }
            else
            {
                Status = ActionCommandStatus.Error;
            }
        }

        private bool ValidReplacement()
        {
            // The check applies only when the new expression is a rendering definition; its first
            // parameter is the group name. A name that resolves to the group being edited (the
            // same instance) is allowed. For example, keeping group "A" named "A" passes, while
            // renaming "A" to an existing "B" shows the message and fails.
            if (NamesObjectDefinition.IsRenderingDefinition(Replacement.NewHighlightExpr))
            {
                MathOnlyObj newGroupName = Replacement.NewHighlightExpr.Parameter(1);
                RenderingGroupDefinition foundGroup = objectItem.GetGroup(newGroupName);
                if (foundGroup != null && !ReferenceEquals(foundGroup, group))
                {
                    var caption = "Duplicate rendering group";
                    MessageBox.Show($"There is already a rendering group {newGroupName.Name}.\r\n\r\n" +
                        "Each rendering group must have a unique name.", caption,
                        MessageBoxButton.OK);
                    return false;
                }
            }
            return true;
        }

        protected override void BuildUndo(ExpressionReplacement undo)
        {
            if (Undo == null)
            {
                Undo = new DocumentReplaceRenderingDefinitionExpression(undo, objectItem, group) { CommandSource = CommandSource };
            }
        }

        /// <summary>
        /// Instead of reindexing, the object definition list for the item's name is flagged as
        /// changed so dependent data can be rebuilt from it.
        /// </summary>
        protected override void UpdateIndexingAndCache()
        {
            int nameID = objectItem.Item.NameID;
            ObjectDefinitionTypeList definitionList = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID);
            definitionList.Changed = true;
        }
    }

    /// <summary>
    /// Replacement of a clause expression in an object module; the definition list is flagged after
    /// each replacement.
    /// </summary>
    public class DocumentReplaceClauseExpression : DocumentReplaceExpression
    {

        public DocumentReplaceClauseExpression(ExpressionReplacement replacement, ObjectModuleItem item) : base(ActionCommandType.ReplaceClauseExpr, replacement)
        {
            // A build change is flagged only when the new highlight differs from the current one,
            // compared at construction time before any replacement is made.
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
            ObjectDefinitionTypeList definitionList = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID);
            definitionList.Changed = true;
        }

        public ObjectModuleItem ObjectItem { get; private set; }
    }

    /// <summary>
    /// Replacement of a property expression. The property's index entries are updated and the
    /// object's definition list is flagged.
    /// </summary>
    public class DocumentReplacePropertyExpression : DocumentReplaceExpression, IObjectPropertyCommand
    {
        public DocumentReplacePropertyExpression(ExpressionReplacement replacement, ObjectProperty property, ObjectModuleItem item) : base(ActionCommandType.ReplacePropertyExpr, replacement)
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

        protected override void UpdateIndexingAndCache()
        {
            // The property index is updated first, then the definition list is flagged, so both
            // the index and the definition data reflect the new property expression.
            Controller.IndexManager.ReplacePropertyExpr(Property, ObjectItem.Item, Owner);
            int nameID = ObjectItem.Item.NameID;
            ObjectDefinitionTypeList definitionList = (ObjectDefinitionTypeList)Controller.IndexManager.ObjectIndex.GetObjectDefinitionList(nameID);
            definitionList.Changed = true;
        }

        public ObjectModuleItem ObjectItem { get; }
        public ObjectProperty Property { get; private set; }
    }

    /// <summary>
    /// Replacement of a namespace expression. Every item in the namespace is unindexed, renamed
    /// under the new namespace name, and then indexed again.
    /// </summary>
    public class DocumentReplaceNamespaceExpression : DocumentReplaceExpression, IObjectNamespaceCommand
    {
        /// <summary>
        /// Stays -1 until `Execute` records the name ID the namespace had before replacement.
        /// </summary>
        public int OriginalNamespaceNameID = -1;

        public DocumentReplaceNamespaceExpression(ExpressionReplacement replacement, ObjectModuleNamespace moduleNamespace) : base(ActionCommandType.ReplaceNamespaceExpr, replacement)
        {
            IsBuildChanged = true;
            ModuleNamespace = moduleNamespace;
        }

        public override void Execute()
        {
            // Each item is taken out of the index before any renaming, so entries under the old
            // qualified names do not stay behind.
            foreach (ObjectModuleItem item in ModuleNamespace)
            {
                Controller.IndexManager.DeleteObjectFromIndexer(item);
            }

            OriginalNamespaceNameID = ModuleNamespace.NamespaceExpr.NameID;

            MathOnlyObj hl = Replacement.NewHighlightExpr;
            // The new expression must be a namespace definition with exactly one parameter, the
            // new namespace name. Anything else sets an error and leaves the namespace unchanged.
            if (hl.NameID == NamesCode.NamespaceDefinition && hl.ParameterCount == 1)
            {
                // The base run performs the expression replacement and builds the undo. After it,
                // the namespace's own name expression is replaced by the parameter.
                base.Execute();
                hl = hl.Parameter(1);

                ModuleNamespace.NamespaceExpr.ReplaceBy(hl);
                foreach (ObjectModuleItem item in ModuleNamespace)
                {
                    // Each item's name is registered again, combining its own name with the new
                    // namespace name, so qualified names follow the rename.
                    item.Rename(MathCommon.NameList.RegisterName(item.Item.Name, ModuleNamespace.NamespaceExpr.Name));
                }
            }
            else
            {
                Status = ActionCommandStatus.Error;
            }

            // Items are indexed again on both the success and the error path, so the index never
            // stays without them after `Execute`.
            foreach (ObjectModuleItem item in ModuleNamespace)
            {
                Controller.IndexManager.AddObjectToIndexer(item, Container, Owner);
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

    /// <summary>
    /// Applies a batch of replacements without any index updates. The undo is one list command
    /// holding every inverse.
    /// </summary>
    public class DocumentReplaceExpressionList : ActionCommandContainer
    {
        readonly List<ExpressionReplacement> replaceList;

        public DocumentReplaceExpressionList(List<ExpressionReplacement> replaceList) : base(ActionCommandType.ReplaceExprList)
        {
            this.replaceList = replaceList;
        }

        public override void Execute()
        {
            List<ExpressionReplacement> newList = new List<ExpressionReplacement>();
            // Inverses are collected in the same order as the forward replacements, and the undo
            // applies them in that order.
            foreach (ExpressionReplacement replace in replaceList)
            {
                ExpressionReplacement newUndo = replace.MakeReplacement();
                newList.Add(newUndo);
            }

            Status = ActionCommandStatus.Success;

            if (Undo == null)
            {
                Undo = new DocumentReplaceExpressionList(newList) { CommandSource = CommandSource };
            }
        }
    }

    /// <summary>
    /// Adds references to the document's reference list. It has no undo and reports the document
    /// owner as changed.
    /// </summary>
    public class AddDocumentReferencesCommand : ActionCommandContainer
    {
        private readonly List<MathOnlyObj> newReferences;
        private readonly IDataProvider dataProvider;

        public AddDocumentReferencesCommand(List<MathOnlyObj> newReferences, IDataProvider dataProvider) : base(ActionCommandType.AddReference)
        {
            this.newReferences = newReferences;
            this.dataProvider = dataProvider;
            HasUndo = false;
        }

        public override void Execute()
        {
            // An empty list leaves the reference list untouched, but the command still reports
            // success.
            if (newReferences.Count > 0)
            {
                dataProvider.Doc.DocumentReferenceList.Add(newReferences);
            }

            Status = ActionCommandStatus.Success;
        }

        public override IEnumerable<OwnerChanged> GetChangedOwners()
        {
            // Besides yielding it, this also assigns `Owner` to the owner of the active link
            // list's root container.
            MemberContainer docContainer = Controller.Doc.ActiveLinkList.GetRoot();
            Owner = Controller.Doc.ActiveLinkList.Owner(docContainer);
            yield return new OwnerChanged(Owner, IsDocumentChanged);

        }
    }

    /// <summary>
    /// Removes references from the document's reference list. It has no undo and reports the
    /// document owner as changed, the same way the add command does.
    /// </summary>
    public class DeleteDocumentReferencesCommand : ActionCommandContainer
    {
        private readonly List<MathOnlyObj> deletedReferences;
        private readonly IDataProvider dataProvider;

        public DeleteDocumentReferencesCommand(List<MathOnlyObj> deletedReferences, IDataProvider dataProvider) : base(ActionCommandType.DeleteReference)
        {
            this.deletedReferences = deletedReferences;
            this.dataProvider = dataProvider;
            HasUndo = false;
        }

        public override void Execute()
        {
            // An empty list leaves the reference list untouched, but the command still reports
            // success.
            if (deletedReferences.Count > 0)
            {
                dataProvider.Doc.DocumentReferenceList.Delete(deletedReferences);
            }

            Status = ActionCommandStatus.Success;
        }

        public override IEnumerable<OwnerChanged> GetChangedOwners()
        {
            MemberContainer docContainer = Controller.Doc.ActiveLinkList.GetRoot();
            Owner = Controller.Doc.ActiveLinkList.Owner(docContainer);
            yield return new OwnerChanged(Owner, IsDocumentChanged);

        }
    }

    /// <summary>
    /// Exports the module behind an editable content to the file named in the module's export info.
    /// </summary>
    public class ExportModuleCommand : ActionCommandContainer
    {
        private readonly EditableContentBase docContent;

        public ExportModuleCommand(EditableContentBase content) : base(ActionCommandType.Export)
        {
            docContent = content;
        }

        /// <summary>
        /// Recomputed on every access; it is null whenever the content's container member is not a
        /// `DocumentModule`.
        /// </summary>
        private ExportModuleInfo Info
        {
            get
            {
                if (!(docContent.Container.Member is DocumentModule module))
                {
                    return null;
                }

                return module.ExportInfo;
            }
        }

        public override void Execute()
        {
            try
            {
                // A cancelled export is reported with an error status, the same as a write error.
                // Only a completed write can give `Update`, and only when the export info is
                // marked changed.
                switch (WriteExportFile())
                {
                    case ExportFileResult.Completed:
                        Result = Info.Changed ? ActionCommandResult.Update : ActionCommandResult.NoAction;
                        Status = ActionCommandStatus.Success;
                        break;
                    case ExportFileResult.Error:
                        Result = ActionCommandResult.NoAction;
                        Status = ActionCommandStatus.Error;
                        break;
                    case ExportFileResult.Cancelled:
                        Result = ActionCommandResult.NoAction;
                        Status = ActionCommandStatus.Error;
                        break;
                }
            }
            catch (Exception ex)
            {
                ErrorMessage = $"Exception during export: {ex.Message}";
                Status = ActionCommandStatus.Error;
            }
        }

        public ExportFileResult WriteExportFile()
        {
            // With no export info, the error status is set here and the method falls through to
            // return `Cancelled`. A null result from `Export` also ends in `Cancelled`, with
            // `ErrorMessage` already set by `Export`.
            if (Info == null)
            {
                ErrorMessage = "There is no export information for this module";
                Status = ActionCommandStatus.Error;
            }
            else
            {
                MathOnlyObj content = Export();
                if (content != null)
                {
                    try
                    {
                        // If the target file already exists, the user must confirm the overwrite;
                        // choosing Cancel returns before any write.
                        if (File.Exists(Info.ExportFile.FullName))
                        {
                            var result = MessageBox.Show(string.Format("The file \"{0}\" already exists.  Replace this file?", Info.ExportFile.FullName),
                                "Export file exists", MessageBoxButton.OKCancel);
                            if (result == MessageBoxResult.Cancel)
                            {
                                return ExportFileResult.Cancelled;
                            }
                        }

                        using (var writer = new StreamWriter(Info.ExportFile.FullName))
                        {
                            // Each parameter of the export result is written as its own text line.
                            // For example, a result holding three expressions produces a
                            // three-line file.
                            foreach (MathOnlyObj obj in content)
                            {
                                writer.WriteLine(obj.ToText());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        ErrorMessage = $"Error writing export file: {ex.Message}";
                        return ExportFileResult.Error;
                    }
                    return ExportFileResult.Completed;
                }
            }

            return ExportFileResult.Cancelled;
        }

        private MathOnlyObj Export()
        {
            // One expression is exported as is, several are wrapped in a content list, and none
            // leads to the "No content to export" message.
            List<MathOnlyObj> expressions = docContent.GetExportList().ToList();
            MathOnlyObj expression = null;
            if (expressions.Count == 1)
            {
                expression = expressions[0];
            }
            else if (expressions.Count > 1)
            {
                expression = new MathOnlyObj(NamesActiveDotRegions.ContentList);
                foreach (MathOnlyObj obj in expressions)
                {
                    expression.Add(obj);
                }
            }
            if (expression != null)
            {
                // These parameter names tell the export function to take the expression and the
                // module settings as its inputs.
                MathOnlyObj copyParameters = new MathOnlyObj(NamesProperties.CommandParameters)
                {
                    new MathOnlyObj(NamesProperties.Expression),
                    new MathOnlyObj(NamesProperties.ModuleSettings)
                };
                var info = new CommandFunctionInfo(NamesCore.ExportModule, Controller);
                info.Update(copyParameters, null);
                // The settings passed in always name this module's exporter (see `GetSettings`).
                info.UpdateModuleSettings(GetSettings());
                MathInfo resultInfo = info.ProcessExpression(expression, Controller);

                // An error reported by the function takes priority; a null result without an error
                // gets its own message.
                if (info.ErrorMessage.HasError)
                {
                    ErrorMessage = info.ErrorMessage.BuildErrorString();
                }
                else if (resultInfo == null)
                {
                    ErrorMessage = $"The CopyText function for exporter '{Info.Exporter}' did not return an export expression";
                }
                else
                {
                    return new MathOnlyObj(resultInfo);
                }
            }
            else
            {
                ErrorMessage = "No content to export";
            }

            return null;
        }

        /// <summary>
        /// Builds the module settings and makes sure they carry this module's exporter. The first
        /// exporter setting found is overwritten; if there is none, one is appended at the top
        /// level.
        /// </summary>
        private MathOnlyObj GetSettings()
        {
            MathOnlyObj settings = docContent.BuildModuleSettings();
            MathLocation location = FindExporter(settings, new MathLocation());
            if (location == null)
            {
                settings.Add(new MathOnlyObj(NamesSettings.ExporterSetting) { MathCommon.NewText(Info.Exporter) });
            }
            else
            {
                location.Get(settings).ReplaceBy(MathCommon.NewText(Info.Exporter));
            }

            return settings;
        }

        /// <summary>
        /// Depth-first search that returns the location of the first exporter setting's value.
        /// Location steps are zero-based, so step i means parameter i+1. For example,
        /// `Settings(Foo(x), ExporterSetting("old"))` gives the path [1, 0], which points at "old".
        /// It returns null when no exporter setting has exactly one parameter.
        /// </summary>
        private MathLocation FindExporter(MathOnlyObj expr, MathLocation currentLoc)
        {
            if (expr.NameID == NamesSettings.ExporterSetting && expr.ParameterCount == 1)
            {
                return currentLoc.Add(0);
            }
            for (int i = 0; i < expr.ParameterCount; i++)
            {
                MathLocation foundLoc = FindExporter(expr.Parameter(i + 1), currentLoc.Add(i));
                if (foundLoc != null)
                {
                    return foundLoc;
                }
            }
            return null;
        }
    }
}
