/*
 * Looks up the definitions for a name id and decides how to show them. A single definition opens
 * its module, several open the object browser, and none brings up a message with the name and its
 * namespace. Afterward, Container and Item hold the chosen target.
 */
namespace Zenlavik.DataController
{
  using System.Linq;
  using Engine;


  public class GoToDefinition : ActionCommandBase, IActionCommandController
  {
    // used to jump to definition
    readonly int nameId;
    public ModuleItem Item;
    public MemberContainer Container;
    public MemberContainer ViewerModuleContainer;
    public ObjectDefinitionTypeList ObjDefinition;

    public IContentEditor Controller { get; set; }

    public GoToDefinition(int nameId) 
      : base(ActionCommandType.GoToDefinition)
    {
      this.nameId = nameId;
    }

    public override void Execute()
    {
      // The as-cast leaves ObjDefinition null when no list, or a list of another type, comes back,
      // and that leads to the not-found message.
      ObjDefinition = Controller.GetObjectDefinitionList(nameId) as ObjectDefinitionTypeList;
      if (ObjDefinition != null)
      {
        // for now, duplicate names won't be seen...
        if (ObjDefinition.Count == 1)
        {
          var itemContainer = ((MathObjectDefinition)ObjDefinition.Items.First()).ModuleItems.Last();
          Container = itemContainer.Container;
          Item = itemContainer.Item;

          // make sure module is visible
          Controller.FormManager.ViewContainer(Container, true);
        }
        else
        {
          Controller.FormManager.ShowObjectBrowser(ObjDefinition.Name);
        }
      }
      else
      {
        string name = Engine.MathCommon.NameList.GetName(nameId);
        string namespaceName = Engine.MathCommon.NameList.GetNamespaceName(nameId);
        System.Windows.MessageBox.Show(
          $"No definition was found for \"{name}\" in namespace \"{namespaceName}\"", 
          "Definition not found");
      }
      // Every branch ends Complete, including the not-found case.
      Status = ActionCommandStatus.Complete;
    }
  }
}
