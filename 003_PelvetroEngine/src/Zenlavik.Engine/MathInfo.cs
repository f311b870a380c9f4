/*
 * Represents a node in an expression tree. Each node holds a name ID, its ordered child
 * parameters, optional properties, an expression type (itself a MathInfo), a type key, an optional
 * type error and flags taken from its object definition. Trees are built from MathOnlyObj input
 * and typed in place through ApplyTypeList before anyone else can reach them. After that, every
 * editing method (Add, Replace, Rename, Flatten, ExpandTree, the namespace moves) works on copies
 * made by the private copy constructor. That constructor shares untouched children and gives each
 * copy a fresh ID from a locked static counter. Equals and GetHashCode are structural and the hash
 * is cached per node, while Parent and Replace(current, new) find nodes by reference.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Pelvetro;

namespace Zenlavik.Engine
{
	public class MathInfo
	{
		/// <summary>
		/// Unique per instance and reissued for every copy, so it tells instances apart rather than
		/// structures; ApplyTypes looks up type results by it and HasDuplicateInstances detects
		/// shared nodes with it.
		/// </summary>
		public int ID;
		/// <summary>
		/// Cached result of GetHashCode, where 0 means not yet computed; a tree whose hash happens
		/// to sum to 0 is simply recomputed on each call. Copies start at 0 because
		/// NonImmutableCopyData does not carry it over.
		/// </summary>
		int hashCode = 0;
		/// <summary>
		/// Number of parameters at which a non-list function node becomes a redex (see IsRedex);
		/// list functions use 1, and the private name-only constructor sets -1.
		/// </summary>
		int executableParameterCount;
		/// <summary>
		/// Null when the node has no properties; GetPropertyCount and the property lookups treat
		/// null the same as an empty list.
		/// </summary>
		List<IProperty> properties = null;
		/// <summary>
		/// Ordered parameters; Parameter(n) is 1-based over this list, so Parameter(1) is
		/// childList[0].
		/// </summary>
		List<MathInfo> childList = null;

		/// <summary>
		/// Increments under a lock so concurrent construction never hands out the same ID twice;
		/// the first ID issued is 1.
		/// </summary>
		static int GetNextId()
		{
			lock (idLock)
			{
				NextID++;
				return NextID;
			}
		}

		/// <summary>
		/// Holds the last ID issued, not the next one to be issued.
		/// </summary>
		public static int NextID { get; private set; } = 0;
		static readonly object idLock = new object();

		/// <summary>
		/// Builds the root type node, whose type is itself and whose key wraps a TypeDefinition of
		/// Type.
		/// </summary>
		public static MathInfo BuildTypesType()
		{
			MathTypeKey key = new MathTypeKey(new MathOnlyObj(NamesCode.TypeDefinition) { new MathOnlyObj(NamesTypes.Type) });
			MathInfo info = new MathInfo(NamesTypes.Type);
			// This self-reference is why GetHashCode and IsExactSameAs skip the type comparison
			// when ExpressionType == this; otherwise they would recurse forever.
			info.ExpressionType = info;
			info.Key = key;
			return info;
		}

		/// <summary>
		/// Builds an untyped tree from expr, then mutates each node addressed by a TypeResult's
		/// Location. This is safe only because the tree has not been returned yet.
		/// </summary>
		internal static MathInfo ApplyTypeList(MathOnlyObj expr, List<TypeResult> typeList, ITypeComparer typeComparer)
		{
			MathInfo root = new MathInfo(expr, typeComparer);
			foreach (TypeResult current in typeList)
			{
				// Location.Get resolves the path against the freshly built root, so the locations
				// must describe this exact tree shape.
				MathInfo item = current.Location.Get(root);
				item.NonImmutableApplyType(current);
			}
			return root;
		}

		/// <summary>
		/// Depth-first search that stops at the first node carrying a SettingProperty whose
		/// expression is NamesSettings.ValidationError.
		/// </summary>
		public static bool HasValidationError(MathInfo expr)
		{
			if (expr.Properties != null)
			{
				foreach (IProperty property in expr.Properties)
				{
					SettingProperty setting = property as SettingProperty;
					if (setting != null && setting.Expression.NameID == NamesSettings.ValidationError)
					{
						return true;
					}
				}
			}
			// foreach works on MathInfo through its public GetEnumerator, which walks the direct
			// children.
			foreach (MathInfo child in expr)
			{
				if (HasValidationError(child))
				{
					return true;
				}
			}
			return false;
		}

		//This is used while constructing a tree of expressions and assigning types, error messages, and keys to those expressions.
		private void NonImmutableApplyType(TypeResult current)
		{
			if (current.Type == null)
			{
				throw new SymException("Expression type can't be null");
			}
			// The whole TypeResult overwrites the node's type and error, so applying two results
			// to the same location keeps only the last.
			ExpressionType = current.Type;
			if (current.ObjectDefinition != null)
			{
				Key = current.ObjectDefinition.Key;
			}
			TypeErrorMsg = current.ErrorMessage;

			var objDef = current.ObjectDefinition;
			if (objDef != null)
			{
				// A node counts as a monoid only when its definition is both a list object and a
				// monoid; a non-list monoid definition leaves IsMonoid false, so Flatten will not
				// merge it.
				IsMonoid = objDef.IsListObject && objDef.IsMonoid;
				IsListObject = objDef.IsListObject;
				if (objDef.IsFunction)
				{
					IsFunction = true;
					// List functions become redexes once they have any parameter (executable count
					// 1); other functions need exactly the definition's parameter count.
					executableParameterCount = objDef.IsListObject ? 1 : objDef.TypeDefinition.ParameterCount;
				}
			}

			// When neither the node nor the result supplied a key, one is derived from the
			// expression type.
			if (Key == null)
			{
				Key = new MathTypeKey(ExpressionType as MathInfo);
			}
		}

		//Used only during creating through building and type inference.  There is mutation of the expression.
		public MathInfo(MathOnlyObj expr, ITypeComparer typeComparer)
		{
			// Starts with type TypeNone and no key; ApplyTypeList supplies both later.
			ID = GetNextId();
			ExpressionType = Predefined.TypeNone;
			NameID = expr.NameID;
			// Variables are recognised purely by the source namespace being Variables or
			// VariableArrays.
			IsVariable = expr.MemberNamespace == "Variables" || expr.MemberNamespace == "VariableArrays";
			properties = null;
			if (expr.Properties != null && expr.Properties.Count > 0)
			{
				properties = new List<IProperty>();
				foreach (IProperty current in expr.Properties.Items)
				{
					MathProperty mathProperty = current as MathProperty;
					if (mathProperty != null)
					{
						// An expression held inside a property is type-inferred on its own into a
						// separate MathInfo tree and stored wrapped in a MathInfoProperty.
						MathInfo mathInfo = TypeInferencer.Inference(mathProperty.Expression, typeComparer, null);
						properties.Add(new MathInfoProperty(mathInfo));
					}
					else if (IncludeProperty(current))
					{
						// Highlight properties are dropped through IncludeProperty, and every
						// other property is cloned so the new tree does not share property objects
						// with the source.
						properties.Add(current.CloneMe());
					}
				}
			}

			// Children are built recursively in source order, so the node layout mirrors expr and
			// the locations used by ApplyTypeList stay valid.
			childList = new List<MathInfo>();
			foreach (var param in expr)
			{
				childList.Add(new MathInfo(param, typeComparer));
			}
		}

		/// <summary>
		/// Returns false only for highlight properties.
		/// </summary>
		private bool IncludeProperty(IProperty property)
		{
			if (property.Type == PropertyType.Highlight) { return false; }
			return true;
		}

		/// <summary>
		/// Leaves ExpressionType, Key and TypeErrorMsg null.
		/// </summary>
		public MathInfo()
		{
			properties = null;
			childList = new List<MathInfo>();
			ID = GetNextId();
		}

		/// <summary>
		/// Builds a leaf node named exprNameId whose type is named typeNameId.
		/// </summary>
		public MathInfo(int exprNameId, int typeNameId)
		{
			NameID = exprNameId;
			properties = null;
			childList = new List<MathInfo>();
			IsVariable = Namespace == "Variables" || Namespace == "VariableArrays";
			ID = GetNextId();
			// Predefined types are reused; an unknown type name gets a new node whose own type is
			// resolved the same way with NamesTypes.Type.
			ExpressionType = Predefined.Get(typeNameId);
			if (ExpressionType == null)
			{
				ExpressionType = new MathInfo(typeNameId, NamesTypes.Type);
			}
			// The key is built from this node only after the type is set, so it sees the final
			// ExpressionType.
			Key = new MathTypeKey(this);
		}

		//This is mutable and is used to assemble a MathInfo tree.
		public MathInfo(int nameId, IEnumerable<MathInfo> paramList, IEnumerable<IProperty> propertyList, MathInfo exprType, ITypeComparer typeComparer)
		{
			NameID = nameId;
			properties = null;
			if (propertyList != null)
			{
				properties = propertyList.ToList();
			}
			// childList must be filled before the definition lookup below, because both the
			// parameter-count matching and ParameterCount read it.
			childList = paramList == null ? new List<MathInfo>() : paramList.ToList();
			ExpressionType = exprType ?? throw new SymException("The expression type can't be null");
			var objectTypeList = typeComparer.GetObjectDefinitionList(nameId);
			if (objectTypeList != null)
			{
				IObjectDefinition objDef;
				// A single definition is used as is. Otherwise the choice runs: an exact
				// parameter-count match, then the definition with the smallest count above the
				// child count, then the first list object. For example, with 2 children and
				// definitions taking 1, 3 and 4 parameters, the 3-parameter one is chosen.
				if (objectTypeList.Count == 1)
				{
					objDef = objectTypeList.Items.First();
				}
				else
				{
					var parameterList = GetParamTypeList();
					objDef = objectTypeList.Items.FirstOrDefault(i => i.TypeDefinition.ParameterCount == childList.Count);
					if (objDef == null)
					{
						//use the closest definition that takes more parameters
						int min = int.MaxValue;
						var filteredTypeList = objectTypeList.Items.Where(i => i.TypeDefinition.ParameterCount > childList.Count);
						foreach (var current in filteredTypeList)
						{
							if (current.TypeDefinition.ParameterCount < min)
							{
								min = current.TypeDefinition.ParameterCount;
								objDef = current;
							}
						}
					}
					if (objDef == null) //use a list object with same base name as param
					{
						objDef = objectTypeList.Items.FirstOrDefault(i => i.IsListObject);
					}
				}
				// If no definition is found, the key and flags stay at their defaults; unlike
				// ApplyTypes, no key is derived from the type here.
				if (objDef != null)
				{
					Key = objDef.Key;
					IsMonoid = objDef.IsMonoid;
					IsFunction = objDef.IsFunction;
					IsListObject = objDef.IsListObject;
					// A list object with at least one child gets executable count 1; a list object
					// with no children falls back to its definition's parameter count.
					executableParameterCount = objDef.IsListObject && ParameterCount > 0 ? 1 : objDef.TypeDefinition.ParameterCount;
				}
			}
			// Computed after NameID is set, because Namespace is looked up from NameID.
			IsVariable = Namespace == "Variables" || Namespace == "VariableArrays";
			ID = GetNextId();
		}

		/// <summary>
		/// Bare node with all flags cleared and no type or key; BuildTypesType and ClearTypes fill
		/// these in afterwards.
		/// </summary>
		MathInfo(int nameId)
		{
			NameID = nameId;
			properties = null;
			childList = new List<MathInfo>();
			IsFunction = false;
			IsVariable = false;
			IsMonoid = false;
			IsListObject = false;
			executableParameterCount = -1;
			ID = GetNextId();
		}

		public MathTypeKey Key { get; private set; }
		public TypeErrorMessage TypeErrorMsg { get; private set; }
		public int NameID { get; private set; }
		/// <summary>
		/// Resolved on every call from the global name list rather than stored.
		/// </summary>
		public string Namespace
		{
			get
			{
				return MathCommon.NameList.GetNamespaceName(NameID);
			}
		}

		/// <summary>
		/// Counts this node plus all descendants; a(b, c(d)) gives 4.
		/// </summary>
		public int Nodes
		{
			get
			{
				int count = 1;
				foreach (var current in childList)
				{
					count += current.Nodes;
				}
				return count;
			}
		}

		public bool IsVariable { get; private set; }
		public bool IsFunction { get; private set; }
		public bool IsMonoid { get; private set; }
		bool IsListObject { get; set; }
		/// <summary>
		/// A redex is a function node ready to run: a list function with at least one parameter, or
		/// another function whose parameter count equals executableParameterCount, so a 2-parameter
		/// function with 2 children is a redex and one with 1 child is not.
		/// </summary>
		public bool IsRedex
		{
			get
			{
				if (IsFunction)
				{
					if (IsListObject)
					{
						return ParameterCount > 0;
					}
					else
					{
						return ParameterCount == executableParameterCount;
					}
				}
				return false;
			}
		}

		/// <summary>
		/// True when the namespace has a dot, for example "Data.Variables" splits into 2 parts;
		/// ToDataNamespace produces such names.
		/// </summary>
		internal bool IsData
		{
			get
			{
				return Namespace.Split('.').Length > 1;
			}
		}

		/// <summary>
		/// Shallow copy: new ID, same flags, type and key, and new lists holding the same child and
		/// property objects. Callers can therefore add or remove entries on the copy without
		/// touching the original.
		/// </summary>
		MathInfo(MathInfo expr)
		{
			NonImmutableCopyData(expr);
			properties = null;
			if (expr.properties != null)
			{
				properties = expr.properties.ToList();
			}
			childList = expr.childList.ToList();
		}

		//This does mutation within the object, but does it before the expression tree is able to be accessed.
		void NonImmutableClearHashCodes()
		{
			// Resets the cache of the whole subtree, so every node recomputes its hash the next
			// time it is asked.
			hashCode = 0;
			foreach (MathInfo childExpr in childList)
			{
				childExpr.NonImmutableClearHashCodes();
			}
		}

		//This does mutation within the object, but does it before the expression tree is able to be accessed.
		void NonImmutableCopyData(MathInfo expr)
		{
			// hashCode is not copied, so the copy recomputes its hash after the caller has
			// finished changing its children.
			NameID = expr.NameID;
			ID = GetNextId();
			IsFunction = expr.IsFunction;
			IsVariable = expr.IsVariable;
			IsMonoid = expr.IsMonoid;
			IsListObject = expr.IsListObject;
			executableParameterCount = expr.executableParameterCount;

			Key = expr.Key;
			TypeErrorMsg = expr.TypeErrorMsg;
			ExpressionType = expr.ExpressionType;
		}

		/// <summary>
		/// Walks the tree collecting IDs and returns true as soon as an ID repeats, meaning the
		/// same instance is reachable twice; structurally equal but distinct nodes do not count.
		/// </summary>
		public bool HasDuplicateInstances(HashSet<int> instanceIdList = null)
		{
			if (instanceIdList == null) { instanceIdList = new HashSet<int>(); }
			if (instanceIdList.Contains(ID))
			{
				return true;
			}
			instanceIdList.Add(ID);
			foreach (MathInfo child in Parameters)
			{
				if (child.HasDuplicateInstances(instanceIdList))
				{
					return true;
				}
			}
			return false;
		}

		/// <summary>
		/// Sums the name ID, the position-weighted child hashes, the type, the properties and the
		/// expected error type. For example, NameID 5 with child hashes 2 and 3 gives 5 + 11*2 +
		/// 22*3 = 93 before the type and property terms.
		/// </summary>
		public override int GetHashCode()
		{
			if (hashCode != 0) { return hashCode; }

			int hash = NameID;
			//shuffle the hashcodes in a deterministic way
			for (int n = 0; n < childList.Count; n++)
			{
				hash += (11 * (n + 1)) * childList[n].GetHashCode();
			}
			// Type nodes and self-typed nodes leave out their type, which avoids endless recursion
			// through BuildTypesType's self-reference.
			if (ExpressionType != this && NameID != NamesTypes.Type)
			{
				if (ExpressionType == null) { hash += 117; } else { hash += 3 * ExpressionType.GetHashCode(); }
			}
			if (properties != null)
			{
				foreach (IProperty p in properties)
				{
					hash += p.GetHashCode();
				}
			}
			if (TypeErrorMsg != null && TypeErrorMsg.ExpectedType != null)
			{
				hash += TypeErrorMsg.ExpectedType.GetHashCode();
			}
			hashCode = hash;
			return hash;
		}

		/// <summary>
		/// Structural equality through IsExactSameAs, paired with GetHashCode so that dictionaries
		/// such as the one in Replace(mappingList) match equal trees.
		/// </summary>
		public override bool Equals(object obj)
		{
			return ((obj as MathInfo) != null) && IsExactSameAs(obj as MathInfo);
		}

		/// <summary>
		/// Debug form: text nodes print as the quoted text, function nodes use square brackets,
		/// other nodes use parentheses, and Num nodes append their value.
		/// </summary>
		public override string ToString()
		{
			string result = "";
			if (NameID == NamesText.Text)
			{
				string textStr = GetText();
				if (textStr != null)
				{
					return "\"" + textStr + "\"";
				}
			}
			result = MathCommon.NameList.GetName(NameID);
			int parameterCount = ParameterCount;
			if (parameterCount > 0)
			{
				char start = '(';
				char end = ')';
				if (IsFunction) { start = '['; end = ']'; }
				result += start.ToString();
				for (int index = 0; index < parameterCount; index++)
				{
					if (childList[index] != null)
					{
						result += childList[index].ToString();
						if (index + 1 < parameterCount) { result += ", "; }
					}
					else
					{
						result += ", null";
					}
				}
				result += end.ToString();
			}
			if (NameID == NamesMath.Num && Value != null)
			{
				result += "(" + Value.Value.ToString() + ")";
			}
			return result;
		}

		/// <summary>
		/// Display text: TextList joins its children's text, TextContentList puts each child on its
		/// own line, and Num prints its value string. Anything else, including a Num without a
		/// value, falls through to the name(params) form.
		/// </summary>
		public string ToText()
		{
			if (NameID == NamesText.TextList)
			{
				StringBuilder textContent = new StringBuilder();
				foreach (MathInfo param in Parameters)
				{
					textContent.Append(param.ToText());
				}
				return textContent.ToString();
			}
			else if (NameID == NamesText.TextContentList)
			{
				StringBuilder textContent = new StringBuilder();
				foreach (MathInfo param in Parameters)
				{
					textContent.AppendLine(param.ToText());
				}
				return textContent.ToString();
			}
			else if (NameID == NamesMath.Num || NameID == NamesText.Num)
			{
				if (Value != null)
				{
					return Value.ValueString;
				}
			}
			if (NameID == NamesText.Text)
			{
				return GetText();
			}
			char start = '(';
			char end = ')';
			if (IsFunction) { start = '['; end = ']'; }
			string result = MathCommon.NameList.GetName(NameID);
			if (ParameterCount > 0)
			{
				result += start.ToString();
				for (int index = 0; index < ParameterCount; index++)
				{
					result += childList[index].ToText();
					if (index + 1 < ParameterCount) { result += ", "; }
				}
				result += end.ToString();
			}
			return result;
		}
		/// <summary>
		/// OrderBy is stable and sorts false before true, so list-variable children move to the end
		/// while every group keeps its relative order.
		/// </summary>
		public List<MathInfo> ToPatternList()
		{
			return childList
				.OrderBy(p => p.NameID == NamesVariables.ListVariable)
				.ToList();
		}

		/// <summary>
		/// The boxed List enumerator implements IEnumerator&lt;MathInfo&gt;, so the cast succeeds;
		/// it also lets foreach work on MathInfo without an IEnumerable interface.
		/// </summary>
		public IEnumerator<MathInfo> GetEnumerator()
		{
			return childList.GetEnumerator() as IEnumerator<MathInfo>;
		}

		/// <summary>
		/// Lazy iterator that yields nothing when the node has no properties.
		/// </summary>
		public IEnumerable<IProperty> GetProperties(PropertyType propertyType)
		{
			if (properties != null)
			{
				foreach (IProperty property in properties.Where(p => p.Type == propertyType))
				{
					yield return property;
				}
			}
		}

		public IProperty GetProperty(PropertyType propertyType)
		{
			return properties?.FirstOrDefault(p => p.Type == propertyType);
		}

		/// <summary>
		/// Pre-order depth-first search yielding this node and every descendant with the given
		/// name.
		/// </summary>
		public IEnumerable<MathInfo> Get(int searchNameId)
		{
			if (NameID == searchNameId)
			{
				yield return this;
			}
			foreach (MathInfo child in childList)
			{
				foreach (var item in child.Get(searchNameId))
				{
					yield return item;
				}
			}
		}

		/// <summary>
		/// Yields the whole subtree in pre-order, parent before children.
		/// </summary>
		public IEnumerable<MathInfo> GetNodes()
		{
			yield return this;
			foreach (MathInfo current in childList)
			{
				foreach (var item in current.GetNodes())
				{
					yield return item;
				}
			}
		}

		public ValueProperty GetValue()
		{
			return GetProperty(PropertyType.Value) as ValueProperty;
		}

		/// <summary>
		/// Returns an empty string when there is no text property, so IsSameAs treats nodes with no
		/// text as having equal text.
		/// </summary>
		public string GetText()
		{
			var textProp = GetProperty(PropertyType.Text) as TextProperty;
			if (textProp == null) { return string.Empty; }
			return textProp.Text;
		}

		/// <summary>
		/// For children with a type error, the error's expected type is used in place of the
		/// inferred type, falling back to Predefined.TypeObject when that is null.
		/// </summary>
		public List<MathInfo> GetParamTypeList()
		{
			List<MathInfo> result = new List<MathInfo>();
			foreach (MathInfo current in childList)
			{
				if (current.TypeErrorMsg == null)
				{
					result.Add(current.ExpressionType);
				}
				else
				{
					var typeExpr = current.TypeErrorMsg.ExpectedType ?? Predefined.TypeObject;
					result.Add(typeExpr);
				}
			}
			return result;
		}

		/// <summary>
		/// Two missing values count as equal; one missing value does not.
		/// </summary>
		internal bool SameValue(ValueProperty exprValue)
		{
			ValueProperty value = GetValue();
			if (value == null && exprValue == null) { return true; }
			if (value == null || exprValue == null) { return false; }
			return SameRealValue(value.Value, exprValue.Value);
		}

		/// <summary>
		/// The tolerance is absolute, not relative. 0.1+0.2 and 0.3 differ by about 5.5e-17 and
		/// compare equal, while large values must be almost bit-identical to match.
		/// </summary>
		bool SameRealValue(double value1, double value2)
		{
			double epsilon = 1e-15;
			return Math.Abs(value1 - value2) < epsilon;
		}

		/// <summary>
		/// Returns null for 0, negative or out-of-range numbers instead of throwing.
		/// </summary>
		public MathInfo Parameter(int paramNum)
		{
			if (childList == null) { return null; }
			if (paramNum > 0 && paramNum <= childList.Count)
			{
				return childList[paramNum - 1];
			}
			return null;
		}

		/// <summary>
		/// Checks whether any node in the subtree matches expr under IsSameAs, so types and most
		/// properties are ignored.
		/// </summary>
		public bool Contains(MathInfo expr)
		{
			if (IsSameAs(expr)) { return true; }
			foreach (MathInfo param in Parameters)
			{
				if (param.Contains(expr)) { return true; }
			}
			return false;
		}

		public bool Contains(int nameId)
		{
			if (NameID == nameId) { return true; }
			foreach (MathInfo param in childList)
			{
				if (param.Contains(nameId)) { return true; }
			}
			return false;
		}

		/// <summary>
		/// Strict comparison: name, child count, properties as a multiset, every child recursively,
		/// the expression type and the expected type of any type error.
		/// </summary>
		public bool IsExactSameAs(MathInfo expr)
		{
			int count;
			if (expr == null || NameID != expr.NameID || childList.Count != expr.childList.Count) { return false; }
			int propertyCount = GetPropertyCount();
			int exprPropertyCount = expr.GetPropertyCount();
			if (propertyCount != exprPropertyCount)
			{
				return false;
			}
			count = 0;
			if (propertyCount > 0)
			{
				// Each property on this node removes one exactly matching property from a copy of
				// the other node's list; any leftover means some property had no partner. The
				// counts were already checked to be equal.
				var exprPropList = expr.properties.ToList();
				for (int n = 0; n < properties.Count; n++)
				{
					var prop = properties[n];
					for (int m = 0; m < exprPropList.Count; m++)
					{
						var exprProp = exprPropList[m];
						if (prop.IsExactSameAs(exprProp))
						{
							exprPropList.Remove(exprProp);
							break;
						}
					}
				}
				if (exprPropList.Count > 0)
				{
					return false;
				}
			}
			for (count = 0; count < childList.Count; count++)
			{
				if (!childList[count].IsExactSameAs(expr.childList[count])) { return false; }
			}
			// A self-typed node skips this comparison to avoid recursing into itself.
			if (ExpressionType != this)
			{
				if (ExpressionType == null && expr.ExpressionType != null) { return false; }
				if (ExpressionType != null && expr.ExpressionType == null) { return false; }
				if ((ExpressionType != null && expr.ExpressionType != null) && !ExpressionType.IsExactSameAs(expr.ExpressionType))
				{
					return false;
				}
			}
			// The expected type of a type error also affects equality
			var localExpected = TypeErrorMsg?.ExpectedType;
			var otherExpected = expr.TypeErrorMsg?.ExpectedType;
			if ((localExpected == null) != (otherExpected == null)) { return false; }
			if (localExpected != null && !localExpected.IsExactSameAs(otherExpected)) { return false; }
			return true;
		}

		/// <summary>
		/// Looser comparison: name and children must match, then Num nodes compare values and all
		/// other nodes compare text; types, errors and other properties are ignored.
		/// </summary>
		public bool IsSameAs(MathInfo expr)
		{
			if (expr == null || NameID != expr.NameID || childList.Count != expr.childList.Count) { return false; }
			//ignore properties
			for (int n = 0; n < childList.Count; n++)
			{
				if (!childList[n].IsSameAs(expr.childList[n])) { return false; }
			}
			if (NameID == NamesMath.Num)
			{
				return SameValue(expr.GetValue());
			}
			else
			{
				return expr.GetText() == GetText();
			}
		}

		int GetPropertyCount()
		{
			if (properties != null)
			{
				return properties.Count();
			}
			return 0;
		}

		bool HasProperty(IProperty property)
		{
			if (properties != null)
			{
				foreach (IProperty prop in properties)
				{
					if (property.IsSameAs(prop))
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// One-directional check: every property here must have an IsSameAs match on expr, and the
		/// children are paired by position.
		/// </summary>
		internal bool IsPropertiesSameAs(MathInfo expr)
		{
			if (properties != null)
			{
				foreach (IProperty prop in properties)
				{
					if (!expr.HasProperty(prop)) { return false; }
				}
			}
			for (int paramNum = 1; paramNum <= ParameterCount; paramNum++)
			{
				if (!Parameter(paramNum).IsPropertiesSameAs(expr.Parameter(paramNum))) { return false; }
			}
			return true;
		}



		/// <summary>
		/// Returns the first node in pre-order with the given name, or null if there is none.
		/// </summary>
		public MathInfo GetByName(int nameId)
		{
			if (NameID == nameId) { return this; }
			foreach (MathInfo child in childList)
			{
				MathInfo result = child.GetByName(nameId);
				if (result != null) { return result; }
			}
			return null;
		}

		/// <summary>
		/// Returns the first node in pre-order that carries a highlight property; ExpandTree
		/// depends on this to find its anchor.
		/// </summary>
		public MathInfo FindHighlightProperty()
		{
			HighlightProperty highlightProperty = GetProperty(PropertyType.Highlight) as HighlightProperty;
			if (highlightProperty != null) { return this; }
			foreach (var child in childList)
			{
				MathInfo result = child.FindHighlightProperty();
				if (result != null) { return result; }
			}
			return null;
		}

		/// <summary>
		/// Uses reference identity, since == is not overloaded, so a structurally equal copy is not
		/// recognised as a child.
		/// </summary>
		internal MathInfo Parent(MathInfo expr)
		{
			foreach (MathInfo sub in childList)
			{
				if (sub == expr)
				{
					return this;
				}
			}
			foreach (MathInfo param in childList)
			{
				MathInfo result = param.Parent(expr);
				if (result != null) { return result; }
			}
			return null;
		}

		/// <summary>
		/// List.Contains and IndexOf go through the structural Equals, so the result is the index
		/// of the first child equal to subExpr, not necessarily that same instance.
		/// </summary>
		public int IndexOf(MathInfo subExpr)
		{
			if (!childList.Contains(subExpr)) { return -1; }
			return childList.IndexOf(subExpr);
		}

		/// <summary>
		/// Counts every node in the subtree that carries a TypeErrorMsg.
		/// </summary>
		public int CountTypeErrors()
		{
			int count = 0;
			if (TypeErrorMsg != null) { count++; }
			foreach (MathInfo child in childList)
			{
				count += child.CountTypeErrors();
			}
			return count;
		}

		/// <summary>
		/// Counts the same ValidationError settings that HasValidationError tests for, across the
		/// whole subtree.
		/// </summary>
		public int CountValidationErrors()
		{
			int count = 0;
			if (properties != null)
			{
				foreach (IProperty property in properties)
				{
					SettingProperty setting = property as SettingProperty;
					if (setting != null && setting.Expression.NameID == NamesSettings.ValidationError) { count++; }
				}
			}
			foreach (MathInfo child in childList)
			{
				count += child.CountValidationErrors();
			}
			return count;
		}
		#region Create a new expression based on an original

		/// <summary>
		/// Each editing method below returns a modified copy and leaves this node unchanged.
		/// </summary>
		public MathInfo Add(MathInfo param)
		{
			var newExpr = new MathInfo(this);
			newExpr.childList.Add(param);
			return newExpr;
		}

		public MathInfo Add(IProperty property)
		{
			MathInfo newExpr = new MathInfo(this);
			if (newExpr.properties == null)
			{
				newExpr.properties = new List<IProperty>();
			}
			newExpr.properties.Add(property);
			return newExpr;
		}

		public MathInfo Insert(int index, MathInfo param)
		{
			var newExpr = new MathInfo(this);
			newExpr.childList.Insert(index, param);
			return newExpr;
		}

		/// <summary>
		/// List.Remove uses the structural Equals, so the first structurally equal child is
		/// removed; nothing changes if none matches.
		/// </summary>
		public MathInfo Remove(MathInfo param)
		{
			MathInfo newExpr = new MathInfo(this);
			newExpr.childList.Remove(param);
			return newExpr;
		}

		public MathInfo Remove(IEnumerable<MathInfo> paramList)
		{
			MathInfo newExpr = new MathInfo(this);
			foreach (var param in paramList)
			{
				newExpr.childList.Remove(param);
			}
			return newExpr;
		}

		/// <summary>
		/// IsVariable is recomputed because the new name may belong to a different namespace.
		/// </summary>
		public MathInfo Rename(int exprNameId)
		{
			MathInfo newExpr = new MathInfo(this) { NameID = exprNameId };
			newExpr.IsVariable = newExpr.Namespace == "Variables" || newExpr.Namespace == "VariableArrays";
			return newExpr;
		}

		/// <summary>
		/// Returns null when no node in the subtree has originalNameId, so callers must treat null
		/// as "unchanged"; otherwise only the nodes on paths to a renamed node are copied.
		/// </summary>
		public MathInfo Rename(int originalNameId, int newNameId)
		{
			MathInfo newExpr = null;
			for (int paramNum = 0; paramNum < childList.Count; paramNum++)
			{
				MathInfo childExpr = childList[paramNum].Rename(originalNameId, newNameId);
				if (childExpr != null)
				{
					if (newExpr == null) { newExpr = new MathInfo(this); }
					newExpr.childList[paramNum] = childExpr;
				}
			}
			if (NameID == originalNameId)
			{
				if (newExpr == null) { newExpr = new MathInfo(this); }
				newExpr.NameID = newNameId;
			}
			return newExpr;
		}

		/// <summary>
		/// Keeps this node's name, type and properties while substituting the child list; a null
		/// list gives a node with no children.
		/// </summary>
		public MathInfo Replace(IEnumerable<MathInfo> paramList)
		{
			MathInfo result = new MathInfo(this);
			result.childList.Clear();
			if (paramList != null)
			{
				foreach (MathInfo param in paramList)
				{
					result.childList.Add(param);
				}
			}
			return result;
		}

		//find the currentExpr within the tree and replace it with newExpr.  This does not change any unalterd parent expressions of currentExpr, but new clones are produced for them anyway.
		public MathInfo Replace(MathInfo currentExpr, MathInfo newExpr)
		{
			// Matching is by reference, and unchanged subtrees are returned as is, so the result
			// shares them with the original.
			if (currentExpr == this)
			{
				return newExpr;
			}
			var oldChildnewChild = new List<MathInfo>();
			bool changedAChild = false;
			foreach (var child in childList)
			{
				var replaced = child.Replace(currentExpr, newExpr);
				oldChildnewChild.Add(replaced);
				if (replaced != child) { changedAChild = true; }
			}
			if (changedAChild)
			{
				MathInfo newExpr2 = new MathInfo(this);
				newExpr2.childList.Clear();
				newExpr2.childList.AddRange(oldChildnewChild);
				return newExpr2;
			}
			return this;
		}

		// replace the child expression with index = location.Child() with replacement
		public MathInfo ReplaceAtNew(MathLocation location, MathInfo replacement)
		{
			MathInfo newExpr = this;
			bool changedAChild = false;
			List<MathInfo> newChildList = new List<MathInfo>();
			// The index from location.Child() picks which child to rebuild, and the same location
			// object is passed down; a negative index replaces this node with replacement.
			int childIndex = location.Child();
			if (childIndex >= 0)
			{
				for (int n = 0; n < childList.Count; n++)
				{
					MathInfo item = childList[n];
					if (n == childIndex)
					{
						newChildList.Add(item.ReplaceAtNew(location, replacement));
						changedAChild = true;
					}
					else
					{
						newChildList.Add(item);
					}
				}
			}
			else
			{
				newExpr = replacement;
			}

			if (changedAChild)
			{
				newExpr = new MathInfo(this);
				newExpr.childList.Clear();
				newExpr.childList.AddRange(newChildList);
			}
			return newExpr;
		}

		#region Replace expressions in a tree

		/// <summary>
		/// Resolves the location to a node instance, then replaces that instance by reference.
		/// </summary>
		public MathInfo ReplaceAt(MathLocation location, MathInfo replacement)
		{
			MathInfo currentExpr = location.Get(this);
			return Replace(currentExpr, replacement);
		}

		/// <summary>
		/// Replaces every subtree matching currentExpr under IsSameAs; a replaced subtree is not
		/// searched further.
		/// </summary>
		public MathInfo ReplaceMatching(MathInfo currentExpr, MathInfo newExpr)
		{
			if (currentExpr.IsSameAs(this))
			{
				return newExpr;
			}
			var oldChildnewChild = new List<MathInfo>();
			bool changedAChild = false;
			foreach (var child in childList)
			{
				var replaced = child.ReplaceMatching(currentExpr, newExpr);
				oldChildnewChild.Add(replaced);
				if (replaced != child) { changedAChild = true; }
			}
			if (changedAChild)
			{
				var newChild = new MathInfo(this);
				newChild.childList.Clear();
				newChild.childList.AddRange(oldChildnewChild);
				return newChild;
			}
			return this;
		}

		internal MathInfo Replace(Dictionary<MathInfo, MathInfo> mappingList)
		{
			// Dictionary lookup uses the structural Equals and GetHashCode, so any subtree exactly
			// equal to a key is replaced, not only the key instance.
			if (mappingList.ContainsKey(this))
			{
				return mappingList[this];
			}
			var oldChildnewChild = new List<MathInfo>();
			bool changedAChild = false;
			foreach (var child in childList)
			{
				var replaced = child.Replace(mappingList);
				oldChildnewChild.Add(replaced);
				if (replaced != child) { changedAChild = true; }
			}
			if (changedAChild)
			{
				var newChild = new MathInfo(this);
				newChild.childList.Clear();
				newChild.childList.AddRange(oldChildnewChild);
				return newChild;
			}
			return this;
		}
		#endregion

		/// <summary>
		/// Copies with new children, then sets the type and the error; passing no error clears any
		/// existing one.
		/// </summary>
		public MathInfo ReplaceParameterAndType(IEnumerable<MathInfo> paramList, MathInfo exprType, TypeErrorMessage typeErrorMsg = null)
		{
			var newExpr = Replace(paramList);
			newExpr.ExpressionType = exprType ?? throw new SymException("Expression type can't be null");
			newExpr.TypeErrorMsg = typeErrorMsg;
			return newExpr;
		}

		/// <summary>
		/// Rebuilds the whole tree with fresh nodes typed TypeNone and no type errors, while
		/// keeping keys, flags and properties so the tree can be typed again.
		/// </summary>
		public MathInfo ClearTypes()
		{
			MathInfo result = new MathInfo(NameID);
			foreach (MathInfo childParam in childList)
			{
				result.childList.Add(childParam.ClearTypes());
			}
			result.properties = properties?.ToList();
			result.ExpressionType = Predefined.TypeNone;
			result.Key = Key;
			result.IsFunction = IsFunction;
			result.IsVariable = IsVariable;
			result.IsMonoid = IsMonoid;
			result.IsListObject = IsListObject;
			result.executableParameterCount = executableParameterCount;
			return result;
		}

		/// <summary>
		/// Throws if this node is already highlighted, so at most one highlight property sits on a
		/// node.
		/// </summary>
		public MathInfo SetHighlightProperty()
		{
			HighlightProperty highlightProp = GetProperty(PropertyType.Highlight) as HighlightProperty;
			if (highlightProp != null)
			{
				throw new SymException("Attempt to set multiple highlights");
			}
			return Add(new HighlightProperty());
		}

		/// <summary>
		/// Removes highlight properties across the subtree and returns this when nothing changed.
		/// An emptied property list becomes null, so it still compares equal to a node that never
		/// had properties.
		/// </summary>
		public MathInfo ClearHighlightProperties()
		{
			bool changed = false;
			List<MathInfo> newChildList = new List<MathInfo>();
			foreach (MathInfo childExpr in childList)
			{
				MathInfo newChildExpr = childExpr.ClearHighlightProperties();
				if (newChildExpr != childExpr)
				{
					changed = true;
				}
				newChildList.Add(newChildExpr);
			}
			List<IProperty> newPropertyList = null;
			if (properties != null)
			{
				newPropertyList = properties.ToList();
				foreach (IProperty property in GetProperties(PropertyType.Highlight).ToList())
				{
					newPropertyList.Remove(property);
					changed = true;
				}
				if (newPropertyList.Count == 0)
				{
					newPropertyList = null;
				}
			}
			if (changed)
			{
				MathInfo updatedExpr = new MathInfo(this);
				updatedExpr.properties = newPropertyList;
				updatedExpr.childList = newChildList;
				return updatedExpr;
			}
			return this;
		}

		/// <summary>
		/// Extract location objects from children of this object.  The replacement expression is returned.
		/// This is only done to remove Location objects prior to exe - this is not a visual replacement.
		/// </summary>
		/// <returns></returns>
		internal MathInfo EvaluateLocations()
		{
			// A TypeLocation(expr, At(...)) node is replaced by the part of expr at that location.
			// If the location cannot be read or resolves to nothing, the node is returned
			// unchanged without visiting its children.
			if (NameID == NamesCore.TypeLocation && ParameterCount == 2)
			{
				var locObject = childList[1];
				if (locObject.NameID == NamesCore.At)
				{
					MathLocation location = new MathLocation();
					if (location.FromSym(locObject))
					{
						var replacement = location.Get(childList[0]);
						if (replacement != null)
						{
							return replacement;
						}
					}
				}
			}
			else if (ParameterCount > 0)
			{
				bool changed = false;
				List<MathInfo> paramList = new List<MathInfo>();
				foreach (var child in childList)
				{
					var replacementChild = child.EvaluateLocations();
					if (replacementChild != child)
					{
						changed = true;
					}
					paramList.Add(replacementChild);
				}
				if (changed)
				{
					return new MathInfo(this) { childList = paramList };
				}
			}
			return this;
		}

		/// <summary>
		/// Merges nested nodes of the same name into a monoid parent unless the nested node is
		/// highlighted; for a monoid Plus, Plus(a, Plus(b, c)) becomes Plus(a, b, c). Children are
		/// flattened first, so deeper nesting collapses too.
		/// </summary>
		public MathInfo Flatten()
		{
			List<MathInfo> paramList = new List<MathInfo>();
			bool changedAChild = false;
			foreach (MathInfo param in childList)
			{
				MathInfo param2 = param.Flatten();
				if (param2 != param) { changedAChild = true; }
				if (param2.NameID == NameID && IsMonoid)
				{
					if (NoFlatten(param2)) { paramList.Add(param2); }
					else
					{
						foreach (MathInfo param3 in param2.Parameters)
						{
							paramList.Add(param3);
						}
						changedAChild = true;
					}
				}
				else
				{
					paramList.Add(param2);
				}
			}
			MathInfo result = this;
			if (changedAChild)
			{
				result = new MathInfo(this);
				result.childList = paramList;
			}
			return result;
		}

		/// <summary>
		/// Same rule Flatten applies to a child: same name as the parent, monoid, and not
		/// highlighted.
		/// </summary>
		public bool CanFlatten(int parentNameId)
		{
			if (NameID != parentNameId) { return false; }
			if (IsMonoid == false) { return false; }
			HighlightProperty HighlightProperty = GetProperty(PropertyType.Highlight) as HighlightProperty;
			if (HighlightProperty != null) { return false; }
			return true;
		}

		bool NoFlatten(MathInfo flattenedParam)
		{
			HighlightProperty HighlightProperty = flattenedParam.GetProperty(PropertyType.Highlight) as HighlightProperty;
			if (HighlightProperty != null) { return true; }
			return false;
		}

		/// <summary>
		/// Moves parameters into or out of the highlighted group of a monoid-style node, with
		/// addedParameters giving how many to move and in which direction.
		/// </summary>
		public MathInfo ExpandTree(int addedParameters, ITypeComparer typeComparer)
		{
			MathInfo HighlightObject = FindHighlightProperty();
			if (HighlightObject == null) { throw new SymException("No highlighted parameter was found"); }
			MathInfo result = new MathInfo(this);
			result.childList.Clear();
			// Children are shallow-copied so their child lists can be changed below without
			// altering the original tree.
			foreach (MathInfo childObject in childList)
			{
				result.childList.Add(new MathInfo(childObject));
			}
			if (HighlightObject == this)
			{
				// With the highlight on this node and a negative count, the last child is split
				// off, giving for example Plus*(a, b, c) to Plus(Plus*(a, b), c); the highlight
				// carries over on the inner copy. Zero or positive counts return this unchanged.
				if (addedParameters < 0)
				{
					MathInfo lastItem = result.childList[result.childList.Count - 1];
					result.childList.Remove(lastItem);
					if (result.NameID == NameID && result.ParameterCount == 1)
					{
						result = result.Parameter(1).SetHighlightProperty();
					}
					List<MathInfo> paramList = new List<MathInfo>();
					paramList.Add(result);
					paramList.Add(lastItem);
					result = new MathInfo(NameID, paramList, null, HighlightObject.ExpressionType, typeComparer);
				}
				else
				{
					return this;
				}
			}
			else
			{
				// The highlighted node is expected to be a direct child here; the structural
				// IndexOf locates it, and the matching copy in result is the one that gets edited.
				int index = childList.IndexOf(HighlightObject);
				HighlightObject = result.childList[index];
				if (addedParameters > 0)
				{
					MathInfo container = HighlightObject;
					// A highlighted child with a different name is first wrapped in a highlighted
					// container of this node's name, for example b* becomes Plus*(b).
					if (HighlightObject.NameID != NameID)
					{
						result.childList.Remove(HighlightObject);
						List<MathInfo> paramList = new List<MathInfo>();
						paramList.Add(HighlightObject.ClearHighlightProperties());
						container = new MathInfo(NameID, paramList, null, HighlightObject.ExpressionType, typeComparer);
						if (container.properties == null)
						{
							container.properties = new List<IProperty>();
						}
						container.properties.Add(new HighlightProperty());
						result.childList.Insert(index, container);
					}
					int containerParamCount = container.ParameterCount;
					int paramIndex = index + 1;
					// Up to addedParameters following siblings are moved to the end of the
					// container, stopping at the end of the list: Plus(a, b*, c, d) with 2 gives
					// Plus(a, Plus*(b, c, d)).
					for (int count = 0; count < addedParameters; count++)
					{
						if (paramIndex >= result.childList.Count)
						{
							break;
						}
						MathInfo childToMove = result.childList[paramIndex];
						result.childList.RemoveAt(paramIndex);
						container.childList.Insert(containerParamCount + count, childToMove);
					}
					// If the container has absorbed everything, it is dissolved and the parent
					// itself becomes highlighted.
					if (result.childList.Count == 1)
					{
						result.childList.Remove(container);
						foreach (var child in container.Parameters)
						{
							result.childList.Add(child);
						}
						if (result.properties == null)
						{
							result.properties = new List<IProperty>();
						}
						result.properties.Add(new HighlightProperty());
					}
				}
				else if (addedParameters < 0 && HighlightObject.NameID == result.NameID)
				{
					// Moves the highlighted group's last children out to just after it, stopping
					// when one child remains. Each is inserted at the same position, so the order
					// is kept: Plus(a, Plus*(b, c, d)) with -2 gives Plus(a, Plus*(b), c, d)
					// before the single-child collapse.
					addedParameters = -addedParameters;
					int paramIndex = index + 1;
					int sourceParamIndex = HighlightObject.ParameterCount - 1;
					for (int count = 0; count < addedParameters; count++)
					{
						if (HighlightObject.childList.Count <= 1)
						{
							break;
						}
						MathInfo childToMove = HighlightObject.childList[sourceParamIndex - count];
						HighlightObject.childList.RemoveAt(sourceParamIndex - count);
						result.childList.Insert(paramIndex, childToMove);
					}
					// A group left with one child is replaced by that child, now carrying the
					// highlight.
					if (HighlightObject.childList.Count == 1)
					{
						MathInfo newHighlightObject = HighlightObject.childList[0];
						newHighlightObject = newHighlightObject.SetHighlightProperty();
						result.childList[index] = newHighlightObject;
					}
				}
			}
			return result;
		}

		/// <summary>
		/// Requires exactly one Value property; that property is replaced by a copy with the new
		/// digit setting.
		/// </summary>
		internal MathInfo SetDigits(int digits)
		{
			MathInfo updated = new MathInfo(this);
			var value = Value.SetDigits(digits);
			if (updated.properties == null) { updated.properties = new List<IProperty>(); }
			updated.properties.Remove(updated.Value);
			updated.properties.Add(value);
			return updated;
		}

		/// <summary>
		/// Assigns the same type to every node in the subtree and clears their type errors.
		/// </summary>
		public MathInfo SetTypes(MathInfo typeExpr)
		{
			MathInfo result = SetType(typeExpr);
			result.childList.Clear();
			foreach (MathInfo child in childList)
			{
				result.childList.Add(child.SetTypes(typeExpr));
			}
			return result;
		}

		public MathInfo SetType(MathInfo typeExpr)
		{
			if (typeExpr == null) { throw new SymException("Expression type can't be null"); }
			return new MathInfo(this)
			{
				ExpressionType = typeExpr,
				TypeErrorMsg = null
			};
		}

		/// <summary>
		/// Rebuilds the tree, taking each node's type, key, error and definition flags from
		/// resultTypes keyed by the original node's ID; nodes without a result get defaultType,
		/// which is TypeObject when null.
		/// </summary>
		internal MathInfo ApplyTypes(Dictionary<int, TypeResult> resultTypes, MathInfo defaultType)
		{
			if (defaultType == null) { defaultType = Predefined.TypeObject; }
			MathInfo newExpr = new MathInfo(this);
			IObjectDefinition objDef = null;
			if (resultTypes.ContainsKey(ID))
			{
				TypeResult result = resultTypes[ID];
				if (result.Type == null) { throw new SymException("Expression type can't be null"); }
				newExpr.ExpressionType = result.Type;
				if (result.ObjectDefinition != null)
				{
					newExpr.Key = result.ObjectDefinition.Key;
				}
				newExpr.TypeErrorMsg = result.ErrorMessage;
				objDef = result.ObjectDefinition;
			}
			else
			{
				newExpr.ExpressionType = defaultType;
			}
			if (objDef != null)
			{
				newExpr.IsMonoid = objDef.IsListObject && objDef.IsMonoid;
				newExpr.IsListObject = objDef.IsListObject;
				if (objDef.IsFunction)
				{
					newExpr.IsFunction = true;
					newExpr.executableParameterCount = objDef.IsListObject ? 1 : objDef.TypeDefinition.ParameterCount;
				}
			}
			// A key copied from the original wins, so this fallback applies only when neither the
			// original nor the result supplied one.
			if (newExpr.Key == null)
			{
				newExpr.Key = new MathTypeKey(newExpr.ExpressionType as MathInfo);
			}

			newExpr.childList.Clear();
			foreach (MathInfo child in childList)
			{
				newExpr.childList.Add(child.ApplyTypes(resultTypes, defaultType));
			}
			if (newExpr.ExpressionType == null)
			{
				throw new SymException("Expression type can't be null");
			}
			return newExpr;
		}

		/// <summary>
		/// Returns null rather than this when nothing in the subtree is in currentNSName; names in
		/// that namespace are registered again under newNSName with the same base name.
		/// </summary>
		internal MathInfo SwapNamespaces(string currentNSName, string newNSName, ITypeComparer typeComparer)
		{
			bool changed = false;
			List<MathInfo> newChildList = new List<MathInfo>();
			foreach (var child in childList)
			{
				var newChild = child.SwapNamespaces(currentNSName, newNSName, typeComparer);
				if (newChild != null)
				{
					changed = true;
					newChildList.Add(newChild);
				}
				else
				{
					newChildList.Add(child);
				}
			}
			var newNameId = NameID;
			if (MathCommon.NameList.GetNamespaceName(NameID) == currentNSName)
			{
				var baseName = MathCommon.NameList.GetName(NameID);
				newNameId = MathCommon.NameList.RegisterName(baseName, newNSName);
				changed = true;
			}
			MathInfo newExpr = null;
			if (changed)
			{
				// The constructor's definition lookup is overridden so the renamed node keeps this
				// node's flags and key.
				newExpr = new MathInfo(newNameId, newChildList, properties, ExpressionType, typeComparer)
				{
					IsVariable = Namespace == "Variables" || Namespace == "VariableArrays",
					IsMonoid = IsMonoid,
					IsFunction = IsFunction,
					IsListObject = IsListObject,
					executableParameterCount = executableParameterCount,
					Key = Key
				};
			}
			return newExpr;
		}

		/// <summary>
		/// Registers the base name under the new namespace if needed, then renames a copy.
		/// </summary>
		public MathInfo MoveNamespace(string newNamespace)
		{
			string baseName = MathCommon.NameList.GetName(NameID);
			int newNameId = MathCommon.NameList.RegisterName(baseName, newNamespace);
			return Rename(newNameId);
		}

		/// <summary>
		/// Included nodes move from namespace X to "Data.X" (for example, Variables becomes
		/// Data.Variables), and children are processed recursively.
		/// </summary>
		public MathInfo ToDataNamespace(ISymComparer comparer)
		{
			bool changed = false;
			MathInfo newExpr;
			if (comparer.IsIncluded(new SymComparerItem(this)))
			{
				string dataNamespace = "Data." + Namespace;
				newExpr = MoveNamespace(dataNamespace);
				changed = true;

			}
			else
			{
				newExpr = this;
			}
			List<MathInfo> newChildList = new List<MathInfo>();
			foreach (var param in newExpr.Parameters)
			{
				var newParam = param.ToDataNamespace(comparer);
				if (newParam != null)
				{
					newChildList.Add(newParam);
					changed = true;
				}
				else
				{
					newChildList.Add(param);
				}
			}
			if (changed)
			{
				newExpr = newExpr.Replace(newChildList);
				return newExpr;
			}
			return this;
		}

		/// <summary>
		/// Reverses ToDataNamespace for included nodes, taking the namespace one level up from
		/// Data.
		/// </summary>
		public MathInfo FromDataNamespace(ISymComparer comparer)
		{
			bool changed = false;
			MathInfo newExpr = this;
			if (comparer.IsIncluded(new SymComparerItem(this)))
			{
				newExpr = MoveNamespaceUp(this);
				changed = (newExpr != this);
			}
			List<MathInfo> newChildList = new List<MathInfo>();
			foreach (var param in newExpr.Parameters)
			{
				var newParam = param.FromDataNamespace(comparer);
				if (newParam != null)
				{
					newChildList.Add(newParam);
					changed = true;
				}
				else
				{
					newChildList.Add(param);
				}
			}
			if (!changed)
			{
				return this;
			}
			return newExpr.Replace(newChildList);
		}

		public static MathInfo MoveNamespaceUp(MathInfo dataExpr)
		{
			MathInfo updated = dataExpr;
			// A null result from MoveDottedNamespaceUp leaves the node as it is.
			string adjustedNamespace = MathCommon.MoveDottedNamespaceUp(dataExpr.Namespace, "Data");
			if (adjustedNamespace != null)
			{
				updated = dataExpr.MoveNamespace(adjustedNamespace);
			}
			return updated;
		}

		/// <summary>
		/// Unwraps Highlight(x) and Highlight1(x, y) wrappers down to x across the tree. With
		/// exceptMonoids set, a Highlight around a monoid is kept, though its contents are still
		/// cleaned; a copy is always returned.
		/// </summary>
		public MathInfo ClearHighlightObjects(bool exceptMonoids = false)
		{
			if (NameID == NamesSettings.Highlight && ParameterCount == 1)
			{
				if (exceptMonoids == false || !Parameter(1).IsMonoid)
				{
					return Parameter(1).ClearHighlightObjects(exceptMonoids);
				}
			}
			if (NameID == NamesSettings.Highlight1 && ParameterCount == 2)
			{
				return Parameter(1).ClearHighlightObjects(exceptMonoids);
			}
			MathInfo result = new MathInfo(this);
			if (ParameterCount > 0)
			{
				result.childList = new List<MathInfo>();
				foreach (MathInfo child in childList)
				{
					result.childList.Add(child.ClearHighlightObjects(exceptMonoids));
				}
			}
			return result;
		}

		/// <summary>
		/// Reports whether any Highlight(x) or Highlight1(x, y) wrapper exists in the subtree.
		/// </summary>
		public bool HasHighlightObject()
		{
			if (NameID == NamesSettings.Highlight && ParameterCount == 1)
			{
				return true;
			}
			if (NameID == NamesSettings.Highlight1 && ParameterCount == 2)
			{
				return true;
			}
			if (childList != null)
			{
				foreach (MathInfo child in childList)
				{
					if (child.HasHighlightObject())
					{
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// The first highlight wrapper in pre-order decides the mode: Highlight around EmptyBox
		/// means Name, around anything else Expression, and Highlight1 means Text; with none found
		/// the result is Unchanged.
		/// </summary>
		public EditType GetNewEditMode()
		{
			if (NameID == NamesSettings.Highlight && ParameterCount == 1)
			{
				if (Parameter(1).NameID != NamesCore.EmptyBox)
				{
					return EditType.Expression;
				}
				return EditType.Name;
			}
			if (NameID == NamesSettings.Highlight1 && ParameterCount == 2)
			{
				return EditType.Text;
			}
			EditType result = EditType.Unchanged;
			if (childList != null)
			{
				foreach (MathInfo child in childList)
				{
					result = child.GetNewEditMode();
					if (result != EditType.Unchanged) { break; }
				}
			}
			return result;
		}
		#endregion

		/// <summary>
		/// Returns a copy with the given error, keeping the type.
		/// </summary>
		public MathInfo SetTypeError(TypeErrorMessage typeErrorMsg)
		{
			return new MathInfo(this) { TypeErrorMsg = typeErrorMsg };
		}

		public int ParameterCount
		{
			get
			{
				if (childList != null)
				{
					return childList.Count;
				}
				return 0;
			}
		}
		/// <summary>
		/// SingleOrDefault returns null when there is no value and throws when there is more than
		/// one Value property.
		/// </summary>
		public ValueProperty Value { get { return GetProperties(PropertyType.Value).SingleOrDefault() as ValueProperty; } }

		/// <summary>
		/// Returns null when the node has no properties, so callers must check before enumerating.
		/// </summary>
		public IEnumerable<IProperty> Properties { get { return properties; } }
		public IEnumerable<MathInfo> Parameters { get { return childList; } }

		public MathInfo ExpressionType { get; private set; }
		/// <summary>
		/// Ordinary variables count as type variables too, as do names in the TypeVariables
		/// namespace.
		/// </summary>
		public bool IsTypeVariable { get { return IsVariable || MathCommon.NameList.GetNamespaceName(NameID) == "TypeVariables"; } }
		public bool IsMapTypeVariable { get { return MathCommon.NameList.GetNamespaceName(NameID) == "MapTypeVariables"; } }
		/// <summary>
		/// True if any node in the subtree is a variable or a type variable.
		/// </summary>
		public bool ContainsVariables
		{
			get
			{
				if (IsTypeVariable) { return true; }
				foreach (MathInfo param in childList)
				{
					if (param.ContainsVariables) { return true; }
				}
				return false;
			}
		}
		public bool ContainsTypeVariables
		{
			get
			{
				if (MathCommon.NameList.GetNamespaceName(NameID) == "TypeVariables") { return true; }
				foreach (MathInfo param in childList)
				{
					if (param.ContainsTypeVariables) { return true; }
				}
				return false;
			}
		}
		public bool ContainsMapTypeVariables
		{
			get
			{
				if (MathCommon.NameList.GetNamespaceName(NameID) == "MapTypeVariables") { return true; }
				foreach (MathInfo param in childList)
				{
					if (param.ContainsMapTypeVariables) { return true; }
				}
				return false;
			}
		}
	}
}
