/*
 * Adds autocomplete popup handling to a highlight mode over editable document content. After each
 * command completes, a replace-expression or notation command opens, refreshes or closes the popup
 * according to its ShowsAutocomplete setting, and a ShowAutocomplete command opens the popup in
 * the requested mode. While the popup is open, key and mouse input goes to the popup content
 * first, and the base handling runs only if the gesture or click is left unhandled. Text input
 * goes only to the popup, and Escape or a click on nothing closes it. Before the popup is shown or
 * refreshed, the expression content's display is brought up to date.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF
{
    public abstract class SymHighlightAutoComplete : SymHighlightBase
    {

        protected AutocompleteContent AutocompleteContent
        {
            get { return AutoComplete.Content as AutocompleteContent; }
        }

        public SymHighlightAutoComplete(EditableContentBase docContent) : base(docContent)
        {
        }

        public SymHighlightAutoComplete(SymHighlightBase previousHighlight) : base(previousHighlight)
        {
        }

        public override void CommandComplete(IActionCommand command)
        {
            base.CommandComplete(command);

            // The command types are checked in this order; a command of any other type leaves the
            // popup as it is.
            if (command is DocumentReplaceExpression replaceExpr)
                UpdateAutocompletePopup(replaceExpr.ShowsAutocomplete);
            else if (command is SetNotation notation)
                UpdateAutocompletePopup(notation.ShowsAutocomplete);
            else if (command is ShowAutocomplete autocomplete)
                ShowAutocomplete(autocomplete.AutocompleteMode);
        }

        /// <summary>
        /// Nothing is shown when there is no expression content or the mode has no list. The Show
        /// call is timed under AutocompleteShow.
        /// </summary>
        private void ShowAutocomplete(AutocompleteMode autocompleteMode)
        {
            UpdateExprContent();

            AutocompleteListBase autoCompleteList = GetAutocompleteList(autocompleteMode, ExprContent);

            if (autoCompleteList != null)
            {
                NamedTimer timer = SymTimer.Start("AutocompleteShow");
                AutoComplete.Show(autoCompleteList, autoCompleteList.GetAutocompleteLocator(docContent));
                timer.Stop();
            }
        }

        private void UpdateAutocompletePopup(AutocompleteSetting setting)
        {
            // Four cases: a closed popup with True opens in Highlight mode; an open popup with
            // False closes; an open popup with any other setting refreshes its content; a closed
            // popup with any setting but True stays closed.
            if (!AutoComplete.IsOpen && setting == AutocompleteSetting.True)
            {
                ShowAutocomplete(AutocompleteMode.Highlight);
            }
            else if (AutoComplete.IsOpen)
            {
                if (setting == AutocompleteSetting.False)
                    AutoComplete.Close();
                else
                {
                    UpdateExprContent();
                    AutoComplete.Update();
                }
            }
        }

        /// <summary>
        /// Regenerates the active content's display only when the rendering flag is set, then
        /// clears that flag. The sub-expression is refreshed in every case where expression content
        /// exists.
        /// </summary>
        private void UpdateExprContent()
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

        private AutocompleteListBase GetAutocompleteList(AutocompleteMode mode, MathExpressionContent exprContent)
        {
            if (exprContent != null)
            {
                switch (mode)
                {
                    case AutocompleteMode.Highlight:
                        // The list type depends on the parent of the highlighted sub-expression: a
                        // Space parent gives the space list, a CtrlSpace parent gives the
                        // ctrl-space list, and anything else, including no parent, gives the
                        // expression list.
                        SymExpression parent = exprContent.HighlightExpression.Parent(exprContent.SubExpr);

                        if (parent != null && parent.MathExpr != null && parent.MathExpr.NameID == NamesCore.Space)
                            return new AutocompleteListSpace(exprContent);
                        else if (parent != null && parent.MathExpr != null && parent.MathExpr.NameID == NamesCore.CtrlSpace)
                            return new AutocompleteListCtrlSpace(exprContent);
                        else
                            return new AutocompleteListExpression(exprContent);
                    case AutocompleteMode.Namespace:
                        // Namespace mode lists from the document's container. Any mode not handled
                        // here returns null.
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

                // If the popup reports something pending after handling the key, it is shown again
                // with no new list.
                if (AutoComplete.HasPending)
                    AutoComplete.Show();
            }

            if(!processGesture.Handled)
                base.PreviewKeyDownBeforeCommand(processGesture);
        }

        public override void KeyDown(ProcessKeyGesture processGesture)
        {
            if (AutoComplete.IsOpen)
                AutocompleteContent.KeyDown(processGesture);

            if (!processGesture.Handled)
                base.KeyDown(processGesture);
        }

        public override void TextInput(ProcessCharGesture processGesture)
        {
            // Text input never reaches the base class from here, even when the popup is closed.
            if (AutoComplete.IsOpen)
                AutocompleteContent.TextInput(processGesture);
        }

        protected override bool EscapeNoneDefault()
        {
            // Escape closes an open popup and returns true in place of the base default.
            if (AutoComplete.IsOpen)
            {
                AutoComplete.Close();
                return true;
            }

            return base.EscapeNoneDefault();
        }

        protected override void ClickNothing(ContentClickInfo mouseInfo)
        {
            if (AutoComplete.IsOpen)
                AutoComplete.Close();

            base.ClickNothing(mouseInfo);
        }

        protected override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            if (AutoComplete.IsOpen)
            {
                AutocompleteContent.MouseLeftDoubleClick(info);

                if (AutoComplete.HasPending)
                    AutoComplete.Show();
            }

            if(!info.Handled)
                base.MouseLeftDoubleClick(info);
        }

        protected override void MouseLeftUp(ContentClickInfo info)
        {
            if (AutoComplete.IsOpen)
            {
                AutocompleteContent.MouseLeftUp(info);
            }

            // When the popup leaves the release unhandled, an open popup is closed before the
            // normal mouse-up runs.
            if (!info.Handled)
            {
                if (AutoComplete.IsOpen)
                    AutoComplete.Close();

                base.MouseLeftUp(info);
            }
        }
    }
}
