using System;
using System.Linq;
using System.Collections.Generic;
using System.Diagnostics;

namespace Zenlavik.Engine {
    /// <summary>
    /// This is the base for a variable-to-value binding. The variable is fixed at construction; the
    /// subclass supplies the value, possibly computing it only when first read.
    /// </summary>
    public abstract class MathBindingBase {
        /// <summary>
        /// Gets the expression associated with the variable in the bindings list.
        /// </summary>
        public abstract MathInfo Value {
            get;
        }

        /// <summary>
        /// MathBindingList's copy constructor clones every binding through this, so each list holds
        /// its own binding objects.
        /// </summary>
        public abstract MathBindingBase CloneMe();

        public MathInfo Variable {
            get;
        }

        public MathBindingBase(MathInfo variable) {
            Variable = variable;
        }

        /// <summary>
        /// This builds Equal{variable, value}. A null value becomes NamesCore.None, so the
        /// expression always has two operands.
        /// </summary>
        public MathOnlyObj BuildEqualityExpression() {
            MathOnlyObj variable = new MathOnlyObj(Variable);
            // Reading Value here forces a deferred binding to build its value.
            MathOnlyObj value = (Value != null) ? new MathOnlyObj(Value) : new MathOnlyObj(NamesCore.None);

            return new MathOnlyObj(NamesLogic.Equal) { variable, value };
        }
    }

    /// <summary>
    /// Maintains a binding between a variable and an expression.
    /// Custom version of a dictionary.
    /// </summary>
    public class MathBinding : MathBindingBase {
        private readonly MathInfo value;

        public override MathInfo Value => value;

        public MathBinding(MathInfo variable, MathInfo value) : base(variable) {
            this.value = value;
        }

        public MathBinding(MathBinding binding) : base(binding.Variable) {
            value = binding.Value;
        }

        public override MathBindingBase CloneMe() {
            return new MathBinding(this);
        }

        public override string ToString() {
            if (Value == null)
                return "MathBinding : " + MathCommon.NameList.GetName(Variable.NameID) + " = (null)";
            return "MathBinding : " + MathCommon.NameList.GetName(Variable.NameID) + " = " + Value.ToString();
        }
    }

    /// <summary>
    /// Maintains a binding between a variable and an expression.
    /// Custom version of a dictionary.
    /// </summary>
    public class MathBindingDeferred : MathBindingBase {
        /// <summary>
        /// This holds a slice of exprInfo's parameters and builds the bound value only on the first
        /// read of Value.
        /// </summary>
        private readonly MathInfo exprInfo;
        private readonly int exprIndex;
        private readonly int numTerms;
        private readonly ITypeComparer typeComparer;
        private MathInfo value;

        /// <summary>
        /// A null build result is not kept, so the build is repeated on the next read.
        /// </summary>
        public override MathInfo Value {
            get {
                if (value == null)
                    BuildValue();
                return this.value;
            }
        }

        public MathBindingDeferred(MathInfo variable, MathInfo exprInfo, int exprIndex, int numTerms, ITypeComparer typeComparer) : base(variable) {
            this.exprInfo = exprInfo;
            this.exprIndex = exprIndex;
            this.numTerms = numTerms;
            this.typeComparer = typeComparer;
        }

        /// <summary>
        /// The cached value is copied too. A clone taken after the first read does not rebuild; a
        /// clone taken earlier builds on its own.
        /// </summary>
        public MathBindingDeferred(MathBindingDeferred binding) : base(binding.Variable) {
            exprInfo = binding.exprInfo;
            exprIndex = binding.exprIndex;
            numTerms = binding.numTerms;
            typeComparer = binding.typeComparer;
            value = binding.value;
        }

        public override MathBindingBase CloneMe() {
            return new MathBindingDeferred(this);
        }

        private void BuildValue() {
            // Create a list of the raw bound items
            List<MathInfo> bindingParam = new List<MathInfo>();

            // The slice covers parameters exprIndex to exprIndex + numTerms - 1. For example,
            // exprIndex 2 and numTerms 3 give parameters 2, 3 and 4, and numTerms 0 gives an empty
            // list.
            for (int i = exprIndex; i < exprIndex + numTerms; ++i)
                bindingParam.Add(exprInfo.Parameter(i));

            // For a monoid, the slice is rewrapped with the same operator. Otherwise it becomes a
            // ParameterList.
            value = (exprInfo.IsMonoid) ? BuildVariableListValue(bindingParam) : BuildParameterListValue(bindingParam);
        }

        private MathInfo BuildVariableListValue(List<MathInfo> bindingParam) {
            MathInfo bindingValue;

            // A single term is bound as itself rather than wrapped in the operator.
            if (bindingParam.Count == 1)
                bindingValue = bindingParam[0];
            else
                bindingValue = exprInfo.Replace(bindingParam);

            return bindingValue;
        }

        private MathInfo BuildParameterListValue(List<MathInfo> bindingParam) {
            if (bindingParam.Count == 1)
                return bindingParam[0];
            // Two or more terms, or none, are wrapped in a ParameterList typed as Object.
            return new MathInfo(NamesCode.ParameterList, bindingParam, null, Predefined.TypeObject, typeComparer);
        }

