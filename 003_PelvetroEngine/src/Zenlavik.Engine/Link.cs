/*
 * Direction of a link between two items: parent (zero) or child (one).
 */
namespace Zenlavik.Engine
{
    public enum LinkRelationship
    {
        Parent = 0,
        Child = 1,
    }
}
