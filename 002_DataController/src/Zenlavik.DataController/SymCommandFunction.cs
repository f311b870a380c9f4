/*
 * Prepares and runs a command function. `CommandFunctionInfo` holds a function ID, the command's
 * parameter descriptors, the module settings and the type-inference config, and it uses them to
 * turn an edited expression into a match-parameters expression for evaluation. `ProcessExpression`
 * is the main path: it converts the expression to the data namespace, builds one inferred argument
 * per descriptor, appends any parameters added earlier, and calls `MathContext.ExecuteFunction`.
 * Error statuses and `Exception` results are collected in `ErrorMessage`, and calculation details
 * are sent back through the data provider. `Update`, `UpdateModuleSettings` and
 * `UpdateTypeInferencerConfig` only store values, and they affect the next `ProcessExpression`
 * call.
 */
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.DataController
{
    /// <summary>
    /// The value of `ParameterType`, which describes only the first command parameter descriptor.
    /// `Invalid` covers any descriptor that is not one of the three others.
    /// </summary>
    public enum FunctionParameterType
    {
        HighlightExpression,
        Expression,
        ExpressionList,
        Invalid,
    }

    /// <summary>
    /// The value of `ExpressionType`. With `DisplaySettings`, the expression and clipboard
    /// arguments receive highlight display settings before type inference.
    /// </summary>
    public enum ExpressionParameterType
    {
        Normal,
        DisplaySettings,
    }

    public class CommandFunctionInfo
    {
        private readonly IDataProvider dataProvider;

        public readonly PelvetroCommand Command;
        private MathOnlyObj moduleSettings;                 // result from Value of ModuleSettings parameter

        private MathOnlyObj commandParameters;              // result from parameters in command MenuFunctionItem
        private MathOnlyObj expressionParameterType;        // result from ExpressionParameterType in MenuFunctionItem

        /// <summary>
        /// Passed to every `TypeInferencer.Inference` call, and null until
        /// `UpdateTypeInferencerConfig` is called.
        /// </summary>
        private TypeInferenceConfig typeConfig;            // for number inference config
        /// <summary>
        /// Created on the first `AddParameter` call. Its items are appended after the match
        /// parameters, in the order they were added.
        /// </summary>
        private List<MathInfo> addedParameters;           // added parameters for evaluating

        /// <summary>
        /// Stays -1 unless it is given directly or found through the object definition list of a
        /// command function.
        /// </summary>
        public int FunctionNameId { get; private set; } = -1;

        public ExecDetailStatus CalculationDetailsStatus { get; set; } = ExecDetailStatus.DetailsOff;

        /// <summary>
        /// True by default. It is copied from the command when a command is given.
        /// </summary>
        public readonly bool SetHasChanged = true;
        public CommandFunctionError ErrorMessage = new CommandFunctionError();

        private ITypeComparer TypeComparer { get; }
        /// <summary>
        /// Used in `ProcessExpression` to convert the incoming expression to the data namespace.
        /// </summary>
        public ISymComparer Comparer { get; private set; }

        /// <summary>
        /// `command` may be null. Only a `PelvetroCommandFunction` loads parameter descriptors and
        /// a function ID, so other commands leave `FunctionNameId` at -1.
        /// </summary>
        public CommandFunctionInfo(PelvetroCommand command, IDataProvider dataProvider, ITypeComparer typeComparer)
        {
            this.dataProvider = dataProvider;
            TypeComparer = typeComparer;
            Comparer = new CompareExecutableAndSettingsAndRegions(TypeComparer);
            Command = command;
            CalculationDetailsStatus = dataProvider.CalculationDetailsStatus;

            if (command != null)
            {
                SetHasChanged = command.SetHasChanged;
            }

            if (command is PelvetroCommandFunction cmdFunction)
            {
                InitializeCommandFunction(cmdFunction, dataProvider);
            }
        }

        /// <summary>
        /// No command and no descriptors are set. Unless `Update` is called, `ParameterValues`
        /// therefore takes the highlight path, and `CalculationDetailsStatus` stays `DetailsOff`.
        /// </summary>
        public CommandFunctionInfo(int functionNameId, IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;             // important for calculation.
            TypeComparer = dataProvider.TypeComparer;
            Comparer = new CompareExecutableAndSettingsAndRegions(TypeComparer);
            FunctionNameId = functionNameId;
        }


        /// <summary>
        /// Passing null restores the defaults: highlight-only parameters, and `Normal` expression
        /// type.
        /// </summary>
        public void Update(MathOnlyObj commandParameters, MathOnlyObj expressionParameterType = null)
        {
            this.commandParameters = commandParameters;
            this.expressionParameterType = expressionParameterType;
        }

        public void UpdateModuleSettings(MathOnlyObj settings)
        {
            moduleSettings = settings;
        }

        public void UpdateTypeInferencerConfig(TypeInferenceConfig config)
        {
            typeConfig = config;
        }

        public FunctionParameterType ParameterType
        {
            get
            {
                // With no descriptors, the function takes the highlighted expression.
                if (commandParameters == null)
                    return FunctionParameterType.HighlightExpression;

                // Only the first descriptor decides the result, and it must have no parameters of
                // its own. For example, CommandParameters(Expression, ModuleSettings) gives
                // `Expression`.
                var commandParameter = commandParameters.Parameter(1);

                if (commandParameter.ParameterCount == 0 && commandParameter.NameID == NamesProperties.HighlightExpression)
                    return FunctionParameterType.HighlightExpression;

                if (commandParameter.ParameterCount == 0 && commandParameter.NameID == NamesProperties.Expression)
                    return FunctionParameterType.Expression;

                if (commandParameter.ParameterCount == 0 && commandParameter.NameID == NamesProperties.ExpressionList)
                    return FunctionParameterType.ExpressionList;

                return FunctionParameterType.Invalid;
            }
        }

        public ExpressionParameterType ExpressionType
        {
            get
            {
                if (expressionParameterType != null)
                {
                    var expressionParameter = expressionParameterType.Parameter(1);

                    if (expressionParameter.NameID == NamesProperties.Normal)
                        return ExpressionParameterType.Normal;

                    if (expressionParameter.NameID == NamesProperties.DisplaySettings)
                        return ExpressionParameterType.DisplaySettings;
                }
                // Absent or unrecognised values count as `Normal`.
                return ExpressionParameterType.Normal;
            }
        }

        public MathInfo BuildMatchExpression(MathOnlyObj expr)
        {
            // `ParameterValues` yields one argument per descriptor. The result is rejected, and
            // null is returned, when the tree or any node in it is null.
            MathInfo result = MathCommon.NewMatchParametersExpr(ParameterValues(expr), TypeComparer);

            return IsValidMatchExpression(result) ? result : null;
        }

        // Mainly used to validate the creation of a tuple from other macros (such as parameters)
        private bool IsValidMatchExpression(MathInfo result)
        {
            // Recurses through every child, so a single null node anywhere invalidates the whole
            // tree.
            if (result == null)
                return false;

            foreach (var child in result)
            {
                if (!IsValidMatchExpression(child))
                    return false;
            }

            return true;
        }

        private IEnumerable<MathInfo> ParameterValues(MathOnlyObj expr)
        {
            if (expr != null)
            {
                // Every builder receives this same object, so changes made by one builder, such as
                // cleared settings or moved highlights, are seen by the builders after it in the
                // same call.
                var exprCopy = new MathOnlyObj(expr);
                if (commandParameters == null)
                {
                    // if there is no function parameter, it is assumed to be an expression from highlight.
                    var highlightExpr = BuildParameterExpression(exprCopy, new MathOnlyObj(NamesProperties.HighlightExpression));
                    yield return highlightExpr;
                }
                else if (commandParameters.NameID == NamesProperties.CommandParameters && commandParameters.ParameterCount > 0)
                {
                    foreach (var cmdParam in commandParameters)
                    {
                        var cmdParamExpr = BuildParameterExpression(exprCopy, cmdParam);

                        yield return cmdParamExpr;
                    };
                }
            }
        }

        private MathInfo BuildParameterExpression(MathOnlyObj expr, MathOnlyObj cmdParam)
        {
            // `Expression` and `ExpressionList` are built the same way. The clipboard, module
            // settings and declarations ignore `expr`. An unrecognised descriptor gives null,
            // which `BuildMatchExpression` then rejects.
            if (cmdParam.NameID == NamesProperties.Expression)
                return BuildExpressionParameter(expr);

            if (cmdParam.NameID == NamesProperties.HighlightExpression)
                return BuildHighlightExpressionParameter(expr);

            if (cmdParam.NameID == NamesProperties.ExpressionList)
                return BuildExpressionParameter(expr);

            if (cmdParam.NameID == NamesProperties.ModuleSettings)
                return BuildModuleSettingsParameter();

            if (cmdParam.NameID == NamesProperties.FromClipboard)
                return BuildFromClipboardParameter();

            if (cmdParam.NameID == NamesProperties.Declarations)
                return BuildDeclaration();

            return null;
        }


        /// <summary>
        /// Strips formatting and setting properties from this node and from every node below it,
        /// which changes the object in place.
        /// </summary>
        private static void ClearSettingProperties(MathOnlyObj expr)
        {
            expr.Properties.RemoveByType(PropertyType.Formatting);
            expr.Properties.RemoveByType(PropertyType.Setting);

            foreach (var child in expr)
                ClearSettingProperties(child);
        }

        private MathInfo BuildHighlightExpressionParameter(MathOnlyObj expr)
        {
            if (expr == null)
                return null;

            // In `Expression` edit mode, highlight objects are built from the expression. In any
            // other mode, the whole expression is inferred after its settings properties are
            // removed.
            var editType = SettingExpressions.GetEditMode(moduleSettings);
            if (editType == EditType.Expression)
            {
                return TypeInferencer.Inference(MathCommon.BuildHighlightObjects(expr, editType), TypeComparer, typeConfig);
            }
            else
            {
                ClearSettingProperties(expr);

                return TypeInferencer.Inference(expr, TypeComparer, typeConfig);
            }
        }

        private MathInfo BuildExpressionParameter(MathOnlyObj expr)
        {
            if (expr == null)
                return null;

            // The order matters. Display settings are added first, highlights are then lifted onto
            // enclosing `Settings` nodes, and adjacent highlights are merged before highlight
            // objects are built for the current edit mode.
            if (ExpressionType == ExpressionParameterType.DisplaySettings)
            {                                                                                             // Set Display Expression Settings
                SettingExpressions.AddHighlightSettings(expr, TypeComparer);
            }

            MoveHighlightsToSettings(expr);
            SimplifyHighlights(expr);

            return TypeInferencer.Inference(MathCommon.BuildHighlightObjects(expr, SettingExpressions.GetEditMode(moduleSettings)),
                                            TypeComparer, typeConfig);
        }

        private void SimplifyHighlights(MathOnlyObj expr)
        {
            // Merges neighbouring highlights at the first level that has more than one highlighted
            // child, and does not descend further below that level. For example, if prev spans
            // 4..4 (count 0) and child spans 4..7 (count 3), prev loses its highlight and child
            // takes prev's `MarkStart`.
            if (HighlightCount(expr) > 1)
            {
                MathOnlyObj prevObj = null;
                foreach (var child in expr)
                {
                    if (prevObj != null)
                    {
                        HighlightProperty prevHighlight = prevObj.GetHighlightProperty();
                        HighlightProperty childHighlight = child.GetHighlightProperty();

                        if (prevHighlight != null && childHighlight != null)
                        {
                            var prevCount = prevHighlight.HighlightEnd - prevHighlight.HighlightStart;
                            var childCount = childHighlight.HighlightEnd - childHighlight.HighlightStart;

                            if (prevCount == 0 && childCount > 0)
                            {
                                var prevMarkStart = prevHighlight.MarkStart;
                                prevObj.ClearHighlightProperty();
                                childHighlight.MarkStart = prevMarkStart;
                            }
                            else if (prevCount > 0 && childCount == 0)
                            {
                                var childMarkEnd = childHighlight.MarkEnd;
                                child.ClearHighlightProperty();
                                prevHighlight.MarkEnd = childMarkEnd;
                            }
                        }
                    }
                    // `prevObj` advances even after a highlight was cleared, so each child is
                    // compared only with its immediate neighbour.
                    prevObj = child;
                }
            }
            else
                foreach (var child in expr)
                    SimplifyHighlights(child);
        }

        /// <summary>
        /// Counts only direct children that have a highlight, not deeper descendants.
        /// </summary>
        private int HighlightCount(MathOnlyObj expr)
        {
            int count = 0;
            foreach (var child in expr)
                if (child.HasHighlightProperty())
                    ++count;

            return count;
        }

        private void MoveHighlightsToSettings(MathOnlyObj expr)
        {
            // For a two-parameter `Settings` node, a highlight on the first parameter moves onto
            // the `Settings` node itself. Only that first parameter is searched further, and the
            // second is not visited.
            if (expr.NameID == NamesSettings.Settings && expr.ParameterCount == 2)
            {
                var param = expr.Parameter(1);
                var paramHighlight = param.GetHighlightProperty();
                if (paramHighlight != null)
                {
                    param.Properties.Remove(paramHighlight);
                    expr.Properties.Add(paramHighlight);
                }
                MoveHighlightsToSettings(param);
            }
            else
                foreach (var child in expr)
                    MoveHighlightsToSettings(child);
        }

        private MathInfo BuildFromClipboardParameter()
        {
            // An empty clipboard becomes a `None` object, so the argument is never null.
            MathOnlyObj clipboard = dataProvider.GetClipboard();
            if (clipboard == null)
                clipboard = new MathOnlyObj(NamesCore.None);

            CompareExecutableAndSettingsAndRegions comparer
                 = new CompareExecutableAndSettingsAndRegions(TypeComparer);

            // A fresh comparer of the same kind as `Comparer` is used for the conversion to the
            // data namespace.
            clipboard.ToDataNamespace(comparer);

            // Set Display Expression Settings
            if (ExpressionType == ExpressionParameterType.DisplaySettings)
                SettingExpressions.AddHighlightSettings(clipboard, TypeComparer);

            return TypeInferencer.Inference(clipboard, TypeComparer, typeConfig);
        }

        private MathInfo BuildModuleSettingsParameter()
        {
            // A `None` placeholder replaces missing settings and stays stored in `moduleSettings`
            // for later calls.
            if (moduleSettings == null)
                moduleSettings = new MathOnlyObj(NamesCore.None);

            return TypeInferencer.Inference(moduleSettings, TypeComparer, typeConfig);
        }

        private MathInfo BuildDeclaration()
        {
            // Declarations are returned without type inference, unlike every other argument.
            return TypeComparer.Declarations;
        }



        private void InitializeCommandFunction(PelvetroCommandFunction cmdFunction, IDataProvider dataProvider)
        {
            var funcExpr = cmdFunction.Function;

            // Without a function expression, neither descriptors nor the function ID are loaded.
            if (funcExpr != null)
            {
                Update(cmdFunction.CommandParameters, cmdFunction.ExpressionParameterType);

                var objType = dataProvider.GetObjectDefinitionList(funcExpr.NameID);
                // The ID comes from the object definition list found by the function's name, and
                // only a non-empty list is used. Otherwise the ID stays -1.
                if (objType != null && objType.Count > 0)
                {
                    FunctionNameId = objType.NameID;
                }
            }
        }


        public void AddParameter(MathOnlyObj expr)
        {
            if (expr != null)
            {
                if (addedParameters == null)
                {
                    addedParameters = new List<MathInfo>();
                }

                // Inference runs now, with the current `typeConfig`, not at the time of
                // evaluation. A null expression is ignored.
                var addedParam = TypeInferencer.Inference(expr, TypeComparer, typeConfig);
                addedParameters.Add(addedParam);
            }
        }


        public void AddParameter(MathInfo expr)
        {
            if (expr != null)
            {
                if (addedParameters == null)
                {
                    addedParameters = new List<MathInfo>();
                }
                // The expression is stored as given, with no inference. Null is ignored.
                addedParameters.Add(expr);
            }
        }


        public MathInfo ProcessExpression(MathOnlyObj expr, IDataProvider dataProvider)
        {
            MathInfo result = null;

            // Changes the caller's expression in place before the arguments are built from it.
            expr?.ToDataNamespace(Comparer);

            MathInfo matchExpr = BuildMatchExpression(expr);

            // Added parameters are appended only when a match expression exists. `Add` returns the
            // extended expression, so it is assigned back.
            if (addedParameters != null && matchExpr != null)
            {
                foreach (var param in addedParameters)
                {
                    matchExpr = matchExpr.Add(param);
                }
            }

            MathContext calcEngine = new MathContext(dataProvider, TypeComparer)
            {
                DetailsStatus = CalculationDetailsStatus,
            };

            // The function runs even when `matchExpr` is null, for example when a descriptor was
            // not recognised.
            calcEngine.ExecuteFunction(FunctionNameId, matchExpr);

            // `result` stays null on an error status, on an `Exception` result and when there is
            // no result. The caller has to read `ErrorMessage` to tell these cases apart.
            if (calcEngine.Status == MathTaskStatus.Error)
            {
                ProcessingFailed(calcEngine);
            }
            else if (calcEngine.Result != null)
            {
                if (calcEngine.Result.NameID == NamesCode.Exception)
                {
                    string message = "Unknown error";
                    // Only a single-parameter `Exception` carries a message text. Any other form
                    // reports "Unknown error".
                    if (calcEngine.Result.ParameterCount == 1)
                    {
                        message = calcEngine.Result.Parameter(1).ToString();
                    }

                    ErrorMessage.AddError(message);
                }
                else result = calcEngine.Result;
            }


            // Details are sent whenever they exist, including after an error, together with the
            // overflow stack.
            if (calcEngine.Details != null)
            {

                // Fill in when there are extra information about the calculation (stack, overflows etc.)
                var calculationResult = new NotifyCommandExecutionDetails(calcEngine.Details.Root, calcEngine.OverflowStack, TypeComparer);
                dataProvider.ProcessCommand(calculationResult);
            }

            return result;
        }

        /// <summary>
        /// Called only on the `Error` status here. The error text is indented and followed by a
        /// blank line so that several messages read apart. Any status other than `NoResult` or
        /// `Error` throws.
        /// </summary>
        private void ProcessingFailed(MathContext context)
        {
            switch (context.Status)
            {
                case MathTaskStatus.NoResult:
                    break;

                case MathTaskStatus.Error:
                    if (context.Error != null)
                    {
                        ErrorMessage.AddError($"     {context.Error.Text}\r\n\r\n");
                    }

                    break;
                default:
                    throw new System.ApplicationException("Invalid result type");
            }

        }

        public override string ToString()
        {
            // A missing command shows as "(null)"; otherwise the command's name is looked up from
            // its name ID.
            string functionName = Command != null ? MathCommon.NameList.GetName(Command.NameID) : "(null)";
            return "CommandFunctionInfo: " + functionName;
        }
    }

}
