/*
 * Offers the namespaces of a member container as autocomplete choices for the highlighted name.
 * Update lists each namespace name from the data provider and selects the one the sub-expression
 * already uses. ApplyResult registers the sub-expression's name under the chosen namespace and
 * puts a renamed copy in place of the highlighted expression.
 */
using Pelvetro.DataController;
using Pelvetro.Engine ;
using Pelvetro.VisualDisplay ;

namespace Pelvetro.WPF
{
    internal class AutocompleteListNamespace : AutocompleteListBase
    {
        public override AutocompleteStatus Status { get; protected set; }

        public override bool ShowAllVisible
        {
            get { return false; }
        }

        readonly MemberContainer container;

        #region Constructor

        public AutocompleteListNamespace(MemberContainer container, MathExpressionContent exprContent) : base(exprContent)
        {
            this.container = container;
        }

        #endregion

        #region Method Overrides

        /// <summary>
        /// Requires exprContent.SubExpr to be non-null. Returns the index of the current namespace,
        /// or 0 when no name matches. If the same name appears twice, the later index is returned.
        /// </summary>
        public override int Update(string selectedName, AutocompleteSettings settings, Canceler cancel)
        {
            Status = AutocompleteStatus.Building;

            string nameSpace = exprContent.SubExpr.MathExpr.MemberNamespace;
            int selectedIndex = 0;
            int index = 0;

            ClearNameList();

            foreach (string s in exprContent.DataProvider.GetNamespaceList(container))
            {
                // Each namespace name is registered under "Local" and wrapped in an expression for
                // display.
                SymExpression expression = new SymExpression(new MathOnlyObj(new MathOnlyObj(MathCommon.NameList.RegisterName(s, "Local"))));
                ContentBase parentContent = exprContent.ParentContent;
                EditableContentBase editableContent = exprContent.ParentContent as EditableContentBase;
                // Items attach to the autocomplete content when the parent is editable; otherwise
                // they attach to the parent itself.
                if (editableContent != null) parentContent = editableContent.AutoComplete.Content ;
                AutocompleteItemContent item = new AutocompleteItemContent(MathCommon.NewText(s), expression, null, "Auto",
                    System.Windows.Visibility.Collapsed, string.Empty, parentContent);
                if (Status == AutocompleteStatus.Complete)
                {
                    break;
                }

                NameList.Add(item);
                if (nameSpace == s)
                {
                    selectedIndex = index;
                }

                index++;
            }

            Status = AutocompleteStatus.Complete;
            return selectedIndex;
        }

        public override void UpdateRendering()
        {
            foreach (AutocompleteItemContent item in NameList)
            {
                item.UpdateRendering();
            }
        }

        public override void ApplyResult(AutocompleteItemContent selectedContent)
        {
            if (selectedContent != null)
            {
                // Registers the current name under the chosen namespace, so the same name becomes
                // the namespace-qualified name the copy is given.
                int resultNameId = MathCommon.NameList.RegisterName(exprContent.SubExpr.MathExpr.Name, selectedContent.Name) ;
                // Works on a copy, so the original sub-expression stays unchanged until the
                // highlighted expression is replaced.
                MathOnlyObj resultNameExpr = new MathOnlyObj(exprContent.SubExpr.MathExpr);
                resultNameExpr.Rename(resultNameId) ;

                exprContent.ReplaceHighlightExpression(resultNameExpr) ;
                exprContent.ProcessCommand(new NotifyHighlightChange(true));

                Status = AutocompleteStatus.Cancelled ;
            }
        }

        #endregion
    }
}
