/*
 * Holds the message and code fields that Newtonsoft.Json maps from a JSON error body; both start
 * as empty strings.
 */
using System.Net.Http;
using System.Net.Http.Headers;
using Newtonsoft.Json;

namespace Zenlavik.WPF
{
    class APIExceptionObject
    {
        [JsonProperty("message")]
        public string Message { get; set; } = string.Empty;
        [JsonProperty("code")]
        public string Code { get; set; } = string.Empty;
        public APIExceptionObject()
        {
        }
    }
}
