/*
 * Turns a declaration expression into an object definition whose type is resolved late. The
 * constructor gives it a placeholder type built from fresh type variables and leaves it Pending.
 * The first Update records the calling thread, infers info for the placeholder, then asks the
 * context to run the defined-type function over the declaration's parameters. A well-formed answer
 * replaces the type definition and key and marks the object Complete; any other answer marks it
 * Invalid. If Update is re-entered on the same thread while resolution is still in progress, the
 * object is marked Invalid.
 */
using System;
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    public class DeclaredObjectDefinition : IObjectDefinition
	{
        public int NameID { get; private set; }

        /// <summary>
        /// The thread that started resolution. Later Update calls compare against it to tell
        /// re-entry on the same thread from a call made on another thread.
        /// </summary>
        private int threadId = 0;

        public DeclaredObjDefStatus Status { get; private set; }

        private readonly MathInfo expr;
		public DeclaredObjectDefinition(MathInfo expr)
		{
            this.expr = expr;
			NameID = expr.NameID;
			Status = DeclaredObjDefStatus.Pending;

            // Placeholder type made of ParameterCount + 1 variables, so a two-parameter
            // declaration gets 3. It stands until GetDefinedType succeeds, and IsValid stays false
            // until then.
            var typeExpr = MathCommon.NewTypeExpression(GetTypeVariables(expr.ParameterCount + 1));
            TypeDefinition = new MathTypeDefinition(typeExpr);
            TypeDefInfo = null;
            IsValid = false;
        }

        private static IEnumerable<MathOnlyObj> GetTypeVariables(int numParam)
        {
            // Yields numParam distinct variable objects, starting from the registered name A and
            // deriving each next name from the previous one. A count of zero yields nothing.
            var nextNameId = MathCommon.NameList.RegisterName("A", "Variables");
            for (int i = 0; i < numParam; i++)
            {
                yield return new MathOnlyObj(nextNameId);
                nextNameId = VariableFunctions.GenerateNextVariableName(nextNameId);
            }
        }

        public void Update(MathContext context, MathInfo declarations)
        {
            if (Status == DeclaredObjDefStatus.Pending)
            {
				threadId = Environment.CurrentManagedThreadId;
                Status = DeclaredObjDefStatus.InProgess;
                // Inference runs on the placeholder type before the lookup, so TypeDefInfo and
                // TypeDefConditions already hold values while the lookup is running.
                InitializeTypeDefInfo(context.TypeComparer);
                GetDefinedType(context, declarations);
            }
            else if (Status == DeclaredObjDefStatus.InProgess)
			{
				// Another thread that finds the object in progress runs the lookup itself. The
				// same thread reaching this point means Update was re-entered during its own
				// lookup, so the object is invalidated instead of running the lookup again.
				if (threadId != Environment.CurrentManagedThreadId)
				{
					GetDefinedType(context, declarations);
				}
                else
                {
                    Status = DeclaredObjDefStatus.Invalid;
                }
			}
		}

		private void GetDefinedType(MathContext context, MathInfo declarations)
		{
			// Builds a match-parameters expression from the declaration's parameters and runs the
			// defined-type function on it. Only a TypeSetting result with exactly two parameters
			// is accepted, and its second parameter is taken as the type.
			var parameters = MathCommon.GetParameters(expr, declarations);
			var matchParameters = MathCommon.NewMatchParametersExpr(parameters, context.TypeComparer);
			context.ExecuteFunction(NamesSym.GetDefinedType, matchParameters);
            if (context.Result != null)
            {
                var result = context.Result;
                if (result.NameID == NamesCore.TypeSetting && result.ParameterCount == 2)
                {
                    var typeExpr = result.Parameter(2);
                    if (IsValidType(typeExpr))
                    {
                        BuildTypeDefinition(typeExpr);
                        Status = DeclaredObjDefStatus.Complete;
                    }
                }
			}

            // Every path here that did not reach Complete is marked Invalid: no result, a result
            // of the wrong shape, or a rejected type.
            if (Status == DeclaredObjDefStatus.InProgess)
                Status = DeclaredObjDefStatus.Invalid;
        }

        /// <summary>
        /// Accepts a TypeCondition with two parameters, or any expression whose name is registered
        /// in the Types namespace.
        /// </summary>
        private static bool IsValidType(MathInfo typeExpr)
        {
            if (typeExpr.NameID == NamesCore.TypeCondition && typeExpr.ParameterCount == 2)
            {
                return true;
            }

            return MathCommon.NameList.GetNamespaceName(typeExpr.NameID) == "Types";
        }

        private void BuildTypeDefinition(MathInfo typeExpr)
		{
            // A TypeCondition(type, conditions) pair becomes a TypeDefinition1 holding both parts
            // and is split into TypeDefInfo and TypeDefConditions. Any other type is wrapped alone
            // in a TypeDefinition, and TypeDefConditions keeps its earlier value.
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
            // Key is first assigned here, from the final type definition, so it is unset until
            // resolution completes.
            Key = new MathTypeKey(TypeDefinition.TypeDefinition);
        }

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

        public bool IsVariable { get; private set; } = false;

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

		public void InitializeTypeDefInfo( ITypeComparer typeComparer)
		{
            // typeExpr can be div(N, N) which is not a valid object definition! So inference is needed!
            // Also, NonZero(Real) : Set.
            var info = TypeInferencer.Inference(TypeDefinition.TypeDefinition, typeComparer);
            // The first parameter of the inference result becomes the type info. A second
            // parameter, when present, holds the conditions; otherwise TypeDefConditions keeps its
            // previous value.
            TypeDefInfo = info.Parameter(1);
            if (info.ParameterCount == 2)
            {
                TypeDefConditions = info.Parameter(2);
            }
        }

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

            // Wraps the name and the type definition in an ObjectDefinition with two None slots,
            // and returns the inferred form of that expression.
            var resultExpr = TypeInferencer.Inference(baseExpr, typeComparer);
            return resultExpr;
        }
	}
}
