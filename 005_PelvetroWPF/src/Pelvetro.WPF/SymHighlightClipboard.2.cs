using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Windows.Input;

namespace Zenlavik.WPF
{
   public class SymHighlightClipboard : SymHighlightBase
   {
      public override EditType EditMode { get { return EditType.Expression; } }
      public SymHighlightClipboard( EditableContentBase docContent )
        : base( docContent )
      {
      }
      protected override bool EscapeNoneDefault()
      {
         return false;
      }
      public override void TextInput( ProcessCharGesture processGesture )
      {
      }
      public override void ProcessMouseClick( ContentClickInfo info )
      {
         if ( docContent is SymClipboardContent context && info.Direction == ClickDirection.Down )
         {
            if ( info.ClickedContent is SymClipboardItemContent paintContext )
            {
               if ( info.ClickCount == 1 )
               {
                  if ( info.Modifiers == ModifierKeys.Control )
                  {
                     context.SelectControl( paintContext.Item );
                  }
                  else if ( info.Modifiers == ModifierKeys.Shift )
                  {
                     context.SelectShift( paintContext.Item );
                  }
                  else if ( info.Modifiers == ModifierKeys.None )
                  {
                     context.Select( paintContext.Item );
                  }
               }
               else if ( info.ClickCount == 2 && info.Button == ClickButton.Left && info.Direction == ClickDirection.Down )
               {
                  MouseLeftDoubleClick( info );
               }
            }
         }
      }
      protected override void MouseLeftDoubleClick( ContentClickInfo info )
      {
         if ( docContent is SymClipboardContent context && info.ClickedContent is SymClipboardItemContent )
         {
            context.MouseLeftDoubleClick( info );
         }
      }
   }
}
