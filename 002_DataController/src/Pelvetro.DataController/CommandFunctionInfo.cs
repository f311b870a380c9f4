using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Pelvetro.DataController
{
    /// <summary>
    /// This class manages the execution of the command function.  It is here to seperate the DataController layer from the VisualDisplay layer.
    /// Since a command function is defined in the VisualDisplay layer it may only have information about a command function or get this information indirectly through a data provider.  
    /// It contains all of the information needed to execute a command function.
    /// </summary>
    public class CommandFunctionInfo
    {
        public readonly PelvetroCommand Command;
        private readonly IDataProvider dataProvider;
        private MathOnlyObj moduleSettings;
        private MathOnlyObj commandParameters;
        private MathOnlyObj expressionParameterType;
        private TypeInferenceConfig typeConfig;
        private List<MathInfo> addedParameters;
        /// <summary>
        /// CommandFunctionInfo
        /// </summary>
        /// <param name="command"></param>
        /// <param name="dataProvider"></param>
        public CommandFunctionInfo(PelvetroCommand command, IDataProvider dataProvider, ITypeComparer typeComparer)
        {
            // dataProvider must be non-null; it is read on the next lines without a check.
            this.dataProvider = dataProvider;
            TypeComparer = typeComparer;
            Comparer = new CompareExecutableAndSettingsAndRegions(TypeComparer);
            Command = command;
            CalculationDetailsStatus = dataProvider.CalculationDetailsStatus;
            if (command != null)
            {
                // When command is null, SetHasChanged keeps its initializer value of true.
                SetHasChanged = command.SetHasChanged;
            }
            PelvetroCommandFunction rt = command as PelvetroCommandFunction;
            if (rt != null)
            {
                // Only PelvetroCommandFunction instances bring parameter descriptions. For other
                // commands commandParameters stays null, so ParameterType reports
                // HighlightExpression.
                InitializeCommandFunction(rt, dataProvider);
            }
        }
        /// <summary>
        /// This constructor sets no Command and no command parameters, so the whole expression
        /// becomes a single highlight parameter. CalculationDetailsStatus keeps its default of
        /// Answer.
        /// </summary>
        public CommandFunctionInfo(int functionNameId, IDataProvider dataProvider)
        {
            this.dataProvider = dataProvider;
            TypeComparer = dataProvider.TypeComparer;
            Comparer = new CompareExecutableAndSettingsAndRegions(TypeComparer);
            FunctionNameId = functionNameId;
        }
        /// <summary>
        /// Stays -1 until a constructor or InitializeCommandFunction assigns it.
        /// </summary>
        public int FunctionNameId { get; private set; } = -1;
        ITypeComparer TypeComparer { get; }
        public IPelvetroComparer Comparer { get; private set; }
        /// <summary>
        /// expressionParameterType may be null, in which case ExpressionType reports Normal.
        /// </summary>
        public void Update(MathOnlyObj commandParameters, MathOnlyObj expressionParameterType = null)
        {
            this.commandParameters = commandParameters;
            this.expressionParameterType = expressionParameterType;
        }
        public void UpdateModuleSettings(MathOnlyObj settings)
        {
            this.moduleSettings = settings;
        }
        public void UpdateTypeInferencerConfig(TypeInferenceConfig config)
        {
            typeConfig = config;
        }

        public FunctionParameterType ParameterType
        {
            get
            {

                // No parameters at all is treated as one highlight-expression parameter, which
                // matches what ParameterValues builds when commandParameters is null.
                if (commandParameters == null)
                {
                    return FunctionParameterType.HighlightExpression;
                }
                // Only Parameter(1) is inspected. It maps to a type only when it has no parameters
                // of its own; anything else is Invalid.
                MathOnlyObj param = commandParameters.Parameter(1);
                if (param.ParameterCount == 0)
                {
                    if (param.NameID == NamesProperties.HighlightExpression)
                    {
                        return FunctionParameterType.HighlightExpression;
                    }
                    if (param.NameID == NamesProperties.Expression)
                    {
                        return FunctionParameterType.Expression;
                    }
                    if (param.NameID == NamesProperties.ExpressionList)
                    {
                        return FunctionParameterType.ExpressionList;
                    }
                }
                return FunctionParameterType.Invalid;
            }
        }
        public ExpressionParameterType ExpressionType
        {
            get
            {
                if (expressionParameterType != null)
                {
                    MathOnlyObj val = expressionParameterType.Parameter(1);
                    if (val.NameID == NamesProperties.Normal)
                    {
                        return ExpressionParameterType.Normal;
                    }
                    if (val.NameID == NamesProperties.DisplaySettings)
                    {
                        return ExpressionParameterType.DisplaySettings;
                    }
                }
                // A missing or unrecognised expression parameter type falls back to Normal.
                return ExpressionParameterType.Normal;
            }
        }
        /// <summary>
        /// Build the match expression used when executing a command.
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        public MathInfo BuildMatchExpression(MathOnlyObj expr)
        {
            var matchExpression = MathCommon.NewMatchParametersExpr(ParameterValues(expr), TypeComparer);
            // A null anywhere in the match tree rejects the whole expression, and the caller then
            // gets null.
            return IsValidMatchExpression(matchExpression) ? matchExpression : null;
        }
        private bool IsValidMatchExpression(MathInfo result)
        {
            if (result == null)
            {
                return false;
            }
            // Recurses through every node, so a single null child at any depth makes the result
            // invalid.
            foreach (var node in result)

            {
                if (!IsValidMatchExpression(node))
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Return a list of the parameters for this command expression.
        /// Depending on the ParameterType will determine the format of the parameter.
        /// For example if the parameterType  is highlight(parameter1) then the parameter will be wrapped in a highlight term.
        /// Or if the parameterType is list of expressions the parameter will be a list of expressions or a single expression.
        /// </summary>
        /// <param name="expr"></param>
        /// <returns></returns>
        IEnumerable<MathInfo> ParameterValues(MathOnlyObj expr)
        {
            if (expr != null)
            {
                // The same exprCopy instance is passed to every command parameter. Changes made by
                // one builder, such as cleared or moved highlights, are seen by the builders that
                // follow.
                MathOnlyObj exprCopy = new MathOnlyObj(expr);
                if (commandParameters == null)
                {
                    //Commands like help have no parameters.
                    yield return BuildParameterExpression(exprCopy, new MathOnlyObj(NamesProperties.HighlightExpression));
                }
                else
                {
                    //If the number of parameters is unknowm (a list of expressions) the command parameter is a list of expression commands. (expression, expression...)
                    //The first command parameter should be the name expression, the second is the name CommandParameters.
                    //If the second parameter is CommandParameters then the third parameter is the number of expressions in parameter list.
                    if (commandParameters.NameID == NamesProperties.CommandParameters && commandParameters.ParameterCount > 0)
                    {
                        // This is an iterator, so the build methods run only when
                        // NewMatchParametersExpr enumerates it.
                        foreach (var cmdParam in commandParameters)
                        {
                            yield return BuildParameterExpression(exprCopy, cmdParam);
                        }
                    }
                }
            }
        }
        private MathInfo BuildParameterExpression(MathOnlyObj expr, MathOnlyObj cmdParam)
        {
            if (cmdParam.NameID == NamesProperties.Expression)
            {
                return BuildExpressionParameter(expr);
            }
            if (cmdParam.NameID == NamesProperties.HighlightExpression)
            {
                return BuildHighlightExpressionParameter(expr);
            }
            if (cmdParam.NameID == NamesProperties.ExpressionList)
            {
                return BuildExpressionParameter(expr);
            }
            if (cmdParam.NameID == NamesProperties.ModuleSettings)
            {
                return BuildModuleSettingsParameter();
            }
            if (cmdParam.NameID == NamesProperties.FromClipboard)
            {
                return BuildFromClipboardParameter();
            }
            if (cmdParam.NameID == NamesProperties.Declarations)
            {
                return BuildDeclaration();
            }
            // Unrecognised parameter names produce null, which IsValidMatchExpression rejects if
            // it reaches the match tree.
            return null;
        }

        /// <summary>
        /// Clears all HighlightSettings and ExpressionSettings.
        /// </summary>
        /// <param name="expr"></param>
        static void ClearSettingProperties(MathOnlyObj expr)
        {
            // Mutates expr in place, recursively, on every node.
            expr.Properties.RemoveByType(PropertyType.HighlightSettings);
            expr.Properties.RemoveByType(PropertyType.ExpressionSettings);
            foreach (var node in expr)
            {
                ClearSettingProperties(node);
            }
        }

        /// <summary>
        /// Current highlight: property is designated in expr.  Look for highlight property on all values included highlight: children.  If found see if mode of hightlight expression can be 
        /// matched to data view which the action will dertermine.  Set the highlight property in the ExpressionSetting and remove the highlight propery from the expression.
        /// </summary>
        /// <param name="expr"></param>
        MathInfo BuildHighlightExpressionParameter(MathOnlyObj expr)
        {
            if (expr == null)
            {
                return null;
            }
            // Only HighlightExpression edit mode keeps highlights. Every other mode strips both
            // highlight and expression settings from expr before inference.
            EditType et = SettingExpressions.GetEditMode(moduleSettings);
            if (et == EditType.HighlightExpression)
            {
                return TypeInferencer.Inference(MathCommon.BuildHighlightObjects(expr, et), TypeComparer, typeConfig);
            }
            //Since we do not need highlights in expression or settings we just clear them.
            ClearSettingProperties(expr);
            return TypeInferencer.Inference(expr, TypeComparer, typeConfig);
        }

        /// <summary>
        /// Current highlight: property is designated in expr.  Look for highlight property on all values included highlight: children.  If found see if mode of hightlight expression can be 
        /// matched to data view which the action will dertermine.  Set the highlight property in the ExpressionSetting and remove the highlight propery from the expression.
        /// </summary>
        /// <param name="expr">The math object used as command function data. </param>
        MathInfo BuildExpressionParameter(MathOnlyObj expr)
        {
            if (expr == null)
            {
                return null;
            }
            // The order matters. Display settings are added first; then highlights are moved onto
            // Settings nodes; then duplicates are simplified, so a lifted highlight takes part in
            // the sibling comparison.
            if (ExpressionType == ExpressionParameterType.DisplaySettings)
            {
                SettingExpressions.AddHighlightSettings(expr, TypeComparer);
            }
            //In case there are highlights outside of the expression: settings.
            MoveHighlightsToSettings(expr);
            //To remove matching highlights.
            SimplifyHighlights(expr);
            return TypeInferencer.Inference(MathCommon.BuildHighlightObjects(expr, SettingExpressions.GetEditMode(moduleSettings)), TypeComparer, typeConfig);
        }
        /// <summary>
        /// If there are highlights that cover the same expression, usually the default highlights foe the data view,
        /// they need to go.
        /// </summary>
        /// <param name="expr"></param>
        void SimplifyHighlights(MathOnlyObj expr)

        {
            // Counts only direct children. With two or more highlighted children, adjacent pairs
            // are merged at this level and no deeper level is visited.
            int hlcount = HighlightCount(expr);
            if (hlcount > 1)
            {
                MathOnlyObj previous = null;
                foreach (var node in expr)
                {
                    if (previous != null)
                    {
                        HighlightProperty prop = previous.GetHighlightProperty();
                        HighlightProperty current = node.GetHighlightProperty();
                        if (prop != null && current != null)
                        {
                            // Widths only; positions are not compared. Example: previous 4..4 and
                            // current 4..9 makes previous lose its highlight while current takes
                            // previous's MarkStart. Previous 2..6 and current 6..6 makes current
                            // lose its highlight while previous takes current's MarkEnd.
                            int cumulative = prop.HighlightEnd - prop.HighlightStart;
                            int child = current.HighlightEnd - current.HighlightStart;
                            if (cumulative == 0 && child > 0)
                            {
                                MarkType markType = prop.MarkStart;
                                //The current node has the same start as the previous node, which is a zero highlight so the current node should be matched height.
                                previous.ClearHighlightProperty();
                                current.MarkStart = markType;
                            }
                            else if (cumulative > 0 && child == 0)
                            {
                                MarkType markType = current.MarkEnd;
                                //The current node has the same end as the previous node, which is a zero highlight so the current node should be matched height.
                                node.ClearHighlightProperty();
                                prop.MarkEnd = markType;
                            }
                        }
                    }
                    // After the current node's highlight is cleared it becomes previous with no
                    // highlight, so the next pair is skipped.
                    previous = node;
                }
            }
            else
            {
                // Fewer than two highlighted children: descend and try again one level down.
                foreach (var node in expr)
                {
                    SimplifyHighlights(node);
                }
            }
        }
        int HighlightCount(MathOnlyObj expr)
        {
            int ret = 0;
            foreach (var node in expr)
            {
                if (node.HasHighlightProperty())
                {
                    ret += 1;
                }
            }
            return ret;

        }
        /// <summary>
        /// If there are any highlights in the setttings named object (this is the use case for old documents) move it to the front of the settings.  
        /// These are based on selected objects and not on the working data view.
        /// </summary>
        /// <param name="expr"></param>
        void MoveHighlightsToSettings(MathOnlyObj expr)
        {
            // Applies only to a Settings node with exactly two parameters. A highlight on
            // Parameter(1) is lifted onto the Settings node itself, and only that parameter is
            // searched further.
            if (expr.NameID == NamesSettings.Settings && expr.ParameterCount == 2)
            {
                MathOnlyObj settings = expr.Parameter(1);
                HighlightProperty p = settings.GetHighlightProperty();
                if (p != null)
                {
                    settings.Properties.Remove(p);
                    expr.Properties.Add(p);
                }
                MoveHighlightsToSettings(settings);
                return;
            }
            else
            {
                foreach (var node in expr)
                {
                    MoveHighlightsToSettings(node);
                }
            }
        }
        MathInfo BuildFromClipboardParameter()
        {
            // An empty clipboard still yields a parameter (a None object), so the parameter count
            // does not change.
            MathOnlyObj expr = dataProvider.GetClipboard() ?? new MathOnlyObj(NamesCore.None);
            CompareExecutableAndSettingsAndRegions compare = new CompareExecutableAndSettingsAndRegions(TypeComparer);
            // The clipboard content is converted to the data namespace before inference, as
            // ProcessExpression does for the main expression.
            expr.ToDataNamespace(compare);
            if (ExpressionType == ExpressionParameterType.DisplaySettings)
            {
                SettingExpressions.AddHighlightSettings(expr, TypeComparer);
            }
            return TypeInferencer.Inference(expr, TypeComparer, typeConfig);

        }
        MathInfo BuildModuleSettingsParameter()
        {
            if (moduleSettings == null)
            {
                // The None object is stored in the field, so later GetEditMode calls see it
                // instead of null.
                moduleSettings = new MathOnlyObj(NamesCore.None);
            }
            return TypeInferencer.Inference(moduleSettings, TypeComparer, typeConfig);
        }
        MathInfo BuildDeclaration()
        {
            return TypeComparer.Declarations;
        }

        /// <summary>
        ///                OLD: Command Functions specify their parameters in code.  
        /// This method collects the desciption of those parameters.  As of VS 1.10
        /// an object definition for Parameters_<DEF> should be defined in the namespace
        /// of the calling object.
        /// </summary>
        /// <param name="cmdFunction"></param>
        /// <param name="dataProvider"></param>
        /// <returns></returns>
        private void InitializeCommandFunction(PelvetroCommandFunction cmdFunction, IDataProvider dataProvider)
        {
            MathOnlyObj function = cmdFunction.Function;
            if (function != null)
            {
                // Parameter descriptions are stored even when no object definition is found.
                Update(cmdFunction.CommandParameters, cmdFunction.ExpressionParameterType);
                IObjectTypeList objectDef = dataProvider.GetObjectDefinitionList(function.NameID);
                if (objectDef != null && objectDef.Count > 0)
                {
                    // FunctionNameId changes only when the definition list is non-empty; otherwise
                    // it keeps its previous value, -1 by default.
                    FunctionNameId = objectDef.NameID;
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
                // Inference uses the typeConfig current at this call, so
                // UpdateTypeInferencerConfig must run first for it to apply.
                MathInfo mi = TypeInferencer.Inference(expr, TypeComparer, typeConfig);
                addedParameters.Add(mi);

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
                addedParameters.Add(expr);
            }
        }

        /// <summary>
        /// Execute the command function.  The match parameters are built with with values from the expression passed to ProcessExpression.
        /// This is where the Evaluate code is initiated.
        /// </summary>
        /// <param name="expr"></param>
        /// <param name="dataProvider"></param>
        /// <returns></returns>
        public MathInfo ProcessExpression(MathOnlyObj expr, IDataProvider dataProvider)
        {
            MathInfo result = null;
            // Converts expr in place before the match expression is built from it.
            expr?.ToDataNamespace(Comparer);  //For data views, but not other views (document), this sets functional variables to data volues
            MathInfo mp = BuildMatchExpression(expr);
            // Added parameters are appended only when the match expression was valid; mp is
            // reassigned because Add returns the combined value.
            if (addedParameters != null && mp != null)
            {
                foreach (var supp in addedParameters)
                {
                    mp = mp.Add(supp);
                }
            }
            MathContext context = new MathContext(dataProvider, TypeComparer)
            {
                DetailsStatus = CalculationDetailsStatus

            };
            // The function runs even when mp is null.
            context.ExecuteFunction(FunctionNameId, mp);
            if (context.Status == MathTaskStatus.Error)
            {
                ProcessingFailed(context);
            }
            else
            {
                if (context.Result != null)
                {
                    // An Exception result is reported through ErrorMessage. Its single parameter
                    // is used as the text, otherwise "Unknown error". The method then returns
                    // null.
                    if (context.Result.NameID == NamesCode.Exception)
                    {
                        string message = "Unknown error";
                        if (context.Result.ParameterCount == 1)
                        {
                            message = context.Result.Parameter(1).ToString();
                        }
                        ErrorMessage.AddError(message);
                    }
                    else
                    {
                        result = context.Result;
                    }
                }
            }
            // Execution details are sent to the data provider whether or not execution failed.
            if (context.Details != null)
            {
                NotifyCommandExecutionDetails cmd = new NotifyCommandExecutionDetails(context.Details.Root, context.OverflowStack, TypeComparer);
                dataProvider.ProcessCommand(cmd);
            }
            return result;
        }
        private void ProcessingFailed(MathContext context)
        {
            MathTaskStatus status = context.Status;
            if (status == MathTaskStatus.CompleteQuestion || status == MathTaskStatus.CompleteWarning)
            {
            }
            else
            {
                if (status == MathTaskStatus.Error)
                {
                    if (context.HasError)
                    {
                        // Only the first error message is recorded.
                        ErrorMessage.AddError(string.Format("     {0}\r\n\r\n", context.ErrorMessages.First().Text));
                    }
                }
                else
                {
                    throw new ApplicationException("Invalid result type");
                }
            }
        }
        public CommandFunctionError ErrorMessage = new CommandFunctionError();

        /// <summary>
        /// Determine how to print details, such as show the steps or show the answer.
        /// </summary>
        public ExecDetailStatus CalculationDetailsStatus { get; set; } = ExecDetailStatus.Answer;
        readonly public bool SetHasChanged = true;
        public override string ToString()
        {
            string name = Command != null ? MathCommon.NameList.GetName(Command.NameID) : "(null)";
            return "CommandFunctionInfo: " + name;
        }
    }
}
