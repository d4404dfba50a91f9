/*
 * Maps the contacts array of the JSON to a list of SosContact.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models
{
    public class SosList
    {
        [JsonProperty("contacts")]
        public List<SosContact> Contacts { get; set; }
    }
}
