/*
 * Describes an executable editor command: who issued it, its parent command, its status, result
 * and error text, an optional undo command, and whether it changed the document or the build.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController;

public interface IActionCommand
{
    ActionCommandProcessing Processing { get; }
    ActionCommandType Command { get; }

    IMathCommandSource CommandSource { get; set; }

    IMathCommandSource Module { get; set; }

    IActionCommand ParentCommand { get; set; }

    ActionCommandStatus Status { get; }

    ActionCommandResult Result { get; }

    IActionCommand Undo  { get; }

    /// <summary>
    /// Settable by the caller, unlike Status and Result, which the command only exposes.
    /// </summary>
    bool NewUndoGroup { get; set; }

    bool HasUndo { get; }
        
    string ErrorMessage { get; }

    HasChangedType IsDocumentChanged { get; }

    bool IsBuildChanged { get; }

    /// <summary>
    /// Check if command has already been validated using the input validation type
    /// </summary>
    bool IsValidated(ActionValidateType whichAction);

    void Execute();

}
