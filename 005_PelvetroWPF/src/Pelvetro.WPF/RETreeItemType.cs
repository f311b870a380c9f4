using System;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Enumeration 'RETreeItemType'.
    /// It defines the type of item in the symbol tree hierarchy.
    /// </summary>
    public enum RETreeItemType
    {
        /// <summary>
        /// None.
        /// </summary>
        None,
        /// <summary>
        /// An object.
        /// </summary>
        Object,
        /// <summary>
        /// A symbol of type string.
        /// </summary>
        SymbolString,
        /// <summary>
        /// A symbol of type line.
        /// </summary>
        SymbolLine,
        /// <summary>
        /// A parameter.
        /// </summary>
        Parameter,
        /// <summary>
        /// A group.
        /// </summary>
        Group,
    }
}
