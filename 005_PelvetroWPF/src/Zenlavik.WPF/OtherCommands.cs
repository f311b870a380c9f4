/*
 * Copies edited document settings back to the document and reports whether anything changed. The
 * owner reported as changed is the child of the document's main node, found once at construction.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class UpdateDocumentSettingsCommand : ActionCommandBase, IActionCommandDocChanged
    {
        private readonly DocumentOptionsContent content;

        public UpdateDocumentSettingsCommand(DocumentOptionsContent content)
            : base(ActionCommandType.UpdateDocumentSettings)
        {
            this.content = content;
            Owner = content.DataProvider.Doc.ActiveLinkList.GetSingleNode(MemberType.DocMain).Child;
        }

        public MemberContainer Owner { get; set; }

        public override void Execute()
        {
            var settings = content.DataProvider.Doc.Settings;

            // If any of the five settings differs, all five are copied, so a single difference is
            // enough to write every field.
            var changed = false;
            if (content.CopyExporter != settings.CopyExporter)
                changed = true;
            if (content.PasteImporter != settings.PasteImporter)
                changed = true;

            if (content.ObjectModuleNotationID != settings.ObjectModuleNotationID)
                changed = true;
            if (content.UnitTestModuleNotationID != settings.UnitTestModuleNotationID)
                changed = true;
            if (content.DocumentModuleNotationID != settings.DocumentModuleNotationID)
                changed = true;

            if (changed)
            {
                settings.CopyExporter = content.CopyExporter;
                settings.PasteImporter = content.PasteImporter;
                settings.ObjectModuleNotationID = content.ObjectModuleNotationID;
                settings.UnitTestModuleNotationID = content.UnitTestModuleNotationID;
                settings.DocumentModuleNotationID = content.DocumentModuleNotationID;
                // Only this branch reports DocumentChanged; identical settings leave the document
                // marked unchanged.
                Result = ActionCommandResult.DocumentChanged;
            }
            else
                Result = ActionCommandResult.Unchanged;

            Status = ActionCommandStatus.Finished;
        }

        /// <summary>
        /// Yields nothing when there is no owner; otherwise it yields one entry carrying the
        /// document-changed flag.
        /// </summary>
        public IEnumerable<OwnerChanged> GetChangedOwners()
        {
            if (Owner == null)
                yield break;
            yield return new OwnerChanged(Owner, IsDocumentChanged);
        }
    }
}
