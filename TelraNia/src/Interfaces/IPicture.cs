/*
 * Stores images on disk by id and returns file paths, including the profile picture's path.
 */
using Xamarin.Forms;

namespace TelraNia.Interfaces
{
    public interface IPicture
    {
        void SavePictureToDisk(ImageSource imgSrc, string id);
        string GetPictureFromDisk(string id);
        string GetProfilePictureFilePath();
    }
}
