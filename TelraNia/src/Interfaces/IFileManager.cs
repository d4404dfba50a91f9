using System;

namespace TelraNia.Interfaces
{
    /// <summary>
    /// Event args for file download
    /// </summary>
    public class DownloadEventArgs : EventArgs
    {
        /// <summary>
        /// Downloaded file path
        /// </summary>
        public string FilePath { get; }

        /// <summary>
        /// Flag indicating whether the file was downloaded or not
        /// </summary>
        public bool FileSaved { get; }

        /// <summary>
        /// Arguments are taken flag first, then path, which is the reverse of the property order.
        /// </summary>
        public DownloadEventArgs(bool fileSaved, string filePath)
        {
            FilePath = filePath;
            FileSaved = fileSaved;
        }
    }

    /// <summary>
    /// Download event args with progress
    /// </summary>
    public class DownloadProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Stored as given, with no clamping or range check.
        /// </summary>
        public double Progress { get; }

        public DownloadProgressEventArgs(double progress)
        {
            Progress = progress;
        }
    }
}
