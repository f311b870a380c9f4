/*
 * Keeps the Ids of the type-evaluation symbol names as public static fields, registered under the
 * "Sym" namespace. SetupNames stores the name list and then assigns every field. Until it runs,
 * each field is 0 and the private RegisterName would dereference a null list.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesSym
{
  public static int Base;
  public static int GetDefaultDeclarations;
  public static int EvaluateEquality;
  public static int EvaluateResultType;
  public static int EvaluateTypeIntersection;
  public static int EvaluateTypeUnion;
  public static int GetSubtypeConditions;
  public static int IsSubtype;
  public static int IsSubtypeTri;
  public static int IsMapTri;
  public static int Subtypes;
  public static int SimplifyTypeConditions;
  public static int EvaluateType;
  public static int SimplifyType;
  public static int GetDefinedTypeList;
  public static int GetDefinedType;
  public static int DynamicTypeDefinition;

  /// <summary>
  /// Assigned only by SetupNames. The RegisterName helper depends on this having been set before it
  /// is called.
  /// </summary>
  private static MathNameList? internalNameList = null; 

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "Sym");

  /// <summary>
  /// Must run before any code compares object Ids with these fields. Each field receives the Id
  /// returned for its own string in the "Sym" namespace.
  /// </summary>
  internal static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    Base = RegisterName("Base");
    GetDefaultDeclarations = RegisterName("GetDefaultDeclarations");
    EvaluateEquality = RegisterName("EvaluateEquality");
    EvaluateResultType = RegisterName("EvaluateResultType");
    EvaluateTypeIntersection = RegisterName("EvaluateTypeIntersection");
    EvaluateTypeUnion = RegisterName("EvaluateTypeUnion");
    IsSubtype = RegisterName("IsSubtype");
    IsSubtypeTri = RegisterName("IsSubtypeTri");
    IsMapTri = RegisterName("IsMapTri");
    GetSubtypeConditions = RegisterName("GetSubtypeConditions");
    Subtypes = RegisterName("Subtypes");
    SimplifyTypeConditions = RegisterName("SimplifyTypeConditions");
    EvaluateType = RegisterName("EvaluateType");
    SimplifyType = RegisterName("SimplifyType");
    GetDefinedTypeList = RegisterName("GetDefinedTypeList");
    GetDefinedType = RegisterName("GetDefinedType");
    DynamicTypeDefinition = RegisterName("DynamicTypeDefinition");
  }
}
}
