namespace Pelvetro.WPF
{
    /// <summary>
    /// Where an autocomplete list is in its life: made, waiting, being built, being rendered, done or cancelled.
    /// </summary>
    internal enum AutocompleteStatus
    {
        New,
        Pending,
        Building,
        Rendering,
        Complete,
        /// <summary>
        /// Command and space lists also set this after a selection is applied.
        /// </summary>
        Cancelled
    }

    /// <summary>
    /// Which entries an autocomplete list holds.
    /// </summary>
    public enum AutocompleteInclude
    {
        Objects,
        Functions,
        Both
    }
}
