/*
 * Chooses between rendering immediately and rendering in the background.
 */
namespace Pelvetro.VisualDisplay
{
  public enum RenderType
  {
    Immediate,

    Background,
  }
}
