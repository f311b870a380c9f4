/*
 * Switches execution details on or off; DetailsOn is zero, so it is the default value.
 */
namespace Zenlavik.Engine
{
    public enum ExecDetailStatus
    {
        DetailsOn = 0,
        DetailsOff = 1,
    }
}
