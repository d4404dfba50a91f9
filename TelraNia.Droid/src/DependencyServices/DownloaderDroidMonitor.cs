/*
 * Polls DownloadManager every 200 ms for one download id. On each poll it forwards a percentage to
 * the progress callback. It calls the completion callback once the status becomes Failed or
 * Successful. Each poll queries by id, reads bytes so far, total size, status and local URI, and
 * takes the reported file path from that URI. An exception inside a poll is swallowed and the
 * timer keeps running.
 */
using System;
using Android.App;
using Android.Database;
using Java.Lang;
using TelraNia.Interfaces;
using Xamarin.Forms;

namespace TelraNia.Droid.DependencyServices
{
	public class DownloaderDroidMonitor
	{
		readonly long _downloadId;
		string _pathToNewFile;
		readonly Action<DownloadProgressEventArgs> _onFileDownloadProgress;
		readonly Action<DownloadEventArgs> _onFileDownloaded;

		public DownloaderDroidMonitor(long downloadId, string pathToNewFile, Action<DownloadProgressEventArgs> onFileDownloadProgress, Action<DownloadEventArgs> onFileDownloaded)
		{
			_downloadId = downloadId;
			_pathToNewFile = pathToNewFile;
			_onFileDownloadProgress = onFileDownloadProgress;
			_onFileDownloaded = onFileDownloaded;
		}

		public void Start()
		{
			// Device.StartTimer repeats the lambda while it returns true. It returns false only
			// right after the completion callback has run.
			Device.StartTimer(TimeSpan.FromMilliseconds(200), () =>
			{
				try
				{
					var status = ComputeDownloadStatus();

					var finished = status == DownloadStatus.Failed || status == DownloadStatus.Successful;
					if (!finished)
					{
						return true;
					}

					var success = status == DownloadStatus.Successful;
					_onFileDownloaded?.Invoke(new DownloadEventArgs(success, _pathToNewFile));
					return false;
				}
				catch (System.Exception)
				{
					// Any exception, including one thrown by a callback, keeps the timer alive so
					// the next poll tries again.
					return true;
				}
			});
		}

		DownloadStatus ComputeDownloadStatus()
		{
			var filter = new Android.App.DownloadManager.Query();
			filter.SetFilterById(_downloadId);
			var downloadManager = Android.App.DownloadManager.FromContext(Android.App.Application.Context);
			var cursor = downloadManager?.InvokeQuery(filter);

			// With no download manager or no cursor, the download counts as still pending, so
			// polling continues.
			if (cursor == null)
			{
				return DownloadStatus.Pending;
			}

			// A missing row means the download was cancelled or removed, so it counts as failed.
			if (!cursor.MoveToFirst())
			{
				cursor.Close();
				return DownloadStatus.Failed;
			}

			long bytesSoFar;
			long totalSize;
			Android.App.DownloadStatus status;

			try
			{
				bytesSoFar = cursor.GetLong(cursor.GetColumnIndexOrThrow("bytes_so_far"));
				totalSize = cursor.GetInt(cursor.GetColumnIndexOrThrow("total_size"));
				status = (Android.App.DownloadStatus)cursor.GetInt(cursor.GetColumnIndex("status"));

				var uriString = cursor.GetString(cursor.GetColumnIndex("local_uri"));

				if (uriString != null && System.Uri.TryCreate(uriString, UriKind.Absolute, out var uri))
				{
					// The local URI is where the file actually landed, and its path replaces the
					// one passed in, so the completion callback reports it.
					_pathToNewFile = uri.AbsolutePath;
				}
			}
			finally
			{
				cursor.Close();
			}

			// Percentage of bytes received: 512 of 2048 bytes gives 25. A total of zero makes the
			// decimal division throw, which Start's catch swallows, so that poll reports nothing.
			var progress = (decimal)bytesSoFar / totalSize * 100;

			_onFileDownloadProgress?.Invoke(new DownloadProgressEventArgs((double)progress));
			return status;
		}
	}
}
