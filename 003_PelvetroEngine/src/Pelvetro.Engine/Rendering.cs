/*
 * Defines the Ids and helper methods for rendering objects, registered under the
 * "RenderingDefinitions" namespace. Most rendering kinds come in a pair. The plain form (for
 * example Grid) is used when there are no properties. The form whose name ends in 1 (for example
 * Grid1) carries a properties object as an extra last parameter. The Build methods choose the form
 * by whether properties is null, the Is methods accept each form only with its matching parameter
 * count, and GetProperties takes the properties back out of a suffixed form. All of these compare
 * against fields that SetupNames fills in, so SetupNames must run first.
 */
#nullable enable
using System;

namespace Pelvetro.Engine
{
public static class NamesRenderingDefinition
{
  /// <summary>
  /// For each pair used by the Build methods, the plain name has no properties parameter and the
  /// name ending in 1 has one extra, trailing properties parameter.
  /// </summary>
  public static int RenderingGroup;
  public static int Rendering;
  public static int Grid;
  public static int Grid1;
  public static int Group;
  public static int Group1;
  public static int Paragraph;
  public static int Paragraph1;
  public static int Parameter;
  public static int Parameter1;
  public static int SymbolString;
  public static int SymbolString1;
  public static int Line;
  public static int Line1;
  public static int Text;
  public static int Text1;
  public static int Name;
  public static int Name1;
  public static int Value;
  public static int Value1;
  public static int Image;
  public static int Components;
  public static int Border;
  public static int CenterLineIndex;
  public static int Connect;
  public static int GroupType;
  public static int IsCopy;
  public static int IsText;
  public static int LineType;
  public static int LineWidth;
  public static int LineColor;
  public static int Location;
  public static int Scale;
  public static int ScalesTo;
  public static int ScalesTo1;
  public static int Font;
  public static int TextStyle;
  public static int Weight;
  public static int PointSize;
  public static int Horizontal;
  public static int Vertical;
  public static int HorizontalSpacing;
  public static int VerticalSpacing;
  public static int RowSpacing;
  public static int ColumnSpacing;
  public static int HorizontalLine;
  public static int VerticalLine;
  public static int GridRowObject;
  /// <summary>
  /// These line-style names are what ParseLineType maps onto the LineTypes values.
  /// </summary>
  public static int Solid;
  public static int Dash;
  public static int DashDot;
  public static int DashDotDot;
  public static int Dot;
  public static int Wavy;
  public static int ListGroup;
  public static int MirrorGroup;
  public static int NormalGroup;
  public static int TL;
  public static int TM;
  public static int TR;
  public static int ML;
  public static int MM;
  public static int MR;
  public static int BL;
  public static int BM;
  public static int BR;
  public static int CL;
  public static int CR;

  public static int ApplySettings;
  public static int GetSettings;
  public static int NotationSetting;
  public static int TextHighlighting;

  /// <summary>
  /// Null until SetupNames stores the list. The private RegisterName helper dereferences it without
  /// checking.
  /// </summary>
  private static MathNameList? internalNameList = null;

  /// <summary>
  /// With properties, the result is a Grid1 holding the grid expression and then the properties
  /// (two parameters). Without them, it is a Grid holding only the expression. IsGrid accepts
  /// exactly these two shapes.
  /// </summary>
  public static MathOnlyObj BuildGrid(MathOnlyObj gridExpr, 
      MathOnlyObj? properties = null) =>
    properties != null ? new MathOnlyObj(Grid1) { gridExpr, properties } :
      new MathOnlyObj(Grid) { gridExpr };

  /// <summary>
  /// Same pattern: Group1 holds components followed by properties, and Group holds components
  /// alone.
  /// </summary>
  public static MathOnlyObj BuildGroup(MathOnlyObj components, 
      MathOnlyObj? properties = null) 
    => properties != null ? new MathOnlyObj(Group1) { components, properties } :
      new MathOnlyObj(Group) { components };

  /// <summary>
  /// A line has two points, so plain Line has 2 parameters and Line1 has 3, with properties last.
  /// This is why IsLine checks for 2 or 3 and GetProperties reads parameter 3 for Line1.
  /// </summary>
  public static MathOnlyObj BuildLine(MathOnlyObj point1, MathOnlyObj point2,
      MathOnlyObj? properties = null)
    => properties != null ? 
      new MathOnlyObj(Line1) { point1, point2, properties } :
      new MathOnlyObj(Line) { point1, point2 };

  /// <summary>
  /// Name1 holds the name parameter followed by properties; Name holds the name parameter only.
  /// </summary>
  public static MathOnlyObj BuildName(MathOnlyObj nameParam, 
      MathOnlyObj? properties = null)
    => properties != null ? new MathOnlyObj(Name1) { nameParam, properties } :
      new MathOnlyObj(Name) { nameParam };

  /// <summary>
  /// Paragraph1 holds the expression followed by properties; Paragraph holds the expression only.
  /// </summary>
  public static MathOnlyObj BuildParagraph(MathOnlyObj paramExpr, 
      MathOnlyObj? properties = null)
    => properties != null ? 
      new MathOnlyObj(Paragraph1) { paramExpr, properties } :
      new MathOnlyObj(Paragraph) { paramExpr };

