using System;

namespace Zenlavik.Engine {
    /// <summary>
    /// Contains all non-modifiable information about a message raised by the engine.
    /// </summary>
    public class ErrorMessageBase : IErrorMessage {
        protected string message;
        protected string source;
        protected string document;
        protected ErrorMessageLevel messageLevel;

        /// <summary>
        /// Constructs a new error message with the given properties.
        /// </summary>
        /// <param name="messageLevel">The type of message.</param>
        /// <param name="source">The name of the function or object that generated the message.</param>
        /// <param name="document">The name of the library from which the error originated, if any - string.empty otherwise</param>
        /// <param name="message">Additional explanation describing the message. May be string.empty.</param>
        public ErrorMessageBase(ErrorMessageLevel messageLevel, string source, string document, string message) {
            this.messageLevel = messageLevel;
            this.source = source;
            this.document = document;
            this.message = message;
        }

        #region IMathMessage Members

        /// <summary>
        /// Text is virtual so a subclass can build its text when it is read instead of storing it,
        /// as MissingObjectDefinitionError does.
        /// </summary>
        public virtual string Text => message;

        /// <summary>
        /// The type of the messge (full exception, general error, type error, etx)
        /// </summary>
        public ErrorMessageLevel MessageLevel => messageLevel;

        /// <summary>
        /// The source of the message (function or a controller).
        /// </summary>
        public string Source => source;

        /// <summary>
        /// Identifies the library from which the message originated, if any
        /// </summary>
        public string Document { get => document;
            // Document can be changed after construction; Source and MessageLevel cannot.
            set => document = value;
        }

        #endregion
    }

    /// <summary>
    /// Represents messages that originated as exceptions.
    /// </summary>
    public class ExceptionErrorMessage : IErrorMessage {
        /// <summary>
        /// This class does not derive from ErrorMessageBase. It keeps the exception itself and
        /// reads Text from it on demand.
        /// </summary>
        protected Exception ex;
        protected ErrorMessageLevel messageLevel;
        protected string source;
        protected string document;

        /// <summary>
        /// Does the exception contain a function exception.
        /// Function exceptions occue when a function throws an exception and the engine has wrapped that exception in a type 'FunctionException'
        /// </summary>
        public bool HasFunctionException => ex is FunctionException;

        /// <summary>
        /// Gets the function exception ( if it is a function exception).
        /// Function exceptions occue when a function throws an exception and the engine has wrapped that exception in a type 'FunctionException'
        /// </summary>
        public FunctionException FunctionException => ex as FunctionException;

        /// <summary>
        /// Constructs the message with default message level - error
        /// </summary>
        /// <param name="source">The name of the function or object that generated the message.</param>
        /// <param name="ex">The exception that contains all the somewhat standard exception information.</param>
        public ExceptionErrorMessage(string source, Exception ex) {
            // The level defaults to Error and the document to empty.
            this.ex = ex;
            this.source = source;
            document = string.Empty;
            messageLevel = ErrorMessageLevel.Error;
        }

        public ExceptionErrorMessage(ErrorMessageLevel messageLevel, string source, Exception ex) {
            this.ex = ex;
            this.source = source;
            document = string.Empty;
            this.messageLevel = messageLevel;
        }

        public ExceptionErrorMessage(ErrorMessageLevel messageLevel, string source, string document, Exception ex) {
            this.ex = ex;
            this.source = source;
            this.document = document;
            this.messageLevel = messageLevel;
        }
        
        /// <summary>
        /// The exception's Message is read each time; a null exception fails here rather than at
        /// construction.
        /// </summary>
        public string Text => ex.Message;

        /// <summary>
        /// Unlike in ErrorMessageBase, the level can be changed after construction.
        /// </summary>
        public ErrorMessageLevel MessageLevel { get => messageLevel;
            set => messageLevel = value;
        }

        public string Source => source;

        public string Document { get => document;
            set => document = value;
        }
    }

    /// <summary>
    /// Represents a message informing the user about the result of an operation they have completed
    /// </summary>
    public class InfoMessage : ErrorMessageBase {
        public InfoMessage(string source, string message) : base(ErrorMessageLevel.Info, source, string.Empty, message) {
        }
        public InfoMessage(string source, string document, string message) : base(ErrorMessageLevel.Info, source, document, message) { }
    }

    /// <summary>
    /// Represents a message describing an error condition that is not an exception
    /// </summary>
    public class ErrorMessage : ErrorMessageBase {
        public ErrorMessage(string message) : base(ErrorMessageLevel.Error, string.Empty, string.Empty, message) { }

        public ErrorMessage(string source, string message)
            : base(ErrorMessageLevel.Error, source, string.Empty, message) {
        }

        public ErrorMessage(string source, string document, string message)
            : base(ErrorMessageLevel.Error, source, document, message) {
        }
    }

    /// <summary>
    /// Represents a type error message and the expected type that is expected in an expression at execution time.
    /// </summary>
    public class TypeErrorMessage : ErrorMessageBase {
        /// <summary>
        /// The expected type at the position in the expression 
        /// </summary>
        public MathInfo ExpectedType { get; private set; }

        /// <summary>
        /// The text is a fixed prefix; the expected type is held separately in ExpectedType.
        /// </summary>
        public TypeErrorMessage(MathInfo expectedType) : base(ErrorMessageLevel.Error, string.Empty, string.Empty, "Type error - expected:") {
            ExpectedType = expectedType;
        }

