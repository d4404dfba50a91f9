/*
 * Message entries read from messages together with the pageCount value, both mapped by JSON key.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class AlertMessagesResponse
    {
        [JsonProperty("messages")]
        public List<AlertMessageDetails> Messages { get; set; }

        [JsonProperty("pageCount")]
        public int PageCount { get; set; }
    }
}
