/*
 * Shared static helpers and constants for building and reading MathOnlyObj and MathInfo expression
 * trees, plus two exception types. Factory methods such as NewNumber, NewTypeExpression and
 * BuildText assemble nodes by name ID and attach value, text or style properties. Readers such as
 * GetReal, GetInteger and ValidateNumeric walk through unary Minus wrappers down to the stored
 * value. The static constructor sets LastBuiltInObjectID and builds NamespaceKey and NotationKey
 * once, before any static member is used. NameList, ErrorManager, MessageDialog, Configuration and
 * the other static fields are global mutable state shared by every caller, and several helpers
 * register names in NameList as a side effect.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using Zenlavik.Core;

#pragma warning disable IDE0066
namespace Zenlavik.Engine
{
	public class InvalidXMLElementException : ApplicationException
	{
		public InvalidXMLElementException(string message) : base(message) { }
	}

	public class SymTimeoutException : ApplicationException
	{
		public SymTimeoutException(string message) : base(message) { }
	}

	/// <summary>
	/// This class is used to store data that is or could be used throughout classes.  A primary
	/// usage of this class would be for helper methods that could also save some startup memory
	/// time for components (such as a helper method used for converting MathNumbers to double data types)
	/// </summary>
	public static class MathCommon
	{
		/// <summary>
		/// Taken from MathNamespace.NameIndex in the static constructor; the private setter means
		/// only that initialization assigns it.
		/// </summary>
		public static int LastBuiltInObjectID { get; private set; }

		public const string DefaultRenderingName = "Default";

		/// <summary>
		/// Custom numeric format allowing up to five decimal places with trailing zeros dropped, so
		/// 2.50 formats as 2.5 and 3.0 as 3.
		/// </summary>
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
		/// Equals ValidLower + ValidUpper + ValidNumberChar; ValidFirstChar below is the same set
		/// without the digits, so the two sets differ only by digits.
		/// </summary>
		public const string ValidNameChar = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

		public const string ValidFirstChar = "abcdefghijklmnopqrstuvwxyzABCDEFGHIJKLMNOPQRSTUVWXYZ";

		public const string DefaultBulletCharacter = "•";

		/// <summary>
		/// Shared name registry: many helpers here call RegisterName on it, so name IDs are global
		/// across all callers.
		/// </summary>
		public static MathNameList NameList = new MathNameList();

		public static IErrorManager ErrorManager;

		public static IMessageDialog MessageDialog;

		public static MathTypeKey NamespaceKey, NotationKey;

		/// <summary>
		/// Both keys wrap a TypeDefinition node whose single child names the Namespace or Notation
		/// type.
		/// </summary>
		static MathCommon()
		{
			LastBuiltInObjectID = MathNamespace.NameIndex;
			MathCommon.NamespaceKey = new MathTypeKey(new MathOnlyObj(NamesCode.TypeDefinition)
			{
				new MathOnlyObj(NamesTypes.Namespace)
			}
			);
			MathCommon.NotationKey = new MathTypeKey(new MathOnlyObj(NamesCode.TypeDefinition)
			{
				new MathOnlyObj(NamesTypes.Notation)
			}
			);
		}

		public static IBuildValidator LocationValidator;
		public static readonly DeprecatedData DeprecatedData = new DeprecatedData();
		public static HashSet<int> DisabledFunctions = new HashSet<int>();

		public static InternalFunctions BuiltInFunctions = new InternalFunctions();

		/// <summary>
		/// Starts as null, so code that reads it must handle the unassigned case.
		/// </summary>
		public static IConfigurationData Configuration = null;

		#region Print methods

		/// <summary>
		/// The Conditional attribute removes calls from non-DEBUG builds, and the call's arguments
		/// are not evaluated there either.
		/// </summary>
		[Conditional("DEBUG")]
		public static void DebugWriteLine(string textStr, params object[] args)
		{
			var dateTime = DateTime.Now;
			string displayStr = string.Format(textStr, args);
		}

		#endregion

		/// <summary>
		/// Lazily yields the non-null arguments in order and skips the gaps, so GetParameters(a,
		/// null, c) yields a then c. It yields nothing when all five are null.
		/// </summary>
		public static IEnumerable<MathInfo> GetParameters(MathInfo param1, MathInfo param2 = null, MathInfo param3 = null, MathInfo param4 = null, MathInfo param5 = null)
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

		/// <summary>
		/// Chooses the matcher by the condition's head name ID; any head other than the four match
		/// forms falls through to PatternMatcherBool.
		/// </summary>
		internal static IPatternMatcher BuildMatcher(MathInfo condition)
		{
			if (condition.NameID == NamesCode.MatchParameters)
			{
				return new PatternMatcherParameters(condition);
			}
			else if (condition.NameID == NamesCode.Match)
			{
				return new PatternMatcher(condition);
			}
			else if (condition.NameID == NamesCode.MatchIn)
			{
				return new PatternMatcherIn(condition);
			}
			else if (condition.NameID == NamesCode.MatchInIndexed)
			{
				return new PatternMatcherInIndexed(condition);
			}
			else
			{
				return new PatternMatcherBool(condition);
			}
		}

		public static bool IsEvaluatedObject(int nameId)
		{
			return Evaluator.IsEvaluatedObject(nameId);
		}

		/// <summary>
		/// Recursively strips unary Minus nodes and negates once per level, so Minus(Minus(Num 3))
		/// gives 3. A Minus with two parameters is not treated as negation and falls through to the
		/// Value check, and a node without a Value gives null.
		/// </summary>
		public static double? GetReal(MathOnlyObj numExpr)
		{
			if ((numExpr.NameID == NamesMath.Minus) && (numExpr.ParameterCount == 1))
			{
				var nextVal = GetReal(numExpr.Parameter(1));
				if (nextVal == null)
					return null;
				else
					return -nextVal;
			}
			else if (numExpr.Value != null)
			{
				return numExpr.Value.Value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Same walk as GetReal, but the stored double is cast to int, truncating toward zero: 2.9
		/// becomes 2 and Minus(2.9) becomes -2.
		/// </summary>
		public static int? GetInteger(MathOnlyObj numExpr)
		{
			if ((numExpr.NameID == NamesMath.Minus) && (numExpr.ParameterCount == 1))
			{
				var nextVal = GetInteger(numExpr.Parameter(1));
				if (nextVal == null)
					return null;
				else
					return -nextVal;
			}
			else if (numExpr.Value != null)
			{
				return (int)numExpr.Value.Value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// MathInfo overload of the same walk; keep it in step with the MathOnlyObj version.
		/// </summary>
		public static int? GetInteger(MathInfo numExpr)
		{
			if ((numExpr.NameID == NamesMath.Minus) && (numExpr.ParameterCount == 1))
			{
				var nextVal = GetInteger(numExpr.Parameter(1));
				if (nextVal == null)
					return null;
				else
					return -nextVal;
			}
			else if (numExpr.Value != null)
			{
				return (int)numExpr.Value.Value;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// True only when the innermost node has a Value after any unary Minus wrappers are
		/// stripped, which is the same shape GetReal and GetInteger can read.
		/// </summary>
		public static bool ValidateNumeric(MathInfo expr)
		{
			if ((expr.NameID == NamesMath.Minus) && (expr.ParameterCount == 1))
			{
				return ValidateNumeric(expr.Parameter(1));
			}
			else
			{
				return (expr.Value != null);
			}
		}

		#region Statically create expressions

		public static MathOnlyObj NewEmptyBox()
		{
			return new MathOnlyObj(NamesCore.EmptyBox);
		}

		public static MathOnlyObj NewNumber(string numberString)
		{
			MathOnlyObj numberExpr = new MathOnlyObj(NamesMath.Num);
			numberExpr.Properties.Add(new ValueProperty(numberString));

			return numberExpr;
		}

		/// <summary>
		/// Negative input becomes a Minus node around the absolute value, so -2.5 yields Minus(Num
		/// "2.5"). The text comes from number.ToString(), which follows the current culture.
		/// </summary>
		public static MathOnlyObj NewNumber(double number)
		{
			MathOnlyObj numberExpr;

			if (number < 0)
			{
				numberExpr = new MathOnlyObj(NamesMath.Minus) { NewNumber(Math.Abs(number)) };
			}
			else
			{
				numberExpr = new MathOnlyObj(NamesMath.Num);
				string valueStr = number.ToString();
				numberExpr.Properties.Add(new ValueProperty(valueStr));
			}

			return numberExpr;
		}

		/// <summary>
		/// Builds a Num node typed Integer with the value kept as text. Unlike the MathOnlyObj
		/// overloads, a negative value is stored directly, so -4 is kept as the string "-4".
		/// </summary>
		public static MathInfo NewNumber(int number, ITypeComparer typeComparer)
		{
			string valueStr = number.ToString();
			MathInfo nxtType = Predefined.TypeInteger;
			ValueProperty valueProperty = new ValueProperty(valueStr);
			return new MathInfo(NamesMath.Num, null, new List<IProperty>() { valueProperty }, nxtType, typeComparer);
		}

		/// <summary>
		/// Same as the int overload but typed Real; the double is also converted to text with the
		/// current culture.
		/// </summary>
		public static MathInfo NewNumber(double number, ITypeComparer typeComparer)
		{
			string valueStr = number.ToString();
			MathInfo nxtType = Predefined.TypeReal;
			ValueProperty valueProperty = new ValueProperty(valueStr);
			return new MathInfo(NamesMath.Num, null, new List<IProperty>() { valueProperty }, nxtType, typeComparer);
		}

		/// <summary>
		/// This code is intended so that negative numbers are properly written in a way that is
		/// recognizable to Maple and other 
		/// </summary>
		/// <param name="number">This is the input number to have a Math Expression generated on its behalf</param>
		/// <returns>returns the Math Expression of the number</returns>
		public static MathOnlyObj NewReal(double number)
		{
			// Both branches give the same shape, because NewNumber(double) already wraps negatives
			// in Minus.
			if (number >= 0)
			{
				return MathCommon.NewNumber(number);
			}
			else
			{
				return new MathOnlyObj(NamesMath.Minus) { NewNumber(Math.Abs(number)) };
			}
		}

		/// <summary>
		/// Returns a new MathExpr expression that corresponds to the given string
		/// </summary>
		/// <param name="text">The text of the expression</param>
		/// <returns>A new MathExpr that represents the text expression</returns>
		public static MathOnlyObj NewText(string text)
		{
			MathOnlyObj textExpr = new MathOnlyObj(NamesText.Text);
			textExpr.Properties.Add(new TextProperty(text));

			return textExpr;
		}

		/// <summary>
		/// This code creates a series of function definition expressions that will later be serialized to be stored.
		/// 
		/// This takes as input a type algorthim that we are wanting and converting to a certain map code.
		/// This code is used to translate an algorithm such as Integer > Integer > Integer to  the map code as such:
		///	###map code [
		///		Function.Definition,  
		///		Evaluation.Type.To, 
		///			Integer, 
		///				Function.Definition, 
		///					Evaluation.Type.To, 
		///						Integer,
		///							Integer
		///	] ### end
		/// </summary>
		/// <param name="typeNameId">the type of the expression that is being created</param>
		/// <param name="numParam">the number of parameters that are present</param>
		/// <returns>the type mapping that is correct.</returns>
		public static MathOnlyObj NewTypeExpression(int typeNameId, int numParam)
		{
			// Builds a right-nested chain: each pass adds a To node holding the type and descends
			// into it, and the last type is appended at the innermost level. With numParam 2 and
			// type T the result is TypeDefinition(To(T, To(T, T))); with numParam 0 or less it is
			// TypeDefinition(T).
			MathOnlyObj topExpr = new MathOnlyObj(NamesCode.TypeDefinition);
			MathOnlyObj nextExpr = topExpr;

			while (numParam >= 1)
			{
				MathOnlyObj nextTo = new MathOnlyObj(NamesTypes.To)
				{ new MathOnlyObj(typeNameId)
				};
				nextExpr.Add(nextTo);
				nextExpr = nextTo;
				numParam--;
			}

			nextExpr.Add(new MathOnlyObj(typeNameId));

			return topExpr;
		}

		/// <summary>
		/// This code creates a series of function definition expressions that will later be serialized to be stored.
		/// 
		/// This takes as input a type algorthim that we are wanting and converting to a certain map code.
		/// This code is used to translate an algorithm such as String > String > String to  the map code as such:
		///	###map code [          Function.Definition,                  
		///				          Evaluation.Type.To, 
		///					       String, 
		///				                  Function.Definition, 
		///					                  Evaluation.Type.To, 
		///						                  String,
		///							                  String
		///	] ### end
		/// </summary>
		/// <param name="typeList">the type of the corresponding parameters</param>
		/// <returns>the type mapping that is correct.</returns>
		public static MathOnlyObj NewTypeExpression(IEnumerable<MathOnlyObj> typeList)
		{
			// Folds the list from its end so the last type is innermost: [A, B, C] gives
			// TypeDefinition(To(A, To(B, C))). A single type gives TypeDefinition(A), and an empty
			// list returns null rather than an empty definition.
			MathOnlyObj typeExpr = new MathOnlyObj(NamesCode.TypeDefinition);
			MathOnlyObj nxtExpr = null;
			foreach (MathOnlyObj nxtType in typeList.Reverse())
			{
				if (nxtExpr == null)
				{
					nxtExpr = nxtType;
				}
				else
				{
					nxtExpr = new MathOnlyObj(NamesTypes.To) { nxtType, nxtExpr };
				}
			}

			if (nxtExpr == null)
				return null;

			typeExpr.Add(nxtExpr);

			return typeExpr;
		}

		public static MathOnlyObj NewRenderingDefinition()
		{
			return new MathOnlyObj(NamesObjectDefinition.RenderingDefinition) { NewEmptyBox() };
		}

		public static MathOnlyObj NewAutocompleteExpression(int nameId, int numParam)
		{
			// Each parameter created by the constructor is replaced by a fresh EmptyBox, so the
			// result is a call whose arguments are all placeholders.
			var nextExpr = new MathOnlyObj(nameId, numParam);

			foreach (MathOnlyObj nxtParam in nextExpr)
			{
				nxtParam.ReplaceBy(MathCommon.NewEmptyBox());
			}

			return nextExpr;
		}

		public static MathInfo NewMatchParametersExpr(MathInfo expr, ITypeComparer typeComparer)
		{
			MathInfo param1 = expr;
			MathInfo nxtType = Predefined.TypePatternMatch;
			return new MathInfo(NamesCode.MatchParameters, MathCommon.GetParameters(param1), null, nxtType, typeComparer);
		}

		public static MathInfo NewMatchParametersExpr(IEnumerable<MathInfo> paramList, ITypeComparer typeComparer)
		{
			MathInfo nxtType = Predefined.TypePatternMatch;
			return new MathInfo(NamesCode.MatchParameters, paramList, null, nxtType, typeComparer);
		}

		public static MathOnlyObj NewObjectName(int nameID)
		{
			MathOnlyObj nameExpr = new MathOnlyObj(nameID);
			// The namespace name of nameID is registered under NamespaceObjects. The resulting
			// ObjectName node has the namespace first and the plain name second.
			MathOnlyObj namespaceExpr = new MathOnlyObj(MathCommon.NameList.RegisterName(MathCommon.NameList.GetNamespaceName(nameID), "NamespaceObjects"));
			return new MathOnlyObj(NamesCore.ObjectName) { namespaceExpr, nameExpr };
		}

		public static MathOnlyObj NewFindExpression(int nameId, MathTypeDefinition typeDef)
		{
			MathOnlyObj topExpr = new MathOnlyObj(nameId);

			// List-typed definitions get one ListVariableParamList child holding a single variable
			// named "a". Other definitions get ParameterCount default parameters under Variables.
			if (typeDef.IsListObject)
			{
				int paramsNameId = NamesVariables.ListVariableParamList;
				MathOnlyObj variablesExpr = new MathOnlyObj(paramsNameId);
				paramsNameId = MathCommon.NameList.RegisterName(new string('a', 1), "Variables"); //DefaultVariableNameString
				variablesExpr.Add(new MathOnlyObj(paramsNameId));
				topExpr.Add(variablesExpr);
			}
			else
			{
				topExpr.AddDefaultParameters(typeDef.ParameterCount, "Variables");
			}

			return topExpr;
		}

		public static MathOnlyObj NewUnitTest()
		{
			MathOnlyObj testExpr = new MathOnlyObj(NamesCode.UnitTest) { NewEmptyBox(), NewEmptyBox() };
			testExpr.SetHighlightProperty(1);
			return testExpr;
		}

		public static MathInfo NewCodeList(IEnumerable<MathInfo> paramList, ITypeComparer typeComparer)
		{
			// Collects the distinct ExpressionType values of the items. One distinct type is used
			// as is, several are merged through a TypeUnion evaluated by the comparer, and an
			// empty list or a null evaluation falls back to TypeObject.
			HashSet<MathInfo> returnTypes = new HashSet<MathInfo>(paramList.Select(r => r.ExpressionType));

			MathInfo nxtReturn = Predefined.TypeObject;

			if (returnTypes.Count == 1)
			{
				nxtReturn = returnTypes.First();
			}
			else if (returnTypes.Count > 0)
			{
				nxtReturn = typeComparer.EvaluateType(new MathInfo(NamesCore.TypeUnion, returnTypes, null, Predefined.TypeType, typeComparer));
				if (nxtReturn == null)
					nxtReturn = Predefined.TypeObject;

			}

			// The predefined CodeList template receives the items and the computed type, and bare
			// Null items are then pruned.
			var returnDefinition = Predefined.CodeList.ReplaceParameterAndType(paramList, nxtReturn, null);

			return SimplifyCodeList(returnDefinition);
		}

		public static MathInfo SimplifyCodeList(MathInfo expr)
		{
			if (expr.NameID == NamesCode.List)
			{
				List<MathInfo> newParamList = new List<MathInfo>(expr.Parameters);
				bool isChanged = false;

				// Drops only bare Null nodes with no parameters, so List(x, Null, y) becomes
				// List(x, y) and List(Null) collapses to CodeNull. If nothing is removed the
				// original expr is returned, and non-List input passes through unchanged.
				int numDelete = newParamList.RemoveAll(nxtParam => (nxtParam.NameID == NamesCode.Null) && (nxtParam.ParameterCount == 0));
				if (numDelete > 0)
					isChanged = true;

				if (newParamList.Count == 0)
				{
					return Predefined.CodeNull;
				}
				else if (isChanged)
				{
					return expr.ReplaceParameterAndType(newParamList, expr.ExpressionType, null);
				}
			}

			return expr;
		}

		internal static MathInfo NewNameExpr(string name, ITypeComparer typeComparer)
		{
			return new MathInfo(MathCommon.NameList.RegisterName(name, "Local"), null, null, Predefined.TypeObject, typeComparer);
		}

		internal static MathInfo NewException(string name, ITypeComparer typeComparer)
		{
			MathInfo exprDefinition = new MathInfo(NamesCode.Exception, NamesTypes.Null);
			return exprDefinition.Add(new MathInfo(MathCommon.NameList.RegisterName(name, "Local"), null, null, Predefined.TypeObject, typeComparer));
		}

		#endregion

		#region Create text expresseions

		public static MathOnlyObj NewImage(string imageStr, double imageWidth)
		{
			// Produces Image(Properties(ImageContent, Width(n))), with the image data held as text
			// on the ImageContent node.
			MathOnlyObj sourceExpr = new MathOnlyObj(NamesProperties.ImageContent);
			sourceExpr.Properties.SetText(imageStr);

			MathOnlyObj widthExpr = new MathOnlyObj(NamesProperties.Width) { MathCommon.NewNumber(imageWidth) };

			MathOnlyObj propertyExpr = new MathOnlyObj(NamesProperties.Properties) { sourceExpr, widthExpr };

			return new MathOnlyObj(NamesText.Image) { propertyExpr };
		}

		/// <summary>
		/// Returns a default MathExpr object representing text, containing the given string text
		/// </summary>
		/// <param name="textStr">The text to be stored</param>
		/// <returns>A MathExpr containing text</returns>
		public static MathOnlyObj BuildText(string textStr, MathOnlyObj styleExpression)
		{
			TextProperty textProp = new TextProperty(textStr);
			MathOnlyObj nextExpr = new MathOnlyObj(NamesText.Text);
			nextExpr.Properties.Add(textProp);

			// Only recognised style nodes become properties; any other style node is silently
			// ignored.
			AddStyleProperties(nextExpr, styleExpression);

			return nextExpr;
		}

		public static MathOnlyObj AddTextHighlight(MathOnlyObj expr, int start)
		{
			expr.SetHighlightProperty(start);
			return expr;
		}

		public static MathOnlyObj BuildHighlightObjects(MathOnlyObj expr, EditType editMode)
		{
			// Highlighted children are rewritten first, depth first. Then this node's own
			// HighlightProperty is removed and the node is wrapped in Highlight1 with a
			// TextHighlightType description for text highlights, or in plain Highlight otherwise.
			MathOnlyObj nextExpr = new MathOnlyObj(expr);

			foreach (MathOnlyObj nxtParam in nextExpr)
			{
				if (nxtParam.HasHighlight())
				{
					nxtParam.ReplaceBy(MathCommon.BuildHighlightObjects(nxtParam, editMode));
				}
			}

			HighlightProperty highlightProp = nextExpr.GetHighlightProperty();
			if (highlightProp != null)
			{
				nextExpr.Properties.Remove(highlightProp);
				if (MathCommon.IsTextHighlight(nextExpr, editMode))
				{
					nextExpr = new MathOnlyObj(NamesSettings.Highlight1) { nextExpr, MathCommon.BuildTextHighlightType(highlightProp) };
				}
				else
				{
					nextExpr = new MathOnlyObj(NamesSettings.Highlight) { nextExpr };
				}
			}

			return nextExpr;
		}

		private static bool IsTextHighlight(MathOnlyObj expr, EditType editMode)
		{
			// True in Text mode, or in Name mode unless the node is a bare EmptyBox with no
			// parameters; every other mode gets the plain Highlight wrapper.
			return editMode == EditType.Text || ((editMode == EditType.Name) && ((expr.NameID != NamesCore.EmptyBox) || (expr.ParameterCount != 0)));
		}

		private static MathOnlyObj BuildTextHighlightType(HighlightProperty hProp)
		{
			// The four children come in a fixed order: start number, start mark, end number, end
			// mark.
			return new MathOnlyObj(NamesSettings.TextHighlightType)
			{
				MathCommon.NewNumber(hProp.HighlightStart),
				BuildTextMark(hProp.MarkStart),
				MathCommon.NewNumber(hProp.HighlightEnd),
				BuildTextMark(hProp.MarkEnd)
			};
		}

		private static MathOnlyObj BuildTextMark(MarkType whichMark)
		{
			// Mark types other than Start and Caret map to None.
			switch (whichMark)
			{
				case MarkType.Start:
					{
						return new MathOnlyObj(NamesSettings.StartMark);
					}

				case MarkType.Caret:
					{
						return new MathOnlyObj(NamesSettings.CaretMark);
					}

				default:
					{
						return new MathOnlyObj(NamesCore.None);
					}
			}
		}

		public static bool IsStyleProperty(MathOnlyObj property)
		{
			// Accepts only Class, FontFamily, FontSize, FontStyle, FontWeight or Color nodes with
			// exactly one parameter. For example, FontSize(12) passes, while FontSize with zero or
			// two parameters does not.
			if (property.NameID == NamesStyleSheets.Class)
			{
				if (property.ParameterCount == 1)
				{
					return true;
				}
			}
			else if (property.NameID == NamesStyleSheets.FontFamily)
			{
				if (property.ParameterCount == 1)
				{
					return true;
				}
			}
			else if (property.NameID == NamesStyleSheets.FontSize)
			{
				if (property.ParameterCount == 1)
				{
					return true;
				}
			}
			else if (property.NameID == NamesStyleSheets.FontStyle)
			{
				if (property.ParameterCount == 1)
				{
					return true;
				}
			}
			else if (property.NameID == NamesStyleSheets.FontWeight)
			{
				if (property.ParameterCount == 1)
				{
					return true;
				}
			}
			else if (property.NameID == NamesStyleSheets.Color)
			{
				if (property.ParameterCount == 1)
				{
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// A null style adds nothing. A List is flattened recursively, so style nodes nested at any
		/// depth are each added as a MathProperty if valid.
		/// </summary>
		private static void AddStyleProperties(MathOnlyObj expr, MathOnlyObj styleExpression)
		{
			if (styleExpression != null)
			{
				if (styleExpression.NameID == NamesCode.List)
				{
					foreach (MathOnlyObj nxtParam in styleExpression)
					{
						MathCommon.AddStyleProperties(expr, nxtParam);
					}
				}
				else if (MathCommon.IsStyleProperty(styleExpression))
				{
					expr.Properties.Add(new MathProperty(styleExpression));
				}
			}
		}

		#endregion

		#region Create and remove token expressions

		/// <summary>
		/// Returns null for null text. Otherwise CR and LF tokens become TokenCR and TokenLF, tabs
		/// become TokenTab, and whitespace and all other kinds become a Token wrapping a Text node;
		/// an EOL token with any other value is dropped.
		/// </summary>
		public static MathOnlyObj Tokenize(string textStr)
		{
			MathOnlyObj tokenList = null;
			if (textStr != null)
			{
				tokenList = new MathOnlyObj(NamesText.TokenList);

				Tokenizer tokenizer = new Tokenizer(null);

				foreach (Token nxtToken in tokenizer.Process(textStr))
				{
					MathOnlyObj tokenExpr = null;
					if (nxtToken.TokenType == "EOL")
					{
						if (nxtToken.Value == "\r")
						{
							tokenExpr = new MathOnlyObj(NamesText.TokenCR);
						}
						else if (nxtToken.Value == "\n")
						{
							tokenExpr = new MathOnlyObj(NamesText.TokenLF);
						}
					}
					else if (nxtToken.TokenType == "Whitespace")
					{
						tokenExpr = MathCommon.BuildTextToken(nxtToken);
					}
					else if (nxtToken.TokenType == "Tab")
					{
						tokenExpr = new MathOnlyObj(NamesText.TokenTab);
					}
					else
					{
						tokenExpr = MathCommon.BuildTextToken(nxtToken);
					}

					if (tokenExpr != null)
					{
						tokenList.Add(tokenExpr);
					}
				}

				// A list with exactly one token is unwrapped to that token, so callers may get a
				// Token node rather than a TokenList, and TextFromTokenList then returns null for
				// it.
				if (tokenList.ParameterCount == 1)
				{
					tokenList = tokenList.Parameter(1);
				}
			}

			return tokenList;
		}

		private static MathOnlyObj BuildTextToken(Token nxtToken)
		{
			MathOnlyObj valueExpr = new MathOnlyObj(NamesText.Text);
			valueExpr.Properties.SetText(nxtToken.Value);
			MathOnlyObj tokenExpr = new MathOnlyObj(NamesText.Token) { valueExpr };
			return tokenExpr;
		}

		/// <summary>
		/// Rebuilds text from a TokenList by appending each token's text or control character,
		/// skipping unknown children. It returns null for anything other than a non-empty
		/// TokenList.
		/// </summary>
		public static string TextFromTokenList(MathOnlyObj tokenList)
		{
			if ((tokenList.NameID == NamesText.TokenList) && (tokenList.ParameterCount > 0))
			{
				StringBuilder tokenStr = new StringBuilder();
				foreach (MathOnlyObj nxtToken in tokenList)
				{
					if (nxtToken.NameID == NamesText.Token)
					{
						tokenStr.Append(nxtToken.Properties.GetText());
					}
					else if (nxtToken.NameID == NamesText.TokenCR)
					{
						tokenStr.Append("\r");
					}
					else if (nxtToken.NameID == NamesText.TokenLF)
					{
						tokenStr.Append("\n");
					}
					else if (nxtToken.NameID == NamesText.TokenTab)
					{
						tokenStr.Append("\t");
					}
				}

				return tokenStr.ToString();
			}

			return null;
		}

		/// <summary>
		/// Takes the last dotted segment of the namespace name, so a namespace A.B.C yields C.
		/// </summary>
		public static string RootNamespace(int nameId)
		{
			return MathCommon.NameList.GetNamespaceName(nameId).Split('.').Last<string>();
		}

		public static int RootNameID(int nameId)
		{
			string name = MathCommon.NameList.GetName(nameId);
			// Registers the same plain name again under that last segment and returns the
			// resulting ID.
			return MathCommon.NameList.RegisterName(name, MathCommon.RootNamespace(nameId));
		}

		/// <summary>
		/// Strips a leading segment equal to dottedNamespace, so ("Data.X.Y", "Data") gives "X.Y".
		/// It returns null when the first segment differs or there is only one segment, so ("Data",
		/// "Data") gives null.
		/// </summary>
		public static string MoveDottedNamespaceUp(string originalNamespace, string dottedNamespace)
		{
			string[] nxtDotted = originalNamespace.Split('.');
			if ((nxtDotted.Length > 1) && (nxtDotted[0] == dottedNamespace))
			{
				StringBuilder builder = new StringBuilder();
				for (int k = 1; k < nxtDotted.Length; k++)
				{
					builder.Append(nxtDotted[k]);
					if (k < nxtDotted.Length - 1)
						builder.Append(".");
				}

				return builder.ToString();
			}

			return null;
		}

		#endregion

	}
}
#pragma warning restore IDE0066
