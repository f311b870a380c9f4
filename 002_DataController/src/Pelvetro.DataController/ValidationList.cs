/*
 * Records completed validations keyed by type. Add throws on a type already present, because
 * Dictionary.Add rejects duplicate keys.
 */
using System.Collections.Generic;

namespace Pelvetro.DataController
  {
  public class ValidationList
    {
    readonly Dictionary<ActionValidateType, IActionValidated> validateList = new();
    public void Add(IActionValidated validation)
      {
      validateList.Add(validation.ValidateType, validation);
      }

    public bool Contains(ActionValidateType whichAction)
      {
      return validateList.ContainsKey(whichAction);
      }
    }
  }
