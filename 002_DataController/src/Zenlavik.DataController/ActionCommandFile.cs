/*
 * Carries a file name with a command type for save and save-as requests; Execute itself does no
 * work.
 */
namespace Zenlavik.DataController
{
  using Zenlavik.Engine;


  // support for save, save as

  public class ActionCommandFile : ActionCommandBase
  {
    public string FileName;

    public ActionCommandFile() { }
    public ActionCommandFile(ActionCommandType command, string fileName) : base(command)
    {
      FileName = fileName;
    }

    public override void Execute()
    {
    }
  }
}
