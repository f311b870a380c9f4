using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Zenlavik.Engine {
  /// <summary>
  /// The untyped (editable) mathematical expression: a name, its parameters and its properties.
  /// This is the form that is edited, displayed and saved; MathInfo is built from it to add the types.
  /// Unlike MathInfo, it is changed in place (Add, Remove, Rename, ReplaceBy, ...).
  /// As a Member it is also the content of a member container (an expression of a document).
  /// </summary>
  public class MathOnlyObj : PropertyMember, IEnumerable<MathOnlyObj>
  {
    private const string listXmlElement = "list";

    private List<MathOnlyObj> childList = new List<MathOnlyObj>();
    private static int nextID = 0;

    private static int GetNextId()
    {
      // The increment is atomic, so expressions created on different threads get distinct IDs. The
      // first ID handed out is 1.
      return System.Threading.Interlocked.Increment(ref nextID);
    }

    /// <summary>
    /// Instance number: a copy keeps the number of the expression it was copied from,
    /// so that an expression can be followed through copies (see CopyDisplaySettings).
    /// </summary>
    public int ID { get; private set; }

    public override MemberType ExplorerNodeType {
      get {
        return MemberType.MathOnlyObj;
      }
    }

    /// <summary>
    /// The value of a number (Math.Num), null otherwise. Setting it replaces the value property.
    /// </summary>
    public ValueProperty Value {
      get {
        return Properties.GetValue() as ValueProperty;
      }
      set {
        // The old value is always removed, so setting null clears the number's value.
        Properties.RemoveByType(PropertyType.Value);
        if (value != null) {
          Properties.Add(value);
        }
      }
    }

    public int ParameterCount {
      get {
        return childList.Count;
      }
    }

    /// <summary>
    /// The number of expressions in this tree (this one included).
    /// </summary>
    public int Nodes {
      get {
        // The count includes this node. For f(a, g(b)) it is 4.
        int result = 1;
        foreach (var param in childList) {
          result += param.Nodes;
        }
        return result;
      }
    }

    /// <summary>
    /// Used by the XML reader (XMLHelper.BuildObject).
    /// </summary>
    public MathOnlyObj()
    {
      Properties = new MathPropertyList();
      ID = GetNextId();
    }

    public MathOnlyObj(int nameId) : base(nameId)
    {
      ID = GetNextId();
    }

    /// <summary>
    /// Creates the object with the given number of (default variable) parameters: f(a, b, ...).
    /// </summary>
    public MathOnlyObj(int nameId, int numParam) : this(nameId)
    {
      AddDefaultParameters(numParam, "Variables");
    }

    public MathOnlyObj(int nameId, IEnumerable<MathOnlyObj> paramList) : this(nameId)
    {
      if (paramList != null) {
        // The parameters are added by reference, not copied, so they remain shared with the
        // caller.
        childList.AddRange(paramList);
      }
    }

    /// <summary>
    /// Deep copy (keeps the ID).
    /// </summary>
    public MathOnlyObj(MathOnlyObj expr) : base(expr)
    {
      // Every parameter is copied recursively. Changing the copy's tree never changes the source's
      // tree.
      childList = expr.childList.Select(p => new MathOnlyObj(p)).ToList();
      // Set after base construction so the copy keeps the source's ID rather than taking a new
      // one.
      ID = expr.ID;
    }

    /// <summary>
    /// Creates the untyped expression of a typed expression (the types are dropped).
    /// </summary>
    public MathOnlyObj(MathInfo expr) : base(expr.NameID)
    {
      ID = GetNextId();
      if (expr.Properties != null) {
        foreach (var property in expr.Properties) {
          if (property is MathInfoProperty mathInfoProperty) {
            // Expression properties lose their types with the rest of the tree. Other properties
            // are cloned.
            Properties.Add(new MathProperty(new MathOnlyObj(mathInfoProperty.Expression)));
          }
          else {
            Properties.Add(property.CloneMe());
          }
        }
      }
      foreach (var param in expr) {
        childList.Add(new MathOnlyObj(param));
      }
    }

    #region Static tests

    public static bool IsTextObject(MathOnlyObj expr)
    {
      // A Text with parameters is not a text object.
      return expr != null && expr.NameID == NamesText.Text && expr.ParameterCount == 0;
    }

    public static bool IsEmptyText(MathOnlyObj expr)
    {
      return IsTextObject(expr) && string.IsNullOrEmpty(expr.GetText());
    }

    public static bool IsNumWithValue(MathOnlyObj expr)
    {
      // The name alone is not enough; a number also needs a value property.
      return expr != null && (expr.NameID == NamesMath.Num || expr.NameID == NamesText.Num) && expr.Value != null;
    }

    public static bool IsEmptyBox(MathOnlyObj expr)
    {
      return expr != null && expr.NameID == NamesCore.EmptyBox && expr.ParameterCount == 0;
    }

    public static bool IsParagraph(MathOnlyObj expr)
    {
      return expr != null && expr.NameID == NamesRegions.Paragraph;
    }

    /// <summary>
    /// True for a name that the user can edit as text: no parameters, not a number, text or empty box,
    /// and not an object that needs parameters.
    /// </summary>
    public static bool IsNameOnly(MathOnlyObj expr, ITypeComparer typeComparer)
    {
      if (expr == null || expr.ParameterCount != 0 || IsNumWithValue(expr) || IsTextObject(expr) || IsEmptyBox(expr)) {
        return false;
      }
      var objList = typeComparer?.GetObjectDefinitionList(expr.NameID);
      // A name with no definition can only be a plain name, so it counts as name-only.
      if (objList == null || objList.Count == 0) {
        return true;
      }
      // At least one definition must be a non-list object without parameters.
      return objList.Items.Any(o => !o.IsListObject && o.TypeDefinition.ParameterCount == 0);
    }

    /// <summary>
    /// True if the name has no definition and the expression has the given number of parameters.
    /// </summary>
    public static bool IsUndefined(MathOnlyObj expr, int numParam, ITypeComparer typeComparer)
    {
      if (expr == null || expr.ParameterCount != numParam || IsNumWithValue(expr) || IsTextObject(expr) || IsEmptyBox(expr)) {
        return false;
      }
      var objList = typeComparer?.GetObjectDefinitionList(expr.NameID);
      return objList == null || objList.Count == 0;
    }

    /// <summary>
    /// True if a command result asks for the autocomplete list (Active.Code.ShowList).
    /// </summary>
    public static bool HasShowList(MathOnlyObj expr)
    {
      return expr != null && expr.Contains(NamesActiveDotCode.ShowList);
    }

    /// <summary>
    /// The "Active" namespaces hold the objects that are commands to the editor (Active.Regions, Active.Commands, ...).
    /// </summary>
    public static bool IsActiveNamespace(string namespaceName)
    {
      // The dot is required, so a namespace such as "ActiveX" does not match.
      return namespaceName != null && (namespaceName == "Active" || namespaceName.StartsWith("Active."));
    }

    /// <summary>
    /// Converts a command result: the highlight objects (Settings.Highlight, Settings.Highlight1) become highlight properties
    /// and the setting objects (Settings.Settings) become setting properties (the reverse of SettingExpressions.AddHighlightSettings).
    /// </summary>
    /// <param name="highlightFound">True if a highlight was already found: further highlight objects are dropped.</param>
    public static MathOnlyObj ConvertDisplayObjects(MathInfo expr, bool highlightFound = false)
    {
      return Convert(new MathOnlyObj(expr), true, ref highlightFound);
    }

    /// <summary>
    /// Converts a command result: the highlight objects (Settings.Highlight, Settings.Highlight1) become highlight properties.
    /// </summary>
    /// <param name="highlightFound">True if a highlight was already found: further highlight objects are dropped.</param>
    public static MathOnlyObj ConvertHighlightObjects(MathInfo expr, bool highlightFound = false)
    {
      return Convert(new MathOnlyObj(expr), false, ref highlightFound);
    }

    private static MathOnlyObj Convert(MathOnlyObj expr, bool displayObjects, ref bool highlightFound)
    {
      // Settings.Highlight[x] ⟹ x with a highlight
      if (expr.NameID == NamesSettings.Highlight && expr.ParameterCount == 1) {
        // The parameter is converted before the wrapper is handled. In
        // Settings.Highlight[Settings.Highlight[x]] the inner highlight is set first and the outer
        // one is dropped. Only the first highlight met is kept, and later highlight objects are
        // removed with their content kept.
        var result = Convert(expr.Parameter(1), displayObjects, ref highlightFound);
        if (!highlightFound && result.GetHighlightProperty() == null) {
          result.Properties.Add(new HighlightProperty());
          highlightFound = true;
        }
        return result;
      }
      // Settings.Highlight1[x, TextHighlightType[start, mark, end, mark]] ⟹ x with a text highlight
      if (expr.NameID == NamesSettings.Highlight1 && expr.ParameterCount == 2) {
        // A Highlight1 without exactly two parameters falls through to the generic loop and stays
        // as an object.
        var result = Convert(expr.Parameter(1), displayObjects, ref highlightFound);
        if (!highlightFound && result.GetHighlightProperty() == null) {
          result.Properties.Add(BuildTextHighlight(expr.Parameter(2)));
          highlightFound = true;
        }
        return result;
      }
      // Settings.Settings[x, setting] or Settings.Settings[x, List[settings...]] ⟹ x with setting properties
      if (displayObjects && expr.NameID == NamesSettings.Settings && expr.ParameterCount == 2) {
        var result = Convert(expr.Parameter(1), displayObjects, ref highlightFound);
        var settings = expr.Parameter(2);
        // The second parameter is either one setting or a List of settings.
        var settingList = settings.NameID == NamesCode.List ? settings.childList : new List<MathOnlyObj> { settings };
        foreach (var setting in settingList) {
          // DisplayDigits changes the value of a number. On an expression without a value it is
          // kept as an ordinary setting property. If its parameter is not an integer, it is
          // dropped.
          if (setting.NameID == NamesSettings.DisplayDigits && setting.ParameterCount == 1 && result.Value != null) {
            var digits = MathCommon.GetInteger(setting.Parameter(1));
            if (digits != null) {
              var value = result.Value;
              // The old value is removed before the new one is added, so only one value property
              // remains.
              result.Properties.Remove(value);
              result.Properties.Add(value.SetDigits(digits.Value));
            }
          }
          else {
            result.Properties.Add(new SettingProperty(setting));
          }
        }
        return result;
      }
      // Convert only receives fresh copies from the public callers, so replacing children in place
      // does not touch the caller's tree.
      for (int i = 0; i < expr.childList.Count; i++) {
        expr.childList[i] = Convert(expr.childList[i], displayObjects, ref highlightFound);
      }
      return expr;
    }

    private static HighlightProperty BuildTextHighlight(MathOnlyObj textHighlightType)
    {
      var highlight = new HighlightProperty();
      if (textHighlightType.NameID == NamesSettings.TextHighlightType && textHighlightType.ParameterCount == 4) {
        // A missing or non-integer position becomes 0. A parameter of another shape gives a plain
        // highlight with default positions and marks.
        highlight.HighlightStart = MathCommon.GetInteger(textHighlightType.Parameter(1)) ?? 0;
        highlight.MarkStart = ToMark(textHighlightType.Parameter(2));
        highlight.HighlightEnd = MathCommon.GetInteger(textHighlightType.Parameter(3)) ?? 0;
        highlight.MarkEnd = ToMark(textHighlightType.Parameter(4));
      }
      return highlight;
    }

    private static MarkType ToMark(MathOnlyObj markExpr)
    {
      if (markExpr.NameID == NamesSettings.StartMark) {
        return MarkType.Start;
      }
      if (markExpr.NameID == NamesSettings.CaretMark) {
        return MarkType.Caret;
      }
      return MarkType.None;
    }

    #endregion

    #region Parameters

    public IEnumerator<MathOnlyObj> GetEnumerator()
    {
      // By index, so that a parameter can be replaced while the parameters are enumerated
      for (int i = 0; i < childList.Count; i++) {
        yield return childList[i];
      }
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
      return GetEnumerator();
    }

    /// <summary>
    /// Gets one parameter (1 is first, 2 is second, and so on); null if there is none.
    /// </summary>
    public MathOnlyObj Parameter(int paramNum)
    {
      // Out of range numbers, including 0 and negatives, give null instead of throwing.
      if (paramNum > 0 && paramNum <= childList.Count) {
        return childList[paramNum - 1];
      }
      return null;
    }

    public void Add(MathOnlyObj param)
    {
      childList.Add(param);
    }

    /// <summary>
    /// Insert the object at the specified point (0 is first).
    /// </summary>
    public void Insert(int index, MathOnlyObj param)
    {
      childList.Insert(index, param);
    }

    public bool Remove(MathOnlyObj param)
    {
      // List.Remove finds the parameter through Equals, which is IsSameAs here. It removes the
      // first structurally equal parameter, which may not be the instance passed in; IndexOf
      // compares by reference instead.
      return childList.Remove(param);
    }

    /// <summary>
    /// Removes the parameters.
    /// </summary>
    public void Clear()
    {
      childList.Clear();
    }

    /// <summary>
    /// Use referential equality to find the parameter index (-1 if not a child).
    /// </summary>
    public int IndexOf(MathOnlyObj param)
    {
      return childList.FindIndex(p => ReferenceEquals(p, param));
    }

    /// <summary>
    /// Adds the given number of variable parameters (a, b, c, ...) in the namespace.
    /// </summary>
    public void AddDefaultParameters(int numParam, string paramNamespace)
    {
      for (int i = 0; i < numParam; i++) {
        childList.Add(new MathOnlyObj(MathCommon.NameList.RegisterName(DefaultVariableName(i), paramNamespace)));
      }
    }

    private static string DefaultVariableName(int index)
    {
      // Names cycle through the alphabet, with a suffix from the second round on. Index 0 gives
      // "a", 25 gives "z", 26 gives "a1", 27 gives "b1" and 52 gives "a2".
      var name = ((char)('a' + index % 26)).ToString();
      return index < 26 ? name : name + (index / 26);
    }

    /// <summary>
    /// This expression becomes the replacement (name, parameters and, when includeProperties is true, properties) in place,
    /// so that the parents of this object hold the replacement. The replacement is copied first, so it may hold this object.
    /// </summary>
    public void ReplaceBy(MathOnlyObj replacement, bool includeProperties = true)
    {
      // The copy is taken before any field is assigned. A replacement that contains this object
      // would otherwise be read while being overwritten. The copy also means this object never
      // shares a child list or property list with the replacement.
      var copy = new MathOnlyObj(replacement);
      NameID = copy.NameID;
      childList = copy.childList;
      if (includeProperties) {
        Properties = copy.Properties;
      }
    }

    /// <summary>
    /// Renames every expression in the tree with the original name and the given number of parameters
    /// (the uses of a renamed object); returns the number renamed.
    /// </summary>
    public int RenameAll(int originalNameId, int newNameId, int parameterCount)
    {
      int count = 0;
      // Only uses with the same parameter count are renamed. With a count of 1, f(x) is renamed
      // but f(x, y) is not.
      if (NameID == originalNameId && ParameterCount == parameterCount) {
        NameID = newNameId;
        count++;
      }
      foreach (var param in childList) {
        count += param.RenameAll(originalNameId, newNameId, parameterCount);
      }
      return count;
    }

    public override Member CloneMe()
    {
      return new MathOnlyObj(this);
    }

    #endregion

    #region Search

    private bool Contains(int nameId)
    {
      return GetByName(nameId) != null;
    }

    public bool ContainsNameID(int nameId)
    {
      return Contains(nameId);
    }

    /// <summary>
    /// True if a name of the tree is one of the changed names.
    /// </summary>
    public bool ContainsChangedName(ICollection<int> changedNames)
    {
      return changedNames.Contains(NameID) || childList.Any(p => p.ContainsChangedName(changedNames));
    }

    public MathOnlyObj GetByName(int nameId)
    {
      if (NameID == nameId) {
        return this;
      }
      foreach (var param in childList) {
        // The search is depth first, this node first, and the first match wins.
        var item = param.GetByName(nameId);
        if (item != null) {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Finds the first expression whose name, moved to its root namespace, is the given name (e.g. Data.Math.Add for Math.Add).
    /// </summary>
    public MathOnlyObj GetByRootName(int rootNameId)
    {
      if (MathCommon.RootNameID(NameID) == rootNameId) {
        return this;
      }
      foreach (var param in childList) {
        var item = param.GetByRootName(rootNameId);
        if (item != null) {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Gets all sub expressions (this one first).
    /// </summary>
    private IEnumerable<MathOnlyObj> GetNodes()
    {
      yield return this;
      foreach (var param in childList) {
        foreach (var sub in param.GetNodes()) {
          yield return sub;
        }
      }
    }

    /// <summary>
    /// Reference equality is used to find the parent of the sub expression.
    /// </summary>
    public MathOnlyObj Parent(MathOnlyObj subExpr)
    {
      // Direct children are checked before the recursion. The root itself and expressions outside
      // the tree give null.
      if (childList.Any(p => ReferenceEquals(p, subExpr))) {
        return this;
      }
      foreach (var param in childList) {
        var item = param.Parent(subExpr);
        if (item != null) {
          return item;
        }
      }
      return null;
    }

    public bool HasActiveNamespace()
    {
      return IsActiveNamespace(MemberNamespace) || childList.Any(p => p.HasActiveNamespace());
    }

    #endregion

    #region Properties

    private string GetText()
    {
      return Properties.GetText();
    }

    /// <summary>
    /// The real value of a number or a negated number, null otherwise.
    /// </summary>
    public double? GetReal()
    {
      return MathCommon.GetReal(this);
    }

    /// <summary>
    /// The setting properties that are style settings (class, font family, font size, ...).
    /// </summary>
    public IEnumerable<SettingProperty> GetStyleProperties()
    {
      return Properties.Items.OfType<SettingProperty>().Where(p => MathCommon.IsStyleProperty(p.Expression));
    }

    public HighlightProperty GetHighlightProperty()
    {
      return Properties.Get(PropertyType.Highlight).FirstOrDefault() as HighlightProperty;
    }

    public bool HasHighlightProperty()
    {
      return GetHighlightProperty() != null;
    }

    /// <summary>
    /// True if this expression or a sub expression is highlighted.
    /// </summary>
    public bool HasHighlight()
    {
      return FindHighlightProperty() != null;
    }

    public MathOnlyObj FindHighlightProperty()
    {
      if (HasHighlightProperty()) {
        return this;
      }
      foreach (var param in childList) {
        var item = param.FindHighlightProperty();
        if (item != null) {
          return item;
        }
      }
      return null;
    }

    /// <summary>
    /// Highlights this expression (replacing any highlight it has).
    /// </summary>
    public void SetHighlightProperty()
    {
      Properties.RemoveByType(PropertyType.Highlight);
      Properties.Add(new HighlightProperty());
    }

    /// <summary>
    /// Highlights the text of this expression with the caret at the text position.
    /// </summary>
    public void SetHighlightProperty(int textPosition)
    {
      Properties.RemoveByType(PropertyType.Highlight);
      Properties.Add(new HighlightProperty(textPosition, textPosition, MarkType.Start, MarkType.Caret));
    }

    public void SetHighlightProperty(int highlightStart, int highlightEnd, MarkType markStart, MarkType markEnd)
    {
      SetHighlightProperty(new HighlightProperty(highlightStart, highlightEnd, markStart, markEnd));
    }

    public void SetHighlightProperty(HighlightProperty highlight)
    {
      Properties.RemoveByType(PropertyType.Highlight);
      Properties.Add(highlight);
    }

    /// <summary>
    /// Removes the highlight of this expression only.
    /// </summary>
    public void ClearHighlightProperty()
    {
      Properties.RemoveByType(PropertyType.Highlight);
    }

    /// <summary>
    /// Removes the highlights in the whole tree.
    /// </summary>
    public void ClearHighlight()
    {
      ClearHighlightProperty();
      foreach (var param in childList) {
        param.ClearHighlight();
      }
    }

    /// <summary>
    /// Finds the mark in this tree (null if there is none).
    /// </summary>
    public HighlightMark GetHighlightMark(MarkType whichMark)
    {
      return HighlightMark.GetMark(this, this, whichMark);
    }

    public bool HasMark(MarkType whichMark)
    {
      return GetHighlightMark(whichMark) != null;
    }

    /// <summary>
    /// True if the highlight of this expression itself (not of a sub expression) carries the mark.
    /// </summary>
    public bool HasHighlightMark(MarkType whichMark)
    {
      var highlight = GetHighlightProperty();
      return highlight != null && (highlight.MarkStart == whichMark || highlight.MarkEnd == whichMark);
    }

    /// <summary>
    /// Replaces the highlights of the tree by the text highlight that runs from the first mark to the second mark.
    /// Both marks are located in rootExpr (this tree). When they are in different expressions, the first expression is
    /// highlighted from the first mark to its end, the text expressions at the textLocations between them completely,
    /// and the last expression from its start to the second mark.
    /// </summary>
    public void UpdateTextHighlight(HighlightMark firstMark, HighlightMark secondMark, MathOnlyObj rootExpr, List<MathLocation> textLocations = null)
    {
      // All highlights of the tree are cleared first. If either mark's expression is not found,
      // the tree is left without any highlight.
      rootExpr ??= this;
      rootExpr.ClearHighlight();
      var firstLocation = firstMark.ExprLocation ?? new MathLocation();
      var secondLocation = secondMark.ExprLocation ?? new MathLocation();
      var firstExpr = firstLocation.Get(rootExpr);
      var secondExpr = secondLocation.Get(rootExpr);
      if (firstExpr == null || secondExpr == null) {
        return;
      }
      // This is a reference comparison (no operator overload). Two equal but distinct text
      // expressions count as different and get separate highlights.
      if (firstExpr == secondExpr) {
        firstExpr.Properties.Add(new HighlightProperty(firstMark.TextPosition, secondMark.TextPosition, firstMark.WhichMark, secondMark.WhichMark));
        return;
      }
      // The first expression is highlighted from its mark to the end of its text, and the last
      // from its start to its mark. Only the two ends carry marks.
      firstExpr.Properties.Add(new HighlightProperty(firstMark.TextPosition, firstExpr.TextLength, firstMark.WhichMark, MarkType.None));
      if (textLocations != null) {
        foreach (var location in textLocations) {
          var textExpr = location.Get(rootExpr);
          // The end expressions, and locations already highlighted (for example repeated ones),
          // are skipped. This keeps one highlight per expression.
          if (textExpr != null && textExpr != firstExpr && textExpr != secondExpr && !textExpr.HasHighlightProperty()) {
            textExpr.Properties.Add(new HighlightProperty(0, textExpr.TextLength, MarkType.None, MarkType.None));
          }
        }
      }
      secondExpr.Properties.Add(new HighlightProperty(0, secondMark.TextPosition, MarkType.None, secondMark.WhichMark));
    }

    // The length of the text (or number) that a text highlight runs over
    private int TextLength {
      get {
        if (Value != null) {
          return Value.ValueString.Length;
        }
        // The number's digits come first, then the text, and the name when there is neither.
        return GetText()?.Length ?? Name.Length;
      }
    }

    /// <summary>
    /// Removes the mark from the highlights of the tree.
    /// </summary>
    public void ClearHighlightMark(MarkType whichMark)
    {
      GetHighlightProperty()?.RemoveMark(whichMark);
      foreach (var param in childList) {
        param.ClearHighlightMark(whichMark);
      }
    }

    /// <summary>
    /// Removes the highlights of the tree except the one of the sub expression (found by reference).
    /// </summary>
    public void ClearOtherHighlights(MathOnlyObj subExpr)
    {
      // MathOnlyObj overrides Equals but not the == operator, so != is a reference comparison.
      // Only the given instance keeps its highlight, not an equal copy of it.
      if (this != subExpr) {
        ClearHighlightProperty();
      }
      foreach (var param in childList) {
        param.ClearOtherHighlights(subExpr);
      }
    }

    public bool HasSettingProperties()
    {
      return Properties.Get(PropertyType.Setting).Any() || childList.Any(p => p.HasSettingProperties());
    }

    /// <summary>
    /// Removes the setting (display) properties in the whole tree.
    /// </summary>
    public void ClearSettingProperties()
    {
      Properties.RemoveByType(PropertyType.Setting);
      foreach (var param in childList) {
        param.ClearSettingProperties();
      }
    }

    #endregion

    #region Namespaces

    /// <summary>
    /// Moves the names that the comparer includes (e.g. {Math.Add, ...}) to the Data namespace (Math.Add ⟹ Data.Math.Add).
    /// </summary>
    public void ToDataNamespace(ISymComparer comparer)
    {
      if (comparer.IsIncluded(new SymComparerItem(this))) {
        // No check is made that the name is already in Data. Calling this twice turns Math.Add
        // into Data.Data.Math.Add.
        NameID = MathCommon.NameList.RegisterName(Name, "Data." + MemberNamespace);
      }
      foreach (var param in childList) {
        param.ToDataNamespace(comparer);
      }
    }

    /// <summary>
    /// Removes the Data namespace of the names that the comparer includes (Data.MathLexer.Word ⟹ MathLexer.Word).
    /// </summary>
    public void FromDataNamespace(ISymComparer comparer)
    {
      if (comparer.IsIncluded(new SymComparerItem(this))) {
        var upwardNamespace = MathCommon.MoveDottedNamespaceUp(MemberNamespace, "Data");
        // Null means there is no Data level to remove, and the name is kept.
        if (upwardNamespace != null) {
          NameID = MathCommon.NameList.RegisterName(Name, upwardNamespace);
        }
      }
      foreach (var param in childList) {
        param.FromDataNamespace(comparer);
      }
    }

    /// <summary>
    /// "Flattening" removes redundancy for associative (monoid) functions: (a*b)*c becomes a*b*c.
    /// A highlighted parameter is not flattened unless flattenHighlighted is true. Returns true if the tree changed.
    /// </summary>
    public bool Flatten(ITypeComparer typeComparer, bool flattenHighlighted = false)
    {
      bool changed = false;
      foreach (var param in childList) {
        // Children are flattened first, so one call flattens a whole chain. Mul(Mul(Mul(a, b), c),
        // d) becomes Mul(a, b, c, d).
        changed |= param.Flatten(typeComparer, flattenHighlighted);
      }
      bool CanFlatten(MathOnlyObj param) => param.NameID == NameID && (flattenHighlighted || !param.HasHighlightProperty());
      // The comparer is asked only when some parameter has the same name, so most nodes skip that
      // lookup.
      if (childList.Any(CanFlatten) && typeComparer.IsMonoid(NameID)) {
        var list = new List<MathOnlyObj>();
        foreach (var param in childList) {
          // A highlighted parameter keeps its own node, so its highlight is not lost unless
          // flattenHighlighted is true.
          if (CanFlatten(param)) {
            list.AddRange(param.childList);
          }
          else {
            list.Add(param);
          }
        }
        childList = list;
        changed = true;
      }
      return changed;
    }

    #endregion

    #region Equality

    /// <summary>
    /// Same names, parameters, text and value (other properties are not compared).
    /// </summary>
    public bool IsSameAs(MathOnlyObj expr)
    {
      // Names and parameter counts are checked before recursing, so different shapes are rejected
      // cheaply.
      if (expr == null || NameID != expr.NameID || childList.Count != expr.childList.Count) {
        return false;
      }
      for (int i = 0; i < childList.Count; i++) {
        if (!childList[i].IsSameAs(expr.childList[i])) {
          return false;
        }
      }
      if (!Properties.SameValue(expr.Properties)) {
        return false;
      }
      return GetText() == expr.GetText();
    }

    /// <summary>
    /// True if both trees have the same properties in the same places (the highlights are compared only when includeHighlight is true).
    /// </summary>
    public bool IsPropertiesSameAs(MathOnlyObj expr, bool includeHighlight = true)
    {
      if (expr == null || ParameterCount != expr.ParameterCount) {
        return false;
      }
      var list = Properties.Items.Where(p => includeHighlight || p.Type != PropertyType.Highlight).ToList();
      var otherList = expr.Properties.Items.Where(p => includeHighlight || p.Type != PropertyType.Highlight).ToList();
      // The properties are compared as a set, so their order does not matter.
      if (list.Count != otherList.Count || list.Any(p => !expr.Properties.HasProperty(p))) {
        return false;
      }
      for (int i = 1; i <= ParameterCount; i++) {
        if (!Parameter(i).IsPropertiesSameAs(expr.Parameter(i), includeHighlight)) {
          return false;
        }
      }
      return true;
    }

    /// <summary>
    /// Hash code of what is rendered: the expression and its properties other than the highlights.
    /// </summary>
    public int GetRenderingHashCode()
    {
      // The highlights are left out, so moving a highlight does not change the hash of what is
      // drawn.
      var result = GetHashCode();
      foreach (var node in GetNodes()) {
        foreach (var property in node.Properties.Items.Where(p => p.Type != PropertyType.Highlight)) {
          result += property.GetHashCode();
        }
      }
      return result;
    }

    /// <summary>
    /// Equality for the type inferencer's cache: IsSameAs, and the same expression properties (whose types are inferred too).
    /// </summary>
    public bool IsSameAsForInferencing(MathOnlyObj expr)
    {
      if (!IsSameAs(expr)) {
        return false;
      }
      var mathProperties = Properties.Get(PropertyType.Expression).ToList();
      var otherProperties = expr.Properties.Get(PropertyType.Expression).ToList();
      // Expression properties are compared pairwise in their list order.
      if (mathProperties.Count != otherProperties.Count || mathProperties.Where((p, i) => !p.IsSameAs(otherProperties[i])).Any()) {
        return false;
      }
      for (int i = 0; i < childList.Count; i++) {
        if (!childList[i].IsSameAsForInferencing(expr.childList[i])) {
          return false;
        }
      }
      return true;
    }

    public int GetHashCodeForInferencing()
    {
      // The hash is the same as GetHashCode. IsSameAsForInferencing only adds conditions to
      // IsSameAs, so objects it finds equal still hash alike.
      return GetHashCode();
    }

    /// <summary>
    /// The name IDs of the tree, this expression first.
    /// </summary>
    public List<int> ToNameIDList()
    {
      return GetNodes().Select(e => e.NameID).ToList();
    }

    public override bool Equals(object obj)
    {
      return obj is MathOnlyObj expr && IsSameAs(expr);
    }

    public override int GetHashCode()
    {
      // The hash uses only name, parameters, text and value, the parts IsSameAs compares, so equal
      // expressions hash the same.
      var result = NameID;
      for (int i = 0; i < childList.Count; i++) {
        // Each parameter is weighted by its position times 11, so swapped parameters usually hash
        // differently. For f(x, y), x counts 11 times and y 22 times.
        result += 11 * (i + 1) * childList[i].GetHashCode();
      }
      var text = GetText();
      if (text != null) {
        result += text.GetHashCode();
      }
      var value = Value;
      if (value != null) {
        result += value.Value.GetHashCode();
      }
      return result;
    }

    #endregion

    #region Text

    public override string ToString()
    {
      // A Text without text falls through and is written by its name.
      if (NameID == NamesText.Text) {
        var text = GetText();
        if (text != null) {
          return "\"" + text + "\"";
        }
      }
      var name = Name;
      if (ParameterCount > 0) {
        // Null parameters print as "null" here. ToText has no such guard.
        name += "(" + string.Join(", ", childList.Select(p => p == null ? "null" : p.ToString())) + ")";
      }
      if (Value != null) {
        name += "(" + Value.ValueString + ")";
      }
      return name;
    }

    /// <summary>
    /// The text of Text.Text, the concatenated text of Text.TextList, a number's value, else the expression written out.
    /// </summary>
    public string ToText()
    {
      if (NameID == NamesText.TextList) {
        var sb = new StringBuilder();
        foreach (var param in childList) {
          sb.Append(param.ToText());
        }
        return sb.ToString();
      }
      if (NameID == NamesText.TextContentList) {
        var sb = new StringBuilder();
        foreach (var param in childList) {
          // Each item ends with a newline, including the last one.
          sb.AppendLine(param.ToText());
        }
        return sb.ToString();
      }
      // A value is checked before Text, so a number with a value always shows its digits.
      if (Value != null) {
        return Value.ValueString;
      }
      if (NameID == NamesText.Text) {
        return GetText() ?? string.Empty;
      }
      var name = Name;
      if (ParameterCount > 0) {
        name += "(" + string.Join(", ", childList.Select(p => p.ToText())) + ")";
      }
      return name;
    }

    #endregion

    #region XML

    // Member writes the name and namespace attributes and PropertyMember the properties; the parameters follow in a "list" element.
    public override void FromXml(XElement xml)
    {
      base.FromXml(xml);
      var listXml = xml.Element(listXmlElement);
      // A missing list element means no parameters. Any existing parameters are replaced either
      // way.
      childList = listXml != null ? XMLHelper.DeserializeList<MathOnlyObj>(listXml) : new List<MathOnlyObj>();
    }

    public override XElement ToXml()
    {
      var xml = base.ToXml();
      // No list element is written without parameters. FromXml reads that absence as an empty
      // list.
      if (childList.Count > 0) {
        xml.Add(XMLHelper.SerializeList(childList, listXmlElement));
      }
      return xml;
    }

    #endregion
  }
}
