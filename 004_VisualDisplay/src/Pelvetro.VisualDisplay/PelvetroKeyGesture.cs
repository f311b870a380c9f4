/*
 * Describes a key plus a modifier set. It can be built from a live key event, a WPF KeyGesture,
 * explicit values or XML, and is compared with other gestures and with incoming key events. Key
 * and Modifiers feed DisplayString through ConvertToString.
 */
using System;
using System.Globalization;
using System.Windows.Input;
using System.Xml.Linq;

namespace Pelvetro.VisualDisplay
{
  public class PelvetroKeyGesture : PelvetroGesture
  {
    public Key Key { get; protected set; }
    public ModifierKeys Modifiers { get; protected set; }
    public PelvetroKeyGesture() { SetDisplayString(); }

    public PelvetroKeyGesture(KeyEventArgs e)
    {
      // While Alt is held, WPF reports Key.System and puts the real key in SystemKey; unwrapping
      // it records Alt+F as F rather than System.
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

    public PelvetroKeyGesture(Key key, ModifierKeys modifiers = ModifierKeys.None)
    {
      Key = key;
      Modifiers = modifiers;
      SetDisplayString();
    }

    public PelvetroKeyGesture(KeyGesture gesture)
    {
      Key = gesture.Key;
      Modifiers = gesture.Modifiers;
      SetDisplayString();
    }

    /// <summary>
    /// Replaces the modifiers instead of merging them, so a caller that wants to add one, as
    /// ParseKeystroke does, ORs it in first.
    /// </summary>
    public void UpdateModifiers(ModifierKeys newModifiers)
    {
      Modifiers = newModifiers;
      SetDisplayString();
    }

    /// <summary>
    /// Needs both the key and modifiers attributes, in the forms ToXml writes: the enum name and
    /// the ModifierKeysConverter text.
    /// </summary>
    public override void FromXml(XElement xml)
    {
      base.FromXml(xml);
      Key = (Key)Enum.Parse(typeof(Key), xml.Attribute("key").Value);
      ModifierKeysConverter converter = new ();
      Modifiers = (ModifierKeys)converter.ConvertFrom(xml.Attribute("modifiers").Value);
      SetDisplayString();
    }

    public override XElement ToXml()
    {
      XElement e = base.ToXml();
      e.Add(new XAttribute("key", Key.ToString()));
      ModifierKeysConverter converter = new();
      e.Add(new XAttribute("modifiers", converter.ConvertTo(Modifiers, typeof(string))));
      return e;
    }

    public override bool Matches(PelvetroGesture gesture)
    {
      if (gesture is not PelvetroKeyGesture pelvetroGesture)
        return base.Matches(gesture);

      // Both parts must match exactly, so Ctrl+Shift+A does not match Ctrl+A.
      return pelvetroGesture.Key == Key && pelvetroGesture.Modifiers == Modifiers;
    }

    public override bool Matches(KeyGesture keyGesture)
    {
      return keyGesture.Key == Key && keyGesture.Modifiers == Modifiers;
    }

    public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
    {
      // Unwraps the System key the same way as the event constructor, so Alt chords are compared
      // against their real key.
      if (inputEventArgs is KeyEventArgs keyEventArgs &&
        Key == (keyEventArgs.Key == Key.System ? keyEventArgs.SystemKey : keyEventArgs.Key) &&
        Modifiers == keyEventArgs.KeyboardDevice.Modifiers)
        return true;
      return false;
    }

    protected override void SetDisplayString()
    {
      DisplayString = ConvertToString(Key, Modifiers);
    }

    public string ConvertToString(Key key, ModifierKeys modifiers)
    {
      KeyConverter keyConverter = new();
      CultureInfo culture = CultureInfo.CurrentCulture;
      // Key.None always gives "None", whatever the modifiers.
      if (key == Key.None) return "None";

      string result = string.Empty;
      string keyString = key switch
      {
        Key.OemComma => "',' (Comma)",
        Key.OemPeriod => "'.' (Period)",
        _ => keyConverter.ConvertTo(null, culture, key, typeof(string)) as string,
      };

      // Modifiers are added as a prefix only when there are any: Control with Key.A gives
      // "Ctrl+A", Control with OemComma gives "Ctrl+',' (Comma)", and no modifiers gives just "A".
      if (keyString != string.Empty)
      {
        ModifierKeysConverter modifierConverter = new();
        result += modifierConverter.ConvertTo(null, culture, modifiers, typeof(string)) as string;
        if (result != string.Empty)
          result += "+";
        result += keyString;
      }
      return result;
    }
  }
}
