namespace Zenlavik.DataController
{
  using System.Windows;
  using Engine;


  /// <summary>
  /// Class that removes a folder and all of it's children from the active document.
  /// </summary>
  public class DeleteFolder : ActionCommandDeleteSubTree
  {
    public DeleteFolder(MemberLink link)
      : base(ActionCommandType.Undo__RedoDeleteFolder, link)
    {
    }

    /// <summary>
    /// Asks the user to confirm deleting the folder along with its children.
    /// </summary>
    /// <returns>True to continue command</returns>
    protected override bool ValidateDelete()
    {
      // A confirmation already recorded on this command or on a parent command skips the dialog,
      // so a chain of commands sharing a parent asks only once.
      if (IsValidated(ActionValidateType.RecycleWhole)) return true;

      MessageBoxResult result =  MessageBox.Show(
        $"The folder \"{Link.Child.Member.Name}\" will be deleted along with all of its child items",
        "Delete folder",
        MessageBoxButton.OKCancel);

      if (result == MessageBoxResult.OK)
      {
        // Records the OK so later IsValidated checks pass without asking again.
        AddValidation(new ActionValidated(ActionValidateType.RecycleWhole));
        return true;
      }

      return false;
    }
  }
}
