/*
 * Defines a fixed set of WPF key gestures as shared static fields and keeps a subset of them, each
 * wrapped in a PelvetroKeyGesture, in a private list. The static constructor builds every gesture
 * first and the list second. Contains tests an incoming gesture only against that list. A gesture
 * that exists as a field here but was left out of the list therefore reports false.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.DataController
{
    /// <summary>
    /// All members are static and are set up once by the static constructor before the class is
    /// first used, so every caller shares the same KeyGesture instances.
    /// </summary>
    public static class KeyAssignments
    {
        /// <summary>
        /// These fields are read-only after the static constructor finishes. Their names give the
        /// modifier and then the key, for example gestureCtrlF5 is Control plus F5.
        /// </summary>
        public static readonly KeyGesture gestureAltA;
        public static readonly KeyGesture gestureAltN;
        public static readonly KeyGesture gestureAltP;
        public static readonly KeyGesture gestureCtrlC;
        public static readonly KeyGesture gestureCtrlD;
        public static readonly KeyGesture gestureCtrlF;
        public static readonly KeyGesture gestureCtrlH;
        public static readonly KeyGesture gestureCtrlN;
        public static readonly KeyGesture gestureCtrlO;
        public static readonly KeyGesture gestureCtrlP;
        public static readonly KeyGesture gestureCtrlS;
        public static readonly KeyGesture gestureCtrlV;
        public static readonly KeyGesture gestureCtrlX;
        public static readonly KeyGesture gestureCtrlY;
        /// <summary>
        /// Ctrl+C, Ctrl+D, Ctrl+V and Ctrl+X are defined as fields but are not added to usedKeys,
        /// so Contains returns false for them.
        /// </summary>
        public static readonly KeyGesture gestureCtrlZ;
        /// <summary>
        /// This editing group is defined but none of it is in usedKeys: Backspace, Escape, Delete,
        /// Ctrl+Delete, Enter, Shift+Enter and the three Insert gestures.
        /// </summary>
        public static readonly KeyGesture gestureBackspace;
        public static readonly KeyGesture gestureEscape;
        public static readonly KeyGesture gestureDelete;
        public static readonly KeyGesture gestureCtrlDelete;
        public static readonly KeyGesture gestureEnter;
        public static readonly KeyGesture gestureShiftEnter;
        public static readonly KeyGesture gestureInsert;
        public static readonly KeyGesture gestureCtrlInsert;
        public static readonly KeyGesture gestureAltInsert;
        /// <summary>
        /// Of the plain function keys, F2, F3, F4, F7 and F10 are not in usedKeys.
        /// </summary>
        public static readonly KeyGesture gestureF1;
        public static readonly KeyGesture gestureF2;
        public static readonly KeyGesture gestureF3;
        public static readonly KeyGesture gestureF4;
        public static readonly KeyGesture gestureF5;
        public static readonly KeyGesture gestureF6;
        public static readonly KeyGesture gestureF7;
        public static readonly KeyGesture gestureF8;
        public static readonly KeyGesture gestureF9;
        public static readonly KeyGesture gestureF10;
        public static readonly KeyGesture gestureF11;
        public static readonly KeyGesture gestureF12;
        public static readonly KeyGesture gestureShiftF1;
        public static readonly KeyGesture gestureShiftF2;
        public static readonly KeyGesture gestureShiftF3;
        public static readonly KeyGesture gestureShiftF4;
        public static readonly KeyGesture gestureShiftF5;
        public static readonly KeyGesture gestureShiftF6;
        public static readonly KeyGesture gestureShiftF7;
        /// <summary>
        /// Shift+F8 and Shift+F9 are defined but not listed in usedKeys, unlike Shift+F1 through
        /// Shift+F7.
        /// </summary>
        public static readonly KeyGesture gestureShiftF8;
        public static readonly KeyGesture gestureShiftF9;
        /// <summary>
        /// Of the Alt function-key gestures, only Alt+F5 is listed in usedKeys.
        /// </summary>
        public static readonly KeyGesture gestureAltF5;
        public static readonly KeyGesture gestureAltF6;
        public static readonly KeyGesture gestureAltF10;
        /// <summary>
        /// Of the Control function-key gestures, only Ctrl+F5 and Ctrl+F6 are listed in usedKeys.
        /// </summary>
        public static readonly KeyGesture gestureCtrlF5;
        public static readonly KeyGesture gestureCtrlF6;
        public static readonly KeyGesture gestureCtrlF7;
        public static readonly KeyGesture gestureCtrlF12;

        /// <summary>
        /// Contains consults only this list. It holds 28 entries, and each wraps one of the
        /// KeyGesture fields above.
        /// </summary>
        private static readonly List<PelvetroGesture> usedKeys;

        /// <summary>
        /// The static constructor runs once, before the first access to any member. The assignments
        /// below must precede the list construction because the list reads these fields.
        /// </summary>
        static KeyAssignments()
        {
            // Keys handled by the MathContainer
            // Alt - A ... N ... P
            // Ctrl - F, H, N, O, P, S, X, Z, C, V, Y
            // F1, F5, F6, F8, F9, F11, F12
            // Shift + F1, F2, F3, F4, F5, F6, F7
            gestureAltA = new KeyGesture(Key.A, ModifierKeys.Alt);
            gestureAltN = new KeyGesture(Key.N, ModifierKeys.Alt);
            gestureAltP = new KeyGesture(Key.P, ModifierKeys.Alt);
            gestureCtrlC = new KeyGesture(Key.C, ModifierKeys.Control);
            gestureCtrlD = new KeyGesture(Key.D, ModifierKeys.Control);
            gestureCtrlF = new KeyGesture(Key.F, ModifierKeys.Control);
            gestureCtrlH = new KeyGesture(Key.H, ModifierKeys.Control);
            gestureCtrlN = new KeyGesture(Key.N, ModifierKeys.Control);
            gestureCtrlO = new KeyGesture(Key.O, ModifierKeys.Control);
            gestureCtrlP = new KeyGesture(Key.P, ModifierKeys.Control);
            gestureCtrlS = new KeyGesture(Key.S, ModifierKeys.Control);
            gestureCtrlV = new KeyGesture(Key.V, ModifierKeys.Control);
            gestureCtrlX = new KeyGesture(Key.X, ModifierKeys.Control);
            gestureCtrlY = new KeyGesture(Key.Y, ModifierKeys.Control);
            gestureCtrlZ = new KeyGesture(Key.Z, ModifierKeys.Control);

            // The gestures from here on pair a key with ModifierKeys.None or a single modifier.
            gestureBackspace = new KeyGesture(Key.Back, ModifierKeys.None);
            gestureEscape = new KeyGesture(Key.Escape, ModifierKeys.None);
            gestureDelete = new KeyGesture(Key.Delete, ModifierKeys.None);
            gestureCtrlDelete = new KeyGesture(Key.Delete, ModifierKeys.Control);
            gestureEnter = new KeyGesture(Key.Return, ModifierKeys.None);
            gestureShiftEnter = new KeyGesture(Key.Return, ModifierKeys.Shift);
            gestureInsert = new KeyGesture(Key.Insert, ModifierKeys.None);
            gestureCtrlInsert = new KeyGesture(Key.Insert, ModifierKeys.Control);
            gestureAltInsert = new KeyGesture(Key.Insert, ModifierKeys.Alt);

            gestureF1 = new KeyGesture(Key.F1, ModifierKeys.None);
            gestureF2 = new KeyGesture(Key.F2, ModifierKeys.None);
            gestureF3 = new KeyGesture(Key.F3, ModifierKeys.None);
            gestureF4 = new KeyGesture(Key.F4, ModifierKeys.None);
            gestureF5 = new KeyGesture(Key.F5, ModifierKeys.None);
            gestureF6 = new KeyGesture(Key.F6, ModifierKeys.None);
            gestureF7 = new KeyGesture(Key.F7, ModifierKeys.None);
            gestureF8 = new KeyGesture(Key.F8, ModifierKeys.None);
            gestureF9 = new KeyGesture(Key.F9, ModifierKeys.None);
            gestureF10 = new KeyGesture(Key.F10, ModifierKeys.None);
            gestureF11 = new KeyGesture(Key.F11, ModifierKeys.None);
            gestureF12 = new KeyGesture(Key.F12, ModifierKeys.None);


            gestureShiftF1 = new KeyGesture(Key.F1, ModifierKeys.Shift);
            gestureShiftF2 = new KeyGesture(Key.F2, ModifierKeys.Shift);
            gestureShiftF3 = new KeyGesture(Key.F3, ModifierKeys.Shift);
            gestureShiftF4 = new KeyGesture(Key.F4, ModifierKeys.Shift);
            gestureShiftF5 = new KeyGesture(Key.F5, ModifierKeys.Shift);
            gestureShiftF6 = new KeyGesture(Key.F6, ModifierKeys.Shift);
            gestureShiftF7 = new KeyGesture(Key.F7, ModifierKeys.Shift);
            gestureShiftF8 = new KeyGesture(Key.F8, ModifierKeys.Shift);
            gestureShiftF9 = new KeyGesture(Key.F9, ModifierKeys.Shift);

            gestureAltF5 = new KeyGesture(Key.F5, ModifierKeys.Alt);
            gestureAltF6 = new KeyGesture(Key.F6, ModifierKeys.Alt);
            gestureAltF10 = new KeyGesture(Key.F10, ModifierKeys.Alt);

            gestureCtrlF5 = new KeyGesture(Key.F5, ModifierKeys.Control);
            gestureCtrlF6 = new KeyGesture(Key.F6, ModifierKeys.Control);
            gestureCtrlF7 = new KeyGesture(Key.F7, ModifierKeys.Control);
            gestureCtrlF12 = new KeyGesture(Key.F12, ModifierKeys.Control);

            // The list is built last. If it were built earlier, each PelvetroKeyGesture would wrap
            // a field that has not yet been assigned and is therefore null. Changing which
            // shortcuts Contains reports means editing this list, not the fields.
            usedKeys = new List<PelvetroGesture>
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

                new PelvetroKeyGesture(gestureAltF5)
            };
        }

        /// <summary>
        /// Contains returns true when any listed gesture's Matches accepts nxtGesture. Entries are
        /// tried in list order and the search stops at the first match. The comparison rule lives
        /// in Matches, not here.
        /// </summary>
        public static bool Contains(PelvetroGesture nxtGesture)
        {
            return (usedKeys.FirstOrDefault(g => g.Matches(nxtGesture)) != null);
        }
    }
}
