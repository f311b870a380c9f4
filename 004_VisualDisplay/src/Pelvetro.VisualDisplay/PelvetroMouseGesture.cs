/*
 * Describes a mouse click by click count, button and modifier set. It is matched only against
 * other PelvetroMouseGesture objects, such as one built from a ClickInfo, and can be saved to and
 * read from XML.
 */
using System.Windows.Input;
using System.Xml.Linq;

using System.Globalization;

namespace Pelvetro.VisualDisplay
{
  public class PelvetroMouseGesture : PelvetroGesture
  {
    /// <summary>
    /// Public fields: assigning them directly does not refresh DisplayString.
    /// </summary>
    public int ClickCount;
    public ClickButton Button;
    public ModifierKeys Modifiers;

    public PelvetroMouseGesture() { }

    public PelvetroMouseGesture(int clickCount, ClickButton button, ModifierKeys modifiers)
    {
      ClickCount = clickCount;
      Button = button;
      Modifiers = modifiers;
      SetDisplayString();
    }

    public PelvetroMouseGesture(ClickInfo clickInfo)
    {
      ClickCount = clickInfo.ClickCount;
      Button = clickInfo.Button;
      Modifiers = clickInfo.Modifiers;
    }

    /// <summary>
    /// Modifiers, click count and button must all be equal; any other gesture type returns false.
    /// </summary>
    public override bool Matches(PelvetroGesture gesture)
    {
      if (gesture is PelvetroMouseGesture pelvetroGesture &&
        pelvetroGesture.Modifiers == Modifiers &&
        pelvetroGesture.ClickCount == ClickCount &&
        pelvetroGesture.Button == Button)
        return true;

      return false;
    }

    public override bool Matches(object targetElement, InputEventArgs inputEventArgs)
    {
      return false;
    }

    protected override void SetDisplayString()
    {
      DisplayString = ConvertToString(Modifiers);
    }

    /// <summary>
    /// Only the modifiers appear in the text, not the button or click count: Alt gives "Alt+Click",
    /// and no modifiers gives "Click".
    /// </summary>
    public string ConvertToString(ModifierKeys modifiers)
    {
      CultureInfo culture = CultureInfo.CurrentCulture;
      string result = new ModifierKeysConverter().ConvertTo(null, culture, modifiers, typeof(string)) as string;
      if (result != string.Empty)
        result += "+";

      result += "Click";
      return result;
    }
    /// <summary>
    /// Missing attributes are filled with defaults: an absent or non-numeric clickCount becomes 1,
    /// an absent button becomes Left and absent modifiers become None. A button value that is not a
    /// ClickButton name still makes Enum.Parse throw.
    /// </summary>
    public override void FromXml(XElement xml)
    {
      base.FromXml(xml);
      XAttribute attribute = xml.Attribute("clickCount");
      if (attribute is not null)
      {
        if (!int.TryParse(attribute.Value, out int count)) count = 1;
        ClickCount = count;
      }
      else ClickCount = 1;

      attribute = xml.Attribute("button");
      Button = (attribute is not null)
        ? (ClickButton)System.Enum.Parse(typeof(ClickButton), attribute.Value)
        : ClickButton.Left;

      attribute = xml.Attribute("modifiers");
      if (attribute is not null)
      {
        ModifierKeysConverter converter = new ();
        Modifiers = (ModifierKeys)converter.ConvertFrom(attribute.Value);
      }
      else Modifiers = ModifierKeys.None;
      SetDisplayString();
    }

    public override XElement ToXml()
    {
      XElement e = base.ToXml();
      e.Add(new XAttribute("clickCount", ClickCount));
      e.Add(new XAttribute("button", Button.ToString()));
      ModifierKeysConverter converter = new();
      e.Add(new XAttribute("modifiers", converter.ConvertTo(Modifiers, typeof(string))));
      return e;
    }
  }
}
