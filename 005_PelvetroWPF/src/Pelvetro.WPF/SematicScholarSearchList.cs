/*
 * Shape for one page of paper search results: total, offset and next as text, plus the matching
 * papers that GetReferenceSearchAsync initializes.
 */
using System.Collections.Generic;

using Newtonsoft.Json;

namespace Pelvetro.WPF
{
    public class SematicScholarSearchList
    {
        [JsonProperty("total")]
        public string Total { get; set; } = string.Empty;

        [JsonProperty("offset")]
        public string Offset { get; set; } = string.Empty;

        [JsonProperty("next")]
        public string Next { get; set; } = string.Empty;

        [JsonProperty("data")]
        public List<SemanticScholarReference> Data { get; set; } = new List<SemanticScholarReference>();
    }
}
