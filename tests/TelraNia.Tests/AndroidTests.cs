/*
 * End-to-end tests of the Android app. Each test builds a Droid, which logs in through Session and
 * fails if that login raised any new unhandled exception on the main thread. The test then drives
 * the phone's Android and Essentials state and the server's Store, and polls for the outcome.
 * Calls into app objects and Android state run through Handset.MainThread.Invoke, and the test
 * touches Store only under lock (Store.Gate). Wait polls instead of asserting at once, because
 * receipts, notifications and page changes arrive later. State a test changes (location fix,
 * preferences, secure storage, GPS provider, missions, buttons, trackings) is restored in finally
 * blocks or Droid.Dispose, because every test in the Phone collection shares one PhoneFixture.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Hardware.Camera2;
using Android.Media;
using Android.OS;
using Android.Widget;
using Com.OneSignal.Android;
using IO.Flic.Flic2libandroid;
using Android.Content;
using Android.StandIn;
using Firebase.Messaging;
using Phone;
using Server;
using TelraNia.Droid;
using TelraNia.Droid.DependencyServices;
using TelraNia.Droid.Services;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.LocalDbModels;
using TelraNia.Services;
using TelraNia.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.StateSquid;
using Xunit;

namespace TelraNia.Tests
{
    // The app as Android starts it, logged in (Session): MainActivity launched through stubs/Android with 002's own
    // device services answering. Dispose closes its activities and services.
    public sealed class Droid : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the static
        /// App.PushToken from before the login; Dispose writes it back, so a token set during one
        /// test does not reach the next.
        /// </summary>
        readonly string _token = App.PushToken;

        /// <summary>
        /// The unhandled-exception count is taken before logging in. Only exceptions after that
        /// index fail the assertion below, so crashes left by earlier tests are ignored. Single()
        /// fails if the login left zero or several MainActivity instances.
        /// </summary>
        public Droid(PhoneFixture fixture, string phone = Session.Admin)
        {
            var crashes = Handset.MainThread.Invoke(() => Handset.MainThread.Unhandled.Count);
            var s = Session.LogIn(fixture, phone);
            Activity = Handset.MainThread.Invoke(() => AndroidSystem.Activities.OfType<MainActivity>().Single());
            App = s.App;
            Home = s.Home;
            Assert.Empty(Handset.MainThread.Invoke(() => Handset.MainThread.Unhandled.Skip(crashes).ToList()));
        }

        public MainActivity Activity { get; }
        public App App { get; }
        public HomeViewModel Home { get; }
        /// <summary>
        /// Resolved through DependencyService on each read, so it follows whatever id the app's
        /// device service returns at the time.
        /// </summary>
        public string DeviceId => DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();

        /// <summary>
        /// Every running service is stopped before the session closes. The location fix is cleared
        /// so that tests expecting no fix start without one.
        /// </summary>
        public void Dispose()
        {
            Handset.MainThread.Invoke(() =>
            {
                foreach (var service in AndroidSystem.Services)
                    AndroidSystem.Application.StopService(new Intent(AndroidSystem.Application, service.GetType()));
            });
            Session.Close();
            App.PushToken = _token;
            Geolocation.CurrentFix = null;
        }
    }

    /// <summary>
    /// The xUnit collection shares PhoneFixture and keeps these tests from running in parallel with
    /// each other, which the shared phone and Store state need.
    /// </summary>
    [Collection("Phone")]
    public class AndroidTests
    {
        readonly PhoneFixture _fixture;

        public AndroidTests(PhoneFixture fixture) => _fixture = fixture;

        Store Store => _fixture.Server.Store;

        /// <summary>
        /// Returns true as soon as the condition holds, or false once Session.Wait has passed; the
        /// tests assert on the result.
        /// </summary>
        static bool Wait(Func<bool> condition) => Handset.WaitUntil(condition, Session.Wait);

        (AlertRecord Alert, PushData Push) Seed(Droid d, string type, long sender = 3)
        {
            // Adds an alert from user sender (3 by default) to user 1 and returns it with the one
            // push the Store queued for this phone's device id. Single throws if the device got no
            // push or several. The random title suffix lets Posted find this test's notification
            // among earlier ones.
            lock (Store.Gate)
            {
                var alert = Store.AddAlert(new AlertRecord { AlertType = type, CustomerId = 1, UserId = sender, Title = "A" + Guid.NewGuid().ToString("N").Substring(0, 6), Message = "Body", Target = new TargetData { Users = { 1 } } },
                    new List<UserData> { Store.User(1) }, _fixture.Server.Address);
                return (alert, Store.Pushes.Single(p => p.AlertId == alert.AlertId && p.DeviceId == d.DeviceId));
            }
        }

        /// <summary>
        /// Single: the alert must hold exactly one message for the device; its Status is the
        /// receipt the phone last sent.
        /// </summary>
        string Status(AlertRecord alert, string deviceId)
        {
            lock (Store.Gate)
                return alert.Messages.Single(m => m.DeviceId == deviceId).Status;
        }

        /// <summary>
        /// Null when nothing with that title was posted; LastOrDefault picks the newest if a title
        /// repeats.
        /// </summary>
        static Android.StandIn.PostedNotification Posted(string title) => NotificationManager.Posted.LastOrDefault(p => p.Notification.ContentTitle == title);

        // A new alarm's push (Firebase hands it to the phone) shows the full-screen alarm notification on the
        // alarm channel, tells the running app, and the delivery receipt reaches the server.
        [Fact]
        public void AlarmPushShowsFullScreenNotificationAndSendsReceipt()
        {
            using var d = new Droid(_fixture);
            // Channel ids have the form name_version (see the channel test), hence the StartsWith
            // check on "alarm_" below.
            var (alert, _) = Seed(d, "alarm");
            Assert.True(Wait(() => Status(alert, d.DeviceId) == "delivered"), "no receipt");
            var posted = Posted(alert.Title);
            Assert.NotNull(posted.Notification.FullScreenIntent);
            Assert.StartsWith("alarm_", posted.Channel.Id);
            Assert.True(Wait(() => d.Home.LatestActiveAlert?.AlertId == alert.AlertId));
        }

        // The alarm raises the ring volume and blinks the torch; Android shows the full-screen intent on the lock
        // screen, a half slide springs back, a full slide restores torch and volume and MainActivity opens the alert.
        [Fact]
        public void AlarmScreenSlideAcknowledgesAndOpensTheAlert()
        {
            using var d = new Droid(_fixture);
            // Taken before the alarm so the final assertion can check that the slide put back the
            // exact previous ring volume.
            var volume = AudioManager.Volume(Android.Media.Stream.Ring);
            var (alert, _) = Seed(d, "sos");
            Assert.True(Wait(() => Posted(alert.Title) != null));
            Assert.Equal(AudioManager.MaxVolume, AudioManager.Volume(Android.Media.Stream.Ring));
            Assert.True(Wait(() => CameraManager.TorchSwitches.Contains(true)));
            // Sending the full-screen intent is what opens FullscreenAlarmActivity here; the
            // slider is then looked up in that single activity.
            Handset.MainThread.Invoke(() => Posted(alert.Title).Notification.FullScreenIntent.Send());
            var slider = Handset.MainThread.Invoke(() => (SeekBar)AndroidSystem.Activities.OfType<FullscreenAlarmActivity>().Single().FindViewById(Resource.Id.slider));
            Handset.MainThread.Invoke(() => slider.Drag(30, 60));
            Assert.Equal(0, slider.Progress);
            Handset.MainThread.Invoke(() => slider.Drag(40, 80));
            // The alarm activity closing and the details page on top are awaited together, because
            // both follow the same completed slide.
            Assert.True(Wait(() => !AndroidSystem.Activities.OfType<FullscreenAlarmActivity>().Any()
                && Session.Top(d.App).BindingContext is AlertDetailsViewModel vm && vm.AlertInfo?.AlertId == alert.AlertId));
            Assert.Equal(volume, AudioManager.Volume(Android.Media.Stream.Ring));
            Assert.False(CameraManager.TorchOn);
        }

        // A tap on an alert notification opens its details; an info message (OneSignal, no data) shows a dialog.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NotificationTapIsRoutedByMainActivity(bool info)
        {
            using var d = new Droid(_fixture);
            // A fresh title per run. In the alert case it is replaced by the seeded alert's own
            // title.
            var title = "I" + Guid.NewGuid().ToString("N").Substring(0, 6);
            AlertRecord alert = null;
            // The info case skips the server: a payload with a title and body but no data goes
            // straight to NotificationExtenderService on the main thread.
            if (info)
                Handset.MainThread.Invoke(() => NotificationExtenderService.Receive(new OSNotificationReceivedResult { Payload = new OSNotificationPayload { Title = title, Body = "Read me" } }));
            else
                title = (alert = Seed(d, "alert").Alert).Title;
            Assert.True(Wait(() => Posted(title) != null));
            // Neither an ordinary alert nor an info message may be posted as full-screen; only
            // alarms are.
            Assert.Null(Posted(title).Notification.FullScreenIntent);
            Session.WaitForQuiet();
            Handset.MainThread.Invoke(() => NotificationManager.Tap(Posted(title)));
            if (info)
                Assert.True(Wait(() => UserDialogs.Shown.Any(r => r.Kind == "Alert" && r.Title == title && r.Message == "Read me")));
            else
                Assert.True(Wait(() => Session.Top(d.App).BindingContext is AlertDetailsViewModel vm && vm.AlertInfo?.AlertId == alert.AlertId));
        }

        // The mission reminder's alarm fires, the reminder shows on its channel, and its tap opens the mission.
        [Fact]
        public void MissionReminderFiresAndItsTapOpensTheMission()
        {
            using var d = new Droid(_fixture);
            MissionData mission;
            // Remind is an hour ahead. The finally below removes the mission so that later tests
            // do not see it in Store.Missions.
            lock (Store.Gate)
                Store.Missions.Add(mission = new MissionData { Id = Store.NextId(), UserId = 1, CustomerId = 1, Title = "Patrol " + Guid.NewGuid().ToString("N").Substring(0, 4), Start = DateTimeOffset.Now, End = DateTimeOffset.Now.AddHours(2), Remind = DateTimeOffset.Now.AddHours(1), Created = DateTime.UtcNow, StartedBy = 1 });
            try
            {
                // AddMissionReminder gives a Task<bool>; its Result must be true for the reminder
                // to count as registered.
                Assert.True(Handset.MainThread.Invoke(() => DependencyService.Get<INotificationService>().AddMissionReminder(DateTime.Now.AddHours(1), mission.Id, 1, mission.Title)).Result);
                // The alarm is fired at once instead of an hour later. Single requires exactly one
                // registered alarm whose intent carries this mission's MissionId extra.
                AlarmManager.Fire(AlarmManager.Alarms.Single(a => a.Operation.Intent.GetLongExtra("MissionId", 0) == mission.Id));
                Android.StandIn.PostedNotification posted = null;
                // The reminder is matched by its text beginning with the mission title, not by its
                // title.
                Assert.True(Wait(() => (posted = NotificationManager.Posted.LastOrDefault(p => p.Notification.ContentText?.StartsWith(mission.Title) == true)) != null));
                Assert.StartsWith("missionReminder_", posted.Channel.Id);
                Handset.MainThread.Invoke(() => NotificationManager.Tap(posted));
                Assert.True(Wait(() => Session.Top(d.App).BindingContext is MissionDetailsViewModel));
            }
            finally
            {
                lock (Store.Gate)
                    Store.Missions.Remove(mission);
            }
        }

        // Tracking starts AndroidLocationService (foreground, wake lock); its fixes reach the tracking callback; the
        // stop ends the service.
        [Fact]
        public void TrackingRunsTheLocationServiceAndSendsPositions()
        {
            using var d = new Droid(_fixture);
            TrackingData tracking, first;
            // first and tracking start as the same record. tracking is later replaced by the
            // second tracking, so the finally must deactivate both through separate variables.
            lock (Store.Gate)
                Store.Trackings.Add(first = tracking = new TrackingData { TrackingId = Store.NextId(), UserId = 1, CustomerId = 1, DeviceId = d.DeviceId, Created = DateTime.UtcNow });
            // The track check below looks for Lat 59.91 and Radius 9, so the fix's Accuracy of 9
            // is expected to arrive as the track's Radius.
            Geolocation.CurrentFix = new Xamarin.Essentials.Location(59.91, 10.75) { Accuracy = 9, Timestamp = DateTimeOffset.Now };
            // An end time an hour ahead keeps tracking within its window. The finally removes the
            // preference.
            Preferences.Set("TrackingEndTimeStamp", DateTime.Now.AddHours(1));
            try
            {
                Handset.MainThread.Invoke(() =>
                {
                    // The session's ActiveTrackingId is set before the ServiceStarted message, on
                    // the main thread, for both the first and the second start.
                    FreshMvvm.FreshIOC.Container.Resolve<IUserSession>().User.ActiveTrackingId = tracking.TrackingId;
                    MessagingCenter.Send(new StartServiceMessage { TrackingId = tracking.TrackingId }, "ServiceStarted");
                });
                var service = AndroidSystem.GetService<AndroidLocationService>();
                Assert.NotNull(service?.ForegroundNotification);
                // The foreground notification's small icon must resolve to a real drawable in the
                // app's resources.
                Assert.NotNull(AndroidSystem.Application.Resources.GetDrawable(service.ForegroundNotification.SmallIcon));
                Assert.Contains(PowerManager.Held, l => l.Tag == nameof(AndroidLocationService));
                Assert.True(Wait(() => { lock (Store.Gate) return tracking.Tracks.Any(t => t.Lat == 59.91 && t.Radius == 9); }));
                // A new tracking started while the service runs keeps it running under one wake lock.
                lock (Store.Gate)
                    Store.Trackings.Add(tracking = new TrackingData { TrackingId = Store.NextId(), UserId = 1, CustomerId = 1, DeviceId = d.DeviceId, Created = DateTime.UtcNow });
                Handset.MainThread.Invoke(() =>
                {
                    FreshMvvm.FreshIOC.Container.Resolve<IUserSession>().User.ActiveTrackingId = tracking.TrackingId;
                    MessagingCenter.Send(new StartServiceMessage { TrackingId = tracking.TrackingId }, "ServiceStarted");
                });
                Assert.Single(PowerManager.Held, l => l.Tag == nameof(AndroidLocationService));
                // Assert.False on a 3-second wait: the second tracking must still be active after
                // 3 seconds while the service keeps running.
                Assert.False(Handset.WaitUntil(() => { lock (Store.Gate) return !tracking.Active; }, TimeSpan.FromSeconds(3)));
                Handset.MainThread.Invoke(() => MessagingCenter.Send(new StopServiceMessage { TrackingId = tracking.TrackingId }, "ServiceStopped"));
                // The stop message must end the service and release its wake lock right away, with
                // no waiting.
                Assert.Null(AndroidSystem.GetService<AndroidLocationService>());
                Assert.DoesNotContain(PowerManager.Held, l => l.Tag == nameof(AndroidLocationService));
            }
            finally
            {
                Preferences.Remove("TrackingEndTimeStamp");
                // Both trackings are marked inactive under the lock, so neither stays active in
                // the shared Store.
                lock (Store.Gate)
                    first.Active = tracking.Active = false;
            }
        }

        // A button near the phone is paired by the app's scan, listing it starts FlicService, a double click runs the
        // scenario stored for it, and after a boot AutoStart starts the service again.
        [Fact]
        public void FlicButtonPairsAndItsDoubleClickSendsTheScenario()
        {
            using var d = new Droid(_fixture);
            // A random 8-hex suffix gives each run a new button address, so a pairing from an
            // earlier run cannot match it.
            var button = Flic2Manager.BringNear("F2:1C:" + Guid.NewGuid().ToString("N").Substring(0, 8), null, "Desk");
            try
            {
                var flic = DependencyService.Get<IFlicService>();
                Handset.MainThread.Invoke(() => flic.ScanForButtons());
                Assert.Contains(Handset.MainThread.Invoke(() => flic.GetButtons().ToList()), b => b.Address == button.BdAddr);
                Assert.True(Wait(() => AndroidSystem.GetService<FlicService>() != null && button.ConnectionState == Flic2Button.ConnectionStateConnectedReady));
                Assert.NotNull(AndroidSystem.Application.Resources.GetDrawable(AndroidSystem.GetService<FlicService>().ForegroundNotification.SmallIcon));
                // Stores a DoubleClick action for this button's Uuid, pointing at Scenario event
                // 100; Wait() makes it complete before the press.
                LocalDbService.AddFlicAction(new FlicButtonAction { UserId = 1, ButtonId = button.Uuid, ClickType = "DoubleClick", CustomerId = 1, EventId = 100, EventType = "Scenario" }).Wait();
                // Counts user 1's alerts titled "Fire drill". The test expects each run of
                // scenario 100 to add exactly one such alert.
                int Sent() { lock (Store.Gate) return Store.Alerts.Count(a => a.UserId == 1 && a.Title == "Fire drill"); }
                var before = Sent();
                Handset.MainThread.Invoke(() => button.Press(false, true, false));
                Assert.True(Wait(() => Sent() == before + 1));

                // The service is stopped by hand so that only the boot, through AutoStart, can
                // bring it back.
                Handset.MainThread.Invoke(() => AndroidSystem.Application.StopService(new Intent(AndroidSystem.Application, typeof(FlicService))));
                AndroidSystem.Boot();
                Assert.True(Wait(() => AndroidSystem.GetService<FlicService>() != null));
                // After the restart a double click sends the scenario once.
                Assert.True(Wait(() => button.ConnectionState == Flic2Button.ConnectionStateConnectedReady));
                Handset.MainThread.Invoke(() => button.Press(false, true, false));
                Assert.True(Wait(() => Sent() == before + 2));
                // Two more seconds without a third alert show that one click after the restart was
                // not handled twice.
                Assert.False(Handset.WaitUntil(() => Sent() > before + 2, TimeSpan.FromSeconds(2)));
            }
            finally
            {
                // Forgetting the button in finally keeps it from staying paired for later tests.
                Flic2Manager.Instance.ForgetButton(button);
            }
        }

        // A new version's first start copies the sounds and recreates the versioned channels; the alarm channels
        // bypass Do Not Disturb. Later starts keep them.
        [Fact]
        public void ChannelsAreRecreatedOncePerVersion()
        {
            // Clearing the channels makes the first NotificationServiceDroid act as a new
            // version's first start.
            NotificationManager.Clear();
            _ = new NotificationServiceDroid();
            // Channels are created asynchronously, so the test waits until all 10 exist.
            Assert.True(Wait(() => NotificationManager.Channels.Count == 10));
            var channels = NotificationManager.Channels;
            Assert.All(channels, c => Assert.EndsWith("_" + VersionTracking.CurrentVersion, c.Id));
            // After stripping the version suffix and sorting, exactly alarm, missionAlarm and sos
            // may bypass Do Not Disturb.
            Assert.Equal(new[] { "alarm", "missionAlarm", "sos" }, channels.Where(c => c.CanBypassDnd).Select(c => c.Id.Split('_')[0]).OrderBy(x => x));
            Assert.Contains(MediaStore.Sounds, m => m.Title.ToLower().Contains("sinus"));
            // A second construction on the same version must leave the channel list as it was.
            _ = new NotificationServiceDroid();
            Assert.Equal(channels, NotificationManager.Channels);
        }

        // The device id is the Firebase installation id, kept in secure storage; GPS off is seen and its settings
        // open; the status bar follows the theme; toasts show; a download lands in the app's storage and opens in a viewer.
        [Fact]
        public void PlatformHelpersAnswerTheSharedApp()
        {
            using var d = new Droid(_fixture);
            // The stored id is restored in finally. The Remove below makes the app derive the id
            // again, from FirebaseInstallations.Id, and store it.
            var stored = SecureStorage.GetAsync("jalreNixDeviceId").Result;
            try
            {
                SecureStorage.Remove("jalreNixDeviceId");
                Assert.Equal(Firebase.Installations.FirebaseInstallations.Id, d.DeviceId);
                Assert.Equal(Firebase.Installations.FirebaseInstallations.Id, SecureStorage.GetAsync("jalreNixDeviceId").Result);
                var location = DependencyService.Get<ILocationService>();
                // Removing the GPS provider makes location services report disabled. The finally
                // adds the provider back.
                Android.Locations.LocationManager.EnabledProviders.Remove(Android.Locations.LocationManager.GpsProvider);
                Assert.False(location.IsLocationServiceEnabled());
                location.OpenGlobalLocationSettings();
                Assert.Equal("android.settings.LOCATION_SOURCE_SETTINGS", AndroidSystem.StartedActivities.Last().Action);
                DependencyService.Get<IEnvironment>().SetStatusBarForTheme("Dark");
                // For the "Dark" theme the current activity's status bar must reach the ARGB value
                // of #262828.
                Assert.True(Wait(() => Plugin.CurrentActivity.CrossCurrentActivity.Current.Activity.Window.StatusBarColor == Android.Graphics.Color.ParseColor("#262828").ToArgb()));
                DependencyService.Get<IToast>().Short("Saved");
                Assert.Equal("Saved", Toast.Shown.Last());

                // A random .pdf key gives this test its own upload slot of 3 bytes, so the length
                // check below identifies the downloaded file.
                var key = Guid.NewGuid().ToString("N") + ".pdf";
                lock (Store.Gate)
                    Store.Uploads[key] = new UploadSlot { Key = key, Content = new byte[] { 1, 2, 3 } };
                var downloader = DependencyService.Get<IDownloader>();
                DownloadEventArgs done = null;
                downloader.OnFileDownloaded = e => done = e;
                // The download goes through the fixture server's /uploads/ route. OnFileDownloaded
                // is set first so the completion is not missed.
                downloader.DownloadFile(_fixture.Server.Address + "/uploads/" + key);
                Assert.True(Wait(() => done != null));
                Assert.True(done.FileSaved && System.IO.File.ReadAllBytes(done.FilePath).Length == 3);
                DependencyService.Get<IFileOpener>().OpenAsync(done.FilePath);
                var view = AndroidSystem.StartedActivities.Last();
                // The viewer is opened with ActionView and a content: URI, not a bare file path.
                Assert.Equal((Intent.ActionView, "content"), (view.Action, view.Data.Scheme));
            }
            finally
            {
                Android.Locations.LocationManager.EnabledProviders.Add(Android.Locations.LocationManager.GpsProvider);
                SecureStorage.SetAsync("jalreNixDeviceId", stored).Wait();
            }
        }

        // The sound rules: silent mode, muted comments and the alert's silent flag turn the sound off (silent channel); otherwise
        // the channel and sound follow the type and event, and a known sound file replaces the sound. An alert without a
        // title is shown too.
        [Theory]
        [InlineData("alert", "start", "", "alert", "bell")]
        [InlineData("alert", "start", "untitled", "alert", "bell")]
        [InlineData("alert", "start", "file:SINUS", "alert", "sinus")]
        [InlineData("alert", "comment", "", "comment", "droplet")]
        [InlineData("alert", "comment", "mute", "silent", "silence")]
        [InlineData("alarm", "start", "silentUser", "silent", "silence")]
        [InlineData("position", "start", "silentAlert", "silent", "silence")]
        public void SoundAndChannelFollowTheRules(string type, string eventType, string setting, string channel, string sound)
        {
            // The cached user decides the sound rules. MuteComments is on only for "mute".
            // SilentStopTimeStamp is an hour ahead only for "silentUser", and an hour in the past
            // otherwise, so silent mode has expired.
            Session.Reset();
            Preferences.Set("UserCacheKey", Newtonsoft.Json.JsonConvert.SerializeObject(new User
            {
                UserId = 1, MuteComments = setting == "mute", SilentStopTimeStamp = setting == "silentUser" ? DateTime.Now.AddHours(1) : DateTime.Now.AddHours(-1)
            }));
            NotificationManager.Clear();
            var service = new NotificationServiceDroid();
            Assert.True(Wait(() => NotificationManager.Channels.Count == 10));
            // With a null title the notification is posted under "Uknown Title", and Posted looks
            // it up by that text.
            var title = setting == "untitled" ? null : "R" + Guid.NewGuid().ToString("N").Substring(0, 6);
            // SoundFile comes from a "file:" setting with its 5-character prefix removed, so
            // "file:SINUS" gives "SINUS", which is expected to select the sinus sound.
            service.ShowLocalNotification(new AlertDto { AlertId = 5, AlertType = type, EventType = eventType, Title = title, Message = "m", Silent = setting == "silentAlert", SoundFile = setting.StartsWith("file:") ? setting.Substring(5) : null }, null);
            var posted = Posted(title ?? "Uknown Title");
            Assert.Equal(channel + "_" + VersionTracking.CurrentVersion, posted.Channel.Id);
            var uri = posted.Notification.Sound.ToString();
            // The sound URI's last segment is matched to a MediaStore sound id to get its title;
            // if none matches, the URI text itself is searched. Case is ignored, so "sinus"
            // matches a title containing "Sinus".
            Assert.Contains(sound, (MediaStore.Sounds.FirstOrDefault(m => uri.EndsWith("/" + m.Id)).Title ?? uri).ToLower());
            // Only the alarm type is posted as full-screen, even when silent mode moves it to the
            // silent channel.
            Assert.Equal(type == "alarm", posted.Notification.FullScreenIntent != null);
            Preferences.Remove("UserCacheKey");
        }

        // Firebase joins the server to the phone: a team alert sent from the app shows its notification and its receipt
        // reaches the server; a comment on it (from the notification's alert) posts a comment notification; a mission
        // past its end asks the phone for its position, which answers to the mission alarm.
        [Fact]
        public void ServerPushesReachThePhone()
        {
            using var d = new Droid(_fixture);
            // Wraps the Droid's App and Home so the Session and SendTests helpers can drive the
            // send page.
            var s = new LoggedIn { App = d.App, Home = d.Home };
            Session.Tile(s, "alert_white");
            var vm = Session.WaitVm<SendAlertViewModel>(d.App);
            Assert.True(Wait(() => vm.AllTeams.Count == 2));
            var title = "Fire " + Guid.NewGuid().ToString("N").Substring(0, 6);
            // Only team 11 is selected, so the alert is sent to that team.
            SendTests.Compose(vm, title, "Leave now", () => vm.Teams.Single(t => t.Data.TeamId == 11).Selected = true);
            SendTests.Send(vm, nameof(vm.SendAlert));
            AlertRecord alert = null;
            // The alert is looked up under the lock on each poll; it, its notification and its
            // delivered receipt must all be present at the same time.
            Assert.True(Wait(() => { lock (Store.Gate) alert = Store.Alerts.LastOrDefault(a => a.Title == title); return alert != null && Posted(title) != null && Status(alert, d.DeviceId) == "delivered"; }));

            Session.WaitForQuiet();
            Handset.MainThread.Invoke(() => NotificationManager.Tap(Posted(title)));
            Assert.True(Wait(() => Session.Shown(d.App).BindingContext is AlertDetailsViewModel x && x.AlertInfo?.AlertId == alert.AlertId));
            Session.Run(Session.Shown(d.App).BindingContext, nameof(AlertDetailsViewModel.OpenCommentEditor));
            AddCommentPopupViewModel editor = null;
            // The comment editor is the topmost popup, found by its view model type.
            Assert.True(Wait(() => (editor = Handset.MainThread.Invoke(() => Rg.Plugins.Popup.Services.PopupNavigation.Instance.PopupStack.LastOrDefault()?.BindingContext as AddCommentPopupViewModel)) != null));
            Handset.MainThread.Invoke(() => editor.NewComment = "On my way");
            Session.Run(editor, nameof(AddCommentPopupViewModel.SendComment));
            Assert.True(Wait(() => NotificationManager.Posted.Any(p => p.Notification.ContentText == "On my way" && p.Channel.Id.StartsWith("comment_"))));

            // This fix is what the phone sends when asked for its position; Droid.Dispose clears
            // it.
            Geolocation.CurrentFix = new Xamarin.Essentials.Location(59.91, 10.75) { Accuracy = 9, Timestamp = DateTimeOffset.Now };
            // The mission ended a minute ago, so it is already past its end when the app
            // relaunches.
            var mission = new MissionData { Id = Store.NextId(), UserId = 1, CustomerId = 1, Title = "Patrol", Start = DateTimeOffset.Now.AddHours(-1), End = DateTimeOffset.Now.AddMinutes(-1), Created = DateTime.UtcNow, StartedBy = 1 };
            lock (Store.Gate)
                Store.Missions.Add(mission);
            try
            {
                Session.Relaunch();
                // The answer must be in the message this device gets for the mission's AlarmId
                // alert, with a latitude of 59.91 taken from the fix.
                Assert.True(Wait(() => { lock (Store.Gate) return Store.Alerts.SingleOrDefault(a => a.AlertId == mission.AlarmId)?.Messages.SingleOrDefault(m => m.DeviceId == d.DeviceId)?.Position?.Lat == 59.91; }));
            }
            finally
            {
                // The mission is set to finished in finally so that it does not stay past its end
                // and open for later tests.
                lock (Store.Gate)
                    mission.Status = "finished";
            }
        }

        // A positioning push is answered with the fix, or with no position without a fix or in hidden mode; an
        // alert whose target the phone is outside of gets the not-in-target answer and no notification.
        [Theory]
        [InlineData("position", true, false, "delivered")]
        [InlineData("position", false, false, "noPos")]
        [InlineData("position", true, true, "noPos")]
        [InlineData("alert", true, false, "noTarget")]
        [InlineData("missionPosition", true, false, "delivered")]
        [InlineData("missionPosition", false, false, "noPos")]
        public void PushesAreAnsweredByThePositionRules(string type, bool fix, bool hidden, string status)
        {
            using var d = new Droid(_fixture);
            // Without a fix, CurrentFix stays null, as each earlier Droid.Dispose left it, which
            // gives the noPos cases.
            if (fix)
                Geolocation.CurrentFix = new Xamarin.Essentials.Location(59.91, 10.75) { Accuracy = 9, Timestamp = DateTimeOffset.Now };
            if (hidden)
                Handset.MainThread.Invoke(() =>
                {
                    // Hidden mode is a NoPosStopTimeStamp an hour ahead, written to the user
                    // cache.
                    var session = FreshMvvm.FreshIOC.Container.Resolve<IUserSession>();
                    session.User.NoPosStopTimeStamp = DateTime.Now.AddHours(1);
                    session.InsertUserIntoCache();
                });
            // The server draws no target area: the alert's push with one is handed over by hand, not by Firebase.
            if (type == "alert")
                lock (Store.Gate)
                    Store.User(1).Devices.Single(x => x.Id == d.DeviceId).PushToken = null;
            var (alert, push) = Seed(d, type);
            if (type == "alert")
                FirebaseMessaging.Deliver(Host.Fcm.Message(push, ("polygon", "[{\"lat\":0,\"lng\":0},{\"lat\":0,\"lng\":1},{\"lat\":1,\"lng\":0}]")));
            Assert.True(Wait(() => Status(alert, d.DeviceId) == status));
            // Every type but the out-of-target alert is expected to post its notification.
            Assert.Equal(type != "alert", Posted(alert.Title) != null);
        }
    }
}
