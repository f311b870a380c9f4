/*
 * Matches a pattern term against an expression term and lists every way the match can succeed,
 * each as its own MathBindingList of variable bindings. PatternMatcher walks both trees in step:
 * names must agree, Num and leaf values are compared directly, and variables are either bound or
 * checked against an earlier binding. List variables try every run length over the remaining
 * expression parameters. Each alternative works on a copy made by the MathBindingList copy
 * constructor, so branches never see each other's bindings. With a DetailBuilder attached, failed
 * branches are also yielded, marked Valid = false, so callers must test Valid; the Parameters,
 * Bool and In matchers build Match terms or boolean checks and feed them through the same path.
 */
namespace Pelvetro.Engine;

using System.Collections.Generic;
using System.Linq;

#region SymbolicMath.Biding

/// <summary>
/// Holds the bindings made so far in one match attempt, keyed by the binding key that
/// VariableFunctions.GetBindingKey derives from each variable, plus a list of terms known to be
/// unbound, a Valid flag and an optional detail trace.
/// </summary>
public class MathBindingList {
  private readonly List<MathInfo> unboundList;
  private readonly IObjectDataProvider dataProvider;
  private readonly ITypeComparer typeComparer;
  /// <summary>
  /// Starts true; the matchers set it to false on a failed branch that is still yielded so the
  /// detail trace can show the failure.
  /// </summary>
  public bool Valid = true;
  /// <summary>
  /// At most one binding per key: Add ignores a second binding for a key already present, so the
  /// first binding wins.
  /// </summary>
  private readonly Dictionary<MathInfo, MathBindingBase> bindingList;
  /// <summary>
  /// Set by PatternMatcherBool to the condition term whose expression type is the null type,
  /// alongside Valid = false.
  /// </summary>
  public MathInfo Exception;

  public MathBindingList(MathInfo functionCallParameters,
    IObjectDataProvider dataProvider,
    ITypeComparer typeComparer, bool buildDetails) {
    this.dataProvider = dataProvider;
    this.typeComparer = typeComparer;

    FunctionCallParameters = functionCallParameters;
    bindingList = [];
    unboundList = [];

    // The detail builder is created only when asked for; every detail call below uses ?. or a null
    // test, so a list without details skips all tracing.
    Details = buildDetails ? new DetailBuilder(new ExecutionDetailBindingList(this)) : null;
    }

  public MathBindingList(IObjectDataProvider dataProvider,
    ITypeComparer typeComparer, bool buildDetails) {
    this.dataProvider = dataProvider;
    this.typeComparer = typeComparer;

    FunctionCallParameters = null;
    bindingList = [];
    unboundList = [];

    Details = buildDetails ? new DetailBuilder(new ExecutionDetailBindingList(this)) : null;
    }

  /// <summary>
  /// Branches copy their parent's list here before trying an alternative: each binding is cloned
  /// through CloneMe and the unbound list is copied, so a branch can add or change entries without
  /// touching the parent.
  /// </summary>
  public MathBindingList(MathBindingList bindings, bool copyDetails) {
    // shallow clone
    dataProvider = bindings.dataProvider;
    typeComparer = bindings.typeComparer;
    FunctionCallParameters = bindings.FunctionCallParameters;
    Valid = bindings.Valid;
    if (bindings.Details != null) {
      Details = new DetailBuilder(new ExecutionDetailBindingList(this));
      if (copyDetails) {
        foreach (IDetailDisplay item in bindings.Details.Root.Items) {
          // Only the root items of the trace are carried over; the parent's current item is cloned
          // and added with true, so results later set on this copy's Current land on the clone,
          // while other root items are shared with the parent.
          if (ReferenceEquals(item, bindings.Details.Current)) {
            Details.AddChild(item.CloneMe(), true);
            }
          else {
            Details.AddChild(item, false);
            }
          }
        }
      }
    else {
      Details = null;
      }

    bindingList = [];
    foreach (var kv in bindings.bindingList) {
      MathBindingBase item = kv.Value.CloneMe();
      bindingList.Add(kv.Key, item);
      }

    unboundList = [.. bindings.unboundList];
    }

  public IEnumerable<MathInfo> Keys => bindingList.Keys;
  public IEnumerable<MathBindingBase> Bindings => bindingList.Values;
  public MathInfo FunctionCallParameters { get; private set; }
  public ITypeComparer TypeComparer => typeComparer;
  public DetailBuilder Details { get; set; }

