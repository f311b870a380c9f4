/*
 * Holds unit test counters and also acts as a comparer. Compare fails if any test failed and
 * records a message, Execute marks the command successful, and Clear resets the counters, the
 * error and the status to pending so the object can be reused.
 */
using Pelvetro.Engine;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
	public class UnitTestResultsCmd : ActionCommandBase, ITestDataComparer
	{
		public int Total;
		public int Executed;
		public int Failed;
		public int Disabled;
		public string Error { get; private set; }

		public UnitTestResultsCmd() : base(ActionCommandType.TestingUnitTestResults)
		{
		}

		public bool Compare()
		{
			if (Failed > 0)
			{
				// For example, Failed 2 and Total 10 give "2 failed out of 10". A passing Compare
				// leaves Error unchanged.
				Error = string.Format("{0} failed out of {1}", Failed, Total);
				return false;
			}

			return true;
		}

		public override void Execute()
		{
			Status = ActionCommandStatus.Success;
		}

		public void Clear()
		{
			Total = 0;
			Executed = 0;
			Failed = 0;
			Disabled = 0;
			Error = null;
			Status = ActionCommandStatus.Pending;
		}
	}
}
