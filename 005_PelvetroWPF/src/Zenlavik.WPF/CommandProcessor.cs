/*
 * Turns a command into edits on the module content. ProcessSymCommand maps a command expression to
 * a SymCommand through the data provider, and ProcessCommand runs one and then finishes the step.
 * Process builds a CommandFunctionInfo, then does one of three things: queues a command-list group
 * notification, runs the function over entries built from the highlights, or tries each
 * alternative of a multiple command in turn. ProcessObject checks each result and sends it to the
 * autocomplete window, to another command, or to ProcessResult, which writes the result and
 * collects clipboard and setting requests. Clipboard requests build up in one shared field, which
 * only ProcessCommand writes out and clears. CommandGroupInfo and ProcessInfo carry the flags and
 * position data that the entries and the document share during one run.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;
using Zenlavik.VisualDisplay;

namespace Zenlavik.WPF {
    /// <summary>
    /// Bound to one module content for its whole life. Also holds the clipboard expressions that
    /// command results queue up between calls.
    /// </summary>
    public class CommandProcessor {



        /// <summary>
        /// Created by ParseResultClipboard the first time it is needed and filled from Clipboard
        /// parameters of a CommandResult. It is written out and emptied only after ProcessCommand
        /// succeeds, and Process throws if it still holds data when the next command starts.
        /// </summary>
        private ClipboardExpressionList clipExpressions = null;

        /// <summary>
        /// The module content.
        /// </summary>
        private readonly EditableContentBase moduleContent;

        /// <summary>
        /// Read through moduleContent on every use, so it follows whatever provider the content
        /// exposes at that moment.
        /// </summary>
        private IDataProvider DataProvider => moduleContent.DataProvider;



        public CommandProcessor(EditableContentBase moduleContent) {
            this.moduleContent = moduleContent;
        }



        /// <summary>
        /// Process the 'command' possibly
        /// resulting in an updated expression.
        /// </summary>
        /// <param name="cmdExpr"></param>
        public bool ProcessSymCommand(MathOnlyObj cmdExpr, MathOnlyObj addedParameters = null) {
            int cmdNameId = cmdExpr.NameID;
            // An AutocompleteShortcut with exactly two parameters wraps the real command in its
            // first parameter, so that command's name is used for the lookup. With any other
            // parameter count, the shortcut's own name is looked up.
            if(cmdNameId == NamesActiveDotCommands.AutocompleteShortcut && cmdExpr.ParameterCount == 2) {
                cmdNameId = cmdExpr.Parameter(1).NameID;
            }
            // The name id is passed through RootNamespace before the lookup, so GetCommand
            // receives the mapped id, not the raw one.
            cmdNameId = MathCommon.NameList.RootNamespace(cmdNameId);
            var command = DataProvider.GetCommand(cmdNameId);
            if(command != null) {
                // Calls Process directly, not ProcessCommand. So the clipboard flush, the
                // autocomplete display and the default-group notification are not done on this
                // path.
                return Process(command, addedParameters);
            }
            else {
                // An unknown command is reported to the user and counts as not processed.
                UICommon.ShowCmdNotFoundMessage(cmdNameId);
                return false;
            }
        }

        /// <summary>
        /// Process the 'command' possibly
        /// resulting in an updated expression.
        /// </summary>
        /// <param name="cmdExpr"></param>
        public bool ProcessCommand(SymCommand command, MathOnlyObj addedParameters) {
            
            // After a success the steps run in this order: flush queued clipboard expressions,
            // show any autocomplete list that ProcessObject queued, then return the command list
            // to its default group unless the command is TextInput.
            if(Process(command, addedParameters)) {
                ProcessClipboardExpressions();
                if(moduleContent.AutoComplete != null && moduleContent.AutoComplete.HasPending) {
                    moduleContent.AutoComplete.Show();
                }
                if(ShouldGoToDefaultCommandGroup(command)) {
                    DataProvider.ProcessCommand(new NotifyCommandListDefaultCommand());
                }
                return true;
            }
            else {
                return false;
            }
        }

        private bool ShouldGoToDefaultCommandGroup(SymCommand command) {
            // TextInput is the only command that leaves the command list on its current group.
            // Every other command resets it.
            if(command.NameID == NamesCommands.TextInput) {
                return false;
            }
            return true;
        }

        private bool Process(SymCommand command, MathOnlyObj addedParameters = null) {

            // Leftover clipboard data means the previous command's results were never flushed by
            // ProcessCommand, so processing stops here instead of mixing two commands' clipboard
            // output.
            if(clipExpressions != null && clipExpressions.HasClipboardData) {
                throw new Exception("Clipboard data found from previous command.");
            }


            // create function: Includes called expressions.
            var context = BuildCommandInfo(command, addedParameters);
            if(context.Command is SymCommandFunction function) {
                // A function aimed at the command list or command groups changes what the list
                // shows. It is not run against the content.
                if(function.CommandTarget == NamesProperties.CommandList || function.CommandTarget == NamesProperties.CommandGroups) {
                    // ProcessToCommandList always returns false, so this branch never reports
                    // success and falls through to the final return false.
                    if(ProcessToCommandList(function.NameID)) {
                        return true;
                    }
                }
                else {
                    if(ProcessObject(context)) {
                        return true;
                    }
                }
            }
            else if(context.Command is SymCommandMultiple multiple){
                // The alternatives are resolved against the library containers and tried in order,
                // each without the added parameters. The first one that processes wins and the
                // rest are skipped.
                var commandList = multiple.GetCommandList(DataProvider.GetLibraryContainers().ToList());
                foreach(var command1 in commandList) {
                    if(Process(command1)) {
                        return true;
                    }
                }
            }
            return false;
        }

        private bool ProcessToCommandList(int cmdNameId) {
            // The group notification is queued at Background priority, so it runs later on the UI
            // dispatcher, not inside this call. If Application.Current is null, nothing is queued.
            Application.Current?.Dispatcher.BeginInvoke(
                DispatcherPriority.Background,
                new Action(delegate {
                    DataProvider.ProcessCommand(new NotifyCommandListGroupCommand(cmdNameId));
                }));
            return false;
        }


        private void ProcessClipboardExpressions() {
            if(clipExpressions != null && clipExpressions.HasClipboardData) {
                // The whole batch goes out as one data object, and the list is then cleared so the
                // check at the start of Process passes next time.
                SymExpressionClipboard.SetDataObject(clipExpressions.BuildDataObject());
                clipExpressions.Clear();
            }
        }

        private CommandFunctionInfo BuildCommandInfo(SymCommand command, MathOnlyObj addedParameters) {
            // Order matters here: module settings and a default TypeInferenceConfig are applied
            // before the added parameters, which may be null.
            var functionInfo = new CommandFunctionInfo(command, DataProvider, moduleContent.TypeComparer);
            var theModuleSettings = moduleContent.BuildModuleSettings();
            functionInfo.UpdateModuleSettings(theModuleSettings);
            var theConfig = new TypeInferenceConfig();
            functionInfo.UpdateTypeInferencerConfig(theConfig);
            functionInfo.AddParameter(addedParameters);
            return functionInfo;
        }


        /// <summary>
        /// Process the command function on the current
        /// context expression or expressions.
        /// </summary>
        /// <param name="functionInfo"></param>
        /// <returns></returns>
        private bool ProcessObject(CommandFunctionInfo functionInfo) {

            // Becomes true if any entry produced a result, even one that later failed validation,
            // or if any warning or error was raised.
            var didProcess = false;
            // One group info is shared by every entry in this run, so flags that one entry's
            // processing sets on it carry over to the later entries.
            var groupInfo = new CommandGroupInfo(this, functionInfo.Comparer);


            // This may import other commands functions.
            // 1. Get the list (highlighted?') of content to process.
            foreach(var entry in BuildEntries(functionInfo)) {
                // build expression data: all expressions have highlight property
                var processExpr = entry.GetProcessExpr();
                // Entries that supply no expression are skipped silently and do not affect
                // didProcess.
                if(processExpr != null) {
                    var resultExpr = functionInfo.ProcessExpression(processExpr, DataProvider);
                    if(resultExpr != null && !functionInfo.ErrorMessage.HasError) {
                        // Whole-expression commands convert display objects, and highlight-based
                        // commands convert highlight objects, matching how BuildEntries chose the
                        // entries.
                        var convertedResult = functionInfo.ExpressionType == ExpressionParameterType.FullExpressions ? 
                                            MathOnlyObj.ConvertDisplayObjects(resultExpr) : 
                                            MathOnlyObj.ConvertHighlightObjects(resultExpr);
                        // expr has highlight indicator
                        convertedResult.Flatten(moduleContent.TypeComparer);
                        //20200228 To avoid over-writing any font settings required by the command, we don't SetDefaultRecursive()
                        convertedResult.FromDataNamespace(functionInfo.Comparer);
                        // Validation can add errors or warnings, and it can rename
                        // active-namespace objects inside convertedResult in place.
                        ValidateResult(convertedResult, functionInfo);
                        if(!functionInfo.ErrorMessage.HasError) {
                            // A result with a ShowList is queued for the autocomplete window,
                            // which ProcessCommand shows later. An active command is run
                            // recursively. Anything else is applied to the entry.
                            if(MathOnlyObj.HasShowList(convertedResult)) {
                                var autocompleteCommand = new AutocompleteListCommand(entry, convertedResult, groupInfo);
                                moduleContent.AutoComplete.AddPending(autocompleteCommand, autocompleteCommand.GetAutocompleteLocator(moduleContent));
                            }
                            else if(IsActiveCommand(convertedResult)) {
                                ProcessSymCommand(convertedResult);
                            }
                            else {
                                ProcessResult(entry, convertedResult, groupInfo);
                            }
                        }
                        // Set even when validation found an error, because the result itself came
                        // back non-null.
                        didProcess = true;
                    }

                    // Any warning or error stops the loop after one message. Entries already
                    // handled keep their changes, and the remaining entries are not processed.
                    if(functionInfo.ErrorMessage.HasWarnings || functionInfo.ErrorMessage.HasError) {
                        didProcess = true;
                        UICommon.ShowErrorMessage(functionInfo.ErrorMessage.BuildErrorString());
                        break;
                    }
                }
            }
            return didProcess;
        }

        /// <summary>
        /// entry - null means no context
        /// </summary>
        /// <param name="entry"></param>
        /// <param name="resultExpr"></param>
        /// <param name="groupInfo"></param>
        internal void ProcessResult(ProcessEntryBase entry, MathOnlyObj resultExpr, CommandGroupInfo groupInfo) {

            // ShowList objects should have been resolved by the autocomplete window before this
            // point, so finding one here aborts with nothing applied.
            if(MathOnlyObj.HasShowList(resultExpr)) {
                UICommon.ShowErrorMessage("A ShowList or ShowListCommand object was found in the result expression. These objects should have been removed by the autocomplete window.");
                return;
            }

            // A CommandResult with parameters is unpacked. An Expression parameter replaces the
            // entry's result as a whole. Otherwise each HighlightExpression value replaces one
            // highlighted entry, in order.
            if(resultExpr.NameID == NamesActiveDotCode.CommandResult && resultExpr.ParameterCount > 0) {
                var expression = GetExpressionParameter(resultExpr);
                if(expression != null) {
                    entry.ProcessResult(expression, groupInfo);
                }
                else {
                    // Materialized as a list because values are consumed from the front. For
                    // example, with three highlighted entries and two values, the first two
                    // entries are replaced and the loop ends before the third.
                    var highlightParameters = GetHighlightExpressionParameters(resultExpr).ToList();
                    foreach(var hltEntry in GetHighlightedEntries(entry)) {
                        if(highlightParameters.Count == 0) {
                            break;
                        }
                        MathExpressionContent origExpr = null;
                        // Only these two entry kinds expose an original expression. Any other
                        // highlighted entry is skipped without using up a value.
                        if(hltEntry is ProcessExpressionEntry variableEntry) {
                            origExpr = variableEntry.OriginalExpr;
                        }
                        else if(hltEntry is ProcessExpressionEntryDocument documentEntry) {
                            origExpr = documentEntry.OriginalExpr;
                        }

                        // Highlighted expression entries are used to replace highlighted
                        // expressions

                        if(origExpr != null) {
                            // The replacement location is rebuilt from the highlight property
                            // still present in the original expression. The entry's own location
                            // is not used.
                            var origHlt = origExpr.HighlightExpression.MathExpr;
                            var origProperty = origHlt.FindHighlightProperty();

                            // When processing an expression location, the highlight becomes
                            // the new expression and whatever object the highlight is replaced 
                            // by is ignored.
                            var hltLocation = MathLocation.Create(origHlt, origProperty);
                            // Uses the front value, then removes it so the next highlighted entry
                            // gets the next one.
                            hltEntry.ReplaceExpressionAtLocation(highlightParameters[0], hltLocation, groupInfo);
                            highlightParameters.RemoveAt(0);
                        }
                    }
                }

                // A second pass, independent of the Expression and HighlightExpression handling.
                // Clipboard and Setting parameters are handled only when they have exactly one
                // parameter, and any other kind is ignored here.
                foreach(var commandResultParameter in resultExpr) {
                    if(commandResultParameter.NameID == NamesActiveDotCode.Clipboard && commandResultParameter.ParameterCount == 1) {
                        ParseResultClipboard(commandResultParameter.Parameter(1));
                    }
                    else if(commandResultParameter.NameID == NamesActiveDotCode.Setting && commandResultParameter.ParameterCount == 1) {
                        // The setting is wrapped in a new MathOnlyObj and converted to the data
                        // namespace with the group's comparer before parsing.
                        var settingCopy = new MathOnlyObj(commandResultParameter.Parameter(1));
                        settingCopy.ToDataNamespace(groupInfo.Comparer);
                        // A command may set Notations and the NotationWindow.
                        // Settings like language probably should be assigned to all modules.
                        ParseResultSetting(settingCopy);
                    }
                }
            }
            else {
                // A plain expression, or a CommandResult with no parameters, goes to the entry
                // unchanged.
                entry.ProcessResult(resultExpr, groupInfo);
            }

            // 6. Delete empty containers if no processing left.
            if(moduleContent is DocumentModuleContent documentContent) {
                // Only document modules have containers to delete. The ProcessInfo built here
                // carries the shared group info and no entry position.
                var processInfo = new ProcessInfo(documentContent, groupInfo);
                documentContent.DeleteUnnecessaryContainers(processInfo);
            }

            // Caret and scroll behaviour follow the flags the entries left on the shared group
            // info.
            var highlightChange = new NotifyHighlightChange(true) {
                UpdateCaretXPos = groupInfo.UpdateCaretXPos,
                BringIntoView = groupInfo.BringIntoView,
                UpdateProperties = true // re-create if not set to false
            };
            moduleContent.ProcessCommand(highlightChange);
        }

        private MathOnlyObj GetExpressionParameter(MathOnlyObj resultExpr) {
            foreach(var parameter in resultExpr) {
                // Returns the content of the first Expression parameter that has exactly one
                // parameter, or null if there is none. ValidateCommandResult already rejects
                // results with more than one Expression parameter.
                if(parameter.NameID == NamesActiveDotCode.Expression && parameter.ParameterCount == 1) {
                    return parameter.Parameter(1);
                }
            }
            return null;
        }

        /// <summary>
        /// Find all the 'Highlight' Expressions and return the contents.
        /// </summary>
        /// <param name="resultExpr"></param>
        /// <returns></returns>
        private IEnumerable<MathOnlyObj> GetHighlightExpressionParameters(MathOnlyObj resultExpr) {
            // Lazy and in parameter order. ProcessResult calls ToList on it before consuming
            // values from the front.
            foreach(var parameter in resultExpr) {
                if(parameter.NameID == NamesActiveDotCode.HighlightExpression && parameter.ParameterCount == 1) {
                    yield return parameter.Parameter(1);
                }
            }
        }

        /// <summary>
        /// Gets the highlighted entries of an entry.
        /// </summary>
        /// <returns>The highlighted entries.</returns>
        /// <param name="entry">Entry.</param>
        IEnumerable<ProcessEntryBase> GetHighlightedEntries(ProcessEntryBase entry) {
            // Forwards the entry's own enumeration one item at a time.
            foreach(var highlightedEntry in entry.GetHighlightedEntries()) {
                yield return highlightedEntry;
            }
        }

        /// <summary>
        /// Performs on an expression output by worksheet 'commands.'
        /// </summary>
        /// <param name="resultExpr"></param>
        private void ValidateResult(MathOnlyObj resultExpr, CommandFunctionInfo functionInfo) {
            // Three shapes are checked differently: a CommandResult wrapper, a bare active
            // command, or any other expression.
            var errorMessages = functionInfo.ErrorMessage;
            if(resultExpr.NameID == NamesActiveDotCode.CommandResult) {
                ValidateCommandResult(resultExpr, functionInfo);
            }
            else if(IsActiveCommand(resultExpr)) {
                CheckActiveCommand(resultExpr, errorMessages);
            }
            else {
                CheckExpression(resultExpr, errorMessages);
            }
        }

        private void ValidateCommandResult(MathOnlyObj resultExpr, CommandFunctionInfo functionInfo) {
            // 1. Empty expression with no parameters not valid.
            // 2. Check each commandResult parameter has one parameter.
            // 3. Check each parameter doesn't have errors.
            var errorMessages = functionInfo.ErrorMessage;
            int expressionCount = 0;
            int highlightCount = 0;
            // Counted first so the structural rules below can compare the Expression and
            // HighlightExpression totals.
            foreach(var commandResultParameter in resultExpr) {
                if(commandResultParameter.NameID == NamesActiveDotCode.HighlightExpression) {
                    highlightCount++;
                }
                else if(commandResultParameter.NameID == NamesActiveDotCode.Expression) {
                    expressionCount++;
                }
            }

            // These rules form an if/else chain, so at most one structural error is added. The
            // loop after it still checks every parameter.
            if(resultExpr.ParameterCount == 0) {
                errorMessages.AddError("A command result with no parameters is not valid.");
            }
            else if(expressionCount > 0 && highlightCount > 0) {
                errorMessages.AddError("A command result can't have both an Expression parameter and a HighlightExpression parameter.");
            }
            else if(expressionCount > 1) {
                errorMessages.AddError("A command result can't have more than one Expression parameter.");
            }

            foreach(var commandResultParameter in resultExpr) {
                CheckValidCommandResultParam(commandResultParameter, errorMessages);
            }
        }

        /// <summary>
        /// Check a parameter of a command result returned from a user command.
        /// </summary>
        /// <param name="commandResultExpr"></param>
        /// <param name="errorMessages"></param>
        private void CheckValidCommandResultParam(MathOnlyObj commandResultExpr, CommandFunctionError errorMessages) {
            // Every parameter, whatever its kind, must have exactly one parameter. Only the
            // content of Expression and HighlightExpression parameters is checked further, so
            // Clipboard and Setting values get only this count check.
            if(commandResultExpr.ParameterCount != 1) {
                errorMessages.AddError("Every command result parameter must have one parameter.");
            }
            else if(commandResultExpr.NameID == NamesActiveDotCode.HighlightExpression ||
                commandResultExpr.NameID == NamesActiveDotCode.Expression) {
                CheckExpression(commandResultExpr.Parameter(1), errorMessages);
            }
        }

        /// <summary>
        /// Check a ShowListCommand object returned from a user command.
        /// </summary>
        /// <param name="resultExpr"></param>
        /// <param name="errorMessages"></param>
        private void CheckValidShowListCommand(MathOnlyObj resultExpr, CommandFunctionError errorMessages) {
            // A ShowListCommand needs exactly three parameters, and its second one is the list of
            // options. An empty list and a list holding an active command each add an error. The
            // check stops at the first active command found.
            if(resultExpr.ParameterCount == 3) {
                var commands = resultExpr.Parameter(2);
                if(commands.ParameterCount == 0) {
                    errorMessages.AddError("The list in the ShowListCommand object must contain at least one item.");
                }
                foreach(var command in commands) {
                    if(IsActiveCommand(command)) {
                        errorMessages.AddError("The ShowListCommand object can't have commands in the list of options.");
                        return;
                    }
                }
            }
            else {
                errorMessages.AddError("The ShowListCommand object must have three parameters.");
            }
        }

        private bool IsActiveCommand(MathOnlyObj expr) {
            // For now, all commands are in "Active.Commands" namespace.
            return MathCommon.NameList.GetNamespaceName(expr.NameID) == "Active.Commands";
        }

        /// <summary>
        /// Check for a list of options in an autocomplete list within a command result's
        /// expression parameter. This list can't be nested in another ShowList object.
        /// </summary>
        /// <param name="resultExpr"></param>
        /// <param name="errorMessages"></param>
        private void CheckValidShowList(MathOnlyObj resultExpr, CommandFunctionError errorMessages) {
            // A ShowList needs exactly two parameters, and its second one, the list of options,
            // must be non-empty.
            if(resultExpr.ParameterCount == 2) {
                var optionsList = resultExpr.Parameter(2);
                if(optionsList.ParameterCount == 0) {
                    errorMessages.AddError("The list in the ShowList object must contain at least one item");
                }
            }
            else {
                errorMessages.AddError("The ShowList object must have two parameters.");
            }
        }

        private void CheckActiveCommand(MathOnlyObj resultExpr, CommandFunctionError errorMessages) {
            // AutocompleteShortcut(X, Y) is checked by checking X recursively as a command. Y is
            // not inspected.
            if(resultExpr.NameID == NamesActiveDotCommands.AutocompleteShortcut) {
                if(resultExpr.ParameterCount != 2) {
                    errorMessages.AddError("The AutocompleteShortcut object must have two parameters");
                    return;
                }
                var actualCommand = resultExpr.Parameter(1);
                CheckActiveCommand(actualCommand, errorMessages);
                return;
            }
            // Any other active command must come back bare. Any parameter on it is an error.
            if(resultExpr.ParameterCount > 0) {
                errorMessages.AddError("A command can't have parameters.");
            }
        }

        /// <summary>
        /// Check an expression returned by a command for misplaced ItemList objects,
        /// nested ShowList objects and active code.
        /// </summary>
        /// <param name="resultExpr"></param>
        /// <param name="errorMessages"></param>
        private void CheckExpression(MathOnlyObj resultExpr, CommandFunctionError errorMessages) {

            // Only the root's descendants are searched, so an ItemList at the root itself is
            // allowed.
            if(HasChildItemList(resultExpr)) {
                errorMessages.AddError("An ItemList can only appear at the top of the expression.");
            }

            if(HasNestedShowLists(resultExpr)) {
                errorMessages.AddError("Nesting ShowList expressions is not valid.");
            }

            // Runs even when errors were already added above. It may rename objects inside
            // resultExpr as a side effect.
            CheckExpressionParameters(resultExpr, errorMessages);
        }

        private void CheckExpressionParameters(MathOnlyObj resultExpr, CommandFunctionError errorMessages) {

            // ShowList and ShowListCommand return before the recursion at the end, so their
            // options are not scanned for active namespaces. Their own validators do that check
            // instead.
            if(resultExpr.NameID == NamesActiveDotCode.ShowList) {
                CheckValidShowList(resultExpr, errorMessages);
                return;
            }
            else if(resultExpr.NameID == NamesActiveDotCode.ShowListCommand) {
                CheckValidShowListCommand(resultExpr, errorMessages);
                return;
            }
            else {
                // Updated because isnumber returns ShowIsNumber variables in the Active.Regions namespace
                var nspace = MathCommon.NameList.GetNamespaceName(resultExpr.NameID);
                // Objects in an active namespace, other than Active.Regions, are moved to their
                // root name and reported as a warning. The result is still applied, but the
                // warning makes ProcessObject show a message and stop before the next entry.
                if(nspace != "Active.Regions" && MathOnlyObj.IsActiveNamespace(nspace)) {
                    var nameId = MathCommon.RootNameID(resultExpr.NameID);
                    resultExpr.Rename(nameId);
                    var sb = new System.Text.StringBuilder("A command shouldn't return an expression that contains active code.");
                    sb.AppendLine("The object {0} was moved from the Active namespace to the namespace {1}.");
                    // The message is formatted after Rename, so Name and MemberNamespace describe
                    // the object in its new namespace.
                    errorMessages.AddWarning(string.Format(sb.ToString(), resultExpr.Name, resultExpr.MemberNamespace));
                }
            }

            // Recurses into every parameter, so objects at any depth outside a ShowList are
            // checked and renamed.
            foreach(var parameter in resultExpr) {
                CheckExpressionParameters(parameter, errorMessages);
            }
        }

        /// <summary>
        /// True if an ItemList appears anywhere below the given node, at any depth.
        /// </summary>
        private bool HasChildItemList(MathOnlyObj resultExpr) {
            foreach(var parameter in resultExpr) {
                if(parameter.NameID == NamesActiveDotRegions.ItemList) {
                    return true;
                }
                else if(HasChildItemList(parameter)) {
                    return true;
                }
            }
            return false;
        }

        private bool HasNestedShowLists(MathOnlyObj resultExpr) {
            // A ShowList or ShowListCommand counts as nested when MathOnlyObj.HasShowList is true
            // for any of its parameters. The loop after this repeats the test for every
            // descendant.
            if(resultExpr.NameID == NamesActiveDotCode.ShowList || resultExpr.NameID == NamesActiveDotCode.ShowListCommand) {
                foreach(var parameter in resultExpr) {
                    if(MathOnlyObj.HasShowList(parameter)) {
                        return true;
                    }
                }
            }

            foreach(var parameter in resultExpr) {
                if(HasNestedShowLists(parameter)) {
                    return true;
                }
            }
            return false;
        }

        private List<ProcessEntryBase> BuildEntries(CommandFunctionInfo functionInfo) {
            var list = new List<ProcessEntryBase>();
            // The function's parameter type decides what the entries are: one per highlighted
            // sub-expression, one per distinct top expression, or a single entry covering the
            // whole list.
            switch(functionInfo.ParameterType) {
            case FunctionParameterType.ExpressionWithHighlight:
                // get highlights
                foreach(var content in GetHighlights()) {
                    // Math content gives one entry per highlighted sub-expression inside it. Any
                    // other highlighted content becomes a single entry.
                    if(content is MathExpressionContent mathContent) {
                        // create a MathExpressionEntry for each highlight
                        foreach(var pairLocation in GetHighlightList(mathContent.HighlightExpression.MathExpr,
                                                            mathContent.HighlightExpression.MathExpr)) {
                            list.Add(BuildHighlightExpressionEntry(mathContent, pairLocation, functionInfo));
                        }
                    }
                    else {
                        list.Add(BuildEntry(content, functionInfo));
                    }
                }
                break;
            case FunctionParameterType.FullExpressions:
                // Several highlights under the same top expression collapse into a single entry.
                foreach(var content in BuildTopExpressionEntries().ToList()) {
                    list.Add(BuildEntry(content, functionInfo));
                }
                break;
            case FunctionParameterType.ItemList:
                // Document modules build the list from the top-level entries of the highlights.
                // Other modules hand over the whole module content.
                var itemListEntry = BuildItemListEntry(functionInfo);
                if(itemListEntry != null) {
                    list.Add(itemListEntry);
                }
                break;
            }

            // Handle no highlights in document
            if(list.Count == 0 && moduleContent is DocumentModuleContent) {
                list.Add(new ProcessNothingEntry(functionInfo, moduleContent));
            }
            return list;
        }

        /// <summary>
        /// Descent stops at the first node with a highlight property, so highlights nested inside a
        /// highlighted node are not reported. Each location is created with expr as its root.
        /// </summary>
        private IEnumerable<MathLocation> GetHighlightList(MathOnlyObj parameter, MathOnlyObj expr) {
            if(parameter.HasHighlightProperty()) {
                yield return MathLocation.Create(expr, parameter);
            }
            else {
                foreach(var child in parameter) {
                    foreach(var location in GetHighlightList(child, expr)) {
                        yield return location;
                    }
                }
            }
        }

        private ProcessEntryBase BuildHighlightExpressionEntry(MathExpressionContent exprContent,
                                                        MathLocation highlightLocation, CommandFunctionInfo functionInfo) {
            // Document modules get document-specific entry types, which carry the position and
            // parent data ProcessInfo reads. Other modules get the plain types. BuildEntry and
            // BuildItemListEntry make the same choice.
            if(moduleContent is DocumentModuleContent) {
                return new ProcessExpressionEntryDocument(exprContent, highlightLocation, functionInfo);
            }
            else {
                return new ProcessExpressionEntry(exprContent, highlightLocation, functionInfo);
            }
        }

        private ProcessEntryBase BuildEntry(PositionedContent positionedContent, CommandFunctionInfo functionInfo) {
            if(moduleContent is DocumentModuleContent) {
                return ProcessEntryBase.BuildEntryDocument(positionedContent, functionInfo);
            }
            else {
                return ProcessEntryBase.BuildEntry(positionedContent, functionInfo);
            }
        }

        private ProcessEntryBase BuildItemListEntry(CommandFunctionInfo functionInfo) {
            if(moduleContent is DocumentModuleContent) {
                return ProcessEntryBase.BuildExpressionListEntryDocument(BuildTopEntries(), functionInfo);
            }
            else {
                return ProcessEntryBase.BuildExpressionListEntry(moduleContent, functionInfo);
            }
        }

        /// <summary>
        /// Find the highlighted expressions that are first level of expression.
        /// </summary>
        /// <returns>The top expression entries.</returns>
        private IEnumerable<PositionedContent> BuildTopExpressionEntries() {
            // The HashSet keeps each top expression once, however many highlights it contains.
            var subset = new HashSet<PositionedContent>();
            foreach(var highlighted in GetHighlights()) {
                subset.Add(GetTopExpressionEntry(highlighted));
            }
            return subset;
        }

        /// <summary>
        /// Finds a top expression entry for a highlight that might need to be
        /// recursively processed.
        /// </summary>
        /// <param name="content">Content.</param>
        private PositionedContent GetTopExpressionEntry(PositionedContent content) {
            // Walks up through the parents until one is missing or is a ContentList container,
            // then returns the content just below that level.
            if(content.PositionedObject.ParentObj == null) {
                return content;
            }
            if(content.PositionedObject.ParentObj is ExpressionContainer container &&
                container.ContainerExpr.NameID == NamesRegions.ContentList) {
                return content;
            }
            // The parent's positioned content comes from the module, and the walk continues from
            // there.
            var parentContent = moduleContent.GetPositionedContent(content.PositionedObject.ParentObj);
            return GetTopExpressionEntry(parentContent);
        }

        /// <summary>
        /// Find top level expressions
        /// </summary>
        /// <returns>The top entries.</returns>
        private IEnumerable<PositionedContent> BuildTopEntries() {
            var subset = new HashSet<PositionedContent>();
            foreach(var highlighted in GetHighlights()) {
                subset.Add(GetTopEntry(highlighted));
            }
            return subset;
        }

        /// <summary>
        /// Finds the top entry in the document, executes recursively.
        /// </summary>
        /// <param name="content">Content.</param>
        private PositionedContent GetTopEntry(PositionedContent content) {
            // Differs from GetTopExpressionEntry: when a ContentList container is reached, the
            // container's own positioned content is returned, not the child's.
            if(content.PositionedObject.ParentObj == null) {
                return content;
            }
            if(content.PositionedObject.ParentObj is ExpressionContainer container &&
                container.ContainerExpr.NameID == NamesRegions.ContentList) {
                return moduleContent.GetPositionedContent(container);
            }
            var parentContent = moduleContent.GetPositionedContent(content.PositionedObject.ParentObj);
            return GetTopEntry(parentContent);
        }

        /// <summary>
        /// Gets an enumerable of highlighted entries in this worksheet.
        /// </summary>
        private IEnumerable<PositionedContent> GetHighlights() {
            // This will sort the positioned objects in document order:
            return moduleContent.HighlightsInDocumentOrder();
        }

        private void ParseResultClipboard(MathOnlyObj resultExpr) {
            // Created on the first Clipboard parameter. Later results add to the same list until
            // ProcessClipboardExpressions empties it.
            if(clipExpressions == null) {
                clipExpressions = new ClipboardExpressionList(moduleContent.DataProvider);
            }
            clipExpressions.AddClipboardExpression(resultExpr);
        }

        private void ParseResultSetting(MathOnlyObj resultExpr) {
            if(resultExpr.NameID == NamesSettings.EditModeSetting && resultExpr.ParameterCount == 1) {
                var editMode = SettingExpressions.GetEditMode(resultExpr);
                // The edit mode is updated only when it actually changes.
                if(editMode != moduleContent.EditMode) {
                    moduleContent.UpdateEditMode(editMode, false, true);
                }
            }
            else if(resultExpr.NameID == NamesSettings.NotationSetting && resultExpr.ParameterCount == 1) {
                // The target is the container's member as IAssignedNotation, which is null if the
                // member does not implement it. The new notation is the name id of the setting's
                // single parameter.
                var setNotation = new SetNotation(moduleContent.Container.Member as IAssignedNotation,
                                                resultExpr.Parameter(1).NameID, moduleContent.Container);
                moduleContent.ProcessCommand(setNotation);
            }
            else if(resultExpr.NameID == NamesCode.List) {
                foreach(var parameter in resultExpr) {
                    ParseResultSetting(parameter);
                }
            }
        }
    }

    /// <summary>
    /// Shared by all entries of one processing run and passed on through ProcessInfo. Each flag
    /// defaults to true until an entry or wrapper clears it.
    /// </summary>
    public class CommandGroupInfo {
        public CommandProcessor Processor { get; set; }
        public ISymComparer Comparer { get; set; }
        public bool UpdateCaretXPos { get; set; } = true;
        public bool BringIntoView { get; set; } = true;
        public bool NewUndoGroup { get; set; } = true; // Set by 'command' wrapper

        public CommandGroupInfo(CommandProcessor processor, ISymComparer comparer = null) {
            Processor = processor;
            Comparer = comparer;
        }

    }

    /// <summary>
    /// Per-operation data for content processing: the position and parent slot taken from a
    /// document entry, plus the shared group info.
    /// </summary>
    public class ProcessInfo {
        public ContentBase ProcessContent;
        private readonly CommandGroupInfo groupInfo;
        public CommandGroupInfo GroupInfo => groupInfo;
        public double X { get; set; }
        public double Y { get; set; }
        public ExpressionContainer ParentContainer { get; set; }
        public int ParentIndex { get; set; }
        /// <summary>
        /// Reads and writes go straight to the group info, so every ProcessInfo that shares it sees
        /// the same value.
        /// </summary>
        public bool NewUndoGroup {
            get {
                return groupInfo.NewUndoGroup;
            }
            set {
                groupInfo.NewUndoGroup = value;
            }
        }

        public ProcessInfo(ContentBase processContent, CommandGroupInfo info = null) {
            ProcessContent = processContent;
            // Without a group info, a new one with no processor and no comparer is made, so
            // GroupInfo and NewUndoGroup have an object to work on.
            if(info == null) {
                groupInfo = new CommandGroupInfo(null, null);
            }
            else {
                groupInfo = info;
            }
        }

        /// <summary>
        /// Position and parent slot are taken from the entry. The given group info is stored as
        /// passed, with no substitution.
        /// </summary>
        public ProcessInfo(ProcessEntryDocumentBase entry, ContentBase processContent, CommandGroupInfo groupInfo) {
            X = entry.AbsX;
            Y = entry.AbsY;
            ParentContainer = entry.GetParentContainer();
            ParentIndex = entry.GetParentContainerIndex();
            ProcessContent = processContent;
            this.groupInfo = groupInfo;
        }

        /// <summary>
        /// The copy shares the source's group info rather than making a new one, so NewUndoGroup
        /// changes affect both.
        /// </summary>
        public ProcessInfo(ProcessInfo info) {
            X = info.X;
            Y = info.Y;
            ParentContainer = info.ParentContainer;
            ProcessContent = info.ProcessContent;
            groupInfo = info.GroupInfo;
        }
    }
}
