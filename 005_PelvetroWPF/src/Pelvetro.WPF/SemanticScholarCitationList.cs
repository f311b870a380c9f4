/*
 * Shape for one page of a Semantic Scholar citations response: paging fields plus wrappers, each
 * holding one citing paper.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Pelvetro.WPF
{
    public class SemanticScholarCitationList
    {
        [JsonProperty("offset")]
        public string Offset { get;  set; } = string.Empty;

        [JsonProperty("next")]
        public string Next { get;  set; } = string.Empty;

        [JsonProperty("data")]
        public List<SematicScholarCitingPaper> Data { get;  set; } = new List<SematicScholarCitingPaper>();
    }
}
