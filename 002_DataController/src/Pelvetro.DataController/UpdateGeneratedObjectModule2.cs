/*
 * Applies a batch of generated object module changes under one parent. Empty modules have their
 * link deleted, New modules get a link added that is stored back on the module, and other statuses
 * are left alone. The command is built with a NoAction result, so it reports no document change of
 * its own.
 */
using Pelvetro.Engine;
using System;
using System.Collections.Generic;

namespace Pelvetro.DataController
{
    public class UpdateGeneratedObjectModules : ActionCommandBase, IActionCommandController
    {
        public IEnumerable<SymObjectModule> Modules;
        public MemberContainer Parent;

        public IContentEditor Controller { get; set; }

        public UpdateGeneratedObjectModules(MemberContainer parent, List<SymObjectModule> modules) : base(ActionCommandType.UpdateDynamicObjectModules)
        {
            Parent = parent;
            Modules = modules;
            Result = ActionCommandResult.NoAction;
        }

        public override void Execute()
        {
            foreach (var module in Modules)
            {
                switch (module.Status)
                {
                    case PelvetroObjectModuleStatus.Empty:
                        // An Empty module without a link throws, stopping the loop with earlier
                        // modules already processed.
                        if (module.Link == null)
                        {
                            throw new ApplicationException("Invalid SymObjectModule in UpdateGeneratedObjectModule.Execute");
                        }
                        Controller.DeleteLink(module.Link);
                        break;
                    case PelvetroObjectModuleStatus.New:
                        module.Link = Controller.Doc.AddLink(Parent, module.Container);
                        break;
                    default:
                        break;
                }
            }
            Status = ActionCommandStatus.Success;

        }

    }
}
