/*
 * Names one app feature and its sort position, read from JSON.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class AppFeature
    {
        [JsonProperty("featureName")]
        public string FeatureName { get; set; }

        [JsonProperty("sortIndex")]
        public int SortIndex { get; set; }
    }
}
