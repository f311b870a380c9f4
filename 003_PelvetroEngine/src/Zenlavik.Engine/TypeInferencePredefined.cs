/*
 * Defines four internal functions around types. Each one rejects a wrong argument count by adding
 * an error to the context and returning null. TypeInference1 infers an expression's type against a
 * required type, using a type comparer built from a declarations argument. EvaluateType and
 * EvaluateUnionIntersection pass their single argument to their evaluators. TypeErrorCount returns
 * the number of type errors in its argument. Each GetTypes override gives its function a type
 * list.
 */
using MathCommon;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Zenlavik.Engine
{
    internal class TypeInference1Function : FunctionBase
    {
        public TypeInference1Function() : base(NamesInternal.TypeInference1)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            // The first and last entries use the same registered U name, with Type and Declaration
            // between them.
            int unknownType_id = MathCommon.NameList.RegisterName("U", "Variables");
            yield return new MathOnlyObj(unknownType_id);
            yield return new MathOnlyObj(NamesTypes.Type);
            yield return new MathOnlyObj(NamesTypes.Declaration);
            yield return new MathOnlyObj(unknownType_id);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 3)
            {
                context.AddError(new ErrorMessage("The TypeInference1 function must have three parameters."));
                return null;
            }

            // The parameters are, in order, the expression, the required type and the
            // declarations.
            MathOnlyObj expr = new MathOnlyObj(exprInfo.Parameter(1));
            MathInfo requiredType = exprInfo.Parameter(2);
            MathOnlyObj declarations = new MathOnlyObj(exprInfo.Parameter(3));
            // Setting properties and highlights are stripped from the declarations before the
            // declarations are used to obtain the type comparer.
            declarations.ClearSettingProperties();
            declarations.ClearHighlight();

            // The comparer comes from these declarations, not from context.TypeComparer.
            ITypeComparer typeComparer = context.DataProvider.GetTypeComparer(declarations);
            // Unlike the test functions built on TypeFunctionBase, this requests All processing
            // and sets no step limit.
            TypeInferenceConfig config = new TypeInferenceConfig(requiredType, TypeInferenceProcessing.All);
            MathInfo result = TypeInferencer.Inference(expr, typeComparer, config);
            return result;
        }
    }

    internal class EvaluateTypeFunction : FunctionBase
    {
        public EvaluateTypeFunction() : base(NamesSym.EvaluateType)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            // Both entries use the same registered U name.
            int unknownType_id = MathCommon.NameList.RegisterName("U", "Variables");
            yield return new MathOnlyObj(unknownType_id);
            yield return new MathOnlyObj(unknownType_id);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The EvaluateType function must have one parameter."));
                return null;
            }

            // This evaluator receives the context and the detail builder, while
            // EvaluateUnionIntersection here receives the type comparer and null.
            var result = EvaluateType.Evaluate(exprInfo.Parameter(1), context, details);
            return result;
        }
    }

    internal class EvaluateUnionIntersectionFunction : FunctionBase
    {
        public EvaluateUnionIntersectionFunction() : base(NamesCore.EvaluateUnionIntersection)
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Type);
            yield return new MathOnlyObj(NamesTypes.Type);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage("The EvaluateType function must have one parameter."));
                return null;
            }

            return EvaluateUnionIntersection.Evaluate(exprInfo.Parameter(1), context.TypeComparer, null);
        }
    }

    internal class TypeErrorCountFunction : FunctionBase
    {
        public TypeErrorCountFunction() : base(MathCommon.NameList.RegisterName("TypeErrorCount", "Internal"))
        {
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Integer);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, MathCommon.DetailBuilder details)
        {
            if (exprInfo.ParameterCount != 1)
            {
                context.AddError(new ErrorMessage(string.Format("The TypeErrorCount function must have one parameter.")));
                return null;
            }

            // Counting happens only for a MatchParameters call. Any other shape returns null
            // without adding an error.
            if (exprInfo.NameID == NamesCode.MatchParameters)
            {
                return MathCommon.NewNumber(exprInfo.Parameter(1).CountTypeErrors(), context.TypeComparer);
            }

            return null;
        }
    }
}
