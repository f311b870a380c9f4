/*
 * Shows the container of an expression, or sets Error status when no container was given. The
 * result is NoAction from construction on.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class GoToExpression : ActionCommandBase, IActionCommandController
    {
    public MathOnlyObj Expr;
    public MemberContainer Container;

    /// <summary>
    /// Must be assigned before Execute, because it supplies the form manager.
    /// </summary>
    public IContentEditor Controller { get; set; }

    public GoToExpression(MemberContainer container, MathOnlyObj expr) : base(ActionCommandType.GoToExpression)
      {
      Container = container;
      Expr = expr;
      Result = ActionCommandResult.NoAction;
      }

    public override void Execute()
      {
      if (Container != null)
        {
        Controller.FormManager.ViewContainer(Container, true);
        Status = ActionCommandStatus.Success;
        }
      else
        Status = ActionCommandStatus.Error;
      }
    }
  }
