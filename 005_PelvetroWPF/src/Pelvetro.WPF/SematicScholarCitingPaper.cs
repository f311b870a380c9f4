/*
 * JSON wrapper holding one paper that cites the paper asked about.
 */
using Newtonsoft.Json;

namespace Pelvetro.WPF
{
    public class SematicScholarCitingPaper
    {
        [JsonProperty("citingPaper")]
        public SemanticScholarReference CitingPaper { get; set; } = new SemanticScholarReference();
    }
}
