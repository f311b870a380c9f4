/*
 * Holds a settable test status together with its error text.
 */
namespace Pelvetro.DataController
{
    public interface ITestStatus
    {
        CommandTestStatus Status { get; set; }
        string Error { get; set; }
    }
}
