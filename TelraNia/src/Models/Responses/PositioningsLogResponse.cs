/*
 * PositioningLog entries read from positionings with the pageCount value, mapped by JSON key
 * names.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class PositioningsLogResponse
    {
        [JsonProperty("pageCount")]
        public int PageCount { get; set; }

        [JsonProperty("positionings")]
        public List<PositioningLog> Positionings { get; set; }
    }
}
