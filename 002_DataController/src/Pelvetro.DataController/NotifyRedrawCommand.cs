/*
 * Notification carrying the set of name ids to redraw.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyRedrawCommand : NotifyCommand
    {
    public HashSet<int> RedrawNameList;

    public NotifyRedrawCommand(HashSet<int> redrawNameList) : base(ActionCommandType.NotifyRedraw)
      {
      RedrawNameList = redrawNameList;
      }

    /// <summary>
    /// Adds the ids into the passed-in set itself, so duplicates collapse and the caller's set sees
    /// the additions.
    /// </summary>
    public void AddNameIds(IEnumerable<int> nameIdList)
      {
      foreach (var id in nameIdList)
        RedrawNameList.Add(id);
      }
    }
  }
