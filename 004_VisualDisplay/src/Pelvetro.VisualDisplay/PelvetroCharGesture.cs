/*
 * Represents a shortcut that is one typed character, held as a one-character string so it can be
 * compared, shown and saved to XML. Every constructor and FromXml finish by rebuilding
 * DisplayString from Character.
 */
using System;
using System.Windows.Input;
using System.Xml.Linq;

namespace Pelvetro.VisualDisplay
{
  public class PelvetroCharGesture : PelvetroGesture
  {
    public string Character { get; protected set; }
    /// <summary>
    /// With Character still null, the default switch case produces the display string "''" until
    /// FromXml sets the character.
    /// </summary>
    public PelvetroCharGesture() { SetDisplayString(); }

    public PelvetroCharGesture(char gestureChar)
    {
      Character = new string(new char[] { gestureChar });
      SetDisplayString();
    }

    public PelvetroCharGesture(string gestureStr)
    {
      if (gestureStr.Length != 1)
        throw new ArgumentException("Gesture string must have length equal to 1");
      Character = gestureStr;
      SetDisplayString();
    }

    /// <summary>
    /// Comparison is ordinal string equality, so 'a' does not match 'A'; any non-character gesture
    /// goes to the base, which returns false.
    /// </summary>
    public override bool Matches(PelvetroGesture gesture)
    {
      if (gesture is not PelvetroCharGesture pelvetroGesture)
        return base.Matches(gesture);
      return pelvetroGesture.Character == Character;
    }

    /// <summary>
    /// Always false, so WPF input bindings never fire from this gesture; matching happens only
    /// through the gesture-to-gesture overload.
    /// </summary>
    public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
    {
      return false;
    }

    /// <summary>
    /// Characters that are hard to read inside quotes get a spelled-out name, so "." becomes "'.'
    /// (Period)"; any other character is just quoted, so "x" becomes "'x'".
    /// </summary>
    protected override void SetDisplayString()
    {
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
        case "\'":
          DisplayString = String.Format("''' (Single quote)");
          break;
        case "\"":
          DisplayString = String.Format("'\"' (Double quote)");
          break;
        default:
          DisplayString = String.Format("'{0}'", Character);
          break;
      }
    }

    /// <summary>
    /// Expects the char attribute written by ToXml; the base first checks the element name against
    /// this type's name.
    /// </summary>
    public override void FromXml(XElement xml)
    {
      base.FromXml(xml);
      Character = xml.Attribute("char").Value;
      SetDisplayString();
    }

    public override XElement ToXml()
    {
      XElement e = base.ToXml();
      e.Add(new XAttribute("char", Character));
      return e;
    }
  }
}