  /// <summary>
  /// Parameter1 holds the expression followed by properties; Parameter holds the expression only.
  /// </summary>
  public static MathOnlyObj BuildParameter(MathOnlyObj paramExpr, 
      MathOnlyObj? properties = null)
    => properties != null ? 
      new MathOnlyObj(Parameter1) { paramExpr, properties } :
      new MathOnlyObj(Parameter) { paramExpr };

  /// <summary>
  /// SymbolString1 holds the symbol expression followed by properties; SymbolString holds it alone.
  /// </summary>
  public static MathOnlyObj BuildSymbolString(MathOnlyObj symbolExpr, 
      MathOnlyObj? properties = null)
    => properties != null ? 
      new MathOnlyObj(SymbolString1) { symbolExpr, properties } : 
      new MathOnlyObj(SymbolString) { symbolExpr };

  /// <summary>
  /// Text1 holds the text expression followed by properties; Text holds it alone.
  /// </summary>
  public static MathOnlyObj BuildText(MathOnlyObj textExpr, 
      MathOnlyObj? properties = null)
    => properties != null ? new MathOnlyObj(Text1) { textExpr, properties } : 
      new MathOnlyObj(Text) { textExpr };

  /// <summary>
  /// Here properties has no default value, so callers must always pass it. Passing null produces
  /// the plain one-parameter Value form.
  /// </summary>
  public static MathOnlyObj BuildValue(MathOnlyObj valueExpr, 
      MathOnlyObj? properties)
    => properties != null ? new MathOnlyObj(Value1) { valueExpr, properties } : 
      new MathOnlyObj(Value) { valueExpr };

  /// <summary>
  /// Returns the properties parameter of a suffixed rendering form, or null. For example, an object
  /// built by BuildLine(p1, p2, props) is a Line1 with three parameters, so this returns
  /// Parameter(3). A plain Line built without properties returns null.
  /// </summary>
  public static MathOnlyObj? GetProperties(MathOnlyObj component)
  {
    // The Id must be one of these six suffixed names and the count must be exactly 2. A Grid1 that
    // somehow has one parameter falls through to the null result.
    if ((component.NameID == Group1 || component.NameID == Grid1 || 
          component.NameID == Name1 || component.NameID == Parameter1 ||
          component.NameID == SymbolString1 || component.NameID == Text1) &&
        component.ParameterCount == 2)
      return component.Parameter(2);
    // Line1 keeps its properties after its two points, so the properties sit at parameter 3 and
    // the count must be 3.
    if ((component.NameID == Line1) && component.ParameterCount == 3)
      return component.Parameter(3);
    // Reached for plain forms, for suffixed forms whose parameter count does not match, and for
    // any name not listed above.
    return null;
  }

  /// <summary>
  /// Checks only the Id; the parameter count is not examined.
  /// </summary>
  public static Boolean IsRendering(MathOnlyObj rendering) =>
    rendering.NameID == Rendering;

  /// <summary>
  /// The name and the count must agree. A Grid with two parameters, or a Grid1 with one, is
  /// rejected.
  /// </summary>
  public static Boolean IsGrid(MathOnlyObj grid) =>
    (grid.NameID == Grid && grid.ParameterCount == 1) ||
      (grid.NameID == Grid1 && grid.ParameterCount == 2);

  public static Boolean IsGroup(MathOnlyObj group) =>
    (group.NameID == Group && group.ParameterCount == 1) ||
      (group.NameID == Group1 && group.ParameterCount == 2);

  public static Boolean IsLine(MathOnlyObj line) =>
    (line.NameID == Line && line.ParameterCount == 2) ||
      (line.NameID == Line1 && line.ParameterCount == 3);

  public static Boolean IsName(MathOnlyObj name) =>
    (name.NameID == Name && name.ParameterCount == 1) ||
      (name.NameID == Name1 && name.ParameterCount == 2);

  public static Boolean IsParagraph(MathOnlyObj parameter) =>
    (parameter.NameID == Paragraph && parameter.ParameterCount == 1) ||
      (parameter.NameID == Paragraph1 && parameter.ParameterCount == 2);

  public static Boolean IsParameter(MathOnlyObj parameter) =>
    (parameter.NameID == Parameter && parameter.ParameterCount == 1) ||
      (parameter.NameID == Parameter1 && parameter.ParameterCount == 2);

  public static Boolean IsSymbolString(MathOnlyObj symbol) =>
    (symbol.NameID == SymbolString && symbol.ParameterCount == 1) ||
      (symbol.NameID == SymbolString1 && symbol.ParameterCount == 2);

  public static Boolean IsTextObject(MathOnlyObj text) =>
    (text.NameID == Text && text.ParameterCount == 1) ||
      (text.NameID == Text1 && text.ParameterCount == 2);

  public static Boolean IsValue(MathOnlyObj text) =>
    (text.NameID == Value && text.ParameterCount == 1) ||
      (text.NameID == Value1 && text.ParameterCount == 2);

