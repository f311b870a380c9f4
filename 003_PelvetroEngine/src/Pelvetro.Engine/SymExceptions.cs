/*
 * Exception types based on ApplicationException; FunctionException also keeps the function-call
 * expression and an inner exception, while the rest carry only a message.
 */
using System;

namespace Pelvetro.Engine;

public class FunctionException : ApplicationException
{
    /// <summary>
    /// Set once in the constructor, so handlers can read which call failed.
    /// </summary>
    public MathInfo FunctionCallExpr { get; private set; }

    public FunctionException(string message, Exception innerException, MathInfo functionCallExpr)
        : base(message, innerException)
    {
        FunctionCallExpr = functionCallExpr;
    }
}

public class SymStackOverflowException : ApplicationException
{
    public SymStackOverflowException(string message)
        : base(message)
    {
    }
}

public class InvalidXMLElementException : ApplicationException
{
    public InvalidXMLElementException(string message)
        : base(message)
    {
    }
}

public class SymTimeoutException : ApplicationException
{
    public SymTimeoutException(string message)
        : base(message)
    {
    }
}
