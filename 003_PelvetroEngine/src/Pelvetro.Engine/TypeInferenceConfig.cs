
/*
 * Holds the settings and running state for one type inference: the required result type, the stage
 * at which work may stop, step limits and an optional wall-clock timeout. The solver polls Done
 * and Step while it works. TypeNLookup runs after solving. It gives each distinct List expression
 * found in the solved types a numbered type name and attaches to that name the Equal propositions
 * describing its members. It then rewrites the solution's types and expected error types to use
 * those names.
 */
namespace Pelvetro.Engine
{
    /// <summary>
    /// Controls type inferencing
    /// </summary>
    public class TypeInferenceConfig
    {
        /// <summary>
        /// Stays null until SetTimeout is called, so the Timeout property and Done report no time
        /// limit until then.
        /// </summary>
        private SymTimeout? timeout;

        /// <summary>
        /// Configuration for Limits in type inferencing
        /// </summary>
        public TypeInferencerLimits Limits = new ();

        /// <summary>
        /// If true inferencing hit time limit.
        /// </summary>
        public bool Timeout => timeout != null && timeout.Timeout;

        /// <summary>
        /// Required type for inferencing
        /// </summary>
        public MathInfo RequiredType { get; } = Predefined.TypeObject;

        /// <summary>
        /// Last processing performed during type inferencing
        /// </summary>
        public TypeInferenceProcessing LastProcessing { get; }

        /// <summary>
        /// Empty constructor for TypeInferenceConfig
        /// </summary>
        public TypeInferenceConfig()
        {
        }

        /// <summary>
        /// Duplication constructor for TypeInferenceConfig
        /// </summary>
        /// <param name="originalConfig">The duplicate</param>
        public TypeInferenceConfig(TypeInferenceConfig originalConfig)
        {
            // Copies only LastProcessing and RequiredType; the copy gets a fresh Limits instance
            // and no running timeout.
            LastProcessing = originalConfig.LastProcessing;
            RequiredType   = originalConfig.RequiredType;
        }

        /// <summary>
        /// Constructor that sets requiredType and processing.
        /// </summary>
        /// <param name="requiredType">The type of all expression</param>
        /// <param name="processing">The desired level of processing</param>
        public TypeInferenceConfig(MathInfo requiredType, TypeInferenceProcessing processing = TypeInferenceProcessing.All)
        {
            // A null required type keeps the default Predefined.TypeObject rather than clearing
            // it.
            if (requiredType != null)
            {
                RequiredType = requiredType;
            }

            LastProcessing = processing;
        }

        /// <summary>
        /// Set the limit on time used for type inferencing
        /// </summary>
        public void SetTimeout()
        {
            // Passes the current Limits.Timeout into a new SymTimeout and replaces any earlier
            // one, so a changed limit applies only after the next call here.
            timeout = new SymTimeout(Limits.Timeout);
        }

        /// <summary>
        /// Clear the time limit on type inferencing
        /// </summary>
        public void ClearTimeout()
        {
            // Stops the running timer before dropping it; with no timer set, only the null
            // assignment takes effect.
            timeout?.Stop();
            timeout = null;
        }

        #region Internal

        /// <summary>
        /// True once the timer has expired or Limits reports that a limit was hit.
        /// </summary>
        internal bool Done()
        {
            if (timeout != null && timeout.Timeout)
            {
                return true;
            }

            return Limits.HitLimit;
        }

        internal bool Done(TypeInferenceProcessing whichProcessing)
        {
            // A negative DoneStepIndex lets the run end as soon as the configured last stage is
            // reached; other stages still fall through to the timeout and limit checks.
            if ((Limits.DoneStepIndex < 0) && (whichProcessing == LastProcessing))
            {
                return true;
            }

            if (Done())
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Advances the step counter that HitLimit and CurrentStepIndex are measured against.
        /// </summary>
        internal void Step()
        {
            Limits.Step();
        }

        #endregion 
        #region Object override methods

        /// <summary>
        /// Override for ToString
        /// </summary>
        /// <returns>String form of this instance</returns>
        public override string ToString()
        {
            return $"TypeInferencerConfig - ({Limits.CurrentStepIndex})";
        }

        #endregion 
    }

