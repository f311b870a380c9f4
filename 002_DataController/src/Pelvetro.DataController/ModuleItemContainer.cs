/*
 * Pairs a module item's visual object item with the container that holds it and with its owner,
 * alongside a usage counter that nothing in this class updates. Validate compares the item's name
 * ID with an expected definition ID. On a mismatch it reports both names and namespaces to the
 * shared error manager and carries on without throwing.
 */
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
namespace Pelvetro.DataController
{
  public class ModuleItemContainer
  {
    public MemberContainer Container;     // Container holding this module item
    public MemberContainer Owner;         // The owner of this module item
    public ObjectModuleItem ObjectItem;   // The corresponding visual object item
    public int UsageCount;
    public ModuleItem Item => ObjectItem.Item;
    public ModuleItemContainer(MemberContainer container, ObjectModuleItem objectItem, MemberContainer owner)
    {
      Container = container;
      ObjectItem = objectItem;
      Owner = owner;
    }
    public override string ToString()
    {
      // Item is read through ObjectItem on each call; for example, a two-parameter item named f
      // prints as "f [2]".
      return Item.Name + " [" + Item.NumberOfParameters + "]";
    }

    internal void Validate(int nameId)
    {
      if (Item.NameID != nameId)
      {
        string itemNamespace = MathCommon.NameList.GetNamespaceName(Item.NameID);
        string defNamespace = MathCommon.NameList.GetNamespaceName(nameId);
        string itemName = MathCommon.NameList.GetName(Item.NameID);
        string defName = MathCommon.NameList.GetName(nameId);

        string msg = string.Format("The object module item {0} in namespace {1} is in the object definition {2} in namespace {3}",
          itemName, itemNamespace, defName, defNamespace);
        MathCommon.ErrorManager.Add(new ErrorMessage("Object validator", msg));
      }

      _ = Item.MathExpr.NameID;
    }
  }
}
