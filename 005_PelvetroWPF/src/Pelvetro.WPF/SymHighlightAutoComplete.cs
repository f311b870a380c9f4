/*
 * Adds an autocomplete popup to SymHighlightBase. After a command completes, replace-expression
 * and notation commands open, refresh or close the popup according to their ShowsAutocomplete
 * setting. A ShowAutocomplete command opens it in the mode it requests. While the popup is open,
 * key-down, double-click and mouse-up events go to the autocomplete content first, and the base
 * handler runs only if the event was not marked handled. Text input goes only to the popup and
 * never reaches the base handler. Escape and clicks on empty space close the popup.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{
    public abstract class SymHighlightAutoComplete : SymHighlightBase
    {
        /// <summary>
        /// Null when the popup content is not an AutocompleteContent; the handlers below
        /// dereference it only while the popup is open.
        /// </summary>
        protected AutocompleteContent AutocompleteContent => AutoComplete.Content as AutocompleteContent;

        public SymHighlightAutoComplete(EditableContentBase docContent)
            : base(docContent)
        {
        }
        public SymHighlightAutoComplete(SymHighlightBase previousHighlight)
            : base(previousHighlight)
        {
        }

        public override void CommandComplete(IActionCommand command)
        {
            // Base handling runs before the popup is touched. Commands other than the three below
            // leave the popup unchanged.
            base.CommandComplete(command);

            switch (command)
            {
                case DocumentReplaceExpression replaceExpression:
                    UpdateAutocompletePopup(replaceExpression.ShowsAutocomplete);
                    return;
                case SetNotation setNotation:
                    UpdateAutocompletePopup(setNotation.ShowsAutocomplete);
                    return;
                case ShowAutocomplete showAutocomplete:
                    ShowAutocomplete(showAutocomplete.AutocompleteMode);
                    return;
            }
        }

        /// <summary>
        /// Refreshes the expression content first, so the list is built from the current state. No
        /// popup appears when no list can be built, for example when ExprContent is null.
        /// </summary>
        void ShowAutocomplete(AutocompleteMode autocompleteMode)
        {
            UpdateExprContent();

            var autocompleteList = GetAutocompleteList(autocompleteMode, ExprContent);

            if (autocompleteList != null)
            {
                var perfTimer = SymTimer.Start("AutocompleteShow");

                AutoComplete.Show(autocompleteList, autocompleteList.GetAutocompleteLocator(docContent));

                perfTimer.Stop();
            }
        }

        /// <summary>
        /// There are four cases. Closed with Show opens the popup in Expression mode. Open with
        /// Hide closes it. Open with any other setting refreshes the content and updates the popup.
        /// Closed without Show does nothing.
        /// </summary>
        void UpdateAutocompletePopup(AutocompleteSetting setting)
        {
            if (!AutoComplete.IsOpen && setting == AutocompleteSetting.Show)
            {
                ShowAutocomplete(AutocompleteMode.Expression);
                return;
            }

            //Update or close the popup
            if (AutoComplete.IsOpen)
            {
                if (setting == AutocompleteSetting.Hide)
                {
                    AutoComplete.Close();
                }
                else
                {
                    UpdateExprContent();

                    AutoComplete.Update();
                }
            }
        }

        /// <summary>
        /// The display of ActiveContent is regenerated only when rendering changed, and the flag is
        /// then cleared so the next call skips regeneration. The sub-expression is refreshed every
        /// time ExprContent is present.
        /// </summary>
        void UpdateExprContent()
        {
            if (ExprContent != null)
            {
                if (ExprContent.RenderingChanged)
                {
                    ActiveContent.GenerateDisplay(true);
                    ActiveContent.SetRenderingChanged(false);
                }

                ExprContent.UpdateSubExpr();
            }
        }

        /// <summary>
        /// Expression mode chooses the list from the parent of the current sub-expression: a Space
        /// parent, a CtrlSpace parent, or otherwise the general expression list. Namespace mode
        /// lists names from the document container. A null expression or any other mode gives null.
        /// </summary>
        AutocompleteListBase GetAutocompleteList(AutocompleteMode mode, MathExpressionContent exprContent)
        {
            if (exprContent != null)
            {
                switch (mode)
                {
                    case AutocompleteMode.Expression:
                        var parentExpr = exprContent.HighlightExpression.Parent(exprContent.SubExpr);

                        if (parentExpr?.MathExpr != null && parentExpr.MathExpr.NameID == NamesCore.Space)
                        {
                            return new AutocompleteListSpace(exprContent);
                        }
                        else if (parentExpr?.MathExpr != null && parentExpr.MathExpr.NameID == NamesCore.CtrlSpace)
                        {
                            return new AutocompleteListCtrlSpace(exprContent);
                        }
                        return new AutocompleteListExpression(exprContent);
                    case AutocompleteMode.Namespace:
                        return new AutocompleteListNamespace(docContent.Container, exprContent);
                }
            }
            return null;
        }

        protected override void PreviewKeyDownBeforeCommand(ProcessKeyGesture processGesture)
        {
            if (AutoComplete.IsOpen)
            {
                AutocompleteContent.PreviewKeyDown(processGesture);

                if (AutoComplete.HasPending)
                {//The autocomplete was selected and applied
                    AutoComplete.Show();//Continue showing the autocomplete for the next Sym object
                }
            }

            // The base handler runs only when neither the autocomplete content nor its pending
            // selection consumed the key.
            if (!processGesture.Handled)
                base.PreviewKeyDownBeforeCommand(processGesture);
        }
        public override void KeyDown(ProcessKeyGesture processGesture)
        {
            if (AutoComplete.IsOpen)
            {
                AutocompleteContent.KeyDown(processGesture);
            }

            if (!processGesture.Handled)
                base.KeyDown(processGesture);
        }

        /// <summary>
        /// There is no base call here, so when the popup is closed, text input is ignored by this
        /// class.
        /// </summary>
        public override void TextInput(ProcessCharGesture processGesture)
        {
            if (AutoComplete.IsOpen)
            {
                AutocompleteContent.TextInput(processGesture);
            }
        }

        /// <summary>
        /// Returning true tells the caller the Escape key was used up by closing the popup, so the
        /// base default action does not run.
        /// </summary>
        protected override bool EscapeNoneDefault()
        {
            if (AutoComplete.IsOpen)
            {
                AutoComplete.Close();

                return true;
            }
            else
            {
                return base.EscapeNoneDefault();
            }
        }

        protected override void ClickNothing(ContentClickInfo mouseInfo)
        {
            if (AutoComplete.IsOpen)
            {
                AutoComplete.Close();
            }
            base.ClickNothing(mouseInfo);
        }

        protected override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            if (AutoComplete.IsOpen)
            {
                AutocompleteContent.MouseLeftDoubleClick(info);

                if (AutoComplete.HasPending)
                {//The autocomplete was selected and applied
                    AutoComplete.Show();//Continue showing the autocomplete for the next Sym object
                }
            }

            if (!info.Handled)
                base.MouseLeftDoubleClick(info);
        }
        /// <summary>
        /// A mouse-up that the autocomplete content did not handle closes the popup before base
        /// handling runs.
        /// </summary>
        protected override void MouseLeftUp(ContentClickInfo info)
        {
            if (AutoComplete.IsOpen)
            {
                AutocompleteContent.MouseLeftUp(info);
            }
            if (!info.Handled)
            {
                if (AutoComplete.IsOpen)
                {
                    AutoComplete.Close();
                }
                base.MouseLeftUp(info);
            }
        }
    }
}
