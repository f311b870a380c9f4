/*
 * Names five search string locations; Any has value zero and is the enum's default.
 */
namespace Pelvetro.WPF
{
    /// <summary>
    /// Enumeration 'SearchStringLocation'.
    /// </summary>
    public enum SearchStringLocation
    {
        Any,
        Title,
        Author,
        Note,
        Journal,
    }
}
