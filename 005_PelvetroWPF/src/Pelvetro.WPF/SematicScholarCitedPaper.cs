/*
 * JSON wrapper holding one paper cited by the paper asked about.
 */
using Newtonsoft.Json;

namespace Pelvetro.WPF
{
    public class SematicScholarCitedPaper
    {
        [JsonProperty("citedPaper")]
        public SemanticScholarReference CitedPaper { get; set; } = new SemanticScholarReference();
    }
}
