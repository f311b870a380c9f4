/*
 * Registers one name, "ObjectOrder", under the "TypeVariables" namespace. Its field stays 0 until
 * SetupNames has run.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesTypeVariables
{
  public static int ObjectOrder;

  private static MathNameList? internalNameList = null; 

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "TypeVariables");

  internal static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    ObjectOrder = RegisterName("ObjectOrder");
  }
}
}
