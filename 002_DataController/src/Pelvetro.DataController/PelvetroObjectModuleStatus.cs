/*
 * Three states of an object module: new, updated or empty.
 */
namespace Pelvetro.DataController;

public enum PelvetroObjectModuleStatus
{
    New,
    Updated,
    Empty
}
