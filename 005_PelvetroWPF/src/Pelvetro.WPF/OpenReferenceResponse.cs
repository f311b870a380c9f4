/*
 * Wraps DOI and OpenCitations lookups in static helpers and defines the JSON shapes their replies
 * deserialize into, along with Semantic Scholar record shapes. DOIDotOrgAPI fetches a BibTeX entry
 * for a DOI. OpenCitationsAPI fetches metadata records and citation links. OpenReference and
 * Citation keep the raw JSON strings and derive cleaner values (DOI, author surnames, venue, year)
 * on every property read, so the result always follows the current raw field. The Semantic Scholar
 * classes expect Initialize to be called after deserialization, either to pick one identifier or
 * to replace null fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Threading.Tasks;
using System.Runtime;
using RestEase;
using Newtonsoft.Json;

namespace Pelvetro.WPF
{
    internal class DOIDotOrgAPI
    {
        /// <summary>
        /// Created once, when the class is first used, and shared by every call.
        /// </summary>
        static readonly IDoiApi doiDotOrgApi = RestClient.For<IDoiApi>("https://doi.org");

        public static async Task<string> GetBibTeXAsync(string doi)
        {
            string bibTex = string.Empty;
            // An empty DOI skips the request and yields an empty string; a null DOI throws here at
            // Length.
            if (doi.Length > 0)
            {
                // The BibTeX media type is passed along with the DOI, and the response text is
                // returned as is.
                bibTex = await doiDotOrgApi.GetBibTeXAsync(doi, "application/x-bibtex");
            }
            return bibTex;
        }
    }

    /// <summary>
    /// A metadata record; Author, Venue and ID hold composite strings that the derived properties
    /// below take apart.
    /// </summary>
    public class OpenReference
    {
        [JsonProperty("author")]
        public string Author { get; set; } = string.Empty;

        [JsonProperty("type")]
        public string ReferenceType { get; set; } = string.Empty;

        [JsonProperty("title")]
        public string Title { get; set; } = string.Empty;

        [JsonProperty("volume")]
        public string Volume { get; set; } = string.Empty;

        [JsonProperty("venue")]
        public string Venue { get; set; } = string.Empty;

        [JsonProperty("pub_date")]
        public string PublicationDate { get; set; } = string.Empty;

        [JsonProperty("page")]
        public string Pages { get; set; } = string.Empty;

        [JsonProperty("id")]
        public string ID { get; set; } = string.Empty;


        // Not provided by JSON
        public string Error { get; set; } = string.Empty;

        // $AddedFunctionProperty -----------------------------------------------------------

        // Accessors to this object cause these val elated properties to be generated.
        public string DOI { get { return ConvertDOI(); } }
        /// <summary>
        /// Computed again on each read from the raw fields; nothing is stored.
        /// </summary>
        public string AuthorsOnly { get { return ConvertAuthors(); } }
        public string VenueOnly { get { return ConvertVenue(); } }
        public string PublicationYear { get { return ConvertPublicationDateToYear(); } }

        private string ConvertDOI()
        {
            // ID holds space-separated prefix:value pairs. Example: "omid:br/1 doi:10.1/x" gives
            // the pairs ["omid","br/1"] and ["doi","10.1/x"], so "10.1/x" is returned. A DOI that
            // contains another colon splits into more than two parts and is not matched. No doi
            // pair gives an empty string.
            string[] IDs = ID.Split(' ');
            foreach(string idPair in IDs)
            {
                string[] pair = idPair.Split(':');
                if (pair.Length == 2 && pair[0] == "doi")
                    return pair[1];
            }
            return string.Empty;
        }

        private string ConvertPublicationDateToYear()
        {
            // Keeps the text before the first hyphen, so "2019-05-12" and "2019" both give "2019".
            // Split always returns at least one element, so an empty date yields an empty string
            // through element 0.
            string[] dateElements = PublicationDate.Split('-');
            if (dateElements.Length == 0)
                return string.Empty;
            return dateElements[0];
        }

        private string ConvertVenue()
        {
            char[] charSplit = { '[', ']' };
            // Venue is a name followed by bracketed identifiers. Example: "Some Journal [issn:x]"
            // splits into "Some Journal " and "issn:x", and the first piece, trimmed, is returned.
            // A venue that starts with a bracket returns the bracket content instead.
            string[] venues = Venue.Split(charSplit, StringSplitOptions.RemoveEmptyEntries);
            if(venues.Length == 0)
                return string.Empty;
            return venues[0].Trim();
        }

        private string ConvertAuthors()
        {
            if (Author != null)
            {
                string onlyAuthors = string.Empty;
                // Authors are separated by ';', each written as "Surname, Given [ids]". Example:
                // "Smith, Ann [orcid:x]; Doe, Bo" gives "Smith, Ann " and then "Smith", then "
                // Doe, Bo" and then "Doe", so the result is "Smith, Doe".
                string[] authors = Author.Split(';');
                foreach (string author in authors)
                {
                    char[] charSplit = { '[', ']' };
                    string[] parts = author.Split(charSplit, StringSplitOptions.RemoveEmptyEntries);
                    // An empty entry, such as the one after a trailing ';', produces no parts and
                    // adds nothing.
                    if (parts.Length > 0)
                    {
                        string[] names = parts[0].Split(',');

                        // The separator goes only before the second and later names.
                        if (onlyAuthors.Length > 0)
                            onlyAuthors += ", ";
                        onlyAuthors += names[0].Trim();
                    }
                }
                return onlyAuthors;
            }
            // Not found, return empty string
            return string.Empty;
        }
    }

    /// <summary>
    /// A citation link between two works; Citing and Cited each hold space-separated identifier
    /// lists.
    /// </summary>
    public class Citation
    {
        [JsonProperty("citing")]
        public string Citing { get; set; } = string.Empty;

        [JsonProperty("cited")]
        public string Cited { get; set; } = string.Empty;

        // $AddedFunctionProperty -----------------------------------------------------------
        // Not provided by JSON
        // Accessors to this object cause these val elated properties to be generated.
        public string CitedDOI { get { return GetDOI(Cited); } }
        public string CitingDOI { get { return GetDOI(Citing); } }
        private string GetDOI(string idStr)
        {
            // Returns the text after the first token that starts with "doi:", case-sensitive.
            // Example: "omid:br/2 doi:10.1/y" gives "10.1/y". Unlike OpenReference.ConvertDOI,
            // colons inside the DOI are kept.
            string[] delimited = idStr.Split(' ');
            foreach(string single in delimited)
            {
                if (single.StartsWith("doi:", StringComparison.Ordinal))
                    return single.Substring(4);
            }
            return string.Empty;
        }

    }

    public static class OpenCitationsAPI
    {
        /// <summary>
        /// The index client and the metadata client are built once with separate versioned base
        /// paths and shared by all calls.
        /// </summary>
        static readonly IOpenCitationsIndexApi citationsIndexApi = RestClient.For<IOpenCitationsIndexApi>("https://opencitations.net/index/api/v2");
        static readonly IOpenCitationsMetaApi citationsMetaApi = RestClient.For<IOpenCitationsMetaApi>("https://opencitations.net/meta/api/v1");

        public static async Task<List<OpenReference>> GetOpenCitationsReferencesAsync(List<string> idList)
        {
            // Joins the ids as "doi:"-prefixed entries separated by "__", so ["a","b"] becomes
            // "doi:a__doi:b". An empty list sends an empty string.
            string idString = string.Empty;
            bool first = true;
            foreach(string id in idList)
            {
                if (!first)
                    idString += "__";
                idString += "doi:" + id;
                first = false;
            }
            return await citationsMetaApi.GetMetadataListAsync(idString);
        }

        public static async Task<OpenReference> GetOpenCitationsReferenceAsync(string id)
        {
            // The id is passed unchanged, so the caller supplies any prefix; an empty result list
            // gives null.
            List<OpenReference> references = await citationsMetaApi.GetMetadataAsync(id);
            return references.FirstOrDefault();
        }

        public static List<Citation> GetCitations(string doi)
        {
            try
            {
                // Blocks the calling thread until the request completes. Any failure, including
                // one wrapped by the task, returns an empty list instead of throwing.
                var task = citationsIndexApi.GetCitationsAsync(doi);
                return task.Result;
            }
            catch { return new List<Citation>(); }
        }

        public static List<Citation> GetReferences(string doi)
        {
            try
            {
                // Same blocking call and empty-list fallback as GetCitations.
                var task = citationsIndexApi.GetReferencesAsync(doi);
                return task.Result;
            }
            catch { return new List<Citation>(); }
        }

    }

    /// <summary>
    /// Shape of an error body, with a message and a code.
    /// </summary>
    internal class APIExceptionObject
    {
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;

        [JsonProperty("code")]
        public string Code { get; set; } = string.Empty;
    }

    /// <summary>
    /// A missing key leaves the empty default, but an explicit JSON null sets the property to null,
    /// which is why the Has checks test for null.
    /// </summary>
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

        // $AddedFunctionProperty -----------------------------------------------------------

        // Accessors to this object cause these val elated properties to be generated.
        public bool HasDOI { get { return DOI != null && DOI.Length > 0; } }
        public bool HasArXiv { get { return ArXiv != null && ArXiv.Length > 0; } }
        public bool HasCorpusId { get { return CorpusId != null && CorpusId.Length > 0; } }
        public bool HasMAG { get { return MAG != null && MAG.Length > 0; } }
        public bool HasPubMed { get { return PubMed != null && PubMed.Length > 0; } }


        public SemanticScholarIDType IDType { get; set; }
        public string IDString { get; set; } = string.Empty;

        /// <summary>
        /// Picks one identifier in a fixed priority: DOI, ArXiv, CorpusId, MAG, PubMed. Example:
        /// with only MAG and PubMed set, IDString becomes the MAG value. With none set, IDString
        /// and IDType keep their previous values.
        /// </summary>
        public void Initialize()
        {
            if(HasDOI)
            {
                IDString = DOI;
                IDType = SemanticScholarIDType.DOI;
            }
            else if(HasArXiv)
            {
                IDString = ArXiv;
                IDType = SemanticScholarIDType.ArXiv;
            }
            else if (HasCorpusId)
            {
                IDString = CorpusId;
                IDType = SemanticScholarIDType.CorpusId;
            }
            else if (HasMAG)
            {
                IDString = MAG;
                IDType = SemanticScholarIDType.MAG;
            }
            else if (HasPubMed)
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

        /// <summary>
        /// Replaces nulls left by JSON nulls with empty strings, so later string use never meets
        /// null; call it after deserialization.
        /// </summary>
        public void Initialize()
        {
            if (Volume == null)
                Volume = string.Empty;
            if (Name == null)
                Name = string.Empty;
            if (Pages == null)
                Pages = string.Empty;
        }
    }

    public class SemanticScholarAuthor
    {
        [JsonProperty("authorId")]
        public string AuthorID { get; set; } = string.Empty;

        [JsonProperty("name")]
        public string Name { get; set; } = string.Empty;
    }
}
