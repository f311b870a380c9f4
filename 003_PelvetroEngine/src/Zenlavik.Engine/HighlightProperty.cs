/*
 * Defines the value types that implement IProperty: a text highlight range, properties that carry
 * a MathOnlyObj or MathInfo expression, plain text, numeric values kept with their shown
 * precision, and type results. Each type reports one fixed PropertyType tag. Each offers two
 * comparisons, IsSameAs and IsExactSameAs, alongside Equals and GetHashCode, and in several types
 * IsSameAs is the looser one. The XMLRegistered types call the base FromXml/ToXml first and then
 * read or append their own payload, so the base part of the element always comes first.
 */
using System.Xml.Linq;
using System;
using System.Globalization;
using System.Linq;
using Zenlavik.Engine;
namespace Zenlavik.Engine
{
	/// <summary>
	/// A highlight span given by two integer positions, each end tagged with a MarkType; a new
	/// instance starts with MarkStart = Start and MarkEnd = Caret unless the four-argument
	/// constructor sets them.
	/// </summary>
	public class HighlightProperty : IProperty
	{
		public int HighlightStart;
		public int HighlightEnd;
		public MarkType MarkStart = MarkType.Start;
		public MarkType MarkEnd = MarkType.Caret;

		public PropertyType Type { get { return PropertyType.Highlight; } }

		public HighlightProperty() { }

		public HighlightProperty(int highlightStart, int highlightEnd, MarkType startMark, MarkType endMark)
		{
			HighlightStart = highlightStart;
			HighlightEnd = highlightEnd;
			MarkStart = startMark;
			MarkEnd = endMark;
		}

		/// <summary>
		/// Clears only the first slot whose mark matches; if both ends hold whichMark, only
		/// MarkStart becomes None, and nothing changes when neither matches.
		/// </summary>
		public void RemoveMark(MarkType whichMark)
		{
			if (MarkStart == whichMark)
				MarkStart = MarkType.None;
			else if (MarkEnd == whichMark)
				MarkEnd = MarkType.None;
		}
		/// <summary>
		/// Weights the two positions differently, so swapping start and end gives a different hash;
		/// the mark terms come from MarkTypeToInt and add in without weights.
		/// </summary>
		public override int GetHashCode()
		{
			return HighlightStart * 317 + HighlightEnd * 16311 + MarkTypeToInt(MarkStart) + MarkTypeToInt(MarkEnd);
		}

		/// <summary>
		/// Start and Caret each map to their own constant, and every other mark, None included,
		/// shares one value, so hashes cannot tell those other marks apart while Equals still can.
		/// </summary>
		int MarkTypeToInt(MarkType mark)
		{
			switch (mark)
			{
			case MarkType.Start: return 1515;
			case MarkType.Caret: return 11713;
			default: return 13;
			}
		}

		public override bool Equals(object obj)
		{
			HighlightProperty other = obj as HighlightProperty;
			if (other != null)
			{
				if (other.MarkStart != MarkStart)
					return false;
				if (other.MarkEnd != MarkEnd)
					return false;
				if (other.HighlightStart != HighlightStart)
					return false;
				if (other.HighlightEnd != HighlightEnd)
					return false;
				return true;
			}
			return false;
		}

		public IProperty CloneMe()
		{
			return new HighlightProperty { HighlightStart = HighlightStart, HighlightEnd = HighlightEnd,
				MarkStart = MarkStart, MarkEnd = MarkEnd };
		}

		/// <summary>
		/// Any two highlight properties count as the same here whatever their ranges or marks;
		/// IsExactSameAs is the one that compares all four fields.
		/// </summary>
		public bool IsSameAs(IProperty property)
		{
			return property.Type == PropertyType.Highlight;
		}

