/*
 * Build selectors: All, Changed, Cancel and InitialBuild, as plain enumeration values.
 */
namespace Zenlavik.Engine
{
    public enum BuildType { All, Changed, Cancel, InitialBuild }
}
