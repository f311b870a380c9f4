/*
 * Public static int tallies that any code can increment, printed together with MathInfo.NextID to
 * the console. The fields are plain statics with no locking, so concurrent increments are not
 * coordinated.
 */
using System;

namespace Pelvetro.Engine;

public static class Counters
{
    public static int TypeInferencerGenerate;
    public static int TermList_RefineTypeChoices;
    public static int TypeInferencerGenerateSolutions;

    public static int SymTypeComparer_ExecuteTypeFunction;
    public static int SymTypeComparer_ExecuteTypeFunctionCache;
    public static int SymTypeComparer_ExecuteTypeFunctionProcess;
    public static void ResetCounters()
    {
        TypeInferencerGenerate = 0;
        TermList_RefineTypeChoices = 0;
        TypeInferencerGenerateSolutions = 0;
        SymTypeComparer_ExecuteTypeFunction = 0;
    }
    /// <summary>
    /// Writes each value as "name = value", with blank lines separating the groups.
    /// </summary>
    public static void ToConsole()
    {
        Console.WriteLine("MathInfo_ID = {0}",MathInfo.NextID);
        Console.WriteLine();
        
        Console.WriteLine("TypeInferencerGenerate = {0}",TypeInferencerGenerate );
        Console.WriteLine("TypeInferencerGenerateSolutions = {0}",TypeInferencerGenerateSolutions );
        Console.WriteLine();
        
        Console.WriteLine("TermList_RefineTypeChoices = {0}", TermList_RefineTypeChoices);
        Console.WriteLine();

        Console.WriteLine("SymTypeComparer_ExecuteTypeFunction = {0}", SymTypeComparer_ExecuteTypeFunction);
        Console.WriteLine("SymTypeComparer_ExecuteTypeFunctionCache = {0}", SymTypeComparer_ExecuteTypeFunctionCache);
        Console.WriteLine("SymTypeComparer_ExecuteTypeFunctionProcess = {0}", SymTypeComparer_ExecuteTypeFunctionProcess);


    }
}
