namespace Pelvetro.Engine
{
    // A built-in function that comes from outside the engine's own set (added to MathCommon.BuiltInFunctions
    // by a library); PredefinedFunctions.ClearExternalFunctions removes these when the libraries are reloaded.
    public abstract class ExternalFunction(int nameId) : FunctionBase(nameId)
    {
    }
}
