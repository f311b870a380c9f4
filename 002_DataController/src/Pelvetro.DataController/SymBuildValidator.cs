/*
 * Runs the build-time validators against the data provider and build data, and reports their
 * findings into the provider's error list. Create an instance before calling either validation
 * method, because the constructor may clear earlier errors. ValidateSubtypes and ValidateBuildData
 * each gather the full error list before adding any entry.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    internal class SymBuildValidator
    {
        private readonly IDataProvider dataProvider;
        private readonly List<IBuildValidator> validatorList = new List<IBuildValidator>();
        public SymBuildValidator(IDataProvider dataProvider, BuildType whichBuild)
        {
            this.dataProvider = dataProvider;
            // Every build except the initial one starts by clearing the provider's existing
            // errors, so results from an earlier build do not remain.
            if (whichBuild != BuildType.InitialBuild)
            {
                NotifyClearErrorsCommand cmd = new NotifyClearErrorsCommand();
                this.dataProvider.ProcessCommand(cmd);
            }
        }
        internal void ValidateSubtypes()
        {
            SubtypeValidator validator = new SubtypeValidator(dataProvider);
            // ToList enumerates the iterator fully, which is what makes SubtypeValidator disable
            // clauses and send its change notification.
            List<IErrorMessage> errorList = validator.Validate().ToList();
            if (errorList.Count > 0)
            {
                foreach (IErrorMessage error in errorList)
                {
                    dataProvider.AddErrorToErrorList(error);
                }
            }
        }
        internal void ValidateBuildData(SymBuildData buildData)
        {
            validatorList.Add(new ObjectDefinitionValidator(buildData, this.dataProvider));
            validatorList.Add(new DeprecatedObjectValidator(buildData, this.dataProvider));
            validatorList.Add(new DeprecatedRenameValidator(buildData, this.dataProvider));
            validatorList.Add(new DeprecatedUpdateValidator(buildData, this.dataProvider));
            validatorList.Add(new NamespaceValidator(buildData));
            validatorList.Add(new BuiltInFunctionValidator(buildData));
            validatorList.Add(new TypeDefinitionValidator(buildData, this.dataProvider));
            validatorList.Add(new SymCommandValidator(buildData, dataProvider));
            validatorList.Add(new DocumentSettingsValidator(this.dataProvider));
            validatorList.Add(new ExpressionValidator(this.dataProvider));
            if (MathCommon.LocationValidator != null)
            {
                validatorList.Add(MathCommon.LocationValidator);
            }
            // Errors are added only after every validator has run. If any validator throws, the
            // errors gathered so far are dropped and a single ApplicationException-level message
            // is added instead.
            try
            {
                List<IErrorMessage> errorList = new List<IErrorMessage>();
                foreach (IBuildValidator validator in validatorList)
                {
                    errorList.AddRange(validator.Validate());
                }
                if (errorList.Count > 0)
                {
                    foreach (IErrorMessage error in errorList)
                    {
                        dataProvider.AddErrorToErrorList(error);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionErrorMessage err = new ExceptionErrorMessage(ErrorMessageLevel.ApplicationException, "Validate", ex);
                this.dataProvider.AddErrorToErrorList(err);
            }
            // Runs whether or not validation threw.
            MathCommon.DeprecatedData.DeprecatedResults = buildData.DeprecatedResults;
        }
    }
}
