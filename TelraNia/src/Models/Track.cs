using Newtonsoft.Json;
using System;

namespace TelraNia.Models
{
    /// <summary>
    /// One tracked position; ListIndex has no JSON key of its own and is matched by its name.
    /// </summary>
    public class Track
    {
        [JsonProperty("id")]
        public long Id { get; set; }

        [JsonProperty("lat")]
        public double Lat { get; set; }

        [JsonProperty("lng")]
        public double Lng { get; set; }

        [JsonProperty("radius")]
        public long Radius { get; set; }

        [JsonProperty("locTime")]
        public DateTime LocTime { get; set; }

        [JsonProperty("updated")]
        public DateTime Updated { get; set; }

        public int ListIndex { get; set; }
    }
}
