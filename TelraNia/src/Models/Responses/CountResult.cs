/*
 * Reads the memberCount number from JSON; it stays 0 when absent.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    public class CountResult
    {
        [JsonProperty("memberCount")]
        public int MemberCount { get; set; }
    }
}
