using System;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Object module item status.
    /// </summary>
    public enum ObjectModuleItemStatus
    {
        /// <summary>
        /// View mode.
        /// </summary>
        View = 0,
        /// <summary>
        /// Editing mode for object name.
        /// </summary>
        EditingName = 1,
        /// <summary>
        /// Editing mode for object description.
        /// </summary>
        EditingDescription = 2,
    }
}
