/*
 * Sets up Android notification channels, each tied to a custom sound, once per app version. The
 * constructor uses the versioned alert channel as a marker: if it is missing, bundled raw sounds
 * are copied into the app's external notifications media directory and handed to the media
 * scanner, and the channels are created only after every copied path has been reported scanned.
 * Channel creation first deletes all existing channels, then registers ten channels whose ids
 * carry the current app version suffix. Each channel's sound is looked up by title in the ringtone
 * index, falling back to a raw resource URI and then to the device's default notification sound.
 * Code posting notifications must pass a channel constant through GetVersionedChannelId to reach
 * these channels.
 */
using System;
using Android.Content;
using Android.Media;
using System.IO;
using Android.App;
using Java.IO;
using Android.OS;
using Android.Database;
using Android.Net;
using TelraNia.Helpers;
using Xamarin.Essentials;
using System.Collections.Generic;

namespace TelraNia.Droid
{
    /// <summary>
    /// Wraps the given context so that system services and resources are resolved through it.
    /// </summary>
    public class NotificationHelper : ContextWrapper
    {
        /// <summary>
        /// These are unversioned ids. The real channel ids are formed as
        /// "&lt;constant&gt;_&lt;CurrentVersion&gt;", so each app version gets its own channel set.
        /// </summary>
        public const string DEFAULT_CHANNEL = "default";
        public const string ALARM_CHANNEL = "alarm";
        public const string ALERT_CHANNEL = "alert";
        public const string SOS_CHANNEL = "sos";
        public const string SILENT_CHANNEL = "silent";
        public const string MISSION_REMINDER_CHANNEL = "missionReminder";
        public const string MISSION_ALARM_CHANNEL = "missionAlarm";
        public const string POSITIONING_CHANNEL = "positioning";
        public const string COMMENT_CHANNEL = "comment";
        public const string UPDATE_CHANNEL = "update";
        private static readonly string Tag = "***NotificationHelper***";
        private readonly Context context;
        private readonly string _notificationsDir;

        /// <summary>
        /// Shared by every channel so their sounds play as notification sonification.
        /// </summary>
        private readonly AudioAttributes notificationAudioAttributes = new AudioAttributes.Builder()
                                                                                   .SetContentType(AudioContentType.Sonification)
                                                                                   .SetUsage(AudioUsageKind.Notification)
                                                                                   .Build();
        public NotificationHelper(Context context) : base(context)
        {
            this.context = context;
            _notificationsDir = GetNotificationsDir();
            // Only the alert channel is checked, as a marker for the whole set. Below API 26 the
            // check reports true, so older devices skip both copying and scanning.
            var hasChannels = CheckChannelExists(GetVersionedChannelId(ALERT_CHANNEL));

            Console.WriteLine($"{Tag} HasChannels: {hasChannels},  IsFirstLaunchForCurrentBuild {VersionTracking.IsFirstLaunchForCurrentBuild}");
            if (hasChannels)
            {
                // don't need to set up because it's not first launch
                return;
            }

            Console.WriteLine($"{Tag}  setup sound and create channels");
            // Channels are created in the scan callback, not here, so the copied sounds are in the
            // ringtone index when GetSoundUri searches it. The callback is asynchronous, so the
            // constructor returns before the channels exist.
            var files = CopySoundToExternalDir();
            ScanMedia(files, () =>
              {
                  Console.WriteLine($"{Tag}  Media scanned, create channels");
                  CreateChannels();
              });
        }

        /// <summary>
        /// Returns true on devices without channel support, so callers treat them as already set
        /// up.
        /// </summary>
        private bool CheckChannelExists(string versionedChannelId)
        {
            var exists = true;
            if (Build.VERSION.SdkInt < BuildVersionCodes.O)   //26
            {
                return exists;
            }

            using (var manager = (NotificationManager)GetSystemService(NotificationService))
            {
                var channel = manager.GetNotificationChannel(versionedChannelId);
                if (channel == null)
                {
                    exists = false;
                }

                return exists;
            }
        }

