/*
 * Sets or clears the has-changed flag on one container's member. Because Result is
 * NoCommandResult, the base reports no document change for this command. It also does not open a
 * new undo group.
 */
namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using Engine;


  public class ActionCommandHasChanged : ActionCommandBase, IActionCommandController, IActionCommandContainer,
                                                            IActionCommandDocChanged
  {
    public HasChangedType ChangedSetting;

    public MemberContainer Owner { get; set; }
    public MemberContainer Container { get; protected set; }
    /// <summary>
    /// Resolves the member on each access, so it follows whatever Container holds when Execute
    /// runs.
    /// </summary>
    private IHasChanged hasChangedMember => Container.Member as IHasChanged;
    public IContentEditor Controller { get; set; }

    public ActionCommandHasChanged(MemberContainer hasChangedContainer,  HasChangedType changedSetting)
      : base(ActionCommandType.Notify__ModuleChanged)
    {
      Container = hasChangedContainer;
      ChangedSetting = changedSetting;

      Result = ActionCommandResult.NoCommandResult;
      NewUndoGroup = false;
    }

    public override void Execute()
    {
      // None is not a valid request and throws. Changed applies only when the member allows it,
      // and otherwise the command ends as CommandCanceled. NotChanged always clears the flag and
      // completes.
      switch (ChangedSetting)
      {
        case HasChangedType.None:
          throw new System.ArgumentOutOfRangeException("ChangedSetting");

        case HasChangedType.Changed:
          // changing module with unverified rules to set changed is not supported
          if (hasChangedMember.CanSetHasChanged())
          {
            hasChangedMember.HasChanged = true;
            Status = ActionCommandStatus.Complete;
          }
          else
          {
            Status = ActionCommandStatus.CommandCanceled;
          }
          break;

        case HasChangedType.NotChanged:
          hasChangedMember.HasChanged = false;
          Status = ActionCommandStatus.Complete;
          break;
      }
    }

    public virtual IEnumerable<OwnerChanged> GetChangedOwners()
    {
      yield return null;
    }
  }
}
