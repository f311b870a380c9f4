/*
 * Runs scripted UI test steps from an expression: UITestFunction takes one parameter, either a
 * list of step expressions or a single one, and turns each into a UITestStep through CreateStep,
 * skipping those that give null. Each step runs with the data provider and the UI
 * SynchronizationContext, and the steps here use Send to run their work on that context before
 * returning. Most UI callbacks store a caught exception in ex instead of throwing, and three are
 * timed with SymTimer. Steps that return a non-null expression are collected into a List result;
 * when none do, the function returns null.
 */
namespace Zenlavik.WPF
{
    using Zenlavik.DataController;
    using Zenlavik.Engine;
    using Zenlavik.VisualDisplay;
    using System;
    using System.Collections.Generic;
    using System.Threading;
    using System.Windows;
    using System.Windows.Input;
    using System.Linq;
    using System.Windows.Documents;

    /// <summary>
    /// Plays a down/up pair with the default click count, then a second pair with ClickCount 2, at
    /// clickPos from the base step.
    /// </summary>
    public class UITestMouseDoubleClick : UITestMouseClick
    {
        public UITestMouseDoubleClick(MathInfo expr)
            : base(expr)
        { }

        protected override void ExecuteMouseClick(object state)
        {
            NamedTimer timer = SymTimer.Start(TimerName);
            try
            {
                if (state is ContentBase content)
                {
                    // When the clicked content sits in a document module, the document itself
                    // receives the clicks.
                    if (content.ParentContent is DocumentModuleContent doc)
                        content = doc;

                    ContentClickInfo down = new ContentClickInfo(content, clickPos, ClickDirection.Down);
                    content.ProcessMouseClick(down);
                    ContentClickInfo up = new ContentClickInfo(content, clickPos, ClickDirection.Up);
                    content.ProcessMouseClick(up);

                    //Second set with double click
                    down = new ContentClickInfo(content, clickPos, ClickDirection.Down) { ClickCount = 2 };
                    content.ProcessMouseClick(down);
                    up = new ContentClickInfo(content, clickPos, ClickDirection.Up) { ClickCount = 2 };
                    content.ProcessMouseClick(up);
                }
            }
            catch (Exception exception) { ex = exception; }
            finally
            {
                // Stopped in finally so the timing is recorded even when a click throws.
                timer.Stop();
            }
        }
    }

    /// <summary>
    /// Executes one named routed command against the focused content's view.
    /// </summary>
    public class UITestCommand : UITestStep
    {
        // Expr: UITestCommand(cmd)
        private readonly MathInfo commandExpr;

        public UITestCommand(MathInfo expr)
            : base(expr)
        {
            // commandExpr is set only for a one-parameter call; otherwise it stays null.
            if (valid)
                commandExpr = expr.Parameter(1);
        }

        protected override void ValidateExpr()
        {
            // UITestCommand(cmd)
            valid = expr.ParameterCount == 1;
        }

        /// <summary>
        /// Compares the name ID against IDs got from RegisterName for each known command name under
        /// "UITest"; a parameter named UndoCommand yields CommandList.UndoCommand, and any other
        /// name gives null.
        /// </summary>
        static RoutedUICommand GetCommand(MathInfo cmdName)
        {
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
            // Send blocks until ExecuteCommand finishes on the UI context; the step returns its
            // expression whether or not a command matched.
            uiContext.Send(ExecuteCommand, null);
            return expr;
        }

        void ExecuteCommand(object state)
        {
            ContentBase content = UICommon.FocusedContent;
            RoutedUICommand cmd = GetCommand(commandExpr);
            // An unknown name executes nothing; a match runs with a null parameter and the focused
            // view as target.
            if (cmd != null)
                cmd.Execute(null, content.View);
        }
    }

    public abstract class UITestKeyBase : UITestStep
    {
        public UITestKeyBase(MathInfo expr)
            : base(expr)
        {
        }

        /// <summary>
        /// Matches the name text exactly, case included, against each Key enum name; no match
        /// returns Key.None, which the step then sends as is.
        /// </summary>
        protected static Key GetKey(MathInfo keyExpr)
        {
            string keyName = MathCommon.NameList.GetName(keyExpr.NameID);

            foreach (Key key in Enum.GetValues(typeof(Key)))
                if (keyName == key.ToString())
                    return key;

            return Key.None;
        }

