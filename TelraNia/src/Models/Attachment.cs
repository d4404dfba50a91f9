using System;
using System.IO;
using Humanizer;
using TelraNia.Models.Enums;
using Xamarin.Forms;

namespace TelraNia.Models
{
    /// <summary>
    /// A file shown in the app, local or remote. Name, Url, Size and ImagePreview are set; the
    /// rest is derived from them on each read.
    /// </summary>
    public class Attachment
    {
        /// <summary>
        /// Names longer than this are cut in the middle for display.
        /// </summary>
        private const int ShortFileNameLength = 20;

        public string Name { get; set; }

        /// <summary>
        /// A local path before upload, else the download link.
        /// </summary>
        public string Url { get; set; }

        public long Size { get; set; }

        public ImageSource ImagePreview { get; set; }

        /// <summary>
        /// The file name's extension in lower case, without the dot; empty when there is none.
        /// </summary>
        public string Extension => Path.GetExtension(this.Name ?? string.Empty).TrimStart('.').ToLowerInvariant();

        public AttachmentCategory Category
        {
            get
            {
                switch (this.Extension)
                {
                    case "jpg":
                    case "jpeg":
                    case "png":
                    case "gif":
                    case "bmp":
                    case "heic":
                    case "webp":
                        return AttachmentCategory.Image;
                    case "mp4":
                    case "mov":
                    case "m4v":
                    case "3gp":
                    case "avi":
                    case "mkv":
                    case "webm":
                        return AttachmentCategory.Video;
                    case "pdf":
                        return AttachmentCategory.Pdf;
                    case "doc":
                    case "docx":
                    case "xls":
                    case "xlsx":
                    case "ppt":
                    case "pptx":
                    case "odt":
                    case "rtf":
                    case "txt":
                    case "csv":
                        return AttachmentCategory.Document;
                    case "mp3":
                    case "m4a":
                    case "aac":
                    case "wav":
                    case "ogg":
                        return AttachmentCategory.Audio;
                    default:
                        return AttachmentCategory.Unknown;
                }
            }
        }

        public Uri Uri => string.IsNullOrEmpty(this.Url) ? null : new Uri(this.Url);

        public bool HasImagePreview => this.ImagePreview != null;

        public bool IsVideo => this.Category == AttachmentCategory.Video;

        /// <summary>
        /// Font Awesome glyph for the file's category.
        /// </summary>
        public string FontAwesomeFileIcon
        {
            get
            {
                switch (this.Category)
                {
                    case AttachmentCategory.Image:
                        return "\uF1C5";
                    case AttachmentCategory.Video:
                        return "\uF1C8";
                    case AttachmentCategory.Pdf:
                        return "\uF1C1";
                    case AttachmentCategory.Document:
                        return "\uF15C";
                    case AttachmentCategory.Audio:
                        return "\uF1C7";
                    default:
                        return "\uF15B";
                }
            }
        }

        /// <summary>
        /// The name with its middle cut out when too long, keeping the extension in view.
        /// </summary>
        public string ShortFileName
        {
            get
            {
                if (string.IsNullOrEmpty(this.Name) || this.Name.Length <= ShortFileNameLength)
                {
                    return this.Name;
                }

                var tail = this.Name.Substring(this.Name.Length - 8);
                return this.Name.Substring(0, ShortFileNameLength - 11) + "..." + tail;
            }
        }

        /// <summary>
        /// The size for display, such as "1.2 MB".
        /// </summary>
        public string FileSize => this.Size.Bytes().Humanize("0.#");
    }
}
