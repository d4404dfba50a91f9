/*
 * Produces a 200 by 200 preview image for a video file path, first through ThumbnailUtils and, if
 * that throws, by reading the first frame with MediaMetadataRetriever. Either bitmap is encoded as
 * PNG and wrapped as a Xamarin.Forms ImageSource.
 */
using System.Collections.Generic;
using System.IO;
using Android.Graphics;
using Android.Media;
using Android.Util;
using TelraNia.Interfaces;
using Xamarin.Forms;

namespace TelraNia.Droid.DependencyServices
{
    public class VideoThumbnailServiceDroid : IVideoThumbnailService
    {
        public ImageSource GenerateThumbImage(string uri)
        {
            try
            {
                ImageSource imageSource;

                Java.IO.File file = new Java.IO.File(uri);
                var size = new Android.Util.Size(200, 200);
                Bitmap bitmap = ThumbnailUtils.CreateVideoThumbnail(file, size, null);
                
                using (var stream = new MemoryStream())
                {
                    // PNG is lossless, so the quality argument of 0 does not reduce detail.
                    bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    byte[] bitmapData = stream.ToArray();

                    // The bytes are copied out and each stream request builds a new MemoryStream
                    // over them, so the source stays readable after the using block disposes the
                    // encoding stream.
                    imageSource = ImageSource.FromStream(() => new MemoryStream(bitmapData));
                }

                return imageSource;
            }
            catch
            {
                MediaMetadataRetriever media = new MediaMetadataRetriever();
                media.SetDataSource(uri, new Dictionary<string, string>());

                Bitmap bitmap = media.GetFrameAtTime(0);
                if (bitmap == null)
                    return null;

                ImageSource imageSource;
                using (var stream = new MemoryStream())
                {
                    bitmap.Compress(Bitmap.CompressFormat.Png, 0, stream);
                    byte[] bitmapData = stream.ToArray();

                    imageSource = ImageSource.FromStream(() => new MemoryStream(bitmapData));
                }

                return imageSource;
            }
            
        }
    }
}
