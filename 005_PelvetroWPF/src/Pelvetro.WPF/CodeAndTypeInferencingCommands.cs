using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
  // The **Build Code** action builds file(s) associated with the document.
  //     options: one of, none, Controller, All, Current
  //         Controller - file that contains the current view
  //         Current    - build only the file containing the current document
  //         All        - build all the files in the index
  public class BuildCodeCommand : ActionCommandBase, IActionCommandController
  {
    /// <summary>
    /// Chosen at construction and never changed, so each command builds one fixed scope.
    /// </summary>
    private readonly BuildType whichBuild;

    /// <summary>
    /// Must be assigned before Execute runs.
    /// </summary>
    public IContentEditor? Controller { get; set; }

    public BuildCodeCommand(BuildType all) : base(ActionCommandType.BuildCode)
    {
      whichBuild = all;
    }

    public override void Execute()
    {
      // The null-forgiving operator skips the null check, so a null Controller throws
      // NullReferenceException here.
      Controller!.BuildCode(whichBuild);
      Status = ActionCommandStatus.Success;
    }
  }
  // The **Refresh Inference View** action inforces a refresh of the type inferencing view
public class RefreshTypeInferencerViewCommand : ActionCommandBase
  {
    public RefreshTypeInferencerViewCommand() : base(ActionCommandType.RefreshTypeInferencerView)
    {}

    public override void Execute()
    {
      Status = ActionCommandStatus.Success;
    }
  }
  // The **Clear Inference View** action inforces a "hard" refresh of the
  // type inferencing view by deleting all entries in the View
  public class ClearTypeInferencerViewCommand : ActionCommandBase
  {
    public ClearTypeInferencerViewCommand() : base(ActionCommandType.ClearTypeInferencerView)
    {}

    public override void Execute()
    {
      // Empties the StatisticsList object itself, so every holder of that same list sees it empty.
      TypeInferencer.StatisticsList.Clear();
      Status = ActionCommandStatus.Success;
    }
  }
}
