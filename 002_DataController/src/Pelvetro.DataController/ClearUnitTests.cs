/*
 * Command of type UnitTestsUpdateClear whose Execute does nothing but mark itself successful.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class ClearUnitTests : ActionCommandBase
    {
    public ClearUnitTests() : base(ActionCommandType.UnitTestsUpdateClear)
      {
      }

    public override void Execute()
      {
      Status = ActionCommandStatus.Success;
      }
    }
  }
