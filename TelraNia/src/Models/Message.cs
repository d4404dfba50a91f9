/*
 * Message with sender, content and title, each mapped by Newtonsoft to the lowercase JSON key in
 * its attribute.
 */
using Newtonsoft.Json;

namespace TelraNia.Models
{
    public class Message
    {
        [JsonProperty("sender")]
        public string Sender { get; set; }

        [JsonProperty("content")]
        public string Content { get; set; }

        [JsonProperty("title")]
        public string Title { get; set; }
    }
}
