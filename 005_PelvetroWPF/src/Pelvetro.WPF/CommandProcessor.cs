using Exceptionless;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Threading;

namespace Pelvetro.WPF
{
	/// <summary>
	/// Runs commands against the highlights of one editable content. Clipboard expressions gathered
	/// from results are held in clipExpressions until the command completes.
	/// </summary>
	public class CommandProcessor
	{
		public CommandProcessor(EditableContentBase moduleContent)
		{
			this.moduleContent = moduleContent;
		}

		/// <summary>
		/// Looks up a command by name. For an AutocompleteShortcut with two parameters, the first
		/// parameter names the command. This entry does not flush the clipboard, show pending
		/// autocomplete or reset the command list; ProcessCommand does those.
		/// </summary>
		public bool ProcessSymCommand(MathOnlyObj cmdExpr, MathOnlyObj addedParameters = null)
		{
			int cmdNameId = cmdExpr.NameID;
			if (cmdNameId == NamesActiveDotCommands.AutocompleteShortcut && cmdExpr.ParameterCount == 2)
			{
				cmdNameId = cmdExpr.Parameter(1).NameID;
			}

			cmdNameId = MathCommon.NameList.RootNamespace(cmdNameId);

			if (DataProvider.GetCommand(cmdNameId) is PelvetroCommand command)
			{
				return Process(command, addedParameters);
			}

			UICommon.ShowCmdNotFoundMessage(cmdNameId);
			return false;
		}

		public bool ProcessCommand(PelvetroCommand command, MathOnlyObj addedParameters)
		{
			// The follow-up steps run only when the command was handled.
			if (Process(command, addedParameters))
			{
				// Must run before the next command starts, because Process throws while clipboard
				// data is still pending.
				ProcessClipboardExpressions();

				if (moduleContent.AutoComplete != null && moduleContent.AutoComplete.HasPending)
				{
					moduleContent.AutoComplete.Show();
				}

				// Text input keeps the command group the user is typing. Any other handled command
				// puts the panel back on the default list.
				if (ShouldGoToDefaultCommandGroup(command))
				{
					DataProvider.ProcessCommand(new NotifyCommandListDefaultCommand());
				}

				return true;
			}

			return false;
		}

		private static bool ShouldGoToDefaultCommandGroup(PelvetroCommand command)
		{
			if (command.NameID == NamesCommands.TextInput)
			{
				return false;
			}

			return true;
		}

		private bool Process(PelvetroCommand command, MathOnlyObj addedParameters = null)
		{
			// Clipboard data from one command must have been flushed before another starts.
			if ((clipExpressions?.HasClipboardData).GetValueOrDefault(false))
			{
				throw new Exception("Clipboard data found from previous command.");
			}

			CommandFunctionInfo functionInfo = BuildCommandInfo(command, addedParameters);

			if (functionInfo.Command is PelvetroCommandFunction commandFunction)
			{
				// Commands that target the command list or groups don't run; they open their group
				// in the command panel instead.
				if (commandFunction.CommandTarget == NamesProperties.CommandList || commandFunction.CommandTarget == NamesProperties.CommandGroups)
				{
					return ProcessToCommandList(commandFunction.NameID);
				}
				else
				{
					return ProcessObject(functionInfo);
				}
			}
			else if (functionInfo.Command is PelvetroCommandMultiple multipleCommand)
			{
				// Sub-commands are tried in order and the first one handled ends the loop. The
				// result is false only when none is handled.
				foreach (PelvetroCommand subCommand in multipleCommand.GetCommandList(DataProvider.GetLibraryContainers(-1).ToList()))
				{
					if (Process(subCommand))
					{
						return true;
					}
				}
				return false;
			}
			else
			{
				return false;
			}
		}

		private bool ProcessToCommandList(int cmdNameId)
		{
			// Posted at background priority so the panel updates after the current processing.
			// Without an Application nothing is sent. Returning false skips the follow-up steps in
			// ProcessCommand and lets a multiple command try its next sub-command.
			Application.Current?.Dispatcher.BeginInvoke(DispatcherPriority.Background, new Action(() => DataProvider.ProcessCommand(new NotifyCommandListGroupCommand(cmdNameId))));
			return false;
		}

