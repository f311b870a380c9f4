/*
 * Space-mode autocomplete that differs from its base only by building its list in CtrlSpace mode.
 */
using Pelvetro.Engine ;

namespace Pelvetro.WPF
{
    internal class AutocompleteListCtrlSpace : AutocompleteListSpace
    {
        #region Constructor

        public AutocompleteListCtrlSpace(MathExpressionContent exprContent) : base(exprContent)
        {
            exprMode = AutocompleteListMode.CtrlSpace;
        }

        #endregion
    }
}
