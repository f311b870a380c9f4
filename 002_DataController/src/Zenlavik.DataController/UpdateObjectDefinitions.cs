/*
 * Indexes type definitions by name id. TypeIndexer keeps one TypeDefinitionNode per name, starting
 * with the Object type. It adds nodes as type items arrive and drops a node when its last item is
 * deleted. GetTypeList builds a type expression for each node on first request and returns them.
 */
namespace Zenlavik.DataController
{
  using System.Collections.Generic;
  using System.Linq;
  using Zenlavik.Engine;

  class TypeDefinitionNode
  {
    public int NameID;
    public int Count { get { return itemList.Count; } }
    public MathInfo TypeExpr;

    readonly List<ModuleItem> itemList = new List<ModuleItem>();

    public TypeDefinitionNode(int nameId)
    {
      NameID = nameId;
      TypeExpr = null;
    }

    public IEnumerable<ObjectProperty> GetProperties()
    {
      foreach (var node in itemList)
      {
        foreach (var property in node.Properties)
        {
          yield return property;
        }
      }
    }

    public void AddItem(ModuleItem item)
    {
      itemList.Add(item);
    }

    public void RemoveItem(ModuleItem item)
    {
      itemList.Remove(item);
    }

    /// <summary>
    /// Replaces the item list with the definition's items, discarding any items that were added one
    /// by one before.
    /// </summary>
    internal void UpdateItems(MathObjectDefinition definition)
    {
      itemList.Clear();
      itemList.AddRange(definition.ModuleItems.Select(i => i.Item));
    }

    public override string ToString()
    {
      return Engine.MathCommon.NameList.GetName(NameID) + " - Items: " + itemList.Count.ToString();
    }
  }

  /// <summary>
  /// ID rises by one on each add of a type item, each delete of a known name and each property
  /// removal, so differing values mean the index changed; AddProperty does not change it.
  /// </summary>
  class TypeIndexer
  {    public int ID { get; private set; }

    // simple index for each type
    readonly Dictionary<int, TypeDefinitionNode> flatList = new Dictionary<int, TypeDefinitionNode>();

    internal TypeIndexer()
    {
      TypeDefinitionNode objectNode = new TypeDefinitionNode(NamesTypes.Object);
      flatList.Add(objectNode.NameID, objectNode);
    }

    internal void AddItem(ModuleItem item)
    {
      if (item.IsType)
      {
        GetNode(item.NameID).AddItem(item);
        ID++;
      }
    }

    /// <summary>
    /// Example: two type items share a name id. Deleting one leaves a node with count 1, and
    /// deleting the second removes the node from the index.
    /// </summary>
    internal void DeleteItem(ModuleItem item)
    {
      if (flatList.ContainsKey(item.NameID))
      {
        var node = flatList[item.NameID];
        node.RemoveItem(item);
        if (node.Count == 0) flatList.Remove(node.NameID);
        ID++;
      }
    }

    internal void AddProperty(ModuleItem item, MathObjectDefinition definition)
    {
      if (item.IsType) GetNode(item.NameID).UpdateItems(definition);
    }

    internal void RemoveProperty(ModuleItem item)
    {
      if (flatList.ContainsKey(item.NameID) && !item.IsType)
      {
        flatList.Remove(item.NameID);
        ID++;
      }
    }

    private TypeDefinitionNode GetNode(int nameId)
    {
      TypeDefinitionNode node;

      if (!flatList.ContainsKey(nameId))
      {
        node = new TypeDefinitionNode(nameId);
        flatList.Add(nameId, node);
      }
      else
      {
        node = flatList[nameId];
      }

      return node;
    }

    internal IEnumerable<MathInfo> GetTypeList(ITypeComparer typeComparer)
    {
      foreach (var typeDefinitionNode in flatList.Values)
      {
        if (typeDefinitionNode.TypeExpr == null)
        {
          typeDefinitionNode.TypeExpr = new MathInfo(typeDefinitionNode.NameID, null, null, Predefined.TypeType, typeComparer);
        }
      }

      // Select is lazy, so the result reflects flatList when it is enumerated. Nodes added later
      // appear with a null TypeExpr until this method runs again.
      return flatList.Values.Select(t => t.TypeExpr);
    }
  }
}
