/*
 * Reports problems with command definitions as plain error messages. Validate first looks at every
 * object list in the build data that has a matching command. It reports commands the provider
 * returned as PelvetroCommandError, and shortcuts that appear in the application's key
 * assignments. It then checks that nine commands the editor relies on are defined. GetErrorMessage
 * turns a PelvetroCmdValidation value into readable text for the flagged commands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.DataController
{
    internal class SymCommandValidator : IBuildValidator
    {
        private readonly static string validatorName = "Commands Validator";
        private readonly SymBuildData buildData;
        private readonly IDataProvider dataProvider;
        public SymCommandValidator (SymBuildData buildData, IDataProvider dataProvider)
        {
            this.buildData = buildData;
            this.dataProvider = dataProvider;
        }
        public IEnumerable<IErrorMessage> Validate()
        {
            // Both sets of checks run lazily in order: every name-related error is yielded before
            // any required-command error.
            foreach (IErrorMessage nxtValidation in ValidateCommandNames())
            {
                yield return nxtValidation;
            }
            foreach (IErrorMessage nxtError in ValidateRequiredCommands())
            {
                yield return nxtError;
            }
        }
        /// <summary>
        /// Two kinds of absence are checked. ApplyTextStyle and TextInput fail only when GetCommand
        /// returns null. The other seven fail only when the result is a PelvetroCommandDefault, so
        /// a null for one of those seven passes, because the is test is false for null.
        /// </summary>
        private IEnumerable<IErrorMessage> ValidateRequiredCommands()
        {
            if (dataProvider.GetCommand(NamesCommands.ApplyTextStyle) == null)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.ApplyTextStyle);
            }
            PelvetroCommand cmd = dataProvider.GetCommand(NamesCommands.Backspace);
            if (cmd is PelvetroCommandDefault)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.Backspace);
            }
            cmd = dataProvider.GetCommand(NamesCommands.Copy);
            if (cmd is PelvetroCommandDefault)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.Copy);
            }
            cmd = dataProvider.GetCommand(NamesCommands.Cut);
            if (cmd is PelvetroCommandDefault)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.Cut);
            }
            cmd = dataProvider.GetCommand(NamesCommands.Delete);
            if (cmd is PelvetroCommandDefault)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.Delete);
            }
            cmd = dataProvider.GetCommand(NamesCommands.Enter);
            if (cmd is PelvetroCommandDefault)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.Enter);
            }
            cmd = dataProvider.GetCommand(NamesCommands.Insert);
            if (cmd is PelvetroCommandDefault)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.Insert);
            }
            cmd = dataProvider.GetCommand(NamesCommands.Paste);
            if (cmd is PelvetroCommandDefault)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.Paste);
            }
            if (dataProvider.GetCommand(NamesCommands.TextInput) == null)
            {
                yield return BuildRequiredCommandErrorMessage(NamesCommands.TextInput);
            }
        }
        /// <summary>
        /// The message uses only the plain name from the name list, without its namespace.
        /// </summary>
        private IErrorMessage BuildRequiredCommandErrorMessage(int cmdNameId)
        {
            string cmdName = MathCommon.NameList.GetName(cmdNameId);
            string message = $"The {cmdName} command is not defined.";
            return new ErrorMessage(validatorName, message);
        }
        /// <summary>
        /// Each object type list whose NameID maps to a command is checked, and lists with no
        /// command are skipped. An error command takes precedence, so its shortcut is not examined.
        /// </summary>
        private IEnumerable<IErrorMessage> ValidateCommandNames()
        {
            foreach (PelvetroObjectTypeList objDefList in buildData.ObjectList)
            {
                PelvetroCommand cmd = this.dataProvider.GetCommand(objDefList.NameID);
                if (cmd != null)
                {
                    if (cmd is PelvetroCommandError cmdError)
                    {
                        // Update on the error command supplies the specific validation result,
                        // which picks the message text.
                        PelvetroCmdValidation validationResult = cmdError.Update();
                        string itemName = MathCommon.NameList.GetName(cmd.NameID);
                        string message = GetErrorMessage(validationResult, itemName);
                        yield return new ErrorMessage(validatorName, message);
                    }
                    else if ((cmd.Shortcut != null) && KeyAssignments.Contains(cmd.Shortcut))
                    {
                        yield return this.BuildInvalidShortcutErrorMessage(cmd);
                    }
                }
            }
        }
        /// <summary>
        /// Names the command as namespace.name and shows the keystroke by its DisplayString. It is
        /// only called once Shortcut is known to be non-null.
        /// </summary>
        private IErrorMessage BuildInvalidShortcutErrorMessage(PelvetroCommand cmd)
        {
            string objName = MathCommon.NameList.GetNamespaceName(cmd.NameID);
            string cmdName = MathCommon.NameList.GetName(cmd.NameID);
            string message = $"Command {objName}.{cmdName} has an invalid shortcut assigned to it.  The keystroke {cmd.Shortcut.DisplayString} is used by the " +
                $"application.";
            return new ErrorMessage(validatorName, message);
        }
        /// <summary>
        /// Each case sets a format string whose {0} receives the item name. A value with no case
        /// keeps the empty string, so the result is empty.
        /// </summary>
        public string GetErrorMessage(PelvetroCmdValidation validation, string itemName)
        {
            string message = string.Empty;
            switch (validation)
            {
                case PelvetroCmdValidation.MoreThanOneFunction:
                    message = "The command {0} is invalid, a command can only have one Function property";
                    break;
                case PelvetroCmdValidation.InvalidItem:
                    message = "The command {0} is invalid, the object definition is null";
                    break;
                case PelvetroCmdValidation.InvalidFunction:
                    message = "The command {0} is invalid, the Function property is invalid";
                    break;
                case PelvetroCmdValidation.MoreThanOneCommandParameters:
                    message = "The command {0} is invalid, a command can only have one CommandParameters property";
                    break;
                case PelvetroCmdValidation.InvalidCommandParameter:
                    message = "The command {0} is invalid, the CommandParameters property is invalid";
                    break;
                case PelvetroCmdValidation.InvalidCommand:
                    message = "The command {0} is invalid";
                    break;
                case PelvetroCmdValidation.MoreThanOneExpressionType:
                    message = "The command {0} is invalid, a command can only have one ExpressionType property";
                    break;
                case PelvetroCmdValidation.InvalidExpressionType:
                    message = "The command {0} is invalid, the ExpressionType property is invalid";
                    break;
                case PelvetroCmdValidation.InvalidExpressionTypeParameter:
                    message = "The command {0} is invalid, the parameter of the ExpressionType property is invalid";
                    break;
                case PelvetroCmdValidation.MoreThanOneCommandTarget:
                    message = "The command {0} is invalid, a command can only have one CommandTarget property";
                    break;
                case PelvetroCmdValidation.InvalidCommandTarget:
                    message = "The command {0} is invalid, the parameter of the CommandTarget property is invalid";
                    break;
            }
            return string.Format(message, itemName);
        }
    }
}
