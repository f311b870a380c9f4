/*
 * Shape for one page of a Semantic Scholar references response: paging fields plus wrappers, each
 * holding one cited paper.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelvetro.WPF
{
    public class SemanticScholarReferenceList
    {
        [JsonProperty("offset")]
        public string Offset { get;  set; } = string.Empty;

        [JsonProperty("next")]
        public string Next { get;  set; } = string.Empty;

        [JsonProperty("data")]
        public List<SematicScholarCitedPaper> Data { get;  set; } = new List<SematicScholarCitedPaper>();
    }
}
