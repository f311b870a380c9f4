/*
 * Lets callers get or set whether a view shows its properties.
 */
namespace Zenlavik.WPF
{
    public interface IPropertiesView
    {
        bool PropertiesVisible { get; set; }
    }
}
