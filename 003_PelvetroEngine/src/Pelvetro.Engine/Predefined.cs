/*
 * Holds the shared, named MathInfo objects for the built-in types, logic constants and code/core
 * markers, plus a table that looks them up by name ID. The static constructor builds every object
 * directly from a name ID and a type ID, with no type comparer involved. InitializePredefined is
 * called later with a comparer: it re-runs type inference on most of these objects and swaps the
 * results into both the fields and the table. Any failure is collected as an error rather than
 * thrown. Contains and Get read only the table, so what they return depends on whether
 * InitializePredefined has run.
 */
using System.Collections.Generic;

namespace Pelvetro.Engine
{
    // This class contains all predefined objects used in the library.
    // The objects are given a MathInfo object.
    // Use this object for any object compare calls.
    public static class Predefined
    {
        /// <summary>
        /// Keyed by NameID. It holds the same instances as the public fields and is updated in step
        /// with them whenever a field is reassigned.
        /// </summary>
        private static readonly Dictionary<int, MathInfo> predefinedList;
        public static MathInfo TypeType;
        public static MathInfo TypeBool;
        public static MathInfo TypeObject;
        public static MathInfo TypeNull;
        public static MathInfo TypeVoid;
        public static MathInfo TypeError;
        public static MathInfo TypeExecutionDetails;
        public static MathInfo TypeTypeDefinition;
        /// <summary>
        /// TypeLocation is not set by the static constructor. It stays null, and has no table
        /// entry, until InitializePredefined assigns it.
        /// </summary>
        public static MathInfo TypeLocation;
        public static MathInfo TypeReal;
        public static MathInfo TypeInteger;
        public static MathInfo TypeDeclaration;
        public static MathInfo TypeNamespace;
        public static MathInfo TypeNone;
        public static MathInfo TypePatternMatch;
        public static MathInfo TypeTypeVariable;
        public static MathInfo TypeClauseList;
        public static MathInfo TypeClassName;
        public static MathInfo TypeProperty;
        public static MathInfo TypePropertyList;
        public static MathInfo TypeRenderProperty;
        public static MathInfo TypeFormatProperty;
        public static MathInfo TypeRegion;
        public static MathInfo TypeText;
        public static MathInfo TypeTo;
        public static MathInfo LogicTrue;
        public static MathInfo LogicFalse;
        public static MathInfo CodeNull;
        public static MathInfo CodeList;
        public static MathInfo CodeParameterList;
        public static MathInfo CodeStackOverflow;
        public static MathInfo CoreNone;
        public static MathInfo CoreExpressionPlaceholder;
        public static MathInfo CoreDeclarationPlaceholder;

