/*
 * Keeps the Ids of the style-sheet names as public static fields, registered under the
 * "StyleSheets" namespace. SetupNames stores the shared name list and assigns every field from it.
 * Until then, each field is 0 and the private RegisterName would dereference a null list.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesStyleSheets
{
  public static int Class;
  public static int Backgroundcolor;
  public static int BackgroundLayer;
  public static int Color;
  public static int FontFamily;
  public static int FontStyle;
  public static int FontSize;
  public static int FontWeight;
  public static int Margin;
  public static int Stylesheet;
  public static int Parameters;
  public static int Symbols;
  public static int Text;
  public static int Highlight;
  public static int TypeError;
  public static int Left;
  public static int Center;
  public static int Right;
  public static int Bold;
  public static int Style;

  /// <summary>
  /// Assigned only by SetupNames. The RegisterName helper relies on it being set first.
  /// </summary>
  private static MathNameList? internalNameList = null; 

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "StyleSheets");

  /// <summary>
  /// Each field gets the Id returned for its own string. Strings such as "Text" and "Highlight" are
  /// also registered by other classes, but each class passes its own namespace name to the list.
  /// </summary>
  internal static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    Class = RegisterName("Class");
    Style = RegisterName("Style");
    Backgroundcolor = RegisterName("Backgroundcolor");
    BackgroundLayer = RegisterName("BackgroundLayer");
    Color = RegisterName("Color");
    FontFamily = RegisterName("FontFamily");
    FontStyle = RegisterName("FontStyle");
    FontSize = RegisterName("FontSize");
    FontWeight = RegisterName("FontWeight");
    Margin = RegisterName("Margin");
    Stylesheet = RegisterName("Stylesheet");
    Parameters = RegisterName("Parameters");
    Symbols = RegisterName("Symbols");
    Text = RegisterName("Text");
    Highlight = RegisterName("Highlight");
    TypeError = RegisterName("TypeError");
    Left = RegisterName("Left");
    Center = RegisterName("Center");
    Right = RegisterName("Right");
    Bold = RegisterName("Bold");
  }
}
}