  public void Add(MathBindingBase binding) {
    MathInfo key = VariableFunctions.GetBindingKey(binding.Variable, dataProvider.TypeComparer);
    // A variable with no binding key is silently ignored, and so is a duplicate key.
    if (key != null && !bindingList.ContainsKey(key)) {
      bindingList.Add(key, binding);
      }
    }

  /// <summary>
  /// Terms that are already bound are skipped; the same unbound term given twice is stored twice,
  /// which does not affect the Intersect test below.
  /// </summary>
  internal void AddUnboundVariables(IEnumerable<MathInfo> unbound) {
    foreach (MathInfo unboundTerm in unbound) {
      if (!bindingList.ContainsKey(unboundTerm)) {
        unboundList.Add(unboundTerm);
        }
      }
    }

  /// <summary>
  /// True when any variable that GetExeVariables finds in expr is also in the unbound list.
  /// </summary>
  internal bool ContainsUnboundVariables(MathInfo expr) {
    return VariableFunctions.GetExeVariables(expr, dataProvider.TypeComparer).Intersect(unboundList).Count() > 0;
    }

  /// <summary>
  /// Returns null both when the variable has no binding key and when nothing is bound under that
  /// key.
  /// </summary>
  public MathBindingBase Lookup(MathInfo variable) {
    MathInfo key = VariableFunctions.GetBindingKey(variable, dataProvider.TypeComparer);
    return key == null ? null : !bindingList.TryGetValue(key, out MathBindingBase binding) ? null : binding;
    }

  /// <summary>
  /// Returns whether exprInfo is consistent with patternInfo under the current bindings, recording
  /// a new binding when the variable is not yet bound.
  /// </summary>
  public bool BindVariable(MathInfo patternInfo, MathInfo exprInfo, bool isSimpleVariable) {
    // A bare ? accepts any term and records nothing, so two ? in one pattern may match different
    // terms.
    if (patternInfo.NameID == NamesVariables.Question && patternInfo.ParameterCount == 0) {
      return true; // always matches for arbitrary variable
      }

    if (isSimpleVariable) {
      return buildBinding(patternInfo, exprInfo);
      }
    else {
      bool valid = false;
      // A pattern variable with parameters cannot match a term that has none.
      if (patternInfo.ParameterCount > 0 && exprInfo.ParameterCount == 0) {
        valid = false;
        }
      else {
        // The first time, both heads are rebuilt through ReplaceParameterAndType with their
        // computed function types and the same types list, which starts empty, and the pair is
        // stored as the binding.
        MathBindingBase binding = Lookup(patternInfo);
        if (binding == null) {
          MathInfo exprFunctionType = BuildFunctionType(exprInfo);
          List<MathInfo> types = [];
          MathInfo lhsReplaced = exprInfo.ReplaceParameterAndType(types, exprFunctionType, null);
          MathInfo patternFunctionType = BuildFunctionType(patternInfo);
          binding = new MathBinding(patternInfo.ReplaceParameterAndType(types, patternFunctionType, null), lhsReplaced);
          Add(binding);
          Details?.AddChild(new ExecutionDetailBinding(binding), false);
          valid = true;
          }
        else if (binding.Value.NameID == exprInfo.NameID) {
          valid = true;
          }
        }

      return valid;
      }
    }

  /// <summary>
  /// Same rule as buildBinding, but for a binding built by the caller: a first binding is stored,
  /// and a repeated one is valid only when its value IsSameAs the stored value.
  /// </summary>
  public bool AddBinding(MathBindingBase newBinding) {
    bool valid;
    MathBindingBase existingBinding = Lookup(newBinding.Variable);
    if (existingBinding == null) {
      Add(newBinding);
      Details?.AddChild(new ExecutionDetailBinding(newBinding), false);
      valid = true;
      }
    else {
      valid = existingBinding.Value.IsSameAs(newBinding.Value);
      }
    return valid;
    }

  /// <summary>
  /// For a simple variable: the first occurrence binds it, and every later occurrence must be
  /// IsSameAs the bound value, so in f(x, x) both arguments must be equal.
  /// </summary>
  private bool buildBinding(MathInfo patternInfo, MathInfo exprInfo) {
    bool valid = false;

    MathBindingBase binding = Lookup(patternInfo);
    if (binding == null) {
      binding = new MathBinding(patternInfo, exprInfo);
      Add(binding);
      Details?.AddChild(new ExecutionDetailBinding(binding), false);
      valid = true;
      }
    else {
      valid = binding.Value.IsSameAs(exprInfo);
      }
    return valid;
    }