  /// <summary>
  /// Image has no properties-bearing variant here and must have exactly one parameter.
  /// </summary>
  public static Boolean IsImage(MathOnlyObj image) =>
    image.NameID == Image && image.ParameterCount == 1;

  /// <summary>
  /// Maps a parameterless line-type name to a LineTypes value. For example, an object whose NameID
  /// is Dot and which has no parameters returns LineTypes.Dot. Dot with one parameter, or an
  /// unrelated name such as Border, returns LineTypes.Solid.
  /// </summary>
  public static LineTypes ParseLineType(MathOnlyObj lineType)
  {
    if (lineType.ParameterCount == 0)
    {
      if (lineType.NameID == Solid)
        return LineTypes.Solid;
      if (lineType.NameID == Dash)
        return LineTypes.Dash;
      if (lineType.NameID == DashDot)
        return LineTypes.DashDot;
      if (lineType.NameID == DashDotDot)
        return LineTypes.DashDotDot;
      if (lineType.NameID == Dot)
        return LineTypes.Dot;
      if (lineType.NameID == Wavy)
        return LineTypes.Wavy;
    }
    // This single fallback covers objects that have parameters as well as parameterless names that
    // are not line styles.
    return LineTypes.Solid;
  }

  private static Int32 RegisterName(String name) => 
    internalNameList!.RegisterName(name, "RenderingDefinitions");

  /// <summary>
  /// Stores the list, then registers every name in "RenderingDefinitions". Until this runs, every
  /// field is 0, so the Build, Is, GetProperties and ParseLineType methods would compare Ids
  /// against 0.
  /// </summary>
  public static void SetupNames(MathNameList nameList)
  {
    internalNameList = nameList;
    RenderingGroup = RegisterName("RenderingGroup");
    Rendering = RegisterName("Rendering");
    Grid = RegisterName("Grid");
    Grid1 = RegisterName("Grid1");
    Group = RegisterName("Group");
    Group1 = RegisterName("Group1");
    Paragraph = RegisterName("Paragraph");
    Paragraph1 = RegisterName("Paragraph1");
    Parameter = RegisterName("Parameter");
    Parameter1 = RegisterName("Parameter1");
    SymbolString = RegisterName("SymbolString");
    SymbolString1 = RegisterName("SymbolString1");
    Line = RegisterName("Line");
    Line1 = RegisterName("Line1");
    Text = RegisterName("Text");
    Text1 = RegisterName("Text1");
    Name = RegisterName("Name");
    Name1 = RegisterName("Name1");
    Value = RegisterName("Value");
    Value1 = RegisterName("Value1");
    Image = RegisterName("Image");
    Components = RegisterName("Components");
    Border = RegisterName("Border");
    CenterLineIndex = RegisterName("CenterLineIndex");
    Connect = RegisterName("Connect");
    GroupType = RegisterName("GroupType");
    IsCopy = RegisterName("IsCopy");
    IsText = RegisterName("IsText");
    LineType = RegisterName("LineType");
    LineWidth = RegisterName("LineWidth");
    LineColor = RegisterName("LineColor");
    Location = RegisterName("Location");
    Scale = RegisterName("Scale");
    ScalesTo = RegisterName("ScalesTo");
    ScalesTo1 = RegisterName("ScalesTo1");
    Font = RegisterName("Font");
    Weight = RegisterName("Weight");
    TextStyle = RegisterName("TextStyle");
    PointSize = RegisterName("PointSize");
    Horizontal = RegisterName("Horizontal");
    Vertical = RegisterName("Vertical");
    HorizontalSpacing = RegisterName("HorizontalSpacing");
    VerticalSpacing = RegisterName("VerticalSpacing");
    RowSpacing = RegisterName("RowSpacing");
    ColumnSpacing = RegisterName("ColumnSpacing");
    HorizontalLine = RegisterName("HorizontalLine");
    VerticalLine = RegisterName("VerticalLine");
    GridRowObject = RegisterName("GridRowObject");
    Solid = RegisterName("Solid");
    Dash = RegisterName("Dash");
    DashDot = RegisterName("DashDot");
    DashDotDot = RegisterName("DashDotDot");
    Dot = RegisterName("Dot");
    Wavy = RegisterName("Wavy");
    ListGroup = RegisterName("ListGroup");
    MirrorGroup = RegisterName("MirrorGroup");
    NormalGroup = RegisterName("NormalGroup");
    TL = RegisterName("TL");
    TM = RegisterName("TM");
    TR = RegisterName("TR");
    ML = RegisterName("ML");
    MM = RegisterName("MM");
    MR = RegisterName("MR");
    BL = RegisterName("BL");
    BM = RegisterName("BM");
    BR = RegisterName("BR");
    CL = RegisterName("CL");
    CR = RegisterName("CR");
    ApplySettings = RegisterName("ApplySettings");
    GetSettings = RegisterName("GetSettings");
    NotationSetting = RegisterName("NotationSetting");
    TextHighlighting = RegisterName("TextHighlighting");
  }
}
}