        static Predefined()
        {
            _ = MathCommon.NameList;    // the Names* ids are registered when the name list is made
            predefinedList = new Dictionary<int, MathInfo>();

            // TypeType comes from a dedicated builder, while every other type object here is built
            // with NamesTypes.Type as its type.
            TypeType = MathInfo.BuildTypesType();
            // Dictionary.Add throws on a repeated name ID. Inside a static constructor that
            // failure surfaces as a TypeInitializationException on first use of the class.
            predefinedList.Add(TypeType.NameID, TypeType);
            TypeBool = new MathInfo(NamesTypes.Bool, NamesTypes.Type);
            predefinedList.Add(TypeBool.NameID, TypeBool);
            TypeObject = new MathInfo(NamesTypes.Object, NamesTypes.Type);
            predefinedList.Add(TypeObject.NameID, TypeObject);
            TypeNull = new MathInfo(NamesTypes.Null, NamesTypes.Type);
            predefinedList.Add(TypeNull.NameID, TypeNull);
            TypeVoid = new MathInfo(NamesTypes.Void, NamesTypes.Type);
            predefinedList.Add(TypeVoid.NameID, TypeVoid);
            TypeExecutionDetails = new MathInfo(NamesTypes.ExecutionDetails, NamesTypes.Type);
            predefinedList.Add(TypeExecutionDetails.NameID, TypeExecutionDetails);
            TypeTypeDefinition = new MathInfo(NamesTypes.TypeDefinition, NamesTypes.Type);
            predefinedList.Add(TypeTypeDefinition.NameID, TypeTypeDefinition);
            TypeReal = new MathInfo(NamesTypes.Real, NamesTypes.Type);
            predefinedList.Add(TypeReal.NameID, TypeReal);
            TypeInteger = new MathInfo(NamesTypes.Integer, NamesTypes.Type);
            predefinedList.Add(TypeInteger.NameID, TypeInteger);
            TypeDeclaration = new MathInfo(NamesTypes.Declaration, NamesTypes.Type);
            predefinedList.Add(TypeDeclaration.NameID, TypeDeclaration);
            TypeNone = new MathInfo(NamesTypes.None, NamesTypes.Type);
            predefinedList.Add(TypeNone.NameID, TypeNone);
            TypeNamespace = new MathInfo(NamesTypes.Namespace, NamesTypes.Type);
            predefinedList.Add(TypeNamespace.NameID, TypeNamespace);
            TypePatternMatch = new MathInfo(NamesTypes.PatternMatch, NamesTypes.Type);
            predefinedList.Add(TypePatternMatch.NameID, TypePatternMatch);
            // Registered in the "Variables" namespace under a two-character name;
            // GetVariableCategory in DefinedType would classify such a name as TypeVariable.
            TypeTypeVariable = new MathInfo(MathCommon.NameList.RegisterName(".V", "Variables"), NamesTypes.Type);
            predefinedList.Add(TypeTypeVariable.NameID, TypeTypeVariable);
            // These names are registered by string in the "Types" namespace here instead of being
            // taken from a NamesTypes ID.
            TypeClauseList = new MathInfo(MathCommon.NameList.RegisterName("ClauseList", "Types"), NamesTypes.Type);
            predefinedList.Add(TypeClauseList.NameID, TypeClauseList);
            TypeClassName = new MathInfo(NamesTypes.ClassName, NamesTypes.Type);
            predefinedList.Add(TypeClassName.NameID, TypeClassName);
            TypeProperty = new MathInfo(NamesTypes.Property, NamesTypes.Type);
            predefinedList.Add(TypeProperty.NameID, TypeProperty);
            TypePropertyList = new MathInfo(MathCommon.NameList.RegisterName("PropertyList", "Types"), NamesTypes.Type);
            predefinedList.Add(TypePropertyList.NameID, TypePropertyList);
            TypeRenderProperty = new MathInfo(MathCommon.NameList.RegisterName("RenderProperty", "Types"), NamesTypes.Type);
            predefinedList.Add(TypeRenderProperty.NameID, TypeRenderProperty);
            TypeFormatProperty = new MathInfo(MathCommon.NameList.RegisterName("FormatProperty", "Types"), NamesTypes.Type);
            predefinedList.Add(TypeFormatProperty.NameID, TypeFormatProperty);
            TypeError = new MathInfo(MathCommon.NameList.RegisterName(".Error", "Types"), NamesTypes.Type);
            predefinedList.Add(TypeError.NameID, TypeError);
            TypeText = new MathInfo(MathCommon.NameList.RegisterName("Text", "Types"), NamesTypes.Type);
            predefinedList.Add(TypeText.NameID, TypeText);
            TypeRegion = new MathInfo(MathCommon.NameList.RegisterName("Region", "Types"), NamesTypes.Type);
            predefinedList.Add(TypeRegion.NameID, TypeRegion);
            TypeTo = new MathInfo(NamesTypes.To, NamesTypes.Type);
            predefinedList.Add(TypeTo.NameID, TypeTo);
            // The constants are typed by their value kind. True and False take Bool, CodeNull and
            // CodeStackOverflow take Null, and the list and placeholder markers take Object.
            LogicTrue = new MathInfo(NamesLogic.True, NamesTypes.Bool);
            predefinedList.Add(LogicTrue.NameID, LogicTrue);
            LogicFalse = new MathInfo(NamesLogic.False, NamesTypes.Bool);
            predefinedList.Add(LogicFalse.NameID, LogicFalse);
            CodeNull = new MathInfo(NamesCode.Null, NamesTypes.Null);
            predefinedList.Add(CodeNull.NameID, CodeNull);
            CodeList = new MathInfo(NamesCode.List, NamesTypes.Object);
            predefinedList.Add(CodeList.NameID, CodeList);
            CodeParameterList = new MathInfo(NamesCode.ParameterList, NamesTypes.Object);
            predefinedList.Add(CodeParameterList.NameID, CodeParameterList);
            CodeStackOverflow = new MathInfo(NamesCode.StackOverflow, NamesTypes.Null);
            predefinedList.Add(CodeStackOverflow.NameID, CodeStackOverflow);
            CoreNone = new MathInfo(NamesCore.None, NamesTypes.Object);
            predefinedList.Add(CoreNone.NameID, CoreNone);
            CoreExpressionPlaceholder = new MathInfo(NamesCore.ExpressionPlaceholder, NamesTypes.Object);
            predefinedList.Add(CoreExpressionPlaceholder.NameID, CoreExpressionPlaceholder);
            CoreDeclarationPlaceholder = new MathInfo(NamesCore.DeclarationPlaceholder, NamesTypes.Object);
            predefinedList.Add(CoreDeclarationPlaceholder.NameID, CoreDeclarationPlaceholder);
        }