  /// <summary>
  /// Builds a curried function type from the parameter types and the expression type; for f(a: A,
  /// b: B) with type R, the reversed loop gives TypeTo(B, R) and then TypeTo(A, TypeTo(B, R)).
  /// </summary>
  private static MathInfo BuildFunctionType(MathInfo exprInfo) {
    MathInfo typeInfo = exprInfo.ExpressionType;

    if (!exprInfo.IsMonoid) {
      // Monoid terms keep their plain expression type with no TypeTo wrapping.
      foreach (MathInfo child in exprInfo.Parameters.Reverse()) {
        typeInfo = Predefined.TypeTo.ReplaceParameterAndType([child.ExpressionType, typeInfo], Predefined.TypeType, null);
        }
      }
    return typeInfo;
    }
  }
#endregion

internal class PatternMatcher : IPatternMatcher {
  protected MathInfo condition = null;

  public PatternMatcher(MathInfo condition) {
    this.condition = condition;
    }

  /// <summary>
  /// Yields nothing unless the condition is a two-parameter term whose name is in
  /// context.Builder.MatchObjects and the starting bindings are valid.
  /// </summary>
  public virtual IEnumerable<MathBindingList> MatchList(MathBindingList parentBindings, MathContext context, DetailBuilder details) {
    // if the passed in bindings are valid 
    MathBindingList bindings = parentBindings == null
      ? new MathBindingList(context.DataProvider, context.TypeComparer, details != null)
      : new MathBindingList(parentBindings, true);

    if (condition != null &&
      condition.ParameterCount == 2 &&
      context.Builder.MatchObjects.Contains(condition.NameID)) {
      // Parameters are 1-based: parameter 1 is the expression and parameter 2 is the pattern.
      MathInfo exprInfo = condition.Parameter(1);
      MathInfo patternInfo = condition.Parameter(2);

      if (bindings.Valid) {
        if (exprInfo.IsMonoid) {
          // pattern match on a monoid tends not to work
          // => use flatten
          // eg: 
          // ((a,b,c)).Match(a,b) should match
          exprInfo = exprInfo.Flatten();
          }

        // The condition is added as the current detail item; each yielded list sets its result and
        // returns to the parent, so every added item is closed once per list.
        bindings.Details?.AddChild(new ExecutionDetailCondition(condition), true);

        foreach (MathBindingList listMatched in PatternMatch(patternInfo, exprInfo, bindings, context)) {
          if (listMatched.Details != null) {
            if (listMatched.Valid) {
              listMatched.Details.Current.SetResult(Predefined.LogicTrue);
              }
            else {
              listMatched.Details.Current.SetResult(Predefined.LogicFalse);
              }
            listMatched.Details.ToParent();
            }
          yield return listMatched;
          }
        }
      }
    }

