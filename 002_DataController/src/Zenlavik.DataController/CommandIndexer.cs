/*
 * Maps key gestures and command name IDs to commands, with commands taken from the "Commands"
 * namespaces of object modules and a fixed set of default key bindings used as a fallback. Each
 * command stays tied to the ModuleItem it was built from, and that item is how Delete and Update
 * locate it. Update re-validates a command and replaces it when it should change between a normal
 * command and an error command. Lookups check program commands before defaults, and a gesture
 * bound to several program commands yields a combined SymCommandMultiple.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.VisualDisplay;
using Zenlavik.Engine;
using System.Windows.Input;

namespace Zenlavik.DataController
{
    public class CommandIndexer
    {
        /// <summary>
        /// Program commands in insertion order; adding the same item again creates a second entry.
        /// </summary>
        private readonly List<SymCommand> commandList = new List<SymCommand>();
        /// <summary>
        /// Built once by the constructor; a gesture lookup reaches these only when no program
        /// command matches.
        /// </summary>
        private readonly List<SymCommand> defaultCommands = new List<SymCommand>();


        public CommandIndexer()
        {
            BuildDefaultCommands();
        }

        private void BuildDefaultCommands()
        {
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Backspace, new SymKeyGesture(Key.Back, ModifierKeys.None)));
            // In WPF, Key.Return and Key.Enter are the same enum value, so this binds the Enter
            // key.
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Enter, new SymKeyGesture(Key.Return, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Delete, new SymKeyGesture(Key.Delete, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Escape, new SymKeyGesture(Key.Escape, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Insert, new SymKeyGesture(Key.Insert, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Tab, new SymKeyGesture(Key.Tab, ModifierKeys.None)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.ShiftTab, new SymKeyGesture(Key.Tab, ModifierKeys.Shift)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.CtrlDelete, new SymKeyGesture(Key.Delete, ModifierKeys.Control)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.CtrlInsert, new SymKeyGesture(Key.Insert, ModifierKeys.Control)));

            // these commands are not executed at the document controller level - they are place holders for the
            // view to intercept and handle.
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Cut, new SymKeyGesture(Key.X, ModifierKeys.Control)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Copy, new SymKeyGesture(Key.C, ModifierKeys.Control)));
            defaultCommands.Add(new SymCommandDefault(NamesCommands.Paste, new SymKeyGesture(Key.V, ModifierKeys.Control)));
        }

        /*
         * Add commands from object module
         */

        public void Add(MemberContainer container, MemberContainer owner)
        {
            // Containers of any other member type add nothing, and only namespaces named exactly
            // "Commands" (case-sensitive) are read.
            if (container.Member.ExplorerNodeType == MemberType.ObjectModule)
            {
                ObjectModule module = container.Member as ObjectModule;
                if (module != null)
                {
                    foreach (ObjectModuleNamespace nspace in module.Items)
                    {
                        if (nspace.Namespace == "Commands")
                        {
                            foreach (ObjectModuleItem objDef in nspace.ItemList)
                            {
                                AddItem(objDef.Item, owner);
                            }
                        } // commands
                    }
                }
            }
        }

        /// <summary>
        /// Non-command items and items for which CreateCommand returns null are skipped silently.
        /// </summary>
        private void AddItem(ModuleItem item, MemberContainer owner)
        {
            if (item.IsCommand)
            {
                SymCommand cmd = SymCommand.CreateCommand(item, owner);
                if (cmd != null)
                {
                    commandList.Add(cmd);
                }
            }
        }

        /// <summary>
        /// Mirrors the filtering in Add, so a container's commands are removed the same way they
        /// were gathered.
        /// </summary>
        public void Delete(MemberContainer container)
        {
            // remove any command members
            if (container.Member.ExplorerNodeType == MemberType.ObjectModule)
            {
                ObjectModule module = container.Member as ObjectModule;
                if (module != null)
                {
                    foreach (ObjectModuleNamespace nspace in module.Items)
                    {
                        if (nspace.Namespace == "Commands")
                        {
                            foreach (ObjectModuleItem nxtObjDef in nspace.ItemList)
                            {
                                // Every entry whose Item equals the definition's item is removed,
                                // including duplicates.
                                commandList.RemoveAll(nxt => nxt.Item == nxtObjDef.Item);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Adds a single item that was not gathered from a container, using the owner passed in.
        /// </summary>
        public void Add(ModuleItem item, MemberContainer owner)
        {
            if (item.IsCommand)
            {
                AddItem(item, owner);
            }
        }

        /// <summary>
        /// A single item's entries are all removed, but only while the item still reports
        /// IsCommand.
        /// </summary>
        public void Delete(ModuleItem item)
        {
            if (item.IsCommand)
            {
                commandList.RemoveAll(nxt => nxt.Item == item);
            }
        }


        /// <summary>
        /// This has three outcomes. With no existing command, one is created with the given owner.
        /// With a consistent existing command, the command is only updated in place. With a
        /// mismatched one, it is removed and recreated under its previous Owner.
        /// </summary>
        internal void Update(ModuleItem item, MemberContainer owner)
        {
            if (item.IsCommand)
            {
                var cmd = commandList.FirstOrDefault(nxt => nxt.Item == item);
                // Short-circuiting means RemoveCommand, and with it cmd.Update(), runs only when a
                // command was found.
                if (cmd != null && RemoveCommand(cmd))
                {
                    owner = cmd.Owner;
                    commandList.Remove(cmd);
                    cmd = null;
                }

                // This is null either because no command was found or because the mismatched
                // command was just removed.
                if (cmd == null)
                {
                    AddItem(item, owner);
                }
            }
        }

        // Updates the command and returns true if its
        // validation state no longer matches its type,
        // so that it has to be recreated.
        private bool RemoveCommand(SymCommand cmd)
        {
            // For example, a normal command whose Update reports a result other than OK returns
            // true, and so does a SymCommandError that now reports OK. The check has the side
            // effect of updating the command.
            SymCmdValidation val = cmd.Update();
            if (val != SymCmdValidation.OK && !(cmd is SymCommandError))
            {
                return true;
            }
            else if (val == SymCmdValidation.OK && (cmd is SymCommandError))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The result is null when neither program nor default commands match the gesture.
        /// </summary>
        internal SymCommand GetCommand(SymGesture gesture)
        {
            // first check program commands
            List<SymCommand> cmds = commandList.Where(nxt => nxt.Shortcut.Matches(gesture)).ToList();

            // if there are none, check the defaults
            if (cmds.Count == 0)
            {
                return defaultCommands.FirstOrDefault(nxt => nxt.Shortcut.Matches(gesture));
            }
            else if (cmds.Count == 1)
            {
                return cmds.First();
            }
            else
            {
                // Every matching program command is wrapped, so none of them is picked over the
                // others.
                return new SymCommandMultiple(cmds);
            }
        }

        /// <summary>
        /// Program commands take precedence over defaults with the same name ID, and the result is
        /// null if neither has it.
        /// </summary>
        internal SymCommand GetCommand(int nameId)
        {
            var cmd = commandList.FirstOrDefault(nxt => nxt.NameID == nameId);
            return cmd ?? defaultCommands.FirstOrDefault(nxt => nxt.NameID == nameId);
        }

        /// <summary>
        /// Returns the live list, not a snapshot.
        /// </summary>
        internal IEnumerable<SymCommand> GetCommands()
        {
            return commandList;
        }
    }
}
