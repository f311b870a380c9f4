/*
 * Declares a RestEase interface for Semantic Scholar paper lookups; RestEase generates the
 * implementation, fills each route's {id} from the [Path] argument, appends [Query] arguments to
 * the URL and deserializes the JSON response into the declared type.
 */
using Newtonsoft.Json;
using RestEase;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace Zenlavik.WPF
{
    public interface ISematicScholorApi
    {
        [Get("paper/{id}/citations")]
        Task<SemanticScholarCitationList> GetCitationsAsync([Path] string id, [Query] string fields, [Query] int limit, [Query] int offset);
        [Get("paper/{id}/references")]
        Task<SemanticScholarReferenceList> GetReferencesAsync([Path] string id, [Query] string fields, [Query] int limit, [Query] int offset);
        [Get("paper/{id}")]
        Task<SemanticScholarReference> GetPaperAsync([Path] string id, [Query] string fields);
        /// <summary>
        /// Unlike the other routes, the search text travels as a query-string parameter, not in the
        /// path.
        /// </summary>
        [Get("paper/search")]
        Task<SematicScholarSearchList> GetReferenceSearchAsync([Query] string query, [Query] string fields, [Query] int limit, [Query] int offset);
    }

    
}
