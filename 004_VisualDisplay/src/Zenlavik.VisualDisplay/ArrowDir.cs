/*
 * Names the four directions an arrow value can point: up, down, left and right.
 */
namespace Zenlavik.VisualDisplay;

public enum ArrowDir
{
    ar_Up,
    ar_Dn,
    ar_Left,
    ar_Right
}
