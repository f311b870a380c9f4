using System.Collections.Generic;
using System.Linq;
using Pelvetro.DataController;

namespace Pelvetro.WPF
{
    /// <summary>
    /// The undo and redo stacks of an editable content. Completed commands are kept in groups (a command that
    /// starts a new undo group opens one); undoing a group runs the undo commands of its commands in reverse
    /// order and then restores the highlights from before the group.
    /// </summary>
    public class UndoList
    {
        private readonly Stack<UndoGroup> undoStack = new Stack<UndoGroup>();
        private readonly Stack<UndoGroup> redoStack = new Stack<UndoGroup>();
        private bool undoRedoActive;

        public bool CanUndo => undoStack.Count > 0;
        public bool CanRedo => redoStack.Count > 0;

        /// <summary>
        /// While undo or redo runs, the commands it processes are not recorded again.
        /// </summary>
        public void SetUndoRedoActive(bool active)
        {
            undoRedoActive = active;
        }

        public void Push(IActionCommand command, List<IHighlightInfo> highlights)
        {
            if (undoRedoActive)
                return;
            // The first command always opens a group, even when it does not ask for one, so Peek
            // below never sees an empty stack.
            if (command.NewUndoGroup || undoStack.Count == 0)
                undoStack.Push(new UndoGroup(highlights));
            undoStack.Peek().Commands.Add(command);
            // Recording any new command drops the whole redo history.
            redoStack.Clear();
        }

        /// <summary>
        /// Stack.Pop throws on an empty stack, so callers check CanUndo and CanRedo first.
        /// </summary>
        public UndoGroup Undo()
        {
            var group = undoStack.Pop();
            redoStack.Push(group);
            return group;
        }

        public UndoGroup Redo()
        {
            var group = redoStack.Pop();
            undoStack.Push(group);
            return group;
        }

        public class UndoGroup
        {
            public List<IActionCommand> Commands { get; } = new List<IActionCommand>();
            private readonly List<IHighlightInfo> highlights;

            public UndoGroup(List<IHighlightInfo> highlights)
            {
                // Null highlights become an empty list, so the restore loop can always run.
                this.highlights = highlights ?? new List<IHighlightInfo>();
            }

            public IEnumerable<IActionCommand> GetUndoCommands()
            {
                // The static Enumerable.Reverse leaves Commands in recorded order, which redo
                // relies on. List.Reverse would reorder the list in place.
                foreach (var command in Enumerable.Reverse(Commands))
                    if (command.Undo != null)
                        yield return command.Undo;
                // The iterator is lazy, so highlights are restored only after the caller has
                // enumerated every undo command. Stopping early skips the restore.
                foreach (var highlight in highlights)
                    highlight.SetHighlight();
            }

            /// <summary>
            /// Redo runs the undo of each undo command that undo ran, or the command itself where there is none.
            /// </summary>
            public IEnumerable<IActionCommand> GetRedoCommands()
            {
                foreach (var command in Commands)
                    yield return command.Undo?.Undo ?? command;
            }
        }
    }
}
