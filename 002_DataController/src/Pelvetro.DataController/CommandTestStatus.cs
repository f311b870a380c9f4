/*
 * Records whether a command's test has run and, if it has, its outcome.
 */
namespace Pelvetro.DataController
{
    public enum CommandTestStatus
    {
        NotRun,
        Passed,
        Failed,
    }
}
