/*
 * Common base for character, key and mouse shortcuts, derived from WPF's InputGesture.
 * BuildGesture turns a shortcut expression into a concrete gesture by trying, in order, a
 * one-character text, a Keystroke chord and a bare key name; it returns the first success or null.
 * Subclasses rebuild DisplayString through SetDisplayString. They extend the XML pair by calling
 * the base first, so the element name is checked or created before attributes are read or added.
 */
using System;
using System.Windows.Input;
using System.Xml.Linq;

using Pelvetro.Engine;


namespace Pelvetro.VisualDisplay
{
  public abstract class PelvetroGesture : InputGesture, IXMLRegistered
  {
    public string DisplayString { get; protected set; }

    public PelvetroGesture() { }
    protected abstract void SetDisplayString();

    public static PelvetroGesture BuildGesture(MathOnlyObj shortcut)
    {
      PelvetroGesture gesture = ParseCharacter(shortcut);
      if (gesture is not null)
        return gesture;
      gesture = ParseKeystroke(shortcut);
      if (gesture is not null)
        return gesture;
      gesture = ParseKey(shortcut);
      return gesture;
    }

    private static PelvetroGesture ParseCharacter(MathOnlyObj shortcut)
    {
      if (shortcut.NameID == NamesText.Text && shortcut.ParameterCount == 0)
      {
        string text = shortcut.Properties.GetText();
        if (text != null && text.Length == 1)
          return new PelvetroCharGesture(text);
      }
      return null;
    }

    /// <summary>
    /// A Keystroke(modifier, rest) can nest: Keystroke(Control, Keystroke(Shift, A)) parses the
    /// inner chord first and then ORs Control into its Shift, giving Control+Shift+A. An unknown
    /// modifier name makes the converter throw, and the catch turns that into null.
    /// </summary>
    private static PelvetroKeyGesture ParseKeystroke(MathOnlyObj shortcut)
    {
      if (shortcut.NameID == NamesCore.Keystroke && shortcut.ParameterCount == 2)
      {
        MathOnlyObj leftExpr = shortcut.Parameter(1);
        MathOnlyObj rightExpr = shortcut.Parameter(2);
        try
        {
          ModifierKeysConverter converter = new ();
          ModifierKeys modifier = (ModifierKeys)converter.ConvertFrom(leftExpr.Name);
          PelvetroKeyGesture gesture = ParseKeystroke(rightExpr);
          if (gesture is not null)
          {
            gesture.UpdateModifiers(modifier | gesture.Modifiers);
          }
          else
          {
            gesture = ParseKey(rightExpr);
            gesture?.UpdateModifiers(modifier);
          }
          return gesture;
        }
        catch
        {
          return null;
        }
      }
      return null;
    }

    /// <summary>
    /// Only parameterless names in the Keys namespace qualify; "F5" gives F5 with no modifiers, and
    /// a name that is not a Key member yields null.
    /// </summary>
    private static PelvetroKeyGesture ParseKey(MathOnlyObj shortcut)
    {
      if (shortcut.MemberNamespace == "Keys" && shortcut.ParameterCount == 0)
      {
        try
        {
          return new PelvetroKeyGesture((Key)Enum.Parse(typeof(Key), shortcut.Name));
        }
        catch
        {
          return null;
        }
      }
      return null;
    }

    public virtual void FromXml(XElement xml)
    {
      InvalidXMLElementException exception;
      exception = XMLHelper.ValidateElementName(xml.Name.ToString(), GetType().Name);
      if (exception is not null) throw exception;
    }

    public virtual XElement ToXml()
    {
      return XMLHelper.BuildXElement(GetType());
    }

    /// <summary>
    /// These defaults report no match, so each subclass overrides only the comparisons it supports.
    /// </summary>
    public virtual bool Matches(PelvetroGesture gesture) => false;
    public virtual bool Matches(KeyGesture key) => false;
    public override string ToString() => DisplayString;
  }
}
