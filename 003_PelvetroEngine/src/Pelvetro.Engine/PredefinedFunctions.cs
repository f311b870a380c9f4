namespace Pelvetro.Engine;

using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Keeps track of predefined functions that can be used.
/// </summary>
public class PredefinedFunctions {
  public IEnumerable<IInternalFunction> Items => list.Values;

  private readonly Dictionary<int, IInternalFunction> list = [];

  /// <summary>
  /// Constructor.
  /// </summary>
  public PredefinedFunctions() {
    }

  /// <summary>
  /// Adds a user supplied predefined function.
  /// </summary>
  /// <param name="function">The function to add.</param>
  public void Add(IInternalFunction function) {
    // Throws ArgumentException if a function with the same NameID is already present.
    list.Add(function.NameID, function);
    }

  /// <summary>
  /// Adds a user supplied list of predefined functions.
  /// </summary>
  /// <param name="functions">The functions to add.</param>
  public void Add(IEnumerable<IInternalFunction> functions) {
    // If a later function has a duplicate NameID, the functions before it stay added when Add
    // throws.
    foreach (IInternalFunction function in functions) {
      list.Add(function.NameID, function);
      }
    }

  /// <summary>
  /// Gets a built in function given its ID.
  /// </summary>
  /// <param name="functionNameId">The name of the function.</param>
  /// <returns>The predefined function, otherwise null.</returns>
  public IInternalFunction GetBuiltInFunction(int functionNameId) {
    // Gives null when the id is not found, the default for the reference type.
    _ = list.TryGetValue(functionNameId, out IInternalFunction function);
    return function;
    }

  /// <summary>
  /// Gets a list of standard function definitions stored as <see cref="MathInfo"/>.
  /// </summary>
  /// <param name="group">The group to generate the definitions for.</param>
  /// <param name="dataProvider">The data provider used to access the supporting data.</param>
  /// <returns>A list of function definitions in evaluation order.</returns>
  public IEnumerable<MathInfo> GetFunctionDefinitionList(InternalFunctionGroup group, IObjectDataProvider dataProvider, ITypeComparer typeComparer) {
    // Deferred: nothing runs until the result is enumerated, and it runs again on every
    // enumeration. Null definitions are skipped.
    foreach (IInternalFunction function in Items.Where(f => f.Group == group)) {
      foreach (IObjectDefinition item in function.GetObjectDefinitions(dataProvider)) {
        if (item != null) {
          yield return item.ToSym(typeComparer);
          }
        }
      }
    }

  /// <summary>
  /// Clears all external functions from the list.
  /// </summary>
  public void ClearExternalFunctions() {
    // Gathers the keys first so the dictionary is not changed while its Keys are being enumerated.
    List<int> keys = [];
    foreach (int key in list.Keys) {
      if (list[key] is ExternalFunction) {
        keys.Add(key);
        }
      }
    foreach (int key in keys) {
      _ = list.Remove(key);
      }
    }
  }
