/*
 * Team with id, name, description, a TeamMember list and a member count. The count is read from
 * JSON as a string and is held apart from the Members list.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models
{
    public class SingleTeam
    {
        [JsonProperty("teamId")]
        public long TeamId { get; set; }

        [JsonProperty("members")]
        public List<TeamMember> Members { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("memberCount")]
        public string MemberCount { get; set; }
    }
}