        /// <summary>
        /// Works like GetKey for ModifierKeys, so only a single modifier name such as Control
        /// matches; anything else gives ModifierKeys.None.
        /// </summary>
        public static ModifierKeys GetModifierKey(MathInfo modifierExpr)
        {
            string modifierName = MathCommon.NameList.GetName(modifierExpr.NameID);

            foreach (ModifierKeys keyModifier in Enum.GetValues(typeof(ModifierKeys)))
                if (modifierName == keyModifier.ToString())
                    return keyModifier;

            return ModifierKeys.None;
        }

        /// <summary>
        /// Only a plain Return maps to text, a newline; every other key, or Return with a modifier,
        /// gives an empty string.
        /// </summary>
        protected static string GetTextFromKey(Key key, ModifierKeys modifiers)
        {
            if (modifiers == ModifierKeys.None && key == Key.Return)
                return "\n";

            return string.Empty;
        }
    }

    public class UITestKeyDown : UITestKeyBase
    {
        protected Key key;
        protected ModifierKeys modifiers;

        /// <summary>
        /// Set to the step expression only when an editor handles the key; otherwise it stays null
        /// and the step adds nothing to the test results.
        /// </summary>
        protected MathInfo result;

        public UITestKeyDown(MathInfo expr)
            : base(expr)
        {
            if (valid)
            {
                // With one parameter, modifiers keep their default of ModifierKeys.None.
                if (expr.ParameterCount == 1)
                    key = GetKey(expr.Parameter(1));
                else if (expr.ParameterCount == 2)
                {
                    key = GetKey(expr.Parameter(1));
                    modifiers = GetModifierKey(expr.Parameter(2));
                }
            }
        }

        protected override void ValidateExpr()
        {
            // UITestKeyDown(key, modifiers)
            valid = expr.ParameterCount == 1 || expr.ParameterCount == 2;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            // Create the gesture object we'll pass to the key handlers.
            ProcessKeyGesture gesture = new ProcessKeyGesture(new SymKeyGesture(key, modifiers));

            // Send is synchronous, so result is final when read on the next line.
            uiContext.Send(ExecuteKeyDown, gesture);
            return result;
        }

        protected void ExecuteKeyDown(object state)
        {
            NamedTimer timer = SymTimer.Start(TimerName);
            try
            {
                if (state is ProcessKeyGesture gesture)
                {
                    // Only editable focused content receives keys; otherwise result stays null.
                    if (UICommon.FocusedContent is EditableContentBase editContent)
                    {
                        // PreviewKeyDown gets the first chance; KeyDown runs only when the preview
                        // leaves the gesture unhandled.
                        editContent.PreviewKeyDown(gesture);
                        if (gesture.Handled)
                            result = expr;
                        else
                        {
                            editContent.KeyDown(gesture);
                            if (gesture.Handled)
                                result = expr;
                        }
                    }
                }
            }
            catch (Exception exception)
            { ex = exception; }
            finally
            {
                timer.Stop();
            }
        }
    }


    /// <summary>
    /// Sends text input to the focused editor, either literal text or text derived from a key and
    /// modifier pair.
    /// </summary>
    public class UITestTextInput : UITestKeyBase
    {
        protected MathInfo result;
        private string inputText = string.Empty;

        public UITestTextInput(MathInfo expr)
            : base(expr)
        {
            // UITestTextInput(text) | UITestTextInput(key, modifiers)
            if (valid)
            {
                if (expr.ParameterCount == 1)
                    GetText(expr.Parameter(1));
                
                if(expr.ParameterCount == 2)
                {
                    Key key = GetKey(expr.Parameter(1));
                    ModifierKeys modifiers = GetModifierKey(expr.Parameter(2));

                    inputText = GetTextFromKey(key, modifiers);

                    // A key pair with no text mapping marks the step invalid; for example (Return,
                    // Control) gives an empty string and sets valid to false.
                    if (inputText == string.Empty)
                        valid = false;
                }
            }
        }

        private void GetText(MathInfo textExpr)
        {
            // The text is read from the properties of the expression wrapped as a MathOnlyObj.
            MathOnlyObj valObj = new MathOnlyObj(textExpr);
            inputText = valObj.Properties.GetText();
        }

        protected override void ValidateExpr()
        {
            // UITestTextInput(text) | UITestTextInput(key, modifiers)
            valid = expr.ParameterCount == 1 || expr.ParameterCount == 2;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            ProcessCharGesture textGesture = new ProcessCharGesture(new SymCharGesture(inputText));
            uiContext.Send(ExecuteTextInput, textGesture);
            return result;
        }

