/*
 * Shared helpers for keyboard steps. They turn name expressions into WPF Key and ModifierKeys
 * values, and turn a key chord into text for input.
 */
using System;
using System.Windows.Input;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public abstract class UITestKeyBase : UITestStep
    {
        public UITestKeyBase(MathInfo expr) : base(expr)
        {
        }

        /// <summary>
        /// Compares the argument's registered name with each Key enum name, so a name Tab gives
        /// Key.Tab. A name that matches nothing gives Key.None.
        /// </summary>
        protected static Key GetKey(MathInfo keyExpr)
        {
            var keyString = MathCommon.NameList.GetName(keyExpr.NameID);
            foreach (Key key in Enum.GetValues(typeof(Key)))
            {
                if (keyString == key.ToString())
                    return key;
            }
            return Key.None;
        }

        /// <summary>
        /// Public because UITestMouseClick also reads its modifier with it. Only single enum names
        /// match, and an unmatched name gives ModifierKeys.None.
        /// </summary>
        public static ModifierKeys GetModifierKey(MathInfo modifierExpr)
        {
            var modifierString = MathCommon.NameList.GetName(modifierExpr.NameID);
            foreach (ModifierKeys key in Enum.GetValues(typeof(ModifierKeys)))
            {
                if (modifierString == key.ToString())
                    return key;
            }
            return ModifierKeys.None;
        }

        /// <summary>
        /// Only an unmodified Enter produces text, a newline. Every other combination returns an
        /// empty string, which UITestTextInput treats as invalid.
        /// </summary>
        protected static string GetTextFromKey(Key key, ModifierKeys modifiers)
        {
            if (modifiers == ModifierKeys.None && key == Key.Enter)
                return "\n";
            return string.Empty;
        }
    }
}
