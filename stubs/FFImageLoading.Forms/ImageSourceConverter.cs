// Stand-in for FFImageLoading.Forms.ImageSourceConverter (FFImageLoading.Forms): turns "resource://Name.Of.Resource"
// into an embedded-resource source, http(s) addresses into a URI source and anything else into a file source.
using System;
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public class ImageSourceConverter : TypeConverter
    {
        public override object ConvertFromInvariantString(string value)
        {
            if (value == null)
                return null;

            var text = value.Trim();
            if (text.StartsWith("resource://", StringComparison.OrdinalIgnoreCase))
                return new EmbeddedResourceImageSource(new Uri(text));

            if (Uri.TryCreate(text, UriKind.Absolute, out var uri) && (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps))
                return new UriImageSource { Uri = uri };

            return new FileImageSource { File = text };
        }
    }
}
