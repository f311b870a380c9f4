/*
 * Input handler for the clipboard view. It always reports expression mode, ignores text input and
 * leaves Escape unhandled. Mouse-down clicks on clipboard items become item selections chosen by
 * modifier, and double clicks go to the clipboard content.
 */
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class SymHighlightClipboard : SymHighlightBase
    {
        public override EditType EditMode => EditType.Expression;

        public SymHighlightClipboard(EditableContentBase docContent)
            : base(docContent)
        { }

        /// <summary>
        /// Returning false makes ProcessDefault report Escape as unhandled, so KeyDown leaves
        /// Handled false.
        /// </summary>
        protected override bool EscapeNoneDefault()
        {
            return false;//Overriden for clipboard
        }

        public override void TextInput(ProcessCharGesture processGesture)
        {
            //Not used
        }

        /// <summary>
        /// Only mouse-down clicks on an item in a clipboard document have an effect. Unlike the
        /// base, this neither marks the click handled nor updates LastInfo.
        /// </summary>
        public override void ProcessMouseClick(ContentClickInfo info)
        {
            if (this.docContent is SymClipboardContent clipboard && info.Direction == ClickDirection.Down)
            {
                if (info.ClickedContent is PelvetroClipboardItemContent clipboardContent)
                {
                    if (info.ClickCount == 1)
                    {
                        if (info.Modifiers == ModifierKeys.Control)
                            clipboard.SelectControl(clipboardContent.Item);
                        else if (info.Modifiers == ModifierKeys.Shift)
                            clipboard.SelectShift(clipboardContent.Item);
                        else if (info.Modifiers == ModifierKeys.None)
                            clipboard.Select(clipboardContent.Item);
                    }
                    else if (info.ClickCount == 2)
                    {
                        if (info.Button == ClickButton.Left && info.Direction == ClickDirection.Down)
                            MouseLeftDoubleClick(info);
                    }
                }
            }
        }

        /// <summary>
        /// Forwards to the clipboard only when the document is clipboard content and the click
        /// landed on an item; otherwise nothing happens.
        /// </summary>
        protected override void MouseLeftDoubleClick(ContentClickInfo info)
        {
            if (this.docContent is SymClipboardContent clipboard)
            {
                if (info.ClickedContent is PelvetroClipboardItemContent clipboardContent)
                {
                    clipboard.MouseLeftDoubleClick(info);
                }
            }
        }
    }
}
