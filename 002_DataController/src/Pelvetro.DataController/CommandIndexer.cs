/*
 * Keeps a registry of commands that lets a key gesture or a name ID be turned into a command, with
 * command entries read from object modules taking precedence over a fixed table of default key
 * bindings. Commands are built from module items through PelvetroCommand.CreateCommand and stay
 * tied to their ModuleItem, which is the key that Delete and Update use to find them. Update
 * re-validates an existing command and rebuilds it when its validation result no longer fits its
 * type. Both GetCommand overloads look in commandList first and use defaultCommands only when
 * nothing there matches.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Key = System.Windows.Input.Key;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    public class CommandIndexer
    {
        /// <summary>
        /// Commands built from module items, in the order they were added; the same item added
        /// twice gets two entries.
        /// </summary>
        private readonly List<PelvetroCommand> commandList = new List<PelvetroCommand>();
        /// <summary>
        /// Fallback commands filled once by the constructor and never changed afterwards.
        /// </summary>
        private readonly List<PelvetroCommand> defaultCommands = new List<PelvetroCommand>();

        public CommandIndexer()
        {
            BuildDefaultCommands();
        }

        /// <summary>
        /// Each default pairs a NamesCommands ID with one key and modifier combination, for twelve
        /// entries in all.
        /// </summary>
        private void BuildDefaultCommands()
        {
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Backspace, new PelvetroKeyGesture(Key.Back, ModifierKeys.None)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Enter, new PelvetroKeyGesture(Key.Enter, ModifierKeys.None)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Delete, new PelvetroKeyGesture(Key.Delete, ModifierKeys.None)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Escape, new PelvetroKeyGesture(Key.Escape, ModifierKeys.None)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Insert, new PelvetroKeyGesture(Key.Insert, ModifierKeys.None)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Tab, new PelvetroKeyGesture(Key.Tab, ModifierKeys.None)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.ShiftTab, new PelvetroKeyGesture(Key.Tab, ModifierKeys.Shift)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.CtrlDelete, new PelvetroKeyGesture(Key.Delete, ModifierKeys.Control)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.CtrlInsert, new PelvetroKeyGesture(Key.Insert, ModifierKeys.Control)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Cut, new PelvetroKeyGesture(Key.X, ModifierKeys.Control)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Copy, new PelvetroKeyGesture(Key.C, ModifierKeys.Control)));
            defaultCommands.Add(new PelvetroCommandDefault(NamesCommands.Paste, new PelvetroKeyGesture(Key.V, ModifierKeys.Control)));
        }

        /// <summary>
        /// Only containers whose member is an ObjectModule contribute commands, and within them
        /// only the items of namespaces named "Commands".
        /// </summary>
        public void Add(MemberContainer container,
            MemberContainer owner)
        {
            if (container.Member.ExplorerNodeType == MemberType.ObjectModule) {
                ObjectModule moduleDoc = container.Member as ObjectModule;
                if (moduleDoc != null) {
                    foreach (ObjectModuleNamespace moduleNamespaceDef in moduleDoc.Items) {
                        // This is an exact, case-sensitive string comparison, so a namespace named
                        // "commands" is skipped.
                        if (moduleNamespaceDef.Namespace == "Commands") {
                            foreach (ObjectModuleItem item in moduleNamespaceDef.ItemList) {
                                AddItem(item.Item, owner);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Non-command items are ignored, and so is a null result from CreateCommand, so an item
        /// can end up with no entry.
        /// </summary>
        private void AddItem(ModuleItem item,
            MemberContainer owner)
        {
            if (item.IsCommand) {
                PelvetroCommand command = PelvetroCommand.CreateCommand(item, owner);
                if (command != null) {
                    commandList.Add(command);
                }
            }
        }

        /// <summary>
        /// Uses the same ObjectModule and "Commands" filter as Add, so it removes the commands that
        /// Add created for this container.
        /// </summary>
        public void Delete(MemberContainer container)
        {
            if (container.Member.ExplorerNodeType == MemberType.ObjectModule) {
                ObjectModule moduleDoc = container.Member as ObjectModule;
                if (moduleDoc != null) {
                    foreach (ObjectModuleNamespace moduleNamespaceDef in moduleDoc.Items) {
                        if (moduleNamespaceDef.Namespace == "Commands") {
                            foreach (ObjectModuleItem nxtObjDef in moduleNamespaceDef.ItemList) {
                                // RemoveAll drops every entry whose Item equals this item,
                                // duplicates included.
                                commandList.RemoveAll(nxt => nxt.Item == nxtObjDef.Item);
                            }
                        }
                    }
                }
            }
        }

        public void Add(ModuleItem item,
            MemberContainer owner)
        {
            if (item.IsCommand) {
                AddItem(item, owner);
            }
        }

        public void Delete(ModuleItem item)
        {
            if (item.IsCommand) {
                commandList.RemoveAll(nxt => nxt.Item == item);
            }
        }

        /// <summary>
        /// When no command exists yet for the item, it is built with the owner passed in; when one
        /// is rebuilt, the existing command's Owner is kept instead.
        /// </summary>
        internal void Update(ModuleItem item,
            MemberContainer owner)
        {
            if (item.IsCommand) {
                PelvetroCommand existingCommand = commandList.FirstOrDefault(nxt => nxt.Item == item);
                if (existingCommand != null) {
                    // RemoveCommand also runs cmd.Update(), so an existing command is refreshed in
                    // place even when it is kept.
                    if (RemoveCommand(existingCommand)) {
                        owner = existingCommand.Owner;
                        commandList.Remove(existingCommand);
                        existingCommand = null;
                    }
                }

                // This is still non-null only when a command exists and passed validation
                // consistently, and in that case nothing is added.
                if (existingCommand == null) {
                    AddItem(item, owner);
                }
            }
        }

        /// <summary>
        /// Returns true when the validation result and the command type disagree: a result other
        /// than Valid on a normal command, or Valid on a PelvetroCommandError. Either mismatch
        /// means the command must be rebuilt.
        /// </summary>
        private bool RemoveCommand(PelvetroCommand cmd)
        {
            PelvetroCmdValidation validation = cmd.Update();
            if (validation != PelvetroCmdValidation.Valid && cmd is not PelvetroCommandError) {
                return true;
            }
            if (validation == PelvetroCmdValidation.Valid && cmd is PelvetroCommandError) {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Defaults are consulted only when no module command matches, so a module binding of
        /// Ctrl+C hides the default Copy. The method returns null when neither list matches.
        /// </summary>
        internal PelvetroCommand GetCommand(PelvetroGesture gesture)
        {
            List<PelvetroCommand> gestureCommands = commandList.Where(nxt =>
                nxt.Shortcut.Matches(gesture)).ToList();

            if (gestureCommands.Count == 0) {
                return defaultCommands.FirstOrDefault(nxt => nxt.Shortcut.Matches(gesture));
            }
            else if (gestureCommands.Count == 1) {
                return gestureCommands.First();
            }
            else {
                // For example, two module commands both bound to Ctrl+X come back wrapped together
                // in one PelvetroCommandMultiple rather than one being chosen.
                return new PelvetroCommandMultiple(gestureCommands);
            }
        }

        /// <summary>
        /// Returns the first module command with this name ID, otherwise the first default with it,
        /// otherwise null.
        /// </summary>
        internal PelvetroCommand GetCommand(int nameId)
        {
            PelvetroCommand command = commandList.FirstOrDefault(nxt => nxt.NameID == nameId);
            if (command == null) {
                command = defaultCommands.FirstOrDefault(nxt => nxt.NameID == nameId);
            }

            return command;
        }

        /// <summary>
        /// Hands out the list itself rather than a copy, so callers see later adds and removals and
        /// must not enumerate it while Add or Delete runs.
        /// </summary>
        internal IEnumerable<PelvetroCommand> GetCommands()
        {
            return commandList;
        }
    }
}
