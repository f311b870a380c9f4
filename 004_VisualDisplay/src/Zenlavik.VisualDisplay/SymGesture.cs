/*
 * Defines one abstract gesture type with three kinds: a single character, a key with modifiers and
 * a modified mouse click. Each kind can be saved to XML and read back from it. BuildGesture turns
 * a math expression that describes a shortcut into one of these kinds, trying a character first,
 * then a keystroke, then a bare key. Each subclass refreshes DisplayString through
 * SetDisplayString after its fields change. The Matches overloads compare only gestures of the
 * same kind, and the base versions answer false so that different kinds never match.
 */
using Zenlavik.Core;
using Zenlavik.Engine;
using System;
using System.Globalization;
using System.Windows.Input;
using System.Xml.Linq;

namespace Zenlavik.VisualDisplay
{
   /// <summary>
   /// Custom KeyGesture class for the ShortcutList InputBindings.
   /// The regular KeyGesture class doesn't have default constructors
   /// which makes it difficult to edit.
   /// </summary>
   public abstract class SymGesture : InputGesture, IXMLRegistered
   {
      /// <summary>
      /// Stays null until a subclass calls SetDisplayString, and ToString returns it as it is.
      /// </summary>
      public string DisplayString { get; protected set; }

      public SymGesture()
      {
      }

      protected abstract void SetDisplayString();

      public static SymGesture BuildGesture(MathOnlyObj shortcut)
      {
         // Each parser returns null when the shape does not fit, so ?? moves on to the next one.
         // Text "a" gives a character gesture, Keystroke(Control, Keystroke(Shift, K)) gives K
         // with Control and Shift, and a Keys-namespace name F5 gives F5 with no modifiers.
         return ParseCharacter(shortcut) ?? ParseKeystroke(shortcut) ?? ParseKey(shortcut);
      }

      private static SymGesture ParseCharacter(MathOnlyObj shortcut)
      {
         // Only a Text node with no parameters and exactly one character of text qualifies; longer
         // text falls through to the other parsers.
         if (shortcut.NameID == NamesText.Text && shortcut.ParameterCount == 0)
         {
            var text = shortcut.Properties.GetText();
            if (text != null && text.Length == 1)
            {
               return new SymCharGesture(text);
            }
         }

         return null;
      }

      /// <summary>
      /// Keystroke nodes nest: the first argument names the modifiers and the second is either
      /// another Keystroke or a bare key.
      /// </summary>
      private static SymKeyGesture ParseKeystroke(MathOnlyObj shortcut)
      {
         if (shortcut.NameID == NamesCore.Keystroke && shortcut.ParameterCount == 2)
         {
            var modifierExpr = shortcut.Parameter(1);
            var keyOrKeystrokeExpr = shortcut.Parameter(2);

            try
            {
               var modifierKeysConverter = new ModifierKeysConverter();
               var modifier = (ModifierKeys)modifierKeysConverter.ConvertFrom(modifierExpr.Name);
               var symKey = ParseKeystroke(keyOrKeystrokeExpr);
               if (symKey != null)
               {
                  // UpdateModifiers replaces the modifiers, so the outer modifier is ORed in here
                  // to keep those from the inner keystroke.
                  symKey.UpdateModifiers(modifier | symKey.Modifiers);
               }
               else
               {
                  symKey = ParseKey(keyOrKeystrokeExpr);
                  symKey?.UpdateModifiers(modifier);
               }

               return symKey;
            }
            catch
            {
            }
         }

         return null;
      }

      private static SymKeyGesture ParseKey(MathOnlyObj shortcut)
      {
         // Only argument-less names in the Keys namespace are tried; the name must parse as a Key
         // enum member, otherwise the exception is caught and null returned.
         if (shortcut.MemberNamespace == "Keys" && shortcut.ParameterCount == 0)
         {
            try
            {
               return new SymKeyGesture((Key)Enum.Parse(typeof(Key), shortcut.Name), ModifierKeys.None);
            }
            catch { }
         }

         return null;
      }

