/*
 * Represents the value attached to a term. ExprValueProperty holds an expression, while
 * ValueProperty holds a number together with the exact string it came from and a count of
 * significant digits, capped at MaxDigits, used for display. ValueProperty is not changed from
 * outside: SetDigits and SetFullDisplay return new instances. Comparisons differ in strictness:
 * IsSameAs checks the string, IsExactSameAs adds Digits, and Equals adds the display mode.
 */
using System;

namespace Pelvetro.Engine
{
    public abstract class ValuePropertyBase : XMLRegistered, IProperty
    {
        protected ValuePropertyBase()
        {
        }

        /// <summary>
        /// Every value property reports PropertyType.Value, which MathPropertyList.GetValue uses to
        /// find it.
        /// </summary>
        public PropertyType Type { get { return PropertyType.Value; } }

        public abstract IProperty CloneMe();

        public abstract bool IsExactSameAs(IProperty property);

        public abstract bool IsSameAs(IProperty property);
    }

    public class ExprValueProperty : ValuePropertyBase
    {
        public MathOnlyObj Expr { get; private set; }

        public ExprValueProperty(MathOnlyObj expr)
        {
            Expr = expr;
        }

        public ExprValueProperty(ExprValueProperty exprValue)
        {
            // The copy shares the same MathOnlyObj reference, so a cloned ExprValueProperty refers
            // to the original expression.
            Expr = exprValue.Expr;
        }

        public override IProperty CloneMe()
        {
            return new ExprValueProperty(this);
        }

        public override bool IsExactSameAs(IProperty property)
        {            
            return property is ExprValueProperty other && other.Expr.IsSameAs(Expr);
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
            return obj is ExprValueProperty other && Expr.IsSameAs(other.Expr);
        }
    }

    public class ValueProperty : ValuePropertyBase
    {
        public const int MaxDigits = 15;

        /// <summary>
        /// True when the value came from a string, so ValueString shows that string as given
        /// instead of rounding it.
        /// </summary>
        private bool fullDisplayMode = false;

        /// <summary>
        /// The string form the value was created or loaded from. It drives comparison, hashing and
        /// XML output.
        /// </summary>
        private string fullValueString;

        public double Value { get; private set; }

        public string ValueString { get { return FormattedString(); } }

        /// <summary>
        /// Significant digits used by ValueString, at most MaxDigits.
        /// </summary>
        public int Digits { get; private set; }

        public ValueProperty()
        {
        }

        public ValueProperty(double value)
        {
            Value = value;
            // The string comes from double.ToString, and digits are counted from it, so 12.5 gives
            // Digits 3.
            fullValueString = value.ToString();
            UpdateDigits(fullValueString);
        }

        public ValueProperty(string valueString)
        {
            SetValue(valueString);
            UpdateDigits(fullValueString);
            // Set after SetValue, which throws for negative input before this flag is reached.
            fullDisplayMode = true;
        }

        private ValueProperty(ValueProperty vProp)
        {
            fullValueString = vProp.fullValueString;
            Digits = vProp.Digits;
            Value = vProp.Value;
            fullDisplayMode = vProp.fullDisplayMode;
        }

        private ValueProperty(ValueProperty vProp, int newDigits)
        {
            fullValueString = vProp.fullValueString;
            Value = vProp.Value;
            // fullDisplayMode is not copied here and stays false, so SetDigits yields a rounded
            // display.
            Digits = newDigits;
        }

        private string FormattedString()
        {
            var decimalParts = fullValueString.Split('.');
            if (fullDisplayMode || decimalParts.Length == 1)
            {
                return fullValueString;
            }
            if (decimalParts.Length == 2)
            {
                // range is minus the rounded-up base-10 logarithm: the number of places the value
                // is shifted so its leading digit sits just after the decimal point. Example: 12.5
                // with Digits 3 gives range -2 and decimalCount 1, rounds 0.125 to 3 places, and
                // shows 12.5. For 0.0123 with Digits 5, range is 1 and decimalCount 6, shown as
                // 0.012300.
                var range = -(int)Math.Ceiling(Math.Log10(Value));
                var decimalCount = Digits + range;
                var roundedValue = RoundValue(range);

                var retString = string.Format("F{0}", decimalCount);
                return roundedValue.ToString(retString);
            }
            return fullValueString;
        }

        private double RoundValue(int offsetDig)
        {
            // Digits outside 0 to MaxDigits skip rounding and return Value as is. Math.Round
            // accepts at most 15 decimals, which MaxDigits matches.
            if (Digits >= 0 && Digits <= MaxDigits)
            {
                double pchOffset = Math.Pow(10, offsetDig);
                var roundedValue = Math.Round(Value * pchOffset, Digits);
                roundedValue /= pchOffset;
                return roundedValue;
            }
            else
            {
                return Value;
            }
        }

