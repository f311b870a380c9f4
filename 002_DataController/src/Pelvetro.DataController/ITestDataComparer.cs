namespace Pelvetro.DataController
{
    /// <summary>
    /// Used if the command expects non-empty command (not saved) and has input and command data
    /// </summary>
    public interface ITestDataComparer
    {
        /// <summary>
        /// Error is a separate member, because Compare only returns true or false.
        /// </summary>
        string Error { get; }
        bool Compare();
        void Clear();
    }
}
