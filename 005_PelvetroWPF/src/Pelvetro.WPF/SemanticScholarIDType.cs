namespace Pelvetro.WPF
{
    /// <summary>
    /// Enumeration 'SemanticScholarIDType'.
    /// </summary>
    public enum SemanticScholarIDType
    {
        /// <summary>
        /// Arxiv ID.
        /// </summary>
        ArXiv,
        /// <summary>
        /// DOI ID.
        /// </summary>
        DOI,
        /// <summary>
        /// MAG ID.
        /// </summary>
        MAG,
        /// <summary>
        /// CorpusId ID.
        /// </summary>
        CorpusId,
        /// <summary>
        /// PubMed ID.
        /// </summary>
        PubMed
    }
}
