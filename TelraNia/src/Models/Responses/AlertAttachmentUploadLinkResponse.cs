using Newtonsoft.Json;

namespace TelraNia.Models.Responses
{
    /// <summary>
    /// Key names the upload; PresignedUrl is where the file is put.
    /// </summary>
    public class AlertAttachmentUploadLinkResponse
    {
        [JsonProperty("key")]
        public string Key { get; set; }

        [JsonProperty("presignedUrl")]
        public string PresignedUrl { get; set; }
    }
}
