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
        private readonly List<SymCommand> commandList = new List<SymCommand>();
        private readonly List<SymCommand> defaultCommands = new List<SymCommand>();

        public CommandIndexer()
        {
            BuildDefaultCommands();
        }

        private void BuildDefaultCommands()
        {
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Backspace, new SymKeyGesture(Key.Back, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Enter, new SymKeyGesture(Key.Enter, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Delete, new SymKeyGesture(Key.Delete, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Escape, new SymKeyGesture(Key.Escape, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Insert, new SymKeyGesture(Key.Insert, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Tab, new SymKeyGesture(Key.Tab, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.ShiftTab, new SymKeyGesture(Key.Tab, ModifierKeys.Shift)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.CtrlDelete, new SymKeyGesture(Key.Delete, ModifierKeys.Control)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.CtrlInsert, new SymKeyGesture(Key.Insert, ModifierKeys.Control)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Cut, new SymKeyGesture(Key.X, ModifierKeys.Control)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Copy, new SymKeyGesture(Key.C, ModifierKeys.Control)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Paste, new SymKeyGesture(Key.V, ModifierKeys.Control)));
        }

        public void Add(MemberContainer container,
            MemberContainer owner)
        {
            if (container.Member.ExplorerNodeType == MemberType.ObjectModule) {
                ObjectModule moduleDoc = container.Member as ObjectModule;
                if (moduleDoc != null) {
                    foreach (ObjectModuleNamespace moduleNamespaceDef in moduleDoc.Items) {
                        if (moduleNamespaceDef.Namespace == "Commands") {
                            foreach (ObjectModuleItem item in moduleNamespaceDef.ItemList) {
                                AddItem(item.Item, owner);
                            }
                        }
                    }
                }
            }
        }

        private void AddItem(ModuleItem item,
            MemberContainer owner)
        {
            if (item.IsCommand) {
                SymCommand command = SymCommand.CreateCommand(item, owner);
                if (command != null) {
                    commandList.Add(command);
                }
            }
        }

        public void Delete(MemberContainer container)
        {
            if (container.Member.ExplorerNodeType == MemberType.ObjectModule) {
                ObjectModule moduleDoc = container.Member as ObjectModule;
                if (moduleDoc != null) {
                    foreach (ObjectModuleNamespace moduleNamespaceDef in moduleDoc.Items) {
                        if (moduleNamespaceDef.Namespace == "Commands") {
                            foreach (ObjectModuleItem nxtObjDef in moduleNamespaceDef.ItemList) {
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

        internal void Update(ModuleItem item,
            MemberContainer owner)
        {
            if (item.IsCommand) {
                SymCommand existingCommand = commandList.FirstOrDefault(nxt => nxt.Item == item);
                if (existingCommand != null) {
                    if (RemoveCommand(existingCommand)) {
                        owner = existingCommand.Owner;
                        commandList.Remove(existingCommand);
                        existingCommand = null;
                    }
                }

                if (existingCommand == null) {
                    AddItem(item, owner);
                }
            }
        }

        private bool RemoveCommand(SymCommand cmd)
        {
            SymCmdValidation validation = cmd.Update();
            if (validation != SymCmdValidation.OK && cmd is not SymCommandError) {
                return true;
            }
            if (validation == SymCmdValidation.OK && cmd is SymCommandError) {
                return true;
            }
            return false;
        }

        internal SymCommand GetCommand(SymGesture gesture)
        {
            List<SymCommand> gestureCommands = commandList.Where(nxt =>
                nxt.Shortcut.Matches(gesture)).ToList();

            if (gestureCommands.Count == 0) {
                return defaultCommands.FirstOrDefault(nxt => nxt.Shortcut.Matches(gesture));
            }
            else if (gestureCommands.Count == 1) {
                return gestureCommands.First();
            }
            else {
                return new SymCommandMultiple(gestureCommands);
            }
        }

        internal SymCommand GetCommand(int nameId)
        {
            SymCommand command = commandList.FirstOrDefault(nxt => nxt.NameID == nameId);
            if (command == null) {
                command = defaultCommands.FirstOrDefault(nxt => nxt.NameID == nameId);
            }

            return command;
        }

        internal IEnumerable<SymCommand> GetCommands()
        {
            return commandList;
        }
    }
}
