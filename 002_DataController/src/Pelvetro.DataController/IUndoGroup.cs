using System.Collections.Generic;

namespace Pelvetro.DataController
{
    /// <summary>
    /// Collects commands into one group and returns them for enumeration.
    /// </summary>
    public interface IUndoGroup
    {
        void Add(IActionCommand command);
        IEnumerable<IActionCommand> GetCommands();
    }
}
