using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models
{
    /// <summary>
    /// Who an alert goes to; any combination of the lists may be set.
    /// </summary>
    public class AlertTarget
    {
        [JsonProperty("company")]
        public bool Company { get; set; }

        [JsonProperty("teams")]
        public List<long> Teams { get; set; }

        [JsonProperty("users")]
        public List<long> Users { get; set; }

        [JsonProperty("devices")]
        public List<string> Devices { get; set; }

        [JsonProperty("locations")]
        public List<long> Locations { get; set; }

        [JsonProperty("adHocLocation")]
        public string AdHocLocation { get; set; }
    }
}
