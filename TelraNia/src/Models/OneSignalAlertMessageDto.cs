/*
 * Wraps one AlertDto under the single-letter JSON key a.
 */
using System;
using Newtonsoft.Json;

namespace TelraNia.Models
{
    [Serializable]
    public class OneSignalAlertMessageDto
    {
        [JsonProperty("a")]
        public AlertDto OneSignalAlert { get; set; }
    }
}
