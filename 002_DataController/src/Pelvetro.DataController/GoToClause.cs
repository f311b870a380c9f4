/*
 * Opens the container that holds one clause of an object definition. It looks up the definition
 * list by function name id, finds the module item holding the clause, picks the clause with the
 * matching id and shows that container. Controller must be set before Execute.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class GoToClause : ActionCommandBase, IActionCommandController
    {
    readonly int functionNameId;
    readonly int clauseId;

    public MemberContainer Container;
    public ModuleItemContainer ObjectModuleItem;
    public ObjectClause ObjClause;

    public IContentEditor Controller { get; set; }

    public GoToClause(int functionNameId, int clauseId) : base(ActionCommandType.GoToClause)
      {
      this.functionNameId = functionNameId;
      this.clauseId = clauseId;
      }

    public override void Execute()
      {
      var objectDef = (ObjectDefinitionTypeList)Controller.GetObjectDefinitionList(functionNameId);
      // When no definition list is found, Status is left unchanged.
      if (objectDef != null)
        {
        ObjectModuleItem = objectDef.GetClauseContainer(clauseId);
        if (ObjectModuleItem != null)
          {
          foreach (var clause in ObjectModuleItem.Item.Function)
            {
            // If no clause has the id, ObjClause keeps its previous value, but the container is
            // still shown.
            if (clause.ID == clauseId)
              {
              ObjClause = clause;
              break;
              }
            }
          Container = ObjectModuleItem.Container;
          Controller.FormManager.ViewContainer(Container, true);
          Status = ActionCommandStatus.Success;
          }
        else
          Status = ActionCommandStatus.Error;
        }
      }
    }
  }
