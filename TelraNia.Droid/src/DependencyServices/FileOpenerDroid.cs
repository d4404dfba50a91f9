/*
 * Opens a local file in whichever app handles its type. The path is wrapped in a content URI from
 * the app's FileProvider, and the content resolver supplies the MIME type. An ACTION_VIEW intent
 * then starts with read access granted on that URI. The returned ValueTask is already complete.
 */
using TelraNia.Interfaces;
using System.Threading.Tasks;
using Android.Content;
using Android.Content.PM;
using Java.IO;
using AndroidX.Core.Content;
using Xamarin.Forms;

[assembly: Dependency(typeof(TelraNia.Droid.DependencyServices.FileOpenerDroid))]
namespace TelraNia.Droid.DependencyServices
{
	public class FileOpenerDroid : IFileOpener
    {
		public ValueTask OpenAsync(string filePath)
		{
			var context = Android.App.Application.Context;
			var file = new Java.IO.File(filePath);
			// The authority must match a FileProvider declared for this package. A path outside
			// the provider's configured folders makes GetUriForFile throw.
			var uri = FileProvider.GetUriForFile(context, context.PackageName + ".fileprovider", file);
			var mimeType = context.ContentResolver?.GetType(uri);
			var intent = new Intent(Intent.ActionView);
			intent.SetDataAndType(uri, mimeType);
			// NewTask is needed because the activity is started from the application context
			// rather than an activity.
			intent.AddFlags(ActivityFlags.GrantReadUriPermission | ActivityFlags.NewTask);
			context.StartActivity(intent);
			return new ValueTask();
		}
	}
}
