/*
 * Commands for the type inferencer view: the refresh command only marks itself executed, while the
 * clear command empties TypeInferencer.StatisticsList. Neither command creates an undo.
 */
using Zenlavik.Core;
using Zenlavik.DataController;
using Zenlavik.Engine;

namespace Zenlavik.WPF
{
    public class RefreshTypeInferencerViewCommand : ActionCommandBase
    {
        public RefreshTypeInferencerViewCommand() : base(ActionCommandType.RefreshTypeInferencer) { }
        public override void Execute()
        {
            Status = ActionCommandStatus.Executed;

        }
    }
    public class ClearTypeInferencerViewCommand : ActionCommandBase
    {
        public ClearTypeInferencerViewCommand() : base(ActionCommandType.ClearTypeInferencer) { }
        public override void Execute()
        {
            TypeInferencer.StatisticsList.Clear();
            Status = ActionCommandStatus.Executed;

        }
    }
}