  /// <summary>
  /// Each result is either the bindings object passed in, possibly changed, or a deeper copy;
  /// callers pass a copy they own, because this method can set Valid and add bindings on it.
  /// </summary>
  internal virtual IEnumerable<MathBindingList> PatternMatch(MathInfo patternInfo, MathInfo exprInfo, MathBindingList bindings, MathContext context) {
    // A Num pattern binds nothing; it only passes or fails the value test.
    if (patternInfo.NameID == NamesMath.Num) {
      bool matched = PatternMatchNum(patternInfo, exprInfo);
      if (matched) {
        yield return bindings;
        }
      }
    else if (patternInfo.IsVariable) {
      // A variable with no binding key yields nothing, so it never matches.
      if (VariableFunctions.GetBindingKey(patternInfo, bindings.TypeComparer) != null) {
        bool isSimpleVariable = VariableFunctions.IsSimpleVariable(patternInfo);
        if (bindings.BindVariable(patternInfo, exprInfo, isSimpleVariable)) {
          if (isSimpleVariable) {
            yield return bindings;
            }
          else {
            // A function variable such as f(x) binds its head, then its parameters are matched
            // against the expression's parameters from index 1.
            foreach (MathBindingList bindingList in this.PatternMatchParameters(patternInfo, 1, exprInfo, 1, bindings, context)) {
              yield return bindingList;
              }
            }
          }
        }
      }
    else if (patternInfo.NameID == exprInfo.NameID) {
      if (patternInfo.ParameterCount == 0 && exprInfo.ParameterCount == 0) {
        bool matchedValues = PatternMatchValues(exprInfo, patternInfo);
        if (matchedValues) {
          yield return bindings;
          }
        }
      else {
        // calling the Match function also sets match succeeded accordingly
        bool matchSucceeded = false;
        foreach (MathBindingList bindingList in PatternMatchParameters(patternInfo, 1, exprInfo, 1, bindings, context)) {
          yield return bindingList;
          matchSucceeded = true;
          }

        // Failures are yielded only in detail mode and only when bindings already exist; otherwise
        // a failed branch just produces nothing.
        if (!matchSucceeded && bindings.Details != null && bindings.Keys.Any()) {
          // the parameters did not match, but there were bindings in effect prior
          // for details test
          bindings.Details.AddChild(new ExecutionDetailBindingFailed(patternInfo, exprInfo), false);
          bindings.Valid = false;
          yield return bindings;
          }
        }
      }
    else {
      // the pattern and/or expression have mismatched names
      if (bindings.Details != null) {
        // Mismatched names fail; like the branch above, the failure is yielded only when tracing.
        bindings.Details.AddChild(new ExecutionDetailBindingFailed(patternInfo, exprInfo), false);
        bindings.Valid = false;
        yield return bindings;
        }
      }
    }

  /// <summary>
  /// Matches pattern parameters from patternIndex onward against expression parameters from
  /// exprIndex onward, recursing one pattern parameter at a time; indices are 1-based.
  /// </summary>
  protected virtual IEnumerable<MathBindingList> PatternMatchParameters(MathInfo patternInfo, int patternIndex, MathInfo exprInfo, int exprIndex,
    MathBindingList bindings, MathContext context) {
    // Success only when both indices have run one past their counts at the same time; if the
    // pattern is used up but the expression is not, no branch applies and nothing is yielded.
    if (patternIndex == patternInfo.ParameterCount + 1 && exprIndex == exprInfo.ParameterCount + 1) {
      yield return bindings;
      }
    else if (patternIndex <= patternInfo.ParameterCount) {
      // The pattern parameter's name selects a plain list, an indexed list, a parameter-list
      // binding or a normal one-to-one match.
      MathInfo patternParameter = patternInfo.Parameter(patternIndex);

      if (patternParameter.NameID == NamesVariables.ListVariable && patternParameter.ParameterCount == 1) {
        // named binding list
        MathInfo listVariable = PatternMatcher.GetListVariable(patternParameter, bindings.TypeComparer);
        if (listVariable != null) {

          // Tries every run length i from 0 to the number of expression parameters left; for f(a,
          // b, c) matched by f(list x, c) from index 1, i runs 0 to 3 and only i = 2 lets the
          // final c match.
          for (int i = 0; i <= exprInfo.ParameterCount - exprIndex + 1; i++) {
            MathBindingList bindingListMatched = new MathBindingList(bindings, true);

            if (PatternMatchListVariable(listVariable, exprInfo, exprIndex, i, bindingListMatched)) {
              foreach (MathBindingList bindingList in PatternMatchParameters(patternInfo, patternIndex + 1, exprInfo, exprIndex + i, bindingListMatched, context)) {
                yield return bindingList;
                }
              }
            }
          }
        }
      else if (patternParameter.NameID == NamesVariables.ListVariableIndexed && patternParameter.ParameterCount == 2) {
        // named binding list
        MathInfo listVariable = PatternMatcher.GetListVariable(patternParameter, bindings.TypeComparer);
        if (listVariable != null) {

          // The second parameter of the indexed form receives the run length i, either as a new
          // binding or through an equality test.
          MathInfo indexVariable = patternParameter.Parameter(2);
          for (int i = 0; i <= exprInfo.ParameterCount - exprIndex + 1; i++) {
            MathBindingList bindingListMatched = new MathBindingList(bindings, true);

            if (PatternMatchListVariable(listVariable, exprInfo, exprIndex, i, bindingListMatched) && PatternMatchListVariableIndex(indexVariable, i, bindingListMatched, context)) {
              foreach (MathBindingList bindingList in PatternMatchParameters(patternInfo, patternIndex + 1, exprInfo, exprIndex + i, bindingListMatched, context)) {
                yield return bindingList;
                }
              }
            }
          }
        }
      else if (patternParameter.NameID == NamesVariables.ListVariableParamList && patternParameter.ParameterCount == 1) {
        // named binding list with a list of matching parameters set for the binding
        MathInfo listVariable = PatternMatcher.GetListVariable(patternParameter, bindings.TypeComparer);
        // Same run-length search, but the terms are bound as one value by
        // PatternMatchListVariableParamList.
        if (listVariable != null) {
          for (int i = 0; i <= exprInfo.ParameterCount - exprIndex + 1; i++) {
            MathBindingList bindingListMatched = new MathBindingList(bindings, true);

            if (PatternMatchListVariableParamList(listVariable, exprInfo, exprIndex, i, bindingListMatched)) {
              foreach (MathBindingList bindingList in PatternMatchParameters(patternInfo, patternIndex + 1, exprInfo, exprIndex + i, bindingListMatched, context)) {
                yield return bindingList;
                }
              }
            }
          }
        }
      else {
        // normal case of matching the next parameters
        if (exprIndex <= exprInfo.ParameterCount) {
          MathInfo exprParameter = exprInfo.Parameter(exprIndex);
          // Each alternative gets its own copy so bindings from one sub-match cannot leak into a
          // sibling.
          MathBindingList bindingListMatched = new MathBindingList(bindings, true);

          foreach (MathBindingList bindingListMatchedStep1 in PatternMatch(patternParameter, exprParameter, bindingListMatched, context)) {
            if (bindingListMatchedStep1.Valid) {
              foreach (MathBindingList bindingList in PatternMatchParameters(patternInfo, patternIndex + 1, exprInfo, exprIndex + 1, bindingListMatchedStep1, context)) {
                yield return bindingList;
                }
              }
            else {
              // Invalid results, which appear only through the failure paths, are passed up
              // unchanged instead of being matched further.
              yield return bindingListMatchedStep1;
              }
            }
          }
        else {
          // the expression is at the end, but the pattern is not
          bindings.Details?.AddChild(new ExecutionDetailBindingFailed(patternInfo, exprInfo), false);
          // Unlike the name-mismatch branch, this failure is yielded even without details, so
          // callers must test Valid.
          bindings.Valid = false;
          yield return bindings;
          }
        }
      }
    }

