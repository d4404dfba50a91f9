/*
 * Fields of one JSON answer: account status, user name and email, the customers list and an access
 * token.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Responses
{
    public class VerifyCodeResponse
    {
        /// <summary>
        /// Kept as raw text, not mapped to an enum.
        /// </summary>
        [JsonProperty("accountStatus")]
        public string AccountStatus { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("userEmail")]
        public string UserEmail { get; set; }

        [JsonProperty("customers")]
        public List<Customer> Customers { get; set; }

        [JsonProperty("accessToken")]
        public string AccessToken { get; set; }
    }
}
