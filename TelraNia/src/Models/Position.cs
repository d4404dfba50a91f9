/*
 * Latitude, longitude and a long radius, read from the JSON keys lat, lng and radius. No Equals
 * override exists, so two instances compare by reference.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class Position
    {
        [JsonProperty("lat")]
        public double Lat { get; set; }

        [JsonProperty("lng")]
        public double Lng { get; set; }

        [JsonProperty("radius")]
        public long Radius { get; set; }
    }
}
