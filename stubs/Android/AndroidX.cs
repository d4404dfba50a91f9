// Stand-in for the AndroidX libraries that the Android part uses: NotificationCompat.Builder and
// NotificationManagerCompat (AndroidX.Core.App), ContextCompat and FileProvider (AndroidX.Core.Content),
// ResourcesCompat (AndroidX.Core.Content.Resources), AppCompatActivity and ConstraintLayout.
using System;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;

namespace AndroidX.Core.App
{
    public class NotificationCompat : Java.Lang.Object
    {
        public class Builder : Java.Lang.Object
        {
            readonly Notification _notification = new Notification();

            public Builder(Context context, string channelId) => _notification.ChannelId = channelId;

            public Builder SetChannelId(string channelId) { _notification.ChannelId = channelId; return this; }
            public Builder SetSmallIcon(int icon) { _notification.SmallIcon = icon; return this; }
            public Builder SetContentTitle(string title) { _notification.ContentTitle = title; return this; }
            public Builder SetContentText(string text) { _notification.ContentText = text; return this; }
            public Builder SetSubText(string text) { _notification.SubText = text; return this; }
            public Builder SetVibrate(long[] pattern) { _notification.Vibrate = pattern; return this; }
            public Builder SetAutoCancel(bool autoCancel) { _notification.AutoCancel = autoCancel; return this; }
            public Builder SetOngoing(bool ongoing) { _notification.Ongoing = ongoing; return this; }
            public Builder SetGroup(string groupKey) { _notification.Group = groupKey; return this; }
            public Builder SetPriority(int priority) { _notification.Priority = priority; return this; }
            public Builder SetVisibility(int visibility) { _notification.Visibility = visibility; return this; }
            public Builder SetColor(int argb) { _notification.Color = argb; return this; }
            public Builder SetSound(Android.Net.Uri sound) { _notification.Sound = sound; return this; }
            public Builder SetContentIntent(PendingIntent intent) { _notification.ContentIntent = intent; return this; }

            public Builder SetLights(int argb, int onMs, int offMs)
            {
                _notification.LightColor = argb;
                _notification.LightOnMs = onMs;
                _notification.LightOffMs = offMs;
                return this;
            }

            public Builder SetFullScreenIntent(PendingIntent intent, bool highPriority)
            {
                _notification.FullScreenIntent = intent;
                _notification.FullScreenHighPriority = highPriority;
                return this;
            }

            /// <summary>
            /// Build returns the one Notification the builder fills, so setters called after Build
            /// change it too; AndroidX's Build makes a new Notification on each call.
            /// </summary>
            public Notification Build() => _notification;
        }
    }

    public class NotificationManagerCompat : Java.Lang.Object
    {
        /// <summary>Whether the user lets the app post notifications (its switch in the phone's settings).</summary>
        public static bool Enabled { get; set; } = true;

        public static NotificationManagerCompat From(Context context) => new NotificationManagerCompat();

        public bool AreNotificationsEnabled() => Enabled;
    }
}

namespace AndroidX.Core.Content
{
    public static class ContextCompat
    {
        public static Drawable GetDrawable(Context context, int id) => context.Resources.GetDrawable(id);

        public static int GetColor(Context context, int id) => context.Resources.GetColor(id);
    }

    /// <summary>Content URIs for the app's files: content://authority/files/relative-path.</summary>
    public class FileProvider : Java.Lang.Object
    {
        /// <summary>
        /// Only the app's internal and external files directories are roots here, both mapped to
        /// the files path; AndroidX reads its roots and their names from the provider's XML paths
        /// resource.
        /// </summary>
        public static Android.Net.Uri GetUriForFile(Context context, string authority, Java.IO.File file)
        {
            var path = file.AbsolutePath;
            var roots = new[] { context.FilesDir.AbsolutePath, context.GetExternalFilesDir(null).AbsolutePath };
            foreach (var root in roots)
            {
                var full = System.IO.Path.GetFullPath(root);
                if (path.StartsWith(full, StringComparison.Ordinal))
                    return Android.Net.Uri.Parse("content://" + authority + "/files/" + path.Substring(full.Length).TrimStart('/'));
            }

            throw new ArgumentException("Failed to find configured root that contains " + path);
        }
    }
}

namespace AndroidX.Core.Content.Resources
{
    public static class ResourcesCompat
    {
        /// <summary>
        /// The theme argument is ignored here; AndroidX applies it when loading the drawable.
        /// </summary>
        public static Drawable GetDrawable(Android.Content.Res.Resources res, int id, Android.Content.Res.Resources.Theme theme) => res.GetDrawable(id);
    }
}

namespace AndroidX.AppCompat.App
{
    public class AppCompatActivity : Activity
    {
    }
}

namespace AndroidX.ConstraintLayout.Widget
{
    public class ConstraintLayout : Android.Views.ViewGroup
    {
        public ConstraintLayout(Context context) : base(context)
        {
        }
    }
}
