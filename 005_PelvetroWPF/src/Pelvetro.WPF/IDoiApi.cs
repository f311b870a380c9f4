using RestEase;
using System.Threading.Tasks;

namespace Pelvetro.WPF
{
    /// <summary>
    /// doi.org's content negotiation: the citation of a DOI in the format named by the Accept header.
    /// </summary>
    [Header("User-Agent", "RestEase")]
    public interface IDoiApi
    {
        [Get("{doi}")]
        Task<string> GetBibTeXAsync([Path(UrlEncode = false)] string doi, [Header("Accept")] string accept);
    }
}
