/*
 * Syncs generated object modules under Parent with the active document. Modules marked Empty have
 * their link deleted. Modules marked New get a link added, and that link is stored back on the
 * module. Other statuses are skipped.
 */
namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using Zenlavik.Engine;


  public class UpdateGeneratedObjectModules : ActionCommandBase, IActionCommandController
  {
    public IEnumerable<PelvetroObjectModule>  Modules;
    public MemberContainer Parent;

    public IContentEditor Controller { get; set; }

    public UpdateGeneratedObjectModules(MemberContainer parent, List<PelvetroObjectModule> modules)
      : base(ActionCommandType.UpdateHiddcutGeneratedFiles)
    {
      Parent = parent;
      Modules = modules;

      // NoCommandResult makes the base report no document change for this update.
      Result = ActionCommandResult.NoCommandResult;
    }

    public override void Execute()
    {
      foreach (var pelvetroObjectModule in Modules)
      {
        switch (pelvetroObjectModule.Status)
        {
          case PelvetroObjectModuleStatus.Empty:
            // delete this module
            if (pelvetroObjectModule.Link == null) throw new System.ApplicationException("Invalid PelvetroObjectModule in UpdateGeneratedObjectModule.Execute");
            Controller.DeleteLink(pelvetroObjectModule.Link);
            break;

          case PelvetroObjectModuleStatus.New:
            // new module, add to Parent
            pelvetroObjectModule.Link = Controller.Doc.AddLink(Parent, pelvetroObjectModule.Container);
            break;
        }
      }

      Status = ActionCommandStatus.Complete;
    }
  }
}
