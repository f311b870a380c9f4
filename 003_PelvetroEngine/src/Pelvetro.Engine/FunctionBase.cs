/*
 * Defines the base for internal functions and the built-in functions that derive from it. Each
 * function is identified by a name ID and declares its signature through GetTypes, which
 * GetObjectDefinitions passes to the data provider. Judging by the parameter counts checked in
 * Execute, GetTypes yields the parameter types followed by the result type. Execute receives the
 * whole call expression and reads its arguments with the 1-based Parameter. It returns the result,
 * or null when there is nothing to return. A wrong argument count also adds an error to the
 * context. IsCached defaults to true and Group to BuiltIn, and none of the functions here change
 * either.
 */
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.Engine
{
    public abstract class FunctionBase(int nameId) : IInternalFunction
    {
        /// <summary>
        /// Null means no result; callers get no value from this call.
        /// </summary>
        public abstract MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details);

        public int NameID { get; private set; } = nameId;
        public bool IsCached { get; protected set; } = true;
        public InternalFunctionGroup Group { get; protected set; } = InternalFunctionGroup.BuiltIn;

        /// <summary>
        /// Yields exactly one definition, built from NameID and the types from GetTypes, with null
        /// as the third argument.
        /// </summary>
        public virtual IEnumerable<IObjectDefinition> GetObjectDefinitions(IObjectDataProvider dataProvider)
        {
            yield return dataProvider.GenerateObjectDefinition(NameID, GetTypes(), null);
        }

        /// <summary>
        /// Empty by default, so a function that does not override it declares no types.
        /// </summary>
        protected virtual IEnumerable<MathOnlyObj> GetTypes()
        {
            yield break;
        }
    }

    /// <summary>
    /// Returns logic true when the argument or any nested subexpression carries a type error.
    /// HasTypeErrorFunction looks at the top node only.
    /// </summary>
    class ContainsTypeErrorFunction() : FunctionBase(NamesInternal.ContainsTypeError)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Bool);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The ContainsTypeError function must have one parameter."));
                return null;
            }

            MathInfo expr = exprInfo.Parameter(1);
            if (ContainsTypeError(expr))
            {
                return Predefined.LogicTrue;
            } else
            {
                return Predefined.LogicFalse;
            }
        }

        /// <summary>
        /// Depth-first walk that stops at the first node with a TypeErrorMsg.
        /// </summary>
        private static bool ContainsTypeError(MathInfo expr)
        {
            if (expr.TypeErrorMsg != null)
            {
                return true;
            } else
            {
                foreach (MathInfo subExpr in expr)
                {
                    if (ContainsTypeError(subExpr))
                    {
                        return true;
                    }
                }
            }
            return false;
        }
    }

    /// <summary>
    /// Takes a list of text letters and a number, and returns a text made of one letter repeated.
    /// </summary>
    class ConvertToLettersFunction() : FunctionBase(NamesInternal.ConvertToLetters)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Text);
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Text);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The ConvertToLetters function must have two parameters."));
                return null;
            }

            MathInfo letterListExpr = exprInfo.Parameter(1);
            MathInfo numberExpr = exprInfo.Parameter(2);
            ValueProperty numberValue = numberExpr.GetValue();
            if (numberValue != null)
            {
                // The cast to int drops any fractional part of the value.
                int number = (int)numberValue.Value;
                return TypeInferencer.Inference(MathCommon.NewText(BuildLetterString(letterListExpr, number)), context.TypeComparer, null);
            }

            return null;
        }

        /// <summary>
        /// Picks the letter by cycling through the list and repeats it once per completed pass, up
        /// to 10 times. Example: 26 letters and number 28 give length ceil(28/26) = 2 and index 27
        /// % 26 = 1, so the second letter appears twice. Number 1 gives the first letter once.
        /// </summary>
        private static string BuildLetterString(MathInfo letterListExpr, int number)
        {
            List<string> letterList = ConvertList(letterListExpr);
            int length = (int)System.Math.Ceiling(number / (double)letterList.Count);
            if (length > 10)
            {
                length = 10;
            }

            int index = (number - 1) % letterList.Count;
            string letter = letterList[index];
            string result = letter;
            while (length > 1)
            {
                result += letter;
                length--;
            }

            return result;
        }

        /// <summary>
        /// Keeps only Text items of a List expression whose text is not null. Any other expression
        /// yields an empty list.
        /// </summary>
        private static List<string> ConvertList(MathInfo letterListExpr)
        {
            List<string> result = [];

            if (letterListExpr.NameID == NamesCode.List)
            {
                foreach(MathInfo letter in letterListExpr)
                {
                    if (letter.NameID == NamesText.Text)
                    {
                        string letterString = letter.GetText();
                        if (letterString != null)
                        {
                            result.Add(letterString);
                        }
                    }
                }
            }

            return result;
        }
    }

    /// <summary>
    /// Converts the argument's value to a Roman numeral text with the flag false. The Small variant
    /// below differs only by passing true.
    /// </summary>
    class ConvertToRomanNumeralFunction() : FunctionBase(NamesInternal.ConvertToRomanNumeral)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Text);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The ConvertToRomanNumeral function must have one parameter."));
                return null;
            }

            MathInfo numberExpr = exprInfo.Parameter(1);
            ValueProperty numberValue = numberExpr.GetValue();
            if (numberValue != null)
            {
                int number = (int)numberValue.Value;
                return TypeInferencer.Inference(MathCommon.NewText(RomanNumerals.ToRomanNumeral(number, false)), context.TypeComparer, null);
            }

            return null;
        }
    }

    class ConvertToRomanNumeralSmallFunction() : FunctionBase(NamesInternal.ConvertToRomanNumeralSmall)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Text);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The ConvertToRomanNumeral function must have one parameter."));
                return null;
            }

            MathInfo numberExpr = exprInfo.Parameter(1);
            ValueProperty numberValue = numberExpr.GetValue();
            if (numberValue != null)
            {
                int number = (int)numberValue.Value;
                return TypeInferencer.Inference(MathCommon.NewText(RomanNumerals.ToRomanNumeral(number, true)), context.TypeComparer, null);
            }

            return null;
        }
    }

    /// <summary>
    /// Returns the evaluated form only when it differs from the input. An unchanged or null
    /// evaluation gives null, so the caller sees no result.
    /// </summary>
    class EvaluateFunction() : FunctionBase(NamesInternal.Evaluate)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            // The name is registered each time GetTypes runs, and the ID is used for both the
            // parameter type and the result type.
            int variableListTypeNameId = MathCommon.NameList.RegisterName("U", "Variables");
            yield return new MathOnlyObj(variableListTypeNameId);
            yield return new MathOnlyObj(variableListTypeNameId);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            MathInfo expr = exprInfo.Parameter(1);
            MathInfo evalResult = Evaluator.Evaluate(expr, context.TypeComparer);
            if (evalResult != null && !evalResult.IsSameAs(expr))
            {
                return evalResult;
            }

            return null;
        }
    }

    class GetNamespaceFunction() : FunctionBase(NamesInternal.GetNamespace)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Namespace);
        }

        /// <summary>
        /// Returns the namespace of the argument's name as a nested chain of namespace objects
        /// typed as Namespace.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The GetNamespace function must have one parameter."));
                return null;
            }
            MathInfo param = exprInfo.Parameter(1);
            return ParseNamespaceName(param, context.TypeComparer);
        }

        /// <summary>
        /// Splits the namespace text at dots and builds from the innermost part outward. Example:
        /// for "A.B.C" the loop visits C, B, A. C is built while currentLevel is still null, B
        /// wraps C, and A wraps B, giving A(B(C)). Each part's ID is looked up under
        /// "NamespaceObjects".
        /// </summary>
        private static MathInfo ParseNamespaceName(MathInfo param, ITypeComparer typeComparer)
        {
            MathInfo currentLevel = null;
            string namespaceText = MathCommon.NameList.GetNamespaceName(param.NameID);
            string[] namespaces = namespaceText.Split('.');
            foreach (string subNamespace in namespaces.Reverse())
            {
                currentLevel = new MathInfo(MathCommon.NameList.GetNameID(subNamespace, "NamespaceObjects"), MathCommon.GetParameters(currentLevel, null, null, null, null), null, Predefined.TypeNamespace, typeComparer);
            }
            return currentLevel;
        }
    }

    class GetObjectDefinitionFunction() : FunctionBase(NamesInternal.GetObjectDefinition)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.ObjectDefinition);
        }

        /// <summary>
        /// Returns, as a symbolic expression, the first definition for the argument's name that is
        /// not a DeclaredObjectDefinition. If there is none, or no list exists, it returns CoreNone
        /// rather than null.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The GetObjectDefinition function must have one parameter."));
                return null;
            }
            MathInfo input = exprInfo.Parameter(1);
            IObjectTypeList typeList = context.TypeComparer.GetObjectDefinitionList(input.NameID);
            if (typeList != null)
            {
                foreach (IObjectDefinition objDef in typeList.Items)
                {
                    if (objDef is not DeclaredObjectDefinition)
                    {
                        return objDef.ToSym(context.TypeComparer);
                    }
                }
            }
            return Predefined.CoreNone;
        }
    }

    class GetObjectListFunction() : FunctionBase(NamesInternal.GetObjectList)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Namespace);
            yield return new MathOnlyObj(NamesTypes.Object);
        }

        /// <summary>
        /// Lists every object whose namespace name equals the argument's name. Each object is
        /// type-inferred, and the result is a code list sorted by object name.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The GetObjectList function must have one parameter."));
                return null;
            }
            MathInfo input = exprInfo.Parameter(1);
            // The argument's own name is compared against each type list's namespace name, not
            // against the argument's namespace.
            string namespaceName = MathCommon.NameList.GetName(input.NameID);
            return MathCommon.NewCodeList(GetObjectList(context, namespaceName).OrderBy(o => MathCommon.NameList.GetName(o.NameID)), context.TypeComparer);
        }

        private static IEnumerable<MathInfo> GetObjectList(MathContext context, string namespaceName)
        {
            foreach (IObjectTypeList typeList in context.DataProvider.ObjectList)
            {
                if (MathCommon.NameList.GetNamespaceName(typeList.NameID) == namespaceName)
                {
                    MathOnlyObj expr = new(typeList.NameID);
                    yield return TypeInferencer.Inference(expr, context.TypeComparer, null);
                }
            }
        }
    }

    /// <summary>
    /// Splits a real number into a mantissa and a power of ten, returned as SciNum(mantissa,
    /// power).
    /// </summary>
    class GetSciNumFunction() : FunctionBase(NamesInternal.GetSciNum)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Real);
            yield return new MathOnlyObj(NamesTypes.Real);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The GetSciNum function must have one parameter."));
                return null;
            }

            MathInfo expr = null;
            ValueProperty exprValue = exprInfo.Parameter(1).Value;
            if (exprValue != null)
            {
                double sn = exprValue.Value;
                // Zero is handled apart because Log10(0) is negative infinity. Examples: 12345
                // gives power 4 and mantissa 1.2345; 0.004 gives Log10 about -2.4, floor -3,
                // mantissa 4; -250 uses the absolute value for power 2, mantissa -2.5.
                double power = sn == 0 ? 0 : System.Math.Floor(System.Math.Log10(System.Math.Abs(sn)));
                sn /= System.Math.Pow(10, power);
                List<MathInfo> parameters = [EvalResult.BuildNumber(sn, context.TypeComparer), EvalResult.BuildNumber(power, context.TypeComparer)];
                expr = new MathInfo(NamesMath.SciNum, parameters, null, Predefined.TypeReal, context.TypeComparer);
            }

            return expr;
        }
    }

    class GetTermFunction() : FunctionBase(NamesInternal.GetTerm)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Location);
            int variableListTypeNameId = MathCommon.NameList.RegisterName("U", "Variables");
            yield return new MathOnlyObj(variableListTypeNameId);
        }

        /// <summary>
        /// Returns the subterm of the first argument at the path given by the second. A path that
        /// CreateFromAtExpr cannot turn into a location gives null.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The GetTerm function must have two parameters."));
                return null;
            }

            MathInfo termExpr = exprInfo.Parameter(1);
            MathInfo pathExpr = exprInfo.Parameter(2);
            MathLocation pathLoc = MathLocation.CreateFromAtExpr(pathExpr);
            return pathLoc?.Get(termExpr);
        }
    }

    class GreatestPowerFactor() : FunctionBase(NamesInternal.GreatestPowerFactor)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Integer);
            yield return new MathOnlyObj(NamesTypes.Integer);
            yield return new MathOnlyObj(NamesTypes.Integer);
        }

        /// <summary>
        /// Both arguments must be typed Integer and have values below int.MaxValue. The values are
        /// cast to int, and a result is returned only when the factor exceeds 1; otherwise the
        /// result is null.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The GreatestPowerFactor function must have two parameters."));
                return null;
            }

            MathInfo result = null;
            MathInfo expr1 = exprInfo.Parameter(1);
            MathInfo expr2 = exprInfo.Parameter(2);
            if (expr1.ExpressionType.NameID != NamesTypes.Integer)
            {
                return null;
            }
            if (expr2.ExpressionType.NameID != NamesTypes.Integer)
            {
                return null;
            }
            var number1 = expr1.Value;
            var number2 = expr2.Value;
            if (number1 != null && number2 != null && number1.Value < int.MaxValue && number2.Value < int.MaxValue)
            {
                int value1 = (int)number1.Value;
                int value2 = (int)number2.Value;
                int greatestPowerFactor = Calculators.GreatestPowerFactor(value1, value2);
                if (greatestPowerFactor > 1)
                {
                    result = EvalResult.BuildNumber(greatestPowerFactor, context.TypeComparer);
                }
            }
            return result;
        }
    }

    class HasTypeErrorFunction() : FunctionBase(NamesInternal.HasTypeError)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Bool);
        }

        /// <summary>
        /// Checks only the argument's own node, not its subexpressions.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The HasTypeError function must have one parameter."));
                return null;
            }

            MathInfo expr = exprInfo.Parameter(1);
            if (expr.TypeErrorMsg == null)
            {
                return Predefined.LogicFalse;
            } else
            {
                return Predefined.LogicTrue;
            }
        }
    }

    class HasValueFunction() : FunctionBase(NamesInternal.HasValue)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Bool);
        }

        /// <summary>
        /// True exactly when the argument has a numeric Value.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The HasValue function must have one parameter."));
                return null;
            }

            MathInfo expr = exprInfo.Parameter(1);
            if (expr.Value == null)
            {
                return Predefined.LogicFalse;
            } else
            {
                return Predefined.LogicTrue;
            }
        }
    }

    class InsertFunction() : FunctionBase(NamesInternal.Insert)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Object);
        }

        /// <summary>
        /// Places a Highlight node holding an empty box into a new object built from the argument,
        /// at position ParameterCount, then infers types again. Null is returned when CanInsert
        /// refuses.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The Insert function must have one parameter."));
                return null;
            }

            MathInfo expr = exprInfo.Parameter(1);
            if (CanInsert(expr, context.TypeComparer))
            {
                MathOnlyObj highlighted = new(expr);
                MathOnlyObj highlight = new(NamesSettings.Highlight) { MathCommon.NewEmptyBox() };
                highlighted.Insert(highlighted.ParameterCount, highlight);
                return TypeInferencer.Inference(highlighted, context.TypeComparer, null);
            }
            return null;
        }

        /// <summary>
        /// A list object always accepts another parameter. A fixed object accepts one only while
        /// its definition has more parameters than the expression. Example: a definition with 3
        /// parameters allows insertion into an expression with 2 but not 3. With no definition
        /// found, insertion is allowed.
        /// </summary>
        private static bool CanInsert(MathInfo exprInfo, ITypeComparer typeComparer)
        {
            bool foundType = false;
            int parameterCount = exprInfo.ParameterCount;
            IObjectDefinition typeDef = typeComparer.GetObjectDefinition(exprInfo);
            if (typeDef != null)
            {
                foundType = true;
                if (typeDef.TypeDefinition.IsListObject)
                {
                    return true;
                }
                else
                {
                    if (TypeFunctions.GetParameterCount(typeDef.TypeDefInfo) > parameterCount)
                    {
                        return true;
                    }
                }
            }

            return !foundType;
        }
    }

    class IntegerEvaluateFunction() : FunctionBase(NamesInternal.IntegerEvaluate)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            int variableListTypeNameId = MathCommon.NameList.RegisterName("U", "Variables");
            yield return new MathOnlyObj(variableListTypeNameId);
            yield return new MathOnlyObj(variableListTypeNameId);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            MathInfo expr = exprInfo.Parameter(1);
            return Evaluator.IntegerEvaluate(expr, context.TypeComparer);
        }
    }

    class IsDotTypeFunction() : FunctionBase(NamesInternal.IsDotType)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Type);
            yield return new MathOnlyObj(NamesTypes.Bool);
        }

        /// <summary>
        /// True only for names in the "Types" namespace whose text begins with a dot.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The IsDotType call must have one parameter."));
                return null;
            }
            MathInfo param = exprInfo.Parameter(1);
            if (param.Namespace != "Types" || MathCommon.NameList.GetName(param.NameID).Substring(0,1) != ".")
            {
                return Predefined.LogicFalse;
            }
            return Predefined.LogicTrue;
        }
    }

    class IsFunctionFunction() : FunctionBase(NamesInternal.IsFunction)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Bool);
        }

        /// <summary>
        /// Reports the argument's IsFunction flag as a logic value.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The IsFunction call must have one parameter."));
                return null;
            }
            MathInfo param = exprInfo.Parameter(1);
            if (!param.IsFunction)
            {
                return Predefined.LogicFalse;
            }
            return Predefined.LogicTrue;
        }
    }

    class IsSameNameFunction() : FunctionBase(NamesInternal.IsSameName)
    {
        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Bool);
        }

        /// <summary>
        /// Compares the looked-up name texts as strings rather than the name IDs.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 2)
            {
                context.AddError(new ErrorMessage("The IsSameName call must have two parameters."));
                return null;
            }

            MathInfo param1 = exprInfo.Parameter(1);
            MathInfo param2 = exprInfo.Parameter(2);
            string name1 = MathCommon.NameList.GetName(param1.NameID);
            string name2 = MathCommon.NameList.GetName(param2.NameID);
            if (name1 != name2)
            {
                return Predefined.LogicFalse;
            }
            return Predefined.LogicTrue;
        }
    }
}