  /// <summary>
  /// A ? list accepts any run without binding; otherwise a deferred binding records the expression,
  /// start index and count, and AddBinding checks it against any earlier binding of the same list.
  /// </summary>
  private static bool PatternMatchListVariable(MathInfo listVariable, MathInfo exprInfo, int exprIndex, int numTerms, MathBindingList bindings) {
    if (listVariable.NameID == NamesVariables.Question && listVariable.ParameterCount == 0) {
      return true;
      }
    // Binding
    MathBindingDeferred binding = new(listVariable, exprInfo, exprIndex, numTerms, bindings.TypeComparer);

    return bindings.AddBinding(binding);
    }

  private static bool PatternMatchListVariableParamList(MathInfo listVariable, MathInfo exprInfo, int exprIndex, int numTerms, MathBindingList bindings) {
    List<MathInfo> exprParameters = [];
    for (int j = exprIndex; j < exprIndex + numTerms; j++) {
      exprParameters.Add(exprInfo.Parameter(j));
      }

    // A run of one term binds that term directly; any other length, including zero, binds a
    // ParameterList holding the terms.
    MathInfo terms = exprParameters.Count == 1 ? exprParameters[0] :
      new MathInfo(NamesCode.ParameterList, exprParameters, null, Predefined.TypeObject, bindings.TypeComparer);
    return bindings.BindVariable(listVariable, terms, VariableFunctions.IsSimpleVariable(listVariable));
    }