        /// <summary>
        /// The returned list is empty when every inference succeeds. TypeType, TypeNull, TypeError,
        /// TypeTypeDefinition, TypeClauseList, TypeClassName, the property types and
        /// CodeStackOverflow are not re-inferred and keep their static-constructor instances.
        /// </summary>
        public static List<IErrorMessage> InitializePredefined(ITypeComparer typeComparer)
        {
            var errors = new List<IErrorMessage>();
            TypeBool = Inference(NamesTypes.Bool, 0, typeComparer, errors);
            // The indexer, unlike Add, overwrites the existing entry and so does not throw on the
            // name IDs already added by the static constructor.
            predefinedList[TypeBool.NameID] = TypeBool;
            TypeObject = Inference(NamesTypes.Object, 0, typeComparer, errors);
            predefinedList[TypeObject.NameID] = TypeObject;
            TypeVoid = Inference(NamesTypes.Void, 0, typeComparer, errors);
            predefinedList[TypeVoid.NameID] = TypeVoid;
            TypeExecutionDetails = Inference(NamesTypes.ExecutionDetails, 0, typeComparer, errors);
            predefinedList[TypeExecutionDetails.NameID] = TypeExecutionDetails;
            TypeLocation = Inference(NamesTypes.Location, 0, typeComparer, errors);
            // This is the first time TypeLocation gets a value and a table entry.
            predefinedList[TypeLocation.NameID] = TypeLocation;
            TypeReal = Inference(NamesTypes.Real, 0, typeComparer, errors);
            predefinedList[TypeReal.NameID] = TypeReal;
            TypeInteger = Inference(NamesTypes.Integer, 0, typeComparer, errors);
            predefinedList[TypeInteger.NameID] = TypeInteger;
            TypeDeclaration = Inference(NamesTypes.Declaration, 0, typeComparer, errors);
            predefinedList[TypeDeclaration.NameID] = TypeDeclaration;
            TypeNone = Inference(NamesTypes.None, 0, typeComparer, errors);
            predefinedList[TypeNone.NameID] = TypeNone;
            TypeNamespace = Inference(NamesTypes.Namespace, 0, typeComparer, errors);
            predefinedList[TypeNamespace.NameID] = TypeNamespace;
            TypePatternMatch = Inference(NamesTypes.PatternMatch, 0, typeComparer, errors);
            predefinedList[TypePatternMatch.NameID] = TypePatternMatch;
            // RegisterName is called again with the same name and namespace as in the static
            // constructor, and its result is used as the name ID to infer.
            TypeText = Inference(MathCommon.NameList.RegisterName("Text", "Types"), 0, typeComparer, errors);
            predefinedList[TypeText.NameID] = TypeText;
            TypeRegion = Inference(MathCommon.NameList.RegisterName("Region", "Types"), 0, typeComparer, errors);
            predefinedList[TypeRegion.NameID] = TypeRegion;
            TypeTypeVariable = Inference(MathCommon.NameList.RegisterName(".V", "Variables"), 0, typeComparer, errors);
            predefinedList[TypeTypeVariable.NameID] = TypeTypeVariable;
            TypeTo = Inference(NamesTypes.To, 0, typeComparer, errors);
            predefinedList[TypeTo.NameID] = TypeTo;
            LogicTrue = Inference(NamesLogic.True, 0, typeComparer, errors);
            predefinedList[LogicTrue.NameID] = LogicTrue;
            LogicFalse = Inference(NamesLogic.False, 0, typeComparer, errors);
            predefinedList[LogicFalse.NameID] = LogicFalse;
            CodeNull = Inference(NamesCode.Null, 0, typeComparer, errors);
            predefinedList[CodeNull.NameID] = CodeNull;
            CodeList = Inference(NamesCode.List, 0, typeComparer, errors);
            predefinedList[CodeList.NameID] = CodeList;
            CodeParameterList = Inference(NamesCode.ParameterList, 0, typeComparer, errors);
            predefinedList[CodeParameterList.NameID] = CodeParameterList;
            CoreNone = Inference(NamesCore.None, 0, typeComparer, errors);
            predefinedList[CoreNone.NameID] = CoreNone;
            CoreExpressionPlaceholder = Inference(NamesCore.ExpressionPlaceholder, 0, typeComparer, errors);
            predefinedList[CoreExpressionPlaceholder.NameID] = CoreExpressionPlaceholder;
            CoreDeclarationPlaceholder = Inference(NamesCore.DeclarationPlaceholder, 0, typeComparer, errors);
            predefinedList[CoreDeclarationPlaceholder.NameID] = CoreDeclarationPlaceholder;

            return errors;
        }