        /// <summary>
        /// The text-only form uses the ApplicationException level, not Error, and sets ExpectedType
        /// to Predefined.TypeNone rather than null.
        /// </summary>
        public TypeErrorMessage(string message) : base(ErrorMessageLevel.ApplicationException, string.Empty, string.Empty, message) {
            ExpectedType = Predefined.TypeNone;
        }

        /// <summary>
        /// The hash adds the Text hash and, when present, the ExpectedType hash. Addition wraps
        /// silently on overflow in the default unchecked context. IsSameAs, not Equals, is the
        /// comparison written alongside it.
        /// </summary>
        public override int GetHashCode() {
            int val = Text.GetHashCode();
            if (ExpectedType != null) {
                val += ExpectedType.GetHashCode();
            }
            return val;
        }

        /// <summary>
        /// Compares two type error messages to see if they are the same message.
        /// </summary>
        /// <param name="errMsg"></param>
        public bool IsSameAs(TypeErrorMessage errMsg) {
            // The texts must match exactly before the expected types are compared.
            if (Text != errMsg.Text)
                return false;

            // A null expected type matches only another null expected type. Two non-null types are
            // compared with MathInfo.IsSameAs.
            if (ExpectedType != null) {
                if (errMsg.ExpectedType == null)
                    return false;
                if (!ExpectedType.IsSameAs(errMsg.ExpectedType))
                    return false;
            }
            else if (errMsg.ExpectedType != null)
                return false;

            return true;
        }
    }

    /// <summary>
    /// Represents a type error message and the expected type that is expected in an expression at execution time.
    /// </summary>
    public class ObjectDefinitionErrorMessage : TypeErrorMessage {
        /// <summary>
        /// The cast selects the MathInfo constructor over the string one for a null argument. This
        /// leaves the level at Error and ExpectedType null.
        /// </summary>
        public ObjectDefinitionErrorMessage(int parameterCount) : base((MathInfo)null) {
            // This overwrites the fixed text set by the base constructor. Text returns this field,
            // so the parameter count appears in the message.
            message = string.Format("Type error - the object definition doesn't allow {0} parameters", parameterCount);
        }
    }

    /// <summary>
    /// Contains all the information about an error that occured during the build phase of an library/object.
    /// </summary>
    public class BuildError : ErrorMessageBase {
        public BuildError(string source, string message) : base(ErrorMessageLevel.Error, source, string.Empty, message) {
        }

        public BuildError(string source, string document, string message) : base(ErrorMessageLevel.Error, source, document, message) {
        }
    }

    /// <summary>
    /// Contains all the information about an error that occured in the applications (hard glitch).
    /// </summary>
    public class ApplicationError : ErrorMessageBase {
        public ApplicationError(string source, string message) : base(ErrorMessageLevel.ApplicationError, source, string.Empty, message) {
        }

        public ApplicationError(string source, string document, string message) : base(ErrorMessageLevel.ApplicationError, source, document, message) {
        }

    }

    public class ObjectValidationError : ErrorMessageBase {
        /// <summary>
        /// The invalid object definition
        /// </summary>
        public IObjectDefinition ObjectDefinition;

        /// <summary>
        /// The level defaults to Error, and the document is always empty.
        /// </summary>
        public ObjectValidationError(string source, string message, IObjectDefinition objDef, ErrorMessageLevel level = ErrorMessageLevel.Error) : base(level, source, string.Empty, message) {
            ObjectDefinition = objDef;
        }
    }

    public class ObjectListValidationError : ErrorMessageBase {
        public IObjectTypeList ObjDefList;

        public ObjectListValidationError(string source, string message, IObjectTypeList objDefList, ErrorMessageLevel level = ErrorMessageLevel.Error) : base(level, source, string.Empty, message) {
            ObjDefList = objDefList;
        }
    }

    /// <summary>
    /// Gets accumulated as an expression is checked for a valid object definitions
    /// </summary>
    public class MissingObjectDefinitionError : ErrorMessageBase {
        /// <summary>
        /// The object definition name id
        /// </summary>
        public int NameID;
        /// <summary>
        /// The number of parameters needed for this object defintion.
        /// </summary>
        public int ParameterCount;
        /// <summary>
        /// The number of times this error occurred
        /// </summary>
        public int UsageCount;

        /// <summary>
        /// The stored message is empty because Text is built from the fields. UsageCount starts at
        /// 1 to count this occurrence.
        /// </summary>
        public MissingObjectDefinitionError(string source, string document, int nameId, int parameterCount) : base(ErrorMessageLevel.Error, source, document, string.Empty) {
            NameID = nameId;
            ParameterCount = parameterCount;
            UsageCount = 1;
        }

        /// <summary>
        /// Text is rebuilt on every read, so later increments of UsageCount show up in the message.
        /// </summary>
        public override string Text {
            get {
                // The name and namespace are looked up in the shared name list each time Text is
                // read.
                string name = MathCommon.NameList.GetName(NameID);
                string nspace = MathCommon.NameList.GetNamespaceName(NameID);
                return string.Format("There is no object definition for {0} with {1} parameters in namespace {2} - {3} occurences", name, ParameterCount, nspace, UsageCount);
            }
        }

    }

    /// <summary>
    /// Represents a type error message and the location of the type error.
    /// Used only in the automated test programs.
    /// </summary>
    public class LocationErrorMessage : ErrorMessageBase {

        public LocationErrorMessage(string source, string errorMsg)
            : base(ErrorMessageLevel.Error, source, string.Empty, errorMsg) {
        }
    }
}
