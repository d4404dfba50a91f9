/*
 * Wrapper for the service response that lists positioning devices under the JSON key devices.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models
{
    public class PositioningDeviceResult
    {
        [JsonProperty("devices")]
        public List<PositioningDevice> Devices { get; set; }
    }
}
