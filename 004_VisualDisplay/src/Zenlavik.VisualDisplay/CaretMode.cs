/*
 * Chooses between inserting text at the caret and overwriting the characters already there.
 */
namespace Zenlavik.VisualDisplay;

public enum CaretMode
{
    Insert, Overwrite
}
