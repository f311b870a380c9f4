using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class CheckUnitTests : ActionCommandBase
    {
    public bool Checked;

    public CheckUnitTests(bool isChecked) : base(ActionCommandType.CheckUnitTests)
      {
      Checked = isChecked;
      }

    public override void Execute()
      {
      Status = ActionCommandStatus.Success;
      }
    }
  }
