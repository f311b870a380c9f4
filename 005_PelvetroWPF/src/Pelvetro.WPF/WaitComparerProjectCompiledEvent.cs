/*
 * Comparers that each check an incoming IActionCommand by its type to tell when an awaited command
 * has arrived. ToString returns the name of the command type each one matches.
 */
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
	public class WaitComparerBuildComplete : ITestWaitComparer
	{
		public bool Compare(IActionCommand command)
		{
			// Matches only when the build progress notification reports Completed; other progress
			// states do not match.
			return command is NotifyBuildProgressCommand cmd && cmd.BuildStatus == BuildProgress.Completed;
		}

		public override string ToString()
		{
			return "NotifyBuildProgressCommand";
		}
	}

	public class WaitComparerUnitTestsComplete : ITestWaitComparer
	{
		public bool Compare(IActionCommand command)
		{
			// Any NotifyRunAllUnitTestsFromRunner matches, whatever its contents.
			return command is NotifyRunAllUnitTestsFromRunner cmd;
		}

		public override string ToString()
		{
			return "NotifyRunAllUnitTestsFromRunner";
		}
	}

	public class WaitComparerShowDialog : ITestWaitComparer
	{
		readonly string dialogId = string.Empty;

		public bool Compare(IActionCommand command)
		{
			// Any NotifyShowDialogCommand matches, regardless of which dialog it refers to.
			return command is NotifyShowDialogCommand cmd;
		}

		public override string ToString()
		{
			return "NotifyShowDialogCommand";
		}
	}
} 