  /// <summary>
  /// Binds a plain index variable to the run length; any other index term is checked by evaluating
  /// an Equal term built from it and the length.
  /// </summary>
  private static bool PatternMatchListVariableIndex(MathInfo indexVariable, int numTerms, MathBindingList bindings, MathContext context) {
    MathInfo indexValue = MathCommon.NewNumber(numTerms, context.TypeComparer);
    bool valid = false;
    if (indexVariable.ParameterCount == 0 && indexVariable.IsVariable) {
      if (bindings.BindVariable(indexVariable, indexValue, VariableFunctions.IsSimpleVariable(indexVariable))) {
        valid = true;
        }
      }
    else {
      MathInfo comparison = new MathInfo(NamesLogic.Equal, [.. MathCommon.GetParameters(indexVariable, indexValue)], null, Predefined.TypeBool, context.TypeComparer);
      if (PatternMatcherBool.ProcessBooleanTerm(comparison, bindings, context.TypeComparer)) {
        valid = true;
        }
      }
    return valid;
    }

  /// <summary>
  /// A pattern with a Value must have the same value; without one it is compared by Text property.
  /// </summary>
  private static bool PatternMatchValues(MathInfo expr, MathInfo pattern) {
    bool patternMatchSucceeded = true;
    if (pattern.Value != null) {
      patternMatchSucceeded = pattern.SameValue(expr.Value);
      }
    else {
      TextProperty patternProp = (TextProperty)pattern.GetProperty(PropertyType.Text);
      TextProperty exprProp = (TextProperty)expr.GetProperty(PropertyType.Text);
      if (patternProp != null && exprProp != null) {
        // bool: check if both have text to compare. 
        patternMatchSucceeded = patternProp.Text == exprProp.Text;
        }
      else if (patternProp != null) {
        // Pattern text against an expression with no text fails; a pattern with no value and no
        // text passes this step.
        patternMatchSucceeded = false;
        }
      }

    if (patternMatchSucceeded) {
      patternMatchSucceeded = PatternMatchMathProperties(expr, pattern);
      }
    return patternMatchSucceeded;
    }

  /// <summary>
  /// Both terms must carry the same number of MathInfo properties, and each pattern property's
  /// expression must be found in the expression's set.
  /// </summary>
  private static bool PatternMatchMathProperties(MathInfo expr, MathInfo pattern) {
    int patternCount = expr.GetProperties(PropertyType.MathInfo).Count();
    if (patternCount != pattern.GetProperties(PropertyType.MathInfo).Count()) {
      return false;
      }
    if (patternCount > 0) {
      // Membership uses the hash and equality of MathInfo.
      HashSet<MathInfo> exprProps = new(expr.GetProperties(PropertyType.MathInfo).Cast<MathInfoProperty>().Select(p => p.Expression));
      foreach (IProperty property in pattern.GetProperties(PropertyType.MathInfo)) {
        MathInfoProperty prop = property as MathInfoProperty;
        if (prop != null && !exprProps.Contains(prop.Expression)) {
          return false;
          }
        }
      }
    return true;
    }

  /// <summary>
  /// Num patterns must have no parameters; a pattern with no Value matches any Num, while one with
  /// a Value needs SameValue.
  /// </summary>
  protected static bool PatternMatchNum(MathInfo pattern, MathInfo expr) {
    if (pattern.ParameterCount > 0) {
      throw new SymException("Invalid use of \"Num\" - parameter count must be zero");
      }

    if (expr.NameID == NamesMath.Num) {
      if (expr.ParameterCount > 0) {
        throw new SymException("Invalid use of \"Num\" - parameter count must be zero");
        }
      else {
        return pattern.Value == null || pattern.SameValue(expr.Value);
        }
      }
    else {
      return false;
      }
    }

  /// <summary>
  /// Returns the first parameter, the list head, or null when it has no binding key, which makes
  /// the caller skip that list pattern.
  /// </summary>
  protected static MathInfo GetListVariable(MathInfo param, ITypeComparer typeComparer) {
    // all the list operations have one parameter that is the head of the list
    MathInfo head = param.Parameter(1); // head of list
    if (VariableFunctions.GetBindingKey(head, typeComparer) == null) {
      // not a bindable symbol
      return null;
      }

    return head;
    }
  }

/// <summary>
/// Matches the call parameters stored on the parent bindings against this condition by turning it
/// into a Match term.
/// </summary>
internal class PatternMatcherParameters : IPatternMatcher {
  private readonly MathInfo condition;

  public PatternMatcherParameters(MathInfo condition) {
    this.condition = condition;
    }

