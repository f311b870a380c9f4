/*
 * Registers the list-variable names and "Question" under the "Variables" namespace, keeping their
 * Ids in public static fields. SetupNames stores the shared list and then assigns each field.
 * Until it runs, each field reads 0.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesVariables
{
public static int ListVariable;
public static int ListVariableIndexed;
public static int ListVariableParamList;
public static int Question;

private static MathNameList? internalNameList = null; 

private static Int32 RegisterName(String name) => 
  internalNameList!.RegisterName(name, "Variables");

internal static void SetupNames(MathNameList nameList)
{
  internalNameList = nameList;
  ListVariable = RegisterName("ListVariable");
  ListVariableIndexed = RegisterName("ListVariableIndexed");
  ListVariableParamList = RegisterName("ListVariableParamList");
  Question = RegisterName("Question");
}
}
}