		//Process the clipboard expressions found by one or more commands
		private void ProcessClipboardExpressions()
		{
			if ((clipExpressions?.HasClipboardData).GetValueOrDefault(false))
			{
				SymExpressionClipboard.SetDataObject(clipExpressions.BuildDataObject());
				clipExpressions.Clear();
			}
		}

		private CommandFunctionInfo BuildCommandInfo(PelvetroCommand command, MathOnlyObj addedParameters)
		{
			CommandFunctionInfo functionInfo = new CommandFunctionInfo(command, DataProvider, moduleContent.TypeComparer);

			MathOnlyObj moduleSettings = moduleContent.BuildModuleSettings();
			functionInfo.UpdateModuleSettings(moduleSettings);

			TypeInferenceConfig config = new TypeInferenceConfig();
			functionInfo.UpdateTypeInferencerConfig(config);

			functionInfo.AddParameter(addedParameters);
			return functionInfo;
		}

		/// <summary>
		/// Processes each entry in turn. commandFound becomes true once an entry yields a result,
		/// or when warnings or errors are reported. The first report shows a message and stops the
		/// loop, so later entries are not processed.
		/// </summary>
		private bool ProcessObject(CommandFunctionInfo functionInfo)
		{
			bool commandFound = false;

			CommandGroupInfo info = new CommandGroupInfo(this, functionInfo.Comparer);
			List<ProcessEntryBase> entries = BuildEntries(functionInfo);

			foreach (ProcessEntryBase entry in entries)
			{
				MathOnlyObj processExpr = entry.GetProcessExpr();
				if (processExpr != null)
				{
					MathInfo highlightResult = functionInfo.ProcessExpression(processExpr, DataProvider);

					if (highlightResult != null && !functionInfo.ErrorMessage.HasError)
					{
						bool highlightfound = !IsValidHighlight(highlightResult);

						EditType editType = GetEditMode(highlightResult);
						if (editType != moduleContent.EditMode)
						{
							moduleContent.UpdateEditMode(editType, true);
						}

						MathOnlyObj resultExpr = functionInfo.ExpressionType == ExpressionParameterType.DisplaySettings ?
							MathOnlyObj.ConvertDisplayObjects(highlightResult, highlightfound) : MathOnlyObj.ConvertHighlightObjects(highlightResult, highlightfound);

						resultExpr.Flatten(moduleContent.TypeComparer);

						// Validation compares namespace names, so the result is taken out of the
						// data namespace before it is checked.
						resultExpr.FromDataNamespace(functionInfo.Comparer);

						// Validation may rename objects in resultExpr and add warnings. Warnings
						// still let the result be applied below, but they stop the loop
						// afterwards.
						ValidateResult(resultExpr, functionInfo);

						if (!functionInfo.ErrorMessage.HasError)
						{
							if (MathOnlyObj.HasShowList(resultExpr))
							{
								var autocompleteCommand = new AutocompleteListCommand(entry, resultExpr, info);
								// Show lists are not applied here. They wait in the autocomplete
								// window, which ProcessCommand shows after the command completes.
								moduleContent.AutoComplete.AddPending(autocompleteCommand, autocompleteCommand.GetAutocompleteLocator(moduleContent));
							}
							else if (IsActiveCommand(resultExpr))
							{
								// A returned command is run as its own command; its result does
								// not change commandFound.
								ProcessSymCommand(resultExpr);
							}
							else
							{
								ProcessResult(entry, resultExpr, info);
							}
						}

						commandFound = true;
					}

					if (functionInfo.ErrorMessage.HasWarnings || functionInfo.ErrorMessage.HasError)
					{
						commandFound = true;
						UICommon.ShowErrorMessage(functionInfo.ErrorMessage.BuildErrorString());
						break;
					}
				}
			}

			return commandFound;
		}

		//Checks if the highlight object was found in the command result expression
		private static bool IsValidHighlight(MathInfo expr)
		{
			bool found1 = expr.Contains(NamesSettings.Highlight);
			bool found2 = expr.Contains(NamesSettings.Highlight1);
			bool isValid = !(found1 && found2);
			return isValid;
		}

