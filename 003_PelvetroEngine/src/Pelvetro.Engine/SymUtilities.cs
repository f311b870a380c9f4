/*
 * Data holders for deprecated symbols: plain records keyed by name id, and DeprecatedData, which
 * gathers them in three lists by kind alongside a list of FindItem results.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine;

public class DeprecatedObject
{
    public int NameID;

    public int ParameterCount;

    public DeprecatedObject(int nameId, int paramCount)
    {
        NameID = nameId;
        ParameterCount = paramCount;
    }
}

/// <summary>
/// Maps an old name id to its replacement id.
/// </summary>
public class DeprecatedRenameObject
{
    public int NameID;

    public int NewNameID;

    public DeprecatedRenameObject(int nameId, int newNameId)
    {
        NameID = nameId;
        NewNameID = newNameId;
    }
}

/// <summary>
/// Pairs a name id and parameter count with a replacement MathOnlyObj and a list of expressions
/// kept out of the update.
/// </summary>
public class DeprecatedUpdateObject
{
    public int NameID;

    public int ParameterCount;

    public MathOnlyObj Function;

    public List<MathOnlyObj> ExcludedExpressions = new List<MathOnlyObj>();

    public DeprecatedUpdateObject(int nameId, int parameterCount, MathOnlyObj function)
    {
        NameID = nameId;
        Function = function;
        ParameterCount = parameterCount;
    }
}

public class DeprecatedData
{
    public List<DeprecatedObject> DeprecatedObjects = new List<DeprecatedObject>();

    public List<DeprecatedRenameObject> DeprecatedRenameObjects = new List<DeprecatedRenameObject>();

    public List<DeprecatedUpdateObject> DeprecatedUpdateObjects = new List<DeprecatedUpdateObject>();

    /// <summary>
    /// Each list starts empty, so callers can add entries without creating it first.
    /// </summary>
    public List<FindItem> DeprecatedResults = new List<FindItem>();
}
