/*
 * Keeps the Ids of the names used by the "Test" namespace, such as the step and loop limit names,
 * as public static fields. SetupNames stores the shared list and then registers each string. Until
 * it runs, every field reads 0.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesTest
{
  public static int Unique;
  public static int TermPairs;
  public static int SymSettingList;
  public static int TypeList;
  public static int TypeConditionList;
  public static int TypeSets;
  public static int Declarations;
  public static int RequiredType;
  public static int StepLimit;
  public static int SettingNodeLimit;
  public static int TypeInferencerLoopLimit;

  private static MathNameList? internalNameList = null; 

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "Test");

  /// <summary>
  /// The list must be stored before the first RegisterName call, because that helper dereferences
  /// it with the null-forgiving operator.
  /// </summary>
  internal static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    Unique = RegisterName("Unique");
    TermPairs = RegisterName("TermPairs");
    SymSettingList = RegisterName("SymSettingList");
    TypeList = RegisterName("TypeList");
    TypeConditionList = RegisterName("TypeConditionList");
    TypeSets = RegisterName("TypeSets");
    Declarations = RegisterName("Declarations");
    RequiredType = RegisterName("RequiredType");
    StepLimit = RegisterName("StepLimit");
    SettingNodeLimit = RegisterName("SettingNodeLimit");
    TypeInferencerLoopLimit = RegisterName("TypeInferencerLoopLimit");
  }
}
}
