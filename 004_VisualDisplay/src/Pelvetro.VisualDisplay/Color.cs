/*
 * Enumerates the display locations used for coloring; None is zero, so a default ColorLocation
 * equals None, and the rest count up from 1.
 */
namespace Pelvetro.VisualDisplay
{

  public enum ColorLocation
  {
    None = 0,

    CurrentText,

    TextActive,

    TextInactive,

    CenterLine,

    ConnectFrame,

    ConnectGrip,

    MyConnectGripFrame,

    RefConnectGripFrame,

    MyOffsetGrip,

    RefOffsetGrip,

    ScaleParamBackground,

    CurrentBackground,

    UnhighlightedBackground,

    ExprHighlightBackground,

    NameHighlightBackground,

    TextHighlightBackground,

    TextHighlightFrame,
  }
}
