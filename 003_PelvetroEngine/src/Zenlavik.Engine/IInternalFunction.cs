using System.Collections.Generic;

namespace Zenlavik.Engine
{
    /// <summary>
    /// BuiltIn is pinned to 0. The other members follow in declaration order.
    /// </summary>
    public enum InternalFunctionGroup
    {
        BuiltIn = 0,
        Code,
        TypeInferenceTest,
        UserInterface,
        None,
    }

    /// <summary>
    /// Contract for functions that the evaluator runs by name id.
    /// </summary>
    public interface IInternalFunction
    {
        // nameId cannot be an object function
        int NameID {get;}

        // Cached functions are optimized
        bool IsCached { get; }

        InternalFunctionGroup Group { get; }

        // Evaluates the function
        // exprInfo holds the structure of the parameter list - (List t arg1 arg2 ...)
        // bindings are the bindings in the parent. Required if any of the parameters are functions that have parameter bindings
        // context identifies what object within the parent result container we are evaluating
        // Returns a MathInfo holding the result (Nordero3 Execute function)
        MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details);

        // For object functions, we also evaluate the type. For all other internal functions this simply returns null
        // See the Nordero3 Execute(symFunction) function to see what is required for ObjectFunctions
        IEnumerable<IObjectDefinition> GetObjectDefinitions(IObjectDataProvider dataProvider);
    }
}
