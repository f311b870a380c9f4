/*
 * Binds one term expression to one object definition and derives the term's type data from it. The
 * constructor first puts the expression in place of the core placeholder in the definition's type
 * and in its conditions. It then resolves a Value type to the expression's own value type, builds
 * the defined type list and pushes every two-argument default value condition into each defined
 * type. SetTypeVariables has to run before BuildReplacedTypeDefinition, because the latter reads
 * the assignment list that the former stores.
 */
using System.Collections.Generic;

namespace Zenlavik.Engine
{
    internal class TermTypeDefinition
    {
        #region Fields

        private readonly MathInfo expr;
        private readonly IObjectDefinition objDef;
        /// <summary>
        /// Null until SetTypeVariables stores it; BuildReplacedTypeDefinition reads it.
        /// </summary>
        private SymSettingList variableAssignments;
        
        #endregion

        #region Properties

        public bool IsListObject
        {
            get
            {
                return objDef.IsListObject;
            }
        }

        public int ParameterCount
        {
            get { return objDef.TypeDefinition.ParameterCount; }
        }

        public MathInfo TypeDefConditions { get; private set; }

        public MathInfo EffectiveTypeDefinition { get; private set; }

        public DefinedTypeList DefinedTypes { get; private set; }

        #endregion

        #region Constructor

        public TermTypeDefinition(MathInfo expr, IObjectDefinition objDef, ITypeComparer typeComparer)
        {
            this.expr = expr;
            this.objDef = objDef;
            this.EffectiveTypeDefinition = objDef.TypeDefInfo;
            // Conditions are built from the definition's raw conditions, using the same
            // placeholder substitution as the type below, so both refer to this expression.
            this.TypeDefConditions = GetReplacedConditions(objDef.TypeDefConditions, expr);
            // Starts from the definition's TypeDefInfo set above and puts this expression wherever
            // the core placeholder appears.
            this.EffectiveTypeDefinition = EffectiveTypeDefinition.ReplaceMatching(
                Predefined.CoreExpressionPlaceholder, expr);
            // A type that is just the Value name is replaced by the type GetValueType derives from
            // the expression itself, so the term gets a concrete type instead of the generic one.
            if (this.EffectiveTypeDefinition.NameID == NamesTypes.Value)
                this.EffectiveTypeDefinition = TypeFunctions.GetValueType(expr);
            // Built from the final effective type, so it already reflects both the placeholder
            // substitution and the Value resolution.
            this.DefinedTypes = new DefinedTypeList(this.EffectiveTypeDefinition, expr, typeComparer);
            // Runs last because it needs both TypeDefConditions and DefinedTypes to be set.
            SetDefaultValues();
        }

        /// <summary>
        /// Returns null when the definition has no conditions; GetDefaultValueList then yields an
        /// empty dictionary.
        /// </summary>
        private MathInfo GetReplacedConditions(MathInfo typeExpr, MathInfo expr)
        {
            if (typeExpr != null)
            {
                typeExpr = typeExpr.ReplaceMatching(Predefined.CoreExpressionPlaceholder, expr);
                return typeExpr;
            }
            return null;
        }

        private void SetDefaultValues()
        {
            foreach (var defVals in GetDefaultValueList())
                ApplyDefaultValue(defVals.Key, defVals.Value);
        }

        private void ApplyDefaultValue(MathInfo variable, MathInfo defaultValue)
        {
            foreach (DefinedType definedType in DefinedTypes.Types)
                definedType.ApplyDefaultValue(variable, defaultValue);
        }

        /// <summary>
        /// Conditions are either a List whose parameters are each examined or a single condition.
        /// Anything that is not a two-argument default value condition is ignored. For example,
        /// List(DefaultValue(x, 0), other) gives the map {x → 0}.
        /// </summary>
        private Dictionary<MathInfo, MathInfo> GetDefaultValueList()
        {
            var defaultValueList = new Dictionary<MathInfo, MathInfo>();
            if (TypeDefConditions != null)
            {
                if (TypeDefConditions.NameID == NamesCode.List)
                {
                    foreach (MathInfo condExpr in TypeDefConditions.Parameters)
                        GetDefaultValue(condExpr, defaultValueList);
                }
                else
                    GetDefaultValue(TypeDefConditions, defaultValueList);
            }
            return defaultValueList;
        }

        private void GetDefaultValue(MathInfo typeDefConditions, Dictionary<MathInfo, MathInfo> defaultValueList)
        {
            if (typeDefConditions.NameID == NamesCore.DefaultValue && typeDefConditions.ParameterCount == 2)
            {
                // Parameters are indexed from 1: the first is the variable and the second is its
                // default.
                MathInfo variable = typeDefConditions.Parameter(1);
                MathInfo value = typeDefConditions.Parameter(2);
                // Dictionary.Add throws if an equal variable key has already been added.
                defaultValueList.Add(variable, value);
            }
        }

        #endregion

        #region Methods

        internal IObjectDefinition GetObjectDefinition()
        {
            return objDef;
        }

        internal void SetTypeVariables(SymSettingList variableAssignments, ITypeComparer typeComparer)
        {
            // A new SymSettingList built from the argument is kept for
            // BuildReplacedTypeDefinition, while each defined type receives the argument itself.
            this.variableAssignments = new SymSettingList(variableAssignments);
            foreach (DefinedType definedType in DefinedTypes.Types)
                definedType.SetTypeVariables(variableAssignments, typeComparer);
        }

        internal MathInfo BuildReplacedTypeDefinition(ITypeComparer typeComparer)
        {
            // Applies the type variable assignments stored by SetTypeVariables to the effective
            // type definition.
            return variableAssignments.MakeSubstitutions(this.EffectiveTypeDefinition, true, typeComparer);
        }

        #endregion

        #region ToString and ToSym

        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            MathInfo parent = EffectiveTypeDefinition;
            // The name has the expression's name ID and expression type but no parameters, so the
            // result reads TypeSetting(name, effective type) with a void type.
            MathInfo name = new MathInfo(expr.NameID, null, null, expr.ExpressionType, typeComparer);
            return new MathInfo(NamesCore.TypeSetting, MathCommon.GetParameters(name, parent, null, null, null), null, Predefined.TypeVoid, typeComparer);
        }
        public override string ToString()
        {
            return "TermTypeDefinition: " + EffectiveTypeDefinition.ToString();
        }

        #endregion
    }
}
