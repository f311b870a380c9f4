/*
 * Provides the variable operations the rewriting engine uses: deciding what counts as a variable,
 * collecting all or free variables, stepping names forward and backward, substitution without
 * capture, and the binding keys that variables are looked up by. LambdaAbstraction(x, body) is
 * treated as binding x in body. Substitute builds a set of names to avoid from the collectors, and
 * ShiftBoundVariables renames clashing lambda parameters with GenerateNext before replacement.
 * Name stepping registers each new name in the namespace of the name it came from.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zenlavik.Engine
{
    public static class VariableFunctions
    {
        /// <summary>
        /// Returns true if this math info represents a variable.
        /// </summary>
        /// <param name="expr">math expression</param>
        /// <returns></returns>
        internal static bool IsVariable(MathInfo expr, ITypeComparer typeComparer)
        {
            // If any object has the variable attribute then return true.
            IObjectTypeList list = typeComparer.GetObjectDefinitionList(expr.NameID);
            // A name with no object definitions counts as a variable. A defined name counts only
            // if one of its definitions carries an IsVariable property.
            if (list == null)
            {
                return true;
            }
            foreach (IObjectDefinition obj in list.Items)
            {
                foreach (ObjectProperty p in obj.GetProperties())
                {
                    if (p != null)
                    {
                        ObjectProperty prop = p;
                        if (prop.Expression.NameID == NamesCode.IsVariable)
                        {
                            return true;
                        }
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// Pre-order walk that yields a name ID for every variable node, bound or free, once per
        /// occurrence; callers remove duplicates.
        /// </summary>
        internal static IEnumerable<int> Variables(MathInfo expr, ITypeComparer typeComparer)
        {
            if (IsVariable(expr, typeComparer))
            {
                yield return expr.NameID;
            }
            foreach (MathInfo p in expr.Parameters)
            {
                foreach (int id in Variables(p, typeComparer))
                {
                    yield return id;
                }
            }
        }
        internal static IEnumerable<int> FreeVariables(MathInfo expr, ITypeComparer typeComparer)
        {
            if (IsVariable(expr, typeComparer))
            {
                yield return expr.NameID;
            }
            // For LambdaAbstraction(x, body), the bound name is removed from the body's free
            // variables and x itself is not walked. Example: LambdaAbstraction(x, f(x, y))
            // contributes y, taking f as defined without IsVariable. A lambda with fewer than two
            // parameters is walked like any other node.
            if (expr.NameID == NamesInternal.LambdaAbstraction && expr.ParameterCount > 1)
            {
                HashSet<int> vars = new HashSet<int>(FreeVariables(expr.Parameter(2), typeComparer));
                vars.Remove(expr.Parameter(1).NameID);
                foreach (int var in vars)
                {
                    yield return var;
                }
            }
            else
            {
                foreach (MathInfo p in expr.Parameters)
                {
                    foreach (int id in FreeVariables(p, typeComparer))
                    {
                        yield return id;
                    }
                }
            }
        }
        /// <summary>
        /// Splits the name into a text part and a trailing decimal number, steps it, and registers
        /// the result in the original namespace, returning the new name ID.
        /// </summary>
        public static int GenerateNextVariableName(int nameId)
        {

            string name = MathCommon.NameList.GetName(nameId);
            string tmpStr = name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            string tmpInt = string.Empty;
            if (tmpStr.Length < name.Length)
            {
                tmpInt = name.Substring(tmpStr.Length, name.Length - tmpStr.Length);
            }
            int varInt = 0;
            if (tmpInt.Length > 0)
            {
                varInt = int.Parse(tmpInt);
            }
            // A single letter advances one character and keeps its number. Z and z wrap to A and a
            // and raise the number. Examples: x2 gives y2, z gives a1, Z3 gives A4.
            if (tmpStr.Length == 1 && char.IsLetter(tmpStr, 0))
            {
                switch (tmpStr[0])
                {
                    case 'Z':
                        tmpStr = "A";
                        varInt++;
                        tmpInt = varInt.ToString();
                        break;
                    case 'z':
                        tmpStr = "a";
                        varInt++;
                        tmpInt = varInt.ToString();
                        break;
                    default:
                        int tmp = tmpStr[0] + 1;
                        tmpStr = new string((char)tmp, 1);
                        break;
                }
            }
            else
            {
                // Longer text parts, and single non-letters, keep the text and raise the number:
                // abc gives abc1, and abc9 gives abc10.
                varInt++;
                tmpInt = varInt.ToString();
            }
            string nextName = tmpStr + tmpInt;
            // return just the integer value of the name.
            return MathCommon.NameList.RegisterName(nextName, MathCommon.NameList.GetNamespaceName(nameId));
        }
        /// <summary>
        /// The new variable keeps the original's expression type.
        /// </summary>
        public static MathInfo GenerateNext(MathInfo variable)
        {
            return
                new MathInfo(VariableFunctions.GenerateNextVariableName(variable.NameID), variable.ExpressionType.NameID);
        }
        /// <summary>
        /// Returns the preceding variable for the given variable info, with the same namespace and type. For example if given e2 it would return d2,
        /// or if given "A1" it would return "Z". Returns null if there is no preceding variable.
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        internal static MathInfo GeneratePrevious(MathInfo variable)
        {
            string name = MathCommon.NameList.GetName(variable.NameID);
            string tmpStr = name.TrimEnd('0', '1', '2', '3', '4', '5', '6', '7', '8', '9');
            string tmpInt = string.Empty;
            if (tmpStr.Length < name.Length)
            {
                tmpInt = name.Substring(tmpStr.Length, name.Length - tmpStr.Length);
            }
            int varInt = 0;
            if (tmpInt.Length > 0)
            {
                varInt = int.Parse(tmpInt);
            }
            // A single letter steps back one character and keeps its number. A and a wrap to Z and
            // z with the number lowered, or give null when there is no number. Examples: b3 gives
            // a3, a2 gives z1, a gives null.
            if (tmpStr.Length == 1 && char.IsLetter(tmpStr, 0))
            {
                switch (tmpStr[0])
                {
                    case 'A':
                        if (varInt == 0) return null;
                        tmpStr = "Z";
                        tmpInt = DecrementVarNum(varInt);
                        break;
                    case 'a':
                        if (varInt == 0) return null;
                        tmpStr = "z";
                        tmpInt = DecrementVarNum(varInt);
                        break;
                    default:
                        int tmp = tmpStr[0] - 1;
                        tmpStr = new string((char)tmp, 1);
                        break;
                }
            }
            else
            {
                // Longer names lower their number: abc2 gives abc1, abc1 gives abc, and abc has no
                // predecessor.
                if (varInt == 0) return null;
                tmpInt = DecrementVarNum(varInt);
            }
            string previousName = tmpStr + tmpInt;
            return new MathInfo(MathCommon.NameList.RegisterName(previousName, MathCommon.NameList.GetNamespaceName(variable.NameID)), variable.ExpressionType.NameID);
        }
        /// <summary>
        /// Zero becomes an empty string, so number 1 steps back to the bare name instead of a name
        /// ending in 0.
        /// </summary>
        private static string DecrementVarNum(int varInt)
        {
            varInt--;

            if (varInt == 0)
                return string.Empty;
            return varInt.ToString();

        }
        /// <summary>
        /// Returns expr with every lambda parameter that appears in variableList renamed, together
        /// with its uses in the lambda body. Each lambda's parameter is added to the list while its
        /// body is walked, so inner lambdas reusing an outer parameter's name are renamed too.
        /// Unchanged subtrees come back as the same instance, detected by comparing IDs.
        /// </summary>
        private static MathInfo ShiftBoundVariables(MathInfo expr, HashSet<int> variableList, ITypeComparer typeComparer)
        {
            MathInfo newExpr = expr;
            bool isChanged = false;
            if (expr.NameID == NamesInternal.LambdaAbstraction && expr.ParameterCount > 1)
            {
                MathInfo exprX = expr.Parameter(1);
                HashSet<int> newVars = new HashSet<int>(variableList);
                newVars.Add(exprX.NameID);
                MathInfo subExpr = ShiftBoundVariables(expr.Parameter(2), newVars, typeComparer);
                if (subExpr.ID != expr.Parameter(2).ID)
                    isChanged = true;
                MathInfo exprNewX = exprX;
                // The name is stepped with GenerateNext until it leaves the avoid list. Example:
                // with x and y to avoid, x becomes y and then z.
                while (variableList.Contains(exprNewX.NameID))
                {
                    isChanged = true;
                    exprNewX = VariableFunctions.GenerateNext(exprNewX);
                }
                if (isChanged)
                {
                    // The body is rewritten through Substitute only when the parameter actually
                    // received a new name.
                    if (!object.ReferenceEquals(exprX, exprNewX))
                    {
                        subExpr = VariableFunctions.Substitute(subExpr, exprX, exprNewX, typeComparer);
                    }

                    List<MathInfo> lst = new List<MathInfo>();
                    lst.Add(exprNewX);
                    lst.Add(subExpr);

                    newExpr = newExpr.Replace(lst);
                }
            }
            else
            {
                // Other nodes are rebuilt only when some parameter changed, so untouched
                // expressions stay shared.
                List<MathInfo> lst = new List<MathInfo>();
                foreach (MathInfo p in newExpr.Parameters)
                {
                    MathInfo newP = ShiftBoundVariables(p, variableList, typeComparer);
                    if (newP.ID != p.ID)
                        isChanged = true;
                    lst.Add(newP);
                }
                if (isChanged)
                    newExpr = newExpr.Replace(lst);
            }
            return newExpr;
        }
        /// <summary>
        /// Replaces exprX with exprN in exprM without capture. Lambda parameters in exprM that
        /// match any variable of exprN, any free variable of exprM, or exprX are renamed first, and
        /// then ReplaceMatching substitutes. Example, with x and y as the only variables: putting x
        /// for y in LambdaAbstraction(x, x + y) renames the parameter to z, giving
        /// LambdaAbstraction(z, z + x).
        /// </summary>
        internal static MathInfo Substitute(MathInfo exprM, MathInfo exprX, MathInfo exprN, ITypeComparer typeComparer)
        {
            HashSet<int> FVN = new HashSet<int>(VariableFunctions.Variables(exprN, typeComparer));
            foreach (int var in VariableFunctions.FreeVariables(exprM, typeComparer))
            {
                FVN.Add(var);
            }
            FVN.Add(exprX.NameID);
            exprM = VariableFunctions.ShiftBoundVariables(exprM, FVN, typeComparer);
            return exprM.ReplaceMatching(exprX, exprN);
        }
        /// <summary>
        /// A function expression is a redex when every variable it uses, apart from those it binds
        /// itself, already has a binding. With no such variables it is a redex even without
        /// bindings; with any and null bindings it is not.
        /// </summary>
        internal static bool IsRedex(MathInfo expr, MathBindingList bindings, ITypeComparer typeComparer)
        {
            if (!expr.IsFunction)
                return false;
            // Both sets hold binding keys, so removal depends on the keys from GetExeVariables and
            // GetBoundVariables comparing equal.
            HashSet<MathInfo> exeVars = new HashSet<MathInfo>(GetExeVariables(expr, typeComparer));
            foreach (MathInfo boundVar in GetBoundVariables(expr, typeComparer))
            {
                exeVars.Remove(boundVar);
            }
            foreach (MathInfo exeVar in exeVars)
            {
                if (bindings == null || bindings.Lookup(exeVar) == null)
                {
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Collects binding keys of bound names: a lambda's parameter when it is a parameterless
        /// variable, the pattern variables of an Assert or AssertList match, and any bound deeper
        /// inside.
        /// </summary>
        public static IEnumerable<MathInfo> GetBoundVariables(MathInfo expr, ITypeComparer typeComparer)
        {
            FunctionInfo info = typeComparer.Functions.GetInfo(expr.NameID);
            if (info != null)
            {
                if (info.FunctionNameID == NamesInternal.LambdaAbstraction && expr.ParameterCount > 0)
                {
                    MathInfo lambdaParam = expr.Parameter(1);
                    MathInfo lambdaTerm = expr.Parameter(2);
                    if (lambdaParam.IsVariable && lambdaParam.ParameterCount == 0)
                    {
                        MathInfo key = VariableFunctions.GetBindingKey(
                            lambdaParam,
                            typeComparer);
                        if (key != null)
                        {
                            yield return key;
                        }
                    }
                    foreach (MathInfo var in VariableFunctions.GetBoundVariables(lambdaTerm, typeComparer))
                    {
                        yield return var;
                    }
                }
                else if (info.FunctionNameID == NamesCode.Assert ||
                    expr.NameID == NamesCode.AssertList)
                {
                    // Only the two-parameter form, match expression followed by rule, binds
                    // anything.
                    if (expr.ParameterCount == 2)
                    {
                        MathInfo matchExpr = expr.Parameter(1);
                        foreach (MathInfo var in GetMatchExprBoundVariables(matchExpr, typeComparer))
                        {
                            yield return var;
                        }
                        MathInfo rule = expr.Parameter(2);
                        foreach (MathInfo var in GetBoundVariables(rule, typeComparer))
                        {
                            yield return var;
                        }
                    }
                }
                else
                {
                    foreach (MathInfo p in expr)
                    {
                        foreach (MathInfo var in VariableFunctions.GetBoundVariables(p, typeComparer))
                        {
                            yield return var;
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Match keeps its pattern second, while MatchIn and MatchInIndexed keep it first, the same
        /// layout PatternMatcherIn reads. Any other expression binds nothing.
        /// </summary>
        private static IEnumerable<MathInfo> GetMatchExprBoundVariables(MathInfo matchExpr, ITypeComparer typeComparer)
        {
            MathInfo pattern = null;
            if (matchExpr.NameID == NamesCode.Match)
            {
                pattern = matchExpr.Parameter(2);
            }
            else if (matchExpr.NameID == NamesCode.MatchIn || matchExpr.NameID == NamesCode.MatchInIndexed)
            {
                pattern = matchExpr.Parameter(1);
            }
            if (pattern != null)
            {
                foreach (MathInfo var in GetExeVariables(pattern, typeComparer))
                {
                    yield return var;
                }
            }
        }
        /// <summary>
        /// Pre-order walk that yields the binding key of each variable node that has one, including
        /// variables nested inside a variable's parameters.
        /// </summary>
        public static IEnumerable<MathInfo> GetExeVariables(MathInfo expr, ITypeComparer typeComparer)
        {
            if (expr.IsVariable)
            {
                MathInfo key = VariableFunctions.GetBindingKey(expr, typeComparer);
                if (key != null)
                {
                    yield return key;
                }
            }
            foreach (MathInfo p in expr)
            {
                foreach (MathInfo var in VariableFunctions.GetExeVariables(p, typeComparer))
                {
                    yield return var;
                }
            }
        }
        /// <summary>
        /// A pattern is a simple variable when it has no parameters or lives in the VariableArrays
        /// namespace.
        /// </summary>
        internal static bool IsSimpleVariable(MathInfo patternInfo)
        {
            if (patternInfo.ParameterCount == 0)
            {
                return true;
            }
            return (patternInfo.Namespace == "VariableArrays");
        }
        internal static bool IsUndefinedVariable(MathInfo expr, ITypeComparer typeComparer)
        {
            if (expr.Namespace == "Variables" && typeComparer.GetObjectDefinitionList(expr.NameID) == null)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Normalizes a variable to the key that bindings are stored under, with its type replaced
        /// by TypeNone. The parameterless ? name, any VariableArrays name and any undefined
        /// Variables name qualify. Everything else, including null, gives null.
        /// </summary>
        internal static MathInfo GetBindingKey(MathInfo expr, ITypeComparer typeComparer)
        {
            if (expr == null) return null;
            if (expr.NameID == NamesVariables.Question && expr.ParameterCount == 0)
            {
                return expr.SetTypes(Predefined.TypeNone);
            }
            else if (expr.Namespace == "VariableArrays")
            {
                return expr.SetTypes(Predefined.TypeNone);
            }
            else if (expr.Namespace == "Variables" && typeComparer.GetObjectDefinitionList(expr.NameID) == null)
            {
                // Undefined Variables names are rebuilt through ReplaceParameterAndType with a
                // null parameter argument, not through SetTypes.
                return expr.ReplaceParameterAndType(null, Predefined.TypeNone, null);
            }
            return null;
        }
    }
}
