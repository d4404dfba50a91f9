/*
 * TimelineItem entries read from timelineItems, with the pageCount number alongside, mapped by
 * JSON key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class TimelineResult
    {
        [JsonProperty("pageCount")]
        public int PageCount { get; set; }

        [JsonProperty("timelineItems")]
        public List<TimelineItem> TimelineItems { get; set; }
    }
}
