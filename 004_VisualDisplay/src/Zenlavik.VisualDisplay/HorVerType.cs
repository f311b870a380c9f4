/*
 * Orientation choice: horizontal, vertical, or neither.
 */
namespace Zenlavik.VisualDisplay;

public enum HorVerType
{
    Horizontal, Vertical, None
}
