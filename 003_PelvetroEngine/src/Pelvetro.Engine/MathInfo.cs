using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Pelvetro.Engine {
  /// <summary>
  /// The mathematical expression (notation) being entered or evaulated.  
  /// This object is later converted into a different form by the system for efficiency.
  /// </summary>
  public class MathInfo
  {
    // Used internally
    private int hashCode;
    private int executableParameterCount;
    private List<IProperty> properties;
    private List<MathInfo> childList;
    // The next "instance" (unique ID number for each MathInfo object)
    public static int NextID { get; private set; } = 0;
    private static readonly object idLock = new object();

    private static int GetNextId()
    {
      // The lock makes the increment and the read a single step, so concurrent constructors never
      // share an ID. The first ID handed out is 1.
      lock (idLock) {
        NextID++;
        return NextID;
      }
    }

    /// <summary>
    /// Creates the type of all types (its type is itself).
    /// </summary>
    public static MathInfo BuildTypesType()
    {
      var key = new MathTypeKey(new MathOnlyObj(NamesCode.TypeDefinition) { new MathOnlyObj(NamesTypes.Type) });
      var typesType = new MathInfo(NamesTypes.Type);
      // The types type is its own ExpressionType; GetHashCode and IsExactSameAs check for this to
      // avoid endless recursion.
      typesType.ExpressionType = typesType;
      typesType.Key = key;
      return typesType;
    }

    /// <summary>
    /// Creates a math expression and applies the types found at each location.
    /// </summary>
    internal static MathInfo ApplyTypeList(MathOnlyObj expr, List<TypeResult> typeList, ITypeComparer typeComparer)
    {
      var result = new MathInfo(expr, typeComparer);
      foreach (var typeResult in typeList) {
        // Types are applied in place, while the tree built above is still reachable only from this
        // method.
        typeResult.Location.Get(result).NonImmutableApplyType(typeResult);
      }
      return result;
    }

    /// <summary>
    /// True if the expression or any sub expression has a validation error setting.
    /// </summary>
    public static bool HasValidationError(MathInfo expr)
    {
      if (expr.Properties != null) {
        foreach (var property in expr.Properties) {
          if (property is SettingProperty setting && setting.Expression.NameID == NamesSettings.ValidationError) {
            return true;
          }
        }
      }
      foreach (var param in expr) {
        if (HasValidationError(param)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Used to distinguish functions with the same name.
    /// For example, int and int[f(x), x].
    /// For a function that has no variables as the second parameter, 
    /// the key is the same as the expression.
    /// This can also be used for variables, for instance π and π[d, r].
    /// </summary>
    public MathTypeKey Key { get; private set; }
    public int ID;
    public TypeErrorMessage TypeErrorMsg { get; private set; }

    /// <summary>
    /// The name ID represents the expression name, which is a string held in NameList and registered in DefineObjectCommon.
    /// This name can be retrevied with name=MathCommon.NameList.GetName(NameID);
    /// </summary>
    public int NameID { get; private set; }
    
    /// <summary>
    /// The namespace for this MathInfo expression.
    /// </summary>
    public string Namespace {
      get {
        return MathCommon.NameList.GetNamespaceName(NameID);
      }
    }
    public int Nodes {
      get {
        int result = 1;
        // This counts this node and all descendants: a(b, c(d)) gives 4.
        foreach (MathInfo expr in childList) {
          result += expr.Nodes;
        }
        return result;
      }
    }

    /// <summary>
    /// True if this MathInfo is a Math.Variable or Math.VariableArray.
    /// </summary>
    public bool IsVariable { get; private set; }

    /// <summary>
    /// True if this MathInfo is a function.
    /// </summary>
    public bool IsFunction { get; private set; }

    /// <summary>
    /// True if this expression is the Math.Add, Math.Multiply, Text.Join, or Text.Word function (that can have variable arguments).
    /// </summary>
    public bool IsMonoid { get; private set; }

    /// <summary>
    /// True if this expression is a list object.
    /// </summary>
    public bool IsListObject { get; private set; }

    /// <summary>
    /// True if this expression is a function that can be executed.
    /// This typically means a function with the correct number of parameters.
    /// For example, the expression Plot[f(x),x] is a redex.
    /// </summary>
    public bool IsRedex {
      get {
        if (IsFunction) {
          if (IsListObject) {
            // A list object is a redex with any parameter at all. Other functions need exactly the
            // definition's parameter count, e.g. Plot with its 2 parameters.
            return ParameterCount > 0;
          }
          else {
            return ParameterCount == executableParameterCount;
          }
        }
        return false;
      }
    }

    /// <summary>
    /// True if this expression's namespace has more than one dotted part (e.g., "Data.MathLexer").
    /// </summary>
    internal bool IsData {
      get {
        // Example: "Data.MathLexer" splits into 2 parts and counts; a namespace without a dot
        // gives 1 and does not.
        return Namespace.Split('.').Length > 1;
      }
    }
    public int ParameterCount {
      get {
        if (childList != null) {
          return childList.Count;
        }
        return 0;
      }
    }

    /// <summary>
    /// Use to retrieve the value of a math expression.
    /// </summary>
    /// <returns>Returns the value of a math expression</returns>
    public ValueProperty Value {
      get {
        IEnumerable<IProperty>  list = GetProperties(PropertyType.Value);
        if (list == null) {
          return null;
        }
        // SingleOrDefault throws InvalidOperationException when there are two value properties;
        // GetValue takes the first instead.
        return (ValueProperty)list.SingleOrDefault();
      }
    }

    /// <summary>
    /// Gets any properties saved with the expression. Normally null.
    /// </summary>
    public IEnumerable<IProperty> Properties {
      // This is null, not empty, when there are no properties.
      get {
        return properties;
      }
    }

    /// <summary>
    /// Gets the list of parameters for the math expression.
    /// Instead of this, use Parameter(i) to return exactly one parameter.
    /// </summary>
    public IEnumerable<MathInfo> Parameters {
      get {
        return childList;
      }
    }

    /// <summary>
    /// Gets the return type of this math expression.
    /// </summary>
    public MathInfo ExpressionType { get; private set; }

    /// <summary>
    /// True if this object is a variable or its namespace equals "TypeVariables".
    /// </summary>
    public bool IsTypeVariable {
      get {
        return IsVariable || MathCommon.NameList.GetNamespaceName(NameID) == "TypeVariables";
      }
    }

    /// <summary>
    /// True if this object's namespace equals "MapTypeVariables".
    /// </summary>
    public bool IsMapTypeVariable {
      get {
        return MathCommon.NameList.GetNamespaceName(NameID) == "MapTypeVariables";
      }
    }

    /// <summary>
    /// Return true if this MathInfo contains any types of variable.
    /// </summary>
    public bool ContainsVariables {
      get {
        if (IsTypeVariable) return true;
        foreach (MathInfo sub in childList) {
          if (sub.ContainsVariables) return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Return true if this MathInfo contains a TypeVariables.
    /// They use Generics.TypeVariables namespace.
    /// </summary>
    public bool ContainsTypeVariables {
      get {
        if (MathCommon.NameList.GetNamespaceName(NameID) == "TypeVariables") return true;
        foreach (MathInfo sub in childList) {
          if (sub.ContainsTypeVariables) return true;
        }
        return false;
      }
    }

    /// <summary>
    /// Return true if this MathInfo contains a MapTypeVariables.
    /// Those are TypeVariables which are not bound to parameter b or d of an Object (requires an "inference rule").
    /// They use the Generics.MapTypeVariables namespace.
    /// </summary>
    public bool ContainsMapTypeVariables {
      get {
        if (MathCommon.NameList.GetNamespaceName(NameID) == "MapTypeVariables") return true;
        foreach (MathInfo sub in childList) {
          if (sub.ContainsMapTypeVariables) return true;
        }
        return false;
      }
    }

    public MathInfo()
    {
      properties = null;
      childList = new List<MathInfo>();
      ID = GetNextId();
    }

    /// <summary>
    /// Creates an (undefined) variable
    /// </summary>
    public MathInfo(int exprNameId, int typeNameId)
    {
      NameID = exprNameId;
      properties = null;
      childList = new List<MathInfo>();
      IsVariable = Namespace == "Variables" || Namespace == "VariableArrays";
      ID = GetNextId();

      // Predefined.Get returns null for a type that isn't predefined. A fresh, unregistered type
      // node is then built, so two such variables get distinct type instances.
      ExpressionType = Predefined.Get(typeNameId);
      // Create a new type instance (don't register it)
      if (ExpressionType == null) {
        ExpressionType = new MathInfo(typeNameId, NamesTypes.Type);
      }
      Key = new MathTypeKey(this);
    }

    /// <summary>
    /// create the parse tree format (does not include the types)
    /// </summary>
    /// <param name="nameId">Name ID</param>
    /// <param name="paramList">List of objects that compose the type</param>
    public MathInfo(int nameId,
      IEnumerable<MathInfo> paramList, IEnumerable<IProperty> propertyList, MathInfo exprType, ITypeComparer typeComparer)
    {
      NameID = nameId;
      properties = null;
      if (propertyList != null) {
        properties = propertyList.ToList();
      }
      childList = paramList == null ? new List<MathInfo>() : paramList.ToList();
      // A null exprType throws SymException. The parameter and property sequences are copied into
      // new lists, so the caller's later changes don't show here.
      ExpressionType = exprType ?? throw new SymException("The expression type can't be null");

      // Initialize the function data so we can reduce it, etc. during type checking
      var objList = typeComparer.GetObjectDefinitionList(nameId);
      if (objList != null) {
        IObjectDefinition obj;
        // If there is only one definition, there is no need to figure out which is best 
        // (this is usually not necessary because the type checking already solved it)
        if (objList.Count == 1) {
          obj = objList.Items.First();
        }
        else {
          // Find the one with the same number of parameters first
          GetParamTypeList();
          // Definitions are chosen in this order: the exact parameter count, then the definition
          // with the fewest parameters above the current count, then any list object. Example:
          // with definitions of 1, 3 and 4 parameters and 2 children, the 3-parameter one is
          // picked.
          obj = objList.Items.FirstOrDefault(i => i.TypeDefinition.ParameterCount == childList.Count);
          if (obj == null) {
            int minParams = int.MaxValue;
            // Find the function with more parameters, but with the least number of parameters (if we need more parameters they can be added as ReplaceArg rules)
            foreach (var item in objList.Items.Where(i => i.TypeDefinition.ParameterCount > childList.Count)) {
              if (item.TypeDefinition.ParameterCount < minParams) {
                minParams = item.TypeDefinition.ParameterCount;
                obj = item;
              }
            }
          }

          // Find the list object function
          if (obj == null) {
            obj = objList.Items.FirstOrDefault(i => i.IsListObject);
          }
        }
        
        if (obj != null) {
          Key = obj.Key;
          IsMonoid = obj.IsMonoid;

          IsFunction = obj.IsFunction;
          IsListObject = obj.IsListObject;

          // A list object that has parameters is executable with one parameter. Together with
          // IsRedex, any list object with at least one parameter is a redex.
          executableParameterCount = obj.IsListObject && ParameterCount > 0 ? 1 : obj.TypeDefinition.ParameterCount;
        }
      }
      IsVariable = Namespace == "Variables" || Namespace == "VariableArrays";
      // The ID is assigned last, after the passed-in children already exist, so it is greater than
      // theirs.
      ID = GetNextId();
    }

    /// <summary>
    /// Create a math expression from a Sym file or parsed object.
    /// This step will also determine the types, which could fail.
    /// </summary>
    /// <param name="expr"></param>
    /// <param name="typeComparer">Use this optional method to find the object types.</param>
    public MathInfo(MathOnlyObj expr, ITypeComparer typeComparer)
    {
      // The ID is taken before the children are built, so here a parent's ID is smaller than its
      // descendants' IDs.
      ID = GetNextId();
      var typeCheck = typeComparer;
      //
      // Don't perform any type-checking or place any strong assumptions about what the objects will be (for GUI editing)
      //
      ExpressionType = Predefined.TypeNone;
      NameID = expr.NameID;
      IsVariable = expr.MemberNamespace == "Variables" || expr.MemberNamespace == "VariableArrays";

      properties = null;
      if (expr.Properties != null && expr.Properties.Count > 0) {
        properties = new List<IProperty>();
        foreach (var property in expr.Properties.Items) {
          // Don't save paths to objects because the user can change the targets or scalars
          if (property is MathProperty mathProperty) {
            // Math properties are stored as inferred MathInfo trees instead of being cloned.
            // Highlight properties are dropped by IncludeProperty, and all others are cloned.
            var exprInfo = TypeInferencer.Inference(mathProperty.Expression, typeCheck, null);
            properties.Add(new MathInfoProperty(exprInfo));
          }
          else if (IncludeProperty(property)) {
            properties.Add(property.CloneMe());
          }
        }
      }

      childList = new List<MathInfo>();
      foreach (var param in expr) {
        childList.Add(new MathInfo(param, typeCheck));
      }
    }

    private static bool IncludeProperty(IProperty property) {
      // Highlight properties should not be copied
      if (property.Type == PropertyType.Highlight) {
        return false;
      }
      return true;
    }

    // Create a skeleton object (mostly nulled)
    private MathInfo(int nameId)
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

    // Shallow copy
    private MathInfo(MathInfo expr)
    {
      // The copy gets a fresh ID and a zero hash code. Properties and children go into new lists
      // that still hold the same instances.
      NonImmutableCopyData(expr);
      properties = null;
      if (expr.properties != null) {
        properties = expr.properties.ToList();
      }
      childList = expr.childList.ToList();
    }

    private void NonImmutableClearHashCodes()
    {
      hashCode = 0;
      foreach (var child in childList) {
        child.NonImmutableClearHashCodes();
      }
    }

    // Found type during ExpressionType checking
    private void NonImmutableApplyType(TypeResult current)
    {
      if (current.Type == null) {
        throw new SymException("Expression type can't be null");
      }
      ExpressionType = current.Type;
      if (current.ObjectDefinition != null) {
        Key = current.ObjectDefinition.Key;
      }
      // this MathInfo has a type error
      TypeErrorMsg = current.ErrorMessage;
      var objDef = current.ObjectDefinition;
      // Copy values from comparer object
      if (objDef != null) {
        IsMonoid = objDef.IsListObject && objDef.IsMonoid;
        IsListObject = objDef.IsListObject;
        if (objDef.IsFunction) {
          IsFunction = true;
          executableParameterCount = objDef.IsListObject ? 1 : objDef.TypeDefinition.ParameterCount;
        }
      }
      // If the type is missing, use this object's type
      if (Key == null) {
        // An existing Key is kept unless a definition supplies one; only a still-null Key falls
        // back to one built from the type.
        Key = new MathTypeKey(ExpressionType);
      }
    }

    private void NonImmutableCopyData(MathInfo expr)
    {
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
    /// This finds one node instance (by ID) reached twice. Copies share child instances, so adding
    /// the same param twice puts one node in two places.
    /// </summary>
    public bool HasDuplicateInstances(HashSet<int> instanceIdList = null) {
      if (instanceIdList == null) {
        instanceIdList = new HashSet<int>();
      }
      bool result = instanceIdList.Add(ID);
      if (!result) {
        return true;
      }

      foreach (var param in Parameters) {
        if (param.HasDuplicateInstances(instanceIdList)) {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// The hash is cached in hashCode, with 0 meaning not yet computed, so a hash that happens to
    /// sum to 0 is recomputed on every call. Copies start at 0 and compute their own. The sums wrap
    /// on overflow under default unchecked C# arithmetic.
    /// </summary>
    public override int GetHashCode()
    {
      if (hashCode != 0) {
        return hashCode;
      }
      var result = NameID;
      for (int i = 0; i < childList.Count; i++) {
        // Each child is weighted by its position, so order matters. With NameID 5 and child hashes
        // 2 and 3 the result is 5 + 11*1*2 + 11*2*3 = 93; swapping the children gives 5 + 33 + 44
        // = 82.
        result += 11 * (i + 1) * childList[i].GetHashCode();
      }
      // This is skipped for the type of all types, whose ExpressionType is itself; hashing it
      // would recurse without end. The type, the properties and the expected type of a type error
      // all feed the hash, mirroring what Equals compares.
      if (ExpressionType != this && NameID != NamesTypes.Type) {
        if (ExpressionType == null) {
          result += 117;
        }
        else {
          result += 3 * ExpressionType.GetHashCode();
        }
      }
      // Properties also affect equality
      if (properties != null) {
        foreach (var item in properties) {
          result += item.GetHashCode();
        }
      }
      // This can affect equality 
      // (it could be a syntax error to replace g with a when the type of x is different in a["text", x] where x is a variable)
      if (TypeErrorMsg != null && TypeErrorMsg.ExpectedType != null) {
        result += TypeErrorMsg.ExpectedType.GetHashCode();
      }
      hashCode = result;
      return result;
    }

    /// <summary>
    /// Checks for an exact equality match.
    /// See also IsSameAs.
    /// </summary>
    /// <param name="obj">The expression being compared to this object.</param>
    public override bool Equals(object obj)
    {
      return (obj is MathInfo input && (IsExactSameAs(input)));
    }

    public override string ToString()
    {
      string name;

      if (NameID == NamesText.Text) {
        var text = GetText();
        if (text != null) {
          return "\"" + text + "\"";
        }
      }
      name = MathCommon.NameList.GetName(NameID);
      var cnt = ParameterCount;
      if (cnt > 0) {
        char first = '(';
        char last = ')';
        if (IsFunction) {
          first = '[';
          last = ']';
        }
        name += first;
        for (int i = 0; i < cnt; i++) {
          if (childList[i] != null) {
            name += childList[i].ToString();
            if (i + 1 < cnt) {
              name += ", ";
            }
          }
          else {
            name += ", null";
          }
        }
        name += last;
      }
      // A number prints its value after its name and parameters, e.g. a name N with value 3 gives
      // N(3).
      if (NameID == NamesMath.Num && Value != null) {
        name = name + "(" + Value.Value.ToString() + ")";
      }
      return name;
    }

    /// <summary>
    /// This is used to get the Text string in Text.Text and concatenated text like Text.TextList
    /// </summary>
    public string ToText()
    {
      // Can concatenate all the text
      if (NameID == NamesText.TextList) {
        // Items are joined with no separator.
        StringBuilder sb = new();
        foreach (var mathInfo in this.Parameters) {
          sb.Append(mathInfo.ToText());
        }
        return sb.ToString();
      }
      if (NameID == NamesText.TextContentList) {
        // Each item goes on its own line, including a line break after the last one.
        StringBuilder sb = new();
        foreach (var mathInfo in this.Parameters) {
          sb.AppendLine(mathInfo.ToText());
        }
        return sb.ToString();
      }

      if (NameID == NamesMath.Num || NameID == NamesText.Num) {
        if (Value != null) {
          return Value.ValueString;
        }
      }

      if (NameID == NamesText.Text) {
        return GetText();
      }

      char first = '(';
      char last = ')';
      if (IsFunction) {
        first = '[';
        last = ']';
      }

      var name = MathCommon.NameList.GetName(NameID);
      if (ParameterCount > 0) {
        name += first;
        for (int i = 0; i < ParameterCount; i++) {
          name += childList[i].ToText();
          if (i + 1 < ParameterCount) {
            name += ", ";
          }
        }
        name += last;
      }
      return name;
    }

    public List<MathInfo> ToPatternList()
    {
      // Sort the list so that variableArrays go first
      var pl = childList.OrderBy(p => p.NameID == NamesVariables.ListVariable);
      return pl.ToList();
    }

    public IEnumerator<MathInfo> GetEnumerator()
    {
      return childList.GetEnumerator();
    }

    public IEnumerable<IProperty> GetProperties(PropertyType propertyType)
    {
      if (properties != null) {
        foreach (var property in properties.Where(p => p.Type == propertyType)) {
          yield return property;
        }
      }
    }

    public IProperty GetProperty(PropertyType propertyType)
    {
      if (properties == null) {
        return null;
      }
      return properties.FirstOrDefault(p => p.Type == propertyType);
    }

    // Get all expressions with the specified name
    public IEnumerable<MathInfo> Get(int searchNameId)
    {
      if (this.NameID == searchNameId) {
        yield return this;
      }
      foreach (var param in this.childList) {
        foreach (var sym in param.Get(searchNameId)) {
          yield return sym;
        }
      }
    }

    // Get all sub expressions
    public IEnumerable<MathInfo> GetNodes()
    {
      yield return this;
      foreach (var param in this.childList) {
        foreach (var sym in param.GetNodes()) {
          yield return sym;
        }
      }
    }

    public ValueProperty GetValue()
    {
      return (ValueProperty)GetProperty(PropertyType.Value);
    }

    public string GetText()
    {
      var textProperty = (TextProperty)GetProperty(PropertyType.Text);
      if (textProperty == null) {
        return string.Empty;
      }
      return textProperty.Text;
    }

    // Returns the type for each parameter of this object
    public List<MathInfo> GetParamTypeList()
    {
      List<MathInfo> typelist = new List<MathInfo>();
      foreach (var param in childList) {
        if (param.TypeErrorMsg == null) {
          typelist.Add(param.ExpressionType);
        }
        else {
          var expectedType = param.TypeErrorMsg.ExpectedType ?? Predefined.TypeObject;
          typelist.Add(expectedType);
        }
      }
      return typelist;
    }

    // Used for values (floating point comparison)
    internal bool SameValue(ValueProperty exprValue) {
      var localValue = GetValue();
      if (localValue == null && exprValue == null) {
        return true;
      }
      if (localValue != null && exprValue != null && SameRealValue(localValue.Value, exprValue.Value)) {
        return true;
      }
      return false;
    }

    private static bool SameRealValue(double value1, double value2)
    {
      // The tolerance of 1e-15 is absolute, not relative. 0.1 + 0.2 and 0.3 differ by about
      // 5.6e-17 and match. Above a magnitude of 8 the gap between adjacent doubles exceeds 1e-15,
      // so only identical values match there.
      double epsi = 0.000000000000001;
      if (Math.Abs(value1 - value2) < epsi) {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Gets one parameter (1 is first, 2 is second, and so on).
    /// Use the last parameter as "n".
    /// </summary>
    public MathInfo Parameter(int paramNum)
    {
      if (this.childList == null) {
        return null;
      }
      if (paramNum > 0 && paramNum <= this.childList.Count) {
        // Parameters are 1-based: Parameter(1) is the first child. Zero, negative numbers and
        // numbers past the count give null.
        return this.childList[paramNum - 1];
      }
      return null;
    }

    public bool Contains(MathInfo expr)
    {
      if (IsSameAs(expr)) {
        return true;
      }
      foreach (var param in Parameters) {
        if (param.Contains(expr)) {
          return true;
        }
      }
      return false;
    }

    public bool Contains(int nameId)
    {
      if (NameID == nameId) {
        return true;
      }
      foreach (var param in childList) {
        if (param.Contains(nameId)) {
          return true;
        }
      }
      return false;
    }

    // Tests if two expressions are exactly the same, with the exception of differences in types
    public bool IsExactSameAs(MathInfo expr)
    {
      if (expr == null || NameID != expr.NameID || childList.Count != expr.childList.Count) {
        return false;
      }
      var local = GetPropertyCount();
      var other = expr.GetPropertyCount();
      if (local != other) {
        return false;
      }
      // Properties are matched as a multiset, in any order: each local property consumes one
      // exactly equal property from the copy. The counts are already equal, so any local property
      // without a match leaves one behind in the copy, which the count test below catches.
      if (local > 0) {
        List<IProperty> exprCopy = expr.properties.ToList();
        for (int i = 0; i < properties.Count; i++) {
          var property = properties[i];
          for (int j = 0; j < exprCopy.Count; j++) {
            var exprProperty = exprCopy[j];
            if (property.IsExactSameAs(exprProperty)) {
              exprCopy.Remove(exprProperty);
              break;
            }
          }
        }
        if (exprCopy.Count > 0) {
          return false;
        }
      }
      for (int i = 0; i < childList.Count; i++) {
        if (!childList[i].IsExactSameAs(expr.childList[i])) {
          return false;
        }
      }

      // Check the expression types
      if (ExpressionType != this) {
        if (ExpressionType == null && expr.ExpressionType != null) return false;
        if (ExpressionType != null && expr.ExpressionType == null) return false;
        if (ExpressionType != null && expr.ExpressionType != null) {
          if (!ExpressionType.IsExactSameAs(expr.ExpressionType)) return false;
        }
      }

      // The expected type of a type error also affects equality
      var localExpected = TypeErrorMsg?.ExpectedType;
      var otherExpected = expr.TypeErrorMsg?.ExpectedType;
      if ((localExpected == null) != (otherExpected == null)) return false;
      if (localExpected != null && !localExpected.IsExactSameAs(otherExpected)) return false;
      return true;
    }

    /// <summary>
    /// IsSameAs is used for determining inference rules.
    /// This method is less restrictive than IsExactSameAs.  Eg 3t+5q==5q+3t
    /// </summary>
    public bool IsSameAs(MathInfo expr)
    {
      // Types, type errors and all properties are ignored here, except a number's value and a text
      // property's text. A node without a text property reads as empty text, so it matches a node
      // whose text is empty.
      if (expr == null || NameID != expr.NameID || childList.Count != expr.childList.Count) {
        return false;
      }
      for (int i = 0; i < childList.Count; i++) {
        if (!childList[i].IsSameAs(expr.childList[i])) {
          return false;
        }
      }

      if (NameID == NamesMath.Num) {
        return this.SameValue(expr.GetValue());
      }
      return expr.GetText() == this.GetText();
    }

    private int GetPropertyCount()
    {
      if (properties != null) {
        return properties.Count;
      }
      return 0;
    }

    private bool HasProperty(IProperty property)
    {
      if (properties != null) {
        foreach (var item in properties) {
          if (property.IsSameAs(item)) {
            return true;
          }
        }
      }
      return false;
    }
    internal bool IsPropertiesSameAs(MathInfo expr)
    {
      // This checks one direction only: every property here needs an IsSameAs match in expr, but
      // expr may have extra ones. Parameters are compared pairwise, so expr must have at least as
      // many parameters as this.
      if (properties != null) {
        foreach (var property in properties) {
          if (!expr.HasProperty(property)) {
            return false;
          }
        }
      }
      // (Math.Add; x, Text.Quote{b, array}) is equal to (Math.Add; x, Text.Quote{b, array{7}})
      // (Math.Add; x, array{y}) is equal to (Math.Add; x, array{4}) (they will be implicitly converted to array and the property comes from the original function call)
      // This property was assigned to the return type, so this new expression still has the property as do the parameters, so 
      // verify that the parameters have the same properties
      for (int i = 1; i <= this.ParameterCount; i++) {
        if (!Parameter(i).IsPropertiesSameAs(expr.Parameter(i))) {
          return false;
        }
      }
      return true;
    }

    public MathInfo GetByName(int nameId)
    {
      if (NameID == nameId) {
        return this;
      }
      foreach (var param in this.childList) {
        var item = param.GetByName(nameId);
        if (item != null) {
          return item;
        }
      }
      return null;
    }

    public MathInfo FindHighlightProperty()
    {
      if (GetProperty(PropertyType.Highlight) != null) {
        return this;
      }
      foreach (MathInfo param in this.childList) {
        MathInfo info = param.FindHighlightProperty();
        if (info != null) {
          return info;
        }
      }
      return null;
    }

    /// <summary>
    /// Reference-equality is used to obtain the parent of exact objects.
    /// This method uses reference equality because of cases like this 2*t+2*q (towers of Hanoi) 
    /// the "2" in first and last location should not be the same since one has type "t⁰q¹" and the other is "t¹q⁰".
    /// (If the parent was "1⁻¹t⁰h¹" then it could be formatted without parenthesis since the "1" operand could flatten 
    /// with the "1⁻¹t" operand.)
    /// Otherwise we would want the "2" in the first and last location to have the same ID.
    /// The parent will be where you press delete to get rid of these; the expression "2" cannot be deleted because "2*" is invalid algebra code.
    /// </summary>
    /// <param name="expr"></param>
    internal MathInfo Parent(MathInfo expr)
    {
      foreach (var child in childList) {
        if (child == expr) {
          return this;
        }
      }
      foreach (var child in childList) {
        var item = child.Parent(expr);
        if (item != null) {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// use referential equality to find the parameter index (-1 if not a child)
    /// </summary>
    public int IndexOf(MathInfo subExpr)
    {
      // List.Contains compares with Equals (structurally), but the index is found by reference. A
      // child that is only structurally equal therefore still yields -1.
      if (!childList.Contains(subExpr)) {
        return -1;
      }
      return childList.FindIndex(child => ReferenceEquals(child, subExpr));
    }

    /// <summary>
    /// Find the number of type errors and validation errors (error since the expression wasn't understood)
    /// </summary>
    public int CountTypeErrors()
    {
      int result = 0;
      if (TypeErrorMsg != null) {
        result++;
      }
      foreach (var sub in childList) {
        result += sub.CountTypeErrors();
      }
      return result;
    }

    /// <summary>
    /// Calculate the number of validation errors (error since the expression wasn't understood)
    /// </summary>
    public int CountValidationErrors()
    {
      int result = 0;
      if (properties != null) {
        foreach (var property in properties) {
          if (property is SettingProperty setting && setting.Expression.NameID == NamesSettings.ValidationError) {
            result++;
          }
        }
      }
      foreach (var sub in childList) {
        result += sub.CountValidationErrors();
      }
      return result;
    }

    /// <summary>
    /// Add an object to the list
    /// </summary>
    /// <param name="param">Object to be added</param>
    /// <returns>The new object</returns>
    public MathInfo Add(MathInfo param)
    {
      MathInfo result = new MathInfo(this);
      var copy = result;
      copy.childList.Add(param);
      return copy;
    }

    public MathInfo Add(IProperty property)
    {
      MathInfo result = new MathInfo(this);
      MathInfo localResult = result;
      if (localResult.properties == null) {
        localResult.properties = new List<IProperty>();
      }
      result.properties.Add(property);
      return result;
    }

    /// <summary>
    /// Insert the object at the specified point
    /// </summary>
    /// <param name="index">The 0-index into the list to insert</param>
    /// <param name="param">Objects to insert</param>
    /// <returns>The new object</returns>
    public MathInfo Insert(int index, MathInfo param)
    {
      MathInfo result = new MathInfo(this);
      result.childList.Insert(index, param);
      return result;
    }

    public MathInfo Remove(MathInfo param)
    {
      MathInfo result = new MathInfo(this);
      // List.Remove uses Equals, so this removes the first child exactly equal to param, which
      // need not be the same instance.
      result.childList.Remove(param);
      return result;
    }

    public MathInfo Remove(IEnumerable<MathInfo> paramList)
    {
      MathInfo result = new MathInfo(this);
      foreach (var item in paramList) {
        result.childList.Remove(item);
      }
      return result;
    }

    public MathInfo Rename(int exprNameId)
    {
      var result = new MathInfo(this);
      result.NameID = exprNameId;
      result.IsVariable = result.Namespace == "Variables" || result.Namespace == "VariableArrays";
      return result;
    }

    // returns null if it wasn't there to replace
    public MathInfo Rename(int originalNameId, int newNameId)
    {
      // This returns null when neither this node nor any descendant has originalNameId. Only the
      // changed path is copied; untouched children are shared.
      MathInfo result = null;
      for (int i = 0; i < childList.Count; i++) {
        var sub = childList[i].Rename(originalNameId, newNameId);
        if (sub != null) {
          if (result == null) result = new MathInfo(this);
          result.childList[i] = sub;
        }
      }
      if (NameID == originalNameId) {
        if (result == null) result = new MathInfo(this);
        result.NameID = newNameId;
      }
      return result;
    }

    /// <summary>
    /// Replace this object's parameters with the given set
    /// </summary>
    /// <param name="paramList">List of objects to use as the new parameters</param>
    /// <returns></returns>
    public MathInfo Replace(IEnumerable<MathInfo> paramList)
    {
      MathInfo result = new MathInfo(this);
      result.childList.Clear();
      if (paramList != null) {
        foreach (var item in paramList) {
          result.childList.Add(item);
        }
      }
      return result;
    }

    /// <summary>
    /// Replace the specified expression with a new one
    /// </summary>
    /// <param name="currentExpr">Current expression, found by reference equality</param>
    /// <param name="newExpr">New expression to insert</param>
    public MathInfo Replace(MathInfo currentExpr, MathInfo newExpr)
    {
      // Matching is by reference only. Untouched subtrees are shared, and an unchanged tree
      // returns this, so a replacement can be detected with a reference test.
      if (currentExpr == this) {
        return newExpr;
      }

      List<MathInfo> newChildList = new List<MathInfo>();
      bool replaced = false;
      foreach (var child in childList) {
        MathInfo newChildValue = child.Replace(currentExpr, newExpr);
        newChildList.Add(newChildValue);
        if (newChildValue != child) {
          replaced = true;
        }
      }

      if (replaced) {
        var copy = new MathInfo(this);
        copy.childList.Clear();
        copy.childList.AddRange(newChildList);
        return copy;
      }
      return this;
    }

    /// <summary>
    /// This method uses children Parent() to find children
    /// </summary>
    public MathInfo ReplaceAtNew(MathLocation location, MathInfo replacement)
    {
      MathInfo result = this;
      bool replaced = false;
      List<MathInfo> children = new List<MathInfo>();

      // Replace the child or one of its (grand)children 
      int childIndex = location.Child();
      // A negative child index means this node itself is the target. An index past the last child
      // replaces nothing and returns this.
      if (childIndex >= 0) {
        for (int i = 0; i < childList.Count; i++) {
          var child = childList[i];
          if (i == childIndex) {
            children.Add(child.ReplaceAtNew(location, replacement));
            replaced = true;
          }
          else {
            children.Add(child);
          }
        }
      }
      // The first child is the object to replace
      else {
        result = replacement;
      }

      // Create a copy with the replaced children
      if (replaced) {
        result = new MathInfo(this);
        result.childList.Clear();
        result.childList.AddRange(children);
      }

      return result;
    }

    /// <summary>
    /// This method does not need children Parent() to find children
    /// </summary>
    public MathInfo ReplaceAt(MathLocation location, MathInfo replacement)
    {
      var subLocation = location.Get(this);
      return Replace(subLocation, replacement);
    }

    /// <summary>
    /// Same as Replace(currentExpr, newExpr) but replaces all equivalent expression in the tree.
    /// </summary>
    public MathInfo ReplaceMatching(MathInfo currentExpr, MathInfo newExpr)
    {
      // This uses IsSameAs, so types are ignored and every matching subtree is replaced, not just
      // one instance.
      if (currentExpr.IsSameAs(this)) {
        return newExpr;
      }

      List<MathInfo> newChildList = new List<MathInfo>();
      bool replaced = false;
      foreach (var child in childList) {
        MathInfo newChildValue = child.ReplaceMatching(currentExpr, newExpr);
        newChildList.Add(newChildValue);
        if (newChildValue != child) {
          replaced = true;
        }
      }

      if (replaced) {
        var copy = new MathInfo(this);
        copy.childList.Clear();
        copy.childList.AddRange(newChildList);
        return copy;
      }
      return this;
    }

    internal MathInfo Replace(Dictionary<MathInfo, MathInfo> mappingList)
    {
      // The dictionary lookup goes through GetHashCode and Equals (IsExactSameAs). Any node
      // structurally equal to a key is therefore replaced, not only the key instance. The subtree
      // of a replaced node is not searched further.
      if (mappingList.ContainsKey(this)) {
        return mappingList[this];
      }

      List<MathInfo> newChildList = new List<MathInfo>();
      bool replaced = false;
      foreach (var child in childList) {
        MathInfo newChildValue = child.Replace(mappingList);
        newChildList.Add(newChildValue);
        if (newChildValue != child) {
          replaced = true;
        }
      }

      if (replaced) {
        var copy = new MathInfo(this);
        copy.childList.Clear();
        copy.childList.AddRange(newChildList);
        return copy;
      }
      return this;
    }

    public MathInfo ReplaceParameterAndType(IEnumerable<MathInfo> paramList, MathInfo exprType, TypeErrorMessage typeErrorMsg = null)
    {
      var result = Replace(paramList);
      result.ExpressionType = exprType ?? throw new SymException("Expression type can't be null");
      result.TypeErrorMsg = typeErrorMsg;
      return result;
    }

    public MathInfo ClearTypes()
    {
      // Type error messages are not carried over, and every node gets a fresh ID.
      var result = new MathInfo(NameID);
      foreach (var param in childList) {
        result.childList.Add(param.ClearTypes());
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
    /// Set the highlight property.
    /// </summary>
    public MathInfo SetHighlightProperty()
    {
      // Each node allows only one highlight; setting a second throws.
      if (GetProperty(PropertyType.Highlight) != null) {
        throw new SymException("Attempt to set multiple highlights");
      }
      return Add(new HighlightProperty());
    }

    /// <summary>
    /// Clear all highlight properties.
    /// </summary>
    public MathInfo ClearHighlightProperties()
    {
      bool changed = false;
      List<MathInfo> childListCopy = new List<MathInfo>();
      foreach (var sub in childList) {
        var newValue = sub.ClearHighlightProperties();
        if (newValue != sub) changed = true;
        childListCopy.Add(newValue);
      }
      List<IProperty> copy = null;
      if (properties != null) {
        copy = properties.ToList();
        foreach (var property in GetProperties(PropertyType.Highlight)) {
          copy.Remove(property);
          changed = true;
        }
        // An empty property list becomes null, so having no properties stays null as elsewhere in
        // the class.
        if (copy.Count == 0) {
          copy = null;
        }
      }
      if (changed) {
        return new MathInfo(this) {
          properties = copy,
          childList = childListCopy
        };
      }
      return this;
    }

    // After doing replaceArg, this method performs the "@" operator
    // Currently, no other places where this "@" method is placed into an expression -- that is a good way to perform this.
    internal MathInfo EvaluateLocations()
    {
      // Location.Get[expr, Location.At[func, 1]] -> func
      if (NameID == NamesCore.TypeLocation && ParameterCount == 2) {
        // If the location can't be read or resolves to null, the node is kept as it is and its
        // children are not evaluated.
        var loc = childList[1];
        if (loc.NameID == NamesCore.At) {
          MathLocation location = new MathLocation();
          if (location.FromSym(loc)) {
            var result = location.Get(childList[0]);
            if (result != null) {
              return result;
            }
          }
        }
      }
      else if (ParameterCount > 0) {
        bool change = false;
        var list = new List<MathInfo>();
        foreach (var param in childList) {
          var item = param.EvaluateLocations();
          if (item != param) {
            change = true;
          }
          list.Add(item);
        }
        if (change) {
          MathInfo result = new MathInfo(this);
          result.childList = list;
          return result;
        }
      }
      return this;
    }

    /// <summary>
    /// "Flattening" the function removes redundancy for associative functions.  
    /// For example, (a*b)*c is turned into a*b*c.  
    /// This is also done in the StandardArithmeticRules.txt file, but not for variables.
    /// For example, t*w = 2222222222222222*o*w can't be solved unless the 2 is treated as a variable. 
    /// This makes 2222222222222222 = t/w*2*2*2*2*2*2*2*2*2*2*2*2*2*2*o.  
    /// If t/w is substituted for w, the solution is 2222222222222222 = t*2*2*2*2*2*2*2*2*2*2*2*2*2*2*2*2.
    /// This code also removes Add[Multiply[5*x], Multiply[2*x*x]].
    /// </summary>
    public MathInfo Flatten()
    {
      // Don't flatten anything that has a highlight (text cursor) parameter.
      // The return expression is flattened because there are no copies of the old one (we need a copy with the flatten so we can find old parent references)
      // Term Count affects the next highlighted parameter that is found
      List<MathInfo> list = new List<MathInfo>();
      bool changed = false;
      foreach (var sub in childList) {
        var sublist = sub.Flatten();
        if (sublist != sub) {
          changed = true;
        }
        // Children are flattened first, so splicing one level is enough. In Add(Add(Add(a,b),c),d)
        // the middle level becomes Add(a,b,c), and here the result is Add(a,b,c,d). Only monoid
        // parents splice, and a child carrying a highlight stays nested.
        if (sublist.NameID == this.NameID && this.IsMonoid) {
          if (NoFlatten(sublist)) {
            list.Add(sublist);
            continue;
          }
          foreach (var param in sublist.Parameters) {
            list.Add(param);
          }
          changed = true;
        }
        else {
          list.Add(sublist);
        }
      }
      MathInfo result = this;
      if (changed) {
        // An unchanged tree comes back as the same instance, so callers can test for a change by
        // reference.
        result = new MathInfo(this);
        result.childList = list;
      }
      return result;
    }

    public bool CanFlatten(int parentNameId)
    {
      return (this.NameID == parentNameId && this.IsMonoid && GetProperty(PropertyType.Highlight) == null);
    }

    private static bool NoFlatten(MathInfo flattenedParam)
    {
      var highlight = flattenedParam.GetProperty(PropertyType.Highlight);
      return (highlight != null);
    }

    // Expand (or shrink) the number of parameters in a math tree
    // Creates an identically formatted interior copy with these expanded parameters of the specified count (if addedParameters equals 3 
    // and there is 1 parameter the new parameters will be 4.
    public MathInfo ExpandTree(int addedParameters, ITypeComparer typeComparer)
    {
      // This throws unless some node in the tree has a highlight property. The search is depth
      // first and takes the first one it finds.
      MathInfo e1 = this.FindHighlightProperty() ?? throw new SymException("No highlighted parameter was found");
      MathInfo resultExpr = new MathInfo(this);
      resultExpr.childList.Clear();
      foreach (var item in childList) {
        // ensures that highlight is removed, but the x expression is preserved (important for redex paths)
        resultExpr.childList.Add(new MathInfo(item));
      }

      // Add the parameter[s] to the end of the list or to the replaced highlight expression.
      if (e1 == this) {
        // Remove the parameters
        if (addedParameters < 0) {
          // Shrinking at the highlighted node itself needs at least one parameter.
          MathInfo last = resultExpr.childList[resultExpr.childList.Count - 1];
          resultExpr.childList.Remove(last);
          // Ensures that theK combinator is used
          if (resultExpr.NameID == this.NameID && resultExpr.ParameterCount == 1) {
            resultExpr = resultExpr.Parameter(1).SetHighlightProperty();
          }
          resultExpr = new MathInfo(NameID, MathCommon.GetParameters(resultExpr, last, null, null, null), null, e1.ExpressionType, typeComparer);
        }
        // Add [the empty head] parameters (done in the definition formula part of the rule)
        else {
          // Growing at the highlighted node itself returns this unchanged.
          return this;
        }
      }
      else {
        // e1 is switched to the copy at the same index, so later edits change the copy, not the
        // original child.
        int i = childList.IndexOf(e1);
        e1 = resultExpr.childList[i];
        // This expression doesn't have the same name: (a+b+c+d|) becomes (a+b+c[d|])
        if (addedParameters > 0) {
          // Ensures that the K combinator is used
          MathInfo wrap = e1;
          if (e1.NameID != this.NameID) {
            resultExpr.childList.Remove(e1);
            wrap = new MathInfo(NameID, MathCommon.GetParameters(e1.ClearHighlightProperties(), null, null, null, null), null, e1.ExpressionType, typeComparer);
            wrap.properties ??= new List<IProperty>();
            wrap.properties.Add(new HighlightProperty());
            resultExpr.childList.Insert(i, wrap);
          }
          // Siblings after the highlight move into wrap one at a time. RemoveAt shifts the next
          // sibling into index j, so j never advances. Moving stops early at the end of the list.
          int count = wrap.ParameterCount;
          int j = i + 1;
          for (int k = 0; k < addedParameters; k++) {
            if (j >= resultExpr.childList.Count) {
              break;
            }
            var sub = resultExpr.childList[j];
            resultExpr.childList.RemoveAt(j);
            wrap.childList.Insert(count + k, sub);
          }
          // Ensures that the K and I combinator are used
          // For example merging [a+h] and [b] in Add(a+g+h,b), since sometimes Add[a] is not wrapped properly to the right: Add(Add(a),b)
          if (resultExpr.childList.Count == 1) {
            resultExpr.childList.Remove(wrap);
            foreach (var param in wrap.Parameters) {
              resultExpr.childList.Add(param);
            }
            resultExpr.properties ??= new List<IProperty>();
            resultExpr.properties.Add(new HighlightProperty());
          }
        }
        // remove params
        else if (addedParameters < 0 && e1.NameID == resultExpr.NameID) {
          addedParameters = -addedParameters;
          int j = i + 1;
          int last = e1.ParameterCount - 1;
          // Parameters move out from the end, each one inserted at the same index j, so their
          // order is kept. Example: Add(a, Add(b,c,d)|, e) with -2 gives Add(a, Add(b), c, d, e),
          // and the step below turns it into Add(a, b|, c, d, e). The loop stops when one
          // parameter is left.
          for (int k = 0; k < addedParameters; k++) {
            // if there is one left, stop since Add[a,b,c]->Add[c] and k is applied and m[m[a,b],b,c] isn't useful
            if (e1.childList.Count <= 1) {
              break;
            }
            var param = e1.childList[last - k];
            e1.childList.RemoveAt(last - k);
            resultExpr.childList.Insert(j, param);
          }
          // create the k[a,Add[b,...]] versions.
          if (e1.childList.Count == 1) {
            MathInfo subExpr = e1.childList[0];
            subExpr = subExpr.SetHighlightProperty();
            resultExpr.childList[i] = subExpr;
          }
        }
      }
      return resultExpr;
    }

    // (Correct only external sets the value.)  For example, 3 with 14 digits ⟹ "3." ⟹ "3.00000000" (internally the value is 3).
    internal MathInfo SetDigits(int digits)
    {
      var result = new MathInfo(this);
      // The old value property is removed from the copied list so the node keeps a single value
      // property; otherwise Value's SingleOrDefault would throw.
      var digitProperty = Value.SetDigits(digits);
      result.properties ??= new List<IProperty>();
      result.properties.Remove(result.Value);
      result.properties.Add(digitProperty);
      return result;
    }


    /// <summary>
    /// Sets the types in each expression.  Takes both the types of the body and the return type 
    /// </summary>
    /// <param name="typeExpr">Types of the parameters[0] and the return type[1]</param>
    public MathInfo SetTypes(MathInfo typeExpr)
    {
      // Every node in the tree gets the same typeExpr. Children come from this node's childList
      // because the copy's list was cleared.
      MathInfo result = this.SetType(typeExpr);
      result.childList.Clear();
      foreach (var item in childList) {
        result.childList.Add(item.SetTypes(typeExpr));
      }
      return result;
    }

    public MathInfo SetType(MathInfo typeExpr)
    {
      if (typeExpr == null) {
        throw new SymException("Expression type can't be null");
      }
      var result = new MathInfo(this);
      result.ExpressionType = typeExpr;
      result.TypeErrorMsg = null;
      return result;
    }

    internal MathInfo ApplyTypes(Dictionary<int, TypeResult> resultTypes, MathInfo defaultType)
    {
      defaultType ??= Predefined.TypeObject;
      MathInfo result = new MathInfo(this);
      IObjectDefinition objDef = null;
      // find the type for this expression
      if (resultTypes.TryGetValue(ID, out var current)) {
        {
          if (current.Type == null) {
            throw new SymException("Expression type can't be null");
          }
          result.ExpressionType = current.Type;
          if (current.ObjectDefinition != null) {
            result.Key = current.ObjectDefinition.Key;
          }
          // this MathInfo has a type error
          result.TypeErrorMsg = current.ErrorMessage;
          objDef = current.ObjectDefinition;
        }
      }
      else {
        result.ExpressionType = defaultType;
      }

      if (objDef != null) {
        // Only a list object can be a monoid here.
        result.IsMonoid = objDef.IsListObject && objDef.IsMonoid;
        result.IsListObject = objDef.IsListObject;
        if (objDef.IsFunction) {
          result.IsFunction = true;
          result.executableParameterCount = objDef.IsListObject ? 1 : objDef.TypeDefinition.ParameterCount;
        }
      }

      // The Key copied from this survives when no definition replaces it; only a null Key is built
      // from the type.
      if (result.Key == null) {
        result.Key = new MathTypeKey(result.ExpressionType);
      }

      result.childList.Clear();
      foreach (var sub in childList) {
        result.childList.Add(sub.ApplyTypes(resultTypes, defaultType));
      }

      if (result.ExpressionType == null) {
        throw new SymException("Expression type can't be null");
      }
      return result;
    }

    /// <summary>
    /// Replace all expressions from fromNS to toNS namespace.
    /// </summary>
    internal MathInfo SwapNamespaces(string currentNSName, string newNSName, ITypeComparer typeComparer)
    {
      bool replaced = false;
      List<MathInfo> newParams = new List<MathInfo>();
      foreach (var sub in childList) {
        var newParam = sub.SwapNamespaces(currentNSName, newNSName, typeComparer);
        if (newParam != null) {
          replaced = true;
          newParams.Add(newParam);
        }
        else {
          newParams.Add(sub);
        }
      }

      int nameId = this.NameID;
      if (MathCommon.NameList.GetNamespaceName(this.NameID) == currentNSName) {
        var name = MathCommon.NameList.GetName(this.NameID);
        // Registering the name in the new namespace yields the NameID used for the copy.
        nameId = MathCommon.NameList.RegisterName(name, newNSName);
        replaced = true;
      }

      // Make a new object because the name is different
      MathInfo result = null;
      // The constructor re-derives function data from typeComparer for the new name. The
      // initializer then overwrites it with this node's flags and Key.
      if (replaced) {
        result = new MathInfo(nameId, newParams, this.properties, this.ExpressionType, typeComparer) {
          IsVariable = MathCommon.NameList.GetNamespaceName(nameId) == "Variables" || MathCommon.NameList.GetNamespaceName(nameId) == "VariableArrays",
          IsMonoid = this.IsMonoid,
          IsFunction = this.IsFunction,
          IsListObject = this.IsListObject,
          executableParameterCount = this.executableParameterCount,
          Key = this.Key
        };
      }
      // Null means nothing in this subtree changed.
      return result;
    }

    // Create a new MathInfo with the namespace changed
    public MathInfo MoveNamespace(string newNamespace) {
      var name = MathCommon.NameList.GetName(this.NameID);
      int nsNameID = MathCommon.NameList.RegisterName(name, newNamespace);
      var result = Rename(nsNameID);
      return result;
    }

    // Move all parameters for functions with names in the Comparer to a Data namespace
    // The names in the comparer does not contain the Data namespaces 
    // e.g. {Math.Add, Math.Multiply, ...}
    public MathInfo ToDataNamespace(ISymComparer comparer) {
      // this object will be converted to data
      bool resultModified = false;
      MathInfo result;
      if (comparer.IsIncluded(new SymComparerItem(this))) {
        // Example: namespace "MathLexer" becomes "Data.MathLexer".
        string newNamespace = "Data." + this.Namespace;
        result = this.MoveNamespace(newNamespace);
        resultModified = true;
      }
      else {
        result = this;
      }

      List<MathInfo> newParamList = new List<MathInfo>();
      foreach (var param in result.Parameters) { 
        var newParam = param.ToDataNamespace(comparer);
        if (newParam != null) {
          newParamList.Add(newParam);
          resultModified = true;
        }
        else {
          newParamList.Add(param);
        }
      }

      if (resultModified) {
        result = result.Replace(newParamList);
        return result;
      }

      return this;
    }

    // Remove text data namespace (i.e. Data.MathLexer.Word ⟹ MathLexer.Word) for known parser rules
    public MathInfo FromDataNamespace(ISymComparer comparer) {
      bool resultModified = false;
      MathInfo result = this;
      if (comparer.IsIncluded(new SymComparerItem(this))) {
        result = MoveNamespaceUp(this);
        resultModified = result != this;
      }

      List<MathInfo> newParamList = new List<MathInfo>();
      foreach (var param in result.Parameters) {
        var newParam = param.FromDataNamespace(comparer);
        if (newParam != null) {
          newParamList.Add(newParam);
          resultModified = true;
        }
        else {
          newParamList.Add(param);
        }
      }
      if (!resultModified) {
        return this;
      }

      result = result.Replace(newParamList);

      return result;
    }

    public static MathInfo MoveNamespaceUp(MathInfo dataExpr) {
      MathInfo result = dataExpr;
      // Move the namespaces up a level: Data.MathLexer -> MathLexer
      var upwardNamespace = MathCommon.MoveDottedNamespaceUp(dataExpr.Namespace, "Data");
      // A null upward namespace leaves the expression unchanged.
      if (upwardNamespace != null) {
        result = dataExpr.MoveNamespace(upwardNamespace);
      }
      return result;
    }

    // To maintain the type, it would have to convert to itself while highlighting the child[1], 
    // but this could affect parameters of other namespaces.
    // This code could create more than one object to be highlighted in the definition formula,
    // so add a new parameter "exceptMonoids" to Sym/DefPanelCmd.CreateEditTemplate
    public MathInfo ClearHighlightObjects(bool exceptMonoids = false) {
      if (NameID == NamesSettings.Highlight && ParameterCount == 1) {
        // A Highlight wrapper with one parameter is unwrapped, unless exceptMonoids is set and the
        // parameter is a monoid. Highlight1 keeps its first parameter and drops the second.
        if (!exceptMonoids || !Parameter(1).IsMonoid) {
          return Parameter(1).ClearHighlightObjects(exceptMonoids);
        }
      }
      if (NameID == NamesSettings.Highlight1 && ParameterCount == 2) {
        return Parameter(1).ClearHighlightObjects(exceptMonoids);
      }

      // A copy is always returned, even when nothing was unwrapped.
      MathInfo result = new MathInfo(this);
      if (ParameterCount > 0) {
        result.childList = new List<MathInfo>();
        foreach (var param in this.childList) {
          result.childList.Add(param.ClearHighlightObjects(exceptMonoids));
        }
      }
      return result;
    }

    public bool HasHighlightObject() {
      if (NameID == NamesSettings.Highlight && ParameterCount == 1) {
        return true;
      }
      if (NameID == NamesSettings.Highlight1 && ParameterCount == 2) {
        return true;
      }
      if (this.childList != null) {
        foreach (var param in this.childList) {
          if (param.HasHighlightObject()) {
            return true;
          }
        }
      }
      return false;
    }

    /// <summary>
    /// This method just uses the first highlighted object child that it finds.
    /// </summary>
    public EditType GetNewEditMode() {
      if (NameID == NamesSettings.Highlight && ParameterCount == 1) {
        // There is a math expression being highlighted, it can go into edit mode.
        if (Parameter(1).NameID != NamesCore.EmptyBox) {
          return EditType.Expression;
        }
        return EditType.Name;
      }
      if (NameID == NamesSettings.Highlight1 && ParameterCount == 2) {
        return EditType.Text;
      }
      EditType newEditMode = EditType.Unchanged;
      // This expression has children objects, see if any of them have something to highlight
      if (this.childList != null) {
        foreach (var param in this.childList) {
          // The search is depth first, and the first child with a highlight decides the mode.
          newEditMode = param.GetNewEditMode();
          // This takes the first one.  We might want a specific order: img[text[|],"text2"] the first text box match is taken.
          if (newEditMode != EditType.Unchanged) {
            break;
          }
        }
      }
      return newEditMode;
    }

    /// <summary>
    /// Show the type error on this object.  When used incorrectly, it will cause an error since 2 highlights are required and one could be deleted.
    /// </summary>
    /// <returns>The same object (new context)</returns>
    public MathInfo SetTypeError(TypeErrorMessage typeErrorMsg)
    {
      return new MathInfo(this) {
        TypeErrorMsg = typeErrorMsg
      };
    }
  }
}
