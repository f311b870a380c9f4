/*
 * Computes numeric and boolean values of MathInfo expression trees by recursion.
 * EvaluateExpression handles Num and True/False leaves itself, then dispatches on parameter count
 * and on the namespace name (Math, Logic or Core), and each branch evaluates its parameters the
 * same way. Results travel as EvalResult objects whose Status marks a number, a boolean, errors or
 * nothing usable (None), and BuildNotSuccessResult carries parameter errors upward. Evaluate and
 * IntegerEvaluate wrap this and turn a valid result into a MathInfo. Other zero-parameter names
 * resolve through a Value property found via the ITypeComparer.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    public static class Evaluator
    {
        /// <summary>
        /// Each name is matched against MathCommon.NameList.GetName of an expression's NameID,
        /// always together with a namespace check. This lets the same name, such as And or Or, be
        /// served separately by a Math branch and a Logic branch.
        /// </summary>
        public const string OS_Minus = "Minus";
        public const string OS_NotEqual = "NotEqual";
        private const string OS_Num = "Num";
        private const string OS_Add = "Add";
        private const string OS_Sub = "Sub";
        private const string OS_Mult = "Mult";
        private const string OS_Div = "Div";
        private const string OS_GCD = "GCD";
        private const string OS_Modulo = "Modulo";
        private const string OS_Root = "Root";
        private const string OS_And = "And";
        private const string OS_Or = "Or";
        private const string OS_Not = "Not";
        private const string OS_Conditional = "Conditional";
        private const string OS_BiConditional = "BiConditional";
        private const string OS_IsMember = "IsMember";
        private const string OS_Subtype = "Subtype";
        private const string OS_GrThan = "GreaterThan";
        private const string OS_LessThan = "LessThan";
        private const string OS_GTE = "GTE";
        private const string OS_LTE = "LTE";
        private const string OS_Equal = "Equal";
        private const string OS_Power = "Power";
        private const string OS_Sqrt = "Sqrt";
        private const string OS_Factorial = "Factorial";
        private const string OS_PochhammerSymbol = "PochhammerSymbol";
        private const string OS_Abs = "Abs";
        private const string OS_Floor = "Floor";
        private const string OS_SciNum = "SciNum";
        private const string OS_Infinity = "Infinity";
        private const string OS_Sin = "Sine";
        private const string OS_Cos = "Cosine";
        private const string OS_Tan = "Tangent";
        private const string OS_Cot = "Cotangent";
        private const string OS_Sec = "Secant";
        private const string OS_Csc = "Cosecant";
        private const string OS_ArcSin = "ArcSine";
        private const string OS_ArcCos = "ArcCosine";
        private const string OS_ArcTan = "ArcTangent";
        private const string OS_ArcCot = "ArcCotangent";
        private const string OS_ArcSec = "ArcSecant";
        private const string OS_ArcCsc = "ArcCosecant";
        private const string OS_Sinh = "Sinh";
        private const string OS_Cosh = "Cosh";
        private const string OS_Tanh = "Tanh";
        private const string OS_Coth = "Coth";
        private const string OS_Sech = "Sech";
        private const string OS_Csch = "Csch";
        private const string OS_ArcSinh = "ArcSinh";
        private const string OS_ArcCosh = "ArcCosh";
        private const string OS_ArcTanh = "ArcTanh";
        private const string OS_ArcCoth = "ArcCoth";
        private const string OS_ArcSech = "ArcSech";
        private const string OS_ArcCsch = "ArcCsch";
        private const string OS_Ln = "Ln";
        private const string OS_Log = "Log";

        /// <summary>
        /// Checks if the expression is managed by the evaluator
        ///   In other words, the Evaluate(expr, typeComparer) will parse this expression
        ///   If all parameters are numeric
        /// </summary>
        /// <param name="nameId"></param>
        /// <returns></returns>
        internal static bool IsEvaluatedObject(int nameId)
        {
            // True only when the namespace is Math and the bare name is in this list. Parameter
            // count and parameter types are not examined, so a true answer does not promise that
            // Evaluate will produce a value.
            if (MathCommon.NameList.GetNamespaceName(nameId) == "Math")
            {
                switch (MathCommon.NameList.GetName(nameId))
                {
                    case OS_Abs:
                    case OS_Add:
                    case OS_And:
                    case OS_Div:
                    case OS_GCD:
                    case OS_GTE:
                    case OS_LTE:
                    case OS_Log:
                    case OS_Not:
                    case OS_Num:
                    case OS_Sub:
                    case OS_ArcCos:
                    case OS_Cot:
                    case OS_Factorial:
                    case OS_ArcCosh:
                    case OS_ArcCoth:
                    case OS_ArcCsch:
                    case OS_ArcSech:
                    case OS_Tan:
                    case OS_ArcSin:
                    case OS_ArcSinh:
                    case OS_ArcTanh:
                    case OS_ArcTan:
                    case OS_BiConditional:
                    case OS_Conditional:
                    case OS_GrThan:
                    case OS_Cos:
                    case OS_Modulo:
                    case OS_SciNum:
                    case OS_Sec:
                    case OS_Cosh:
                    case OS_Coth:
                    case OS_Root:
                    case OS_Csch:
                    case OS_Mult:
                    case OS_Sech:
                    case OS_Sin:
                    case OS_Sinh:
                    case OS_Sqrt:
                    case OS_Tanh:
                    case OS_Csc:
                    case OS_Infinity:
                    case OS_IsMember:
                    case OS_LessThan:
                    case OS_NotEqual:
                    case OS_Equal:
                    case OS_Floor:
                    case OS_Minus:
                    case OS_Power:
                    case OS_Ln:
                    case OS_Or:
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public static MathInfo Evaluate(MathInfo expr, ITypeComparer typeComparer)
        {
            // A bare Num is already a value, so null is returned. This is the same answer given
            // for an expression that cannot be evaluated.
            if (expr.NameID == NamesMath.Num)
            {
                return null;
            }

            // Every other expression, including True and False leaves, goes through the full
            // recursive evaluation.
            EvalResult rslt = EvaluateExpression(expr, typeComparer);

            // A null result and a non-Valid result both map to null, so callers only ever receive
            // a MathInfo when evaluation succeeded as EvalResult defines it.
            if (rslt == null || rslt.Valid == false)
            {
                return null;
            }

            // The MathInfo returned is whatever BuildResult makes of the computed result with this
            // type comparer.
            MathInfo retN = rslt.BuildResult(typeComparer);
            return retN;
        }

        public static EvalResult EvaluateExpression(MathInfo expr, ITypeComparer typeComparer)
        {
            // Leaves are recognised by NameID before the parameter-count switch. Otherwise a
            // zero-parameter True or False would fall into the zero-parameter path and be looked
            // up as a Value property.
            if (expr.NameID == NamesMath.Num)
            {
                return EvalNum(expr);
            }
            
            if (expr.NameID == NamesLogic.True || expr.NameID == NamesLogic.False)
            {
                return EvalTrueFalse(expr);
            }

            // Three or more parameters go to EvalNParameterFunction. That path computes only Math
            // Add and Mult and Logic And and Or, and every other name there yields None.
            switch (expr.ParameterCount)
            {
                case 0:
                    return EvalZeroParameterFunction(expr, typeComparer);
                case 1:
                    return EvalOneParameterFunction(expr, typeComparer);
                case 2:
                    return EvalTwoParameterFunction(expr, typeComparer);
                default:
                    return EvalNParameterFunction(expr, typeComparer);
            }
        }

        /// <summary>
        /// Finds a property "Value: xxxx",  and evaluates the xxxx part
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="typeComparer"></param>
        /// <returns></returns>
        internal static EvalResult EvaluateValueProperty(MathInfo expr, ITypeComparer typeComparer)
        {
            // With no definition, or no property shaped Value(x), the loop finds nothing and the
            // method returns None.
            IObjectDefinition def = typeComparer.GetObjectDefinition(expr);

            if(def != null)
            {
                foreach(ObjectProperty property in def.GetProperties())
                {
                    if (property.Expression.NameID == NamesCore.Value &&
                        property.Expression.ParameterCount == 1)
                    {
                        // ExprInfo is filled lazily on first use. The Parameter(1) read below
                        // needs UpdateTypeInfo to have run first.
                        if(property.ExprInfo == null)
                        {
                            property.UpdateTypeInfo(typeComparer);
                        }

                        // Only the first matching Value property is used, because this branch
                        // always returns.
                        EvalResult result = Evaluator.EvaluateExpression(property.ExprInfo.Parameter(1), typeComparer);
                        // When x does not reduce to a number or boolean, the unevaluated x is
                        // handed back with status Expression instead of a failure.
                        if(result == null || ! result.Valid)
                        {
                            result = new EvalResult(EvaluateStatus.Expression)
                            {
                                Expression = property.ExprInfo.Parameter(1)
                            };
                        }

                        return result;
                    }
                }
            }

            return new EvalResult(EvaluateStatus.None);
        }

        /// <summary>
        /// Evaluate the expression.  Return the result if an integer value is found,
        ///   otherwise return null
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="typeComparer"></param>
        /// <returns></returns>
        internal static MathInfo IntegerEvaluate(MathInfo expr, ITypeComparer typeComparer)
        {
            // Because Evaluate returns null for a bare Num, a plain number passed here also yields
            // null. Only computed expressions such as Add(2, 2) can come back as a number.
            MathInfo info = Evaluate(expr, typeComparer);

            if(info != null)
            {
                if(info.NameID == NamesMath.Num)
                {
                    // The whole-number test uses x % 1 == 0. For example, 7.0 % 1 is 0 and passes,
                    // while 7.5 % 1 is 0.5 and gives null.
                    if((info.Value.Value % 1) == 0)
                    {
                        return info;
                    }
                }
                else if (info.NameID == NamesMath.Minus && info.Parameter(1).Value.Value % 1 == 0)
                {
                    return info;
                }
            }
            
            return null;
        }

        private static EvalResult EvalZeroParameterFunction(MathInfo expr, ITypeComparer typeComparer)
        {
            string space = MathCommon.NameList.GetNamespaceName(expr.NameID);
            string name = MathCommon.NameList.GetName(expr.NameID);

            // Infinity is the only zero-parameter name computed directly. Since the count here is
            // zero, EvalNumericResult always takes its numeric branch and returns positive
            // infinity.
            if(space == "Math" && name == OS_Infinity)
            {
                return EvalNumericResult(expr, double.PositiveInfinity);
            }

            // Any other zero-parameter name, inside or outside Math, is resolved through its Value
            // property.
            return EvaluateValueProperty(expr, typeComparer);
        }

        private static EvalResult EvalOneParameterFunction(MathInfo expr, ITypeComparer typeComparer)
        {
            string space = MathCommon.NameList.GetNamespaceName(expr.NameID);
            string name = MathCommon.NameList.GetName(expr.NameID);

            if(space == "Math")
            {
                // The operand is evaluated first. Only a Numeric operand reaches the switch, and
                // anything else goes to the else branch below.
                EvalResult param1Result =  EvaluateExpression(expr.Parameter(1), typeComparer);

                if (param1Result.Status == EvaluateStatus.Numeric)
                {
                    // Value is set by the matching case. An unknown Math name discards this object
                    // and returns None, even though the operand was numeric.
                    EvalResult result = new EvalResult(EvaluateStatus.Numeric);

                    switch (name)
                    {
                        case OS_Minus:
                            result.Value = -param1Result.Value;
                            break;
                        // Double math here does not throw: out-of-domain inputs give NaN or
                        // infinity, for example Sqrt(-4) is NaN. Such values are still returned
                        // with status Numeric.
                        case OS_Sqrt:
                            result.Value = Math.Sqrt(param1Result.Value);
                            break;
                        case OS_Factorial:
                            // Factorial accepts whole numbers from 0 to 100 only, and 100! is
                            // about 9.33e157, still inside double range. An input of 101 or -1
                            // hits the range error first, while 3.5 passes the range check but
                            // fails the Truncate test.
                            if (param1Result.Value > 100.0 || param1Result.Value < 0)
                            {
                                result.Status = EvaluateStatus.Error;
                                result.Errors.Add(new ErrorMessage("Value out of range"));
                            }
                            else if (param1Result.Value == Math.Truncate(param1Result.Value))
                            {
                                // The int cast is exact because the value was just shown to equal
                                // its own truncation and lies in 0..100.
                                result.Value = Calculators.Factorial((int) param1Result.Value);
                            }
                            else
                            {
                                result.Status = EvaluateStatus.Error;
                                result.Errors.Add(new ErrorMessage("Attempt to calculate factorial on a non-integer value"));
                            }
                            break;
                        case OS_Abs:
                            result.Value = Math.Abs(param1Result.Value);
                            break;
                        case OS_Floor:
                            result.Value = Math.Floor(param1Result.Value);
                            break;
                        case OS_Sin:
                            result.Value = Math.Sin(param1Result.Value);
                            break;
                        case OS_Cos:
                            result.Value = Math.Cos(param1Result.Value);
                            break;
                        case OS_Tan:
                            result.Value = Math.Tan(param1Result.Value);
                            break;
                        // The reciprocal functions divide 1 by the base function. In double
                        // arithmetic a zero denominator gives infinity rather than an exception,
                        // so Cot(0) = 1 / Tan(0) = positive infinity.
                        case OS_Cot:
                            result.Value = 1 / Math.Tan(param1Result.Value);
                            break;
                        case OS_Sec:
                            result.Value = 1 / Math.Cos(param1Result.Value);
                            break;
                        case OS_Csc:
                            result.Value = 1 / Math.Sin(param1Result.Value);
                            break;
                        case OS_ArcSin:
                            // Math.Asin and Math.Acos return NaN outside [-1, 1], and that NaN is
                            // stored as a Numeric value.
                            result.Value = Math.Asin(param1Result.Value);
                            break;
                        case OS_ArcCos:
                            result.Value = Math.Acos(param1Result.Value);
                            break;
                        case OS_ArcTan:
                            result.Value = Math.Atan(param1Result.Value);
                            break;
                        case OS_ArcCot:
                            // The inverse reciprocal and inverse hyperbolic functions use the
                            // private helpers below, which are written with logarithms and basic
                            // identities.
                            result.Value = ArcCotangent(param1Result.Value);
                            break;
                        case OS_ArcSec:
                            result.Value = ArcSecant(param1Result.Value);
                            break;
                        case OS_ArcCsc:
                            result.Value = ArcCosecant(param1Result.Value);
                            break;
                        case OS_Sinh:
                            result.Value = Math.Sinh(param1Result.Value);
                            break;
                        case OS_Cosh:
                            result.Value = Math.Cosh(param1Result.Value);
                            break;
                        case OS_Tanh:
                            result.Value = Math.Tanh(param1Result.Value);
                            break;
                        case OS_Coth:
                            result.Value = 1 / Math.Tanh(param1Result.Value);
                            break;
                        case OS_Sech:
                            result.Value = 1 / Math.Cosh(param1Result.Value);
                            break;
                        case OS_Csch:
                            result.Value = 1 / Math.Sinh(param1Result.Value);
                            break;
                        case OS_ArcSinh:
                            result.Value = ArcSinh(param1Result.Value);
                            break;
                        case OS_ArcCosh:
                            result.Value = ArcCosh(param1Result.Value);
                            break;
                        case OS_ArcTanh:
                            result.Value = ArcTanh(param1Result.Value);
                            break;
                        case OS_ArcCoth:
                            result.Value = ArcCoth(param1Result.Value);
                            break;
                        case OS_ArcSech:
                            result.Value = ArcSech(param1Result.Value);
                            break;
                        case OS_ArcCsch:
                            result.Value = ArcCsch(param1Result.Value);
                            break;
                        case OS_Ln:
                            // With one parameter, Ln is the natural log and Log is base 10, so
                            // Log(1000) is 3. The two-parameter Log path instead takes its base
                            // from the second parameter.
                            result.Value = Math.Log(param1Result.Value);
                            break;
                        case OS_Log:
                            result.Value = Math.Log10(param1Result.Value);
                            break;
                        default:
                            return new EvalResult(EvaluateStatus.None);
                    }

                    return result;
                }
                else
                {
                    // For a non-numeric operand, its errors are copied up when it failed with
                    // Error; otherwise the answer is None.
                    return BuildNotSuccessResult(param1Result, null);
                }
            }
            else if (space == "Logic")
            {
                // Logic names with one parameter need a Boolean operand. Not negates it, and And
                // or Or of a single operand is that operand's value, so And(True) is true. A
                // non-Boolean operand falls to the None return at the end without copying its
                // errors.
                EvalResult param1Result = EvaluateExpression(expr.Parameter(1), typeComparer);

                if(param1Result.Status == EvaluateStatus.Boolean)
                {
                    EvalResult result = new EvalResult(EvaluateStatus.Boolean);

                    switch (name)
                    {
                        case OS_Not:
                            result.BooleanValue = !param1Result.BooleanValue;
                            return result;
                        case OS_And:
                            result.BooleanValue = param1Result.BooleanValue;
                            return result;
                        case OS_Or:
                            result.BooleanValue = param1Result.BooleanValue;
                            return result;
                        default:
                            return new EvalResult(EvaluateStatus.None);
                    }
                }
            }

            return new EvalResult(EvaluateStatus.None);
        }

        /// <summary>
        /// Uses arccot x = π/2 − atan x, which gives results in (0, π). For example, x = 1 gives
        /// π/4 and x = −1 gives 3π/4.
        /// </summary>
        private static double ArcCotangent(double x)
        {
            return Math.PI / 2 - Math.Atan(x);
        }

        /// <summary>
        /// Computes arcsec x = acos(1/x), so x = 2 gives π/3. For |x| &lt; 1 the argument leaves
        /// [-1, 1] and the result is NaN.
        /// </summary>
        private static double ArcSecant(double x)
        {
            return Math.Acos(1.0 / x);
        }

        private static double ArcCosecant(double x)
        {
            // π/2 minus arcsec x equals asin(1/x). For example, x = 2 gives π/2 − π/3 = π/6.
            return Math.PI / 2 - ArcSecant(x);
        }

        private static double ArcSinh(double x)
        {
            // ln(x + √(x² + 1)) is defined for every real x; x = 0 gives ln 1 = 0.
            return Math.Log(x + Math.Sqrt(x * x + 1));
        }

        private static double ArcCosh(double x)
        {
            // Defined for x ≥ 1, where x = 1 gives ln 1 = 0. For x < 1 the square root is NaN.
            return Math.Log(x + Math.Sqrt(x * x - 1));
        }

        private static double ArcTanh(double x)
        {
            // ½·(ln(1 + x) − ln(1 − x)) is finite for −1 < x < 1; x = 0 gives 0.
            return 0.5 * (Math.Log(x + 1) - Math.Log(1 - x));
        }

        private static double ArcCoth(double x)
        {
            // This is the ArcTanh form applied to 1/x, so it is finite for |x| > 1. For example, x
            // = 2 gives ½·(ln 1.5 − ln 0.5) = ½·ln 3.
            return 0.5 * (Math.Log(1.0 / x + 1) - Math.Log(1 - 1.0 / x));
        }

        private static double ArcSech(double x)
        {
            // Finite for 0 < x ≤ 1. At x = 1 the first root is 0, so the result is ln(0·√2 + 1) =
            // 0.
            return Math.Log(Math.Sqrt(1.0 / x - 1) * Math.Sqrt(1.0 / x + 1) + 1.0 / x);
        }
        
        private static double ArcCsch(double x)
        {
            // ln(√(1/x² + 1) + 1/x); for example, x = 1 gives ln(√2 + 1) ≈ 0.881.
            return Math.Log(Math.Sqrt(1.0 / (x * x) + 1) + 1.0 / x);
        }

        private static EvalResult EvalTwoParameterFunction(MathInfo expr, ITypeComparer typeComparer)
        {
            // Parameters are only extracted here; each namespace helper decides what to do with
            // them. The Math and Logic helpers evaluate both, while the Core helper works on the
            // unevaluated expressions.
            MathInfo param1 = expr.Parameter(1);
            MathInfo param2 = expr.Parameter(2);

            string space = MathCommon.NameList.GetNamespaceName(expr.NameID);
            string name = MathCommon.NameList.GetName(expr.NameID);

            if (space == "Math")
            {
                return EvalTwoParameterResultMath(name, param1, param2, typeComparer);
            }
            else if (space == "Logic")
            {
                return EvalTwoParameterLogic(name, param1, param2, typeComparer);
            }
            else if (space == "Core")
            {
                // The Core helper takes its arguments in a different order from the other two
                // helpers.
                return EvalTwoParameterCore(typeComparer, param1, param2, name);
            }

            return new EvalResult(EvaluateStatus.None);
        }

        private static EvalResult EvalTwoParameterCore(ITypeComparer typeComparer, MathInfo param1, MathInfo param2, string name)
        {
            // Core answers are Boolean only when decided. Every undecided case falls through to
            // None rather than false.
            EvalResult result = new EvalResult(EvaluateStatus.Boolean);

            switch (name)
            {
                case OS_IsMember:
                {
                    // Membership is tested only against an explicit Set, comparing param1 with
                    // each member through IsSameAs and returning true at the first hit. A miss, or
                    // a container that is not a Set, gives None, not false.
                    if (param2.NameID == NamesCore.Set)
                    {
                        foreach (MathInfo member in param2)
                        {
                            if (param1.IsSameAs(member))
                            {
                                result.BooleanValue = true;
                                return result;
                            }
                        }
                    }
                    break;
                }
                case OS_Subtype:
                {
                    // The tri-state answer maps Yes to true and No to false. Any other value
                    // leaves the question open, and the result is None.
                    TriState triResult = typeComparer.IsSubTypeTri(param1, param2);

                    if (triResult == TriState.Yes)
                    {
                        result.BooleanValue = true;
                        return result;
                    }
                    else if (triResult == TriState.No)
                    {
                        result.BooleanValue = false;
                        return result;
                    }
                    break;
                }
            }

            return new EvalResult(EvaluateStatus.None);
        }

        private static EvalResult EvalTwoParameterLogic(string name, MathInfo param1, MathInfo param2, ITypeComparer typeComparer)
        {
            // Both sides are evaluated up front, before the name is checked, so an unknown name
            // still pays for both evaluations.
            EvalResult param1Result = EvaluateExpression(param1, typeComparer);
            EvalResult param2Result = EvaluateExpression(param2, typeComparer);
            EvalResult result = new EvalResult(EvaluateStatus.Boolean);

            switch (name)
            {
                case OS_Equal:
                case OS_NotEqual:
                    {
                        // Equality prefers computed values. Two Numeric sides compare their
                        // numbers exactly with ==, so Equal(Add(1, 1), 2) is true, and two Boolean
                        // sides compare their flags. Null, mixed or non-value sides fall back to
                        // IsSameAs on the expressions themselves.
                        if (param1Result == null || param2Result == null)
                        {
                            result.BooleanValue = param1.IsSameAs(param2);
                        }
                        else if (param1Result.Status == EvaluateStatus.Numeric && param2Result.Status == EvaluateStatus.Numeric)
                        {
                            result.BooleanValue = (param1Result.Value == param2Result.Value);
                        }
                        else if (param1Result.Status == EvaluateStatus.Boolean && param2Result.Status == EvaluateStatus.Boolean)
                        {
                            result.BooleanValue = (param1Result.BooleanValue == param2Result.BooleanValue);
                        }
                        else
                        {
                            result.BooleanValue = param1.IsSameAs(param2);
                        }

                        // NotEqual reuses the same comparison and only flips the flag at the end.
                        if (name == OS_NotEqual)
                        {
                            result.BooleanValue = !result.BooleanValue;
                        }
                        
                        break;
                    }
                case OS_And:
                {
                    // Each binary connective needs both sides Boolean. Otherwise the shared result
                    // is marked None and returned with no value set.
                    if (param1Result != null && param2Result != null &&
                        param1Result.Status == EvaluateStatus.Boolean && param2Result.Status == EvaluateStatus.Boolean)
                    {
                        result.BooleanValue = param1Result.BooleanValue && param2Result.BooleanValue;
                    }
                    else
                    {
                        result.Status = EvaluateStatus.None;
                    }

                    break;
                }
                case OS_Or:
                {
                    if (param1Result != null && param2Result != null &&
                        param1Result.Status == EvaluateStatus.Boolean && param2Result.Status == EvaluateStatus.Boolean)
                    {
                        result.BooleanValue = param1Result.BooleanValue || param2Result.BooleanValue;
                    }
                    else
                    {
                        result.Status = EvaluateStatus.None;
                    }

                    break;
                }
                case OS_Conditional:
                {
                    if (param1Result != null && param2Result != null &&
                        param1Result.Status == EvaluateStatus.Boolean && param2Result.Status == EvaluateStatus.Boolean)
                    {
                        // Material implication: false only when the premise is true and the
                        // conclusion false. For example, Conditional(False, False) is true.
                        result.BooleanValue = !param1Result.BooleanValue || param2Result.BooleanValue;
                    }
                    else
                    {
                        result.Status = EvaluateStatus.None;
                    }

                    break;
                }
                case OS_BiConditional:
                {
                    if (param1Result != null && param2Result != null &&
                        param1Result.Status == EvaluateStatus.Boolean && param2Result.Status == EvaluateStatus.Boolean)
                    {
                        // True when both sides agree, so False with False gives true and True with
                        // False gives false.
                        result.BooleanValue = (param1Result.BooleanValue == param2Result.BooleanValue);
                    }
                    else
                    {
                        result.Status = EvaluateStatus.None;
                    }

                    break;
                }
                default:
                    return new EvalResult(EvaluateStatus.None);
            }

            return result;
        }

        private static EvalResult EvalTwoParameterResultMath(string name, MathInfo param1, MathInfo param2, ITypeComparer typeComparer)
        {
            // Both operands are evaluated before the name is checked. If either is not Numeric,
            // errors from both sides are merged by BuildNotSuccessResult.
            EvalResult param1Result = EvaluateExpression(param1, typeComparer);
            EvalResult param2Result = EvaluateExpression(param2, typeComparer);

            if(param1Result != null && param2Result != null && 
                param1Result.Status == EvaluateStatus.Numeric && param2Result.Status == EvaluateStatus.Numeric)
            {
                EvalResult result = new EvalResult(EvaluateStatus.Numeric);

                switch (name)
                {
                    case OS_SciNum:
                        // SciNum(a, b) is a × 10^b, so SciNum(1.5, 3) = 1500.
                        result.Value = param1Result.Value * (Math.Pow(10, param2Result.Value));
                        return result;

                    case OS_Add:
                        result.Value = param1Result.Value + param2Result.Value;
                        return result;
                    case OS_Sub:
                        result.Value = param1Result.Value - param2Result.Value;
                        return result;
                    case OS_Mult:
                        result.Value = param1Result.Value * param2Result.Value;
                        return result;
                    case OS_Div:
                        // Division by zero does not throw for doubles: 1 / 0 is positive infinity
                        // and 0 / 0 is NaN, and both are returned as Numeric.
                        result.Value = param1Result.Value / param2Result.Value;
                        return result;
                    case OS_Power:
                        result.Value = Math.Pow(param1Result.Value, param2Result.Value);
                        return result;
                    case OS_Log:
                        // Log(a, b) takes b as the base, so Log(8, 2) = 3.
                        result.Value = Math.Log(param1Result.Value, param2Result.Value);
                        return result;
                    case OS_Modulo:
                        // The double remainder keeps the sign of the dividend, so Modulo(-7, 3) =
                        // -1.
                        result.Value = param1Result.Value % param2Result.Value;
                        return result;
                    case OS_Root:
                        // Root(a, n) is a^(1/n), so Root(16, 4) = 2. A negative a with a
                        // fractional exponent gives NaN.
                        result.Value = Math.Pow(param1Result.Value, 1.0 / param2Result.Value);
                        return result;
                    case OS_GCD:
                        // GCD is computed only when both parameters are typed Integer by their
                        // ExpressionType. The check looks at declared types, not at the evaluated
                        // numbers.
                        if (param1.ExpressionType.NameID == NamesTypes.Integer && param2.ExpressionType.NameID == NamesTypes.Integer)
                        {
                            try
                            {
                                // The long cast truncates toward zero, so 12.9 becomes 12.
                                long value1 = (long)param1Result.Value;
                                long value2 = (long)param2Result.Value;

                                // A zero on either side returns status None with Value 0 instead
                                // of calling GCD, whose division needs nonzero inputs.
                                if (value1 == 0 || value2 == 0)
                                {
                                    result.Value = 0;
                                    result.Status = EvaluateStatus.None;
                                }
                                else
                                {
                                    result.Value = GCD(value1, value2);
                                }
                            }
                            catch (Exception ex)
                            {
                                // Exceptions from the casts or from GCD become an Error result
                                // carrying the exception message.
                                result.Status = EvaluateStatus.Error;
                                result.Errors.Add(new ErrorMessage(ex.Message));
                            }
                        }
                        else
                        {
                            result.Status = EvaluateStatus.None;
                        }

                        return result;
                    case OS_PochhammerSymbol:
                        // Status starts as None and becomes Numeric only when both parameters are
                        // typed Integer and 0 < k ≤ x. Every other input gives None.
                        result.Status = EvaluateStatus.None;
                        if (param1.ExpressionType.NameID == NamesTypes.Integer && param2.ExpressionType.NameID == NamesTypes.Integer)
                        {
                            try
                            {
                                long value1 = (long) param1Result.Value; // x (from Pochhammer symbol)
                                long value2 = (long) param2Result.Value; // k (from Pochhammer symbol)
                                
                                if (value1 > 0 && value2 > 0 && value1 >= value2)
                                {
                                    long product = 1;

                                    // Multiplies the k numbers from x − k + 1 up to x, giving the
                                    // falling product x(x − 1)…(x − k + 1). For example, x = 5 and
                                    // k = 2 give 4 · 5 = 20.
                                    for (long i = value1 - value2 + 1; i <= value1; ++i)
                                    {
                                        // checked makes a long overflow throw OverflowException,
                                        // which the catch below turns into an Error.
                                        product = checked(product * i);
                                    }

                                    result.Value = product;
                                    result.Status = EvaluateStatus.Numeric;
                                }
                            }
                            catch (Exception ex)
                            {
                                result.Status = EvaluateStatus.Error;
                                result.Errors.Add(new ErrorMessage(ex.Message));
                            }
                        }

                        return result;
                    default:
                        // Names not handled above are tried as comparisons, which replace the
                        // numeric result with a Boolean one. Any other name gives None.
                        result = new EvalResult(EvaluateStatus.Boolean);
                        switch (name)
                        {
                            case OS_GrThan:
                                // Comparisons follow IEEE rules, so any comparison involving NaN
                                // is false.
                                result.BooleanValue = param1Result.Value > param2Result.Value;
                                return result;
                            case OS_LessThan:
                                result.BooleanValue = param1Result.Value < param2Result.Value;
                                return result;
                            case OS_GTE:
                                result.BooleanValue = param1Result.Value >= param2Result.Value;
                                return result;
                            case OS_LTE:
                                result.BooleanValue = param1Result.Value <= param2Result.Value;
                                return result;
                            default:
                                return new EvalResult(EvaluateStatus.None);
                        }
                }
            }
            else
            {
                return BuildNotSuccessResult(param1Result, param2Result);
            }
        }

        private static EvalResult EvalNParameterFunction(MathInfo expr, ITypeComparer typeComparer)
        {
            string space = MathCommon.NameList.GetNamespaceName(expr.NameID);
            string name = MathCommon.NameList.GetName(expr.NameID);

            if (space == "Math")
            {
                EvalResult result;

                switch (name)
                {
                    case OS_Add:
                        // Add folds every parameter into the new result's starting Value, while
                        // Mult sets its start to 1. A null or non-Numeric parameter stops the fold
                        // and returns None without passing its errors on.
                        result = new EvalResult(EvaluateStatus.Numeric);

                        // Parameters are taken by enumerating expr itself, in the order MathInfo
                        // yields them.
                        foreach (MathInfo param in expr)
                        {
                            EvalResult paramResult = EvaluateExpression(param, typeComparer);

                            if(paramResult == null)
                            {
                                return new EvalResult(EvaluateStatus.None);
                            }
                            else
                            {
                                if (paramResult.Status == EvaluateStatus.Numeric)
                                {
                                    result.Value += paramResult.Value;
                                }
                                else
                                {
                                    return new EvalResult(EvaluateStatus.None);
                                }
                            }
                        }

                        return result;
                    case OS_Mult:
                        result = new EvalResult(EvaluateStatus.Numeric)
                        {
                            Value = 1
                        };

                        foreach (MathInfo param in expr)
                        {
                            EvalResult paramResult = EvaluateExpression(param, typeComparer);
                            
                            if (paramResult == null)
                            {
                                return new EvalResult(EvaluateStatus.None);
                            }
                            else
                            {
                                if (paramResult.Status == EvaluateStatus.Numeric)
                                {
                                    result.Value *= paramResult.Value;
                                }
                                else
                                {
                                    return new EvalResult(EvaluateStatus.None);
                                }
                            }
                        }

                        return result;
                    default:
                        break;
                }
            }
            else if (space == "Logic")
            {
                // The Logic folds evaluate parameters in order and stop with None at the first
                // null or non-Boolean one. And starts from true, while Or starts from the result's
                // initial BooleanValue.
                EvalResult result = new EvalResult(EvaluateStatus.Boolean);
                
                switch (name)
                {
                    case OS_And:
                        result.BooleanValue = true;

                        foreach (MathInfo param in expr)
                        {
                            EvalResult paramResult = EvaluateExpression(param, typeComparer);

                            if (paramResult == null)
                            {
                                return new EvalResult(EvaluateStatus.None);
                            }
                            else
                            {
                                if (paramResult.Status == EvaluateStatus.Boolean)
                                {
                                    // Parameters are still evaluated after the flag turns false. A
                                    // later non-Boolean parameter therefore still makes the answer
                                    // None: And(False, x) with a non-Boolean x gives None, not
                                    // false.
                                    result.BooleanValue = result.BooleanValue && paramResult.BooleanValue;
                                }
                                else
                                {
                                    return new EvalResult(EvaluateStatus.None);
                                }
                            }
                        }

                        return result;
                    case OS_Or:
                        foreach(MathInfo param in expr)
                        {
                            EvalResult paramResult = EvaluateExpression(param, typeComparer);

                            if (paramResult == null)
                            {
                                return new EvalResult(EvaluateStatus.None);
                            }
                            else
                            {
                                if (paramResult.Status == EvaluateStatus.Boolean)
                                {
                                    // Likewise, Or(True, x) with a non-Boolean x gives None, not
                                    // true.
                                    result.BooleanValue = result.BooleanValue || paramResult.BooleanValue;
                                }
                                else
                                {
                                    return new EvalResult(EvaluateStatus.None);
                                }
                            }
                        }

                        return result;
                    default:
                        break;
                }
            }

            return new EvalResult(EvaluateStatus.None);
        }

        public static EvalResult BuildNotSuccessResult(EvalResult param1Result, EvalResult param2Result)
        {
            // Starts as None and turns into Error when either input failed with Error, collecting
            // param1's messages before param2's. A null or non-Error input adds nothing.
            EvalResult result = new EvalResult(EvaluateStatus.None);
            
            if(param1Result != null)
            {
                if(param1Result.Status == EvaluateStatus.Error)
                {
                    result.Status = EvaluateStatus.Error;
                    result.Errors.AddRange(param1Result.Errors);
                }
            }

            if (param2Result != null)
            {
                if (param2Result.Status == EvaluateStatus.Error)
                {
                    result.Status = EvaluateStatus.Error;
                    result.Errors.AddRange(param2Result.Errors);
                }
            }

            return result;
        }

        private static EvalResult EvalNum(MathInfo expr)
        {
            // Pending is only a starting state: a Value property makes the result Numeric, and a
            // missing one makes it None.
            EvalResult result = new EvalResult(EvaluateStatus.Pending);
            ValueProperty valueInfo = expr.Value;
            
            if (valueInfo != null)
            {
                result.Value = valueInfo.Value;
                result.Status = EvaluateStatus.Numeric;
            }
            else
            {
                result.Status = EvaluateStatus.None;
            }

            return result;
        }

        private static EvalResult EvalNumericResult(MathInfo expr, double value)
        {
            EvalResult result = new EvalResult(EvaluateStatus.Numeric);

            // Valid only with zero parameters. Otherwise the result becomes Error and names the
            // expression and its parameter count.
            if(expr.ParameterCount == 0)
            {
                result.Value = value;
            }
            else
            {
                result.Status = EvaluateStatus.Error;
                string name = MathCommon.NameList.GetName(expr.NameID);
                result.Errors.Add(new ErrorMessage(String.Format("Attempt to evaluate instance of \"{0}\" with parameter count = {1}.  \"{0}\" is expected to have zero parameters.", name, expr.ParameterCount)));
            }

            return result;
        }

        private static EvalResult EvalTrueFalse(MathInfo expr)
        {
            EvalResult result = new EvalResult(EvaluateStatus.Boolean);

            // True and False must have no parameters. With any parameters the result is an Error
            // naming the expression and the count found.
            if (expr.ParameterCount == 0)
            {
                if (expr.NameID == NamesLogic.True)
                {
                    result.BooleanValue = true;
                }
                else if (expr.NameID == NamesLogic.False)
                {
                    result.BooleanValue = false;
                }
            }
            else
            {
                result.Status = EvaluateStatus.Error;
                string name = MathCommon.NameList.GetName(expr.NameID);
                result.Errors.Add(new ErrorMessage(String.Format("The boolean expression {0} can't have parameters - {1} parameters found", name, expr.ParameterCount)));
            }

            return result;
        }

        /// <summary>
        /// Find the GCD the long way (as opposed to finding the prime factors)
        /// 
        /// This is the Euclid algorithm, which will always terminate.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        private static long GCD(long a, long b)
        {
            long swap;

            // Works on absolute values and puts the smaller one in f, so signs do not matter and
            // the remainder is never negative. Math.Abs throws OverflowException for
            // long.MinValue, which the caller's catch records as an error.
            long f = Math.Abs(a);
            long g = Math.Abs(b);

            if (f > g)
            {
                swap = f;
                f = g;
                g = swap;
            }

            long f_ = g / f;
            
            // g − (g / f)·f is the remainder of g by f under integer division. f must be nonzero
            // here, which the caller ensures by rejecting zeros.
            swap = g - f_ * f;
            
            // Recurses on (f, remainder) until the remainder is zero. For GCD(12, 18): f = 12, g =
            // 18, remainder 6; then GCD(12, 6): f = 6, g = 12, remainder 0, so 6 is returned.
            if(swap != 0)
            {
                return GCD(f, swap);
            }

            return f;
        }
    }
}
