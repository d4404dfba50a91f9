/*
 * Two lists of AppFeature read from the JSON keys appMenu and appTeamMenu, kept separate.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class CustomerFeaturesResult
    {
        [JsonProperty("appMenu")]
        public List<AppFeature> AppMenu { get; set; }

        [JsonProperty("appTeamMenu")]
        public List<AppFeature> AppTeamMenu { get; set; }
    }
}
