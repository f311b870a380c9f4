namespace Pelvetro.WPF
{
    /// <summary>
    /// Enumeration 'RESpecialNodeType'.
    /// </summary>
    public enum RESpecialNodeType
    {
        /// <summary>
        /// Centerline is 0 and so the default value.
        /// </summary>
        Centerline,
        Scaling,
        ScalesTo,
    }
}