      #region IXMLRegistered functions

      public virtual void FromXml(XElement xml)
      {
         // A non-null result is an exception that is thrown when the element name differs from the
         // runtime type name, so XML can only be read back into the type that wrote it.
         var result = XMLHelper.ValidateElementName(xml.Name.ToString(), this.GetType().Name);
         if (result != null)
         {
            throw result;
         }
      }

      public virtual XElement ToXml()
      {
         // Subclasses add their own attributes to this element.
         return XMLHelper.BuildXElement(this.GetType());
      }

      #endregion IXMLRegistered functions

      /// <summary>
      /// Default answer, so comparing gestures of different kinds gives false.
      /// </summary>
      public virtual bool Matches(SymGesture gesture)
      {
         return false;
      }

      /// <summary>
      /// Only SymKeyGesture overrides this, so WPF key gestures never match characters or clicks.
      /// </summary>
      public virtual bool Matches(KeyGesture key)
      {
         return false;
      }

      public override string ToString()
      {
         return DisplayString;
      }
   }

   public class SymMouseGesture : SymGesture
   {
      public int ClickCount;
      public ClickButton Button;
      /// <summary>
      /// ClickCount, Button and Modifiers must all be equal for Matches to succeed.
      /// </summary>
      public ModifierKeys Modifiers;

      public SymMouseGesture()
      {
      }

      public SymMouseGesture(int clickCount, ClickButton button, ModifierKeys modifiers)
      {
         ClickCount = clickCount;
         Button = button;
         Modifiers = modifiers;

         SetDisplayString();
      }

      public SymMouseGesture(ClickInfo clickInfo)
      {
         ClickCount = clickInfo.ClickCount;
         Button = clickInfo.Button;
         Modifiers = clickInfo.Modifiers;
      }

      public override bool Matches(SymGesture gesture)
      {
         if (gesture is SymMouseGesture mouseGesture)
         {
            if (mouseGesture.Modifiers == Modifiers &&
               mouseGesture.ClickCount == ClickCount &&
               mouseGesture.Button == Button)
            {
               return true;
            }
         }

         return false;
      }

      /// <summary>
      /// Always false, so this gesture never fires through WPF input bindings; comparison happens
      /// only through Matches(SymGesture).
      /// </summary>
      public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
      {
         return false;
      }

      protected override void SetDisplayString()
      {
         DisplayString = ConvertToString(Modifiers);
      }

      /// <summary>
      /// Only the modifiers and the word Click are shown, so gestures that differ by button or
      /// click count share one display string. Control plus Shift gives the converter text, then
      /// "+Click"; an empty converter string leaves just "Click".
      /// </summary>
      public string ConvertToString(ModifierKeys modifiers)
      {
         CultureInfo ci = CultureInfo.CurrentCulture;

         string str = new ModifierKeysConverter().ConvertTo(null, ci, modifiers, typeof(string)) as string;

         if (str != string.Empty)
         {
            str += "+";
         }
         str += "Click";

         return str;
      }

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         // Handle ClickCount, it defaults to 1 if it's not in the XML.
         {
            var clickCountAtt = xml.Attribute("clickCount");
            // A missing or non-numeric clickCount falls back to 1; TryParse writes the field even
            // when it fails, so the reset is needed.
            if (clickCountAtt == null ||
               !Int32.TryParse(clickCountAtt.Value, out ClickCount))
            {
               ClickCount = 1;
            }
         }

         // Handle Button, it defaults to left if it's not in the XML.
         {
            var buttonAtt = xml.Attribute("button");
            // A button name that is not a ClickButton member makes Enum.Parse throw; only a
            // missing attribute gets the Left default.
            Button = buttonAtt != null ? (ClickButton)Enum.Parse(typeof(ClickButton), buttonAtt.Value) : ClickButton.Left;
         }

