/*
 * Base for process entries made of ordered child document entries. The object name id is the name
 * of the list expression it stands for. Position, first content, containment, deletion and
 * highlighted entries all come from the children.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF;

internal abstract class ProcessListEntryDocumentBase : ProcessEntryDocumentBase
{
    protected readonly List<ProcessEntryDocumentBase> entries = new();
    protected readonly int objectNameId;

    /// <summary>
    /// Uses the first child's position, or 0 when the list is empty.
    /// </summary>
    internal override double AbsX => entries.FirstOrDefault()?.AbsX ?? 0;
    internal override double AbsY => entries.FirstOrDefault()?.AbsY ?? 0;

    internal ProcessListEntryDocumentBase(CommandFunctionInfo functionInfo, int objectNameId) : base(functionInfo)
    {
        this.objectNameId = objectNameId;
    }

    internal void AddEntry(ProcessEntryDocumentBase newEntry)
    {
        entries.Add(newEntry);
    }

    internal override MathExpressionContent? GetFirstContent()
    {
        return entries.FirstOrDefault()?.GetFirstContent();
    }

    internal override bool Contains(MathExpressionContent exprContent)
    {
        foreach (var entry in entries)
        {
            if (entry.Contains(exprContent))
                return true;
        }

        return false;        
    }

    /// <summary>
    /// Counts how many existing entries the result parameters stand for. Items(n) and
    /// DeleteItems(n) count n, InsertItem counts 0, and every other parameter counts 1. For
    /// example, Items(2), x, InsertItem(y) gives 2+1+0 = 3, which is valid for three entries. A
    /// one-parameter Items or DeleteItems whose count is not an integer makes the result invalid.
    /// </summary>
    protected bool ValidParameterCount(MathOnlyObj resultExpr)
    {
        int count = 0;

        foreach (var parameter in resultExpr)
        {
            if (parameter.NameID == NamesActiveDotRegions.Items || parameter.NameID == NamesActiveDotRegions.DeleteItems)
            {
                if (parameter.ParameterCount == 1)
                {
                    var paramCount = MathCommon.GetInteger(parameter.Parameter(1));

                    if (paramCount.HasValue)
                    {
                        count += paramCount.Value;
                        continue;
                    }
                    else
                        return false;
                }
            }
            if (parameter.NameID != NamesActiveDotRegions.InsertItem)
                count++;
        }
                
        return count == entries.Count;
    }

    /// <summary>
    /// Every child is deleted with the same info.
    /// </summary>
    internal override void Delete(ProcessInfo info)
    {
        foreach (var entry in entries)
            entry.Delete(info);
    }

    internal override IEnumerable<ProcessEntryBase> GetHighlightedEntries()
    {
        foreach (var entry in entries)
        {
            foreach(var highlightedEntry in entry.GetHighlightedEntries())
            {
                yield return highlightedEntry;
            }
        }
    }
}
