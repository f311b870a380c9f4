/*
 * Notification of type NotifyExecutionDetailsVariables carrying a list of bindings, the expression
 * whose pattern match failed, and the type comparer to use with them.
 */
using Zenlavik.DataController;
using Zenlavik.Engine;
using System.Collections.Generic;

namespace Zenlavik.WPF
{
    public class NotifyExecutionDetailVariables : NotifyCommand
    {
        public List<MathOnlyObj> BindingList;
        public MathOnlyObj FailedPatternMatch;
        public ITypeComparer TypeComparer;
        public NotifyExecutionDetailVariables(List<MathOnlyObj> bindingList, MathOnlyObj failedPatternMatch, ITypeComparer typeComparer)
            : base(ActionCommandType.NotifyExecutionDetailsVariables)
        {
            BindingList = bindingList;
            FailedPatternMatch = failedPatternMatch;
            TypeComparer = typeComparer;
        }

    }
}
