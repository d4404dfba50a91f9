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
    // The app as Android starts it: logged in (Session), then MainActivity launched through stubs/Android with 002's own
    // device services answering. Dispose closes its activities and services and gives the other tests Phone's services back.
    public sealed class Droid : IDisposable
    {
        readonly List<Action> _restore = new List<Action>();

        public Droid(PhoneFixture fixture, string phone = Session.Admin)
        {
            Session.LogIn(fixture, phone);
            AndroidSystem.MainThread ??= Handset.MainThread;
            Keep<ILocalize>(); Keep<IDeviceIdentifiers>(); Keep<IToast>(); Keep<ILocationService>(); Keep<IVideoThumbnailService>();
            Swap<INotificationService>(new NotificationServiceDroid()); Swap<IEnvironment>(new EnvironmentDroid());
            Swap<IFlicService>(new FlicServiceDroid()); Swap<IDownloader>(new DownloaderDroid()); Swap<IFileOpener>(new FileOpenerDroid());
            Activity = Handset.MainThread.Invoke(() => (MainActivity)AndroidSystem.LaunchMainActivity(typeof(MainActivity).Assembly));
            App = (App)Activity.LoadedApplication;
            Handset.Show(App);
            Assert.True(Handset.WaitUntil(() => App.MainPage is FreshMvvm.FreshTabbedNavigationContainer, Session.Wait), "tabs not shown");
            Home = Handset.MainThread.Invoke(() => (HomeViewModel)((NavigationPage)((TabbedPage)App.MainPage).Children[0]).RootPage.BindingContext);
            Assert.True(Handset.WaitUntil(() => Home.ProfileInfoState == State.Success, Session.Wait), "profile not loaded");
            Session.WaitForQuiet();
        }

        public MainActivity Activity { get; }
        public App App { get; }
        public HomeViewModel Home { get; }
        public string DeviceId => DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();

        void Keep<T>() where T : class
        {
            var phone = DependencyService.Get<T>();
            _restore.Add(() => DependencyService.RegisterSingleton(phone));
        }

        void Swap<T>(T droid) where T : class
        {
            Keep<T>();
            DependencyService.RegisterSingleton(droid);
        }

        // A push as Firebase hands it to the app, with the keys the server sent for this device.
        public static RemoteMessage Message(PushData push, params (string Key, string Value)[] more)
        {
            var builder = new RemoteMessage.Builder("app").SetMessageId(push.MessageId)
                .AddData("alertId", push.AlertId.ToString()).AddData("alertType", push.AlertType).AddData("eventType", push.EventType)
                .AddData("title", push.Title).AddData("message", push.Message).AddData("callbackUrl", push.CallbackUrl)
                .AddData("userId", push.UserId.ToString()).AddData("userName", push.UserName).AddData("authorId", push.AuthorId.ToString())
                .AddData("authorName", push.AuthorName).AddData("silent", push.Silent).AddData("customerId", push.CustomerId.ToString());
            foreach (var (key, value) in more)
                builder.AddData(key, value);
            return builder.Build();
        }

        public void Dispose()
        {
            Handset.MainThread.Invoke(() =>
            {
                foreach (var service in AndroidSystem.Services)
                    AndroidSystem.Application.StopService(new Intent(AndroidSystem.Application, service.GetType()));
                foreach (var activity in AndroidSystem.Activities.Reverse())
                    activity.Finish();
                MessagingCenter.Unsubscribe<StartServiceMessage>(Activity, "ServiceStarted");
                MessagingCenter.Unsubscribe<StopServiceMessage>(Activity, "ServiceStopped");
                MessagingCenter.Unsubscribe<ToggleFlicServiceOnOffMessage>(Activity, "ToggleFlicService");
            });
            _restore.ForEach(r => r());
            Geolocation.CurrentFix = null;
        }
    }

    [Collection("Phone")]
    public class AndroidTests
    {
        readonly PhoneFixture _fixture;

        public AndroidTests(PhoneFixture fixture) => _fixture = fixture;

        Store Store => _fixture.Server.Store;

        static bool Wait(Func<bool> condition) => Handset.WaitUntil(condition, Session.Wait);

        (AlertRecord Alert, PushData Push) Seed(Droid d, string type, long sender = 3, bool silent = false)
        {
            lock (Store.Gate)
            {
                var alert = Store.AddAlert(new AlertRecord { AlertType = type, CustomerId = 1, UserId = sender, Title = "A" + Guid.NewGuid().ToString("N").Substring(0, 6), Message = "Body", Silent = silent, Target = new TargetData { Users = { 1 } } },
                    new List<UserData> { Store.User(1) }, _fixture.Server.Address);
                return (alert, Store.Pushes.Single(p => p.AlertId == alert.AlertId && p.DeviceId == d.DeviceId));
            }
        }

        string Status(AlertRecord alert, string deviceId)
        {
            lock (Store.Gate)
                return alert.Messages.Single(m => m.DeviceId == deviceId).Status;
        }

        static Android.StandIn.PostedNotification Posted(string title) => NotificationManager.Posted.LastOrDefault(p => p.Notification.ContentTitle == title);

        // L1, L2: a new alarm's push shows the full-screen alarm notification on the alarm channel, tells the running app,
        // and the delivery receipt reaches the server.
        [Fact]
        public void AlarmPushShowsFullScreenNotificationAndSendsReceipt()
        {
            using var d = new Droid(_fixture);
            var (alert, push) = Seed(d, "alarm");
            FirebaseMessaging.Deliver(Droid.Message(push));
            Assert.True(Wait(() => Status(alert, d.DeviceId) == "delivered"), "no receipt");
            var posted = Posted(alert.Title);
            Assert.NotNull(posted.Notification.FullScreenIntent);
            Assert.StartsWith("alarm_", posted.Channel.Id);
            Assert.True(Wait(() => d.Home.LatestActiveAlert?.AlertId == alert.AlertId));
        }

        // L3, L6: the alarm raises the ring volume and blinks the torch; Android shows the full-screen intent on the lock
        // screen, a half slide springs back, a full slide restores torch and volume and MainActivity opens the alert.
        [Fact]
        public void AlarmScreenSlideAcknowledgesAndOpensTheAlert()
        {
            using var d = new Droid(_fixture);
            var volume = AudioManager.Volume(Android.Media.Stream.Ring);
            var (alert, push) = Seed(d, "sos");
            FirebaseMessaging.Deliver(Droid.Message(push));
            Assert.True(Wait(() => Posted(alert.Title) != null));
            Assert.Equal(AudioManager.MaxVolume, AudioManager.Volume(Android.Media.Stream.Ring));
            Assert.True(Wait(() => CameraManager.TorchSwitches.Contains(true)));
            Handset.MainThread.Invoke(() => Posted(alert.Title).Notification.FullScreenIntent.Send());
            var slider = Handset.MainThread.Invoke(() => (SeekBar)AndroidSystem.Activities.OfType<FullscreenAlarmActivity>().Single().FindViewById(Resource.Id.slider));
            Handset.MainThread.Invoke(() => slider.Drag(30, 60));
            Assert.Equal(0, slider.Progress);
            Handset.MainThread.Invoke(() => slider.Drag(40, 80));
            Assert.True(Wait(() => !AndroidSystem.Activities.OfType<FullscreenAlarmActivity>().Any()
                && Session.Top(d.App).BindingContext is AlertDetailsViewModel vm && vm.AlertInfo?.AlertId == alert.AlertId));
            Assert.Equal(volume, AudioManager.Volume(Android.Media.Stream.Ring));
            Assert.False(CameraManager.TorchOn);
        }

        // L4: a tap on an alert notification opens its details; an info message (OneSignal, no data) shows a dialog.
        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void NotificationTapIsRoutedByMainActivity(bool info)
        {
            using var d = new Droid(_fixture);
            var (alert, push) = Seed(d, "alert");
            if (info)
                Handset.MainThread.Invoke(() => NotificationExtenderService.Receive(new OSNotificationReceivedResult { Payload = new OSNotificationPayload { Title = alert.Title, Body = "Read me" } }));
            else
                FirebaseMessaging.Deliver(Droid.Message(push));
            Assert.True(Wait(() => Posted(alert.Title) != null));
            Assert.Null(Posted(alert.Title).Notification.FullScreenIntent);
            Handset.MainThread.Invoke(() => NotificationManager.Tap(Posted(alert.Title)));
            if (info)
                Assert.True(Wait(() => UserDialogs.Shown.Any(r => r.Kind == "Alert" && r.Title == alert.Title && r.Message == "Read me")));
            else
            {
                var ok = Wait(() => Session.Top(d.App).BindingContext is AlertDetailsViewModel vm && vm.AlertInfo?.AlertId == alert.AlertId);
                foreach (var i in AndroidSystem.StartedActivities) Console.WriteLine("DBG " + i.Component?.Type + " " + i.GetBooleanExtra("ShowTimeline", false) + " " + i.GetLongExtra("AlertId", 0) + " " + i.GetStringExtra("AlertType"));
                Console.WriteLine("DBG top " + Session.Top(d.App)?.GetType() + " " + alert.AlertId + " " + (Session.Top(d.App).BindingContext as AlertDetailsViewModel)?.AlertInfo?.AlertId);
                Assert.True(ok);
            }
        }

        // G4: the mission reminder's alarm fires, the reminder shows on its channel, and its tap opens the mission.
        [Fact]
        public void MissionReminderFiresAndItsTapOpensTheMission()
        {
            using var d = new Droid(_fixture);
            var mission = new MissionData { Id = Store.NextId(), UserId = 1, CustomerId = 1, Title = "Patrol " + Guid.NewGuid().ToString("N").Substring(0, 4), Start = DateTimeOffset.Now, End = DateTimeOffset.Now.AddHours(2), Remind = DateTimeOffset.Now.AddHours(1), Created = DateTime.UtcNow, StartedBy = 1 };
            lock (Store.Gate)
                Store.Missions.Add(mission);
            try
            {
                Assert.True(Handset.MainThread.Invoke(() => DependencyService.Get<INotificationService>().AddMissionReminder(DateTime.Now.AddHours(1), mission.Id, 1, mission.Title)).Result);
                AlarmManager.Fire(AlarmManager.Alarms.Single(a => a.Operation.Intent.GetLongExtra("MissionId", 0) == mission.Id));
                Android.StandIn.PostedNotification posted = null;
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

        // H6: tracking starts AndroidLocationService (foreground, wake lock); its fixes reach the tracking callback; the
        // stop ends the service.
        [Fact]
        public void TrackingRunsTheLocationServiceAndSendsPositions()
        {
            using var d = new Droid(_fixture);
            var tracking = new TrackingData { TrackingId = Store.NextId(), UserId = 1, CustomerId = 1, DeviceId = d.DeviceId, Created = DateTime.UtcNow };
            lock (Store.Gate)
                Store.Trackings.Add(tracking);
            Geolocation.CurrentFix = new Xamarin.Essentials.Location(59.91, 10.75) { Accuracy = 9, Timestamp = DateTimeOffset.Now };
            Preferences.Set("TrackingEndTimeStamp", DateTime.Now.AddHours(1));
            try
            {
                Handset.MainThread.Invoke(() =>
                {
                    FreshMvvm.FreshIOC.Container.Resolve<IUserSession>().User.ActiveTrackingId = tracking.TrackingId;
                    MessagingCenter.Send(new StartServiceMessage { TrackingId = tracking.TrackingId }, "ServiceStarted");
                });
                var service = AndroidSystem.GetService<AndroidLocationService>();
                Assert.NotNull(service?.ForegroundNotification);
                Assert.Contains(PowerManager.Held, l => l.Tag == nameof(AndroidLocationService));
                Assert.True(Wait(() => { lock (Store.Gate) return tracking.Tracks.Any(t => t.Lat == 59.91 && t.Radius == 9); }));
                Handset.MainThread.Invoke(() => MessagingCenter.Send(new StopServiceMessage { TrackingId = tracking.TrackingId }, "ServiceStopped"));
                Assert.Null(AndroidSystem.GetService<AndroidLocationService>());
                Assert.DoesNotContain(PowerManager.Held, l => l.Tag == nameof(AndroidLocationService));
            }
            finally
            {
                Preferences.Remove("TrackingEndTimeStamp");
                lock (Store.Gate)
                    tracking.Active = false;
            }
        }

        // L7: a button near the phone is paired by the app's scan, listing it starts FlicService, a double click runs the
        // scenario stored for it, and after a boot AutoStart starts the service again.
        [Fact]
        public void FlicButtonPairsAndItsDoubleClickSendsTheScenario()
        {
            using var d = new Droid(_fixture);
            var button = Flic2Manager.BringNear("F2:1C:" + Guid.NewGuid().ToString("N").Substring(0, 8), null, "Desk");
            try
            {
                var flic = DependencyService.Get<IFlicService>();
                Handset.MainThread.Invoke(() => flic.ScanForButtons());
                Assert.Contains(Handset.MainThread.Invoke(() => flic.GetButtons().ToList()), b => b.Address == button.BdAddr);
                Assert.True(Wait(() => AndroidSystem.GetService<FlicService>() != null && button.ConnectionState == Flic2Button.ConnectionStateConnectedReady));
                LocalDbService.AddFlicAction(new FlicButtonAction { UserId = 1, ButtonId = button.Uuid, ClickType = "DoubleClick", CustomerId = 1, EventId = 100, EventType = "Scenario" }).Wait();
                int Sent() { lock (Store.Gate) return Store.Alerts.Count(a => a.UserId == 1 && a.Title == "Fire drill"); }
                var before = Sent();
                Handset.MainThread.Invoke(() => button.Press(false, true, false));
                Assert.True(Wait(() => Sent() == before + 1));

                Handset.MainThread.Invoke(() => AndroidSystem.Application.StopService(new Intent(AndroidSystem.Application, typeof(FlicService))));
                AndroidSystem.Boot();
                Assert.True(Wait(() => AndroidSystem.GetService<FlicService>() != null));
            }
            finally
            {
                Flic2Manager.Instance.ForgetButton(button);
            }
        }

        // L5: a new version's first start copies the sounds and recreates the versioned channels; the alarm channels
        // bypass Do Not Disturb. Later starts keep them.
        [Fact]
        public void ChannelsAreRecreatedOncePerVersion()
        {
            NotificationManager.Clear();
            _ = new NotificationServiceDroid();
            Assert.True(Wait(() => NotificationManager.Channels.Count == 10));
            var channels = NotificationManager.Channels;
            Assert.All(channels, c => Assert.EndsWith("_" + VersionTracking.CurrentVersion, c.Id));
            Assert.Equal(new[] { "alarm", "missionAlarm", "sos" }, channels.Where(c => c.CanBypassDnd).Select(c => c.Id.Split('_')[0]).OrderBy(x => x));
            Assert.Contains(MediaStore.Sounds, m => m.Title.ToLower().Contains("sinus"));
            _ = new NotificationServiceDroid();
            Assert.Equal(channels, NotificationManager.Channels);
        }
    }
}
