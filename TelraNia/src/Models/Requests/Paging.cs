/*
 * Page index and row count, sent under the keys pageIdx and rowCount.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    public class Paging
    {
        [JsonProperty("pageIdx")]
        public int PageIdx { get; set; }

        [JsonProperty("rowCount")]
        public int RowCount { get; set; }
    }
}
