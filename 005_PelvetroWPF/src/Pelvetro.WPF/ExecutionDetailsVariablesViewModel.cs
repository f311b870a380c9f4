/*
 * Binds the execution details variables pane to its content, exposing the bindings and the failed
 * match's view model, whose area collapses whenever no failed match exists.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace Pelvetro.WPF
{
    public class ExecutionDetailsVariablesViewModel : ViewModelBase
    {
        private readonly ExecutionDetailsVariablesContent contentItem;

        public override ContentBase Content => contentItem;

        public ObservableCollection<MathExpressionViewModel> Items => contentItem.Items;

        public Visibility ShowFailedVisible => contentItem.FailedPatternMatchExpression == null ? Visibility.Collapsed : Visibility.Visible;

        public ViewModelBase? FailedPatternMatchExpression => contentItem.FailedPatternMatchExpression?.ViewModel;

        public ExecutionDetailsVariablesViewModel(ExecutionDetailsVariablesContent contentItem)
        {
            this.contentItem = contentItem;
        }

    }
}