        public override string ToString() {
            string nm = MathCommon.NameList.GetName(Variable.NameID);
            // This reads the field, not Value, so printing never triggers the deferred build.
            if (value == null)
                return "MathBindingDeferred : " + nm + " = (deferred)";
            return "MathBindingDeferred : " + nm + " = " + value.ToString();
        }
    }

    /// <summary>
    /// This maps binding keys to bindings and records variables known to be unbound. When
    /// requested, it also records each new binding as an execution detail.
    /// </summary>
    public class MathBindingList {
        private readonly List<MathInfo> unboundList;
        private readonly IObjectDataProvider dataProvider;
        private readonly ITypeComparer typeComparer;
        /// <summary>
        /// Keys come from VariableFunctions.GetBindingKey, so lookups rely on MathInfo's own
        /// hashing and equality.
        /// </summary>
        private readonly Dictionary<MathInfo, MathBindingBase> bindingList;

        public MathInfo Exception;

        public System.Collections.Generic.IEnumerable<MathInfo> Keys => bindingList.Keys;

        public System.Collections.Generic.IEnumerable<MathBindingBase> Bindings => bindingList.Values;

        public MathInfo FunctionCallParameters { get; private set; }

        public ITypeComparer TypeComparer {
            get {
                return typeComparer;
            }
        }

        public DetailBuilder Details {
            get;
            set;
        }

        /// <summary>
        /// Identifies if the set of bindings are valid.
        /// </summary>
        public bool Valid = true;

        public MathBindingList(MathInfo functionCallParameters, IObjectDataProvider dataProvider, ITypeComparer typeComparer, bool buildDetails) {
            this.dataProvider = dataProvider;
            this.typeComparer = typeComparer;
            FunctionCallParameters = functionCallParameters;
            bindingList = new Dictionary<MathInfo, MathBindingBase>();
            unboundList = new List<MathInfo>();
            // Details stays null unless buildDetails is set, so every use of it goes through ?.
            Details = (buildDetails) ? new DetailBuilder(new ExecutionDetailBindingList(this)) : null;
        }

        public MathBindingList(IObjectDataProvider dataProvider, ITypeComparer typeComparer, bool buildDetails) {
            this.dataProvider = dataProvider;
            this.typeComparer = typeComparer;
            FunctionCallParameters = null;   //By default there are no special function parameters
            bindingList = new Dictionary<MathInfo, MathBindingBase>();
            unboundList = new List<MathInfo>();
            Details = (buildDetails) ? new DetailBuilder(new ExecutionDetailBindingList(this)) : null;
        }

        public MathBindingList(MathBindingList bindings, bool copyDetails) {
            dataProvider = bindings.dataProvider;
            typeComparer = bindings.typeComparer;
            FunctionCallParameters = bindings.FunctionCallParameters;
            Valid = bindings.Valid;

            // Clone the details
            if (bindings.Details != null) {
                Details = new DetailBuilder(new ExecutionDetailBindingList(this));

                if (copyDetails) {
                    // The current detail is added as a clone; the other children are added as they
                    // are, shared with the source list's details.
                    foreach (IDetailDisplay childParent in bindings.Details.Root.Items) {
                        if (childParent == bindings.Details.Current) // We don't need to add a clone of the current detail as a child to itself (it would be circular)
                            Details.AddChild(childParent.CloneMe(), true);
                        else
                            Details.AddChild(childParent, false);
                    }
                }
            }
            else
                Details = null;

            // Clone the bindings
            bindingList = new Dictionary<MathInfo, MathBindingBase>();

            // Each binding is cloned, so a deferred value built later in one list is not seen by
            // the other.
            foreach (var entry in bindings.bindingList) {
                MathBindingBase binding = entry.Value.CloneMe();
                bindingList.Add(entry.Key, binding);
            }

            // The unbound list is copied into a new list; the MathInfo items themselves are
            // shared.
            unboundList = new List<MathInfo>(bindings.unboundList);
        }

        /// <summary>
        /// Adds a new variable and expression to the bindings.
        /// Variables must be unique in the expression.
        /// </summary>
        /// <param name="binding"></param>
        public void Add(MathBindingBase binding) {
            // The key is built with the data provider's comparer, not the typeComparer field. A
            // null key or an existing key is silently ignored, so the first binding for a key
            // wins.
            MathInfo key = VariableFunctions.GetBindingKey(binding.Variable, dataProvider.TypeComparer);
            if (key != null) {
                if (!bindingList.ContainsKey(key)) {
                    bindingList.Add(key, binding);
                }
            }
        }

        /// <summary>
        /// A variable is skipped only if it is already bound; repeated variables may be added more
        /// than once.
        /// </summary>
        internal void AddUnboundVariables(IEnumerable<MathInfo> unbound) {
            foreach (MathInfo var in unbound) {
                if (!bindingList.ContainsKey(var)) {
                    unboundList.Add(var);
                }
            }
        }
        internal bool ContainsUnboundVariables(MathInfo expr) {
            var exprVars = VariableFunctions.GetExeVariables(expr, dataProvider.TypeComparer);
            // Intersect uses the default equality of MathInfo. One shared variable is enough to
            // return true.
            var matches = exprVars.Intersect(unboundList).Count();

            return matches > 0;
        }

