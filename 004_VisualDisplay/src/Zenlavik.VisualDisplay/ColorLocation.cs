/*
 * Identifies which part of the display a color applies to: text states, center line, connection
 * frames and grips, offset grips, and background and highlight fills; None stands for no location.
 */
namespace Zenlavik.VisualDisplay;

public enum  ColorLocation
{
    None,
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
    TextHighlightFrame
}
