/*
 * Asks for teams and gives how many profile photos to include.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class TeamsRequest
    {
        [JsonProperty("profilePhotosCount")]
        public int ProfilePhotosCount { get; set; }
    }
}
