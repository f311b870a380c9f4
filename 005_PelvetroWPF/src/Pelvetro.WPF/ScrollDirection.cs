namespace Pelvetro.WPF
{
    /// <summary>
    /// Scroll Direction enum
    /// </summary>
    internal enum ScrollDirection
    {
        /// <summary>
        /// None is listed last, so the default value of this enum is Left, not None.
        /// </summary>
        Left,
        Right,
        Up,
        Down,
        None,
    }
}
