/*
 * Deletes a document module and its child modules once the user clicks OK. The confirmation is
 * stored as a DeleteDocumentSections validation, so later checks pass without prompting.
 */
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class DeleteDocumentModule : ActionCommandDeleteSubTree
    {
    public DeleteDocumentModule(MemberLink link) : base(ActionCommandType.DeleteDocumentModule, link)
      {
      }

    protected override bool ValidateDelete()
      {
      if (IsValidated(ActionValidateType.DeleteDocumentSections))
        return true;

      if (MessageBox.Show(string.Format("The document module \"{0}\" will be deleted along with all of its child modules", Link.Child.Member.Name), "Delete document module", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
        {
        AddValidation(new ActionValidated(ActionValidateType.DeleteDocumentSections));
        return true;
        }
      // Cancel records nothing, so the delete is refused and the next attempt prompts again.
      return false;
      }
    }
  }
