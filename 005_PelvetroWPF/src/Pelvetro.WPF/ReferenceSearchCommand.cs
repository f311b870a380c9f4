using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Performs the Reference Search operation. 
    /// </summary>
    public class ReferenceSearchCommand : ActionCommandBase, IActionCommandController
    {
        public IContentEditor Controller { get; set; }

        public MathOnlyObj ReferenceSearchExpr;

        /// <summary>
        /// Constructor for the Reference Search operation
        /// </summary>
        /// <param name="refSeachExpr"></param>
        public ReferenceSearchCommand(MathOnlyObj refSeachExpr) : base(ActionCommandType.FindExpression)
        {
            this.ReferenceSearchExpr = refSeachExpr;
        }

        /// <summary>
        /// Opens the reference search view for the stored expression. Showing a search does not
        /// edit the document, so the command is marked as not changed. Controller must be set
        /// before this runs.
        /// </summary>
        public override void Execute()
        {
            Controller.FormManager.ShowReferenceSearch(ReferenceSearchExpr);
            SetHasChanged = false;
            Status = ActionCommandStatus.Success;
        }
    }
}