		//Returns the EditMode to use for highlighting. 
		//EditMode is highlight with black and white rendering for EditMode = HighlightExpression and EditMode = HighlightExpression1.
		private EditType GetEditMode(MathInfo expr)
		{
			if (expr.Contains(NamesSettings.Highlight))
			{
				return EditType.Expression;
			}
			else if (expr.Contains(NamesSettings.Highlight1))
			{
				return EditType.Expression;
			}

			return moduleContent.EditMode;
		}

		/// <summary>
		/// Applies a validated result to its entry. A CommandResult replaces the entry with its
		/// Expression parameter, or spreads its HighlightExpression parameters over the highlighted
		/// entries; its Clipboard and Setting parameters are applied afterwards. Any other result
		/// is handed to the entry whole.
		/// </summary>
		internal void ProcessResult(ProcessEntryBase entry, MathOnlyObj resultExpr, CommandGroupInfo groupInfo)
		{
			if (MathOnlyObj.HasShowList(resultExpr))
			{
				UICommon.ShowErrorMessage("A ShowList or ShowListCommand object was found in the result expression. These objects should have been removed by the autocomplete window.");
				return;
			}

			if (resultExpr.NameID == NamesActiveDotCode.CommandResult && resultExpr.ParameterCount > 0)
			{
				MathOnlyObj expressionParameter = GetExpressionParameter(resultExpr);

				if (expressionParameter != null)
				{
					entry.ProcessResult(expressionParameter, groupInfo);
				}
				else
				{
					// Parameters are matched to highlighted entries in order and removed as they
					// are used. With two highlights and parameters A and B, the first highlight
					// gets A and the second gets B. Extra parameters go unused, and highlights
					// past the last parameter stay unchanged.
					List<MathOnlyObj> highlightParams = GetHighlightExpressionParameters(resultExpr).ToList();

					foreach (ProcessEntryBase highlightedEntry in GetHighlightedEntries(entry))
					{
						if (highlightParams.Count == 0)
						{
							break;
						}

						MathExpressionContent processContent = null;

						// Entries of other kinds take no parameter, so the next parameter goes to
						// the following expression entry.
						if (highlightedEntry is ProcessExpressionEntry highlightedExpr)
						{
							processContent = highlightedExpr.OriginalExpr;
						}
						else if (highlightedEntry is ProcessExpressionEntryDocument exprDoc)
						{
							processContent = exprDoc.OriginalExpr;
						}

						if (processContent != null)
						{
							MathOnlyObj highlightExpr = processContent.HighlightExpression.MathExpr;
							MathOnlyObj highlightProp = highlightExpr.FindHighlightProperty();
							var location = MathLocation.Create(highlightExpr, highlightProp);
							highlightedEntry.ReplaceExpressionAtLocation(highlightParams[0], location, groupInfo);
							highlightParams.RemoveAt(0);
						}
					}
				}

				//Go through command parameters such as command list clipboard settings, etc. that are part of the result.
				foreach (MathOnlyObj param in resultExpr)
				{
					if (param.NameID == NamesActiveDotCode.Clipboard && param.ParameterCount == 1)
					{
						ParseResultClipboard(param.Parameter(1));
					}
					else if (param.NameID == NamesActiveDotCode.Setting && param.ParameterCount == 1)
					{
						MathOnlyObj settingsResult = new MathOnlyObj(param.Parameter(1));
						settingsResult.ToDataNamespace(groupInfo.Comparer);
						ParseResultSetting(settingsResult);
					}
				}
			}
			else
			{
				entry.ProcessResult(resultExpr, groupInfo);
			}

			// Cleanup runs after all edits of this result, before the highlight notification.
			if (moduleContent is DocumentModuleContent document)
			{
				ProcessInfo info = new ProcessInfo(document, groupInfo);
				document.DeleteUnnecessaryContainers(info);
			}

			IActionCommand command = new NotifyHighlightChange(true)
			{
				UpdateCaretXPos = groupInfo.UpdateCaretXPos, //Typing a command from an equation should update the caret position. Command from the list should not.
				BringIntoView = groupInfo.BringIntoView, // Running commands from the command box should bring the content into view. Commands typed from an equation should not.
				UpdateProperties = true
			};
			// Sent last so listeners see the content after every edit and setting of this result.
			moduleContent.ProcessCommand(command);
		}

