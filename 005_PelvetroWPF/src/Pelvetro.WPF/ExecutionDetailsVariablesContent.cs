/*
 * Holds the variable bindings shown in the execution details pane as rendered
 * MathExpressionContent items, plus an optional expression for a failed pattern match. Update
 * replaces all of it with freshly built expressions and adopts the type comparer it is given. An
 * ExecuteCommand, or a build progress notice reporting Completed, empties the pane. After each
 * change the view model is told to re-read the failed-match expression and its visibility, since
 * those are plain properties.
 */
using System.Collections.ObjectModel;
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;

namespace Pelvetro.WPF
{

    public class ExecutionDetailsVariablesContent : ContentBase
    {
        private readonly ViewModelList<MathExpressionViewModel, MathExpressionContent> bindingList;
        public MathExpressionContent? FailedPatternMatchExpression;
        /// <summary>
        /// Starts as the provider's comparer and is replaced by each Update call.
        /// </summary>
        private ITypeComparer typeComparer;

        public ObservableCollection<MathExpressionViewModel> Items => bindingList.Items;
        public override ITypeComparer TypeComparer => typeComparer;

        
        /// <summary>
        /// DataProvider comes from the parent content through the base, and registering with it
        /// delivers the ExternalCommandComplete calls below.
        /// </summary>
        public ExecutionDetailsVariablesContent(ContentBase parentContent) : base(parentContent)
        {
            typeComparer = DataProvider.TypeComparer;
            DataProvider.AddCommandProcessor(this);
            bindingList = new ViewModelList<MathExpressionViewModel, MathExpressionContent>();
            ViewModel = new ExecutionDetailsVariablesViewModel(this);
        }

        #region External Command Processing

        public void Update(List<MathOnlyObj> bindings, MathOnlyObj? failedPatternMatch, ITypeComparer typeComparer)
        {
            // Old bindings and the old failed match are removed first, so the pane never mixes two
            // runs.
            Clear();
            this.typeComparer = typeComparer;
            foreach (var mathOnly in bindings)
            {
                var expr = BuildExpression(mathOnly);
                bindingList.Add(expr);
            }

            if (failedPatternMatch != null)
            {
                FailedPatternMatchExpression = BuildExpression(failedPatternMatch);
            }
            else
            {
                FailedPatternMatchExpression = null;
            }

            ViewModel.OnPropertyChanged(nameof(ExecutionDetailsVariablesViewModel.ShowFailedVisible));
            ViewModel.OnPropertyChanged(nameof(ExecutionDetailsVariablesViewModel.FailedPatternMatchExpression));
        }

        protected MathExpressionContent BuildExpression(MathOnlyObj exprOnly)
        {
            // Highlighting is cleared before the object is wrapped; the display is generated and
            // rendered immediately, and the rendering-changed flag is then reset because the
            // visuals are already current.
            exprOnly.ClearHighlight();
            var pelvetroExpr = new SymExpression(exprOnly);
            var expr = new MathExpressionContent(pelvetroExpr, this);
            expr.GenerateDisplay(true);
            expr.RenderVisuals(RenderType.Immediate);
            expr.SetRenderingChanged(false);
            return expr;
        }

        private void Clear()
        {
            bindingList.Clear();
            FailedPatternMatchExpression = null;
        }

        public override void ExternalCommandComplete(IActionCommand command)
        {
            ActionCommandType commandType = command.Command;
            switch(commandType)
            {
                case ActionCommandType.ExecuteCommand:
                    Clear();
                    ViewModel.OnPropertyChanged(nameof(ExecutionDetailsVariablesViewModel.ShowFailedVisible));
                    ViewModel.OnPropertyChanged(nameof(ExecutionDetailsVariablesViewModel.FailedPatternMatchExpression));
                    break;
                case ActionCommandType.NotifyBuildProgress:
                    // Other build progress states leave the pane as it is.
                    if (((NotifyBuildProgressCommand)command).BuildStatus == BuildProgress.Completed)
                    {
                        Clear();
                        ViewModel.OnPropertyChanged(nameof(ExecutionDetailsVariablesViewModel.ShowFailedVisible));
                        ViewModel.OnPropertyChanged(nameof(ExecutionDetailsVariablesViewModel.FailedPatternMatchExpression));
                    }

                    break;
            }
        }
        #endregion
    }
}
