/*
 * Notification of type ShowDialog that names the dialog to show by a string id fixed at
 * construction.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyShowDialogCommand : NotifyCommand
    {
    public string DialogId { get; private set; }

    public NotifyShowDialogCommand(string dialogId) : base(ActionCommandType.ShowDialog)
      {
      DialogId = dialogId;
      }
    }
  }
