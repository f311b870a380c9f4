/*
 * Deletes a folder with all its child items after an OK/Cancel prompt. An OK answer is stored as a
 * DeleteChildNodes validation, so later ValidateDelete calls return true without asking again.
 */
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class DeleteFolder : ActionCommandDeleteSubTree
    {
    public DeleteFolder (MemberLink link) : base(ActionCommandType.DeleteFolder, link)
      {
      }

    protected override bool ValidateDelete()
      {
      if (IsValidated(ActionValidateType.DeleteChildNodes))
        return true;

      if (MessageBox.Show(string.Format("The folder \"{0}\" will be deleted along with all of its child items", Link.Child.Member.Name), "Delete folder", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
        {
        AddValidation(new ActionValidated(ActionValidateType.DeleteChildNodes));
        return true;
        }
      // Cancel stores no validation and refuses the delete.
      return false;
      }
    }
  }
