/*
 * Outcomes of a save, with None kept distinct from No and Cancelled.
 */
namespace Pelvetro.DataController;

public enum SaveStatus
{
    Success,
    Cancelled,
    No,
    Error,
    None
}
