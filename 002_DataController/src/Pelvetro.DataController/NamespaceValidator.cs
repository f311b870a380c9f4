/*
 * Checks the object lists in buildData against namespace rules and yields errors and warnings. A
 * definition in the "NamespaceObjects" namespace that is not itself a namespace must have result
 * type Namespace and at most one parameter. A namespace definition with more than one item gets a
 * duplicate warning, and a name that defines a namespace while having other definitions is also
 * warned.
 */
using System.Collections.Generic;
using System.Linq;

using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    internal class NamespaceValidator : IBuildValidator
    {
        private static readonly string validatorName = "Namespace Validator";
        private readonly SymBuildData buildData;

        public NamespaceValidator(SymBuildData buildData)
        {
            this.buildData = buildData;
        }

        public IEnumerable<IErrorMessage> Validate()
        {
            //validate each object list
            foreach (PelvetroObjectTypeList nxtObjDef in buildData.ObjectList)
            {
                int itemCount = 0;
                bool isNamespace = false;
                // ns is the namespace the object name lives in; namespaceName is the object's own
                // name, used in the messages.
                string ns = MathCommon.NameList.GetNamespaceName(nxtObjDef.NameID);
                string namespaceName = MathCommon.NameList.GetName(nxtObjDef.NameID);
                foreach (IObjectDefinition nxtDef in nxtObjDef.Items)
                {
                    // Every definition is cast to PelvetroObjectDefinition; any other
                    // IObjectDefinition here would throw InvalidCastException.
                    PelvetroObjectDefinition symObjDef = (PelvetroObjectDefinition)nxtDef;
                    itemCount += symObjDef.SymItems.Count();
                    if (symObjDef.IsNamespace)
                    {
                        isNamespace = true;
                    }

                    if (ns == "NamespaceObjects")
                    {
                        if (!symObjDef.IsNamespace)
                        {
                            if (nxtDef.TypeDefinition.ResultType.NameID != NamesTypes.Namespace)
                            {
                                string message = $@"Invalid namespace: ""{namespaceName}"" - namespaces must have type of Namespace.";
                                yield return new ObjectValidationError(validatorName, message, nxtDef, ErrorMessageLevel.Error);
                            }

                            if (nxtDef.TypeDefinition.ParameterCount > 1)
                            {
                                string message = $@"Invalid namespace: ""{namespaceName}"" - namespaces can't have more than one parameter.";
                                yield return new ObjectValidationError(validatorName, message, nxtDef, ErrorMessageLevel.Error);
                            }
                        }

                    }

                    // Issued for each definition, so each offending definition in a list adds its
                    // own warning.
                    if (symObjDef.IsNamespace && symObjDef.SymItems.Count() > 1)
                    {
                        string message = $@"Duplicate namespace: ""{namespaceName}"" - namespace is defined in more than one location.";
                        yield return new ObjectListValidationError(validatorName, message, nxtObjDef, ErrorMessageLevel.Warning);
                    }
                }

                // isNamespace is set if any definition in the list is a namespace, so one
                // namespace definition among two or more definitions triggers this warning once
                // for the list.
                if (isNamespace && nxtObjDef.Items.Count() > 1)
                {
                    string message = $@"Invalid namespace: ""{namespaceName}"" - objects names that define a namespace shouldn't also be reused in other object definitions.";
                    yield return new ObjectListValidationError(validatorName, message, nxtObjDef, ErrorMessageLevel.Warning);
                }
            }
        }
    }
}
