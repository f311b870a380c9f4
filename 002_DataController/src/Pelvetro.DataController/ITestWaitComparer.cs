namespace Pelvetro.DataController
{
    /// <summary>
    /// Used to test when an async command has completed (like idle test)
    /// </summary>
    public interface ITestWaitComparer
    {
        /// <summary>
        /// The command under test is passed in on every check.
        /// </summary>
        bool Compare(IActionCommand command);
    }
}
