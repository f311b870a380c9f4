namespace Pelvetro.WPF
{
    /// <summary>
    /// The help topic a content opens on F1; a content without one keeps None.
    /// </summary>
    public enum ContextSensitiveHelpType
    {
        None
    }
}
