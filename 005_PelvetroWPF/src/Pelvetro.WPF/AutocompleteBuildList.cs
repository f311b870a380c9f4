/*
 * Builds the autocomplete list for a math expression. Build runs type inference on the highlighted
 * expression and gathers candidate definitions from the data provider for the sub-expression's
 * name. It marks each group and entry as compatible, invalid, ignored or a type error, then stores
 * the groups. RenderGroupList turns the included groups into AutocompleteItemContent items in
 * ItemList, reusing items from a caller-supplied dictionary, and GetSelectedIndex picks a starting
 * position in that list. Status goes Building, Rendering, Complete, and rendering only runs while
 * Status is Building, which Build sets, so Build must run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Holds one build-and-render pass of autocomplete results; the Canceler given to Build is kept
    /// so both the build loops and the Status setter can reach it.
    /// </summary>
    internal class AutocompleteBuildList
    {
        /// <summary>
        /// Building stops once more than this many compatible groups are found, so at most 101
        /// compatible groups are collected.
        /// </summary>
        private const int maxEntryCount = 100;
        /// <summary>
        /// Checked only after a whole group is rendered, so the list can pass it: with 10 items
        /// rendered and a next group of 5 entries, 15 items end up rendered.
        /// </summary>
        private const int maxRenderCount = 12;

        /// <summary>
        /// Shared by all instances, so each new list gets the next sequential ID starting from 0.
        /// </summary>
        private static int nextID = 0;

        public int ID = nextID++;

        private readonly AutocompleteListMode listMode;
        /// <summary>
        /// Flat display list filled by RenderGroupList: each group's parent item, followed by its
        /// children only when the group is expanded.
        /// </summary>
        public List<AutocompleteItemContent> ItemList = new List<AutocompleteItemContent>();

        private AutocompleteStatus status;

        public AutocompleteStatus Status
        {
            get { return status; }
            // Setting Cancelled also fires the stored Canceler, so the build loops that poll it
            // stop early.
            set
            {
                if(value == AutocompleteStatus.Cancelled) {
                    if (cancel != null) {
                        cancel.Cancel();
                    }
                }
                status = value;
            }
        }

        private Canceler cancel;
        private TypeInferenceConfig config;

        private readonly MathExpressionContent exprContent;

        /// <summary>
        /// Filled by Build and read by RenderGroupList and ContainsInvalidItems; null until Build
        /// runs.
        /// </summary>
        private List<AutocompleteGroup> groupList;
        public AutocompleteSettings settings;

        public AutocompleteBuildList(MathExpressionContent exprContent, AutocompleteListMode listMode, AutocompleteSettings settings)
        {
            this.exprContent = exprContent;
            this.listMode = listMode;
            this.settings = settings;
        }

        /// <summary>
        /// True when any built group holds at least one entry marked Invalid or TypeError; false
        /// before Build has run.
        /// </summary>
        public bool ContainsInvalidItems
        {
            get
            {
                if (groupList != null)
                {
                    return (groupList.FirstOrDefault(i => i.EntryList.FirstOrDefault(e => e.DisplayType == AutocompleteDisplayType.Invalid || e.DisplayType == AutocompleteDisplayType.TypeError) != null) != null);
                }
                return false;
            }
        }

        /// <summary>
        /// Calling ToList forces the lazy group iterator here, so all inference and filtering
        /// happen inside Build rather than later during rendering.
        /// </summary>
        internal void Build(Canceler cancel)
        {
            this.cancel = cancel;
            groupList = BuildAutocompleteGroupList(listMode).ToList();
        }

        /// <summary>
        /// The cancel parameter shadows the stored field, so this method polls only the Canceler
        /// passed to it.
        /// </summary>
        internal void RenderGroupList(Dictionary<AutocompleteItemKey, AutocompleteItemContent> itemDict, Canceler cancel)
        {
            var timer = SymTimer.Start("RenderGroupList");

            // Rendering happens only once per build: Complete or Cancelled lists are left
            // untouched.
            if (Status == AutocompleteStatus.Building) {
                Status = AutocompleteStatus.Rendering;

                int renderCount = 0;
                foreach (var nxtGroup in groupList) {
                    if (cancel != null && cancel.Canceled) {
                        break;
                    }
                    if (IsGroupIncluded(nxtGroup)) {
                        // The first included entry of each group becomes its parent item, and
                        // later entries become its children.
                        AutocompleteItemContent parentContent = null;

                        foreach (var nxtEntry in nxtGroup.EntryList) {
                            if (cancel != null && cancel.Canceled) {
                                break;
                            }
                            if (IsEntryIncluded(nxtEntry) && nxtEntry.BuiltExpression != null) {
                                var builtExpression = new SymExpression(nxtEntry.BuiltExpression);
                                // Items are keyed by group name and built expression, so an item
                                // already in itemDict is reused, with its old children cleared and
                                // its name expression refreshed.
                                var itemKey = new AutocompleteItemKey(nxtGroup.Name, nxtEntry.BuiltExpression);
                                AutocompleteItemContent childContent;
                                if (itemDict.ContainsKey(itemKey)) {
                                    childContent = itemDict[itemKey];
                                    childContent.ClearChildren();
                                    childContent.UpdateNameExpression(nxtGroup.NameExpression);
                                }
                                else {
                                    // New items are parented to the expression's parent content,
                                    // or, when that is editable, to the content of its
                                    // autocomplete control.
                                    ContentBase parent = exprContent.ParentContent;
                                    EditableContentBase parentEdit = exprContent.ParentContent as EditableContentBase;
                                    if (parentEdit != null)
                                    {
                                        parent = parentEdit.AutoComplete.Content;
                                    }
                                    childContent = new AutocompleteItemContent(nxtGroup.NameExpression, builtExpression, nxtEntry.RequiredType, "100", System.Windows.Visibility.Visible, string.Empty, parent);
                                }
                                if (parentContent == null) {
                                    parentContent = childContent;
                                    parentContent.Expanded = nxtGroup.Expanded;
                                    parentContent.ShowNameExpression = true;
                                    ItemList.Add(parentContent);
                                }
                                else {
                                    childContent.ShowNameExpression = false;
                                    parentContent.AddChild(childContent);
                                    // Children of collapsed groups are attached to their parent
                                    // but not added to the flat list.
                                    if (nxtGroup.Expanded) {
                                        ItemList.Add(childContent);
                                    }
                                }
                                renderCount++;
                            }
                            // If Status becomes Complete while entries are being processed, the
                            // rest of this group's entries are skipped.
                            if (Status == AutocompleteStatus.Complete) {
                                break;
                            }
                        }
                        if (renderCount >= maxRenderCount) {
                            break;
                        }
                    }
                }
                Status = AutocompleteStatus.Complete;
            }
            timer.Stop();
        }

        /// <summary>
        /// Applies settings.Include first, so Objects drops function groups and Functions drops
        /// non-function groups. Unless DisplayAll is set, only Compatible groups remain.
        /// </summary>
        private bool IsGroupIncluded(AutocompleteGroup nxtGroup)
        {
            switch (settings.Include)
            {
                case AutocompleteInclude.Objects:
                    if (nxtGroup.IsFunction)
                    {
                        return false;
                    }
                    break;
                case AutocompleteInclude.Functions:
                    if (!nxtGroup.IsFunction)
                    {
                        return false;
                    }
                    break;
            }

            if (!settings.DisplayAll && nxtGroup.DisplayType != AutocompleteDisplayType.Compatible)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// AutocompleteIgnore entries are always dropped, even with DisplayAll; otherwise the same
        /// Compatible-only rule as for groups applies.
        /// </summary>
        private bool IsEntryIncluded(AutocompleteEntry nxtEntry)
        {
            if (nxtEntry.DisplayType == AutocompleteDisplayType.AutocompleteIgnore)
            {
                return false;
            }
            if (!settings.DisplayAll && nxtEntry.DisplayType != AutocompleteDisplayType.Compatible)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the first item whose name is non-empty and whose "Name.MemberNamespace" compares
        /// at or after selectedName under LowerThenUpperComparer. An empty selectedName gives 0.
        /// When nothing matches, the loop ends with selectedIndex equal to the count, so the last
        /// index is returned, or -1 for an empty list.
        /// </summary>
        internal int GetSelectedIndex(string selectedName)
        {
            var selectedIndex = 0;
            if (selectedName == string.Empty)
            {
                return selectedIndex;
            }
            LowerThenUpperComparer comparer = new LowerThenUpperComparer();

            foreach (var nxtItem in ItemList)
            {
                var name = nxtItem.Name + "." + nxtItem.MathExpr.MemberNamespace;
                if (nxtItem.Name != string.Empty && comparer.Compare(name, selectedName) >= 0)
                {
                    return selectedIndex;
                }
                selectedIndex++;
            }

            if (selectedIndex < ItemList.Count)
            {
                return selectedIndex;
            }
            return ItemList.Count - 1;
        }

        /// <summary>
        /// Lazy iterator: the body runs only when enumerated, which Build does at once through
        /// ToList. Nothing is produced when Status is already Complete or there is no
        /// sub-expression.
        /// </summary>
        private IEnumerable<AutocompleteGroup> BuildAutocompleteGroupList(AutocompleteListMode exprMode)
        {
            if (Status != AutocompleteStatus.Complete)
            {
                Status = AutocompleteStatus.Building;

                if (exprContent.SubExpr != null)
                {
                    var exprInfo = exprContent.HighlightExpression.MathExpr;
                    var subExpr = exprContent.SubExpr.MathExpr;
                    var typeComparer = exprContent.TypeComparer;
                    // With default type inferencing, the provider's startup comparer replaces the
                    // expression's own comparer for the whole build.
                    if (MathCommon.Configuration.DefaultTypeInferencing)
                    {
                        typeComparer = exprContent.DataProvider.StartupTypeComparer;
                    }
                    var results = BuildResultList(exprInfo, subExpr, exprMode, typeComparer);

                    if (cancel == null || !cancel.Canceled)
                    {
                        var lastID = -1;
                        var lastParamCount = -1;

                        // Only consecutive duplicates are dropped: for NameID and ParameterCount
                        // pairs (5,2), (5,2), (7,0), (5,2), the first, third and fourth are
                        // yielded.
                        foreach (var nxtResult in results)
                        {
                            if (nxtResult.NameID != lastID || nxtResult.ParameterCount != lastParamCount)
                            {
                                yield return nxtResult;
                            }
                            lastID = nxtResult.NameID;
                            lastParamCount = nxtResult.ParameterCount;

                            if (cancel != null && cancel.Canceled)
                            {
                                break;
                            }
                        }

                    }
                }
            }
        }

        /// <summary>
        /// Infers types for the whole expression, locates the sub-expression inside the inferred
        /// tree, and builds TypeCompatibleInfo to test candidates at that spot. Each
        /// MathObjectDefinition from the provider's list for the sub-expression's name becomes a
        /// group with a display type. The loops stop after more than maxEntryCount compatible
        /// groups or on cancel.
        /// </summary>
        private List<AutocompleteGroup> BuildResultList(MathOnlyObj expr, MathOnlyObj subExpr, AutocompleteListMode exprMode, ITypeComparer typeComparer)
        {
            var validCount = 0;

            var timer = SymTimer.Start("BuildResultList1");
            // A fresh config is stored in the field on every build.
            config = new TypeInferenceConfig();
            var rootInfo = TypeInferencer.Inference(expr, typeComparer, config);
            var exprMathInfo = MathLocation.Create(expr, subExpr).Get(rootInfo);
            var exprLocation = MathLocation.Create(rootInfo, exprMathInfo);
            var typeInfo = new TypeCompatibleInfo(rootInfo, exprLocation, exprMode, typeComparer);
            var results = new List<AutocompleteGroup>();

            var objList = exprContent.DataProvider.GetAutocompleteList(subExpr.Name).ToList();
            timer.Stop();

            timer = SymTimer.Start("BuildResultList2");
            foreach (var nxtObj in objList)
            {
                foreach (var nxtGroup in nxtObj.Item.Items)
                {
                    var objDef = nxtGroup as MathObjectDefinition;
                    if (objDef != null)
                    {
                        // Definitions carrying the Autocomplete property are run to produce their
                        // groups, which are marked only Compatible or Invalid.
                        if (IsAutocompleteFunction(objDef))
                        {
                            foreach (var nxtAutocompleteGroup in ExecuteAutocompleteFunction(objDef))
                            {
                                if (Status == AutocompleteStatus.Cancelled)
                                {
                                    break;
                                }
                                nxtAutocompleteGroup.DisplayType = ValidateTypes(nxtAutocompleteGroup, typeInfo, typeComparer) ? AutocompleteDisplayType.Compatible : AutocompleteDisplayType.Invalid;
                                results.Add(nxtAutocompleteGroup);
                                if (nxtAutocompleteGroup.DisplayType == AutocompleteDisplayType.Compatible)
                                {
                                    validCount++;
                                }
                            }
                        }
                        else
                        {
                            var nxtAutocompleteGroup = GetAutocompleteEntry(objDef, nxtObj.BuildBoldedNameExpression());
                            var valid = ValidateTypes(nxtAutocompleteGroup, typeInfo, typeComparer);
                            // Excluded definitions are marked TypeError, group and entries alike,
                            // before type validity is considered.
                            if (!IsIncluded(objDef))
                            {
                                nxtAutocompleteGroup.DisplayType = AutocompleteDisplayType.TypeError;
                                nxtAutocompleteGroup.EntryList.ForEach(e => e.DisplayType = AutocompleteDisplayType.TypeError);
                            }
                            else if (valid)
                            {
                                nxtAutocompleteGroup.DisplayType = AutocompleteDisplayType.Compatible;
                                validCount++;
                            }
                            else
                            {
                                // An incompatible group is hidden as AutocompleteIgnore unless one
                                // of its entries is marked Invalid, which turns the whole group
                                // Invalid.
                                nxtAutocompleteGroup.DisplayType = AutocompleteDisplayType.AutocompleteIgnore;
                                foreach (var nxtEntry in nxtAutocompleteGroup.EntryList)
                                {
                                    if (nxtEntry.DisplayType == AutocompleteDisplayType.Invalid)
                                    {
                                        nxtAutocompleteGroup.DisplayType = AutocompleteDisplayType.Invalid;
                                    }
                                }
                            }
                            results.Add(nxtAutocompleteGroup);
                        }

                        if (validCount > maxEntryCount)
                        {
                            break;
                        }
                        if (cancel != null && cancel.Canceled)
                        {
                            break;
                        }
                    }
                }

                if (validCount > maxEntryCount)
                {
                    break;
                }
                if (cancel != null && cancel.Canceled)
                {
                    break;
                }
            }
            // Setting Cancelled through the property also calls Cancel on the stored Canceler.
            if (cancel != null && cancel.Canceled)
            {
                Status = AutocompleteStatus.Cancelled;
            }
            timer.Stop();
            return results;
        }

        /// <summary>
        /// Adds one entry per parameter count from the highest down to zero. A definition with 3
        /// parameters gives entries for 3, 2, 1 and 0, and a list object always uses 2, giving 2, 1
        /// and 0.
        /// </summary>
        private AutocompleteGroup GetAutocompleteEntry(MathObjectDefinition objDef, MathOnlyObj nameExpr)
        {
            var autocompleteGroup = new AutocompleteGroup(objDef.NameID, nameExpr, MathCommon.NameList.GetNamespaceName(objDef.NameID), objDef.IsFunction);

            var paramCount = objDef.TypeDefinition.ParameterCount;
            if (objDef.IsListObject)
            {
                paramCount = 2;
            }
            for (var defIndex = paramCount; defIndex >= 0; defIndex--)
            {
                var autocompleteExpr = MathCommon.NewAutocompleteExpression(objDef.NameID, defIndex);
                autocompleteGroup.EntryList.Add(new AutocompleteEntry(autocompleteExpr));
            }
            return autocompleteGroup;
        }

        /// <summary>
        /// True when any entry passes. Every entry is still handed to typeInfo.ValidateTypes, even
        /// after one has passed.
        /// </summary>
        private bool ValidateTypes(AutocompleteGroup groupEntry, TypeCompatibleInfo typeInfo, ITypeComparer typeComparer)
        {
            var isValid = false;
            foreach (var nxtEntry in groupEntry.EntryList)
            {
                if (typeInfo.ValidateTypes(nxtEntry, typeComparer))
                {
                    isValid = true;
                }
            }
            return isValid;
        }

        private bool IsAutocompleteFunction(MathObjectDefinition objDef)
        {
            foreach (var nxtProp in objDef.GetProperties())
            {
                if (nxtProp.Expression.NameID == NamesCode.Autocomplete)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Definitions tagged AutocompleteIgnore, or carrying any of the three deprecation
        /// properties, are excluded.
        /// </summary>
        private bool IsIncluded(MathObjectDefinition objDef)
        {
            if (objDef.GetProperties().FirstOrDefault(p => p.Expression.NameID == NamesCode.AutocompleteIgnore) != null)
            {
                return false;
            }

            if (objDef.GetProperties().FirstOrDefault(p => p.Expression.NameID == NamesProperties.Deprecated || p.Expression.NameID == NamesProperties.DeprecatedRename || p.Expression.NameID == NamesProperties.DeprecatedUpdate) != null)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Calls the definition's function with no arguments. A null result yields nothing. A List
        /// result yields a single expanded group whose first item starts the group and whose later
        /// items become extra entries. Any other result yields a one-entry group.
        /// </summary>
        private IEnumerable<AutocompleteGroup> ExecuteAutocompleteFunction(MathObjectDefinition objDef)
        {
            var name = MathCommon.NewText(MathCommon.NameList.GetName(objDef.NameID));
            var result = MathContext.ProcessFunction(objDef.NameID, new List<MathInfo>(), exprContent.DataProvider, exprContent.TypeComparer);
            if (result != null)
            {
                if (result.NameID == NamesCode.List)
                {
                    var firstTime = true;
                    AutocompleteGroup groupEntry = null;
                    foreach (MathInfo nxtItem in result)
                    {
                        var cmp = new CompareExecutableAndSettingsAndRegions(exprContent.TypeComparer);
                        // Each list item is converted out of its data namespace with a fresh
                        // comparer built on the expression's type comparer.
                        var resultItem = nxtItem.FromDataNamespace(cmp);
                        if (firstTime)
                        {
                            firstTime = false;
                            groupEntry = BuildAutocompleteGroup(objDef.NameID, name, resultItem);
                        }
                        else
                        {
                            groupEntry.EntryList.Add(new AutocompleteEntry(resultItem) {IsAutocompleteFunction = true});
                        }
                    }
                    // An empty list leaves groupEntry null, so no group is yielded.
                    if (groupEntry != null)
                    {
                        groupEntry.Expanded = true;
                        yield return groupEntry;
                    }
                }
                else
                {
                    yield return BuildAutocompleteGroup(objDef.NameID, name, result);
                }
            }
        }

        /// <summary>
        /// Makes a group holding a single entry flagged as coming from an autocomplete function,
        /// taking its function flag from the result expression.
        /// </summary>
        private static AutocompleteGroup BuildAutocompleteGroup(int nameId, MathOnlyObj nameExpr, MathInfo expr)
        {
            var groupEntry = new AutocompleteGroup(nameId, nameExpr, MathCommon.NameList.GetNamespaceName(nameId), expr.IsFunction);
            var entry = new AutocompleteEntry(expr) {IsAutocompleteFunction = true};
            groupEntry.EntryList.Add(entry);
            return groupEntry;
        }
    }

    /// <summary>
    /// Options read by the include filters. Defaults include objects and functions and show only
    /// compatible results.
    /// </summary>
    public class AutocompleteSettings
    {
        public AutocompleteInclude Include = AutocompleteInclude.Both;
        public bool CurrentLibrary = true;
        public bool DisplayAll = false;
    }
}
