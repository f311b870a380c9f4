/*
 * Contract for a settable change flag plus a check on whether it may be set.
 */
namespace Zenlavik.Engine
{
    public interface IHasChanged
    {
        bool HasChanged { get; set; }
        bool CanSetHasChanged();
    }
}
