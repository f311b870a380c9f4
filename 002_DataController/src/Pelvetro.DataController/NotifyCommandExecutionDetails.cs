/*
 * Notification of type NotifyExecDetailsAdd carrying a detail display, an overflow stack and a
 * type comparer. The list reference is stored as passed.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyCommandExecutionDetails : NotifyCommand
    {
    public IDetailDisplay Details;
    public List<OverflowEntry> OverflowStack;
    public ITypeComparer TypeComparer;

    public NotifyCommandExecutionDetails(IDetailDisplay details, List<OverflowEntry> overflowStack, ITypeComparer typeComparer) : base(ActionCommandType.NotifyExecDetailsAdd)
      {
      Details = details;
      TypeComparer = typeComparer;
      OverflowStack = overflowStack;
      }
    }
  }
