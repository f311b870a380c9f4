/*
 * RestEase client fetching OpenReference lists; each GET fills {id} from its argument.
 */
using RestEase;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Zenlavik.WPF
{
    [Header("User-Agent", "RestEase")]
    public interface IOpenCitationsMetaApi
    {
        /// <summary>
        /// The caller supplies any scheme prefix here, while GetMetadataAsync adds doi: itself.
        /// </summary>
        [Get("metadata/{id}")]
        Task<List<OpenReference>> GetMetadataListAsync([Path] string id);
        
        [Get("metadata/doi:{id}")]
        Task<List<OpenReference>> GetMetadataAsync([Path] string id);
    }
}
