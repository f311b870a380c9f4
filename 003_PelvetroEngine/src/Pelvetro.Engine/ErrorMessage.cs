/*
 * Defines specific error message types. All of them derive from ErrorMessageBase and pass it a
 * level, a source, a document and a message text. Build and location errors are fixed at Error
 * level. The two validation errors take a level that defaults to Error and keep a reference to the
 * definition or list that failed. The missing-definition entry leaves its message empty and builds
 * its text when read, so the text shows the current UsageCount.
 */
using System;

namespace Pelvetro.Engine
{    
    public class BuildError : ErrorMessageBase
    {
        public BuildError(string source, string message)
            : base(ErrorMessageLevel.Error, source, String.Empty, message)
        {
        }
        /// <summary>
        /// Same as the two-argument form but records which document the error belongs to; the other
        /// form passes an empty document.
        /// </summary>
        public BuildError(string source, string document, string message)
            : base(ErrorMessageLevel.Error, source, document, message)
        {
        }
    }

    public class ObjectValidationError : ErrorMessageBase
    {
        public IObjectDefinition ObjectDefinition;
        /// <summary>
        /// The level parameter lets a validation problem be reported below Error, for example as a
        /// lower severity level, while the default keeps it an error.
        /// </summary>
        public ObjectValidationError(string source, string message, IObjectDefinition objDef, ErrorMessageLevel level = ErrorMessageLevel.Error)
            : base(level, source, String.Empty, message)
        {
            ObjectDefinition = objDef;
        }
    }

    public class ObjectListValidationError : ErrorMessageBase
    {
        public IObjectTypeList ObjDefList;
        public ObjectListValidationError(string source, string message, IObjectTypeList objDefList, ErrorMessageLevel level = ErrorMessageLevel.Error): base(level, source, String.Empty, message)
        {
            ObjDefList = objDefList;
        }
    }

    //This isn't actually an error, but it's a very useful object to have an error message.
    public class MissingObjectDefinitionError : ErrorMessageBase
    {
        /// <summary>
        /// Identifier passed to MathCommon.NameList to look up both the name and its namespace each
        /// time Text is read.
        /// </summary>
        public int NameID;
        public int ParameterCount;
        /// <summary>
        /// Starts at 1 for the first usage seen; Text reports whatever count is held at the moment
        /// it is read.
        /// </summary>
        public int UsageCount;
        public MissingObjectDefinitionError(string source, string document, int nameId, int parameterCount)
            :base(ErrorMessageLevel.Error, source, document, string.Empty)
        {
            NameID = nameId;
            ParameterCount = parameterCount;
            UsageCount = 1;
        }

        override public string Text
        {
            get
            {
                string name = MathCommon.NameList.GetName(NameID);
                string ns = MathCommon.NameList.GetNamespaceName(NameID);
                return String.Format("There is no object definition for {0} with {1} parameters in namespace {2} - {3} occurences", name, ParameterCount, ns, UsageCount);
            }
        }
    }

    public class LocationErrorMessage : ErrorMessageBase
    {
        public LocationErrorMessage(string source, string errorMsg) :
            base(ErrorMessageLevel.Error, source, string.Empty, errorMsg)
        {
        }
    }

}
