/*
 * Holds the integer Ids of the setting names, all registered under the "Settings" namespace of a
 * shared MathNameList. Every field starts at 0, and SetupNames gives it its real value: it first
 * stores the name list and then assigns each field by registering the field's own string. So
 * SetupNames must run once before any code compares an object's Id against these fields. The
 * private RegisterName helper reads the stored list, so it only works after SetupNames has
 * assigned it.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesSettings
{
  public static int Highlight;
  public static int Highlight1;
  public static int TextHighlightType;
  public static int RenderingName;
  public static int DisplayDigits;
  public static int CaretMark;
  public static int StartMark;
  public static int NotationSetting;
  public static int EditModeSetting;
  public static int ExpressionMode;
  public static int NameMode;
  public static int TextMode;
  public static int ParentContentSetting;
  public static int ObjectDefinition;
  public static int ObjectNamespace;
  public static int Clauses;
  public static int Properties;
  public static int TypeDefinition;
  public static int Renderings;
  public static int UnitTestModule;
  public static int ObjectModule;
  public static int DocumentModule;
  public static int ReferenceListIDSetting;
  public static int NumberingGroupsSetting;
  public static int UnusedNumberingGroupSetting;
  public static int ExporterSetting;
  public static int ImporterSetting;
  public static int ValidationError;
  public static int Settings;

  /// <summary>
  /// Null until SetupNames stores the list. RegisterName uses the null-forgiving operator on this
  /// field, so it relies on being called only from SetupNames, after the assignment.
  /// </summary>
  private static MathNameList? internalNameList = null; 

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "Settings");

  /// <summary>
  /// The assignment must come first because each RegisterName call below dereferences the stored
  /// list. Each field then gets the Id that the list returns for its string in the "Settings"
  /// namespace. The assignments follow a different order than the field declarations, and each one
  /// uses only its own string.
  /// </summary>
  internal static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    Highlight = RegisterName("Highlight");
    Highlight1 = RegisterName("Highlight1");
    TextHighlightType = RegisterName("TextHighlightType");
    RenderingName = RegisterName("RenderingName");
    DisplayDigits = RegisterName("DisplayDigits");
    CaretMark = RegisterName("CaretMark");
    StartMark = RegisterName("StartMark");
    NotationSetting = RegisterName("NotationSetting");
    EditModeSetting = RegisterName("EditModeSetting");
    ExpressionMode = RegisterName("ExpressionMode");
    NameMode = RegisterName("NameMode");
    TextMode = RegisterName("TextMode");
    ParentContentSetting = RegisterName("ParentContentSetting");
    ObjectDefinition = RegisterName("ObjectDefinition");
    ObjectNamespace = RegisterName("ObjectNamespace");
    Clauses = RegisterName("Clauses");
    Properties = RegisterName("Properties");
    TypeDefinition = RegisterName("TypeDefinition");
    Renderings = RegisterName("Renderings");
    DocumentModule = RegisterName("DocumentModule");
    ObjectModule = RegisterName("ObjectModule");
    UnitTestModule = RegisterName("UnitTestModule");
    ReferenceListIDSetting = RegisterName("ReferenceListIDSetting");
    NumberingGroupsSetting = RegisterName("NumberingGroupsSetting");
    UnusedNumberingGroupSetting = RegisterName("UnusedNumberingGroupSetting");
    ExporterSetting = RegisterName("ExporterSetting");
    ImporterSetting = RegisterName("ImporterSetting");
    ValidationError = RegisterName("ValidationError");
    Settings = RegisterName("Settings");
  }
}
}
