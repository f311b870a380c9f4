/*
 * Builds autocomplete choices for the highlighted sub-expression through an AutocompleteBuildList,
 * which also holds the list's status. Update builds and renders the groups, then copies the
 * rendered items into NameList. itemDict keeps items from earlier lists, keyed by name and
 * expression, so rendering can reuse them. ApplyResult replaces the highlighted expression with
 * the chosen one. UpdateOnSettingsChange re-renders the existing build without building it again.
 */
using System.Linq;
using Pelvetro.DataController;
using Pelvetro.Engine ;
using System.Collections.Generic;

namespace Pelvetro.WPF
{
    internal class AutocompleteListExpression : AutocompleteListBase
    {
        /// <summary>
        /// Reads New until the first build. The setter writes into buildList, so it only works
        /// after Update has created one.
        /// </summary>
        public override AutocompleteStatus Status
        {
            get { return buildList == null ? AutocompleteStatus.New : buildList.Status ; }
            protected set { buildList.Status = value; }
        }

        protected AutocompleteBuildList buildList;

        /// <summary>
        /// Enabled only when the build flagged invalid items; this needs buildList to exist.
        /// </summary>
        internal override bool ShowAllEnabled
        {
            get { return buildList.ContainsInvalidItems; }
        }

        protected AutocompleteListMode exprMode;

        public override bool ShowAllVisible
        {
            get { return true; }
        }

        public override bool RenderingChanged
        {
            get { return buildList.ItemList.FirstOrDefault(item => item.RenderingChanged) != null; }
        }

        /// <summary>
        /// Cache of items from earlier lists. Entries are only added here, and the first item seen
        /// for a key is kept.
        /// </summary>
        protected Dictionary <AutocompleteItemKey, AutocompleteItemContent> itemDict = new Dictionary<AutocompleteItemKey, AutocompleteItemContent>();

        #region Constructor

        public AutocompleteListExpression(MathExpressionContent exprContent)
            : base(exprContent)
        {
            exprMode = AutocompleteListMode.Expression;
        }

        #endregion


        #region Method Overrides

        /// <summary>
        /// Without a sub-expression nothing is built and 0 is returned. A cancelled build leaves
        /// NameList as it was, and NameList is replaced only when rendering ends Complete. The
        /// returned index comes from buildList matching selectedName, even when rendering did not
        /// complete.
        /// </summary>
        public override int Update(string selectedName, AutocompleteSettings settings, Canceler cancel)
        {
            int selectedIndex = 0;

            if (exprContent.SubExpr != null)
            {
                NamedTimer timer = SymTimer.Start("AutocompleteList.Update1");
                buildList = new AutocompleteBuildList(exprContent, exprMode, settings);
                buildList.Build(cancel);
                timer.Stop();

                timer = SymTimer.Start("AutocompleteUpdate2");
                if (buildList.Status == AutocompleteStatus.Cancelled)
                {
                    Status = AutocompleteStatus.Cancelled;
                }
                else
                {
                    // Update dictionary used to substitute values from previous lists
                    UpdateItemDict();

                    buildList.RenderGroupList(itemDict, cancel);

                    if (buildList.Status == AutocompleteStatus.Complete)
                    {
                        ClearNameList();
                        foreach (AutocompleteItemContent item in buildList.ItemList)
                        {
                            NameList.Add(item);
                            item.ClearHighlight() ;
                            // Marks each item as changed so that RenderingChanged reports true for
                            // the new list.
                            item.SetRenderingChanged(true);
                        }

                        Status = AutocompleteStatus.Complete;
                    }

                    selectedIndex = buildList.GetSelectedIndex(selectedName);
                }
                timer.Stop();
            }
            return selectedIndex;
        }


        public override void ApplyResult(AutocompleteItemContent selectedContent)
        {
            // With no choice, only a highlight-change notification is sent and the expression is
            // left as it is.
            if (selectedContent == null)
            {
                exprContent.ProcessCommand(new NotifyHighlightChange(true));
            }
            else
            {
                MathOnlyObj result = SetupResult(selectedContent.MathExpr) ;

                // The edit mode is switched before the highlighted expression is replaced, and the
                // notification follows the replacement.
                exprContent.UpdateEditMode(EditType.Expression, false, true);
                exprContent.ReplaceHighlightExpression(result) ;
                exprContent.ProcessCommand(new NotifyHighlightChange(true));
            }
        }

        #endregion

        #region Updating

        public override void UpdateRendering()
        {
            foreach (AutocompleteItemContent item in buildList.ItemList)
            {
                item.UpdateRendering();
            }
        }

        #endregion

        #region Update on Settings Change

        /// <summary>
        /// Needs a prior Update to have created buildList. Rendering uses a fresh Canceler that
        /// nothing here cancels, so the re-render always runs to the end before NameList is
        /// rebuilt.
        /// </summary>
        internal override void UpdateOnSettingsChange()
        {
            buildList.Status = AutocompleteStatus.Building ;
            buildList.ItemList.Clear() ;

            // Update dictionary used to substitute values from previous lists
            UpdateItemDict();

            // Render the group list
            buildList.RenderGroupList(itemDict, new Canceler());

            // Build combined list
            BuildNameList();
        }

        /// <summary>
        /// Keys pair the item name with its math expression; when a key repeats, the earlier item
        /// stays.
        /// </summary>
        private void UpdateItemDict()
        {
            // Add each from rendered name list to itemDict
            foreach (AutocompleteItemContent item in NameList)
            {
                AutocompleteItemKey key = new AutocompleteItemKey(item.Name, item.Expression.MathExpr);
                if (!itemDict.ContainsKey(key))
                {
                    itemDict.Add(key, item);
                }
            }
        }

        /// <summary>
        /// Same steps as the Complete branch of Update, but without checking the build status
        /// first.
        /// </summary>
        private void BuildNameList()
        {
            ClearNameList() ;

            // get sorted list from sorted list groups
            foreach (AutocompleteItemContent item in buildList.ItemList)
            {
                item.ClearHighlight() ;
                NameList.Add(item);
                item.SetRenderingChanged(true);
            }
        }

        #endregion

    }
}
