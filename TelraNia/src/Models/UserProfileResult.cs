/*
 * Groups a UserProfile read from profile with lists read from customers, devices, teams and
 * pendingInvites.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models
{
    public class UserProfileResult
    {
        /// <summary>
        /// Null if the JSON has no profile key.
        /// </summary>
        [JsonProperty("profile")]
        public UserProfile Profile { get; set; }

        [JsonProperty("customers")]
        public List<Customer> Customers { get; set; }

        [JsonProperty("devices")]
        public List<Device> Devices { get; set; }

        [JsonProperty("teams")]
        public List<Team> Teams { get; set; }

        [JsonProperty("pendingInvites")]
        public List<PendingInvite> PendingInvites { get; set; }
    }
}
