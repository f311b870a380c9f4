/*
 * Shared expression-mode behaviour and the expression highlight state. SymHighlightExpressionBase
 * provides BackspaceName, vertical navigation and mouse-up selection, working on ExprContent,
 * ActiveContent, docContent and Caret. Up climbs from a highlighted part to its parent expression,
 * then to the enclosing container. Down enters parameter 1, or switches to name editing, or steps
 * from a container into its first object. A click picks the sub-expression under the pointer and
 * places the caret there. SymHighlightExpression adds horizontal moves within and between
 * expressions, shift selection across container siblings, typed input and double-click entry into
 * Name mode.
 */
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;
using System.Linq;

namespace Zenlavik.WPF
{
   /// <summary>
   /// Base for the expression and text highlight states. Its members assume ExprContent is the
   /// MathExpressionContent being edited, when there is one.
   /// </summary>
   public abstract class SymHighlightExpressionBase : SymHighlightAutoComplete
   {
      public SymHighlightExpressionBase( EditableContentBase docContent )
        : base( docContent )
      {
      }
      public SymHighlightExpressionBase( SymHighlightBase previousHighlight )
        : base( previousHighlight )
      {
      }
      /// <summary>
      /// Replaces the highlighted expression as a backspace would. It works only on editable
      /// content, and returns false with nothing changed when the replacement is not valid.
      /// </summary>
      protected bool BackspaceName()
      {
         if ( ( ExprContent != null ) && ( ExprContent.Editable == true ) )
         {
            ExpressionReplacementBackspace exprReplace = new ExpressionReplacementBackspace( ExprContent );
            if ( exprReplace.ValidReplacement == true )
            {
               // Requests that the content scroll into view before the replacement command runs.
               ExprContent.BringIntoViewFlag = true;
               IActionCommand actionCommand = ExprContent.GetReplaceExprCommand( exprReplace );
               ExprContent.ProcessCommand( actionCommand );
               // Announces the highlight change after the replacement has been applied.
               ExprContent.ProcessCommand( new NotifyHighlightChange( true ) );
               return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Up arrow with no modifier, on editable active content only. It first moves the highlight
      /// to the parent of a highlighted nested part. Failing that, it highlights the
      /// ExpressionContainer holding the active positioned object and makes it active.
      /// </summary>
      protected override bool UpArrowNone()
      {
         if ( ( ActiveContent != null ) && ( ActiveContent.Editable == true ) )
         {
            // HighlightExpression is the whole expression and SubExpr the highlighted part. When
            // they are equal there is no parent inside the expression to climb to.
            if ( ExprContent != null && ExprContent.SubExpr != ExprContent.HighlightExpression )
            {
               SymExpression foundExpr = ExprContent.HighlightExpression.Parent( ExprContent.SubExpr );
               if ( foundExpr != null )
               {
                  ExprContent.SetHighlightSubExpr( foundExpr );
                  return true;
               }
            }
            if ( ActiveContent is PositionedContent posContext1 && posContext1.PositionedObject.ParentObj is ExpressionContainer parentExpr )
            {
               PositionedContent posContext2 = docContent.GetPositionedContent( parentExpr );
               if ( posContext2 != null )
               {
                  // Document highlighting is cleared before the container is highlighted, so the
                  // container ends up the only highlighted item.
                  docContent.ClearHighlight( null );
                  posContext2.SetHighlight();
                  ActiveContent = posContext2;
                  return true;
               }
            }
         }
         return false;
      }
      /// <summary>
      /// Down arrow with no modifier, on editable active content only. It tries three moves in
      /// order: into parameter 1 of the highlighted sub-expression, into name editing, or into the
      /// first object of an active container.
      /// </summary>
      protected override bool DownArrowNone()
      {
         if ( ( ActiveContent != null ) && ( ActiveContent.Editable == true ) )
         {
            if ( ( ExprContent != null ) && ( ExprContent.SubExpr != null ) )
            {
               ParamDispObj param = ExprContent.SubExpr.DisplayExpr.GetParam( 1 );
               if ( param != null )
               {
                  // Every other highlighted content is cleared so that the selection collapses to
                  // the entered parameter.
                  foreach ( ContentBase content in docContent.GetHighlightedItems() )
                  {
                     if ( content != ExprContent )
                     {
                        content.ClearHighlight( null );
                     }
                  }
                  ExprContent.SetHighlightSubExpr( param.MExpr );
                  return true;
               }
               else if ( SymExpression.CanBeNameMode( ExprContent.SubExpr, ExprContent.TypeComparer ) == true )
               {
                  // Contents that contain the highlighted expression keep their highlight; only
                  // unrelated ones are cleared.
                  foreach ( var content in docContent.GetHighlightedItems() )
                  {
                     if ( content != ExprContent && !content.Contains( ExprContent.HighlightExpression ) )
                     {
                        content.ClearHighlight( null );
                     }
                  }
                  // Enters name editing with the caret at the left of the text and forces the mode
                  // change.
                  ExprContent.UpdateEditMode( EditType.Name, caretOnLeft: true, forceChange: true );
                  return true;
               }
            }
            else if ( ActiveContent is ExpressionContainerContent exprContent )
            {
               // An empty container gives null here, and the method returns false.
               PositionedPaintObj obj = exprContent.ExprContainer.FirstOrDefault();
               if ( obj != null )
               {
                  PositionedContent posContext = docContent.GetPositionedContent( obj );
                  if ( posContext != null )
                  {
                     exprContent.ClearHighlight( null );
                     posContext.SetHighlight();
                     ActiveContent = posContext;
                     return true;
                  }
               }
            }
         }
         return false;
      }
      /// <summary>
      /// Mouse-up with no modifier. A click on the document background goes to ClickNothing. A
      /// click on an expression highlights the sub-expression under the pointer and places the
      /// caret there. Other content is highlighted and made active. The event is always marked
      /// handled.
      /// </summary>
      protected override void MouseLeftUpNone( ContentClickInfo info )
      {
         if ( info.ClickedContent == docContent )
         {
            ClickNothing( info );
         }
         else
         {
            SetCaretEnable();
            if ( info.ClickedContent is MathExpressionContent modContent )
            {
               // The previously highlighted sub-expression is remembered, so that a click on it
               // again can keep name mode.
               SymExpression oldHighlight = null;
               if ( ActiveContent is MathExpressionContent exprContentOld )
               {
                  oldHighlight = exprContentOld.SubExpr;
               }
               docContent.ClearHighlight( null );
               if ( modContent.Editable == true )
               {
                  modContent.HighlightExpression.SetVisualHighlightChanged();
                  SymExpression newHighlight = modContent.HighlightExpression.GetSubExprAtExpressionMode( info.ScrolledPosition );
                  if ( newHighlight != null )
                  {
                     // Name mode is left only when the click lands on a different sub-expression
                     // from before.
                     if ( modContent.EditMode == EditType.Name && newHighlight != oldHighlight )
                     {
                        modContent.UpdateEditMode( EditType.Expression, false, false );
                     }
                     modContent.SetHighlightSubExpr( newHighlight );
                     ActiveContent = modContent;
                     // The caret index comes from the click point and is stored in the math
                     // expression's highlight property. Caret.XPos then takes the caret's current
                     // X.
                     int caretPos = newHighlight.GetCaretPosition( info.ScrolledPosition );
                     newHighlight.MathExpr.SetHighlightProperty( caretPos );
                     Caret.XPos = Caret.X;
                  }
               }
               else
               {
                  // Non-editable expressions are highlighted as a whole in expression mode,
                  // whatever was clicked inside them.
                  if ( modContent.EditMode == EditType.Name )
                  {
                     modContent.UpdateEditMode( EditType.Expression, false, false );
                  }
                  docContent.ClearHighlight( null );
                  modContent.SetHighlightSubExpr( modContent.HighlightExpression );
               }
            }
            else
            {
               docContent.ClearHighlight( null );
               info.ClickedContent.SetHighlight();
               ActiveContent = info.ClickedContent;
            }
            // One notification covers all the non-background paths. It asks for the caret X
            // position and the properties to be refreshed.
            docContent.ProcessCommand( new NotifyHighlightChange( false ) { UpdateCaretXPos = true, UpdateProperties = true } );
         }
         info.Handled = true;
      }
   }
   /// <summary>
   /// Expression-mode highlight state. EditMode reports Expression.
   /// </summary>
   public class SymHighlightExpression : SymHighlightExpressionBase
   {
      public override EditType EditMode { get { return EditType.Expression; } }
      public SymHighlightExpression( EditableContentBase docContent )
        : base( docContent )
      {
      }
      public SymHighlightExpression( SymHighlightBase previousHighlight )
        : base( previousHighlight )
      {
      }
      /// <summary>
      /// A name-capable sub-expression gets its caret put at the end of its text before
      /// BackspaceName. For a number with a value, the value string's length is used. Other
      /// expressions pass backspace to the parent content.
      /// </summary>
      protected override bool BackspaceNoneDefault()
      {
         if ( ExprContent != null )
         {
            SymExpression expression = ExprContent.SubExpr;
            if ( SymExpression.CanBeNameMode( expression, ExprContent.TypeComparer ) == true )
            {
               int index = expression.MathExpr.Name.Length;
               if ( expression.MathExpr.NameID == Engine.NamesMath.Num && expression.MathExpr.Value != null )
               {
                  index = expression.MathExpr.Value.ValueString.Length;
               }
               expression.MathExpr.SetHighlightProperty( index );
               docContent.ProcessCommand( new NotifyHighlightChange( true ) );
               if ( BackspaceName() )
               {
                  return true;
               }
            }
            else if ( ExprContent.ParentContent != null )
            {
               return ExprContent.ParentContent.Backspace();
            }
         }
         return false;
      }
      /// <summary>
      /// Moves left inside the expression first. A highlighted nested part with no left neighbour
      /// refuses the key. A whole expression jumps to the previous positioned object.
      /// </summary>
      protected override bool LeftArrowNone()
      {
         if ( ActiveContent is PositionedContent posContext )
         {
            if ( ExprContent != null )
            {
               SymExpression expr = GetRightLeftExpr( ExprContent, KeyDirection.Left );
               if ( expr != null )
               {
                  ExprContent.SetHighlightSubExpr( expr );
                  return true;
               }
               if ( ExprContent.HighlightExpression != ExprContent.SubExpr )
               {
                  return false;
               }
            }
            PositionedPaintObj obj = docContent.PreviousExpression( posContext.PositionedObject );
            if ( obj != null )
            {
               PositionedContent posContext2 = docContent.GetPositionedContent( obj );
               if ( posContext2 != null )
               {
                  ClearHighlight();
                  posContext2.SetHighlight();
               }
               // Returns true even without positioned content for obj, so the key is consumed.
               return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Mirror of LeftArrowNone, using the right direction and NextExpression.
      /// </summary>
      protected override bool RightArrowNone()
      {
         if ( ActiveContent is PositionedContent posContext )
         {
            if ( ExprContent != null )
            {
               SymExpression expr = GetRightLeftExpr( ExprContent, KeyDirection.Right );
               if ( expr != null )
               {
                  ExprContent.SetHighlightSubExpr( expr );
                  return true;
               }
               if ( ExprContent.HighlightExpression != ExprContent.SubExpr )
               {
                  return false;
               }
            }
            PositionedPaintObj obj = docContent.NextExpression( posContext.PositionedObject );
            if ( obj != null )
            {
               PositionedContent posContext2 = docContent.GetPositionedContent( obj );
               if ( posContext2 != null )
               {
                  ClearHighlight();
                  posContext2.SetHighlight();
               }
               return true;
            }
         }
         return false;
      }
      /// <summary>
      /// Ctrl arrows behave like the plain arrows. Vertical Ctrl and Shift arrows go to the
      /// document content.
      /// </summary>
      protected override bool RightArrowCtrl()
      {
         return RightArrowNone();
      }
      protected override bool LeftArrowCtrl()
      {
         return LeftArrowNone();
      }
      protected override bool UpArrowCtrl()
      {
         return docContent.UpArrowCtrl();
      }
      protected override bool DownArrowCtrl()
      {
         return docContent.DownArrowCtrl();
      }
      protected override bool DownArrowShift()
      {
         return docContent.DownArrowShift();
      }
      protected override bool UpArrowShift()
      {
         return docContent.UpArrowShift();
      }
      /// <summary>
      /// The sibling selection runs only when the shift-arrow command does nothing, because ||
      /// short-circuits.
      /// </summary>
      protected override bool RightArrowShift()
      {
         return ExecuteShiftArrowFunction( NamesCommands.ShiftRightArrow ) || RightArrowShiftPositioner();
      }
      /// <summary>
      /// Grows or shrinks a selection to the next sibling in the parent ExpressionContainer. It
      /// needs a DocumentModuleContent and returns false at the last sibling; for example, index 2
      /// of 3 becomes 3, which is not less than Count.
      /// </summary>
      private bool RightArrowShiftPositioner()
      {
         if ( docContent.ActiveContent is PositionedContent posContext )
         {
            if ( docContent is DocumentModuleContent modContext )
            {
               if ( posContext.PositionedObject.ParentObj is ExpressionContainer expr )
               {
                  posContext.SetHighlightMultiple();
                  int index = expr.IndexOf( posContext.PositionedObject );
                  index++;
                  if ( index < expr.Count )
                  {
                     PositionedPaintObj newObj = expr[ index ];
                     PositionedContent newPos = modContext.GetPositionedContent( newObj );
                     // An already highlighted neighbour means the selection is shrinking. The
                     // current object is cleared and the caret goes on the neighbour's first mark.
                     // Otherwise the caret goes on the end mark and the selection grows.
                     if ( newObj.IsHighlighted() )
                     {
                        posContext.ClearHighlight();
                        newPos.SetHighlightMultiple( MarkType.Caret );
                     }
                     else
                     {
                        newPos.SetHighlightMultiple( endmark: MarkType.Caret );
                     }
                     return true;
                  }
               }
            }
         }
         return false;
      }
      protected override bool LeftArrowShift()
      {
         return ExecuteShiftArrowFunction( NamesCommands.ShiftLeftArrow ) || LeftArrowShiftPositioner();
      }
      /// <summary>
      /// Leftward counterpart of the sibling selection. Index 0 gives -1 and returns false, and the
      /// caret mark roles are reversed.
      /// </summary>
      private bool LeftArrowShiftPositioner()
      {
         if ( docContent.ActiveContent is PositionedContent posContext )
         {
            if ( docContent is DocumentModuleContent modContext )
            {
               if ( posContext.PositionedObject.ParentObj is ExpressionContainer expr )
               {
                  int index = expr.IndexOf( posContext.PositionedObject );
                  index--;
                  if ( index >= 0 )
                  {
                     PositionedPaintObj newObj = expr[ index ];
                     PositionedContent newPos = modContext.GetPositionedContent( newObj );
                     if ( newObj.IsHighlighted() )
                     {
                        posContext.ClearHighlight();
                        newPos.SetHighlightMultiple( endmark: MarkType.Caret );
                     }
                     else
                     {
                        newPos.SetHighlightMultiple( MarkType.Caret );
                     }
                     return true;
                  }
               }
            }
         }
         return false;
      }
      /// <summary>
      /// After the base, a lone highlighted empty box takes the character as name text. Otherwise
      /// the gesture is mapped to a command, and it is marked handled only when that command is
      /// processed.
      /// </summary>
      public override void TextInput( ProcessCharGesture processGesture )
      {
         base.TextInput( processGesture );
         if ( !processGesture.Handled )
         {
            if ( ( docContent.GetHighlightedItems().Count() == 1 ) && ExprContent != null && SymExpression.IsEmptyBox( ExprContent.SubExpr ) == true )
            {
               TextInputNameMode( processGesture, true );
               processGesture.Handled = true;
            }
            else
            {
               SymCommand command = DataProvider.GetCommand( processGesture.Gesture );
               if ( ProcessSymCommand( command ) )
               {
                  processGesture.Handled = true;
               }
            }
         }
      }
      /// <summary>
      /// Double-clicking a name-capable sub-expression of this content enters Name mode. For an
      /// undefined name it also opens variable autocomplete. Every other double-click goes to the
      /// base.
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
}
