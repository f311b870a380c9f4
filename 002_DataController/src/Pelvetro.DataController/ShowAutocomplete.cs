/*
 * Command asking for autocomplete in a given mode; Execute only marks success, and the result is
 * NoAction.
 */
using Pelvetro.Engine;

namespace Pelvetro.DataController
  {
  public class ShowAutocomplete : ActionCommandContainer
    {
    /// <summary>
    /// The new modifier hides an inherited member of the same name, so code reading it through the
    /// base type sees the base member.
    /// </summary>
    public new AutocompleteMode AutocompleteMode;

    public ShowAutocomplete(AutocompleteMode autocompleteMode) : base(ActionCommandType.ShowAutocomplete)
      {
      AutocompleteMode = autocompleteMode;
      Result = ActionCommandResult.NoAction;
      }

    public override void Execute()
      {
      Status = ActionCommandStatus.Success;
      }
    }
  }
