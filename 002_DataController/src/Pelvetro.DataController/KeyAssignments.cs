/*
 * Defines the application's keyboard gestures as shared WPF KeyGesture fields and keeps a private
 * list of the ones taken by the default key assignment. The list wraps a subset of the fields in
 * PelvetroKeyGesture objects. Contains asks each entry whether it Matches a given gesture, so a
 * caller can test a candidate shortcut against the default assignment. The fields are created once
 * during static initialisation and never reassigned. Fields left out of the list, such as
 * gestureCtrlC, gestureEscape or gestureShiftF10, are never reported by Contains.
 */
using Pelvetro.VisualDisplay;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;

namespace Pelvetro.DataController
{
  public static class KeyAssignments
  {
    #region Const Key Gestures
    /// <summary>
    /// Every letter key here carries Alt or Control. WPF's KeyGesture rejects a bare letter at
    /// construction, and that would break the static initialisation of the whole class, so any new
    /// letter gesture needs a modifier.
    /// </summary>
    public readonly static KeyGesture gestureAltA = new(Key.A, ModifierKeys.Alt);
    public readonly static KeyGesture gestureAltN = new(Key.N, ModifierKeys.Alt);
    public readonly static KeyGesture gestureAltP = new(Key.P, ModifierKeys.Alt);
    public readonly static KeyGesture gestureAltR = new(Key.R, ModifierKeys.Alt);