		//If the result was an Expression object, retrieve it. If highlight expressions were also returned, this method will return null.
		private static MathOnlyObj GetExpressionParameter(MathOnlyObj resultExpr)
		{
			foreach (MathOnlyObj param in resultExpr)
			{
				if (param.NameID == NamesActiveDotCode.Expression && param.ParameterCount == 1)
				{
					return param.Parameter(1);
				}
			}

			return null;
		}

		//Returns any HighlightExpression parameters in the command result
		private static IEnumerable<MathOnlyObj> GetHighlightExpressionParameters(MathOnlyObj resultExpr)
		{
			foreach (MathOnlyObj param in resultExpr)
			{
				if (param.NameID == NamesActiveDotCode.HighlightExpression && param.ParameterCount == 1)
				{
					yield return param.Parameter(1);
				}
			}
		}

		private static IEnumerable<ProcessEntryBase> GetHighlightedEntries(ProcessEntryBase entry)
		{
			foreach (ProcessEntryBase highlightedEntry in entry.GetHighlightedEntries())
			{
				yield return highlightedEntry;
			}
		}

		//Check for errors in the command result.
		private static void ValidateResult(MathOnlyObj resultExpr, CommandFunctionInfo functionInfo)
		{
			// Errors are collected in functionInfo.ErrorMessage rather than thrown, so every check
			// runs.
			if (resultExpr.NameID == NamesActiveDotCode.CommandResult)
			{
				ValidateCommandResult(resultExpr, functionInfo);
			}
			else if (IsActiveCommand(resultExpr))
			{
				CheckActiveCommand(resultExpr, functionInfo.ErrorMessage);
			}
			else
			{
				CheckExpression(resultExpr, functionInfo.ErrorMessage);
			}
		}

		//Check for errors in the CommandResult expression.
		private static void ValidateCommandResult(MathOnlyObj resultExpr, CommandFunctionInfo functionInfo)
		{
			// Rules: at least one parameter, at most one Expression, and never an Expression
			// together with a HighlightExpression. Any number of HighlightExpression parameters is
			// allowed. Every parameter is still checked below even when one of these rules fails.
			int exprCount = 0;
			int highlightCount = 0;
			foreach (MathOnlyObj param in resultExpr)
			{
				if (param.NameID == NamesActiveDotCode.HighlightExpression)
				{
					highlightCount++;
				}
				else if (param.NameID == NamesActiveDotCode.Expression)
				{
					exprCount++;
				}
			}

			if (resultExpr.ParameterCount == 0)
			{
				functionInfo.ErrorMessage.AddError("A command result with no parameters is not valid.");
			}
			else if (exprCount > 0 && highlightCount > 0)
			{
				functionInfo.ErrorMessage.AddError("A command result can't have both an Expression parameter and a HighlightExpression parameter.");
			}
			else if (exprCount > 1)
			{
				functionInfo.ErrorMessage.AddError("A command result can't have more than one Expression parameter.");
			}

			foreach (MathOnlyObj param in resultExpr)
			{
				CheckValidCommandResultParam(param, functionInfo.ErrorMessage);
			}
		}

		private static void CheckValidCommandResultParam(MathOnlyObj commandResultExpr, CommandFunctionError errorMessages)
		{
			// Each result parameter wraps exactly one value, as in Expression(value). Only
			// Expression and HighlightExpression values are checked further.
			if (commandResultExpr.ParameterCount != 1)
			{
				errorMessages.AddError("Every command result parameter must have one parameter.");
				return;
			}

			if (commandResultExpr.NameID == NamesActiveDotCode.HighlightExpression || commandResultExpr.NameID == NamesActiveDotCode.Expression)
			{
				CheckExpression(commandResultExpr.Parameter(1), errorMessages);
			}
		}

