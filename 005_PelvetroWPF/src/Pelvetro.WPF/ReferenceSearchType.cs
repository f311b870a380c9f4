namespace Pelvetro.WPF
{
    /// <summary>
    /// Enumeration 'ReferenceSearchType'.
    /// </summary>
    public enum ReferenceSearchType
    {
        /// <summary>
        /// DOI identifier.
        /// </summary>
        DOI,
        /// <summary>
        /// Arxiv identifier.
        /// </summary>
        Arxiv,
        /// <summary>
        /// Semantic Scholar CorpusId identifier.
        /// </summary>
        CorpusId,
        /// <summary>
        /// Full text.
        /// </summary>
        FullText,
    }
}
