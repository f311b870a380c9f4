/*
 * Indexes data-type module items by name ID so the known types can be listed as MathInfo
 * expressions. TypeIndexer keeps one TypeDefinitionNode per name ID, creating nodes on demand and
 * dropping a node when its last item is deleted. It increments ID on adds, deletes and property
 * removals, so a caller can tell that the index has changed. Each node caches its MathInfo in
 * TypeExpr, which GetTypeList builds on first request.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.DataController {

  internal class TypeDefinitionNode(int nameId)
  {
    
    #region PublicMembers
    public int NameID = nameId;
    public int Count => itemList.Count;
    public Pelvetro.Engine.MathInfo TypeExpr = null;
    #endregion

    #region ListOperations
    private readonly List<Pelvetro.Engine.ModuleItem> itemList = [];      // All items with same name ID  
    #endregion
    #region PublicOperations
    public IEnumerable<Pelvetro.Engine.ObjectProperty> GetProperties()
    {
      foreach (var item in itemList)
      {
        foreach (var prop in item.Properties)
        {
          yield return prop;
        }
      }
    }

    public void AddItem(Pelvetro.Engine.ModuleItem item)
    {
      itemList.Add(item);
    }

    public void RemoveItem(Pelvetro.Engine.ModuleItem item)
    {
      itemList.Remove(item);
    }

    /// <summary>
    /// Replaces the node's items with those of the definition, so any items added earlier through
    /// AddItem are dropped.
    /// </summary>
    internal void UpdateItems(MathObjectDefinition definition)
    {
      itemList.Clear();
      itemList.AddRange(definition.ModuleItems.Select(i => i.Item));
    }

    #endregion
    #region DebugInformation

    public override string ToString()
    {
      return Engine.MathCommon.NameList.GetName(NameID) + " - Items: " + this.itemList.Count.ToString();
    }
    #endregion
  }

  internal class TypeIndexer
  {
    private readonly Dictionary<int, TypeDefinitionNode> flatList = [];   // TypeDefinitionNode dictionary indexed by name ID holding
                                                                          //  data type definition
    public int ID { get; private set; } = 0;
    /// <summary>
    /// Seeds the index with an empty node for NamesTypes.Object, so Object is listed before any
    /// type is added. A DeleteItem with that name ID still removes the node, because its count is
    /// already zero.
    /// </summary>
    internal TypeIndexer()
    {
      TypeDefinitionNode nn = new(Pelvetro.Engine.NamesTypes.Object);
      flatList.Add(nn.NameID, nn);
    }

    internal void AddItem(Pelvetro.Engine.ModuleItem item)
    {
      if (item.IsType)
      {
        TypeDefinitionNode def = GetNode(item.NameID);
        def.AddItem(item);
        ID++;
      }
    }

    internal void DeleteItem(Pelvetro.Engine.ModuleItem item)
    {
      if (flatList.TryGetValue(item.NameID, out TypeDefinitionNode value))
      {
        value.RemoveItem(item);
        if (value.Count == 0)
          flatList.Remove(value.NameID);
        ID++;
      }
    }

    internal void AddProperty(Pelvetro.Engine.ModuleItem item, MathObjectDefinition definition)
    {
      if (item.IsType)
      {
        TypeDefinitionNode def = GetNode(item.NameID);
        def.UpdateItems(definition);
      }
    }

    /// <summary>
    /// For a non-type item, drops the whole node under its name ID, whatever items the node holds,
    /// and bumps ID. Type items leave the index unchanged.
    /// </summary>
    internal void RemoveProperty(Pelvetro.Engine.ModuleItem item)
    {
      if (flatList.ContainsKey(item.NameID) && item.IsType == false)
      {
        _ = flatList.Remove(item.NameID);
        ID++;
      }
    }

    private TypeDefinitionNode GetNode(int nameId)
    {
      TypeDefinitionNode def;
      if (!flatList.ContainsKey(nameId))
      {
        def = new(nameId);
        flatList.Add(nameId, def);
      }
      else
      {
        def = flatList[nameId];
      }

      return def;
    }

    /// <summary>
    /// Each TypeExpr is built once with the comparer passed on that call, and later calls keep it
    /// even when given another comparer. The returned Select is lazy and reads flatList only when
    /// enumerated, so nodes added after this call come out with a null TypeExpr.
    /// </summary>
    internal IEnumerable<Pelvetro.Engine.MathInfo> GetTypeList(ITypeComparer typeComparer)
    {
      foreach (TypeDefinitionNode definition in flatList.Values)
      {
        if (definition.TypeExpr is null)
          definition.TypeExpr = new Engine.MathInfo(definition.NameID, null, null, Engine.Predefined.TypeType, typeComparer);
      }

      return this.flatList.Values.Select(t => t.TypeExpr);
    }
  }

}