		private static void CheckValidShowListCommand(MathOnlyObj resultExpr, CommandFunctionError errorMessages)
		{
			// Three parameters are expected, with the option list second. An empty list is an
			// error, and so is a list holding commands; the command error is reported once however
			// many options are commands.
			if (resultExpr.ParameterCount == 3)
			{
				MathOnlyObj options = resultExpr.Parameter(2);

				if (options.ParameterCount == 0)
				{
					errorMessages.AddError("The list in the ShowListCommand object must contain at least one item.");
				}

				foreach (MathOnlyObj option in options)
				{
					if (IsActiveCommand(option))
					{
						errorMessages.AddError("The ShowListCommand object can't have commands in the list of options.");
						break;
					}
				}
			}
			else
			{
				errorMessages.AddError("The ShowListCommand object must have three parameters.");
			}
		}

		private static bool IsActiveCommand(MathOnlyObj expr)
		{
			// This is an exact match on the namespace name, so a nested namespace under
			// Active.Commands does not count.
			return MathCommon.NameList.GetNamespaceName(expr.NameID) == "Active.Commands";
		}

		private static void CheckValidShowList(MathOnlyObj resultExpr, CommandFunctionError errorMessages)
		{
			// Two parameters are expected, with a non-empty list second.
			if (resultExpr.ParameterCount == 2)
			{
				if (resultExpr.Parameter(2).ParameterCount == 0) //Check that there is at least one item in the list
				{
					errorMessages.AddError("The list in the ShowList object must contain at least one item");
				}
			}
			else
			{
				errorMessages.AddError("The ShowList object must have two parameters.");
			}
		}

		private static void CheckActiveCommand(MathOnlyObj resultExpr, CommandFunctionError errorMessages)
		{
			// An AutocompleteShortcut must have two parameters, and its first parameter is checked
			// as the command. Any other command must have none.
			if (resultExpr.NameID == NamesActiveDotCommands.AutocompleteShortcut)
			{
				if (resultExpr.ParameterCount != 2)
				{
					errorMessages.AddError("The AutocompleteShortcut object must have two parameters");
				}
				else
				{
					CheckActiveCommand(resultExpr.Parameter(1), errorMessages); //Recurse to check the actual command next.
				}
			}
			else
			{
				//Check if this is a valid command: Has no parameters
				if (resultExpr.ParameterCount > 0)
				{
					errorMessages.AddError("A command can't have parameters.");
				}
			}
		}

		private static void CheckExpression(MathOnlyObj resultExpr, CommandFunctionError errorMessages)
		{
			// Only descendants are searched, so an ItemList at the root itself passes.
			if (HasChildItemList(resultExpr))
			{
				errorMessages.AddError("An ItemList can only appear at the top of the expression.");
			}

			if (HasNestedShowLists(resultExpr))
			{
				errorMessages.AddError("Nesting ShowList expressions is not valid.");
			}

			CheckExpressionParameters(resultExpr, errorMessages);
		}

		private static void CheckExpressionParameters(MathOnlyObj resultExpr, CommandFunctionError errorMessages)
		{
			// ShowList and ShowListCommand are checked by their own rules, and their parameters
			// are not walked further.
			if (resultExpr.NameID == NamesActiveDotCode.ShowList)
			{
				CheckValidShowList(resultExpr, errorMessages);
				return;
			}
			else if (resultExpr.NameID == NamesActiveDotCode.ShowListCommand)
			{
				CheckValidShowListCommand(resultExpr, errorMessages);
				return;
			}
			else
			{
				string nameSpace = MathCommon.NameList.GetNamespaceName(resultExpr.NameID);

				//Active.Regions is not a true active namespace.It is used for text handled by the render handler.
				if (nameSpace != "Active.Regions" && MathOnlyObj.IsActiveNamespace(nameSpace))
				{
					// Active objects are moved to their root namespace in place, so the result
					// stays usable and only a warning is raised.
					int id = MathCommon.RootNameID(resultExpr.NameID);
					resultExpr.Rename(id);

					var fmt = new StringBuilder("A command shouldn't return an expression that contains active code.");
					fmt.AppendLine("The object {0} was moved from the Active namespace to the namespace {1}.");

					errorMessages.AddWarning(string.Format(fmt.ToString(), resultExpr.Name, resultExpr.MemberNamespace));
				}
			}

			foreach (MathOnlyObj param in resultExpr)
			{
				CheckExpressionParameters(param, errorMessages);
			}
		}

