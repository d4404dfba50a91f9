/*
 * Team summary read from JSON: id, name, description, member count, profile photo strings and user
 * ids.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace TelraNia.Models
{
    public class Team
    {
        [JsonProperty("teamId")]
        public long TeamId { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("memberCount")]
        public int MemberCount { get; set; }

        /// <summary>
        /// An ObservableCollection raises CollectionChanged, so a bound list sees photos added or
        /// removed later.
        /// </summary>
        [JsonProperty("profilePhotos")]
        public ObservableCollection<string> ProfilePhotos { get; set; }

        [JsonProperty("userIds")]
        public List<int> UserIds { get; set; }
    }
}
