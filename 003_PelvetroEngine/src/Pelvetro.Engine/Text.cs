/*
 * Registers the text and token names under the "Text" namespace and keeps their Ids in public
 * static fields. SetupNames stores the list first and then assigns each field. RegisterName is
 * declared after SetupNames, but in C# declaration order does not affect the call.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesText
{
public static int Image;
public static int Num;
public static int Text;
public static int TextContentList;
public static int TextList;
public static int Token;
public static int TokenCR;
public static int TokenLF;
public static int TokenTab;
public static int TokenList;

/// <summary>
/// Null until SetupNames assigns it; the RegisterName helper depends on that assignment.
/// </summary>
private static MathNameList? internalNameList = null; 

public static void SetupNames(MathNameList nameList)
{
  internalNameList = nameList;
  Image = RegisterName("Image");
  Num = RegisterName("Num");
  Text = RegisterName("Text");
  TextContentList = RegisterName("TextContentList");
  TextList = RegisterName("TextList");
  Token = RegisterName("Token");
  TokenCR = RegisterName("TokenCR");
  TokenLF = RegisterName("TokenLF");
  TokenTab = RegisterName("TokenTab");
  TokenList = RegisterName("TokenList");
}

private static Int32 RegisterName(String name) => 
  internalNameList!.RegisterName(name, "Text"); 
}
}
