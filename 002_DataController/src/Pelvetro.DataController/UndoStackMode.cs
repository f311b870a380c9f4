/*
 * Three modes for the undo stack: command, undo and redo.
 */
namespace Pelvetro.DataController;

public enum UndoStackMode
{
    Command,
    Undo,
    Redo
}
