using Newtonsoft.Json;

namespace TelraNia.Models
{
    /// <summary>
    /// An attachment on the wire: the app sends the upload key in Url, the server answers with a download link in PresignedUrl.
    /// </summary>
    public class AttachmentDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("presignedUrl")]
        public string PresignedUrl { get; set; }

        [JsonProperty("url")]
        public string Url { get; set; }

        [JsonProperty("size")]
        public long Size { get; set; }
    }
}
