/*
 * Requests autocomplete in a given mode. Execute only marks it complete, and NoCommandResult keeps
 * it from reporting a document change.
 */
namespace Zenlavik.DataController
{
  using Zenlavik.Engine;


  public class ShowAutocomplete : ActionCommandContainer
  {
    public AutocompleteMode AutocompleteMode;

    public ShowAutocomplete(AutocompleteMode autocompleteMode)
      : base(ActionCommandType.ProcessAutocompleteCommand)
    {
      this.AutocompleteMode = autocompleteMode;
      this.Result = ActionCommandResult.NoCommandResult;
    }

    public override void Execute()
    {
      this.Status = ActionCommandStatus.Complete;
    }
  }
}
