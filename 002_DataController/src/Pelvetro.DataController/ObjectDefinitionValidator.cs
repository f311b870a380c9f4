/*
 * Runs two build checks on buildData.ObjectList, and each yields at most one summary message. The
 * first lists objects defined in the "Local" namespace by owner and container, with counts. The
 * second lists object names whose definitions conflict for the same parameter count. The second
 * check ignores deprecated module items, so a deprecated definition does not conflict with its
 * replacement.
 */
using System.Collections.Generic;
using System.Linq;

using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    internal class ObjectDefinitionValidator : IBuildValidator
    {
        private readonly SymBuildData buildData;
        private readonly IDataProvider dataProvider;

        public ObjectDefinitionValidator(SymBuildData buildData, IDataProvider dataProvider)
        {
            this.buildData = buildData;
            this.dataProvider = dataProvider;
        }

        public IEnumerable<IErrorMessage> Validate()
        {
            // The Local namespace report always comes before the multiple-definition report.
            foreach (IErrorMessage error in ValidateLocalObjects())
            {
                yield return error;
            }

            foreach (IErrorMessage error in ValidateNoMultipleDefinitions())
            {
                yield return error;
            }
        }

        private IEnumerable<IErrorMessage> ValidateNoMultipleDefinitions()
        {
            // A set, so each "namespace.name" string appears once however many conflicts it has.
            HashSet<string> undefinedSet = new HashSet<string>();

            foreach (PelvetroObjectTypeList nxtObjDef in buildData.ObjectList)
            {
                if (HasMultipleDefinitions(nxtObjDef))
                {
                    string ns = MathCommon.NameList.GetNamespaceName(nxtObjDef.NameID);
                    string namespaceName = MathCommon.NameList.GetName(nxtObjDef.NameID);
                    string nameString = ns + "." + namespaceName;
                    undefinedSet.Add(nameString);
                }
            }

            if (undefinedSet.Count > 0)
            {
                string message =
                    $"Object definitions ({undefinedSet.Count}) were found that have more than one definition for the same object name and parameter count.\n" +
                    $" For a given name and number of parameters, only one object definition is allowed.\n" +
                    $" If there is more than one object definition, any object definitions other than the first are ignored.";

                // Names are listed in sorted order, one per line, under the summary text.
                foreach (string nxt in undefinedSet.OrderBy(nxt => nxt))
                {
                    message += $"\n   {nxt}";
                }

                yield return new ErrorMessage("Object validator", message);

            }

        }

        /// <summary>
        /// Returns true when two definitions with the same parameter count have type definitions
        /// that are not IsSameAs. Definitions whose module items are all deprecated are skipped,
        /// and identical type definitions are allowed. Example: two one-parameter definitions with
        /// the same type definition pass, but a third one-parameter definition with a different one
        /// fails.
        /// </summary>
        private bool HasMultipleDefinitions(PelvetroObjectTypeList objDefList)
        {
            bool result = false;

            Dictionary<int, MathOnlyObj> parameterDictionary = new Dictionary<int, MathOnlyObj>();

            foreach (IObjectDefinition nxtObject in objDefList.Items)
            {
                if (nxtObject is PelvetroObjectDefinition symObjDef)
                {
                    if (ObjDefCount(symObjDef) > 0)
                    {
                        MathTypeDefinition nxtTypeDef = symObjDef.TypeDefinition;
                        if (!parameterDictionary.ContainsKey(nxtTypeDef.ParameterCount))
                        {
                            // The first definition seen for a parameter count is the reference
                            // that later ones are compared against.
                            parameterDictionary.Add(nxtTypeDef.ParameterCount, nxtTypeDef.TypeDefinition);
                        }
                        else if (!nxtTypeDef.TypeDefinition.IsSameAs(parameterDictionary[nxtTypeDef.ParameterCount]))
                        {
                            result = true;
                            // The first conflict decides the result, so later definitions are not
                            // examined.
                            break;
                        }

                    }
                }
            }

            return result;

        }

        /// <summary>
        /// Counts the module items that carry none of the three deprecation properties.
        /// </summary>
        private int ObjDefCount(PelvetroObjectDefinition symObjDef)
        {
            int result = 0;

            foreach (ModuleItemContainer nxtItem in symObjDef.ModuleItems)
            {
                if (!IsDeprecated(nxtItem.Item))
                {
                    result++;
                }
            }
            return result;
        }

        /// <summary>
        /// An item counts as deprecated if any of its properties is Deprecated, DeprecatedRename or
        /// DeprecatedUpdate, whatever that property's parameters.
        /// </summary>
        private bool IsDeprecated(ModuleItem item)
        {
            foreach (ObjectProperty nxtProperty in item.Properties)
            {
                if (nxtProperty.Expression.NameID == NamesProperties.Deprecated)
                {
                    return true;
                }

                if (nxtProperty.Expression.NameID == NamesProperties.DeprecatedRename)
                {
                    return true;
                }
                if (nxtProperty.Expression.NameID == NamesProperties.DeprecatedUpdate)
                {
                    return true;
                }
            }

            return false;
        }

        private IEnumerable<IErrorMessage> ValidateLocalObjects()
        {
            // Keys are "owner name - container name"; values count the Local module items from
            // that container.
            Dictionary<string, int> owners = new Dictionary<string, int>();
            int localNamespaceCount = 0;
            //validate each object list
            foreach (PelvetroObjectTypeList nxtObjDef in buildData.ObjectList)
            {
                if (MathCommon.NameList.GetNamespaceName(nxtObjDef.NameID) == "Local")
                {
                    foreach (IObjectDefinition nxtDef in nxtObjDef.Items)
                    {
                        if (nxtDef is PelvetroObjectDefinition symObjDef)
                        {
                            foreach (ModuleItemContainer moduleItem in symObjDef.ModuleItems)
                            {
                                // Owner resolves the member that holds the module item's
                                // container, which supplies the first part of the key.
                                var owner = dataProvider.Doc.ActiveLinkList.Owner(moduleItem.Container);
                                string nextString = owner.Member.Name + " - " + moduleItem.Container.Member.Name;
                                if (!owners.ContainsKey(nextString))
                                {
                                    owners.Add(nextString, 0);
                                }

                                owners[nextString] += 1;
                            }
                        }
                    }

                    // Counts object names in the Local namespace, not module items, so this number
                    // can be smaller than the sum of the per-container counts.
                    localNamespaceCount++;
                }
            }

            if (localNamespaceCount > 0)
            {
                string message = $"Object defintions ({localNamespaceCount}) were found in the Local namespace. It's recommended that you don't create objects in the Local namespace.";

                foreach (string nxt in owners.Keys.OrderBy(nxt => nxt))
                {
                    message += $"\n   {nxt} ({owners[nxt]})";
                }

                yield return new ErrorMessage("Object validator", message);

            }

        }

    }
}