        private void CreateChannels()
        {
            try
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)  //26
                {
                    Console.WriteLine($"{Tag} Start CreateChannels");

                    using (var manager = (NotificationManager)GetSystemService(NotificationService))
                    {
                        // Removes every channel, including those from earlier versions whose ids
                        // have an older suffix. A channel's sound can't be changed once it is
                        // created, so only fresh ids can carry new sounds.
                        DeleteExistingChannels(manager);

                        // Channels with Max importance (alarm, SOS, mission alarm) also bypass Do
                        // Not Disturb, because CreateChannel sets that from the importance.
                        CreateChannel(manager, DEFAULT_CHANNEL, "Default Channel", Android.App.NotificationImportance.High, notificationAudioAttributes, (int)Android.Graphics.Color.Green, GetSoundUri("Sonar"));
                        CreateChannel(manager, ALARM_CHANNEL, "Alarm Channel", Android.App.NotificationImportance.Max, notificationAudioAttributes, (int)Android.Graphics.Color.Red, GetSoundUri("Sinus"));
                        CreateChannel(manager, ALERT_CHANNEL, "Alert Channel", Android.App.NotificationImportance.High, notificationAudioAttributes, (int)Android.Graphics.Color.Yellow, GetSoundUri("Bell"));
                        CreateChannel(manager, SOS_CHANNEL, "SOS Channel", Android.App.NotificationImportance.Max, notificationAudioAttributes, (int)Android.Graphics.Color.Red, GetSoundUri("Sinus"));
                        CreateChannel(manager, SILENT_CHANNEL, "Silent Channel", Android.App.NotificationImportance.High, notificationAudioAttributes, (int)Android.Graphics.Color.Red, GetSoundUri("Silence"));
                        CreateChannel(manager, MISSION_REMINDER_CHANNEL, "Mission Reminder Channel", Android.App.NotificationImportance.High, notificationAudioAttributes, (int)Android.Graphics.Color.Green, GetSoundUri("Bell"));
                        CreateChannel(manager, MISSION_ALARM_CHANNEL, "Mission Alarm Channel", Android.App.NotificationImportance.Max, notificationAudioAttributes, (int)Android.Graphics.Color.Red, GetSoundUri("Sinus"));
                        CreateChannel(manager, POSITIONING_CHANNEL, "Positioning Channel", Android.App.NotificationImportance.High, notificationAudioAttributes, (int)Android.Graphics.Color.Green, GetSoundUri("Gong"));
                        CreateChannel(manager, COMMENT_CHANNEL, "Comment Channel", Android.App.NotificationImportance.High, notificationAudioAttributes, (int)Android.Graphics.Color.Green, GetSoundUri("Droplet"));
                        CreateChannel(manager, UPDATE_CHANNEL, "Update Channel", Android.App.NotificationImportance.High, notificationAudioAttributes, (int)Android.Graphics.Color.Green, GetSoundUri("Gong"));
                    }
                }
            }
            catch (System.Exception e)
            {
                // Errors are logged and swallowed. Channels created before the failure stay in
                // place, and the rest are missing until the marker check fails again on a later
                // launch.
                Console.WriteLine($"{Tag} CreateChannels error: {e.Message}");
            }
            finally
            {
                Console.WriteLine($"{Tag} CreateChannels completed");
            }
        }

        private void DeleteExistingChannels(NotificationManager manager)
        {
            Console.WriteLine($"{Tag} start delete channels");
            foreach (var channel in manager.NotificationChannels)
            {
                manager.DeleteNotificationChannel(channel.Id);
            }
            Console.WriteLine($"{Tag} end delete channels");

        }

        public string GetNotificationsDir()
        {
            return GetDir(Android.OS.Environment.DirectoryNotifications);
        }

        public string GetMediaDir()
        {
            return GetDir();
        }

        /// <summary>
        /// Uses the first external media directory, or a child named directoryType under it.
        /// Returns an empty string when the device reports no such directory.
        /// </summary>
        private string GetDir(string directoryType = null)
        {
            var dirs = context.GetExternalMediaDirs();
            if (dirs == null || dirs.Length == 0)
            {
                return string.Empty;
            }

            using (var primaryDir = dirs[0])
            {
                // Only the Java file wrappers are disposed. The path string is read before
                // disposal and stays valid.
                using (var directory = directoryType == null ? primaryDir : new Java.IO.File(primaryDir, directoryType))
                {
                    return directory.AbsolutePath;
                }
            }
        }

        /// <summary>
        /// For example, "alert" becomes "alert_" followed by VersionTracking.CurrentVersion.
        /// </summary>
        public string GetVersionedChannelId(string unversionedId) => $"{unversionedId}_{VersionTracking.CurrentVersion}";

        private void CreateChannel(NotificationManager manager, string id, string name, NotificationImportance importance, AudioAttributes audioAttributes, int lightColor, Android.Net.Uri soundResourceUri)
        {
            id = GetVersionedChannelId(id);
            var channel = new NotificationChannel(id, name, importance)
            {
                LightColor = lightColor,
                LockscreenVisibility = NotificationVisibility.Public,
            };

            channel.SetSound(soundResourceUri, audioAttributes);
            // Do Not Disturb is bypassed only at Max importance. High-importance channels respect
            // it.
            channel.SetBypassDnd(importance == NotificationImportance.Max);

            manager.CreateNotificationChannel(channel);
        }

        /// <summary>
        /// Lookup order: ringtone titles of the given type, then a raw resource URI, then the
        /// user's default notification sound.
        /// </summary>
        public Android.Net.Uri GetSoundUri(string fileName, RingtoneType ringtoneType = RingtoneType.Notification)
        {
            using (RingtoneManager manager = new RingtoneManager(context))
            {
                manager.SetType(ringtoneType);

                ICursor cursor = manager.Cursor;
                while (cursor.MoveToNext())
                {
                    string fileTitle = cursor.GetString(RingtoneManager.TitleColumnIndex).ToLower();
                    // Titles are compared in lower case against the prefix used when copying. For
                    // example, "Bell" matches a title containing "jalrenix - bell".
                    if (fileTitle.Contains("jalrenix - " + fileName.ToLower()))
                    {
                        // Position is the cursor's current row, so this returns the URI of the
                        // first matching title.
                        return manager.GetRingtoneUri(cursor.Position);
                    }
                }

                // The raw URI is built without checking that the resource exists, so it is
                // non-null unless building it throws. The default-sound fallback below is reached
                // only in that case.
                var soundFromRaw = GetSoundFromRaw(fileName);
                if (soundFromRaw != null)
                {
                    return soundFromRaw;
                }

                Console.WriteLine($"{Tag} Could not find file: jalrenix - " + fileName.ToLower());
                return RingtoneManager.GetActualDefaultRingtoneUri(context, RingtoneType.Notification);
            }
        }

        private Android.Net.Uri GetSoundFromRaw(string fileName)
        {
            try
            {
                var pathPrefix = context.PackageName;
                return Android.Net.Uri.Parse("android.resource://" + pathPrefix + "/raw/" + fileName.ToLower());
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Android phones read sounds from a separate directory that is scanned for music.
        /// </summary>
        private List<string> CopySoundToExternalDir()
        {
            List<string> fileNames = new List<string>();
            try
            {
                using (Java.IO.File directory = new Java.IO.File(_notificationsDir))
                {
                    directory.Mkdirs();

                    var sounds = AppConfig.AvailableSounds;
                    foreach (var sound in sounds)
                    {
                        // workaround to avoid android: letting users choose notification sound from a list.
                        // It works this way on file names
                        var fileName = $"JalreNix - {char.ToUpperInvariant(sound[0])}{sound.Substring(1)}.mp3";
                        var destFilePath = _notificationsDir + "/" + fileName;
                        // The path is recorded before its copy is attempted, so a failed copy
                        // still leaves its path in the returned list.
                        fileNames.Add(destFilePath);

                        // An unknown name gives id 0, and opening that resource throws. The catch
                        // below then ends the loop, so no later sounds are copied.
                        var resIdMp3 = context.Resources.GetIdentifier(sound, "raw", context.PackageName);
                        System.IO.Stream s = context.Resources.OpenRawResource(resIdMp3);
                        using (BinaryReader r = new BinaryReader(s))
                        using (BinaryWriter w = new BinaryWriter(new FileStream(destFilePath, FileMode.Create)))
                        {
                            // Copies in 2048-byte chunks until Read returns 0. FileMode.Create
                            // overwrites files left by an earlier setup.
                            byte[] data = new byte[2048];
                            int read = 0;
                            while ((read = r.Read(data, 0, data.Length)) > 0)
                            {
                                w.Write(data, 0, read);
                            }

                            w.Close();
                            r.Close();
                        }
                    }
                }
            }
            catch (System.Exception e)
            {
                Console.WriteLine($"{Tag} CopySoundToExternalDir error: {e.Message}");
            }

            // May be partial after an error. Callers get whatever paths were added before it.
            return fileNames;
        }

        private void ScanMedia(List<string> paths, Action callback)
        {
            // The listener counts scan completions against the number of paths, so channel
            // creation waits for all of them.
            var mediaScanCompletedListener = new OnScanCompletedCallback(paths.Count, callback);
            try
            {
                // Null MIME types let the scanner infer the type from the .mp3 extension. If this
                // call throws, the exception is swallowed and the callback never runs, so no
                // channels are created on this launch.
                MediaScannerConnection.ScanFile(context, paths.ToArray(), null, mediaScanCompletedListener);
            }
            catch { }
        }

        /// <summary>
        /// Collects scan completions for one batch and runs the callback when the batch is
        /// complete.
        /// </summary>
        private class OnScanCompletedCallback : Java.Lang.Object, MediaScannerConnection.IOnScanCompletedListener
        {
            private readonly List<string> completed;
            private readonly int length;
            private readonly Action callback;

            public OnScanCompletedCallback(int length, Action callback)
            {
                completed = new List<string>();
                this.length = length;
                this.callback = callback;
            }

            /// <summary>
            /// The scanner calls this once per scanned path. The callback runs when the count
            /// equals length, so with zero paths it never runs.
            /// </summary>
            public void OnScanCompleted(string path, Android.Net.Uri uri)
            {
                completed.Add(path);
                if (completed.Count == length)
                {
                    callback.Invoke();
                }
            }
        }
    }
}
