/*
 * Decides whether editor actions may go ahead and returns the outcome as a ChangeValidInfo.
 * Closing a file may prompt the user to save. Renaming checks the new name with NameManager.
 * Adding a reference rejects a library that is already referenced under the parent. Initialize
 * must supply the link list before ValidReference runs, since no other method reads it.
 */
using System;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class CommandValidator
    {
    MemberLinkList linkList;

    internal CommandValidator()
      {
      }

    internal void Initialize(MemberLinkList linkList)
      {
      this.linkList = linkList;
      }

    public ChangeValidInfo ValidateCloseFile(IContentEditor controller, bool includeCancel = true)
      {
      var doc = controller.Doc;
      var result = new ChangeValidInfo();
      // With no open document there is nothing to save, so the empty, valid result is returned.
      if (doc == null)
        return result;

      var save = controller.SaveController;
      if (save.HasChanged)
        {
        var button = MessageBoxButton.YesNo;
        // When includeCancel is false, the prompt offers only Yes and No, so the user cannot
        // cancel the close from it.
        if (includeCancel)
          button = MessageBoxButton.YesNoCancel;
        var saveResult = save.SaveWithPrompt(button, null);
        // Any status other than Cancelled leaves the result valid.
        if (saveResult == SaveStatus.Cancelled)
          result.Cancelled = true;
        }

      return result;
      }

    public static ChangeValidInfo ValidRename(MemberContainer container, string newName)
      {
      var result = new ChangeValidInfo();
      var error = NameManager.ValidName(newName, container.Member.ExplorerNodeType);
      if (error != null)
        {
        result.Add(error);
        return result;
        }

      return result;
      }

    public static ChangeValidInfo ValidDelete(MemberLink link, bool promptForChildDelete)
      {
      var result = new ChangeValidInfo();
      ValidItemDelete(link, result, promptForChildDelete);
      return result;
      }

    public ChangeValidInfo ValidReference(MemberContainer parent, LibraryKey location)
      {
      var result = new ChangeValidInfo();
      foreach (var subLink in linkList.GetReferences(parent))
        {
        var reference = subLink.Child.Member as MathReference;
        // A match needs an equal key and the same file name ignoring case; for example, "Lib.dat"
        // and "LIB.DAT" with equal keys count as a duplicate.
        if (reference.LibraryId.Key == location.Key &&
          reference.LibraryId.FileName.Equals(location.FileName, StringComparison.CurrentCultureIgnoreCase))
          result.Add(new ErrorMessage(string.Format("The reference \"{0}\" is already in the reference list", reference.LibraryId.FileName)));
        }
      return result;
      }

    static void ValidItemDelete(MemberLink link, ChangeValidInfo result, bool promptForChildDelete)
      {
      switch (link.Child.MemberType)
        {
        case MemberType.Folder:
        case MemberType.DocumentModule:
          throw new ApplicationException();
        }
      }
    }
  }