        /// <summary>
        /// Every call passes 0 for numParam, so each token is inferred as a parameterless object.
        /// </summary>
        private static MathInfo Inference(int nameId, int numParam, ITypeComparer typeComparer, List<IErrorMessage> errors)
        {
            MathInfo objInfo;
            // The token is created outside the try, so an exception from its construction reaches
            // the caller instead of being recorded.
            var token = new MathOnlyObj(nameId, numParam);

            try
            {
                objInfo = TypeInferencer.Inference(token, typeComparer, null);
            }
            catch (System.Exception ex)
            {
                // The exception is recorded with the source "InitializePredefined" and its
                // message. Initialization then carries on with the remaining objects.
                errors.Add(new ApplicationError(
                    "InitializePredefined",
                    $"Exception: {ex.Message}"
                ));

                // As a fallback the object is built directly from the token, without inference, so
                // every field still gets a value.
                objInfo = new MathInfo(token, typeComparer);
            }

            return objInfo;
        }

        /// <summary>
        /// Check if the predefined list contains nameID.
        /// </summary>
        /// <param name="nameId"></param>
        /// <returns></returns>
        public static bool Contains(int nameId)
        {
            // This reads the table as it is now: before InitializePredefined it lacks
            // TypeLocation, and afterwards it holds the inferred instances.
            return predefinedList.ContainsKey(nameId);
        }

        /// <summary>
        /// Gets the predefined object if it exists, otherwise null.
        /// </summary>
        /// <param name="nameId"></param>
        /// <returns></returns>
        public static MathInfo Get(int nameId)
        {
            // A missing ID returns null instead of throwing, so callers must check the result.
            if (!predefinedList.TryGetValue(nameId, out MathInfo objInfo))
            {
                return null;
            }

            return objInfo;
        }
    }
}
