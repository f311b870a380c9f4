namespace Zenlavik.Engine
{
    /// <summary>
    /// Members take consecutive values from zero, so inserting one shifts every later level.
    /// </summary>
    public enum ErrorMessageLevel
    {
        Info = 0,
        Warning,
        Error,
        ApplicationError,           // Application errors are the result of bugs in the application
        ApplicationException,       // Application exceptions should never occur. They indicate that something unexpected happened
    }
}
