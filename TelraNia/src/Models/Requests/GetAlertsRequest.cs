/*
 * Asks for one page of alerts, PageSize rows long, filtered to the listed status strings.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class GetAlertsRequest
    {
        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }

        [JsonProperty("statuses")]
        public string[] Statuses { get; set; }
    }
}
