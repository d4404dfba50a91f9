/*
 * Wraps a SosList under the sos key for an update.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class UpdateSosListRequest
    {
        [JsonProperty("sos")]
        public SosList Sos { get; set; }
    }
}
