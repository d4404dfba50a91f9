// Stand-in for Plugin.Media's CrossMedia.Current. The phone has no camera and no gallery to pick
// from: every capability is off and every take/pick is cancelled (null, or an empty list), unless a
// test or the host hands in files (paths) through HandedInFiles. Then the capabilities are on and
// each take/pick gives the next file handed in (a multi-pick takes all of them).
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading.Tasks;
using Plugin.Media.Abstractions;

namespace Plugin.Media
{
    public static class CrossMedia
    {
        public static IMedia Current { get; } = new NoCameraMedia();

        /// <summary>The files the user takes or picks next, in order.</summary>
        public static ConcurrentQueue<string> HandedInFiles { get; } = new ConcurrentQueue<string>();

        sealed class NoCameraMedia : IMedia
        {
            static bool HasInput => !HandedInFiles.IsEmpty;

            public bool IsCameraAvailable => HasInput;
            public bool IsTakePhotoSupported => HasInput;
            public bool IsTakeVideoSupported => HasInput;
            public bool IsPickPhotoSupported => HasInput;
            public bool IsPickVideoSupported => HasInput;

            public Task<bool> Initialize() => Task.FromResult(true);

            public Task<MediaFile> TakePhotoAsync(StoreCameraMediaOptions options) => Task.FromResult(Next());

            public Task<MediaFile> TakeVideoAsync(StoreVideoOptions options) => Task.FromResult(Next());

            public Task<MediaFile> PickVideoAsync() => Task.FromResult(Next());

            public Task<List<MediaFile>> PickPhotosAsync(PickMediaOptions options)
            {
                var files = new List<MediaFile>();
                for (var file = Next(); file != null; file = Next())
                    files.Add(file);
                return Task.FromResult(files);
            }

            static MediaFile Next() => HandedInFiles.TryDequeue(out var path) ? new MediaFile(path) : null;
        }
    }
}
