/*
 * Groups attachments by media kind, with Unknown as a fallback. Its default value is Image.
 */
namespace TelraNia.Models.Enums
{
    public enum AttachmentCategory
    {
        Image,
        Video,
        Pdf,
        Document,
        Audio,
        Unknown
    }
}
