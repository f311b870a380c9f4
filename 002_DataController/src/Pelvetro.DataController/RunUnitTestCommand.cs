/*
 * Command of type UnitTestsUpdateChecked that carries a checked flag; Execute only marks it
 * successful.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class CheckUnitTests : ActionCommandBase
    {
    public bool Checked;

    public CheckUnitTests(bool isChecked) : base(ActionCommandType.UnitTestsUpdateChecked)
      {
      Checked = isChecked;
      }

    public override void Execute()
      {
      Status = ActionCommandStatus.Success;
      }
    }
  }