		private static bool HasChildItemList(MathOnlyObj resultExpr)
		{
			foreach (MathOnlyObj param in resultExpr)
			{
				if (param.NameID == NamesActiveDotRegions.ItemList)
				{
					return true;
				}

				if (HasChildItemList(param))
				{
					return true;
				}
			}

			return false;
		}

		private static bool HasNestedShowLists(MathOnlyObj resultExpr)
		{
			// A ShowList or ShowListCommand is nested when any of its parameters contains another
			// show list. Every level of the expression is searched.
			if (resultExpr.NameID == NamesActiveDotCode.ShowList || resultExpr.NameID == NamesActiveDotCode.ShowListCommand)
			{
				foreach (MathOnlyObj param in resultExpr)
				{
					if (MathOnlyObj.HasShowList(param))
					{
						return true;
					}
				}
			}

			foreach (MathOnlyObj param in resultExpr)
			{
				if (HasNestedShowLists(param))
				{
					return true;
				}
			}

			return false;
		}

		//Return a list of ProcessExpressionEntry or ProcessEntry objects to use with the command. 
		private List<ProcessEntryBase> BuildEntries(CommandFunctionInfo functionInfo)
		{
			List<ProcessEntryBase> entries = new List<ProcessEntryBase>();

			// HighlightExpression gives one entry per highlight location, Expression gives one per
			// distinct top expression, and ExpressionList gives a single entry or none.
			switch (functionInfo.ParameterType)
			{
				case FunctionParameterType.HighlightExpression:
					foreach (PositionedContent positionedContent in GetHighlights())
					{
						if (positionedContent is MathExpressionContent exprContent)
						{
							//If this is an expression, check if multiple highlights exist in the expression
							foreach (MathLocation highlightLocation in GetHighlightList(exprContent.HighlightExpression.MathExpr, exprContent.HighlightExpression.MathExpr))
							{
								ProcessEntryBase entry = BuildHighlightExpressionEntry(exprContent, highlightLocation, functionInfo);
								entries.Add(entry);
							}
						}
						else
						{
							ProcessEntryBase entry = BuildEntry(positionedContent, functionInfo);
							entries.Add(entry);
						}
					}
					break;

				case FunctionParameterType.Expression:
					foreach (PositionedContent positionedContent in BuildTopExpressionEntries().ToList())
					{
						ProcessEntryBase entry = BuildEntry(positionedContent, functionInfo);
						entries.Add(entry);
					}
					break;

				case FunctionParameterType.ExpressionList:
					ProcessEntryBase itemListEntry = BuildItemListEntry(functionInfo);
					if (itemListEntry != null)
					{
						entries.Add(itemListEntry);
					}
					break;
			}

			//Operation such as Command with Documents require this to make the command work even if no highlights were found.
			if (entries.Count == 0 && moduleContent is DocumentModuleContent)
			{
				entries.Add(new ProcessNothingEntry(functionInfo, moduleContent));
			}

			// Outside a document the list may be empty, and ProcessObject then returns false.
			return entries;
		}

		//Returns a MathLocation containing with each highlight property in the expression. For x² there would be two values, both x.
		private static IEnumerable<MathLocation> GetHighlightList(MathOnlyObj parameter, MathOnlyObj expr)
		{
			// Descent stops at a node with a highlight property, so a highlight inside another
			// highlighted node is not listed separately. expr stays the root, so every location is
			// relative to the whole expression.
			if (parameter.HasHighlightProperty())
			{
				MathLocation location = MathLocation.Create(expr, parameter);
				yield return location;
			}
			else
			{
				foreach (MathOnlyObj child in parameter)
				{
					foreach (MathLocation childLocation in GetHighlightList(child, expr))
					{
						yield return childLocation;
					}
				}
			}
		}

