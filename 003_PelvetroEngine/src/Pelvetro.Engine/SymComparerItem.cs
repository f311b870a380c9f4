/*
 * Describes symbols by name id and parameter count and decides, through several ISymComparer
 * filters, which symbols belong to a group. SymComparerItem copies those two values plus a
 * namespace from a MathOnlyObj or a MathInfo. Equality and hashing use only name id and parameter
 * count, so the namespace affects ToString alone. Every filter first maps the item's name to its
 * root with MathCommon.RootNameID. It then tests that root by namespace name, by membership in a
 * set of name ids, or, for display objects, by fixed pairs of name and parameter count.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine;

public class SymComparerItem
{
    public int NameID { get; private set; }

    public int ParameterCount { get; private set; }

    public string NamespaceName { get; private set; }

    public SymComparerItem(MathOnlyObj expr)
    {
        NameID = expr.NameID;
        ParameterCount = expr.ParameterCount;
        NamespaceName = expr.MemberNamespace;
    }

    public SymComparerItem(MathInfo expr)
    {
        NameID = expr.NameID;
        ParameterCount = expr.ParameterCount;
        NamespaceName = expr.Namespace;
    }

    /// <summary>
    /// Uses the same two fields as Equals, so equal items always hash alike; the multiplier
    /// separates items that differ only in parameter count.
    /// </summary>
    public override int GetHashCode()
    {
        return NameID + 1137117 * ParameterCount;
    }

    public override bool Equals(object obj)
    {
        var item = obj as SymComparerItem;
        return item != null && NameID == item.NameID && ParameterCount == item.ParameterCount;
    }

    public override string ToString()
    {
        // Example: a one-parameter name Sin in namespace Math prints as the base type name
        // followed by " (Math.Sin, 1)".
        var name = MathCommon.NameList.GetName(NameID);
        return base.ToString() + string.Format(" ({0}.{1}, {2})", NamespaceName, name, ParameterCount);
    }
}

public class CompareNamespace : ISymComparer
{
    private readonly string namespaceName;

    public CompareNamespace(string namespaceName)
    {
        this.namespaceName = namespaceName;
    }

    /// <summary>
    /// Matches the namespace of the root name with ordinal string comparison, so case must match
    /// exactly.
    /// </summary>
    public bool IsIncluded(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        return MathCommon.NameList.GetNamespaceName(root) == namespaceName;
    }
}

public class CompareExecutable : ISymComparer
{
    private readonly ITypeComparer typeComparer;

    public CompareExecutable(ITypeComparer typeComparer)
    {
        this.typeComparer = typeComparer;
    }

    public virtual bool IsIncluded(SymComparerItem item)
    {
        return IsIncludedExecutable(item);
    }

    /// <summary>
    /// The three fixed namespaces are accepted first. Otherwise the root counts as executable only
    /// if its type definition list exists and holds at least one item marked as a function; a
    /// missing definition list gives false.
    /// </summary>
    protected bool IsIncludedExecutable(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        var namespaceName = MathCommon.NameList.GetNamespaceName(root);
        if (namespaceName == "Code")
        {
            return true;
        }

        if (namespaceName == "Variables")
        {
            return true;
        }

        if (namespaceName == "VariableArrays")
        {
            return true;
        }

        var typeDef = typeComparer.GetObjectDefinitionList(root);
        if (typeDef != null)
        {
            foreach (var nameDef in typeDef.Items)
            {
                if (nameDef.IsFunction)
                {
                    return true;
                }
            }
        }

        return false;
    }
}

/// <summary>
/// Each accepted name is tied to one parameter count; the same name with any other count is
/// rejected.
/// </summary>
public class CompareDisplayObjects : ISymComparer
{
    public bool IsIncluded(SymComparerItem item)
    {
        var nameID = MathCommon.RootNameID(item.NameID);
        if (nameID == NamesSettings.Highlight1 && item.ParameterCount == 2)
        {
            return true;
        }

        if (nameID == NamesSettings.Highlight && item.ParameterCount == 1)
        {
            return true;
        }

        if (nameID == NamesSettings.Settings && item.ParameterCount == 2)
        {
            return true;
        }

        return false;
    }
}

/// <summary>
/// Adds the Settings namespace to everything CompareExecutable accepts.
/// </summary>
public class CompareExecutableAndSettings : CompareExecutable
{
    public CompareExecutableAndSettings(ITypeComparer typeComparer)
        : base(typeComparer)
    {
    }

    public override bool IsIncluded(SymComparerItem item)
    {
        return IsIncludedExecutable(item) || IsIncludedSetting(item);
    }

    private static bool IsIncludedSetting(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        var namespaceName = MathCommon.NameList.GetNamespaceName(root);
        return namespaceName == "Settings";
    }
}

/// <summary>
/// The six region names are gathered once in the static constructor and shared by all instances.
/// </summary>
public class CompareRegions : ISymComparer
{
    private static readonly HashSet<int> regionNames;

    static CompareRegions()
    {
        regionNames = new HashSet<int>();

        regionNames.Add(NamesRegions.Items);
        regionNames.Add(NamesRegions.InsertItem);
        regionNames.Add(NamesRegions.DeleteItems);
        regionNames.Add(NamesRegions.ItemList);
        regionNames.Add(NamesRegions.ContentList);
        regionNames.Add(NamesRegions.FormattedRegion);
    }

    public bool IsIncluded(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        return regionNames.Contains(root);
    }
}

/// <summary>
/// Accepts the union of executable symbols, the Settings and Commands namespaces and the same six
/// region names as CompareRegions; the checks short-circuit in the order written.
/// </summary>
public class CompareExecutableAndSettingsAndRegions : CompareExecutable
{
    private static readonly HashSet<int> regionNames;

    static CompareExecutableAndSettingsAndRegions()
    {
        regionNames = new HashSet<int>();

        regionNames.Add(NamesRegions.Items);
        regionNames.Add(NamesRegions.InsertItem);
        regionNames.Add(NamesRegions.DeleteItems);
        regionNames.Add(NamesRegions.ItemList);
        regionNames.Add(NamesRegions.ContentList);
        regionNames.Add(NamesRegions.FormattedRegion);
    }

    public CompareExecutableAndSettingsAndRegions(ITypeComparer typeComparer)
        : base(typeComparer)
    {
    }

    public override bool IsIncluded(SymComparerItem item)
    {
        return IsIncludedExecutable(item) || IsIncludedSetting(item) || IsIncludedRegion(item) || IsIncludedCommand(item);
    }

    private static bool IsIncludedRegion(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        return regionNames.Contains(root);
    }

    private static bool IsIncludedSetting(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        var namespaceName = MathCommon.NameList.GetNamespaceName(root);
        return namespaceName == "Settings";
    }

    private static bool IsIncludedCommand(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        var namespaceName = MathCommon.NameList.GetNamespaceName(root);
        return namespaceName == "Commands";
    }
}

/// <summary>
/// Starts empty, so nothing is included until ids are added; the set ignores duplicate ids.
/// </summary>
public class CompareListOfItems : ISymComparer
{
    private readonly HashSet<int> itemNames = new HashSet<int>();

    public bool IsIncluded(SymComparerItem item)
    {
        var root = MathCommon.RootNameID(item.NameID);
        return itemNames.Contains(root);
    }

    /// <summary>
    /// IsIncluded compares against root name ids, so an id added here only matches items whose name
    /// has that root.
    /// </summary>
    public void AddItem(int nameId)
    {
        itemNames.Add(nameId);
    }
}
