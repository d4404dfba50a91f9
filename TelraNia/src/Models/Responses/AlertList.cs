/*
 * Alert summaries read from alerts, plus the number read from pageCount.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class AlertList
    {
        [JsonProperty("alerts")]
        public List<AlertSummary> Alerts { get; set; }

        /// <summary>
        /// Stays 0 when the JSON has no pageCount.
        /// </summary>
        [JsonProperty("pageCount")]
        public int PageCount { get; set; }
    }
}
