/*
 * Kinds of test step: commands, async commands, waits, data and groups.
 */
namespace Pelvetro.DataController;

public enum PelvetroTestStepType
{
    AsyncCommand,
    Command,
    Wait,
    Data,
    WindowsCommand,
    Group
}