        /// <summary>
        /// Finds a binding that matches the passed in variable.
        /// Doesn't match if the variable has parameters.
        /// </summary>
        /// <param name="variable"></param>
        /// <returns></returns>
        public MathBindingBase Lookup(MathInfo variable) {
            // A variable with no binding key never matches.
            MathInfo key = VariableFunctions.GetBindingKey(variable, dataProvider.TypeComparer);
            if (key == null || !bindingList.ContainsKey(key)) {
                return null;
            }
            return bindingList[key];
        }

        /// <summary>
        /// If pattern exprssion matches the one in the binding; the binding needn't be modfied.
        /// If the pattern is not bound, the provided expressions type is added to the binding list.
        /// </summary>
        /// <param name="patternInfo"></param>
        /// <param name="exprInfo"></param>
        /// <returns></returns>
        public bool BindVariable(MathInfo patternInfo, MathInfo exprInfo, bool isSimpleVariable) {
            // If the pattern is a wild card, it will not be part of a binding where the exprInfo is a redex,
            // since when substituting the body into the pattern, the wild card will be unified with the
            // exprInfo, and the result will be index{Redex(...), i} = Index{Redex(...),i}
            if (patternInfo.NameID == NamesVariables.Question && patternInfo.ParameterCount == 0)
                return true;
            if (isSimpleVariable) {
                return BuildBinding(patternInfo, exprInfo);
            }
            else {
                bool patternFound = false;

                // Can't match a functional variable unless it has the same number of parameters
                if (patternInfo.ParameterCount > 0 && exprInfo.ParameterCount == 0) {
                }
                else {
                    MathBindingBase binding = Lookup(patternInfo);

                    // If we don't have a binding found for this variable, we will add one now.
                    if (binding == null) {
                        // Build the type for the expression; it is a function and we want the expression to match the type of the pattern
                        MathInfo exprType = BuildFunctionType(exprInfo);

                        // Collects the variables.
                        List<MathInfo> exprVarList = new List<MathInfo>();

                        // Replaces the parameters with a variable
                        MathInfo reducedExpr = exprInfo.ReplaceParameterAndType(exprVarList, exprType, null);

                        // Binds the variables to a parameter of the expression. This has already been reduced to lambda
                        // passed to it the pattern.
                        MathInfo variableType = BuildFunctionType(patternInfo);
                        // The pattern and the expression have their parameters replaced using the
                        // same exprVarList, so the bound variable and the value share those
                        // replacement variables.
                        binding = new MathBinding(patternInfo.ReplaceParameterAndType(exprVarList, variableType, null), reducedExpr);
                        Add(binding);
                        Details?.AddChild(new ExecutionDetailBinding(binding), false);
                        patternFound = true;
                    }
                    else {
                        MathInfo value = binding.Value;
                        Debug.Assert(value != null);
                        // An existing functional binding is accepted when its head name matches.
                        // The parameters are not compared.
                        if (value.NameID == exprInfo.NameID)
                            patternFound = true;
                    }
                }
                return patternFound;
            }
        }

        public bool AddBinding(MathBindingBase newBinding) {
            bool bound;
            MathBindingBase binding = Lookup(newBinding.Variable);
            if (binding == null) {
                Add(newBinding);
                Details?.AddChild(new ExecutionDetailBinding(newBinding), false);
                bound = true;
            }
            else {
                // The new binding is only compared against the existing one, never stored. Both
                // values may be deferred and get built here.
                bound = binding.Value.IsSameAs(newBinding.Value);
            }

            return bound;
        }

        private bool BuildBinding(MathInfo patternInfo, MathInfo exprInfo) {
            // If we don't have a binding found for this variable, we will add one now.
            bool bound;
            MathBindingBase binding = Lookup(patternInfo);
            if (binding == null) {
                binding = new MathBinding(patternInfo, exprInfo);
                Add(binding);
                Details?.AddChild(new ExecutionDetailBinding(binding), false);
                bound = true;
            }
            else {
                MathInfo value = binding.Value;
                Debug.Assert(value != null);
                // A repeated simple variable must be bound to an expression equal to the first
                // one.
                bound = value.IsSameAs(exprInfo);
            }

            return bound;
        }

        /// <summary>
        /// For a non-monoid, the parameter types are folded from the last one into nested To types.
        /// For example, parameter types A and B with result R give To{A, To{B, R}}.
        /// </summary>
        private MathInfo BuildFunctionType(MathInfo exprInfo) {
            MathInfo exprType = exprInfo.ExpressionType;

            if (!exprInfo.IsMonoid) {
                // For the resulting type of the expression we always build a lambda with a single type.
                foreach (MathInfo test in exprInfo.Parameters.Reverse()) {
                    exprType = Predefined.TypeTo.ReplaceParameterAndType(new List<MathInfo> { test.ExpressionType, exprType }, Predefined.TypeType, null);
                }
            }
            return exprType;
        }
    }
}
