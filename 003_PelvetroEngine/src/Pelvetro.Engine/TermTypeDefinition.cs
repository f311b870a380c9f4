/*
 * Binds an object definition's type template to one concrete expression. The core-expression
 * placeholder in the definition's type and in its conditions is replaced by the expression, and a
 * type named Value is resolved to the expression's own value type. The result is split into a
 * DefinedTypeList. Default-value conditions found in the substituted conditions are then pushed
 * into every defined type. Later, SetTypeVariables records variable assignments and forwards them
 * to the defined types, and BuildReplacedTypeDefinition applies those assignments to the effective
 * type, so it must run after SetTypeVariables.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    internal class TermTypeDefinition
    {
        private readonly MathInfo expr;
        private readonly IObjectDefinition objDef;
        /// <summary>
        /// Null until SetTypeVariables runs, and BuildReplacedTypeDefinition dereferences it.
        /// </summary>
        private SymSettingList variableAssignments;
        public bool IsListObject { get { return objDef.IsListObject; } }

        public int ParameterCount
        {
            get { return objDef.TypeDefinition.ParameterCount; }
        }

        public MathInfo TypeDefConditions { get; private set; }
        public MathInfo EffectiveTypeDefinition { get; private set; }
        public DefinedTypeList DefinedTypes { get; private set; }

        public TermTypeDefinition(MathInfo expr, IObjectDefinition objDef, ITypeComparer typeComparer)
        {
            this.expr = expr;
            this.objDef = objDef;
            EffectiveTypeDefinition = objDef.TypeDefInfo;

            // Conditions are substituted before DefinedTypes is built because SetDefaultValues,
            // called last, reads both of them.
            TypeDefConditions = GetReplacedConditions(objDef.TypeDefConditions, expr);

            EffectiveTypeDefinition = EffectiveTypeDefinition.ReplaceMatching(Predefined.CoreExpressionPlaceholder, expr);
            // A type named Value is not fixed by the definition, so the type is taken from the
            // substituted expression itself instead.
            if (EffectiveTypeDefinition.NameID == NamesTypes.Value)
            {
                EffectiveTypeDefinition = TypeFunctions.GetValueType(expr);
            }
            DefinedTypes = new DefinedTypeList(EffectiveTypeDefinition, expr, typeComparer);
            SetDefaultValues();
        }

        private MathInfo GetReplacedConditions(MathInfo typeExpr, MathInfo expr)
        {
            // A definition without conditions gives null, which GetDefaultValueList treats as
            // having no default values.
            if (typeExpr != null)
            {
                typeExpr = typeExpr.ReplaceMatching(Predefined.CoreExpressionPlaceholder, expr);
                return typeExpr;
            }
            return null;
        }

        private void SetDefaultValues()
        {
            foreach (KeyValuePair<MathInfo, MathInfo> nxtDefault in GetDefaultValueList())
            {
                ApplyDefaultValue(nxtDefault.Key, nxtDefault.Value);
            }

        }

        /// <summary>
        /// Each default is handed to every defined type, not only the result type.
        /// </summary>
        private void ApplyDefaultValue(MathInfo variable, MathInfo defaultValue)
        {
            foreach (DefinedType definedType in DefinedTypes.Types)
            {
                definedType.ApplyDefaultValue(variable, defaultValue);
            }
        }

        private Dictionary<MathInfo, MathInfo> GetDefaultValueList()
        {
            Dictionary<MathInfo, MathInfo> defaultValueList = new Dictionary<MathInfo, MathInfo>();
            if (TypeDefConditions != null)
            {
                // Several conditions arrive wrapped in a List whose parameters are inspected one
                // by one, while a single condition stands alone.
                if (TypeDefConditions.NameID == NamesCode.List)
                {
                    foreach (MathInfo typeDefConditions in TypeDefConditions.Parameters)
                    {
                        GetDefaultValue(typeDefConditions, defaultValueList);
                    }
                }
                else
                {
                    GetDefaultValue(TypeDefConditions, defaultValueList);
                }
            }
            return defaultValueList;
        }

        private void GetDefaultValue(MathInfo typeDefConditions, Dictionary<MathInfo, MathInfo> defaultValueList)
        {
            // Only DefaultValue(variable, value) with exactly two parameters counts, read by
            // 1-based index. A second entry whose variable equals an earlier key as a dictionary
            // key makes Add throw.
            if (typeDefConditions.NameID == NamesCore.DefaultValue && typeDefConditions.ParameterCount == 2)
            {
                MathInfo variable = typeDefConditions.Parameter(1);
                MathInfo defaultValue = typeDefConditions.Parameter(2);
                defaultValueList.Add(variable, defaultValue);
            }
        }

        internal IObjectDefinition GetObjectDefinition()
        {
            return objDef;
        }

        internal void SetTypeVariables(SymSettingList variableAssignments, ITypeComparer typeComparer)
        {
            // Keeps its own list built from the passed assignments, while each defined type
            // receives the passed list itself.
            this.variableAssignments = new SymSettingList(variableAssignments);
            foreach (DefinedType definedType in DefinedTypes.Types)
            {
                definedType.SetTypeVariables(variableAssignments, typeComparer);
            }
        }

        internal MathInfo BuildReplacedTypeDefinition(ITypeComparer typeComparer)
        {
            return variableAssignments.MakeSubstitutions(EffectiveTypeDefinition, true, typeComparer);
        }

        internal MathInfo ToSym(ITypeComparer typeComparer)
        {
            MathInfo type = EffectiveTypeDefinition;
            // A bare copy of the expression: same name and expression type, but no parameters.
            MathInfo variablePattern = new MathInfo(expr.NameID, null, null, expr.ExpressionType, typeComparer);

            // Produces TypeSetting(variablePattern, effectiveType), typed as void.
            return new MathInfo(NamesCore.TypeSetting, MathCommon.GetParameters(variablePattern, type), null, Predefined.TypeVoid, typeComparer);
        }

        public override string ToString()
        {
            return "TermTypeDefinition: " + EffectiveTypeDefinition.ToString();
        }
    }
}
