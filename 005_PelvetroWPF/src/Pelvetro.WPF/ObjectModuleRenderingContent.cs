/*
 * Lists the rendering groups of an object module item and forwards display, highlight, clipboard
 * and delete calls to them. Groups are built in the order of the item's Groups. Calls that depend
 * on the highlight use the first group that has one. A paste is turned into an insert command, and
 * InsertRenderingGroup and DeleteRenderingGroup change the list at a given position, with the
 * delete reporting the index the group had.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF;

/// <summary>
///     The renderings of an object module item: the list of its rendering groups.
/// </summary>
public class ObjectModuleRenderingContent : ContentBase
{
    private readonly ViewModelList<ObjectModuleRenderingGroupViewModel, ObjectModuleRenderingGroupContent> groups;

    public ObjectModuleItem ObjectItem { get; }

    public ObservableCollection<ObjectModuleRenderingGroupViewModel> RenderingGroupList => groups.Items;

    /// <summary>
    /// True as soon as any group reports a changed rendering.
    /// </summary>
    public override bool RenderingChanged => groups.Any(g => g.RenderingChanged);

    public ObjectModuleRenderingContent(ObjectModuleItem item, ContentBase parentContent) : base(parentContent)
    {
        ObjectItem = item;
        groups = new ViewModelList<ObjectModuleRenderingGroupViewModel, ObjectModuleRenderingGroupContent>();
        foreach (RenderingGroupDefinition group in item.Groups)
            groups.Add(new ObjectModuleRenderingGroupContent(item, group, this));

        ViewModel = new ObjectModuleRenderingViewModel(this);
    }

    public void InsertRenderingGroup(int index, ObjectModuleRenderingGroupContent group)
    {
        // An out-of-range index appends. For example, with three groups both -1 and 7 insert at
        // index 3.
        if (index < 0 || index > groups.Count)
            index = groups.Count;
        groups.Insert(index, group);
    }

    public int DeleteRenderingGroup(ObjectModuleRenderingGroupContent group)
    {
        // The index is read before removal and is -1 if the group is not in the list.
        int index = groups.IndexOf(group);
        groups.Remove(group);
        return index;
    }

    /// <summary>
    ///     Rebuilds the rendering expressions, e.g. after the object's parameters changed.
    /// </summary>
    internal void UpdateRenderingExpressions()
    {
        // The old groups are shut down before being replaced. Each new group generates its display
        // at once, whereas the constructor leaves display to GenerateDisplay.
        groups.Shutdown();
        foreach (RenderingGroupDefinition group in ObjectItem.Groups)
        {
            var groupContent = new ObjectModuleRenderingGroupContent(ObjectItem, group, this);
            groups.Add(groupContent);
            groupContent.GenerateDisplay(true);
        }
    }

    /// <summary>
    ///     Pastes a rendering definition expression from the clipboard as a new rendering group.
    /// </summary>
    internal bool PasteRendering()
    {
        if (PelvetroClipboard.ContainsData(PelvetroClipboardFormat.Expression))
        {
            MathOnlyObj expr = PelvetroClipboard.GetExpression();
            // Only a rendering definition expression is accepted and inserted at the end through a
            // command. Anything else returns false, so the paste counts as not handled.
            if (expr != null && NamesObjectDefinition.IsRenderingDefinition(expr))
            {
                ProcessCommand(new ObjectModuleItemInsertRenderingGroup(expr, groups.Count, this));
                return true;
            }
        }
        return false;
    }

    internal ContentBase GetActiveContent()
    {
        ObjectModuleRenderingGroupContent group = groups.FirstOrDefault(g => g.HasHighlight());
        // Active content comes from the first highlighted group. With no highlight, this content
        // is active.
        return group?.GetActiveContent() ?? this;
    }

    internal bool HighlightGoToExpr(GoToExpression gotoExpr)
    {
        // Stops at the first group whose definition expression matches.
        return groups.Any(g => g.HighlightGoToExpr(gotoExpr));
    }

    public override void Shutdown()
    {
        groups.Shutdown();
        base.Shutdown();
    }

    internal override void GenerateDisplay(bool normalPriority = true)
    {
        foreach (ObjectModuleRenderingGroupContent group in groups)
            group.GenerateDisplay(normalPriority);
    }

    public override void UpdateRendering()
    {
        foreach (ObjectModuleRenderingGroupContent group in groups)
            group.UpdateRendering();
    }

    internal override bool HasHighlight()
    {
        return groups.Any(g => g.HasHighlight());
    }

    internal override void ClearHighlight(IEnumerable<ContentBase> excludedItems = null)
    {
        foreach (ObjectModuleRenderingGroupContent group in groups)
            group.ClearHighlight(excludedItems);
    }

    internal override IEnumerable<ContentBase> GetHighlightedItems()
    {
        return groups.SelectMany(g => g.GetHighlightedItems());
    }

    internal override bool HasID(int id)
    {
        return groups.Any(g => g.HasID(id)) || base.HasID(id);
    }

    internal override IEnumerable<MathExpressionContent> GetExpressionList()
    {
        return groups.SelectMany(g => g.GetExpressionList());
    }

    /// <summary>
    /// Gives the same sequence as GetExpressionList: each group's definition followed by its
    /// renderings, group by group.
    /// </summary>
    internal override IEnumerable<ContentBase> GetContentList()
    {
        return GetExpressionList();
    }

    internal override string ClipboardData(PelvetroClipboardFormat format)
    {
        // Returns null when no group is highlighted.
        return groups.FirstOrDefault(g => g.HasHighlight())?.ClipboardData(format);
    }

    internal override bool DeleteNoneBefore()
    {
        ObjectModuleRenderingGroupContent group = groups.FirstOrDefault(g => g.HasHighlight());
        // Returns false when no group is highlighted.
        return group != null && group.DeleteNoneBefore();
    }
}

public class ObjectModuleRenderingViewModel : ViewModelBase
{
    private readonly ObjectModuleRenderingContent content;
    public override ContentBase Content => content;

    public ObservableCollection<ObjectModuleRenderingGroupViewModel> RenderingGroupList => content.RenderingGroupList;

    public ObjectModuleRenderingViewModel(ObjectModuleRenderingContent content)
    {
        this.content = content;
    }
}