    #region TypeNLookup

    internal static class TypeNLookup
    {
        #region ConvertToTypeNVariables

        /// <summary>
        /// Runs in three passes: collect List subexpressions from every non-null result type, build
        /// the property-bearing names, then rewrite typeSolution in place. The returned lookup maps
        /// each original List expression to its decorated name.
        /// </summary>
        internal static Dictionary<MathInfo, MathInfo> ConvertToTypeNVariables(
            Dictionary<int, TypeResult> typeSolution, TypeVariableProvider variableProvider, ITypeComparer typeComparer)
        {
            Dictionary<MathInfo, MathInfo> typeNLookup = new ();

            foreach (var value in typeSolution.Values)
            {
                if (value.Type != null)
                {
                    ProcessExpr(value.Type, typeNLookup, variableProvider, typeComparer);
                }
            }

            // Must run after collection is complete, because member lists are rewritten using the
            // names of nested lists.
            typeNLookup = AddPropertiesToTypeNVariables(typeNLookup, typeComparer);
            Apply(typeSolution, typeNLookup);

            return typeNLookup;
        }

        /// <summary>
        /// Builds one Equal(name, Set(members)) proposition per type name, keyed by the name's
        /// NameID. Each name then receives, as InstanceList properties, the proposition for itself
        /// and for every name its definition reaches.
        /// </summary>
        private static Dictionary<MathInfo, MathInfo> AddPropertiesToTypeNVariables(
            Dictionary<MathInfo, MathInfo> typeNLookup, ITypeComparer typeComparer)
        {
            Dictionary<int, MathInfo> typeNProperties = new ();
            foreach( var typeN in typeNLookup.Keys )
            {
                MathInfo typeNName = typeNLookup[typeN];
                var     parameters = GetTypeNParameters(typeN, typeNLookup);
                // Members have nested Lists already replaced by their names and are ordered by
                // TypeFunctions.OrderedTypes, so the Set is written only in terms of type names.
                MathInfo list      = new (NamesCore.Set, TypeFunctions.OrderedTypes(parameters), null, typeN.ExpressionType, typeComparer);
                MathInfo typeProp  = new (NamesLogic.Equal, MathCommon.GetParameters(typeNName, list, null, null, null), null, Predefined.TypeBool, typeComparer);
                typeNProperties.Add(typeNName.NameID, typeProp);
            }

            Dictionary<MathInfo, MathInfo> resultLookup = new Dictionary<MathInfo, MathInfo>();
            foreach( var typeN in typeNLookup.Keys )
            {
                MathInfo typeNName = typeNLookup[typeN];
                HashSet<int> result = new ();
                GetTypeProperties(typeNName, typeNProperties, result);
                foreach( var name in result )
                {
                    MathInfo propN = typeNProperties[name];
                    MathInfo p     = new (NamesCore.InstanceList, MathCommon.GetParameters(propN, null, null, null, null), null, Predefined.TypeProperty, typeComparer);
                    // Add returns a new expression, so the name is reassigned once for each
                    // collected property.
                    typeNName      = typeNName.Add(new MathInfoProperty(p));
                }

                resultLookup.Add(typeN, typeNName);
            }

            return resultLookup;
        }