        public override int GetHashCode()
        {
            var hash = fullValueString.GetHashCode();
            if (fullDisplayMode)
            {
                hash += 723945178;
            }
            // Combines the string, the display-mode flag and Digits, the same three fields Equals
            // compares.
            hash += Digits * 17323;
            return hash;
        }

        public override bool Equals(object obj)
        {
            return obj is ValueProperty other && fullValueString == other.fullValueString && Digits == other.Digits && fullDisplayMode == other.fullDisplayMode;
        }

        public override void FromXml(System.Xml.Linq.XElement xml)
        {
            base.FromXml(xml);
            var valueStrAttr = xml.Attribute("ValueStr");
            if (valueStrAttr != null)
            {
                // ValueStr is preferred and kept as written, and if it does not parse, Value keeps
                // its previous value. Without ValueStr, the Value attribute is read through
                // SetValue, which throws for negatives.
                fullValueString = valueStrAttr.Value;
                if (double.TryParse(fullValueString, out double result))
                {
                    Value = result;
                }
            }
            else
            {
                SetValue(xml.Attribute("Value").Value);
            }

            var digitsAttr = xml.Attribute("Digits");
            if (digitsAttr != null && int.TryParse(digitsAttr.Value, out int digits))
            {
                // A stored Digits is clamped by ValidateDigits; without one, Digits is counted
                // from Value.ToString().
                Digits = ValidateDigits(digits);
            }
            else
            {
                UpdateDigits(Value.ToString());
            }
        }

        public override System.Xml.Linq.XElement ToXml()
        {
            var xml = base.ToXml();
            xml.Add(new System.Xml.Linq.XAttribute("ValueStr", fullValueString));
            xml.Add(new System.Xml.Linq.XAttribute("Digits", Digits));
            return xml;
        }

        private void UpdateDigits(string vStr)
        {
            var decimalStrArray = vStr.Split(['.']);
            switch (decimalStrArray.Length)
            {
                case 1:
                    // Example: 1234 gives 4, and 12.50 gives 2 + 2 = 4. A string with more than
                    // one point gives MaxDigits, and every result is capped at 15.
                    Digits = decimalStrArray[0].Length;
                    break;
                case 2:
                    Digits = decimalStrArray[0].Length + decimalStrArray[1].Length;
                    break;
                default:
                    Digits = MaxDigits;
                    break;
            }
            Digits = Math.Min(Digits, MaxDigits);
        }

        private void SetValue(string value)
        {
            if (value == ".")
            {
                // A lone point is read as 0. before parsing, and the stored string is the adjusted
                // one.
                value = "0.";
            }
            Value = double.Parse(value);
            fullValueString = value;
            // Value and fullValueString are already assigned when the negative check throws.
            if (Value < 0)
            {
                throw new SymException("Value properties must have a value >= zero");
            }
        }

        public override IProperty CloneMe()
        {
            return new ValueProperty(this);
        }

        public override bool IsSameAs(IProperty property)
        {
            // Ignores Digits and display mode, so 12.5 shown with 3 or with 2 digits counts as the
            // same value.
            return property is ValueProperty other && other.fullValueString == fullValueString;
        }

        public override bool IsExactSameAs(IProperty property)
        {
            return property is ValueProperty other && other.Digits == Digits && other.fullValueString == fullValueString;
        }

        internal MathInfo GetTypeExpression()
        {
            // A value with no fractional part, such as 3.0, is typed integer, while 3.5 is typed
            // real.
            return Value % 1 == 0 ? Predefined.TypeInteger : Predefined.TypeReal;
        }

        private int ValidateDigits(int digits)
        {
            // Digits is raised to at least the number of integer-part digits, and never below 1,
            // then capped at MaxDigits. Example: for 1234.5, Log10 is about 3.09, so SetDigits(2)
            // becomes 4. For 0.5, Log10 is negative, so the floor is 1.
            var maxDigAdjust = (int)Math.Ceiling(Math.Log10(Value));
            maxDigAdjust = Math.Max(maxDigAdjust, 1);
            digits = Math.Max(digits, maxDigAdjust);
            digits = Math.Min(digits, MaxDigits);
            return digits;
        }

        internal ValueProperty SetDigits(int newDigits)
        {
            newDigits = ValidateDigits(newDigits);
            return new ValueProperty(this, newDigits);
        }

        public ValueProperty SetFullDisplay(bool fullDisplay)
        {
            if (fullDisplay != fullDisplayMode)
            {
                // Returns a new instance when the mode changes and this same instance otherwise.
                return new ValueProperty(this) { fullDisplayMode = fullDisplay };
            }
            return this;
        }
    }
}
