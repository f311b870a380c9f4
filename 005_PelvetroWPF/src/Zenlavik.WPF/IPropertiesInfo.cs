/*
 * Declares a read-only PropertiesInfoType that implementers expose through Type.
 */
using System;
using System.Windows;
using Zenlavik.WPF;

namespace Zenlavik.WPF
{
    internal interface IPropertiesInfo
    {
        PropertiesInfoType Type { get; }
    }
}
