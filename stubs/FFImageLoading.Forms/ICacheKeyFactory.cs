// Stand-in for FFImageLoading.Forms.ICacheKeyFactory (FFImageLoading.Forms): gives the cache key of an image
// from its source and the image's binding context.
using Xamarin.Forms;

namespace FFImageLoading.Forms
{
    public interface ICacheKeyFactory
    {
        string GetKey(ImageSource imageSource, object bindingContext);
    }
}
