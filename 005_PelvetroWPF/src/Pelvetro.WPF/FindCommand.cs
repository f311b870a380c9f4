/*
 * Opens the find/replace form in Find mode, seeded with the given expression; nothing is edited,
 * so the changed flag is cleared and the command reports Success.
 */
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Performs the Find operation. 
    /// </summary>
    public class FindCommand : ActionCommandBase, IActionCommandController
    {
        public IContentEditor Controller { get; set; }

        /// <summary>
        /// Public and set by the constructor, so it can be replaced before Execute runs.
        /// </summary>
        public MathOnlyObj FindExpr;

        /// <summary>
        /// Constructor for the Find operation
        /// </summary>
        /// <param name="findExpr"></param>
        public FindCommand(MathOnlyObj findExpr) : base(ActionCommandType.FindExpression)
        {
            this.FindExpr = findExpr;
        }

        public override void Execute()
        {
            Controller.FormManager.ShowFindReplace(FindReplaceMode.Find, FindExpr);
            SetHasChanged = false;
            Status = ActionCommandStatus.Success;
        }
    }
}