		public bool IsExactSameAs(IProperty property)
		{
			HighlightProperty otherProp = property as HighlightProperty;
			if (otherProp != null)
			{
				if (this.HighlightStart != otherProp.HighlightStart)
					return false;
				if (this.HighlightEnd != otherProp.HighlightEnd)
					return false;
				if (this.MarkStart != otherProp.MarkStart)
					return false;
				if (this.MarkEnd != otherProp.MarkEnd)
					return false;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Builds a TextHighlight term in the UITest namespace with two numeric arguments, start
		/// first and then end; the marks are left out. RegisterName hands back the existing ID once
		/// the name is known, so repeated calls reuse one name ID.
		/// </summary>
		public MathInfo ToSym(ITypeComparer typeComparer)
		{
			MathInfo result = new MathInfo( MathCommon.NameList.RegisterName("TextHighlight", MathNameList.UITestNamespace) , null, null, Predefined.TypeObject,
				typeComparer);
			return result.Add(MathCommon.NewNumber(HighlightStart, typeComparer)).Add(MathCommon.NewNumber(HighlightEnd, typeComparer));
		}
	}

	#region ExprProperty

	/// <summary>
	/// Holds a math expression object as a click-on-able property on a math clause.
	/// </summary>
	public abstract class ExprPropertyBase : XMLRegistered, IProperty
	{
		public abstract PropertyType Type { get; }
		public abstract IProperty CloneMe();
		public MathOnlyObj Expression { get; protected set; }

		public ExprPropertyBase() { }
		public ExprPropertyBase(MathOnlyObj expr)
		{
			this.Expression = expr;
		}

		/// <summary>
		/// The expression is taken from the first child element, so the XML must hold at least one
		/// child, and it is the one ToXml appends.
		/// </summary>
		public override void FromXml(XElement xml)
		{
			base.FromXml(xml);
			this.Expression = XMLHelper.BuildObject<MathOnlyObj>(xml.Elements().ElementAt(0));
		}

		public override XElement ToXml()
		{
			var element = base.ToXml();
			element.Add(this.Expression.ToXml());
			return element;
		}

		/// <summary>
		/// Two expression properties match only when their tags agree, so a MathProperty and a
		/// SettingProperty with the same expression are not the same; IsExactSameAs below performs
		/// the same test.
		/// </summary>
		public bool IsSameAs(IProperty property)
		{
			ExprPropertyBase other = property as ExprPropertyBase;
			return other != null && (property.Type == this.Type && this.Expression.IsSameAs(other.Expression));
		}

		public bool IsExactSameAs(IProperty property)
		{
			ExprPropertyBase other = property as ExprPropertyBase;
			return other != null && (property.Type == Type && Expression.IsSameAs(other.Expression));
		}

		/// <summary>
		/// Adds the tag number so the same expression in different subclasses tends to hash apart.
		/// </summary>
		public override int GetHashCode()
		{
			return this.Expression.GetHashCode() + (int)Type;
		}

		public override bool Equals(object obj)
		{
			ExprPropertyBase other = obj as ExprPropertyBase;
			if (other != null)
			{
				if (!other.Expression.IsSameAs(this.Expression))
					return false;
				if (this.Type != other.Type)
					return false;
				return true;
			}
			return false;

		}
	}
	public class MathProperty : ExprPropertyBase
	{
		public override PropertyType Type { get { return PropertyType.Expression; } }


		public MathProperty() { }
		public MathProperty(MathOnlyObj expr) : base(expr) { }

		/// <summary>
		/// The clone gets a new MathOnlyObj built from this expression instead of sharing the
		/// reference held by this property.
		/// </summary>
		public override IProperty CloneMe()
		{
			return new MathProperty(new MathOnlyObj(this.Expression));
		}
	}
	public class SettingProperty : ExprPropertyBase
	{
		public override PropertyType Type { get { return PropertyType.Setting; } }


		public SettingProperty() { }
		public SettingProperty(MathOnlyObj expr) : base(expr) { }

		public override IProperty CloneMe()
		{
			return new SettingProperty(new MathOnlyObj(this.Expression));
		}
	}

	public class MathInfoProperty : IProperty
	{
		public MathInfo Expression { get; }

		public MathInfoProperty(MathInfo expr)
		{
			Expression = expr;
		}

		public override int GetHashCode()
		{
			return Expression.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			MathInfoProperty other = obj as MathInfoProperty;
			return other != null && this.Expression.IsExactSameAs(other.Expression);
		}

		public PropertyType Type
		{
			get { return PropertyType.MathInfo; }
		}

		/// <summary>
		/// Unlike the ExprPropertyBase clones, this clone shares the same MathInfo instance.
		/// </summary>
		public IProperty CloneMe()
		{
			return new MathInfoProperty(Expression);
		}

		/// <summary>
		/// Dispatches on the Type tag and then casts, so any other IProperty that reports the
		/// MathInfo tag must be a MathInfoProperty.
		/// </summary>
		public bool IsSameAs(IProperty property)
		{
			if (property.Type == PropertyType.MathInfo)
			{
				MathInfoProperty miProp = (MathInfoProperty)property;
				return this.Expression.IsSameAs(miProp.Expression);
			}
			else
				return false; 
		}

		public bool IsExactSameAs(IProperty property)
		{
			if (property.Type == PropertyType.MathInfo)
			{
				MathInfoProperty miProp = (MathInfoProperty)property;
				return this.Expression.IsExactSameAs(miProp.Expression);
			}
			else
				return false; 
		}
	}

	#endregion

	#region TextProperty

	/// <summary>
	/// A property holding a string; Equals, IsSameAs and IsExactSameAs all reduce to ordinal string
	/// equality of Text.
	/// </summary>
	public class TextProperty : XMLRegistered, IProperty
	{
		const string textXmlElement = "Text";
		public string Text { get; private set; }

		public TextProperty() { }

		public TextProperty(string text)
		{
			this.Text = text;
		}

		public TextProperty(TextProperty textProp)
		{
			this.Text = textProp.Text;
		}

		public override int GetHashCode()
		{
			if (this.Text == null)
				return 0;
			else
				return Text.GetHashCode();
		}
		public override bool Equals(object obj)
		{
			TextProperty other = obj as TextProperty;
			return (other != null && other.Text == this.Text);
		}

		public PropertyType Type
		{
			get { return PropertyType.Text; }
		}

		public IProperty CloneMe()
		{
			return new TextProperty(this);
		}

		public bool IsSameAs(IProperty property)
		{
			return IsExactSameAs(property);
		}

		public bool IsExactSameAs(IProperty property)
		{

			TextProperty other = property as TextProperty;
			return other != null && this.Text == other.Text;
		}

		/// <summary>
		/// Reads the Text child element that ToXml writes and strips the one pair of quotes ToXml
		/// added.
		/// </summary>
		public override void FromXml(XElement xml)
		{
			base.FromXml(xml);
			string val = xml.Element(textXmlElement).Value;
			Text = RemoveQuotes(val);
		}

		/// <summary>
		/// Removes a single leading and trailing quote only when both are present and the string
		/// has at least two characters; for example the stored value "\"\"a\"\"" becomes "\"a\"",
		/// so text that itself starts and ends with quotes survives the round trip.
		/// </summary>
		static string RemoveQuotes(string text)
		{
			int end = text.Length;
			string result = text;
			if (end >= 2 && text[0] == '"' && (text[end - 1] == '"'))
			{
				result = result.Remove(end - 1);
				result = result.Remove(0, 1);

			}
			return result;
		}

		public override XElement ToXml()
		{
			XElement xml = base.ToXml();
			string str = "\"" + Text + "\"";
			xml.Add(new XElement(textXmlElement, str));
			return xml;
		}

	}

	#endregion

	#region ValueProperty

	/// <summary>
	/// An expression property for a string of digits forming a number. 
	/// This uses a string to allow the user to type arbitrary precision numbers.
	/// This will, typically, be converted to rational or real numbers (rounding as necessary).
	/// </summary>
	public abstract class ValuePropertyBase : XMLRegistered, IProperty
	{
		/// <summary>
		/// Every value property, whatever its subclass, reports the Value tag.
		/// </summary>
		public PropertyType Type { get { return PropertyType.Value; } }

		protected ValuePropertyBase() { }

		public abstract IProperty CloneMe();
		public abstract bool IsExactSameAs(IProperty property);
		public abstract bool IsSameAs(IProperty property);
	}

	/// <summary>
	/// A value property whose value is held as an expression; it is compared and hashed through
	/// that expression alone.
	/// </summary>
	public class ExprValueProperty : ValuePropertyBase
	{
		public MathOnlyObj Expr { get; private set; }

		public ExprValueProperty(MathOnlyObj expr)
		{
			Expr = expr;
		}

		/// <summary>
		/// The copy shares the same Expr instance with the source.
		/// </summary>
		public ExprValueProperty(ExprValueProperty exprValue)
		{
			this.Expr = exprValue.Expr;
		}

		public override IProperty CloneMe() { return new ExprValueProperty(this); }

		public override bool IsExactSameAs(IProperty property)
		{
			var other = property as ExprValueProperty;
			return other != null && other.Expr.IsSameAs(Expr);
		}

		public override bool IsSameAs(IProperty property)
		{
			return IsExactSameAs(property);
		}

		public override int GetHashCode()
		{
			return Expr.GetHashCode();
		}

		public override bool Equals(object obj)
		{
			var other = obj as ExprValueProperty;
			return other != null && Expr.IsSameAs(other.Expr);
		}
	}

	public class ValueProperty : ValuePropertyBase
	{
		/// <summary>
		/// Upper bound for Digits, applied when precision is changed through SetDigits.
		/// </summary>
		public const int MaxDigits = 15;
		public double Value { get; private set; }
		public string ValueString { get; private set; }
		public int Digits { get; private set; }
		/// <summary>
		/// Smallest number of decimals that still shows the first nonzero digit of a value below
		/// one; set by UpdateMinDigits and kept by SetDigits as a floor.
		/// </summary>
		public int MinDigits { get; private set; }

		public ValueProperty() { }
		/// <summary>
		/// ValueString is the default ToString of the double, and Digits counts the characters
		/// after its '.', or is zero when there is none.
		/// </summary>
		public ValueProperty(double value)
		{
			Value = value;
			ValueString = value.ToString();
			UpdateMinDigits();
			UpdateDigits (ValueString);  
		}
		/// <summary>
		/// The typed string is kept as ValueString so its trailing zeros decide Digits; for example
		/// "0.50" gives Value 0.5, Digits 2, MinDigits 1.
		/// </summary>
		public ValueProperty (string valueString)
		{
			SetValue(valueString); 
			this.ValueString = valueString;
			UpdateDigits (ValueString);
		}

		ValueProperty(ValueProperty vProp)
		{
			ValueString = vProp.ValueString;
			Digits = vProp.Digits;
			Value = vProp.Value;
			MinDigits = vProp.MinDigits;
		}
		/// <summary>
		/// Clamps the requested precision to [MinDigits, MaxDigits] and reformats; for Value 0.004,
		/// MinDigits is 3, so a request of 1 gives "0.004" and a request of 20 is cut to 15.
		/// </summary>
		ValueProperty(ValueProperty vProp, int newDigits)
		{
			Value = vProp.Value;
			MinDigits = vProp.MinDigits;
			if (newDigits > MaxDigits)
				Digits = MaxDigits;
			else if (newDigits < MinDigits)
				Digits = MinDigits;
			else
				Digits = newDigits;

			ValueString = Value.ToString(string.Format("F{0}", Digits));

		}

		public override int GetHashCode()
		{
			return this.ValueString.GetHashCode() + Digits * 17323;
		}

		/// <summary>
		/// Equality goes by the displayed string and precision, so "2.5" and "2.50" are unequal
		/// even though IsSameAs treats them as the same value.
		/// </summary>
		public override bool Equals(object obj)
		{
			ValueProperty other = obj as ValueProperty;
			return other != null && this.ValueString == other.ValueString && Digits == other.Digits;

		}

		/// <summary>
		/// ToXml stores only Value and Digits, so ValueString is rebuilt here from them; Value 2.5
		/// with Digits 3 comes back as "2.500".
		/// </summary>
		public override void FromXml(XElement xml)
		{
			base.FromXml(xml);

			SetValue(xml.Attribute("Value").Value);
			var xmlAttribute = xml.Attribute("Digits");
			if (xmlAttribute == null)
			{
				// Older XML without a Digits attribute takes its precision from the default text
				// of the parsed double.
				UpdateDigits(this.Value.ToString());
			}
			else
			{
				Digits = int.Parse(xmlAttribute.Value);
			}
			ValueString = Value.ToString(string.Format("F{0}", Digits));
		}

		public override XElement ToXml()
		{
			XElement xml = base.ToXml();
			xml.Add(new XAttribute("Value", Value));
			xml.Add(new XAttribute("Digits", Digits));
			return xml;
		}

		/// <summary>
		/// Digits comes from the text after the '.'; "3.140" gives 3, while "7" and "." both give
		/// 0.
		/// </summary>
		void UpdateDigits(string vStr)
		{
			var vParts = vStr.Split('.');
			Digits = vParts.Length == 2 ? vParts[1].Length : 0;
		}

		/// <summary>
		/// A lone "." is read as zero. Parsing uses the invariant culture, and the sign check comes
		/// after parsing and after MinDigits is set, so a negative input throws SymException.
		/// </summary>
		void SetValue(string value)
		{
			if (value == ".")
				value = "0.";
			Value = double.Parse(value, CultureInfo.InvariantCulture);
			UpdateMinDigits();
			if (Value < 0)
				throw new SymException("Value properties must have a value >= zero");
		}

		/// <summary>
		/// For 0 &lt; Value &lt; 1 this is ceil(-log10(Value)): 0.004 gives 3 and 0.01 gives
		/// exactly 2; zero is tested directly because Log10(0) is negative infinity, and values of
		/// one or more need no decimals.
		/// </summary>
		void UpdateMinDigits()
		{
			double log10 = Math.Log10(Value);
			MinDigits = (Value == 0 || log10 >= 0) ? 0 : (int)Math.Ceiling(-log10);
		}

		public override IProperty CloneMe()
		{
			return new ValueProperty(this);
		}

		/// <summary>
		/// Compares only the numeric value and ignores precision; IsExactSameAs also requires equal
		/// Digits.
		/// </summary>
		public override bool IsSameAs(IProperty property)
		{
			var v = property as ValueProperty;
			return v != null && v.Value == Value;
		}
		public override bool IsExactSameAs(IProperty property)
		{
			var v = property as ValueProperty;
			return v != null && v.Digits == Digits && v.Value == Value;
		}

		/// <summary>
		/// The type follows the parsed value and not the typed string, so "2.00" counts as an
		/// integer and 2.5 as a real.
		/// </summary>
		internal MathInfo GetTypeExpression()
		{
			if (Value % 1 != 0)
				return Predefined.TypeReal;
			else
				return Predefined.TypeInteger;
		}

		/// <summary>
		/// Returns a new property and leaves this one unchanged; see the clamping constructor for
		/// the limits.
		/// </summary>
		internal ValueProperty SetDigits(int newDigits)
		{
			return new ValueProperty(this, newDigits);
		}
	}

		#endregion
	/// <summary>
	/// Wraps a TypeResult, and TypeResult.IsSameAs answers IsSameAs and IsExactSameAs alike.
	/// </summary>
	public class TypeResultProperty : IProperty
	{
		public TypeResult TypeResult { get; private set; }

		public PropertyType Type
		{
			get { return PropertyType.TypeResult; }
		}

		public TypeResultProperty(TypeResult typeResult)
		{
			this.TypeResult = typeResult;
		}

		public override bool Equals(object obj)
		{
			TypeResultProperty typeProperty = obj as TypeResultProperty;
			// Equals uses reference identity of the TypeResult, which is stricter than IsSameAs:
			// two structurally same results are IsSameAs but not Equals.
			return (typeProperty != null && (object)this.TypeResult == typeProperty.TypeResult);
		}

		public override int GetHashCode()
		{
			return this.TypeResult.GetHashCode();
		}

		public IProperty CloneMe()
		{
			return new TypeResultProperty(this.TypeResult);
		}

		public bool IsExactSameAs(IProperty property)
		{
			return IsSameAs(property);
		}

		public bool IsSameAs(IProperty property)
		{
			TypeResultProperty typeProperty = property as TypeResultProperty;
			if (typeProperty != null && this.TypeResult.IsSameAs(typeProperty.TypeResult))
				return true;
			return false;
		}
	}
}
