using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
	/// <summary>
	/// Definition made without a declaration. It is valid as soon as it is constructed, by either
	/// constructor.
	/// </summary>
	public class InferredObjectDefinition : IObjectDefinition
	{
        /// <summary>
        /// Stays true even when an explicit type is given.
        /// </summary>
        public bool IsVariable { get; private set; } = true;

		/// <summary>
		/// Default type is a single variable "U". TypeDefInfo stays null until
		/// InitializeTypeDefInfo runs, and this constructor does not assign Key.
		/// </summary>
		public InferredObjectDefinition(int nameId)
		{
			NameID = nameId;
            var defaultVarNameId = MathCommon.NameList.RegisterName("U", "Variables");
            var baseExpr = new MathOnlyObj(NamesCode.TypeDefinition)
            {
                new MathOnlyObj(defaultVarNameId)
            };
            TypeDefinition = new MathTypeDefinition(baseExpr);

            TypeDefInfo = null;


			IsValid = true;
		}

        /// <summary>
        /// Uses the given type, splitting off conditions when it is a two-parameter TypeCondition.
        /// </summary>
        public InferredObjectDefinition(int nameId, MathInfo typeExpr)
        {
            NameID = nameId;
            BuildTypeDefinition(typeExpr);
        }

        /// <summary>
        /// A TypeCondition is split into the type and its conditions. Any other expression becomes
        /// the whole type, and Key is built from the final TypeDefinition.
        /// </summary>
        private void BuildTypeDefinition(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeCondition && typeExpr.ParameterCount == 2)
            {
                var baseExpr = new MathOnlyObj(NamesCode.TypeDefinition1)
                {
                    new MathOnlyObj( typeExpr.Parameter(1)),
                    new MathOnlyObj( typeExpr.Parameter(2))
                };
                TypeDefinition = new MathTypeDefinition(baseExpr);
                TypeDefInfo = typeExpr.Parameter(1);
                TypeDefConditions = typeExpr.Parameter(2);
            }
            else
            {
                var baseExpr = new MathOnlyObj(NamesCode.TypeDefinition)
                {
                    new MathOnlyObj(typeExpr)
                };
                TypeDefinition = new MathTypeDefinition(baseExpr);
                TypeDefInfo = typeExpr;
            }

            IsValid = true;
            Key = new MathTypeKey(TypeDefinition.TypeDefinition);
        }

        public int NameID { get; private set; }

        public bool IsListObject { get; private set; }

        /// <summary>
        /// not currently supporting multiple types like PositiveInteger and Integer satidfying addition and multiplication! (which is why there is no set implementation)
        /// </summary>
		public bool IsMonoid { get; private set; }
        /// <summary>
        /// not currently supporting multiple types like PositiveInteger and Integer satidfying addition and multiplication! (which is why there is no set implementation)
        /// </summary>
        public bool IsCommutative { get; private set; }
        public bool IsDeprecated { get; private set; }

        public bool IsFunction { get; private set; }

        public bool IsType { get; private set; }

        /// <summary>
        /// The types required to reference this object, such as, M, M(S), MatrixOp(M, 2), NonZero(IsRing)
        /// This requires TypeComparer, so need to compute late.
        /// </summary>
        public MathTypeDefinition TypeDefinition { get; private set; }

        public MathInfo TypeDefInfo { get; private set; }

        public MathInfo TypeDefConditions { get; private set; }

        public bool IsValid { get; set; } 

        public bool IsCompatibleType(MathInfo typeParam, int paramCount, ITypeComparer typeComparer)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// A, not NonZero(A).
        /// </summary>
        public MathTypeKey Key {get; set; }

        public IEnumerable<ObjectProperty> GetProperties()
		{
            yield break;
		}

		/// <summary>
		/// Replaces TypeDefInfo with the inferred type. Conditions are replaced only when inference
		/// returns two parameters.
		/// </summary>
		public void InitializeTypeDefInfo( ITypeComparer typeComparer)
		{
            // typeExpr can be div(N, N) which is not a valid object definition! So inference is needed!
            // Also, NonZero(Real) : Set.
            var info = TypeInferencer.Inference(TypeDefinition.TypeDefinition, typeComparer);
            TypeDefInfo = info.Parameter(1);
            if (info.ParameterCount == 2)
            {
                TypeDefConditions = info.Parameter(2);
            }
        }

        /// <summary>
        /// Builds ObjectDefinition(name, type definition, None, None) and returns it after type
        /// inference.
        /// </summary>
        public MathInfo ToSym(ITypeComparer typeComparer)
        {
            var nameExpr = MathCommon.NewObjectName(NameID); // name(Object(expr))
            var baseExpr = new MathOnlyObj(NamesCore.ObjectDefinition)
            {
                nameExpr,
                TypeDefinition.TypeDefinition,
                new (NamesCore.None),
                new (NamesCore.None),
            };

            var resultExpr = TypeInferencer.Inference(baseExpr, typeComparer);
            return resultExpr;
        }
    }
}
