/*
 * Maps names to integer IDs within named namespaces. MathNameList is the entry point that forwards
 * to one MathNamespaceList, which creates each MathNamespace on first use and remembers which
 * namespace every ID came from. IDs come from one counter shared by all namespaces under one lock,
 * so an ID is unique across namespaces while the same name in two namespaces gets two IDs. Looking
 * a name up by ID takes two steps: ID to namespace name, then namespace to name.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine.Shared;

namespace Zenlavik.Engine
{
	public class MathNameList
	{
		public const string HiddenNamespace = "";
		public const string ActiveDotRegions = "Active.Regions";
		public const string ActiveDotCode = "Active.Code";
		public const string ActiveDotCommands = "Active.Commands";
		public const string ActiveDotSettings = "Active.Settings";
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
		public const string TestNamespace = "Test";
		public const string TextNamespace = "Text";
		public const string TypesNamespace = "Types";
		public const string VariablesNamespace = "Variables";
		public const string VariableArraysNamespace = "VariableArrays";
		public const string UITestNamespace = "UITest";
		public const string TypeVariablesNamespace = "TypeVariables";
		public const string MapTypeVariablesNamespace = "MapTypeVariables";

        /// <summary>
        /// The single store behind every lookup and registration in this object.
        /// </summary>
        readonly MathNamespaceList namespaces = new MathNamespaceList();

        /// <summary>
        /// Hands this list to each Names* setup in this fixed order; because IDs come from one
        /// shared counter, anything those setups register receives IDs in this order.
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
        /// A new set is built on every call, so callers may change it without affecting others.
        /// </summary>
        internal HashSet<int> BuildExcludedFunctionList()
        {
            return new HashSet<int>
                {
                    NamesCode.Assert,
                    NamesCode.AssertList,
                    NamesCode.ElseList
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
        /// Returns -1 both when the namespace does not exist and when the name is unknown in it; it
        /// never registers anything.
        /// </summary>
        public int GetNameID(string name, string mathNamespace)
        {
            return namespaces.GetNamespace(mathNamespace)?.GetId(name) ?? -1;
        }
        public string GetNamespaceName(int nameId)
        {
            return namespaces.GetNamespaceName(nameId);
        }

        /// <summary>
        /// Re-registers the name under the last segment of its namespace: a name in "Active.Code"
        /// comes back with its ID in "Code", created there if needed. A namespace without dots is
        /// its own root, so the ID is returned unchanged.
        /// </summary>
        public int RootNamespace(int nameId)
        {
            string parentNamespace = GetNamespaceName(nameId);
            string rootNamespace = parentNamespace.Split('.').Last();

            if (parentNamespace != rootNamespace)
            {
                nameId = RegisterName(GetName(nameId), rootNamespace);
            }

            return nameId;
        }

    }

	/// <summary>
	/// One namespace's two-way table between names and IDs; the IDs themselves come from the static
	/// NameIndex, shared by every instance.
	/// </summary>
	public class MathNamespace
	{
		/// <summary>
		/// Static, so one lock guards all namespaces together, including the shared NameIndex
		/// counter.
		/// </summary>
		static readonly object lockObj = new object(); 
		public static int NameIndex { get; private set; }
		public string Name { get; }
		readonly Dictionary<int, string> nameList = new Dictionary<int, string>();
		readonly Dictionary<string, int> reverseList = new Dictionary<string, int>();

		public MathNamespace(string name)
		{
			Name = name;
		}


        /// <summary>
        /// Registering a name twice returns its first ID; only new names advance NameIndex.
        /// </summary>
        public int RegisterName(string name)
        {
            lock (lockObj)
            {
                if (reverseList.ContainsKey(name))
                    return reverseList[name];

                int newId = NameIndex++;
                reverseList.Add(name, newId);
                nameList.Add(newId, name);

                return reverseList[name];
            }
        }

        public string GetName(int nameId)
        {
            lock (lockObj)
            {
                return nameList.ContainsKey(nameId) ? nameList[nameId] : null;
            }

        }
        public int GetId(string name)
        {
            lock (lockObj)
            {
                return reverseList.ContainsKey(name) ? reverseList[name] : -1;   
            }
        }

        public override string ToString()
        {
            return "MathNameSpace: " + Name;
        }
    }

    /// <summary>
    /// Two maps: namespace name to namespace object, and ID to the name of the namespace that
    /// issued it. The second map is what lets an ID alone be turned back into a name.
    /// </summary>
    public class MathNamespaceList
    {
        private readonly ConcurrentDictionary<string, MathNamespace> nameSpaceList
            = new ConcurrentDictionary<string, MathNamespace>();

        private readonly ConcurrentDictionary<int, string> namespaceLookup
            = new ConcurrentDictionary<int, string>();

        internal MathNamespace GetNamespace(string name)
        {
            MathNamespace retVal;
            nameSpaceList.TryGetValue(name, out retVal);
            return retVal;
        }
        internal string GetObjectName(int nameId)
        {
            string mathNamespace = GetNamespaceName(nameId);
            return GetNamespace(mathNamespace)?.GetName(nameId);
        }

        internal MathNamespace Add(string namespaceName)
        {
            return nameSpaceList.GetOrAdd(namespaceName, (nsName) => new MathNamespace(nsName));
        }

        /// <summary>
        /// Creates the namespace on first use, then records the ID's namespace only the first time
        /// that ID is seen, so later registrations leave the recorded owner in place.
        /// </summary>
        public int RegisterName(string name, string namespaceName)
        {
            int newId = nameSpaceList.GetOrAdd(namespaceName, (nsName) => new MathNamespace(nsName))
                .RegisterName(name);

            if (!namespaceLookup.ContainsKey(newId))
            {
                namespaceLookup.TryAdd(newId, namespaceName);
            }
            return newId;
        }

        /// <summary>
        /// IDs that were never registered through this list fall back to HiddenNamespace instead of
        /// throwing.
        /// </summary>
        public string GetNamespaceName(int nameId)
        {
            if (!namespaceLookup.ContainsKey(nameId))
            {
                return MathNameList.HiddenNamespace;
            }

            return namespaceLookup[nameId];
        }
    }

}