		private ProcessEntryBase BuildHighlightExpressionEntry(MathExpressionContent exprContent, MathLocation highlightLocation, CommandFunctionInfo functionInfo)
		{
			if (moduleContent is DocumentModuleContent)
			{
				return new ProcessExpressionEntryDocument(exprContent, highlightLocation, functionInfo);
			}

			return new ProcessExpressionEntry(exprContent, highlightLocation, functionInfo);
		}

		private ProcessEntryBase BuildEntry(PositionedContent positionedContent, CommandFunctionInfo functionInfo)
		{
			if (moduleContent is DocumentModuleContent)
			{
				return ProcessEntryBase.BuildEntryDocument(positionedContent, functionInfo);
			}

			return ProcessEntryBase.BuildEntry(positionedContent, functionInfo);
		}

		private ProcessEntryBase BuildItemListEntry(CommandFunctionInfo functionInfo)
		{
			if (!(moduleContent is DocumentModuleContent))
			{
				return ProcessEntryBase.BuildExpressionListEntry(moduleContent, functionInfo);
			}
			return ProcessEntryBase.BuildExpressionListEntryDocument(BuildTopEntries(), functionInfo);
		}

		//Return FunctionInfo parameter containing the top expression object for each highlight found.
		//An expression like xx or x follows is considered to have one top expression.
		private HashSet<PositionedContent> BuildTopExpressionEntries()
		{
			// A set is used so that highlights sharing one top expression produce a single entry.
			// For example, two highlighted terms of the same equation give one entry.
			HashSet<PositionedContent> topExpressions = new HashSet<PositionedContent>();

			foreach (PositionedContent posContent in GetHighlights())
			{
				PositionedContent topEntry = GetTopExpressionEntry(posContent);
				topExpressions.Add(topEntry);
			}

			return topExpressions;
		}

		private PositionedContent GetTopExpressionEntry(PositionedContent content)
		{
			// The walk climbs parents until it reaches a root or a child of a ContentList
			// container. Every parent on the way must have positioned content.
			if (content.PositionedObject.ParentObj == null)
			{
				return content;
			}

			//For paired delimiters which can contain a content list but are not the same as a regular container (e.g. integrals with limits) the entire container should be selected.
			//For example x x will include the limits and the integrand, but x inside the limits should not be included.
			if (content.PositionedObject.ParentObj is ExpressionContainer c && c.ContainerExpr.NameID == NamesRegions.ContentList)
			{
				return content;
			}

			PositionedContent parentContent = moduleContent.GetPositionedContent(content.PositionedObject.ParentObj);
			return GetTopExpressionEntry(parentContent);
		}

		//Get all expressions to use when the Item List parameter type is used.
		private HashSet<PositionedContent> BuildTopEntries()
		{
			HashSet<PositionedContent> topEntries = new HashSet<PositionedContent>();

			foreach (PositionedContent posContent in GetHighlights())
			{
				PositionedContent topEntry = GetTopEntry(posContent);
				topEntries.Add(topEntry);
			}

			return topEntries;
		}

		private PositionedContent GetTopEntry(PositionedContent content)
		{
			if (content.PositionedObject.ParentObj == null)
			{
				return content;
			}

			//This is the top entry when the content's parent object is in a content list container.
			//Return this entry to end the recursion.
			if (content.PositionedObject.ParentObj is ExpressionContainer c && c.ContainerExpr.NameID == NamesRegions.ContentList)
			{
				// Unlike GetTopExpressionEntry, this returns the ContentList container itself
				// rather than its child.
				return moduleContent.GetPositionedContent(c);
			}

			PositionedContent parentContent = moduleContent.GetPositionedContent(content.PositionedObject.ParentObj);
			return GetTopEntry(parentContent);
		}

		private IEnumerable<PositionedContent> GetHighlights()
		{
			return moduleContent.HighlightsInDocumentOrder();
		}

		private void ParseResultClipboard(MathOnlyObj resultExpr)
		{
			// Created on the first Clipboard parameter. Later ones are added to the same list
			// until ProcessClipboardExpressions flushes it.
			if (clipExpressions == null)
			{
				clipExpressions = new ClipboardExpressionList(moduleContent.DataProvider);
			}

			clipExpressions.AddClipboardExpression(resultExpr);
		}

