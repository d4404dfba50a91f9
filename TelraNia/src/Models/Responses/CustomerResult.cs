/*
 * Unwraps the Customer object nested under the customer key of the JSON.
 */
using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    public class CustomerResult
    {
        [JsonProperty("customer")]
        public Customer Customer { get; set; }
    }
}
