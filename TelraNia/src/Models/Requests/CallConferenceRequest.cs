/*
 * Request body that names, by id, the team for a conference call.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class CallConferenceRequest
    {
        [JsonProperty("teamId")]
        public long TeamId { get; set; }
    }
}
