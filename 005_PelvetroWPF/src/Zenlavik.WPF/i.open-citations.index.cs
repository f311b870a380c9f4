/*
 * RestEase client for a citation index; each GET fills {id} from its argument and sends a fixed
 * User-Agent header.
 */
using RestEase;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlavik.WPF
{
    [Header("User-Agent", "RestEase")]
    public interface IOpenCitationsIndexApi
    {
        /// <summary>
        /// The route supplies the doi: prefix, and the count comes back as unparsed text.
        /// </summary>
        [Get("citation-count/doi:{id}")]
        Task<string> GetCitationCountAsync([Path] string id);

        [Get("citations/doi:{id}")]
        Task<List<Citation>> GetCitationsAsync([Path] string id);
        
        [Get("references/doi:{id}")]
        Task<List<Citation>> GetReferencesAsync([Path] string id);
    }
}