  /// <summary>
  /// Without parent bindings or FunctionCallParameters, nothing is yielded.
  /// </summary>
  public IEnumerable<MathBindingList> MatchList(MathBindingList parentBindings, MathContext context, DetailBuilder details) {
    // if the passed in bindings are valid 
    if (parentBindings != null && parentBindings.FunctionCallParameters is not null) {
      MathInfo match = ConvertMatchObject(condition, parentBindings.FunctionCallParameters, context.TypeComparer);
      if (match.NameID != NamesCode.Match) {
        throw new System.NotSupportedException();
        }
      PatternMatcher p = new(match);
      foreach (MathBindingList lst in p.MatchList(parentBindings, context, details)) {
        yield return lst;
        }
      }
    }

  /// <summary>
  /// The call parameters become parameter 1, the expression, and the condition term becomes
  /// parameter 2, the pattern, which is the order PatternMatcher.MatchList reads.
  /// </summary>
  protected static MathInfo ConvertMatchObject(MathInfo conditionInfo, MathInfo matchExpr, ITypeComparer typeComparer) {
    if (conditionInfo.NameID == NamesCode.MatchParameters) {
      return new(NamesCode.Match, [.. MathCommon.GetParameters(matchExpr, conditionInfo)], null, Predefined.TypePatternMatch, typeComparer);
      }
    throw new System.NotSupportedException();
    }
  }

/// <summary>
/// Handles boolean conditions: a condition of the null type yields a failed list, a plain boolean
/// is evaluated against a copy of the bindings, and anything else goes to the matcher built for it.
/// </summary>
internal class PatternMatcherBool : IPatternMatcher {
  private readonly MathInfo condition;

  public PatternMatcherBool(MathInfo condition) {
    this.condition = condition;
    }

  public IEnumerable<MathBindingList> MatchList(MathBindingList parentBindings, MathContext context, DetailBuilder details) {
    MathInfo bool1 = this.condition;
    if (bool1 != null) {
      // A null-typed condition always yields exactly one list, with Valid = false and the
      // condition stored in Exception.
      if (bool1.ExpressionType.IsSameAs(Predefined.TypeNull)) {
        MathBindingList bindingsFailed = parentBindings == null ? new MathBindingList(context.DataProvider, context.TypeComparer, details != null) : new MathBindingList(parentBindings, true);
        bindingsFailed.Valid = false;
        bindingsFailed.Exception = bool1;
        yield return bindingsFailed;
        }
      else {
        // When BuildMatcher returns another kind of matcher, that matcher receives parentBindings
        // directly and makes its own copies.
        IPatternMatcher matcher = MathCommon.BuildMatcher(bool1);
        if (matcher is PatternMatcherBool) {
          MathBindingList bindingsToCheck = parentBindings == null ? new MathBindingList(context.DataProvider, context.TypeComparer, details != null) : new MathBindingList(parentBindings, true);
          if (ProcessBooleanTerm(bool1, bindingsToCheck, context.TypeComparer)) {
            yield return bindingsToCheck;
            }
          else if (bindingsToCheck.Details != null) { // failed case only
            // A false condition is yielded only in detail mode, so the trace can show it.
            bindingsToCheck.Valid = false;
            yield return bindingsToCheck;
            }
          }
        else {
          // the match boolean is something more complex
          foreach (MathBindingList lst in matcher.MatchList(parentBindings, context, details)) {
            yield return lst;
            }
          }
        }
      }
    }

  /// <summary>
  /// True and False literals are decided without evaluation; any other term is evaluated and counts
  /// only if the result is a True literal with no parameters, and a null term counts as false.
  /// </summary>
  public static bool ProcessBooleanTerm(MathInfo conditionTerm, MathBindingList bindings, ITypeComparer typeComparer) {
    bool conditionValid = false;
    try {
      bindings.Details?.AddChild(new ExecutionDetailCondition(conditionTerm), true);
      if (conditionTerm != null) {
        if (conditionTerm.NameID == NamesLogic.True && conditionTerm.ParameterCount == 0) {
          conditionValid = true;
          }
        else if (conditionTerm.NameID == NamesLogic.False && conditionTerm.ParameterCount == 0) {
          conditionValid = false;
          }
        else {
          MathInfo evaluation = Evaluator.Evaluate(conditionTerm, typeComparer);
          conditionValid = evaluation != null && evaluation.NameID == NamesLogic.True && evaluation.ParameterCount == 0;
          }
        }
      }
    finally {
      // Runs even if evaluation throws, so the detail item added above is always given a result
      // and closed before the exception propagates.
      if (bindings.Details != null) {
        if (conditionValid) {
          bindings.Details.Current.SetResult(Predefined.LogicTrue);
          }
        else {
          bindings.Details.Current.SetResult(Predefined.LogicFalse);
          }
        bindings.Details.ToParent();
        }
      }
    return conditionValid;
    }
  }

