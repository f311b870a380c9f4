/*
 * Data shapes that Newtonsoft.Json fills from Semantic Scholar responses: external identifiers,
 * journal details and authors. String properties start empty, but a JSON null can overwrite them.
 * For that reason each Has* check and SemanticScholarJournal.Initialize treat null the same as
 * empty. Initialize on the external IDs picks one identifier for IDString and IDType by a fixed
 * priority.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using RestEase;
using Newtonsoft.Json;

namespace Zenlavik.WPF
{
    public class SemanticScholarExternalIDs
    {
        [JsonProperty("ArXiv")]
        public string ArXiv { get; set; } = string.Empty;
        [JsonProperty("DOI")]
        public string DOI { get; set; } = string.Empty;
        [JsonProperty("MAG")]
        public string MAG { get; set; } = string.Empty;
        [JsonProperty("CorpusId")]
        public string CorpusId { get; set; } = string.Empty;
        [JsonProperty("PubMed")]
        public string PubMed { get; set; } = string.Empty;
        /// <summary>
        /// Carries no JsonProperty attribute; Initialize fills it with the chosen identifier.
        /// </summary>
        public string IDString { get; set; } = string.Empty;

        public SemanticScholarExternalIDs()
        {
        }

        public bool HasDOI
        {
            get { return DOI != null && DOI.Length > 0; }
        }

        public bool HasArXiv
        {
            get { return ArXiv != null && ArXiv.Length > 0; }
        }

        public bool HasCorpusId
        {
            get { return CorpusId != null && CorpusId.Length > 0; }
        }

        public bool HasMAG
        {
            get { return MAG != null && MAG.Length > 0; }
        }

        public bool HasPubMed
        {
            get { return PubMed != null && PubMed.Length > 0; }
        }

        public SemanticScholarIDType IDType { get; set; }

        /// <summary>
        /// The priority order is DOI, ArXiv, CorpusId, MAG, then PubMed. For example, an entry with
        /// both a DOI and an ArXiv ID gets the DOI. With no IDs present, IDString stays empty and
        /// IDType keeps its current value.
        /// </summary>
        public void Initialize()
        {
            if ( HasDOI )
            {
                IDString = DOI;
                IDType = SemanticScholarIDType.DOI;
            }
            else if ( HasArXiv )
            {
                IDString = ArXiv;
                IDType = SemanticScholarIDType.ArXiv;
            }
            else if ( HasCorpusId )
            {
                IDString = CorpusId;
                IDType = SemanticScholarIDType.CorpusId;
            }
            else if ( HasMAG )
            { 
                IDString = MAG;
                IDType = SemanticScholarIDType.MAG;
            }
            else if ( HasPubMed )
            {
                IDString = PubMed;
                IDType = SemanticScholarIDType.PubMed;
            }
        }
    }

    public class SemanticScholarJournal
    {
        [JsonProperty("volume")]
        public string Volume { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
        [JsonProperty("pages")]
        public string Pages { get; set; } = string.Empty;

        public SemanticScholarJournal()
        {
        }

        /// <summary>
        /// Turns nulls that deserialization may have written into empty strings, so readers of
        /// these fields get no nulls after this call.
        /// </summary>
        public void Initialize()
        {
            if ( Volume == null )
            {
                Volume = string.Empty;
            }

            if ( Name == null )
            {
                Name = string.Empty;
            }

            if ( Pages == null )
            {
                Pages = string.Empty;
            }
        }
    }

    public class SemanticScholarAuthor
    {
        [JsonProperty("authorId")]
        public string AuthorID { get; set; } = string.Empty;
        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;

        public SemanticScholarAuthor()
        {
        }
    }
}
