using Newtonsoft.Json;
using System.Collections.Generic;

namespace TelraNia.Models.Requests
{
    /// <summary>
    /// Attachments carry the upload key in Url, not a download link.
    /// </summary>
    public class CommentRequest
    {
        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("attachments")]
        public List<AttachmentDto> Attachments { get; set; }
    }
}
