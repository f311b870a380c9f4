/*
 * Notification carrying the name id of an object definition that changed.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class NotifyObjectDefinitionChange : NotifyCommand
    {
    public int ObjectDefinitionNameId;

    public NotifyObjectDefinitionChange(int objectDefinitionNameId) : base(ActionCommandType.NotifyObjectDefinitionChanged)
      {
      ObjectDefinitionNameId = objectDefinitionNameId;
      }
    }
  }
