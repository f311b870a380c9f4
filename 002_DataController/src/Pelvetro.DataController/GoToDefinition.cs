/*
 * Goes to the definition of a name id. With exactly one definition it opens that definition's
 * container; with any other count it searches the object browser by name. When no definition list
 * exists, it shows a message naming the symbol and its namespace. Controller must be set before
 * Execute.
 */
using System.Linq;
using System.Windows;
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class GoToDefinition : ActionCommandBase, IActionCommandController
    {
    readonly int nameId;
    public ModuleItem Item;
    public MemberContainer Container;
    public MemberContainer ViewerModuleContainer;
    public ObjectDefinitionTypeList ObjDefinition;

    public IContentEditor Controller { get; set; }

    public GoToDefinition(int nameId) : base(ActionCommandType.GoToDefinition)
      {
      this.nameId = nameId;
      }

    public override void Execute()
      {
      ObjDefinition = (ObjectDefinitionTypeList)Controller.GetObjectDefinitionList(nameId);
      if (ObjDefinition != null)
        {
        if (ObjDefinition.Count == 1)
          {
          // Last() takes the final module item of the single definition, so with items A, B and C
          // the view opens C's container.
          var moduleItem = ((MathObjectDefinition)ObjDefinition.Items.First()).ModuleItems.Last();
          Container = moduleItem.Container;
          Item = moduleItem.Item;
          Controller.FormManager.ViewContainer(Container, true);
          }
        else
          Controller.FormManager.ObjectBrowserSearch(ObjDefinition.Name);
        }
      else
        {
        var symbolName = MathCommon.NameList.GetName(nameId);
        var namespaceName = MathCommon.NameList.GetNamespaceName(nameId);
        MessageBox.Show(string.Format("No definition was found for \"{0}\" in namespace \"{1}\"", symbolName, namespaceName), "Definition not found");
        }
      // Success is set on every path, including the not-found message.
      Status = ActionCommandStatus.Success;
      }
    }
  }
