/*
 * Keeps the Ids of the built-in type names as public static fields, registered under the "Types"
 * namespace. SetupNames stores the shared name list and then assigns every field by registering
 * its string. Until SetupNames runs, every field is 0, so type checks that compare Ids against
 * these fields would not distinguish one type from another. Several strings, such as "Text",
 * "Parameter" and "Location", are also registered by other classes, each under its own namespace
 * name.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesTypes
{
  public static int Bool;
  public static int ClassName;
  public static int Color;
  public static int Command;
  public static int Declaration;
  public static int ExecutionDetails;
  public static int Gesture;
  public static int IndexedType;
  public static int Integer;
  public static int Key;
  public static int Location;
  public static int Library;
  public static int MarkType;
  public static int ModifierKey;
  public static int Namespace;
  public static int Notation;
  public static int Null;
  public static int Object;
  public static int ObjectDefinition;
  public static int ObjectRendering;
  public static int Parameter;
  public static int PatternMatch;
  public static int Property;
  public static int ProductType;
  public static int Real;
  public static int RenderingName;
  public static int Setting;
  public static int Style;
  public static int Text;
  public static int TextStyle;
  public static int To;
  public static int TokenType;
  public static int Type;
  public static int TypeList;
  public static int TypeDefinition;
  public static int None;
  public static int Value;
  public static int Void;

  /// <summary>
  /// Null until SetupNames assigns it. RegisterName dereferences it without a check.
  /// </summary>
  private static MathNameList? internalNameList = null; 

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "Types");

  /// <summary>
  /// The list is stored before any RegisterName call. Each field then receives the Id for its own
  /// string in "Types", and the assignments follow a different order than the field declarations.
  /// </summary>
  internal static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    Bool = RegisterName("Bool");
    ClassName = RegisterName("ClassName");
    Color = RegisterName("Color");
    Command = RegisterName("Command");
    Declaration = RegisterName("Declaration");
    ExecutionDetails = RegisterName("ExecutionDetails");
    Gesture = RegisterName("Gesture");
    IndexedType = RegisterName("IndexedType");
    Integer = RegisterName("Integer");
    Key = RegisterName("Key");
    Library = RegisterName("Library");
    Location = RegisterName("Location");
    MarkType = RegisterName("MarkType");
    ModifierKey = RegisterName("ModifierKey");
    None = RegisterName("None");
    Null = RegisterName("Null");
    Object = RegisterName("Object");
    ObjectDefinition = RegisterName("ObjectDefinition");
    ObjectRendering = RegisterName("ObjectRendering");
    PatternMatch = RegisterName("PatternMatch");
    Parameter = RegisterName("Parameter");
    Property = RegisterName("Property");
    ProductType = RegisterName("ProductType");
    To = RegisterName("To");
    Type = RegisterName("Type");
    TypeDefinition = RegisterName("TypeDefinition");
    TypeList = RegisterName("TypeList");
    Value = RegisterName("Value");
    Real = RegisterName("Real");
    RenderingName = RegisterName("RenderingName");
    Namespace = RegisterName("Namespace");
    Notation = RegisterName("Notation");
    Setting = RegisterName("Setting");
    Style = RegisterName("Style");
    Void = RegisterName("Void");
    Text = RegisterName("Text");
    TextStyle = RegisterName("TextStyle");
    TokenType = RegisterName("TokenType");
  }
}
}
