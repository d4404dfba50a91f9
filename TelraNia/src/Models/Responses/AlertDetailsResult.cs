using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    /// <summary>
    /// GetAlert's answer with the details wrapped under alert.
    /// </summary>
    public class AlertDetailsResult
    {
        [JsonProperty("alert")]
        public AlertInfo Alert { get; set; }
    }
}