        private void ExecuteTextInput(object state)
        {
            NamedTimer timer = SymTimer.Start(TimerName);
            try
            {
                if (state is ProcessCharGesture gesture)
                {
                    if (UICommon.FocusedContent is EditableContentBase editContent)
                    {
                        // A second timer measures the editor's TextInput call alone, inside the
                        // step's own timer.
                        NamedTimer editTimer = SymTimer.Start("editableContent - TextInput");
                        editContent.TextInput(gesture);
                        editTimer.Stop();
                        if (gesture.Handled)
                            result = expr;
                    }
                }
            }
            catch (Exception exception)
            { ex = exception; }
            finally
            {
                timer.Stop();
            }
        }
    }
    /// <summary>
    /// Closes the container behind the focused content and removes its active link, returning the
    /// step expression only if a container was closed.
    /// </summary>
    public class UITestCloseActive : UITestStep
    {
        private IDataProvider dataProvider;
        /// <summary>
        /// Stays -1 until CloseContainer records a name ID; ExecuteValid treats any value up to
        /// zero as nothing closed and returns null.
        /// </summary>
        private int nameId = -1;

        public UITestCloseActive(MathInfo expr)
            : base(expr)
        { }

        protected override void ValidateExpr()
        {
            // Only a call with no parameters sets valid.
            if (expr.ParameterCount == 0)
                valid = true;
        }

        protected override MathInfo ExecuteValid(IDataProvider dataProvider, SynchronizationContext uiContext)
        {
            // Kept in a field because CloseContainer receives null state through Send.
            this.dataProvider = dataProvider;
            uiContext.Send(CloseContainer, null);
            if (nameId <= 0) return null;
            return expr;
        }

        void CloseContainer(object state)
        {
            try
            {
                ContentBase content = UICommon.FocusedContent;
                if (content is ContainerContentBase containerContent)
                {
                    // The name ID is read before the container is closed; it is the marker
                    // ExecuteValid checks.
                    nameId = containerContent.Container.Member.NameID;
                    // The link whose child ID equals the container ID is removed from the
                    // document's active list, then the form manager closes the container.
                    MemberLink link = dataProvider.Doc.ActiveLinkList.GetLinks().FirstOrDefault((lnk) => lnk.Child.ID == containerContent.Container.ID);
                    dataProvider.Doc.ActiveLinkList.RemoveLink(link);
                    dataProvider.FormManager.CloseContainer(containerContent.Container);
                }
            }
            catch (Exception exception)
            { ex = exception; }
        }
    }

    class UITestFunction : FunctionBase
    {
        public UITestFunction()
            : base(NamesUITest.UITest)
        {
            Group = InternalFunctionGroup.MathUI;
        }

        protected override IEnumerable<MathOnlyObj> GetTypes()
        {
            yield return new MathOnlyObj(NamesTypes.Object);
            yield return new MathOnlyObj(NamesTypes.Object);
        }

        public override MathInfo Execute(MathInfo exprInfo, MathBindingList bindings, MathContext context, DetailBuilder details)
        {
            MathInfo result = null;
            NamedTimer timer = SymTimer.Start("UITest");

            // Exactly one parameter is accepted; any other count adds an error and returns null.
            if (exprInfo.ParameterCount == 1)
            {
                List<MathInfo> cmdResults = new List<MathInfo>();
                IEnumerable<UITestStep> uiSteps = GetSteps(exprInfo.Parameter(1));
                foreach (UITestStep step in uiSteps)
                {
                    // Steps returning null are left out, so three steps of which two return an
                    // expression give a two-item list; with none, result stays null rather than an
                    // empty list.
                    MathInfo stepResult = step.Execute((context.DataProvider as IDataProvider), context.UIContext);
                    if (stepResult != null)
                        cmdResults.Add(stepResult);
                }

                if(cmdResults.Count > 0)
                    result = new MathInfo(NamesCode.List, cmdResults, null, Predefined.TypeObject, context.TypeComparer);
            }
            else
            {
                context.AddError(new ErrorMessage($"The UITest function must have one parameter."));
            }

            timer.Stop();
            return result;
        }

        /// <summary>
        /// Iterator, so each step is created just as Execute reaches it and runs before the next
        /// one is created.
        /// </summary>
        IEnumerable<UITestStep> GetSteps(MathInfo param)
        {
            // A List parameter gives one step per item; any other expression is treated as a
            // single step, and items for which CreateStep returns null are skipped.
            if (param.NameID == NamesCode.List)
                foreach (MathInfo item in param.Parameters)
                {
                    UITestStep uiTest = UITestStep.CreateStep(item);
                    if (uiTest != null)
                    {
                        yield return uiTest ;
                    }
                }
            else
            {
                UITestStep uiTest = UITestStep.CreateStep(param);
                if (uiTest != null)
                    yield return uiTest;
            }
        }
    }
}
