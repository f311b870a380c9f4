/*
 * Reads scholarly metadata from two online services: OpenCitations, which provides citation links
 * and bibliographic metadata, and doi.org, which returns BibTeX entries. RestEase builds typed
 * clients from the annotated interfaces, and Newtonsoft.Json maps each JSON reply onto
 * OpenReference or Citation objects. Those two classes keep the raw strings as received and offer
 * derived read-only properties that parse out a DOI, author surnames, a venue name or a year each
 * time they are read. The static helper classes hold one shared client per service and wrap the
 * calls, either asynchronously or by blocking on the result.
 */
using Newtonsoft.Json;
using RestEase;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Zenlavik.WPF
{
    /// <summary>
    /// RestEase fills {resource} from the argument, so the caller supplies the complete identifier,
    /// such as "doi:..."; each returned Citation is one citing/cited pair.
    /// </summary>
    public interface IOpenCitationsIndexApi
    {
        [Get("citations/{resource}")]
        Task<List<Citation>> GetCitationsAsync([Path] string resource);
        [Get("references/{resource}")]
        Task<List<Citation>> GetReferencesAsync([Path] string resource);
    }
    /// <summary>
    /// Both methods use the same route; the list variant expects several identifiers already joined
    /// into one path segment, as GetOpenCitationsReferencesAsync does.
    /// </summary>
    public interface IOpenCitationsMetaApi
    {
        [Get("metadata/{resource}")]
        Task<List<OpenReference>> GetMetadataAsync([Path] string resource);
        [Get("metadata/{resources}")]
        Task<List<OpenReference>> GetMetadataListAsync([Path] string resources);
    }
    /// <summary>
    /// Each mapped field defaults to an empty string, so the parsers below can split it without
    /// null checks unless the JSON sets the field to null explicitly.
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
        public string Error { get; set; } = string.Empty;

        public string DOI => ConvertDOI();
        public string AuthorsOnly => ConvertAuthors();
        public string VenueOnly => ConvertVenue();
        public string PublicationYear => ConvertPublicationDateToYear();
        /// <summary>
        /// Splits ID on spaces and returns the value after the first "doi:" token, e.g. "omid:br/1
        /// doi:10.1/x" gives "10.1/x"; a token with a second colon has more than two parts and is
        /// skipped.
        /// </summary>
        private string ConvertDOI()
        {
            string[] ids = ID.Split(new char[] { ' ' });
            foreach (string id in ids)
            {
                string[] idParts = id.Split(new char[] { ':' });
                if (idParts.Length == 2 && idParts[0] == "doi")
                    return idParts[1];
            }
            return string.Empty;
        }
        /// <summary>
        /// Keeps the text before the first hyphen, so "YYYY-MM-DD" gives "YYYY" and a value with no
        /// hyphen is returned whole.
        /// </summary>
        private string ConvertPublicationDateToYear()
        {
            string[] parts = PublicationDate.Split(new char[] { '-' });
            if (parts.Length == 0)
                return string.Empty;
            return parts[0];
        }
        /// <summary>
        /// Drops the bracketed identifiers after the name: "Some Journal [issn:X]" splits into
        /// "Some Journal " and "issn:X", and the first part is returned trimmed.
        /// </summary>
        private string ConvertVenue()
        {
            char[] delimiters = new char[] { '[', ']' };
            string[] parts = Venue.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
            if (parts.Length == 0)
                return string.Empty;
            return parts[0].Trim();
        }
        /// <summary>
        /// Authors are separated by ';' and are written as "Surname, Given [id]"; only the surname
        /// of each is kept, so "Smith, Ann [orcid:X]; Doe, Bo" becomes "Smith, Doe", and empty
        /// segments are skipped.
        /// </summary>
        private string ConvertAuthors()
        {
            if(Author != null)
            {
                string authorStr = string.Empty;
                string[] authors = Author.Split(new char[] { ';' });
                foreach (string author in authors)
                {
                    char[] delimiters = new char[] { '[', ']' };
                    string[] authorParts = author.Split(delimiters, StringSplitOptions.RemoveEmptyEntries);
                    if (authorParts.Length == 0)
                        continue;
                    string[] names = authorParts[0].Split(new char[] { ',' });
                    if (authorStr.Length > 0)
                        authorStr += ", ";
                    authorStr += names[0].Trim();
                }
                return authorStr;
            }
            return string.Empty;
        }
    }
    /// <summary>
    /// One link between two works; each side is a space-separated list of typed identifiers.
    /// </summary>
    public class Citation
    {
        [JsonProperty("citing")]
        public string Citing { get; set; } = string.Empty;
        [JsonProperty("cited")]
        public string Cited { get; set; } = string.Empty;
        public string CitedDOI => GetDOI(Cited);
        public string CitingDOI => GetDOI(Citing);
        /// <summary>
        /// Unlike ConvertDOI, this keeps everything after the "doi:" prefix, so a DOI that itself
        /// contains colons is returned intact.
        /// </summary>
        private string GetDOI(string idStr)
        {
            string[] parts = idStr.Split(new char[] { ' ' }); 
            foreach (string part in parts)
            {
                if (part.StartsWith("doi:", StringComparison.Ordinal))
                    return part.Substring(4);
            }
            return string.Empty;
        }
    }

    /// <summary>
    /// Asks doi.org for the BibTeX form of a DOI through content negotiation; an empty DOI returns
    /// an empty string without sending a request.
    /// </summary>
    internal class DOIDotOrgAPI
    {
        private static readonly IDoiApi doiDotOrgApi = RestClient.For<IDoiApi>("https://doi.org");

        public static async Task<string> GetBibTeXAsync(string doi)
        {
            string bibStr = string.Empty;
            if (doi.Length > 0)
                bibStr = await doiDotOrgApi.GetBibTeXAsync(doi, "application/x-bibtex");
            return bibStr;
        }
    }

    public static class OpenCitationsAPI
    {
        private static readonly IOpenCitationsIndexApi citationsIndexApi = RestClient.For<IOpenCitationsIndexApi>("https://opencitations.net/index/api/v2");
        private static readonly IOpenCitationsMetaApi citationsMetaApi = RestClient.For<IOpenCitationsMetaApi>("https://opencitations.net/meta/api/v1");

        /// <summary>
        /// Prefixes each DOI and joins them with "__", so ["a", "b"] becomes "doi:a__doi:b"; an
        /// empty list sends an empty segment.
        /// </summary>
        public static async Task<List<OpenReference>> GetOpenCitationsReferencesAsync(List<string> idList)
        {
            string idStr = string.Empty;
            bool first = true;
            foreach (string id in idList)
            {
                if (!first)
                    idStr += "__";
                idStr += "doi:" + id;
                first = false;
            }
            return await citationsMetaApi.GetMetadataListAsync(idStr);
        }
        /// <summary>
        /// The id is passed through unchanged, so it needs its own scheme prefix; an empty reply
        /// gives null.
        /// </summary>
        public static async Task<OpenReference> GetOpenCitationsReferenceAsync(string id)
        {
            return (await citationsMetaApi.GetMetadataAsync(id)).FirstOrDefault();
        }

        /// <summary>
        /// Blocks on the asynchronous call, and any exception yields an empty list, so an empty
        /// result can mean no citations or a failed request.
        /// </summary>
        public static List<Citation> GetCitations(string doi)
        {
            try
            {
                return citationsIndexApi.GetCitationsAsync(doi).Result;
            }
            catch
            {

            }
            return new List<Citation>();
        }
        /// <summary>
        /// Same pattern as GetCitations, but lists the works that the given resource cites.
        /// </summary>
        public static List<Citation> GetReferences(string doi)
        {
            try
            {
                return citationsIndexApi.GetReferencesAsync(doi).Result;
            }
            catch
            {

            }
            return new List<Citation>();
        }
    }
}
