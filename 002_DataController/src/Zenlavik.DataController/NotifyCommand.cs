/*
 * Notification commands that carry a payload to listeners rather than changing the document. At
 * construction, the base marks each one complete, early-handled, without a result and without
 * undo, and Execute does nothing. Each subclass therefore only pairs a command type with its data.
 */
namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using Zenlavik.Engine;

  public class NotifyCommand : ActionCommandBase
  {
    public NotifyCommand(ActionCommandType command)
      : base(command)
    {
      // Early handling, no result and Complete status are fixed before Execute runs; with
      // NoCommandResult the base reports IsDocumentChanged as None.
      Processing = ActionCommandProcessing.EarlyCommandHandler;
      Result = ActionCommandResult.NoCommandResult;
      Status = ActionCommandStatus.Complete;

      // Keeps notifications out of undo history and change tracking: no undo group, no has-changed
      // flag and no undo command.
      NewUndoGroup = false;
      SetHasChanged = false;
      HasUndo = false;
    }

    public override void Execute()
    {
    }
  }


  public class NotifySaveCommand : NotifyCommand
  {
    public NotifySaveCommand() : base(ActionCommandType.Notify__SaveFile)
    {
    }
  }

  public class NotifyShowDialogCommand : NotifyCommand
  {
    public string DialogId { get; private set; }

    public NotifyShowDialogCommand(string dialogId) : base(ActionCommandType.Notify__ShowDialog)
    {
      DialogId = dialogId;
    }
  }

  /// <summary>
  /// Options for a highlight update. BringIntoView, UpdateSubExpr and UpdateActiveContent default
  /// to true, and the rest default to false.
  /// </summary>
  public class NotifyHighlightChange : NotifyCommand
  {
    public bool UpdateCaretXPos { get; set; }
    public bool BringIntoView { get; set; } = true;
    public bool UpdateProperties { get; set; }
    public bool UpdateSubExpr { get; set; } = true;
    public bool UpdateDeclarations { get; private set; }
    public bool ClearHighlight { get; set; }
    public bool UpdateActiveContent { get; set; } = true;
    public bool BackgroundRendering { get; set; }


    public NotifyHighlightChange(bool updateDeclarations = false) 
      : base(ActionCommandType.Notify__HighlightChanged)
    {
      SetHasChanged = false;
      UpdateDeclarations = updateDeclarations;
    }

    /// <summary>
    /// Reuses the same options under another command type, with UpdateDeclarations fixed to false
    /// because its setter is private.
    /// </summary>
    public NotifyHighlightChange(ActionCommandType cmdType) :  base(cmdType)
    {
      SetHasChanged = false;
      UpdateDeclarations = false;
    }
  }

  /// <summary>
  /// Same option set as a highlight change, without declarations and active content, sent under the
  /// drag command type.
  /// </summary>
  public class NotifyHighlightDrag : NotifyCommand
  {
    public bool UpdateCaretXPos { get; set; }
    public bool BringIntoView { get; set; } = true;
    public bool UpdateProperties { get; set; }
    public bool UpdateSubExpr { get; set; } = true;
    public bool ClearHighlight { get; set; }

    public NotifyHighlightDrag() : base(ActionCommandType.Notify__HighlightDrag)
    {
      SetHasChanged = false;
    }
  }

  public class NotifyCommandExecutionDetails : NotifyCommand
  {
    public IDetailDisplay   Details;
    public List<OverflowEntry> OverflowStack;
    public ITypeComparer    TypeComparer;

    /// <param name="details">The details structure containing summary and entry messages.</param>
    /// <param name="overflowStack">When division (overflows) the stack holds the information off the
    /// level before the divide, the level of the divide and the new level containing the remainder.
    /// This is used by the UI to navigate the levels to ensure the right item is selected when
    /// selecting an item that causes an overflow.
    /// </param>
    /// <param name="typeComparer">Used to count all result items returned from a query.</param>
    public NotifyCommandExecutionDetails(IDetailDisplay details, List<OverflowEntry> overflowStack, ITypeComparer typeComparer)
      :  base(ActionCommandType.Notify__CommandDetails)
    {
      Details = details;
      TypeComparer = typeComparer;
      OverflowStack = overflowStack;
    }
  }

  public class NotifyBuildProgressCommand : NotifyCommand
  {
    public int PercentComplete { get; private set; }
    public BuildProgress BuildStatus { get; private set; }
    public BuildType BuildType { get; set; } = BuildType.UserInitiatedBuild;
    public bool Changed { get; private set; }
    public bool HasPopupMessage { get; set; }
    
    /// <summary>
    /// Changed defaults to true. BuildType starts as user initiated and can be overwritten after
    /// construction.
    /// </summary>
    public NotifyBuildProgressCommand(int percentComplete, BuildProgress status, bool changed = true)
      : base(ActionCommandType.Notify__BuildProgress)
    {
      PercentComplete = percentComplete;
      Changed = changed;
      BuildStatus = status;
    }
  }

  public class NotifyRedrawCommand : NotifyCommand
  {
    // message to support source object redraw method,
    public HashSet<int>   RedrawNameList;

    /// <summary>
    /// Keeps the caller's set by reference, so names added through AddNameIds or by the caller show
    /// up in both.
    /// </summary>
    public NotifyRedrawCommand(HashSet<int> redrawNameList)
      : base(ActionCommandType.Notify__Redraw)
    {
      RedrawNameList = redrawNameList;
    }

    /// <summary>
    /// The set drops duplicate ids. RedrawNameList must have been given a non-null set at
    /// construction.
    /// </summary>
    public void AddNameIds(IEnumerable<int> nameIdList)
    {
      foreach (var nameId in nameIdList)
      {
        RedrawNameList.Add(nameId);
      }
    }
  }

  public class NotifyRenderCommand : NotifyCommand
  {
    public NotifyRenderCommand() : base(ActionCommandType.Notify__Render)
    {
    }
  }

  public class NotifyErrorsCommand : NotifyCommand
  {
    public IEnumerable<IErrorMessage> NewErrorMessages;

    /// <summary>
    /// Wraps a single message in a one-item list so listeners always read NewErrorMessages as a
    /// sequence.
    /// </summary>
    public NotifyErrorsCommand(IErrorMessage errorMessage)
      : base(ActionCommandType.Notify__AddErrorMessage)
    {
      NewErrorMessages = new List<IErrorMessage> { errorMessage };
    }

    /// <summary>
    /// Stores the given sequence as is, without copying, so a lazy sequence is evaluated only when
    /// it is read.
    /// </summary>
    public NotifyErrorsCommand(IEnumerable<IErrorMessage> errorMessage)
      : base(ActionCommandType.Notify__AddErrorMessage)
    {
      NewErrorMessages = errorMessage;
    }
  }

  /// <summary>
  /// The clear and close error notifications carry no data; only their command type differs.
  /// </summary>
  public class NotifyClearErrorsCommand : NotifyCommand
  {
    public NotifyClearErrorsCommand()
      : base(ActionCommandType.Notify__ClearErrorMessage)
    {
    }
  }

  public class NotifyCloseErrorMessageCommand : NotifyCommand
  {
    public NotifyCloseErrorMessageCommand() : base(ActionCommandType.Notify__CloseErrorMessage)
    {
    }
  }

  public class NotifyObjectDefinitionChange : NotifyCommand
  {
    public int  ObjectDefinitionNameId;

    public NotifyObjectDefinitionChange(int objectDefinitionNameId) : base(ActionCommandType.Notify__ObjectDefinitionChange)
    {
      ObjectDefinitionNameId = objectDefinitionNameId;
    }
  }
}
