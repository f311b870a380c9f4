/*
 * Caret-based editing of an expression's name text, and the shared text base class.
 * SymHighlightTextBase places the caret when constructed. It offers helpers to repaint the
 * start-to-caret text highlight and to clear highlights outside the edited expression, and
 * implements Home and End. SymHighlightName enables the caret only for names and valued numbers
 * and repaints the text highlight after every caret-move command. It maps arrows to caret moves or
 * a return to expression mode. It tries name-level replacements for Backspace and Delete before
 * falling back.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
   /// <summary>
   /// Name-edit state. EditMode reports Name.
   /// </summary>
   public class SymHighlightName : SymHighlightTextBase
   {
      public override EditType EditMode { get { return EditType.Name; } }
      public SymHighlightName( SymHighlightBase previousHighlight )
        : base( previousHighlight )
      {
      }
      /// <summary>
      /// The caret is shown for an expression that is just a name, or for a number with a value. It
      /// is hidden when there is no sub-expression.
      /// </summary>
      protected override void SetCaretEnable()
      {
         if ( ExprContent != null && ExprContent.SubExpr != null )
         {
            if ( MathOnlyObj.IsNameOnly( ExprContent.SubExpr.MathExpr, ExprContent.TypeComparer ) == true )
            {
               Caret.Enabled = true;
            }
            else
            {
               Caret.Enabled = MathOnlyObj.IsNumWithValue( ExprContent.SubExpr.MathExpr );
            }
         }
         else
         {
            Caret.Enabled = false;
         }
      }
      /// <summary>
      /// After any of the six caret-move commands (right, left, up, down, home or end), the text
      /// highlight is redrawn from the start mark to the caret. Other commands only reach the base.
      /// </summary>
      public override void CommandComplete( IActionCommand command )
      {
         base.CommandComplete( command );
         NamedTimer timer = SymTimer.Start( "SymHighlightName-CommandComplete" );
         ActionCommandType commandType = command.Command;
         if ( ( commandType == ActionCommandType.MoveCaretRight ) || ( commandType == ActionCommandType.MoveCaretLeft ) || ( commandType == ActionCommandType.MoveCaretUp ) || ( commandType == ActionCommandType.MoveCaretDown ) ||
             ( commandType == ActionCommandType.MoveCaretHome ) || ( commandType == ActionCommandType.MoveCaretEnd ) )
         {
            if ( ( ExprContent != null ) && ( ExprContent.SubExpr != null ) )
            {
               HighlightMark startMark = new HighlightMark( ExprContent.HighlightExpression.MathExpr, MarkType.Start, true );
               HighlightMark caretMark = new HighlightMark( ExprContent.HighlightExpression.MathExpr, MarkType.Caret, true );
               UpdateTextHighlighting( startMark, caretMark, textLocations: null );
            }
         }
         timer.Stop();
      }
      /// <summary>
      /// The key is consumed only when the sub-expression's caret actually moves left. The caret X
      /// position and the properties are then refreshed.
      /// </summary>
      protected override bool LeftArrowNone()
      {
         if ( ExprContent.SubExpr.LeftArrowNone() == true )
         {
            ExprContent.ProcessCommand( new NotifyHighlightChange( false ) { UpdateCaretXPos = true, UpdateProperties = true } );
            return true;
         }
         return false;
      }
      protected override bool RightArrowNone()
      {
         if ( ExprContent.SubExpr.RightArrowNone() == true )
         {
            ExprContent.ProcessCommand( new NotifyHighlightChange( false ) { UpdateCaretXPos = true, UpdateProperties = true } );
            return true;
         }
         return false;
      }
      /// <summary>
      /// Up and down always consume the key and request expression mode, even when there is no
      /// expression content.
      /// </summary>
      protected override bool UpArrowNone()
      {
         ExprContent?.UpdateEditMode( EditType.Expression, true, true );
         return true;
      }
      protected override bool DownArrowNone()
      {
         ExprContent?.UpdateEditMode( EditType.Expression, true, true );
         return true;
      }
      /// <summary>
      /// A bare empty box with no parameters has no text to extend. The shift-arrow command is
      /// tried instead, and on success the state returns to expression mode. Otherwise the
      /// sub-expression's text selection is extended.
      /// </summary>
      protected override bool LeftArrowShift()
      {
         if ( ( ExprContent.SubExpr.MathExpr.NameID == NamesCore.EmptyBox ) && ( ExprContent.SubExpr.MathExpr.ParameterCount == 0 ) )
         {
            if ( ExecuteShiftArrowFunction( NamesCommands.ShiftLeftArrow ) )
            {
               ExprContent.UpdateEditMode( EditType.Expression, true, true );
               return true;
            }
         }
         if ( ExprContent.SubExpr.LeftArrowShift() == true )
         {
            ExprContent.ProcessCommand( new NotifyHighlightChange( false ) { UpdateCaretXPos = true, UpdateProperties = true } );
            return true;
         }
         return false;
      }
      protected override bool RightArrowShift()
      {
         if ( ( ExprContent.SubExpr.MathExpr.NameID == NamesCore.EmptyBox ) && ( ExprContent.SubExpr.MathExpr.ParameterCount == 0 ) )
         {
            if ( ExecuteShiftArrowFunction( NamesCommands.ShiftRightArrow ) )
            {
               ExprContent.UpdateEditMode( EditType.Expression, true, true );
               return true;
            }
         }
         if ( ExprContent.SubExpr.RightArrowShift() == true )
         {
            ExprContent.ProcessCommand( new NotifyHighlightChange( false ) { UpdateCaretXPos = true, UpdateProperties = true } );
            return true;
         }
         return false;
      }
      /// <summary>
      /// Ctrl arrows map to Home and End, and Ctrl+Shift arrows to their selecting forms in
      /// SymHighlightTextBase.
      /// </summary>
      protected override bool LeftArrowCtrl()
      {
         return HomeNone();
      }
      protected override bool RightArrowCtrl()
      {
         return EndNone();
      }
      protected override bool LeftArrowCtrlShift()
      {
         return HomeShift();
      }
      protected override bool RightArrowCtrlShift()
      {
         return EndShift();
      }
      /// <summary>
      /// When BackspaceName finds no valid replacement, the key goes to the active content's
      /// parent. It returns false when there is none.
      /// </summary>
      protected override bool BackspaceNoneDefault()
      {
         if ( BackspaceName() == true )
         {
            return true;
         }
         else if ( ( ActiveContent != null ) && ( ActiveContent.ParentContent != null ) )
         {
            return ActiveContent.ParentContent.Backspace();
         }
         return false;
      }
      /// <summary>
      /// Tries three handlers in order: the document's Delete, then a delete replacement on the
      /// expression, then the base behaviour.
      /// </summary>
      protected override bool DeleteNoneDefault()
      {
         if ( docContent.Delete() == true )
         {
            return true;
         }
         if ( ExprContent != null )
         {
            ExpressionReplacementDelete exprReplace = new ExpressionReplacementDelete( ExprContent );
            if ( exprReplace.ValidReplacement == true )
            {
               IActionCommand command = ExprContent.GetReplaceExprCommand( exprReplace );
               ExprContent.ProcessCommand( command );
               ExprContent.ProcessCommand( new NotifyHighlightChange() );
               return true;
            }
         }
         return base.DeleteNoneDefault();
      }
      /// <summary>
      /// Every character goes to name-mode text input, without base processing.
      /// </summary>
      public override void TextInput( ProcessCharGesture processGesture )
      {
         TextInputNameMode( processGesture, true );
      }
      /// <summary>
      /// Acceptance depends only on the active content's type, never on the command.
      /// </summary>
      protected override bool CanProcessCommand( SymCommand command )
      {
         return ( ActiveContent is MathExpressionContent || ActiveContent is ExpressionContainerContent );
      }
      /// <summary>
      /// Double-clicking a name-capable sub-expression re-enters Name mode. For an undefined name
      /// it also shows variable autocomplete.
      /// </summary>
      protected override void MouseLeftDoubleClick( ContentClickInfo info )
      {
         if ( info.ClickedContent == ExprContent )
         {
            if ( ExprContent.SubExpr != null )
            {
               if ( SymExpression.CanBeNameMode( ExprContent.SubExpr, ExprContent.TypeComparer ) == true )
               {
                  ExprContent.UpdateEditMode( EditType.Name, false, false );
                  ExprContent.ProcessCommand( new NotifyHighlightChange() );

                  if ( SymExpression.IsUndefined( ExprContent.SubExpr, 0, ExprContent.TypeComparer ) == true )
                  {
                     ShowAutocomplete autoComplete = new ShowAutocomplete( AutocompleteMode.Variable );
                     ExprContent.ProcessCommand( autoComplete );
                  }
               }
               else
               {
                  base.MouseLeftDoubleClick( info );
               }
            }
         }
         else
         {
            base.MouseLeftDoubleClick( info );
         }
      }
   }
   /// <summary>
   /// Base for the states that edit text with a caret inside the highlighted expression.
   /// </summary>
   public abstract class SymHighlightTextBase : SymHighlightExpressionBase
   {
      public SymHighlightTextBase( SymHighlightBase previousHighlight )
        : base( previousHighlight )
      {
         // The caret position is set once the base has taken over the previous highlight. Nothing
         // happens when there is no expression content.
         ExprContent?.SetCaretPosition();
      }
      /// <summary>
      /// Repaints text highlighting between the two marks on the highlighted math expression and
      /// marks it for re-rendering. It does nothing if the content or either mark is null.
      /// textLocations is optional and defaults to null.
      /// </summary>
      protected void UpdateTextHighlighting( HighlightMark startMark, HighlightMark caretMark, List<MathLocation> textLocations = null )
      {
         if ( ( ExprContent != null ) && ( startMark != null ) && ( caretMark != null ) )
         {
            ExprContent.HighlightExpression.MathExpr.UpdateTextHighlight( startMark, caretMark, ExprContent.HighlightExpression.MathExpr, textLocations );
            ExprContent.SetRenderingChanged( true );
         }
      }
      /// <summary>
      /// Clears document highlighting using a list that holds only ExprContent, then clears
      /// highlights inside the math expression outside SubExpr. Both ExprContent and SubExpr must
      /// be non-null.
      /// </summary>
      protected void ClearOtherHighlights()
      {
         List<ContentBase> highlighItems = new List<ContentBase>() { ExprContent };
         docContent.ClearHighlight( highlighItems );
         ExprContent.HighlightExpression.MathExpr.ClearOtherHighlights( ExprContent.SubExpr.MathExpr );
      }
      /// <summary>
      /// With expression content present, it always returns true, so Home is consumed even when the
      /// caret cannot move. Other highlights are cleared only when the caret actually moved.
      /// </summary>
      protected override bool HomeNone()
      {
         if ( ExprContent != null )
         {
            if ( ExprContent.SubExpr.HomeNone() == true )
            {
               ClearOtherHighlights();
               return true;
            }
            return true;
         }
         return false;
      }
      /// <summary>
      /// Same as HomeNone, for the end of the text.
      /// </summary>
      protected override bool EndNone()
      {
         if ( ExprContent != null )
         {
            if ( ExprContent.SubExpr.EndNone() == true )
            {
               ClearOtherHighlights();
               return true;
            }
            return true;
         }
         return false;
      }
      /// <summary>
      /// Extends the selection to the start of the text and returns true whether or not it moved.
      /// </summary>
      protected override bool HomeShift()
      {
         if ( ExprContent != null )
         {
            ExprContent.SubExpr.HomeShift();
            return true;
         }
         return false;
      }

      /// <summary>
      /// Extends the selection to the end of the text. The result is ignored whenever expression
      /// content is present.
      /// </summary>
      protected override bool EndShift()
      {
         if ( ExprContent != null )
         {
            ExprContent.SubExpr.EndShift();
            return true;
         }
         return false;
      }
   }
}
