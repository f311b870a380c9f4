/*
 * Notify command that carries the variable bindings, the pattern match that failed and the type
 * comparer for the execution detail view.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;
using Pelvetro.VisualDisplay;
using System.Collections.Generic;

namespace Pelvetro.WPF;

public class NotifyExecutionDetailVariables(List<MathOnlyObj> bindingList, MathOnlyObj failedPatternMatch,
    ITypeComparer typeComparer) : NotifyCommand(ActionCommandType.ExecutionDetailVariables)
{
    public List<MathOnlyObj> BindingList = bindingList;
    public MathOnlyObj FailedPatternMatch = failedPatternMatch;
    public ITypeComparer TypeComparer = typeComparer;
}
