namespace Pelvetro.WPF
{
    /// <summary>
    /// How writing a module's export file ended.
    /// </summary>
    public enum ExportFileResult
    {
        /// <summary>
        /// The three outcomes of writing a module's export file.
        /// </summary>
        Completed,
        Error,
        Cancelled
    }
}
