/*
 * Builds a thumbnail ImageSource from a video located by a URI string.
 */
using Xamarin.Forms;

namespace TelraNia.Interfaces
{
    public interface IVideoThumbnailService
    {
        ImageSource GenerateThumbImage(string uri);
    }
}
