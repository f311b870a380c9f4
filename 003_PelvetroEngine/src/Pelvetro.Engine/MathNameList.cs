/*
 * Maps names to integer ids within named namespaces, keeping all storage in a private
 * MathNamespaceList and delegating registration and lookup to it. The constructor passes this
 * instance to each Names group's SetupNames in a fixed sequence. The query methods translate
 * between ids, name text and namespace names. RootNamespace re-registers a name from a dotted
 * namespace under that namespace's last segment.
 */
using System.Collections.Generic;
using System.Linq;


namespace Pelvetro.Engine
{
    public class MathNameList
    {
        private readonly MathNamespaceList namespaces = new();

        public const string HiddenNamespace = "";
        /// <summary>
        /// Dotted namespaces made from Active plus one segment, for example Active.Regions;
        /// RootNamespace maps names in them to the plain last segment.
        /// </summary>
        public const string ActiveDotRegions = MathCommon.ActiveNamespace + "." + RegionsNamespace;
        public const string ActiveDotCode = MathCommon.ActiveNamespace + "." + CodeNamespace;
        public const string ActiveDotCommands = MathCommon.ActiveNamespace + "." + CommandsNamespace;
        public const string ActiveDotSettings = MathCommon.ActiveNamespace + "." + SettingsNamespace;
        public const string BuildNamespace = "Build";
        public const string CharactersNamespace = "Characters";
        public const string ClipboardNamespace = "Clipboard";
        public const string CodeNamespace = "Code";
        public const string ColorsNamespace = "Colors";
        public const string CommandsNamespace = "Commands";
        public const string CoreNamespace = "Core";
        public const string DataNamespace = "Data";
        public const string FormatsNamespace = "Formats";
        public const string ExecutionDetailsNamespace = "ExecutionDetails";
        public const string GraphNamespace = "Graph";
        public const string InternalNamespace = "Internal";
        public const string KeysNamespace = "Keys";
        public const string LocalNamespace = "Local";
        public const string LogicNamespace = "Logic";
        public const string MathNamespace = "Math";
        public const string ModifierKeysNamespace = "ModifierKeys";
        public const string NamespaceObjectsNamespace = "NamespaceObjects";
        public const string NotationsNamespace = "Notations";
        public const string ObjectDefinitionNamespace = "ObjectDefinition";
        public const string PropertiesNamespace = "Properties";
        public const string ReferenceNamespace = "Reference";
        public const string RegionsNamespace = "Regions";
        public const string RenderNamespace = "Render";
        public const string RenderingDefinitionsNamespace = "RenderingDefinitions";
        public const string SettingsNamespace = "Settings";
        public const string StyleSheetsNamespace = "StyleSheets";
        public const string SymNamespace = "Sym";
        public const string SymPluginNamespace = "SymPlugin";
        public const string TestNamespace = "Test";
        public const string TextNamespace = "Text";
        public const string TypesNamespace = "Types";
        public const string VariablesNamespace = "Variables";
        public const string VariableArraysNamespace = "VariableArrays";
        public const string UITestNamespace = "UITest";
        public const string TypeVariablesNamespace = "TypeVariables";
        public const string MapTypeVariablesNamespace = "MapTypeVariables";

        /// <summary>
        /// These calls register each group's names with this instance in the order listed.
        /// </summary>
        public MathNameList()
        {
            NamesHidden.SetupNames(this);
            NamesActiveDotCode.SetupNames(this);
            NamesActiveDotCommands.SetupNames(this);
            NamesActiveDotRegions.SetupNames(this);
            NamesBuild.SetupNames(this);
            NamesClipboard.SetupNames(this);
            NamesCode.SetupNames(this);
            NamesColors.SetupNames(this);
            NamesCommands.SetupNames(this);
            NamesCore.SetupNames(this);
            NamesExecutionDetails.SetupNames(this);
            NamesGraph.SetupNames(this);
            NamesInternal.SetupNames(this);
            NamesLogic.SetupNames(this);
            NamesMath.SetupNames(this);
            NamesNotation.SetupNames(this);
            NamesObjectDefinition.SetupNames(this);
            NamesProperties.SetupNames(this);
            NamesReference.SetupNames(this);
            NamesRegions.SetupNames(this);
            NamesRender.SetupNames(this);
            NamesRenderingDefinition.SetupNames(this);
            NamesSettings.SetupNames(this);
            NamesStyleSheets.SetupNames(this);
            NamesSym.SetupNames(this);
            NamesTest.SetupNames(this);
            NamesText.SetupNames(this);
            NamesTypes.SetupNames(this);
            NamesVariables.SetupNames(this);
            NamesTypeVariables.SetupNames(this);
        }

        /// <summary>
        /// Builds a new set on each call, so a caller can change its copy without affecting other
        /// callers.
        /// </summary>
        internal HashSet<int> BuildExcludedFunctionList()
        {
            return new HashSet<int>
            {
                NamesCode.Assert,
                NamesCode.AssertList,
                NamesCode.ElseList,
            };
        }

        public int RegisterName(string name, string namespaceName)
        {
            return namespaces.RegisterName(name, namespaceName);
        }

        public string GetName(int nameId)
        {
            return namespaces.GetObjectName(nameId);
        }

        /// <summary>
        /// Looks up a name without registering it. The result of GetNamespace is used directly, so
        /// the namespace is expected to exist already.
        /// </summary>
        public int GetNameID(string name, string mathNamespace)
        {
            MathNamespace foundNamespace = namespaces.GetNamespace(mathNamespace);
            return foundNamespace.GetId(name);
        }

        public string GetNamespaceName(int nameId)
        {
            return namespaces.GetNamespaceName(nameId);
        }

        /// <summary>
        /// An undotted namespace returns nameId unchanged. Otherwise the same name text is
        /// registered under the last segment and that id is returned; for example, a name in
        /// Active.Code gets its id in Code.
        /// </summary>
        public int RootNamespace(int nameId)
        {
            var namespaceName = GetNamespaceName(nameId);
            var rootName = namespaceName.Split('.').Last();
            if(namespaceName != rootName)
            {
                nameId = RegisterName(GetName(nameId), rootName);
            }
            return nameId;
        }
    }

}