/// <summary>
/// Matches a pattern against each element of a collection in turn, yielding every match of every
/// element in order; the subclasses decide what term each element is matched as.
/// </summary>
internal abstract class PatternMatcherInBase : IPatternMatcher {
  protected MathInfo condition;

  protected abstract MathInfo MatchParamIn(MathInfo pattern, MathInfo nxtParam, int index, MathContext context);

  public PatternMatcherInBase(MathInfo condition) {
    this.condition = condition;
    }

  public IEnumerable<MathBindingList> MatchList(MathBindingList parentBindings, MathContext context, DetailBuilder details) {
    if (condition != null) {
      // Here parameter 1 is the pattern and parameter 2 the collection.
      MathInfo exprInfo = condition.Parameter(2);
      MathInfo patternInfo = condition.Parameter(1);

      // A three-parameter Range gives first, second and last values; the step is second minus
      // first.
      if (exprInfo.NameID == NamesCode.Range && exprInfo.ParameterCount == 3) {
        MathInfo number1 = exprInfo.Parameter(1);
        MathInfo number2 = exprInfo.Parameter(2);
        MathInfo number3 = exprInfo.Parameter(3);

        if (number1 != null && number2 != null && number3 != null) {
          double first = number1.Value.Value;
          double second = number2.Value.Value;
          double last = number3.Value.Value;
          double increment = second - first;
          // Runs only when the step is nonzero and last lies past first in the step's direction;
          // Range(1, 3, 9) steps by 2 through 1, 3, 5, 7, 9 with indices 0 to 4, while a Range
          // whose last equals its first yields nothing.
          if (increment != 0 && (last - first) / increment > 0) {
            int index = 0;
            while (increment > 0 ? first <= last : first >= last) {
              PatternMatcher matcher = new(MatchParamIn(patternInfo, MathCommon.NewNumber(first, context.TypeComparer), index++, context));
              foreach (MathBindingList m in matcher.MatchList(parentBindings, context, details)) {
                yield return m;
                }

              first += increment;
              }
            }
          }
        }
      else {
        // Otherwise each parameter of the collection is one element, with a 0-based index.
        for (int i = 0; i < exprInfo.ParameterCount; i++) {
          MathInfo nxtParam = exprInfo.Parameter(i + 1);
          PatternMatcher matcher = new(MatchParamIn(patternInfo, nxtParam, i, context));
          foreach (MathBindingList m in matcher.MatchList(parentBindings, context, details)) {
            yield return m;
            }
          }
        }
      }
    }
  }

internal class PatternMatcherIn : PatternMatcherInBase {
  public PatternMatcherIn(MathInfo condition) : base(condition) { }

  /// <summary>
  /// Matches the element itself, as the expression, against the pattern.
  /// </summary>
  protected override MathInfo MatchParamIn(MathInfo pattern, MathInfo nxtParam, int index, MathContext context) {
    return new MathInfo(NamesCode.Match, [.. MathCommon.GetParameters(nxtParam, pattern)], null,
      Predefined.TypePatternMatch, context.TypeComparer);
    }
  }

internal class PatternMatcherInIndexed : PatternMatcherInBase {
  public PatternMatcherInIndexed(MathInfo condition) : base(condition) { }

  /// <summary>
  /// Matches a Set of the element and its 0-based index, so the pattern can bind both; the second
  /// element of a list is matched as Set(element, 1).
  /// </summary>
  protected override MathInfo MatchParamIn(MathInfo pattern, MathInfo nxtParam, int index, MathContext context) {
    MathInfo mathIndex = MathCommon.NewNumber(index, context.TypeComparer);
    MathInfo set = new(NamesCore.Set, [.. MathCommon.GetParameters(nxtParam, mathIndex)], null,
      Predefined.TypeObject, context.TypeComparer);
    return new MathInfo(NamesCode.Match, [.. MathCommon.GetParameters(set, pattern)], null,
      Predefined.TypePatternMatch, context.TypeComparer);
    }
  }
