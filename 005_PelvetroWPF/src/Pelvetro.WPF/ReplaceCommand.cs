using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Performs the Replace operation. 
    /// </summary>
    public class ReplaceCommand : ActionCommandBase, IActionCommandController
    {
        /// <summary>
        /// Must be set before Execute runs, because Execute reads FormManager from it.
        /// </summary>
        public IContentEditor Controller { get; set; }

        /// <summary>
        /// The expression to Find for the replace operation
        /// </summary>
        public MathOnlyObj FindExpr;

        /// <summary>
        /// The Replace expreession
        /// </summary>
        public MathOnlyObj ReplaceExpr;

        /// <summary>
        /// Constructor for the Replace operation
        /// </summary>
        /// <param name="findExpr"></param>
        public ReplaceCommand(MathOnlyObj findExpr) : base(ActionCommandType.FindReplaceExpression)
        {
            this.FindExpr = findExpr;
        }

        public override void Execute()
        {
            // Opening the Find/Replace form changes nothing by itself, so the command does not
            // mark the document as changed.
            Controller.FormManager.ShowFindReplace(FindReplaceMode.Replace, FindExpr);
            SetHasChanged = false;
            Status = ActionCommandStatus.Success;
        }
    }
}
