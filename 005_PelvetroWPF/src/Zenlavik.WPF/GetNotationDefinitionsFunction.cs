/*
 * Defines zero-argument engine functions that each return a list of object definitions: notation
 * names, a fixed set of namespace names, or the function definitions of one InternalFunctionGroup.
 * Every Execute follows the same path. It rejects any parameters by adding an error to the context
 * and returning null. Otherwise it takes the type comparer and data provider from the context and
 * wraps a definition sequence in a List MathInfo. The notation and namespace lists are iterators,
 * so their definitions are generated only when the resulting list is enumerated.
 */
using Zenlavik.Engine;
using System;
using System.Collections.Generic;

#nullable enable 

namespace Zenlavik.WPF {
    public class GetNotationDefinitionsFunction : FunctionBase {

        public GetNotationDefinitionsFunction() : base(NamesCore.GetNotationDefinitions) { }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) {
            // Any parameter count other than zero records an error and returns null instead of a
            // list.
            if(exprInfo.ParameterCount != 0) {
                context.AddError(new Engine.ErrorMessage($"The GetNotationObjectDefinitions function must have zero parameters."));
                return null;
            }

            ITypeComparer typeComparer = context.TypeComparer;
            IObjectDataProvider dataProvider = context.DataProvider;

            // The list's element type is Predefined.TypeObject, and the sequence passed is the
            // lazy iterator rather than a materialised collection.
            return new MathInfo(NamesCode.List, GetNotationDefinitionList(dataProvider, typeComparer), null, Predefined.TypeObject, typeComparer);
        }

        private IEnumerable<MathInfo> GetNotationDefinitionList(IObjectDataProvider dataProvider, ITypeComparer typeComparer) {
            // Three entries in fixed order: Automatic, Standard, Document. Each is marked as a
            // Notation by its type sequence and converted with the context's type comparer.
            yield return dataProvider.GenerateObjectDefinition(NamesNotation.Automatic, GetNotationDefinitionTypes(), null).ToSym(typeComparer);
            yield return dataProvider.GenerateObjectDefinition(NamesNotation.Standard, GetNotationDefinitionTypes(), null).ToSym(typeComparer);
            yield return dataProvider.GenerateObjectDefinition(NamesNotation.Document, GetNotationDefinitionTypes(), null).ToSym(typeComparer);
        }
        
