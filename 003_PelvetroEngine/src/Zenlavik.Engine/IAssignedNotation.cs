/*
 * Contract for items that carry a notation name ID, which SetNotation assigns by its ID.
 */
namespace Zenlavik.Engine
{
    public interface IAssignedNotation
    {
        int NotationNameID { get; }

        void SetNotation(int nameId);
    }
}
