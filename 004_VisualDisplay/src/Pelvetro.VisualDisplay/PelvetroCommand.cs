/*
 * Turns a module item's property expressions into a command object, checks those properties, and
 * falls back to an error command when the check fails. CreateCommand first builds a
 * PelvetroCommandFunction; if its Update does not return Valid, it builds a PelvetroCommandError
 * instead, whose Update re-runs the function checks to find a specific reason. Each Update clears
 * its cached values and rescans Item.Properties, so calling it again after the item changes gives
 * fresh results. PelvetroCommandDefault carries only a name ID and a gesture, and
 * PelvetroCommandMultiple groups commands and orders them by where their owners sit in a library
 * list.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Input;
using Pelvetro.Engine;

namespace Pelvetro.VisualDisplay
{
  public abstract class PelvetroCommand
    {
        public string Description;

        /// <summary>
        /// The function command is returned only when its Update gives Valid; otherwise the error
        /// command's Update result is dropped here, but the call still fills Description and
        /// Shortcut through the base Update.
        /// </summary>
        public static PelvetroCommand CreateCommand(ModuleItem item, MemberContainer owner)
        {
            PelvetroCommand theCmd = new PelvetroCommandFunction(item, owner);
            if (theCmd.Update() == PelvetroCmdValidation.Valid)
              return theCmd;
            theCmd = new PelvetroCommandError(item, owner);
            theCmd.Update();
            return theCmd;
        }

        #region Properties

        public MemberContainer Owner { get; private set; }
        public ModuleItem Item { get; private set; }

        public virtual int NameID
        {
          // With no item there is no name to look up, so -1 is returned.
          get { return Item == null ? -1 : Item.NameID; }
        }

        public PelvetroGesture Shortcut { get; set; }
        /// <summary>
        /// Starts true, and Update sets it back to true before each scan, so only an explicit
        /// SetHasChanged(False) property on the current item turns it off.
        /// </summary>
        public bool SetHasChanged = true;

        #endregion

        #region Constructors

        public PelvetroCommand(ModuleItem item, MemberContainer owner)
        {
          Item = item;
          Owner = owner;
        }

        #endregion

        public virtual PelvetroCmdValidation Update()
        {
          // Reset before scanning so values from an earlier scan don't survive when the item's
          // properties have changed.
          Shortcut = null;
          SetHasChanged = true;
            foreach (var obj in Item.Properties)
            {
              MathOnlyObj thisTag = obj.Expression;
              // A ShortcutKey or SetHasChanged tag with any parameter count other than one is
              // skipped without error; if several ShortcutKey tags match, the last one wins.
              if (thisTag.NameID == NamesProperties.ShortcutKey && thisTag.ParameterCount == 1)
              {
                MathOnlyObj newExpr = thisTag.Parameter(1);
                Shortcut = PelvetroGesture.BuildGesture(newExpr);
              }
              else if (thisTag.NameID == NamesProperties.SetHasChanged && thisTag.ParameterCount == 1)
              {
                MathOnlyObj param = thisTag.Parameter(1);
                // Only a bare False with no parameters of its own clears the flag; any other value
                // leaves it true.
                if (param.NameID == NamesLogic.False && param.ParameterCount == 0)
                  SetHasChanged = false;
              }
            }
            Description = Item.Description;
            // Shortcut is never null after Update: with no shortcut property it becomes an empty
            // gesture with Key.None and no modifiers.
            if (Shortcut == null)
              Shortcut = new PelvetroKeyGesture(Key.None, ModifierKeys.None);
            // The base checks never fail, so subclasses can only get a non-Valid result from their
            // own checks.
            return PelvetroCmdValidation.Valid;
        }

        public override string ToString()
        {
          string name = MathCommon.NameList.GetName(NameID);
          return "PelvetroCommand: " + name;
        }
    }

  public class PelvetroCommandDefault : PelvetroCommand
  {
    /// <summary>
    /// Holds the name ID directly, because this command has no Item to read it from.
    /// </summary>
    private readonly int nameId;
    public override int NameID
    {
      get{ return nameId; }
    }
    
    #region Constructors

    /// <summary>
    /// Both constructors pass a null item and owner, which is why Update is overridden to avoid
    /// reading Item.Properties.
    /// </summary>
    public PelvetroCommandDefault(int nameId) : base(null, null)
    {
      this.nameId = nameId;
    }

    public PelvetroCommandDefault(int nameId, PelvetroKeyGesture gesture)
      : base(null, null)
    {
      this.nameId = nameId;
      Shortcut = gesture;
    }

    #endregion

    /// <summary>
    /// Only guarantees a non-null Shortcut, matching what the base Update promises; there is
    /// nothing else to check.
    /// </summary>
    public override PelvetroCmdValidation Update()
    {
      if (Shortcut == null)
        Shortcut = new PelvetroKeyGesture(Key.None, ModifierKeys.None);
      return PelvetroCmdValidation.Valid;
    }

    public override string ToString()
    {
      string name = MathCommon.NameList.GetName(NameID);
      return "PelvetroCommandDefault: " + name;
    }
  }

  public class PelvetroCommandFunction : PelvetroCommand
    {
      /// <summary>
      /// -1 means no CommandTarget has been read yet; ValidateCommandTarget uses any value of 0 or
      /// more to detect a second CommandTarget property.
      /// </summary>
      public int CommandTarget { get; private set; } = -1;

      public MathOnlyObj Function { get; private set; }
      public MathOnlyObj CommandParameters { get; private set; }
      public MathOnlyObj ExpressionParameterType { get; private set; }

        #region Constructors

      public PelvetroCommandFunction(ModuleItem item, MemberContainer owner)
          : base(item, owner)
        {
        }

        #endregion

        public override PelvetroCmdValidation Update()
        {
          // Running the base Update first sets Shortcut, SetHasChanged and Description, even when
          // a later check here fails.
          PelvetroCmdValidation baseVal = base.Update();
          if (baseVal != PelvetroCmdValidation.Valid)
            return baseVal;
          // These must be reset before the loop, because each Validate method reports a duplicate
          // when its field is already set; without the reset, a second Update on the same item
          // would return a MoreThanOne result.
          Function = null;
          CommandTarget = -1;
          CommandParameters = null;
          ExpressionParameterType = null;
            foreach (var obj in Item.Properties)
            {
              MathOnlyObj thisTag = obj.Expression;
              if (thisTag.NameID == NamesProperties.Function)
              {
                PelvetroCmdValidation isValid = ValidateFunction(thisTag);
                if (isValid != PelvetroCmdValidation.Valid)
                  return isValid;
                // Function keeps only the tag's single parameter, while CommandParameters and
                // ExpressionParameterType keep the whole tag.
                Function = thisTag.Parameter(1);
              }
              else if (thisTag.NameID == NamesProperties.CommandParameters)
              {
                PelvetroCmdValidation isValid = ValidateCommandParameters(thisTag);
                if (isValid != PelvetroCmdValidation.Valid)
                  return isValid;
                CommandParameters = thisTag;
              }
              else if (thisTag.NameID == NamesProperties.ExpressionType)
              {
                PelvetroCmdValidation isValid = ValidateExpressionType(thisTag);
                if (isValid != PelvetroCmdValidation.Valid)
                  return isValid;
                ExpressionParameterType = thisTag;
              }
              else if (thisTag.NameID == NamesProperties.CommandTarget)
              {
                PelvetroCmdValidation isValid = ValidateCommandTarget(thisTag);
                if (isValid != PelvetroCmdValidation.Valid)
                  return isValid;
                CommandTarget = thisTag.Parameter(1).NameID;
              }
            }
          // Fill in defaults for any property that is absent. For example, an item with only
          // Function(f) gets target Highlight, CommandParameters(HighlightExpression) and
          // ExpressionType(Normal), and returns Valid.
          if (CommandTarget < 0)
            CommandTarget = NamesProperties.Highlight;
          if (CommandParameters == null)
          {
            MathOnlyObj newExpr = new MathOnlyObj(NamesProperties.CommandParameters);
            newExpr.Add(new MathOnlyObj(NamesProperties.HighlightExpression));
            CommandParameters = newExpr;
          }
          if (ExpressionParameterType == null)
          {
            MathOnlyObj newExpr = new MathOnlyObj(NamesProperties.ExpressionType);
            newExpr.Add(new MathOnlyObj(NamesProperties.Normal));
            ExpressionParameterType = newExpr;
          }
          // Without a Function property the command is invalid, even when every other property
          // passed its check.
          if (Function != null)
            return PelvetroCmdValidation.Valid;
            return PelvetroCmdValidation.InvalidFunction;
        }

        /// <summary>
        /// A target must be a single leaf naming CommandList or Highlight; nested parameters or
        /// other names are rejected.
        /// </summary>
        private PelvetroCmdValidation ValidateCommandTarget(MathOnlyObj expr)
        {
          if (CommandTarget >= 0)
            return PelvetroCmdValidation.MoreThanOneCommandTarget;
            if (expr.ParameterCount != 1)
                return PelvetroCmdValidation.InvalidCommandParameter;
            MathOnlyObj node = expr.Parameter(1);
            if (node.ParameterCount > 0)
                return PelvetroCmdValidation.InvalidCommandParameter;
            if (node.NameID == NamesProperties.CommandList)
            return PelvetroCmdValidation.Valid;
            if (node.NameID == NamesProperties.Highlight)
            return PelvetroCmdValidation.Valid;
            return PelvetroCmdValidation.InvalidCommandTarget;
        }

        /// <summary>
        /// Exactly one Function tag with exactly one parameter is accepted; what that parameter
        /// holds is not checked here.
        /// </summary>
        private PelvetroCmdValidation ValidateFunction(MathOnlyObj expr)
        {
          if (Function != null)
            return PelvetroCmdValidation.MoreThanOneFunction;
            if (expr.ParameterCount != 1)
                return PelvetroCmdValidation.InvalidFunction;
            return PelvetroCmdValidation.Valid;
        }

        /// <summary>
        /// Needs at least one parameter, and each one must be a leaf from the allowed set in
        /// ValidateCommandParameter; the first bad one decides the returned code.
        /// </summary>
        private PelvetroCmdValidation ValidateCommandParameters(MathOnlyObj expr)
        {
          if (CommandParameters != null)
            return PelvetroCmdValidation.MoreThanOneCommandParameters;
            if (expr.ParameterCount == 0)
                return PelvetroCmdValidation.InvalidCommandParameter;
            foreach (MathOnlyObj param in expr)
            {
              PelvetroCmdValidation isValid = ValidateCommandParameter(param);
              if (isValid != PelvetroCmdValidation.Valid)
                  return isValid;
            }
            return PelvetroCmdValidation.Valid;
        }
        private PelvetroCmdValidation ValidateCommandParameter(MathOnlyObj expr)
        {
            if (expr.ParameterCount > 0)
                return PelvetroCmdValidation.InvalidCommandParameter;
            if (expr.NameID == NamesProperties.HighlightExpression)
                return PelvetroCmdValidation.Valid;
            if (expr.NameID == NamesProperties.Expression)
                return PelvetroCmdValidation.Valid;
            if (expr.NameID == NamesProperties.ExpressionList)
                return PelvetroCmdValidation.Valid;
            if (expr.NameID == NamesProperties.FromClipboard)
                return PelvetroCmdValidation.Valid;
            if (expr.NameID == NamesProperties.ModuleSettings)
                return PelvetroCmdValidation.Valid;
            if (expr.NameID == NamesProperties.Declarations)
                return PelvetroCmdValidation.Valid;
            return PelvetroCmdValidation.InvalidCommandParameter;
        }

        /// <summary>
        /// Needs exactly one parameter, and it must be a leaf naming Normal or DisplaySettings.
        /// </summary>
        private PelvetroCmdValidation ValidateExpressionType(MathOnlyObj expr)
        {
          if (ExpressionParameterType != null)
            return PelvetroCmdValidation.MoreThanOneExpressionType;
            if (expr.ParameterCount != 1)
                return PelvetroCmdValidation.InvalidExpressionType;
            foreach (MathOnlyObj param in expr)
            {
              PelvetroCmdValidation isValid = ValidateExpressionTypeParameter(param);
              if (isValid != PelvetroCmdValidation.Valid)
                return isValid;
            }
            return PelvetroCmdValidation.Valid;
        }

        private PelvetroCmdValidation ValidateExpressionTypeParameter(MathOnlyObj expr)
        {
            if (expr.ParameterCount > 0)
                return PelvetroCmdValidation.InvalidExpressionTypeParameter;
            if (expr.NameID == NamesProperties.Normal)
                return PelvetroCmdValidation.Valid;
            if (expr.NameID == NamesProperties.DisplaySettings)
                return PelvetroCmdValidation.Valid;
            return PelvetroCmdValidation.InvalidExpressionTypeParameter;
        }

        public override string ToString()
        {
          string name = MathCommon.NameList.GetName(NameID);
          return "PelvetroCommandFunction: " + name;
        }
    }

    public class PelvetroCommandMultiple : PelvetroCommand
    {
      /// <summary>
      /// The list passed in is stored as given, not copied, and GetCommandList reads it each time
      /// it is enumerated.
      /// </summary>
      private readonly List<PelvetroCommand> commandList;

      #region Constructors

      public PelvetroCommandMultiple(List<PelvetroCommand> cmdList) : base(null, null)
      {
          commandList = cmdList;
          // Enumerable.First throws on an empty list, so at least one command is required; the
          // group takes the first command's shortcut.
          PelvetroCommand firstCmd = System.Linq.Enumerable.First(cmdList);
          Shortcut = firstCmd.Shortcut;
      }

      #endregion
      /// <summary>
      /// Commands whose owner is not in libraryList get int.MaxValue and so come last; OrderBy is
      /// stable, so ties keep their list order. For example, with libraryList [A, B] and commands
      /// owned by B, X, A, the indices are 1, MaxValue, 0, giving the order A, B, X. The ordering
      /// runs only when the result is enumerated.
      /// </summary>
      public IEnumerable<PelvetroCommand> GetCommandList(List<MemberContainer> libraryList)
      {
        List<System.Tuple<int, PelvetroCommand>> itemList = new List<System.Tuple<int, PelvetroCommand>>();
        foreach (PelvetroCommand cmd in commandList)
        {
          int index = libraryList.IndexOf(cmd.Owner);
          if (index < 0)
            index = int.MaxValue;
          itemList.Add(new System.Tuple<int, PelvetroCommand>(index, cmd));
        }
        foreach (System.Tuple<int, PelvetroCommand> cmd in itemList.OrderBy(item => item.Item1))
          yield return cmd.Item2;
      }
    }

    public class PelvetroCommandError : PelvetroCommand
    {
        #region Constructors

        public PelvetroCommandError(ModuleItem item, MemberContainer owner)
          : base(item, owner)
        {
        }

        #endregion

        /// <summary>
        /// Works out why the item could not become a function command, returning a specific
        /// validation code instead of a command.
        /// </summary>
        public override PelvetroCmdValidation Update()
        {
            PelvetroCmdValidation baseVal = base.Update();
            if (baseVal != PelvetroCmdValidation.Valid)
                return baseVal;
            if (Item == null)
                return PelvetroCmdValidation.InvalidItem;
            // Two or more Function properties are reported first, before any closer check of the
            // item.
            if (Item.Properties.Count(p => p.Expression.NameID == NamesProperties.Function) > 1)
              return PelvetroCmdValidation.MoreThanOneFunction;
            // When one Function property is present, a fresh function command is built so its
            // Update can report which property failed.
            if (Item.Properties.FirstOrDefault(p => p.Expression.NameID == NamesProperties.Function) != null)
            {
                PelvetroCommandFunction cmd = new PelvetroCommandFunction(Item, Owner);
                return cmd.Update();
            }
            // Reached when the item has no Function property at all.
            return PelvetroCmdValidation.InvalidCommand;
        }

        public override string ToString()
        {
            if (Item == null)
                return base.ToString();
            // Uses the item's own Name instead of looking up NameID in the name list as the other
            // classes do.
            return "PelvetroCommandError: " + Item.Name;
        }
    }
}
