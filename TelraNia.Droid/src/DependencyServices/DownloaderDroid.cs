/*
 * Starts a file download through Android's DownloadManager and reports the outcome through the two
 * callback properties. DownloadFile picks a target file in the app's download folder and enqueues
 * the request. It then hands the id, the path and both callbacks to a DownloaderDroidMonitor,
 * which polls until the download ends. The callbacks must be set before DownloadFile runs, because
 * the monitor gets the values they hold at that moment. Each early failure calls OnFileDownloaded
 * with success false.
 */
using System;
using System.IO;
using Android.App;
using Android.Content;
using Android.Net;
using Android.OS;
using Xamarin.Forms;
using TelraNia.Interfaces;
using Android.Runtime;

[assembly: Dependency(typeof(TelraNia.Droid.DependencyServices.DownloaderDroid))]
namespace TelraNia.Droid.DependencyServices
{
	public class DownloaderDroid : IDownloader
    {
		public Action<DownloadEventArgs> OnFileDownloaded { get; set; }
		public Action<DownloadProgressEventArgs> OnFileDownloadProgress { get; set; }

		string _pathToNewFile;

		public void DownloadFile(string url)
        {
            var uri = Android.Net.Uri.Parse(url);
			if (uri == null) { Fail(); return; }

			// The file name is the last segment of the URI path, so a URL ending in
			// /files/report.pdf saves as report.pdf.
			string fileName = System.IO.Path.GetFileName(uri.Path);
			if (fileName == null) { Fail(); return; }

			var directory = GetDownloadDirectory();
            directory.Mkdirs();
			var downloadDestination = Android.Net.Uri.FromFile(new Java.IO.File(directory, fileName));
            if (downloadDestination == null) { Fail(); return; }

			// Fail reads this field, so a failure from here on reports the new destination path.
			_pathToNewFile = downloadDestination.Path;
			var downloadManager = DownloadManager.FromContext(Android.App.Application.Context);
			if (downloadManager == null) { Fail(); return; }

            DownloadManager.Request request = new DownloadManager.Request(uri);
            request.SetNotificationVisibility(DownloadVisibility.Visible);
            request.SetDestinationUri(downloadDestination);
            request.SetTitle("Download title");
            request.SetDescription("Download description");
			var downloadId = downloadManager.Enqueue(request);

			// The monitor receives copies of the current callback values, so reassigning the
			// properties later does not affect this download.
			var downloaderDroidMonitor = new DownloaderDroidMonitor(downloadId, _pathToNewFile, OnFileDownloadProgress, OnFileDownloaded);
			downloaderDroidMonitor.Start();
		}

        /// <summary>
        /// Uses the app's external Downloads folder while external storage is mounted, and the
        /// internal files folder otherwise.
        /// </summary>
        static Java.IO.File GetDownloadDirectory()
        {
            Context appContext = Android.App.Application.Context;
            if (!Android.OS.Environment.MediaMounted.Equals(Android.OS.Environment.ExternalStorageState))
            {
                return appContext.FilesDir;
            }
            else
            {
                return appContext.GetExternalFilesDir(Android.OS.Environment.DirectoryDownloads);
            }
        }

		void Fail()
		{
			OnFileDownloaded?.Invoke(new DownloadEventArgs(false, _pathToNewFile));
		}
	}
}
