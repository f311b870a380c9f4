/*
 * Holds one shared expression context menu and, through Update, shows only the link items that fit
 * the current cursor and highlighted expression.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Pelvetro.WPF;

public class ExpressionContextMenu: SymContextMenu
{
   public static ExpressionContextMenu Menu = new ExpressionContextMenu();

   protected override void Setup()
   {
      base.Setup();
   }

   internal void Update(MathExpressionContent expr)
   {
      // All link items start collapsed so none linger from a previous opening.
      openLink.Visibility = Visibility.Collapsed;
      editLink.Visibility = Visibility.Collapsed;
      removeLink.Visibility = Visibility.Collapsed;
      createLink.Visibility = Visibility.Collapsed;
      linkSeparator.Visibility = Visibility.Collapsed;

      // With the hand override cursor, expr is ignored and create stays hidden.
      if (Mouse.OverrideCursor == Cursors.Hand)
      {
         openLink.Visibility = Visibility.Visible;
         editLink.Visibility = Visibility.Visible;
         removeLink.Visibility = Visibility.Visible;
         linkSeparator.Visibility = Visibility.Visible;
      }
      else if (expr != null)
      {
         var textProp = expr.HighlightExpression.MathExpr.FindHighlightProperty();
         // A null expr or a non-text highlight leaves every link item hidden.
         if (textProp != null && textProp.NameID == Pelvetro.Engine.NamesText.Text)
         {
            createLink.Visibility = Visibility.Visible;
            linkSeparator.Visibility = Visibility.Visible;
         }
      }
   }
}