    public readonly static KeyGesture gestureCtrlC = new(Key.C, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlD = new(Key.D, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlF = new(Key.F, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlH = new(Key.H, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlL = new(Key.L, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlN = new(Key.N, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlO = new(Key.O, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlP = new(Key.P, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlS = new(Key.S, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlV = new(Key.V, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlX = new(Key.X, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlY = new(Key.Y, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlZ = new(Key.Z, ModifierKeys.Control);

    /// <summary>
    /// Unmodified and modified forms of one key are separate gestures: gestureDelete and
    /// gestureCtrlDelete are distinct fields, and neither is in the list that Contains searches.
    /// </summary>
    public readonly static KeyGesture gestureBackspace = new(Key.Back);
    public readonly static KeyGesture gestureEscape = new(Key.Escape);
    public readonly static KeyGesture gestureDelete = new(Key.Delete);
    public readonly static KeyGesture gestureCtrlDelete = new(Key.Delete, ModifierKeys.Control);
    public readonly static KeyGesture gestureEnter = new(Key.Enter);
    public readonly static KeyGesture gestureShiftEnter = new(Key.Enter, ModifierKeys.Shift);

    public readonly static KeyGesture gestureInsert = new(Key.Insert);
    public readonly static KeyGesture gestureCtrlInsert = new(Key.Insert, ModifierKeys.Control);
    public readonly static KeyGesture gestureAltInsert = new(Key.Insert, ModifierKeys.Alt);

    /// <summary>
    /// Of the plain function keys, only F1, F5, F6, F8, F9, F11 and F12 are in the reserved list;
    /// F2, F3, F4, F7 and F10 are defined but free there.
    /// </summary>
    public readonly static KeyGesture gestureF1 = new(Key.F1);
    public readonly static KeyGesture gestureF2 = new(Key.F2);
    public readonly static KeyGesture gestureF3 = new(Key.F3);
    public readonly static KeyGesture gestureF4 = new(Key.F4);
    public readonly static KeyGesture gestureF5 = new(Key.F5);
    public readonly static KeyGesture gestureF6 = new(Key.F6);
    public readonly static KeyGesture gestureF7 = new(Key.F7);
    public readonly static KeyGesture gestureF8 = new(Key.F8);
    public readonly static KeyGesture gestureF9 = new(Key.F9);
    public readonly static KeyGesture gestureF10 = new(Key.F10);
    public readonly static KeyGesture gestureF11 = new(Key.F11);
    public readonly static KeyGesture gestureF12 = new(Key.F12);

    /// <summary>
    /// Shift-modified function keys run only up to F10. Shift+F1 through Shift+F7 are reserved,
    /// while Shift+F8 to Shift+F10 are not.
    /// </summary>
    public readonly static KeyGesture gestureShiftF1 = new(Key.F1, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF2 = new(Key.F2, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF3 = new(Key.F3, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF4 = new(Key.F4, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF5 = new(Key.F5, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF6 = new(Key.F6, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF7 = new(Key.F7, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF8 = new(Key.F8, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF9 = new(Key.F9, ModifierKeys.Shift);
    public readonly static KeyGesture gestureShiftF10 = new(Key.F10, ModifierKeys.Shift);

    /// <summary>
    /// Only some Alt and Control function-key combinations exist as fields; of these, only Ctrl+F5,
    /// Ctrl+F6 and Alt+F5 are in the reserved list.
    /// </summary>
    public readonly static KeyGesture gestureAltF5 = new(Key.F5, ModifierKeys.Alt);
    public readonly static KeyGesture gestureAltF6 = new(Key.F6, ModifierKeys.Alt);
    public readonly static KeyGesture gestureAltF7 = new(Key.F7, ModifierKeys.Alt);
    public readonly static KeyGesture gestureAltF10 = new(Key.F10, ModifierKeys.Alt);
    public readonly static KeyGesture gestureCtrlF5 = new(Key.F5, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlF6 = new(Key.F6, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlF7 = new(Key.F7, ModifierKeys.Control);
    public readonly static KeyGesture gestureCtrlF12 = new(Key.F12, ModifierKeys.Control);
    // shift-F10 is to be used as a keyboard short cut for the context menu
    #endregion
    #region the keyassignments
    private static readonly List<PelvetroGesture> usedKeys = new(28)
    {
      new PelvetroKeyGesture(gestureAltA),
      new PelvetroKeyGesture(gestureAltN),
      new PelvetroKeyGesture(gestureAltP),

      new PelvetroKeyGesture(gestureCtrlF),
      new PelvetroKeyGesture(gestureCtrlH),
      new PelvetroKeyGesture(gestureCtrlN),
      new PelvetroKeyGesture(gestureCtrlO),
      new PelvetroKeyGesture(gestureCtrlP),
      new PelvetroKeyGesture(gestureCtrlS),
      new PelvetroKeyGesture(gestureCtrlY),
      new PelvetroKeyGesture(gestureCtrlZ),
      new PelvetroKeyGesture(gestureF1),
      new PelvetroKeyGesture(gestureF5),
      new PelvetroKeyGesture(gestureF6),
      new PelvetroKeyGesture(gestureF8),
      new PelvetroKeyGesture(gestureF9),
      new PelvetroKeyGesture(gestureF11),
      new PelvetroKeyGesture(gestureF12),
      new PelvetroKeyGesture(gestureShiftF1),
      new PelvetroKeyGesture(gestureShiftF2),
      new PelvetroKeyGesture(gestureShiftF3),
      new PelvetroKeyGesture(gestureShiftF4),
      new PelvetroKeyGesture(gestureShiftF5),
      new PelvetroKeyGesture(gestureShiftF6),
      new PelvetroKeyGesture(gestureShiftF7),
      new PelvetroKeyGesture(gestureCtrlF5),
      new PelvetroKeyGesture(gestureCtrlF6),
      new PelvetroKeyGesture(gestureAltF5),
      //Add any new keyboard gestures used by the default key assignment.
    };

    /// <summary>
    /// Returns true when any of the 28 entries in usedKeys matches nxtGesture, as decided by each
    /// entry's Matches. The list's initial capacity of 28 equals its current entry count, so an
    /// added entry just makes the list grow.
    /// </summary>
    public static bool Contains(PelvetroGesture nxtGesture)
    {
      // FirstOrDefault stops at the first matching entry and yields null only when none match,
      // because every entry is a newly created object. The null test therefore acts like Any, and
      // list order affects how far the search runs but not the result.
      return usedKeys.FirstOrDefault(g => g.Matches(nxtGesture)) != null;
    }

    #endregion
  }
}
