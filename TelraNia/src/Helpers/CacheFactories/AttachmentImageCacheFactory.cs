using FFImageLoading.Forms;
using TelraNia.Models;
using Xamarin.Forms;

namespace TelraNia.Helpers.CacheFactories
{
    /// <summary>
    /// Preview images are built from streams, which have no key of their own, so they are cached
    /// under the attachment's URL (without the changing query of a signed URL).
    /// </summary>
    public class AttachmentImageCacheFactory : ICacheKeyFactory
    {
        public string GetKey(ImageSource imageSource, object bindingContext)
        {
            string url = null;
            if (bindingContext is Attachment attachment)
                url = attachment.Url;
            else if (bindingContext is AttachmentViewModel attachmentViewModel)
                url = attachmentViewModel.Attachment?.Url;

            return url != null ? CacheKeyHelper.StripQuery(url) : CacheKeyHelper.KeyOf(imageSource);
        }
    }
}