        /// <summary>
        /// Returns a new one-element sequence on each call, so no definition shares its type
        /// sequence with another.
        /// </summary>
        private IEnumerable<MathOnlyObj> GetNotationDefinitionTypes() {
            yield return new MathOnlyObj(NamesTypes.Notation);
        }

    }

    /// <summary>
    /// Lists a hard-coded set of namespace names rather than asking the data provider for them.
    /// </summary>
    public class GetNamespaceDefinitionsFunction : FunctionBase {

        public GetNamespaceDefinitionsFunction() : base(NamesCore.GetNamespaceDefinitions) { }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) {
            if(exprInfo.ParameterCount != 0) {
                context.AddError(new Engine.ErrorMessage($"The GetNamespaceObjectDefinitions function must have zero parameters."));
                return null;
            }

            ITypeComparer typeComparer = context.TypeComparer;
            IObjectDataProvider dataProvider = context.DataProvider;

            return new MathInfo(NamesCode.List, GetNamespaceDefinitionList(dataProvider, typeComparer), null, Predefined.TypeObject, typeComparer);
        }

        /// <summary>
        /// Yields 21 namespace definitions in alphabetical order. Each name is registered only as
        /// the iterator reaches it, so partly enumerating the list registers only the names
        /// reached.
        /// </summary>
        private IEnumerable<MathInfo> GetNamespaceDefinitionList(IObjectDataProvider dataProvider, ITypeComparer typeComparer) {
            // ToSym converts each IObjectDefinition with the same type comparer that the List
            // MathInfo receives.
            yield return BuildDefinition("Build", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Code", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Colors", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Commands", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Core", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("ExecutionDetails", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Internal", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Keys", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Local", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Logic", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Math", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("ModifierKeys", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("NamespaceObjects", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Notations", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Properties", dataProvider).ToSym(typeComparer);           
            yield return BuildDefinition("Regions", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Render", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("RenderingDefinitions", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Sym", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Types", dataProvider).ToSym(typeComparer);
            yield return BuildDefinition("Variables", dataProvider).ToSym(typeComparer);
        }

        private IObjectDefinition BuildDefinition(string namespaceName, IObjectDataProvider dataProvider) {
            // Registers the name under NamespaceObjects to get the integer id that
            // GenerateObjectDefinition takes; the definition is typed Namespace by
            // GetNamespaceDefinitionTypes.
            int namespaceID = MathCommon.NameList.RegisterName(namespaceName, "NamespaceObjects");
            return dataProvider.GenerateObjectDefinition(namespaceID, GetNamespaceDefinitionTypes(), null);
        }

        private IEnumerable<MathOnlyObj> GetNamespaceDefinitionTypes() {
            yield return new MathOnlyObj(NamesTypes.Namespace);
        }

    }

    public class GetBuiltInFunctionDefinitionsFunction : FunctionBase {

        public GetBuiltInFunctionDefinitionsFunction() : base(NamesCore.GetBuiltInFunctionDefinitions) { }

        /// <summary>
        /// Same check and wrapping as the other Execute methods; the definitions come from
        /// MathCommon.BuiltInFunctions, filtered by group, rather than being built here.
        /// </summary>
        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) {
            if(exprInfo.ParameterCount != 0) {
                context.AddError(new Engine.ErrorMessage($"The GetBuiltInFunctionDefinitions function must have zero parameters."));
                return null;
            }

            ITypeComparer typeComparer = context.TypeComparer;
            IObjectDataProvider dataProvider = context.DataProvider;

            // Only the group argument, BuiltIn here, differs between this function and the Code
            // and TypeInferenceTest variants that follow.
            return new MathInfo(NamesCode.List, MathCommon.BuiltInFunctions.GetFunctionDefinitionList(InternalFunctionGroup.BuiltIn, dataProvider, typeComparer), null, Predefined.TypeObject, typeComparer);
        }

    }

    public class GetCodeFunctionDefinitionsFunction : FunctionBase {

        public GetCodeFunctionDefinitionsFunction() : base(NamesCore.GetCodeFunctionDefinitions) { }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) {
            if(exprInfo.ParameterCount != 0) {
                context.AddError(new Engine.ErrorMessage($"The GetBuiltInFunctionDefinitions function must have zero parameters."));
                return null;
            }

            ITypeComparer typeComparer = context.TypeComparer;
            IObjectDataProvider dataProvider = context.DataProvider;

            return new MathInfo(NamesCode.List, MathCommon.BuiltInFunctions.GetFunctionDefinitionList(InternalFunctionGroup.Code, dataProvider, typeComparer), null, Predefined.TypeObject, typeComparer);
        }

    }

    /// <summary>
    /// Selects the TypeInferenceTest group; otherwise identical to the two classes above, including
    /// the zero-parameter check.
    /// </summary>
    public class GetTypeInferenceFunctionDefinitionsFunction : FunctionBase {

        public GetTypeInferenceFunctionDefinitionsFunction() : base(NamesCore.GetTypeInferenceFunctionDefinitions) { }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details) {
            if(exprInfo.ParameterCount != 0) {
                context.AddError(new Engine.ErrorMessage($"The GetBuiltInFunctionDefinitions function must have zero parameters."));
                return null;
            }

            ITypeComparer typeComparer = context.TypeComparer;
            IObjectDataProvider dataProvider = context.DataProvider;

            return new MathInfo(NamesCode.List, MathCommon.BuiltInFunctions.GetFunctionDefinitionList(InternalFunctionGroup.TypeInferenceTest, dataProvider, typeComparer), null, Predefined.TypeObject, typeComparer);
        }

    }

}