        /// <summary>
        /// The result set also serves as the visited set, so a name is expanded only once even when
        /// definitions refer to each other. For T1 = Set(T2, Int), visiting T1 adds T1, then walks
        /// the Set and its T2 parameter, which adds T2.
        /// </summary>
        private static void GetTypeProperties(MathInfo expr, Dictionary<int, MathInfo> typeNProperties, HashSet<int> result)
        {
            if (typeNProperties.ContainsKey(expr.NameID) && !result.Contains(expr.NameID))
            {
                result.Add(expr.NameID);
                MathInfo info = typeNProperties[expr.NameID];
                // Follows only the second operand, the member Set, of a two-operand Equal
                // proposition.
                if (info.NameID == NamesLogic.Equal && (info.ParameterCount == 2))
                {
                    GetTypeProperties(info.Parameter(2), typeNProperties, result);
                }
            }

            foreach( var param in expr.Parameters )
            {
                GetTypeProperties(param, typeNProperties, result);
            }
        }

        /// <summary>
        /// Walks the expression depth first. An unseen List has its parameters registered before
        /// itself, so nested lists get names before the enclosing one. A List equal to an existing
        /// key keeps its first name.
        /// </summary>
        private static void ProcessExpr(MathInfo setting, Dictionary<MathInfo, MathInfo> typeNLookup, TypeVariableProvider variableProvider, ITypeComparer typeComparer)
        {
            if (setting.NameID == NamesCode.List && !typeNLookup.ContainsKey(setting))
            {
                foreach( var param in setting.Parameters )
                {
                    ProcessExpr(param, typeNLookup, variableProvider, typeComparer);
                }

                BuildTypeNVar(setting, typeNLookup, variableProvider);
            }
            else if( setting.ParameterCount > 0 )
            {
                foreach (var param in setting.Parameters)
                {
                    ProcessExpr(param, typeNLookup, variableProvider, typeComparer);
                }
            }
        }

        private static void BuildTypeNVar(MathInfo setting, Dictionary<MathInfo, MathInfo> typeNLookup, TypeVariableProvider variableProvider)
        {
            MathInfo info = variableProvider.NextNumberedTypeName();
            typeNLookup.Add(setting, info);
        }

        private static IEnumerable<MathInfo> GetTypeNParameters(MathInfo setting, Dictionary<MathInfo, MathInfo> typeNLookup)
        {
            foreach (var param in setting.Parameters)
            {
                yield return ApplyToExpr(param, typeNLookup);
            }
        }

        /// <summary>
        /// An expression matching a lookup key is replaced whole by its name. Any other expression
        /// with parameters is rebuilt from rewritten parameters, keeping its ExpressionType. Leaves
        /// are returned as they are.
        /// </summary>
        private static MathInfo ApplyToExpr(MathInfo expr, Dictionary<MathInfo, MathInfo> typeNLookup)
        {
            MathInfo result;
            if (typeNLookup.ContainsKey(expr))
            {
                result = typeNLookup[expr];
            }
            else if (expr.ParameterCount > 0)
            {
                result = expr.ReplaceParameterAndType(ApplyParam(expr, typeNLookup), expr.ExpressionType, null);
            }
            else
            {
                result = expr;
            }

            return result;
        }

        private static IEnumerable<MathInfo> ApplyParam(MathInfo expr, Dictionary<MathInfo, MathInfo> typeNLookup)
        {
            foreach (var param in expr.Parameters)
            {
                yield return ApplyToExpr(param, typeNLookup);
            }
        }

        /// <summary>
        /// Writes back into each TypeResult. An error message with an expected type is replaced by
        /// one built only from the rewritten expected type.
        /// </summary>
        private static void Apply(Dictionary<int, TypeResult> settingList, Dictionary<MathInfo, MathInfo> typeNLookup)
        {
            foreach (var key in settingList.Keys)
            {
                TypeResult typeResult = settingList[key];
                if (typeResult.Type != null)
                {
                    MathInfo info = ApplyToExpr(typeResult.Type, typeNLookup);
                    typeResult.Type = info;
                }

                if (typeResult.ErrorMessage != null && typeResult.ErrorMessage.ExpectedType != null)
                {
                    MathInfo info = ApplyToExpr(typeResult.ErrorMessage.ExpectedType, typeNLookup);
                    typeResult.ErrorMessage = new TypeErrorMessage(info);
                }
            }
        }

        #endregion
    }

    #endregion
}
