using Newtonsoft.Json;

namespace TelraNia.Models
{
    /// <summary>
    /// The signed-in user's profile: a SimpleUser with the running tracking and the SOS contacts.
    /// </summary>
    public class UserProfile : SimpleUser
    {
        [JsonProperty("activeTrackingId")]
        public long ActiveTrackingId { get; set; }

        [JsonProperty("sos")]
        public SosList Sos { get; set; }
    }
}
