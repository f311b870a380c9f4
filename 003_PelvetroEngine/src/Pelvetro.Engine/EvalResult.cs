/*
 * Turns an evaluation outcome into a MathInfo expression. BuildResult dispatches on Status:
 * Boolean yields the predefined true or false constant, Numeric goes through BuildNumber unless
 * the value is infinite or NaN, Expression returns the stored Expression, and any other status
 * throws SymException. BuildNumber picks a plain Num node, a SciNum node holding mantissa and
 * exponent, or a Minus node wrapping the magnitude. It recurses to build signs and the parts of a
 * scientific number.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine;

public class EvalResult
{
    /// <summary>
    /// Magnitudes at or above the high threshold, or nonzero but below the low one, are written in
    /// scientific form; zero never is.
    /// </summary>
    private const double sciNumThresholdHi = 1e14;
    private const double sciNumThresholdLow = .0001;
    public double Value;
    public bool BooleanValue;
    public EvaluateStatus Status;
    public List<IErrorMessage> Errors;
    public MathInfo Expression;

    /// <summary>
    /// Only Numeric and Boolean count as valid; an Expression result does not, even though
    /// BuildResult returns it.
    /// </summary>
    public bool Valid
    {
        get
        {
            return Status == EvaluateStatus.Numeric || Status == EvaluateStatus.Boolean;
        }
    }

    public EvalResult(EvaluateStatus status)
    {
        Status = status;
        Errors = new List<IErrorMessage>();
        BooleanValue = false;
    }

    public MathInfo BuildResult(ITypeComparer typeComparer)
    {
        if (Status == EvaluateStatus.Boolean)
        {
            return BuildBoolean(BooleanValue);
        }

        if (Status == EvaluateStatus.Numeric)
        {
            if (double.IsPositiveInfinity(Value))
            {
                return BuildInfinity(typeComparer);
            }

            if (double.IsNegativeInfinity(Value))
            {
                // Negative infinity becomes Minus applied to the Infinity node.
                return BuildNegativeNumber(BuildInfinity(typeComparer), typeComparer);
            }

            if (double.IsNaN(Value))
            {
                // NaN has no expression form, so callers get null instead of a node.
                return null;
            }

            return BuildNumber(Value, typeComparer);
        }

        if (Status == EvaluateStatus.Expression)
        {
            return Expression;
        }

        throw new SymException("Invalid status in BuildResult");
    }

    /// <summary>
    /// Example: 2.5e15 goes to BuildSciNum, -0.00003 becomes Minus around the scientific form of
    /// 0.00003, and -42 becomes Minus(Num 42). NaN fails every comparison and reaches the throw.
    /// </summary>
    public static MathInfo BuildNumber(double value, ITypeComparer typeComparer)
    {
        if (value >= sciNumThresholdHi || (value > 0 && value < sciNumThresholdLow))
        {
            return BuildSciNum(value, typeComparer);
        }
        else if (value <= -sciNumThresholdHi || (value < 0 && value > -sciNumThresholdLow))
        {
            return BuildNegativeNumber(BuildSciNum(Math.Abs(value), typeComparer), typeComparer);
        }
        else if (value >= 0)
        {
            return BuildPositiveNumber(value, typeComparer);
        }
        else if (value < 0)
        {
            return BuildNegativeNumber(BuildNumber(Math.Abs(value), typeComparer), typeComparer);
        }

        throw new SymException(string.Format("Invalid numeric value - {0}", value.ToString()));
    }

    private static MathInfo BuildSciNum(double value, ITypeComparer typeComparer)
    {
        // For 2.5e15, power is floor(log10) = 15 and number is 2.5; for 0.00003, power is -5 and
        // number is about 3. The exponent is built through BuildNumber, so a negative exponent
        // gets its own Minus node.
        int power = (int)Math.Floor(Math.Log10(value));
        double number = value / Math.Pow(10, power);

        MathInfo powerExpr = BuildNumber(power, typeComparer);
        MathInfo numberExpr = BuildNumber(number, typeComparer);

        return new MathInfo(
            NamesMath.SciNum,
            MathCommon.GetParameters(numberExpr, powerExpr),
            null,
            Predefined.TypeReal,
            typeComparer);
    }

    private static MathInfo BuildBoolean(bool boolValue)
    {
        if (boolValue == true)
        {
            return Predefined.LogicTrue;
        }

        return Predefined.LogicFalse;
    }

    private static MathInfo BuildPositiveNumber(double value, ITypeComparer typeComparer)
    {
        var val = new ValueProperty(value);
        return new MathInfo(NamesMath.Num, null, new[] { val }, val.GetTypeExpression(), typeComparer);
    }

    /// <summary>
    /// Registers the name on every call; the negation keeps the operand's expression type.
    /// </summary>
    private static MathInfo BuildNegativeNumber(MathInfo number, ITypeComparer typeComparer)
    {
        var nameID = MathCommon.NameList.RegisterName("Minus", "Math");
        return new MathInfo(nameID, MathCommon.GetParameters(number), null, number.ExpressionType, typeComparer);
    }

    private static MathInfo BuildInfinity(ITypeComparer typeComparer)
    {
        var nameID = MathCommon.NameList.RegisterName("Infinity", "Math");
        return new MathInfo(nameID, null, null, Predefined.TypeReal, typeComparer);
    }
}
