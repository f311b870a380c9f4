/*
 * Sends one named routed command, such as undo or paste, to the view of the focused content. The
 * single argument is kept as commandExpr at construction. On the UI thread it is mapped to a
 * RoutedUICommand from CommandList and executed with a null parameter. The step reports its own
 * expression whether or not a command ran.
 */
using System.Threading;
using System.Windows.Input;
using Pelvetro.DataController;
using Pelvetro.Engine;

namespace Pelvetro.WPF
{
    public class UITestCommand : UITestStep
    {
        private readonly MathInfo commandExpr;
        
        public UITestCommand(MathInfo expr) : base(expr)
        {
            // valid has already been set by ValidateExpr in the base constructor, so a wrong
            // argument count leaves commandExpr null.
            if (valid)
            {
                commandExpr = expr.Parameter(1);
            }
        }

        protected override void ValidateExpr()
        {
            valid = expr.ParameterCount == 1;
        }

        private RoutedUICommand GetCommand(MathInfo cmdName)
        {
            // Compares the argument's NameID with the ID that RegisterName gives for each
            // supported name in the UITest scope. A name outside the nine listed gives null.
            if (cmdName.NameID == MathCommon.NameList.RegisterName("OkCommand", "UITest"))
                return CommandList.OkCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("CancelCommand", "UITest"))
                return CommandList.CancelCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("CutCommand", "UITest"))
                return CommandList.CutCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("CopyCommand", "UITest"))
                return CommandList.CopyCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("PasteCommand", "UITest"))
                return CommandList.PasteCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("InsertCommand", "UITest"))
                return CommandList.InsertCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("DeleteCommand", "UITest"))
                return CommandList.DeleteCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("UndoCommand", "UITest"))
                return CommandList.UndoCommand;
            if (cmdName.NameID == MathCommon.NameList.RegisterName("RedoCommand", "UITest"))
                return CommandList.RedoCommand;
            return null;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            uiContext.Send(ExecuteCommand, null);
            return expr;
        }

        private void ExecuteCommand(object state)
        {
            var activeContent = UICommon.FocusedContent;
            var cmd = GetCommand(commandExpr);
            // An unknown command or no focused content means nothing is executed, yet ExecuteValid
            // still returns expr.
            if (activeContent != null) cmd?.Execute(null, activeContent.View);
        }
    }
}
