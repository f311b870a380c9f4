/*
 * Reports document changes through a change flag, a settable owning container and the owners that
 * changed.
 */
using System.Collections.Generic;
using Pelvetro.Engine;

namespace Pelvetro.DataController
{
    public interface IActionCommandDocChanged
    {
        bool SetHasChanged {get;set;}
        HasChangedType IsDocumentChanged { get; }
        MemberContainer Owner { get; set; }

        IEnumerable<OwnerChanged> GetChangedOwners();
    }
}
