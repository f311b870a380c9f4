/*
 * Lists five selector kinds with implicit values zero through four, in declaration order.
 */
using System;

namespace Pelvetro.WPF
{
    /// <summary>
    /// Enumeration 'OBSelectorType'.
    /// </summary>
    public enum OBSelectorType
    {
        Library,
        Type,
        Namespace,
        Additional,
        ObjectName,
    }
}
