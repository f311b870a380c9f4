/*
 * Runs the build-time validators and sends their findings to the shared MathCommon.ErrorManager.
 * Construction clears existing errors through a command on the data provider, so earlier errors
 * are gone before ValidateSubtypes or ValidateBuildData report new ones. ValidateBuildData also
 * publishes the build data's deprecated results.
 */
using System.Collections.Generic;
using System.Linq;
using Zenlavik.Engine;

namespace Zenlavik.DataController
{
    class SymBuildValidator
    {
        private readonly IDataProvider dataProvider;
        private readonly List<IBuildValidator> validatorList = new List<IBuildValidator>();

        public SymBuildValidator(IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
            NotifyClearErrorsCommand notifyCommand = new NotifyClearErrorsCommand();
            dataProvider.ProcessCommand(notifyCommand);
        }

        internal void ValidateSubtypes()
        {
            SubtypeValidator subtypeValidator = new SubtypeValidator(dataProvider);
            var errorList = subtypeValidator.Validate().ToList();
            if (errorList.Count > 0)
            {
                MathCommon.ErrorManager.AddRange(errorList);
            }
        }

        internal void ValidateBuildData(SymBuildData buildData)
        {
            validatorList.Add(new ObjectDefinitionValidator(buildData, dataProvider));
            validatorList.Add(new DeprecatedObjectValidator(buildData, dataProvider));
            validatorList.Add(new DeprecatedRenameValidator(buildData, dataProvider));
            validatorList.Add(new DeprecatedUpdateValidator(buildData, dataProvider));
            validatorList.Add(new NamespaceValidator(buildData));
            validatorList.Add(new BuiltInFunctionValidator(buildData));
            validatorList.Add(new TypeDefinitionValidator(buildData, dataProvider));
            validatorList.Add(new SymCommandValidator(buildData, dataProvider));
            validatorList.Add(new DocumentSettingsValidator(dataProvider));
            validatorList.Add(new ExpressionValidator(dataProvider));

            // The location validator is optional; when it is set, it runs last.
            if (MathCommon.LocationValidator != null)
            {
                validatorList.Add(MathCommon.LocationValidator);
            }

            // Messages are gathered in a local list and handed over only after every validator
            // finishes. If any validator throws, including while its results are being enumerated,
            // messages from the earlier validators are dropped and a single Severe exception
            // message is recorded instead.
            try
            {
                var errorMessageList = new List<IErrorMessage>();
                foreach (var validator in validatorList)
                {
                    errorMessageList.AddRange(validator.Validate());
                }

                if (errorMessageList.Count > 0)
                {
                    MathCommon.ErrorManager.AddRange(errorMessageList);
                }
            }
            catch (System.Exception e)
            {
                ExceptionErrorMessage exceptionErrorMessage = new ExceptionErrorMessage(ErrorMessageLevel.Severe, "Validate", e);
                MathCommon.ErrorManager.Add(exceptionErrorMessage);
            }

            // This runs whether or not validation threw.
            MathCommon.DeprecatedData.DeprecatedResults = buildData.DeprecatedResults;
        }
    }
}
