using System;
using FFImageLoading.Forms;
using Xamarin.Forms;

namespace TelraNia.Helpers.CacheFactories
{
    /// <summary>
    /// Profile photos come as signed URLs whose query string changes on every request. Caching
    /// them under the URL without its query keeps one cache entry per photo.
    /// </summary>
    public class ProfileImageCacheFactory : ICacheKeyFactory
    {
        public string GetKey(ImageSource imageSource, object bindingContext)
        {
            return CacheKeyHelper.KeyOf(imageSource);
        }
    }

    internal static class CacheKeyHelper
    {
        /// <summary>
        /// The source's URL or file path without any query string; null for other sources, which
        /// then keep the default key.
        /// </summary>
        internal static string KeyOf(ImageSource imageSource)
        {
            switch (imageSource)
            {
                case UriImageSource uriSource when uriSource.Uri != null:
                    return StripQuery(uriSource.Uri.ToString());
                case FileImageSource fileSource:
                    return fileSource.File;
                default:
                    return null;
            }
        }

        internal static string StripQuery(string url)
        {
            if (url == null)
                return null;
            var index = url.IndexOf("?", StringComparison.Ordinal);
            return index < 0 ? url : url.Substring(0, index);
        }
    }
}
