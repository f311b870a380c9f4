/*
 * Unit test states, including two markers for items that are not unit tests; New is the default.
 */
namespace Zenlavik.Engine
{
    public enum UnitTestStatus
    {
        New = 0,
        Passed,
        Failed,
        Error,
        Running,
        NotUnitTest,
        NotUnitTestErrorMessage,
    }
}
