using Newtonsoft.Json;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// Page and PageSize; not the same keys as Paging (pageIdx, rowCount).
    /// </summary>
    public class PagedRequest
    {
        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("pageSize")]
        public int PageSize { get; set; }
    }
}
