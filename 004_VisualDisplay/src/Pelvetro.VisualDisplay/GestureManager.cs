/*
 * Builds, once per process, the fixed catalogue of gestures that a shortcut may be assigned to,
 * and hands callers a copy of it. The static constructor creates the list and the None gesture,
 * then fills the list in a set order: None, single characters, Control and Alt letter and digit
 * keys, comma and period chords, editing keys, function keys, navigation keys, and last the
 * modified left clicks. The list lives in a private static field, and ToList is the only way to
 * read it. ToList returns the entries in the order they were added.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;


namespace Pelvetro.VisualDisplay
{

  public static class GestureManager
  {

    /// <summary>
    /// Filled only during static construction; entries keep insertion order, and nothing here
    /// removes duplicates.
    /// </summary>
    private static readonly List<PelvetroGesture> shortcutList;
    /// <summary>
    /// Gesture for Key.None with no modifiers; its display string is "None", and it is also the
    /// first entry in the list.
    /// </summary>
    public static PelvetroGesture None;

    /// <summary>
    /// The order matters: the list must exist before anything is added, and None must be assigned
    /// before PopulateShortcutList, whose first Add stores it; otherwise the list would hold a null
    /// entry or the Add would throw.
    /// </summary>
    static GestureManager()
    {
      shortcutList = new List<PelvetroGesture>();
      None = new PelvetroKeyGesture(Key.None, ModifierKeys.None);
      PopulateShortcutList();
    }

    /// <summary>
    /// LINQ builds a new List, so callers can reorder or remove items without touching the
    /// catalogue; the gesture objects are the same instances, so changing one (for example with
    /// UpdateModifiers) changes the shared entry.
    /// </summary>
    public static List<PelvetroGesture> ToList()
    {
      return shortcutList.ToList();
    }

    private static void PopulateShortcutList()
    {
      shortcutList.Add(None);
      // Add Characters as gestures
      char[] specialCharacters = { '`', '-', '=', '[', ']', '\\', ';', '\'', ',', '.', '/',
        '~', '!', '@', '#', '$', '%', '^', '&', '*', '(', ')', '_', '+', '{', '}', '|', ':', '\"', '<', '>', '?' };

      // Lowercase and uppercase letters are separate entries because PelvetroCharGesture compares
      // characters case-sensitively, so 'a' and 'A' never match each other.
      string alpha = "abcdefghijklmnopqrstuvwxyz";
      for (int i = 0; i < alpha.Length; i++)
        shortcutList.Add(new PelvetroCharGesture(alpha[i]));

      alpha = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
      for (int i = 0; i < alpha.Length; i++)
        shortcutList.Add(new PelvetroCharGesture(alpha[i]));

      string numeric = "0123456789";
      for (int i = 0; i < numeric.Length; i++)
        shortcutList.Add(new PelvetroCharGesture(numeric[i]));

      foreach (char c in specialCharacters)
        shortcutList.Add(new PelvetroCharGesture(c));

      // Ctrl+A..Ctrl+Z and then Alt+A..Alt+Z are added as key gestures rather than char gestures,
      // so they can carry modifiers.
      AddShortcutKeys(ModifierKeys.Control);
      AddShortcutKeys(ModifierKeys.Alt);

      AddNumericKeys(ModifierKeys.Control);
      AddNumericKeys(ModifierKeys.Alt);

      // Comma and period are added by hand because their keys lie outside the consecutive A–Z and
      // D0–D9 ranges the loops walk.
      shortcutList.Add(new PelvetroKeyGesture(Key.OemComma, ModifierKeys.Control));
      shortcutList.Add(new PelvetroKeyGesture(Key.OemComma, ModifierKeys.Alt));

      shortcutList.Add(new PelvetroKeyGesture(Key.OemPeriod, ModifierKeys.Control));
      shortcutList.Add(new PelvetroKeyGesture(Key.OemPeriod, ModifierKeys.Alt));

      // Editing and function keys get four variants each (none, Shift, Control, Alt), while the
      // movement keys below get only Alt and Control.
      AddExtraKeys(ModifierKeys.None);
      AddExtraKeys(ModifierKeys.Shift);
      AddExtraKeys(ModifierKeys.Control);
      AddExtraKeys(ModifierKeys.Alt);

      AddFKeys(ModifierKeys.None);
      AddFKeys(ModifierKeys.Shift);
      AddFKeys(ModifierKeys.Control);
      AddFKeys(ModifierKeys.Alt);

      AddMoveKeys(ModifierKeys.Alt);
      AddMoveKeys(ModifierKeys.Control);

      AddMouseClicks();
    }

    private static void AddFKeys(ModifierKeys modifiers)
    {
      shortcutList.Add(new PelvetroKeyGesture(Key.F1, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F2, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F3, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F4, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F5, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F6, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F7, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F8, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F9, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F10, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F11, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.F12, modifiers));
    }

    private static void AddExtraKeys(ModifierKeys modifiers)
    {
      shortcutList.Add(new PelvetroKeyGesture(Key.Insert, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Delete, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Back, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Enter, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Space, modifiers));
    }

    private static void AddMoveKeys(ModifierKeys modifiers)
    {
      shortcutList.Add(new PelvetroKeyGesture(Key.Left, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Right, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Up, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Down, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.Home, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.End, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.PageUp, modifiers));
      shortcutList.Add(new PelvetroKeyGesture(Key.PageDown, modifiers));
    }

    private static void AddShortcutKeys(ModifierKeys mdk)
    {
      // Relies on Key.A through Key.Z being consecutive enum values: i = 2 gives Key.A + 2 =
      // Key.C, and i = 25 gives Key.Z.
      for (int i = 0; i < 26; i++)
      {
        PelvetroKeyGesture newKey = new ((Key)((int)Key.A + i), mdk);
        shortcutList.Add(newKey);
      }
    }

    private static void AddNumericKeys(ModifierKeys modifierKeys)
    {
      // Same arithmetic over the top-row digit keys: i = 0 gives Key.D0 and i = 9 gives Key.D9;
      // keypad keys are not included.
      for (int i = 0; i < 10; i++)
      {
        PelvetroKeyGesture newKey = new ((Key)((int)Key.D0 + i), modifierKeys);
        shortcutList.Add(newKey);
      }
    }

    /// <summary>
    /// Eight single left clicks, each with a different modifier set; a plain click with no
    /// modifiers is not added.
    /// </summary>
    private static void AddMouseClicks()
    {
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Alt));
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Windows));
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Control
        | ModifierKeys.Shift));
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Alt
        | ModifierKeys.Shift));
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Shift
        | ModifierKeys.Windows));
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Alt
        | ModifierKeys.Control));
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Control
        | ModifierKeys.Windows));
      shortcutList.Add(new PelvetroMouseGesture(1, ClickButton.Left, ModifierKeys.Alt
        | ModifierKeys.Windows));
    }
  }


}
