using System.Collections;
using System.Diagnostics;

namespace Pelvetro.Engine;

// Debug trace of the type inference steps (TypeVariableSolutionV45, under #if DEBUG): each step and
// each value shown goes to the SymLogs log named "TypeInference" (kept when built with LOGGING).
public static class Logger
{
    public const string LogName = "TypeInference";

    public static bool ShowDotU { get; set; }

    /// <summary>
    /// Without LOGGING defined, calls to these methods are removed at compile time, together with
    /// the evaluation of their arguments.
    /// </summary>
    [Conditional("LOGGING")]
    public static void AddStatusFile(object status)
    {
        SymLogs.GetLog(LogName).AddLog("--- " + status);
    }

    [Conditional("LOGGING")]
    public static void Show(object value, ITypeComparer typeComparer, string label = null)
    {
        Show(value, label, typeComparer);
    }

    [Conditional("LOGGING")]
    public static void Show(object value, string label, ITypeComparer typeComparer = null)
    {
        var log = SymLogs.GetLog(LogName);
        // Collections are written one item per line, indented four spaces. Strings and MathInfo
        // are enumerable but are written whole on the label line.
        if (value is IEnumerable items && value is not string && value is not MathInfo)
        {
            log.AddLog(label + ":");
            foreach (var item in items)
            {
                log.AddLog("    " + item);
            }
        }
        else
        {
            log.AddLog(label + ": " + value);
        }
    }
}