         // Handle Modifiers, uses default no keys if it's not in the XML.
         {
            var modifiersAtt = xml.Attribute("modifiers");
            if (modifiersAtt != null)
            {
               var modifierKeysConverter = new ModifierKeysConverter();
               // A modifiers string that ModifierKeysConverter cannot parse throws.
               Modifiers = (ModifierKeys)modifierKeysConverter.ConvertFrom(modifiersAtt.Value);
            }
            else
            {
               Modifiers = ModifierKeys.None;
            }
         }

         SetDisplayString();
      }

      public override XElement ToXml()
      {
         XElement symGestureElement = base.ToXml();
         // All three attributes are written, so reading back never depends on the FromXml
         // defaults.
         symGestureElement.Add(new XAttribute("clickCount", ClickCount));
         symGestureElement.Add(new XAttribute("button", Button.ToString()));
         // Stores the modifier keys as a string.
         var modifierKeysConverter = new ModifierKeysConverter();
         symGestureElement.Add(new XAttribute("modifiers", modifierKeysConverter.ConvertTo(Modifiers, typeof(string))));
         return symGestureElement;
      }
   }

   /// <summary>
   /// Custom CharGesture class for the ShortcutList InputBindings.
   /// </summary>
   public class SymCharGesture : SymGesture
   {
      /// <summary>
      /// Null until a constructor taking a character or FromXml sets it.
      /// </summary>
      public string Character { get; protected set; } = null;

      public SymCharGesture()
      {
         // Character is still null here, so the default branch sets the display string to two bare
         // quotes.
         SetDisplayString();
      }

      public SymCharGesture(char gestureChar)
      {
         Character = new string(new char[1] { gestureChar });
         SetDisplayString();
      }

      public SymCharGesture(string gestureStr)
      {
         // Guarantees a single-character string for this constructor.
         if (gestureStr.Length != 1)
         {
            throw new ArgumentException("Gesture string must have length equal to 1");
         }

         Character = gestureStr;
         SetDisplayString();
      }

      public override bool Matches(SymGesture gesture)
      {
         // We only need to match an SymCharGesture.
         if (!(gesture is SymCharGesture charGesture))
         {
            return base.Matches(gesture);
         }

         // Plain string equality, so the comparison is case-sensitive and 'a' does not match 'A'.
         return charGesture.Character == Character;
      }

      public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
      {
         // Don't match if we're a character.
         return false;
      }

      protected override void SetDisplayString()
      {
         // Characters that would be hard to read inside quotes get a spelled-out name in brackets.
         switch (Character)
         {
            case " ":
               DisplayString = "' ' (Space)";
               break;
            case ".":
               DisplayString = "'.' (Period)";
               break;
            case ",":
               DisplayString = "',' (Comma)";
               break;
            case "'":
               DisplayString = "''' (Single quote)";
               break;
            case "\"":
               DisplayString = "'\"' (Double quote)";
               break;
            default:
               DisplayString = $"'{Character}'";
               break;
         }
      }

      #region IXMLRegistered functions

      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         // The char attribute is required; without it Attribute returns null and reading Value
         // throws.
         Character = xml.Attribute("char").Value;
         SetDisplayString();
      }

      public override XElement ToXml()
      {
         XElement symGestureElement = base.ToXml();
         symGestureElement.Add(new XAttribute("char", Character));
         return symGestureElement;
      }

      #endregion IXMLRegistered functions
   }

   /// <summary>
   /// Custom SymKeyGesture class for the ShortcutList InputBindings.
   /// The regular KeyGesture class doesn't have default constructors
   /// which makes it difficult to edit.
   /// </summary>
   public class SymKeyGesture : SymGesture
   {
      public Key Key { get; protected set; }
      public ModifierKeys Modifiers { get; protected set; }
      public SymKeyGesture()
      {
         // Key starts as Key.None, so the display string becomes "None".
         SetDisplayString();
      }

      public SymKeyGesture(KeyEventArgs e)
      {
         // With Alt held, WPF reports Key.System and puts the real key in SystemKey; taking
         // SystemKey stores the key actually pressed.
         if (e.Key == Key.System)
         {
            Key = e.SystemKey;
            Modifiers = e.KeyboardDevice.Modifiers;
         }
         else
         {
            Key = e.Key;
            Modifiers = e.KeyboardDevice.Modifiers;
         }
      }

      public SymKeyGesture(Key key, ModifierKeys modifiers = ModifierKeys.None)
      {
         Key = key;
         Modifiers = modifiers;
         SetDisplayString();
      }

      public SymKeyGesture(KeyGesture gesture)
      {
         Key = gesture.Key;
         Modifiers = gesture.Modifiers;
         SetDisplayString();
      }

      /// <summary>
      /// Replaces the modifiers outright and refreshes the display string; callers that want to add
      /// to them must OR them in first.
      /// </summary>
      public void UpdateModifiers(ModifierKeys newModifiers)
      {
         Modifiers = newModifiers;
         SetDisplayString();
      }

      #region IXMLRegistered functions

      /// <summary>
      /// Both the key and modifiers attributes are required, and each value must parse or the call
      /// throws.
      /// </summary>
      public override void FromXml(XElement xml)
      {
         base.FromXml(xml);

         // Retrieve key
         Key = (Key)Enum.Parse(typeof(Key), xml.Attribute("key").Value);

         // Retrieve modifiers
         var modifierKeysConverter = new ModifierKeysConverter();
         Modifiers = (ModifierKeys)modifierKeysConverter.ConvertFrom(xml.Attribute("modifiers").Value);

         SetDisplayString();
      }

      public override XElement ToXml()
      {
         XElement symGestureElement = base.ToXml();
         symGestureElement.Add(new XAttribute("key", Key.ToString()));

         // Stores the modifier keys as a string.
         var modifierKeysConverter = new ModifierKeysConverter();
         symGestureElement.Add(new XAttribute("modifiers", modifierKeysConverter.ConvertTo(Modifiers, typeof(string))));
         return symGestureElement;
      }

      #endregion IXMLRegistered functions

      public override bool Matches(SymGesture gesture)
      {
         // We only need to match an SymKeyGesture.
         if (!(gesture is SymKeyGesture symKeyGesture))
         {
            return base.Matches(gesture);
         }

         // Both the key and the exact modifier set must be equal; Ctrl+S does not match
         // Ctrl+Shift+S.
         return symKeyGesture.Key == Key && symKeyGesture.Modifiers == Modifiers;
      }

      public override bool Matches(KeyGesture keyGesture)
      {
         return keyGesture.Key == Key && keyGesture.Modifiers == Modifiers;
      }

      public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
      {
         // Unwraps Key.System as the KeyEventArgs constructor does, so Alt combinations compare by
         // the key actually pressed.
         return inputEventArgs is KeyEventArgs args && Key == (args.Key == Key.System ? args.SystemKey : args.Key) && Modifiers == args.KeyboardDevice.Modifiers;
      }

      protected override void SetDisplayString()
      {
         DisplayString = ConvertToString(Key, Modifiers);
      }

      public string ConvertToString(Key key, ModifierKeys modifiers)
      {
         var keyConverter = new KeyConverter();
         CultureInfo ci = CultureInfo.CurrentCulture;
         // Key.None shows "None" whatever the modifiers are.
         if (key == Key.None)
         {
            return "None";
         }

         string strGesture = string.Empty;

         // Comma and period get spelled-out names; every other key uses the KeyConverter text for
         // the current culture, for example Control with Key.S gives "Ctrl+S".
         string strKey = key switch
         {
            Key.OemComma => "',' (Comma)",
            Key.OemPeriod => "'.' (Period)",
            _ => (string)keyConverter.ConvertTo(null, ci, key, typeof(string)),
         };

         // An empty key text gives an empty result, without the modifiers.
         if (strKey != string.Empty)
         {
            var modifierKeysConverter = new ModifierKeysConverter();
            strGesture += modifierKeysConverter.ConvertTo(null, ci, modifiers, typeof(string)) as string;
            if (strGesture != string.Empty)
            {
               strGesture += "+";
            }

            strGesture += strKey;
         }

         return strGesture;
      }
   }
}
