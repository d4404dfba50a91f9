/*
 * Chooses the data template for a bound attachment from its Category, falling back to
 * UnknownTemplate for anything it does not recognise.
 */
using TelraNia.Models;
using TelraNia.Models.Enums;
using Xamarin.Forms;

namespace TelraNia.Helpers.TemplateSelectors
{
    /// <summary>
    /// Shows an attachment with the template of its category.
    /// </summary>
    public class AttachmentByCategoryTemplateSelector : DataTemplateSelector
    {
        public DataTemplate ImageTemplate { get; set; }
        public DataTemplate VideoTemplate { get; set; }
        public DataTemplate PdfTemplate { get; set; }
        public DataTemplate DocumentTemplate { get; set; }
        public DataTemplate AudioTemplate { get; set; }
        public DataTemplate UnknownTemplate { get; set; }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            // A null item or one that is not an Attachment counts as Unknown instead of throwing.
            var category = (item as Attachment)?.Category ?? AttachmentCategory.Unknown;
            switch (category)
            {
                case AttachmentCategory.Image:
                    return ImageTemplate;
                case AttachmentCategory.Video:
                    return VideoTemplate;
                case AttachmentCategory.Pdf:
                    return PdfTemplate;
                case AttachmentCategory.Document:
                    return DocumentTemplate;
                case AttachmentCategory.Audio:
                    return AudioTemplate;
                // Unknown and any category not listed above share UnknownTemplate; a template
                // property left unset makes the selector return null.
                default:
                    return UnknownTemplate;
            }
        }
    }
}