		private void ParseResultSetting(MathOnlyObj resultExpr)
		{
			// Settings other than edit mode, notation and List are ignored.
			if (resultExpr.NameID == NamesSettings.EditModeSetting && resultExpr.ParameterCount == 1)
			{
				EditType editType = SettingExpressions.GetEditMode(resultExpr);
				if (editType != moduleContent.EditMode)
				{
					moduleContent.UpdateEditMode(editType, true);
				}
			}
			else if (resultExpr.NameID == NamesSettings.NotationSetting && resultExpr.ParameterCount == 1)
			{
				//The result settings name is converted to the commands name for notation changes. The setting must have only one parameter that is the name of the notation.
				var cmd = new SetNotation(moduleContent.Container.Member as IAssignedNotation, resultExpr.Parameter(1).NameID, moduleContent.Container);
				moduleContent.ProcessCommand(cmd);
			}
			else if (resultExpr.NameID == NamesCode.List)
			{
				//If the setting contains multiple settings, parse the list in the setting and use that instead. 
				//The settings is the list object itself. Current settings list is {List(Notation(LongScale()), List), ...}
				foreach (MathOnlyObj setting in resultExpr)
				{
					ParseResultSetting(setting);
				}
			}
		}

		private IDataProvider DataProvider => moduleContent.DataProvider;

		readonly EditableContentBase moduleContent;
		ClipboardExpressionList clipExpressions;
	}

	// Used to collect command info that is passed to operations like ShowAutocompleteList.
	public class CommandGroupInfo
	{
		public CommandGroupInfo(CommandProcessor processor, ISymComparer comparer = null)
		{
			Processor = processor;
			Comparer = comparer;
		}

		public CommandProcessor Processor { get; set; } //Used by the temp operation used with show autocomplete list.

		public ISymComparer Comparer { get; set; } // Used to convert the command result expression namespaces from Data to Code before inserting expressions.

		public bool UpdateCaretXPos { get; set; } = true; //Typing a command from an equation should update the caret position. Command from the list should not.

		public bool BringIntoView { get; set; } = true; // Running commands from the command box should bring the content into view. Commands typed from an equation should not.

		public bool NewUndoGroup { get; set; } = true;
	}

	// Used to collect info that is passed from ProcessEntryBase to ProcessContent methods so the parameters don't have to be passed individually to multiple methods.
	public class ProcessInfo
	{
		private readonly CommandGroupInfo groupInfo;

		public ProcessInfo(ContentBase processContent, CommandGroupInfo info = null)
		{
			ProcessContent = processContent;
			// A missing group info is replaced with a default one, so GroupInfo is never null.
			if (info == null)
			{
				groupInfo = new CommandGroupInfo(null);
			}
			else
			{
				groupInfo = info;
			}
		}

		public ProcessInfo(ProcessEntryDocumentBase entry, ContentBase processContent, CommandGroupInfo groupInfo)
		{
			X = entry.AbsX;
			Y = entry.AbsY;
			ParentContainer = entry.GetParentContainer();
			ParentIndex = entry.GetParentContainerIndex();
			ProcessContent = processContent;
			this.groupInfo = groupInfo;
		}

		public ProcessInfo(ProcessInfo info)
		{
			X = info.X;
			Y = info.Y;
			ParentContainer = info.ParentContainer;
			ProcessContent = info.ProcessContent;
			// The copy shares the group info, so setting NewUndoGroup on the copy changes the
			// original too.
			groupInfo = info.GroupInfo;
		}

		public CommandGroupInfo GroupInfo => groupInfo;
		public double X { get; set; } = 0;
		public double Y { get; set; } = 0;
		public ExpressionContainer ParentContainer { get; set; } = null;
		public int ParentIndex { get; set; } = 0;
		public bool NewUndoGroup { get => groupInfo.NewUndoGroup; set => groupInfo.NewUndoGroup = value; }

		public ContentBase ProcessContent;
	}
}
