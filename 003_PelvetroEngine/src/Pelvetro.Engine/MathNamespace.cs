#nullable enable
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
//===========================================================================
// Class holding the names registered in one namespace. Name Id indexes are
// shared across all namespaces.
//===========================================================================
#region MathNamespace
public class MathNamespace
{
  /// <summary>
  /// One lock shared by every instance, because NameIndex is static. A per-instance lock would let
  /// two namespaces read the same NameIndex and hand out the same id.
  /// </summary>
  static private readonly object lockObj = new ();

  /// <summary>
  /// MathObjectNames held in the namespace, keyed by the Id index of the 
  /// entry. 
  /// </summary>
  private readonly Dictionary<Int32, String> nameList = 
    new Dictionary<Int32, String>();

  /// <summary>
  /// The index for new MathObjectNames. 
  /// </summary>
  public static int NameIndex { get; private set; }

  /// <summary>
  /// Reverse lookup table - the keys of nameList and reverseList are different.
  /// </summary>
  private readonly Dictionary<string, Int32> reverseList = 
    new Dictionary<string, int>();

  /// <summary>
  /// The name of the namespace. 
  /// </summary>
  public String Name { get; }

  /// <summary>
  /// Create a new Namespace. 
  /// </summary>
  /// <param name="name">The namespace name.</param>
  public MathNamespace(String name) => Name = name;
   
  /// <summary>
  /// Returns a new or an existing name Id index.
  /// </summary>
  /// <param name="name">The object name as defined in this module - should be
  /// unique in this module.</param>
  /// <returns>The Id index of the new name.</returns>
  public int RegisterName(String name)
  {
    lock (lockObj)
    {
      // A duplicate name returns its existing id and uses no new index.
      if (reverseList.TryGetValue(name, out Int32 index))
        return index;
      // Ids start at 0 and rise by one for each new name across all namespaces. For example, "a"
      // in one namespace gets 0, then "b" in another gets 1.
      var newIndex = NameIndex;
      NameIndex++;
      reverseList.Add(name, newIndex);
      nameList.Add(newIndex, name);
      return reverseList[name];
    }
  }

  /// <summary>
  /// Lookup the name given the object Id index. If the NameID is not found,
  /// null is returned.
  /// </summary>
  public string? GetName(Int32 nameId)
  {    
    lock (lockObj)
    {
      // An id registered in a different namespace also gives null here.
      return nameList.TryGetValue(nameId, out String? name) ? name : null;
    }
  }

  /// <summary>
  /// Lookup the object Id index given the object name. If the name is not
  /// found in this module, -1 is returned.
  /// </summary>
  public Int32 GetId(String name)
  {    
    lock (lockObj)
    {
      // -1 cannot clash with a real id, since ids count up from 0.
      return reverseList.TryGetValue(name, out Int32 id) ? id : -1; 
    }
  }

  /// <summary>
  /// Returns a string describing this namespace.
  /// </summary>
  public override string ToString()
  {
    return "MathNameSpace: " + Name;
  }
}
#endregion

//===========================================================================
// Class holding the full list of namespaces indexed by name.
//===========================================================================
#region SystemNamespaces
public class MathNamespaceList
{
  // Hold all the namespaces. As new namespaces are created they are registered
  // in this list.
  readonly ConcurrentDictionary<String, MathNamespace> nameSpaceList =
    new ConcurrentDictionary<String, MathNamespace>();

  /// <summary>
  /// A lookup table for NameID to namespace name.
  /// </summary>
  readonly ConcurrentDictionary<Int32, String> namespaceLookup =
    new ConcurrentDictionary<Int32, String>();

  /// <summary>
  /// Returns the requested namespace or null if it doesn't exist.
  /// </summary>
  /// <param name="name">The namespace name e.g "ObjectDefinitions".</param>
  /// <returns>The namespace.</returns>
  internal MathNamespace? GetNamespace(String name)
  {
    nameSpaceList.TryGetValue(name, out MathNamespace? nameSpace);
    return nameSpace;
  }

  /// <summary>
  /// Returns the object name given the NameID or null if it doesn't exist. It
  /// will first look for the namespace, then find the object. If the namespace
  /// or object doesn't exist it returns null.
  /// </summary>
  internal String? GetObjectName(Int32 nameId)
  {    
    // The lookup goes id, then namespace name, then namespace, then object name. A gap at any step
    // gives null.
    var NamespaceName = GetNamespaceName(nameId);
    var nameSpace = GetNamespace(NamespaceName);
    return nameSpace?.GetName(nameId);
  }

  /// <summary>
  /// Add a new namespace to the list.
  /// </summary>
  /// <param name="namespaceName">The namespace name.</param>
  /// <returns>The new or existing namespace.</returns>
  internal MathNamespace Add(String namespaceName) =>
    nameSpaceList.GetOrAdd(namespaceName, nsName => new MathNamespace(nsName)); 

  /// <summary>
  /// Register a new mathObject name in the given namespace. The namespace is
  /// created if it doesn't exist. This method registers the NameID with the 
  /// namespace reverse lookup.
  /// </summary>
  public Int32 RegisterName(String name, String namespaceName)
  {
    // Under contention GetOrAdd may run the factory more than once, but only one namespace is
    // stored and returned to every caller.
    var nameSpace = nameSpaceList.GetOrAdd(namespaceName, 
                    nsName => new MathNamespace(nsName));

    // The id comes from the counter shared by all namespaces, so the same name in two namespaces
    // gets two different ids.
    var nameId = nameSpace.RegisterName(name);

    // The first namespace recorded for an id is kept, because TryAdd never overwrites.
    // Re-registering a name returns the same id and leaves the mapping unchanged.
    if (!namespaceLookup.ContainsKey(nameId))
      namespaceLookup.TryAdd(nameId, namespaceName);
    return nameId;
  }

  /// <summary>
  /// Looks up the NameID and get the associated namespace name.
  /// </summary>
  /// <param name="nameId">The NameID of the object name.
  /// </param>
  /// <returns>The associated namespace name or an empty string if this name
  /// doesn't have an associated namespace.</returns>
  public String GetNamespaceName(Int32 nameId)
  {
    // Gives an empty string, not null, for an id with no recorded namespace.
    return namespaceLookup.TryGetValue(nameId, out String? name) ? name : "";
  }
}
#endregion
}
