/*
 * Canceller kinds Edit, Command and UnitTest, as a plain enumeration without behavior.
 */
namespace Zenlavik.Engine
{
    public enum CancellerType { Edit, Command, UnitTest }
}
