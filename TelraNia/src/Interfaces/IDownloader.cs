/*
 * Starts a download by URL and reports progress and completion through settable callback
 * properties rather than events.
 */
using System;

namespace TelraNia.Interfaces
{
    public interface IDownloader
    {
        void DownloadFile(string url);
        Action<DownloadEventArgs> OnFileDownloaded
        {
            get; set;
        }
        Action<DownloadProgressEventArgs> OnFileDownloadProgress
        {
            get; set;
        }
    }
}
