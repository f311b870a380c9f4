namespace Zenlavik.DataController
{
  using Zenlavik.Engine;


  /// <summary>
  /// action command to check unit tests
  /// </summary>
  public class CheckUnitTests : ActionCommandBase
  {
    public bool Checked;

    public CheckUnitTests(bool isChecked)
      : base(ActionCommandType.CheckTests__State)
    {
      Checked = isChecked;
    }

    /// <summary>
    /// Changes no state besides Status. The Checked value travels with the command.
    /// </summary>
    public override void Execute()
    {
      Status = ActionCommandStatus.Complete;
    }
  }

  /// <summary>
  /// action command to clear unit tests
  /// </summary>
  public class ClearUnitTests : ActionCommandBase
  {
    public ClearUnitTests()
      : base(ActionCommandType.ClearTestsUnchecksTests)
    {
    }

    /// <summary>
    /// Likewise only sets Status.
    /// </summary>
    public override void Execute()
    {
      Status = ActionCommandStatus.Complete;
    }
  }
}
