/*
 * Two validation targets: command execution and object definition merge.
 */
namespace Pelvetro.DataController;

public enum ValidateCommand
{
    Execute,
    ObjectDefinitionMerge
}
