/*
 * Holds engine-wide shared state and helpers: a single name registry, error and dialog hooks,
 * predefined functions and configuration, and factory methods that build expression trees of
 * MathOnlyObj and MathInfo nodes for numbers, text, types, lists, images, highlights and token
 * lists. The numeric builders and readers mirror each other: NewNumber(double) and NewReal store a
 * negative value as a unary Minus node wrapping a non-negative Num, and GetReal, GetInteger and
 * ValidateNumeric unwrap that shape. Several factories register names through the shared NameList,
 * so their ids all come from one registry. The highlight and style helpers walk a tree
 * recursively, turning highlight and style data into wrapper nodes or properties.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

namespace Pelvetro.Engine
{
    public static class MathCommon
    {
        /// <summary>
        /// Shared name registry; NewObjectName, NewFindExpression, NewNameExpr, NewException and
        /// RootNameID register names here, so the ids they produce are only meaningful against this
        /// one instance.
        /// </summary>
        public static MathNameList NameList = new();

        public const string DefaultRenderingName = "Default";
        public const string NumericFormatForXml = "0.#####";
        public const int InsertSpacing = 10;
        public const int HorizontalSpacing = 6;

        public const string DataNamespace = "Data";
        public const string ActiveNamespace = "Active";

        public const string ValidLower = "abcdefghijklmnopqrstuvwxyz";
        public const string ValidUpper = "ABCDEFGHIJKLMNOPQRSTUVWXYZ";
        public const string ValidNumberChar = "0123456789";
        public const string ValidNumberSymbol = ".";
        /// <summary>
        /// Names may contain letters and digits anywhere, but ValidFirstChar leaves out digits, so
        /// a name like "2x" has no valid first character.
        /// </summary>
        public const string ValidNameChar = ValidLower + ValidUpper + ValidNumberChar;
        public const string ValidFirstChar = ValidLower + ValidUpper;

        public const string DefaultBulletCharacter = "•";

        public static IErrorManager ErrorManager;
        public static IMessageDialog MessageDialog;

        public static readonly DeprecatedData DeprecatedData = new();


        /// <summary>
        /// Both keys are assigned in the static constructor, after every static field initializer
        /// has run.
        /// </summary>
        public static MathTypeKey NamespaceKey;
        public static MathTypeKey NotationKey;

        public static IBuildValidator LocationValidator;


        public static HashSet<int> DisabledFunctions = new();

        [Conditional("DEBUG")]
        public static void DebugWriteLine(string textStr, params object[] args)
        {
            var curTime = System.DateTime.Now;
            string.Format(textStr, args);
        }

        /// <summary>
        /// Yields the non-null arguments in their original order, skipping a null in any position;
        /// for example GetParameters(a, null, c) yields a, then c. An all-null call yields nothing.
        /// </summary>
        public static IEnumerable<MathInfo> GetParameters(MathInfo param1, MathInfo param2 = null,
            MathInfo param3 = null, MathInfo param4 = null, MathInfo param5 = null)
        {
            if (param1 != null)
                yield return param1;
            if (param2 != null)
                yield return param2;
            if (param3 != null)
                yield return param3;
            if (param4 != null)
                yield return param4;
            if (param5 != null)
                yield return param5;
        }

        public static PredefinedFunctions BuiltInFunctions = new();
        public static IConfigurationData Configuration = null;

        /// <summary>
        /// Chooses a matcher by the condition's head name id. MatchParameters, Match, MatchIn and
        /// MatchInIndexed each get their own matcher type, and any other head falls back to
        /// PatternMatcherBool.
        /// </summary>
        internal static IPatternMatcher BuildMatcher(MathInfo condition)
        {
            if (condition.NameID == NamesCode.MatchParameters)
            {
                return new PatternMatcherParameters(condition);
            }
            if (condition.NameID == NamesCode.Match)
            {
                return new PatternMatcher(condition);
            }
            if (condition.NameID == NamesCode.MatchIn)
            {
                return new PatternMatcherIn(condition);
            }
            if (condition.NameID == NamesCode.MatchInIndexed)
            {
                return new PatternMatcherInIndexed(condition);
            }
            return new PatternMatcherBool(condition);
        }

        /// <summary>
        /// Static initializers run in textual order, so this reads MathNamespace.NameIndex only
        /// after the NameList initializer above has run its name setup.
        /// </summary>
        public static int LastBuiltInObjectID { get; private set; } = MathNamespace.NameIndex;
        /// <summary>
        /// Builds each cached key as a TypeDefinition node wrapping a single type name, Namespace
        /// or Notation.
        /// </summary>
        static MathCommon()
        {
            NamespaceKey = new(new MathOnlyObj(NamesCode.TypeDefinition)
            {
                new MathOnlyObj(NamesTypes.Namespace),
            });
            NotationKey = new(new MathOnlyObj(NamesCode.TypeDefinition)
            {
                new MathOnlyObj(NamesTypes.Notation),
            });
        }

        public static bool IsEvaluatedObject(int nameId)
        {
            return Evaluator.IsEvaluatedObject(nameId);
        }

        /// <summary>
        /// A unary Minus recurses and negates, so Minus(Num 2.5) gives -2.5 and Minus(Minus(Num 1))
        /// gives 1. A Minus with any other parameter count, or any node without a Value, gives
        /// null.
        /// </summary>
        public static double? GetReal(MathOnlyObj numExpr)
        {
            if (numExpr.NameID == NamesMath.Minus && numExpr.ParameterCount == 1)
            {
                var value = GetReal(numExpr.Parameter(1));
                if (value == null)
                    return null;
                return -value.Value;
            }
            if (numExpr.Value != null)
            {
                return numExpr.Value.Value;
            }
            return null;
        }

        /// <summary>
        /// Unwraps the same shapes as GetReal, but the (int) cast truncates toward zero: a Value of
        /// 2.9 gives 2, and Minus(Num 2.9) gives -2.
        /// </summary>
        public static int? GetInteger(MathOnlyObj numExpr)
        {
            if (numExpr.NameID == NamesMath.Minus && numExpr.ParameterCount == 1)
            {
                var value = GetInteger(numExpr.Parameter(1));
                if (value == null)
                    return null;
                return -value.Value;
            }
            if (numExpr.Value != null)
            {
                return (int)numExpr.Value.Value;
            }
            return null;
        }

        /// <summary>
        /// MathInfo counterpart of the overload above, with the same recursion and truncation.
        /// </summary>
        public static int? GetInteger(MathInfo numExpr)
        {
            if (numExpr.NameID == NamesMath.Minus && numExpr.ParameterCount == 1)
            {
                var value = GetInteger(numExpr.Parameter(1));
                if (value == null)
                    return null;
                return -value.Value;
            }
            if (numExpr.Value != null)
            {
                return (int)numExpr.Value.Value;
            }
            return null;
        }

        /// <summary>
        /// True when the node carries a Value after any number of unary Minus wrappers are
        /// stripped. These are the shapes for which GetInteger returns a value.
        /// </summary>
        public static bool ValidateNumeric(MathInfo expr)
        {
            if (expr.NameID == NamesMath.Minus && expr.ParameterCount == 1)
            {
                return ValidateNumeric(expr.Parameter(1));
            }
            return expr.Value != null;
        }

        public static MathOnlyObj NewEmptyBox()
        {
            return new MathOnlyObj(NamesCore.EmptyBox);
        }

        /// <summary>
        /// Stores the string as the value property without parsing it, so a leading '-' stays in
        /// the text and does not become a Minus node.
        /// </summary>
        public static MathOnlyObj NewNumber(string numberString)
        {
            var result = new MathOnlyObj(NamesMath.Num);
            result.Properties.Add(new ValueProperty(numberString));
            return result;
        }

        /// <summary>
        /// A negative input becomes Minus(Num |x|), so the Num node itself never holds a sign; for
        /// example, -3.5 becomes Minus wrapping Num "3.5". double.ToString() formats with the
        /// current culture.
        /// </summary>
        public static MathOnlyObj NewNumber(double number)
        {
            MathOnlyObj result;
            if (number < 0)
            {
                result = new MathOnlyObj(NamesMath.Minus) { NewNumber(System.Math.Abs(number)), };
            }
            else
            {
                result = new MathOnlyObj(NamesMath.Num);
                var numberString = number.ToString();
                result.Properties.Add(new ValueProperty(numberString));
            }
            return result;
        }


        /// <summary>
        /// Unlike the MathOnlyObj builders, the MathInfo builders keep the sign inside the string
        /// (-4 gives Num "-4"). They also attach an explicit Integer or Real type and the comparer.
        /// </summary>
        public static MathInfo NewNumber(int number, ITypeComparer typeComparer)
        {
            var numberString = number.ToString();
            var type = Predefined.TypeInteger;
            var prop = new ValueProperty(numberString);
            return new MathInfo(NamesMath.Num, null, new List<IProperty>() { prop }, type, typeComparer);
        }

        public static MathInfo NewNumber(double number, ITypeComparer typeComparer)
        {
            var numberString = number.ToString();
            var type = Predefined.TypeReal;
            var prop = new ValueProperty(numberString);
            return new MathInfo(NamesMath.Num, null, new List<IProperty>() { prop }, type, typeComparer);
        }

        /// <summary>
        /// Gives the same tree as NewNumber(double): a negative value is wrapped in Minus around
        /// the absolute value.
        /// </summary>
        public static MathOnlyObj NewReal(double number)
        {
            if (number < 0)
            {
                return new MathOnlyObj(NamesMath.Minus) { NewNumber(System.Math.Abs(number)), };
            }
            return NewNumber(number);
        }

        public static MathOnlyObj NewText(string text)
        {
            var result = new MathOnlyObj(NamesText.Text);
            result.Properties.Add(new TextProperty(text));
            return result;
        }

        /// <summary>
        /// Builds a right-nested chain of To nodes holding numParam copies of the type before the
        /// final one. For numParam 2 the tree is TypeDefinition(To(T, To(T, T))). A numParam of
        /// zero or less gives TypeDefinition(T).
        /// </summary>
        public static MathOnlyObj NewTypeExpression(int typeNameId, int numParam = 0)
        {
            MathOnlyObj result = new(NamesCode.TypeDefinition);
            var nextSubexpression = result;
            for (; numParam >= 1; numParam--)
            {
                MathOnlyObj newSubexpression = new(NamesTypes.To);
                newSubexpression.Add(new MathOnlyObj(typeNameId));
                nextSubexpression.Add(newSubexpression);
                nextSubexpression = newSubexpression;
            }
            nextSubexpression.Add(new MathOnlyObj(typeNameId));
            return result;
        }


        /// <summary>
        /// Folds the list from its end so that later types nest to the right: [A, B, C] gives
        /// TypeDefinition(To(A, To(B, C))). A single item gives TypeDefinition(A), and an empty
        /// list returns null rather than an empty definition.
        /// </summary>
        public static MathOnlyObj NewTypeExpression(IEnumerable<MathOnlyObj> typeList)
        {
            var result = new MathOnlyObj(NamesCode.TypeDefinition);
            MathOnlyObj toExpr = null;
            foreach (var r in typeList.Reverse())
            {
                if (toExpr == null)
                {
                    toExpr = r;
                }
                else
                {
                    toExpr = new MathOnlyObj(NamesTypes.To) { r, toExpr };
                }
            }
            if (toExpr == null)
                return null;
            result.Add(toExpr);
            return result;
        }

        public static MathOnlyObj NewRenderingDefinition()
        {
            return new MathOnlyObj(NamesObjectDefinition.RenderingDefinition) { NewEmptyBox() };
        }

        /// <summary>
        /// Creates the node with numParam parameters through the constructor, then replaces each of
        /// those parameters with an empty box, leaving placeholder slots.
        /// </summary>
        public static MathOnlyObj NewAutocompleteExpression(int nameId, int numParam)
        {
            MathOnlyObj result = new(nameId, numParam);
            foreach (var r in result)
            {
                r.ReplaceBy(NewEmptyBox());
            }
            return result;
        }

        public static MathInfo NewMatchParametersExpr(MathInfo expr, ITypeComparer typeComparer)
        {
            var type = Predefined.TypePatternMatch;
            return new MathInfo(NamesCode.MatchParameters, GetParameters(expr), null, type, typeComparer);
        }

        public static MathInfo NewMatchParametersExpr(IEnumerable<MathInfo> paramList, ITypeComparer typeComparer)
        {
            var type = Predefined.TypePatternMatch;
            return new MathInfo(NamesCode.MatchParameters, paramList, null, type, typeComparer);
        }

        /// <summary>
        /// Produces ObjectName(namespaceNode, name). The namespace node's id comes from registering
        /// the name's namespace string as a name in NamespaceObjects.
        /// </summary>
        public static MathOnlyObj NewObjectName(int nameID)
        {
            MathOnlyObj result = new(nameID);
            var nameSpaceObj = new MathOnlyObj(NameList.RegisterName(NameList.GetNamespaceName(nameID), "NamespaceObjects"));
            return new(NamesCore.ObjectName) { nameSpaceObj, result };
        }

        /// <summary>
        /// A list-type definition gets one ListVariableParamList parameter that holds a single
        /// variable named "a". Any other type gets typeDef.ParameterCount default parameters
        /// registered in Variables.
        /// </summary>
        public static MathOnlyObj NewFindExpression(int nameId, MathTypeDefinition typeDef)
        {
            MathOnlyObj result = new(nameId);
            if (typeDef.IsListObject)
            {
                int paramId = NamesVariables.ListVariableParamList;
                var param1 = new MathOnlyObj(paramId);
                paramId = NameList.RegisterName(new string('a', 1), "Variables");
                param1.Add(new MathOnlyObj(paramId));
                result.Add(param1);
            }
            else
            {
                result.AddDefaultParameters(typeDef.ParameterCount, "Variables");
            }
            return result;
        }

        public static MathOnlyObj NewUnitTest()
        {
            MathOnlyObj result = new(NamesCode.UnitTest) { NewEmptyBox(), NewEmptyBox() };
            result.SetHighlightProperty(1);
            return result;
        }


        /// <summary>
        /// Infers the element type from the set of parameter types. No parameters gives Object, and
        /// one distinct type gives that type. Several types are combined into a TypeUnion that the
        /// comparer evaluates, with Object used if that evaluation returns null. The result then
        /// passes through SimplifyCodeList.
        /// </summary>
        public static MathInfo NewCodeList(IEnumerable<MathInfo> paramList, ITypeComparer typeComparer)
        {
            HashSet<MathInfo> typeSet = new(paramList.Select(r => r.ExpressionType));
            var newType = Predefined.TypeObject;
            if (typeSet.Count == 1)
            {
                newType = typeSet.First();
            }
            else if (typeSet.Count > 0)
            {
                var typeUnionDef = new MathInfo(NamesCore.TypeUnion, typeSet, null, Predefined.TypeType, typeComparer);
                newType = typeComparer.EvaluateType(typeUnionDef);
                if (newType == null)
                    newType = Predefined.TypeObject;
            }
            var codeList = Predefined.CodeList.ReplaceParameterAndType(paramList, newType);
            return SimplifyCodeList(codeList);
        }

        /// <summary>
        /// Only List nodes can change. Parameters that are a bare Null with no parameters are
        /// removed. If nothing is left, the shared CodeNull is returned. If some were removed, a
        /// rebuilt list with the original type is returned; otherwise the input comes back
        /// unchanged. For example, List(x, Null, y) becomes List(x, y), and both List(Null) and an
        /// empty List become CodeNull.
        /// </summary>
        public static MathInfo SimplifyCodeList(MathInfo expr)
        {
            if (expr.NameID == NamesCode.List)
            {
                bool deleteNull = false;
                List<MathInfo> paramList = new(expr.Parameters);
                if (paramList.RemoveAll(nxtParam => nxtParam.NameID == NamesCode.Null && nxtParam.ParameterCount == 0) > 0)
                {
                    deleteNull = true;
                }
                if (paramList.Count == 0)
                    return Predefined.CodeNull;
                if (deleteNull)
                {
                    return expr.ReplaceParameterAndType(paramList, expr.ExpressionType);
                }
            }
            return expr;
        }

        /// <summary>
        /// Registers the name in Local and returns it as a parameterless node typed Object.
        /// </summary>
        internal static MathInfo NewNameExpr(string name, ITypeComparer typeComparer)
        {
            int nameId = NameList.RegisterName(name, "Local");
            return new(nameId, null, null, Predefined.TypeObject, typeComparer);
        }

        /// <summary>
        /// Builds an Exception node with the Null type id, whose single parameter is the name
        /// registered in Local.
        /// </summary>
        internal static MathInfo NewException(string name, ITypeComparer typeComparer)
        {
            var result = new MathInfo(NamesCode.Exception, NamesTypes.Null);
            int nameId = NameList.RegisterName(name, "Local");
            return result.Add(new MathInfo(nameId, null, null, Predefined.TypeObject, typeComparer));
        }

        /// <summary>
        /// Builds Image(Properties(ImageContent, Width(n))), with the image string stored as text
        /// on the ImageContent node. Because the width goes through NewNumber, a negative width
        /// would be wrapped in Minus.
        /// </summary>
        public static MathOnlyObj NewImage(string imageStr, double imageWidth)
        {
            var imageProperty = new MathOnlyObj(NamesProperties.ImageContent);
            imageProperty.Properties.SetText(imageStr);
            MathOnlyObj widthExpression = new(NamesProperties.Width) { NewNumber(imageWidth) };
            MathOnlyObj propertyListExpression = new(NamesProperties.Properties) { imageProperty, widthExpression, };
            return new MathOnlyObj(NamesText.Image) { propertyListExpression };
        }

        /// <summary>
        /// Only entries that pass AddStyleProperties' filter are attached; a null style expression
        /// leaves plain text.
        /// </summary>
        public static MathOnlyObj BuildText(string textStr, MathOnlyObj styleExpression)
        {
            TextProperty textProperty = new(textStr);
            var result = new MathOnlyObj(NamesText.Text);
            result.Properties.Add(textProperty);
            AddStyleProperties(result, styleExpression);
            return result;
        }


        public static MathOnlyObj AddTextHighlight(MathOnlyObj expr, int start)
        {
            expr.SetHighlightProperty(start);
            return expr;
        }

        /// <summary>
        /// Starts from new MathOnlyObj(expr). It rewrites highlighted children recursively first,
        /// so their wrappers end up inside the parent's wrapper. It then removes this node's own
        /// highlight property and wraps the node: Highlight1(node, TextHighlightType) for a text
        /// highlight, and Highlight(node) otherwise.
        /// </summary>
        public static MathOnlyObj BuildHighlightObjects(MathOnlyObj expr, EditType editMode)
        {
            var result = new MathOnlyObj(expr);
            foreach (var nxtParam in result)
            {
                if (nxtParam.HasHighlight())
                {
                    nxtParam.ReplaceBy(BuildHighlightObjects(nxtParam, editMode));
                }
            }
            var hProp = result.GetHighlightProperty();
            if (hProp != null)
            {
                result.Properties.Remove(hProp);
                if (IsTextHighlight(result, editMode))
                {
                    result = new(NamesSettings.Highlight1) { result, BuildTextHighlightType(hProp) };
                }
                else
                {
                    result = new(NamesSettings.Highlight) { result };
                }
            }
            return result;
        }

        /// <summary>
        /// Text mode always uses a text highlight. Name mode does too, except for a bare empty box
        /// with no parameters, which gets the plain Highlight wrapper.
        /// </summary>
        static bool IsTextHighlight(MathOnlyObj expr, EditType editMode)
        {
            return editMode == EditType.Text || (editMode == EditType.Name && (expr.NameID != NamesCore.EmptyBox || expr.ParameterCount != 0));
        }

        /// <summary>
        /// Four parameters, in order: start index, start mark, end index and end mark.
        /// </summary>
        static MathOnlyObj BuildTextHighlightType(HighlightProperty hProp)
        {
            return new(NamesSettings.TextHighlightType) { NewNumber(hProp.HighlightStart), BuildTextMark(hProp.MarkStart), NewNumber(hProp.HighlightEnd), BuildTextMark(hProp.MarkEnd) };
        }

        /// <summary>
        /// Start and Caret map to their mark nodes; any other MarkType value becomes None.
        /// </summary>
        static MathOnlyObj BuildTextMark(MarkType whichMark)
        {
            switch (whichMark)
            {
                case MarkType.Start:
                    return new MathOnlyObj(NamesSettings.StartMark);
                case MarkType.Caret:
                    return new MathOnlyObj(NamesSettings.CaretMark);
            }
            return new MathOnlyObj(NamesCore.None);
        }

        /// <summary>
        /// Accepts only the six listed style names, and only when they have exactly one parameter;
        /// for example, a FontSize node with two parameters is rejected.
        /// </summary>
        public static bool IsStyleProperty(MathOnlyObj property)
        {
            if (property.NameID == NamesStyleSheets.Class && property.ParameterCount == 1)
                return true;
            if (property.NameID == NamesStyleSheets.FontFamily && property.ParameterCount == 1)
                return true;
            if (property.NameID == NamesStyleSheets.FontSize && property.ParameterCount == 1)
                return true;
            if (property.NameID == NamesStyleSheets.FontStyle && property.ParameterCount == 1)
                return true;
            if (property.NameID == NamesStyleSheets.FontWeight && property.ParameterCount == 1)
                return true;
            if (property.NameID == NamesStyleSheets.Color && property.ParameterCount == 1)
                return true;
            return false;
        }

        /// <summary>
        /// Flattens nested List nodes recursively and attaches each accepted style property to expr
        /// as a MathProperty. A null style and any unrecognized entries are skipped without error.
        /// </summary>
        static void AddStyleProperties(MathOnlyObj expr, MathOnlyObj styleExpression)
        {
            if (styleExpression != null)
            {
                if (styleExpression.NameID == NamesCode.List)
                {
                    foreach (var r in styleExpression)
                    {
                        AddStyleProperties(expr, r);
                    }
                }
                else if (IsStyleProperty(styleExpression))
                {
                    expr.Properties.Add(new MathProperty(styleExpression));
                }
            }
        }

        /// <summary>
        /// Returns null for null text. EOL tokens become CR or LF nodes according to their value,
        /// and an EOL with any other value is dropped. Tabs become Tab nodes, while whitespace and
        /// all other token kinds become Token(Text) nodes. A list with exactly one token is
        /// unwrapped to that token, so callers may get a single node instead of a TokenList.
        /// </summary>
        public static MathOnlyObj Tokenize(string textStr)
        {
            MathOnlyObj result = null;
            if (textStr != null)
            {
                result = new(NamesText.TokenList);
                var tokenizer = new Tokenizer();
                var tokenList = tokenizer.Process(textStr);
                foreach (Token nxtToken in tokenList)
                {
                    MathOnlyObj nextParam = null;
                    if (nxtToken.TokenType == "EOL")
                    {
                        if (nxtToken.Value == "\r")
                        {
                            nextParam = new(NamesText.TokenCR);
                        }
                        else if (nxtToken.Value == "\n")
                        {
                            nextParam = new(NamesText.TokenLF);
                        }
                    }
                    else if (nxtToken.TokenType == "Whitespace")
                    {
                        nextParam = BuildTextToken(nxtToken);
                    }
                    else if (nxtToken.TokenType == "Tab")
                    {
                        nextParam = new(NamesText.TokenTab);
                    }
                    else
                    {
                        nextParam = BuildTextToken(nxtToken);
                    }
                    if (nextParam != null)
                    {
                        result.Add(nextParam);
                    }
                }
                if (result.ParameterCount == 1)
                {
                    result = result.Parameter(1);
                }
            }
            return result;
        }

        static MathOnlyObj BuildTextToken(Token nxtToken)
        {
            MathOnlyObj textExpr = new(NamesText.Text);
            textExpr.Properties.SetText(nxtToken.Value);
            return new(NamesText.Token) { textExpr };
        }
        /// <summary>
        /// Rebuilds text only from a non-empty TokenList; child kinds it does not recognize are
        /// skipped. An empty list, or a single token that Tokenize unwrapped, returns null.
        /// </summary>
        public static string TextFromTokenList(MathOnlyObj tokenList)
        {
            if (tokenList.NameID == NamesText.TokenList && tokenList.ParameterCount > 0)
            {
                System.Text.StringBuilder builder = new();
                foreach (var nxtToken in tokenList)
                {
                    if (nxtToken.NameID == NamesText.Token)
                    {
                        builder.Append(nxtToken.Parameter(1).Properties.GetText());
                    }
                    else if (nxtToken.NameID == NamesText.TokenCR)
                    {
                        builder.Append('\r');
                    }
                    else if (nxtToken.NameID == NamesText.TokenLF)
                    {
                        builder.Append('\n');
                    }
                    else if (nxtToken.NameID == NamesText.TokenTab)
                    {
                        builder.Append('\t');
                    }
                }
                return builder.ToString();
            }
            return null;
        }

        /// <summary>
        /// Last dot-separated segment of the name's namespace: Active.Code gives Code, and a
        /// namespace without dots is returned as it is.
        /// </summary>
        public static string RootNamespace(int nameId)
        {
            return NameList.GetNamespaceName(nameId).Split('.').Last();
        }

        /// <summary>
        /// Registers the same name text under its root namespace and returns that id; for example,
        /// a name in Active.Code maps to the same name in Code.
        /// </summary>
        public static int RootNameID(int nameId)
        {
            var tempName = NameList.GetName(nameId);
            return NameList.RegisterName(tempName, RootNamespace(nameId));
        }

        /// <summary>
        /// Removes a leading segment equal to dottedNamespace: ("Active.Code", "Active") gives
        /// "Code", and ("Active.A.B", "Active") gives "A.B". Returns null when the first segment
        /// differs or there is only one segment, so ("Active", "Active") also gives null.
        /// </summary>
        public static string MoveDottedNamespaceUp(string originalNamespace, string dottedNamespace)
        {
            var splitNamespace = originalNamespace.Split('.');
            if (splitNamespace.Length > 1 && splitNamespace[0] == dottedNamespace)
            {
                StringBuilder sb = new();
                for (int i = 1; i < splitNamespace.Length; i++)
                {
                    sb.Append(splitNamespace[i]);
                    if (i< (splitNamespace.Length - 1))
                    {
                        sb.Append('.');
                    }
                }
                return sb.ToString();
            }
            return null;
        }
    }
}
