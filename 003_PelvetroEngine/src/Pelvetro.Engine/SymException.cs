using System;

namespace Pelvetro.Engine;

// The engine's own error: thrown where an expression or value breaks a rule of the engine (an invalid
// parameter count, a missing type, ...); ExprBuilder turns it into a FunctionException for the call.
public class SymException : ApplicationException
{
    /// <summary>
    /// Carries only a message, with no inner exception.
    /// </summary>
    public SymException(string message)
        : base(message)
    {
    }
}
