// Stands in for the Android part's NotificationServiceDroid and DownloaderDroid: notifications are posted to the
// phone's notification list (the host or a test reads it), mission reminders are alarms that post theirs when due,
// and downloads really fetch the file into the phone's download folder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using AlertDto = TelraNia.Models.AlertDto;
using Xamarin.Forms;

namespace Phone
{
    public class PostedNotification
    {
        public string Title { get; set; }

        public string Message { get; set; }

        public AlertDto Alert { get; set; }

        public long MissionId { get; set; }

        public string ButtonAddress { get; set; }
    }

    public class PhoneNotificationService : INotificationService
    {
        readonly Dictionary<long, (DateTime Due, Timer Alarm)> _reminders = new Dictionary<long, (DateTime, Timer)>();

        // The notifications now in the phone's notification list, oldest first.
        public List<PostedNotification> Posted { get; } = new List<PostedNotification>();

        // The user may turn the app's notifications off in the phone's settings.
        public bool NotificationsAllowed { get; set; } = true;

        // Do-not-disturb access, which the user has not granted yet.
        public bool PolicyAccessGranted { get; set; }

        public int PolicySettingsOpened { get; private set; }

        public int VolumeResets { get; private set; }

        // The mission reminders set, by mission id, with the time each is due.
        public IReadOnlyDictionary<long, DateTime> Reminders
        {
            get
            {
                lock (_reminders)
                    return _reminders.ToDictionary(r => r.Key, r => r.Value.Due);
            }
        }

        public Task<bool> RegisterNotifications() => Task.FromResult(true);

        public Task<bool> HasRegisteredForNotifications() =>
            Task.FromResult(!string.IsNullOrEmpty(DependencyService.Get<IDeviceIdentifiers>().GetPushToken()));

        public Task<bool> HasAllowedNotifications() => Task.FromResult(NotificationsAllowed);

        // One alarm per mission: setting it again replaces the earlier one.
        public Task<bool> AddMissionReminder(DateTime reminder, long missionId, long customerId, string missionTitle)
        {
            var notification = new PostedNotification
            {
                Title = TranslationManager.Translate("MissionReminderNotificationTitle"),
                Message = missionTitle + " " + TranslationManager.Translate("ExpiresSoon"),
                MissionId = missionId
            };
            var wait = new DateTimeOffset(reminder) - DateTimeOffset.Now;
            lock (_reminders)
            {
                if (_reminders.TryGetValue(missionId, out var earlier))
                    earlier.Alarm.Dispose();
                var alarm = new Timer(_ =>
                {
                    lock (_reminders)
                        _reminders.Remove(missionId);
                    Post(notification, 0);
                }, null, wait < TimeSpan.Zero ? TimeSpan.Zero : wait, Timeout.InfiniteTimeSpan);
                _reminders[missionId] = (reminder, alarm);
            }

            return Task.FromResult(true);
        }

        public void DeleteMissionReminder(long missionId)
        {
            lock (_reminders)
            {
                if (_reminders.TryGetValue(missionId, out var reminder))
                {
                    reminder.Alarm.Dispose();
                    _reminders.Remove(missionId);
                }
            }
        }

        public void ShowLocalNotification(AlertDto alert, object originalMessageData) =>
            Post(new PostedNotification { Title = alert.Title, Message = alert.Message, Alert = alert }, 0);

        public Task ShowInfoNotification(string title, string message, int removeAfterSeconds = 0)
        {
            Post(new PostedNotification { Title = title, Message = message }, removeAfterSeconds);
            return Task.CompletedTask;
        }

        public Task ShowFlicNoActionInfoNotification(string title, string message, int removeAfterSeconds = 0, string buttonId = "")
        {
            Post(new PostedNotification { Title = title, Message = message, ButtonAddress = buttonId }, removeAfterSeconds);
            return Task.CompletedTask;
        }

        // Posts while the app's notifications are allowed; a positive removeAfterSeconds takes it away again after that time.
        void Post(PostedNotification notification, int removeAfterSeconds)
        {
            if (!NotificationsAllowed)
                return;
            lock (Posted)
                Posted.Add(notification);
            if (removeAfterSeconds > 0)
                Task.Delay(TimeSpan.FromSeconds(removeAfterSeconds)).ContinueWith(_ =>
                {
                    lock (Posted)
                        Posted.Remove(notification);
                });
        }

        // Without do-not-disturb access the user is asked whether to open its settings page.
        public async Task CheckNotificationPolicyPermission(IUserDialogs userDialogs)
        {
            if (PolicyAccessGranted)
                return;
            var open = await userDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = TranslationManager.Translate("NotificationPolicyNotEnabled"),
                Message = TranslationManager.Translate("NotificationPolicyNotEnabledMessage"),
                OkText = TranslationManager.Translate("Yes"),
                CancelText = TranslationManager.Translate("No")
            });
            if (open)
                PolicySettingsOpened++;
        }

        public bool CheckNotificationPolicyPermission() => PolicyAccessGranted;

        // Alerts leave the volume as it was: there is no speaker to reset.
        public void ResetDeviceVolume() => VolumeResets++;
    }

    public class PhoneDownloader : IDownloader
    {
        static readonly HttpClient Http = new HttpClient();

        public Action<DownloadEventArgs> OnFileDownloaded { get; set; }

        public Action<DownloadProgressEventArgs> OnFileDownloadProgress { get; set; }

        // Fetches the file into the Downloads folder of the phone's data folder, reporting progress in percent.
        public void DownloadFile(string url)
        {
            var onDownloaded = OnFileDownloaded;
            var onProgress = OnFileDownloadProgress;
            if (!Uri.TryCreate(url, UriKind.Absolute, out var uri))
            {
                onDownloaded?.Invoke(new DownloadEventArgs(false, null));
                return;
            }

            var directory = Path.Combine(Xamarin.Essentials.FileSystem.AppDataDirectory, "Downloads");
            Directory.CreateDirectory(directory);
            var path = Path.Combine(directory, Path.GetFileName(uri.LocalPath));
            Task.Run(async () =>
            {
                try
                {
                    using var response = await Http.GetAsync(uri, HttpCompletionOption.ResponseHeadersRead);
                    response.EnsureSuccessStatusCode();
                    var length = response.Content.Headers.ContentLength;
                    using (var source = await response.Content.ReadAsStreamAsync())
                    using (var target = File.Create(path))
                    {
                        var buffer = new byte[81920];
                        long done = 0;
                        int read;
                        while ((read = await source.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            await target.WriteAsync(buffer, 0, read);
                            done += read;
                            if (length > 0)
                            {
                                var percent = 100.0 * done / length.Value;
                                Device.BeginInvokeOnMainThread(() => onProgress?.Invoke(new DownloadProgressEventArgs(percent)));
                            }
                        }
                    }

                    Device.BeginInvokeOnMainThread(() => onDownloaded?.Invoke(new DownloadEventArgs(true, path)));
                }
                catch (Exception)
                {
                    Device.BeginInvokeOnMainThread(() => onDownloaded?.Invoke(new DownloadEventArgs(false, path)));
                }
            });
        }
    }
}
