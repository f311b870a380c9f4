/*
 * Builds a fixed catalogue of gestures once, in the static constructor. The catalogue holds a None
 * entry, single-character gestures, key gestures with several modifier sets and modified left
 * clicks. Entries appear in the order of the calls in PopulateShortcutList. ToList hands out a new
 * list each time, so callers cannot add to or remove from the shared catalogue.
 */
using System.Windows.Input;
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Core;

namespace Zenlavik.VisualDisplay
{
   public static class GestureManager
   {
      /// <summary>
      /// Filled only by the static constructor; nothing here removes or reorders entries.
      /// </summary>
      private static readonly List<SymGesture> shortcutList = new List<SymGesture>();
      public static SymGesture None;

      static GestureManager()
      {
         // None must exist before PopulateShortcutList runs, because its first step adds None to
         // the list.
         None = new SymKeyGesture(Key.None, ModifierKeys.None);
         PopulateShortcutList();
      }

      public static List<SymGesture> ToList()
      {
         // Copies the list; the copy refers to the same gesture objects as the catalogue.
         return shortcutList.ToList();
      }

      /// <summary>
      /// Adds 1 None entry, 94 characters (26 lower, 26 upper, 10 digits, 32 punctuation), 52
      /// Ctrl/Alt letters, 20 Ctrl/Alt digits, 4 comma/period keys, 20 extra keys, 48 function
      /// keys, 16 movement keys and 8 clicks, 263 entries in all.
      /// </summary>
      private static void PopulateShortcutList()
      {
         shortcutList.Add(None);

         // Add all allowable characters
         char[] specKeys = new char[]{ '`', '-', '=', '[', ']', '\\', ';', '\'', ',', '.', '/', '~', '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '+', '{', '}', '|', ':', '"', '<', '>', '?' };
         string strKeys = "abcdefghijklmnopqrstuvwxyz";

         // Add lowercase alphabet characters.
         for (int i = 0; i < strKeys.Length; i++)
         {
            char ch = strKeys[i];
            // Character gestures carry no modifiers, so "a" and "A" are separate entries rather
            // than one key with Shift.
            shortcutList.Add(new SymCharGesture(ch));
         }

         // Add uppercase alphabet characters.
         strKeys = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
         for (int i = 0; i < strKeys.Length; i++)
         {
            char ch = strKeys[i];
            shortcutList.Add(new SymCharGesture(ch));
         }

         // Add numbers
         strKeys = "0123456789";
         for (int i = 0; i < strKeys.Length; i++)
         {
            char ch = strKeys[i];
            shortcutList.Add(new SymCharGesture(ch));
         }

         // Add special characters.
         foreach (char ch in specKeys)
            shortcutList.Add(new SymCharGesture(ch));

         AddShortcutKeys(ModifierKeys.Control);
         AddShortcutKeys(ModifierKeys.Alt);
         AddNumericKeys(ModifierKeys.Control);
         AddNumericKeys(ModifierKeys.Alt);

         // Comma and period are added as keys only with Control and Alt; unmodified they exist
         // only as the character gestures above.
         shortcutList.Add(new SymKeyGesture(Key.OemComma, ModifierKeys.Control));
         shortcutList.Add(new SymKeyGesture(Key.OemComma, ModifierKeys.Alt));
         shortcutList.Add(new SymKeyGesture(Key.OemPeriod, ModifierKeys.Control));
         shortcutList.Add(new SymKeyGesture(Key.OemPeriod, ModifierKeys.Alt));

         // Space, Return and the other extra keys get all four single-modifier variants, including
         // no modifier at all.
         AddExtraKeys(ModifierKeys.None);
         AddExtraKeys(ModifierKeys.Shift);
         AddExtraKeys(ModifierKeys.Control);
         AddExtraKeys(ModifierKeys.Alt);

         AddFKeys(ModifierKeys.None);
         AddFKeys(ModifierKeys.Shift);
         AddFKeys(ModifierKeys.Control);
         AddFKeys(ModifierKeys.Alt);

         // Movement keys are offered only with Alt or Control, never bare or with Shift.
         AddMoveKeys(ModifierKeys.Alt);
         AddMoveKeys(ModifierKeys.Control);

         AddMouseClicks();
      }

      private static void AddMouseClicks()
      {
         // Always a single left click; the eight modifier sets leave out a plain click and a click
         // with Shift or Control alone.
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Alt));
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Windows));
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Control | ModifierKeys.Shift));
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Alt | ModifierKeys.Shift));
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Shift | ModifierKeys.Windows));
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Alt | ModifierKeys.Control));
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Control | ModifierKeys.Windows));
         shortcutList.Add(new SymMouseGesture(1, ClickButton.Left, ModifierKeys.Alt | ModifierKeys.Windows));
      }

      private static void AddFKeys(ModifierKeys modifiers)
      {
         shortcutList.Add(new SymKeyGesture(Key.F1, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F2, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F3, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F4, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F5, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F6, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F7, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F8, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F9, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F10, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F11, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.F12, modifiers));
      }

      private static void AddExtraKeys(ModifierKeys modifiers)
      {
         shortcutList.Add(new SymKeyGesture(Key.Insert, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Delete, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Back, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Return, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Space, modifiers));
      }

      private static void AddMoveKeys(ModifierKeys modifiers)
      {
         shortcutList.Add(new SymKeyGesture(Key.Left, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Right, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Up, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Down, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.Home, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.End, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.PageUp, modifiers));
         shortcutList.Add(new SymKeyGesture(Key.PageDown, modifiers));
      }

      private static void AddShortcutKeys(ModifierKeys mdk)
      {
         // Relies on Key.A through Key.Z being consecutive in the WPF Key enum, so Key.A + i for i
         // from 0 to 25 walks A to Z.
         for (int i = 0; i < 26; i++)
         {
            SymKeyGesture key = new SymKeyGesture(Key.A + i, mdk);
            shortcutList.Add(key);
         }
      }

      private static void AddNumericKeys(ModifierKeys modifierKeys)
      {
         for (int i = 0; i < 10; i++)
         {
            // Key.D0 through Key.D9 are consecutive in the Key enum, giving the top-row digit keys
            // 0 to 9.
            SymKeyGesture key = new SymKeyGesture(Key.D0 + i, modifierKeys);
            shortcutList.Add(key);
         }
      }
   }
}
