/*
 * Runs positioning a team with "Find", the positioning log opened from a notification, the hidden
 * diagnosis page, and the attachment viewers and popups. Tests drive view models through the
 * Session helpers and seed or read the server's Store inside lock (Store.Gate). Several view
 * models are reached by property name through Get and Set. Phone-side statics such as
 * Geocoding.KnownPlaces, Permissions, Geolocation.CurrentFix, App.PushToken and the
 * LocationManager providers keep their values between tests, so each test that changes them puts
 * them back in finally.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using Acr.UserDialogs;
using Phone;
using Rg.Plugins.Popup.Services;
using Server;
using TelraNia.Controls;
using TelraNia.Models;
using TelraNia.ViewModels;
using TelraNia.Views;
using Xamarin.Forms.StateSquid;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xunit;
using static TelraNia.Tests.Session;

namespace TelraNia.Tests
{
    [Collection("Phone")]
    public class PositioningTests
    {
        /// <summary>
        /// One client is shared by every post of position answers.
        /// </summary>
        static readonly HttpClient Http = new HttpClient();
        readonly PhoneFixture _fixture;

        public PositioningTests(PhoneFixture fixture) => _fixture = fixture;

        Store Store => _fixture.Server.Store;

        /// <summary>
        /// Once added to Geocoding.KnownPlaces, its street, number, postcode, town and country make
        /// up the PlaceName expected for every found device.
        /// </summary>
        static readonly Placemark Storgata = new Placemark
        {
            Location = new Location(59.9139, 10.7522), Thoroughfare = "Storgata", SubThoroughfare = "1", PostalCode = "0155", Locality = "Oslo", CountryName = "Norway"
        };

        /// <summary>
        /// Matching on the reason as well as the type "position" isolates the alert of the run that
        /// chose that reason.
        /// </summary>
        AlertRecord[] Positionings(string reason)
        {
            lock (Store.Gate)
                return Store.Alerts.Where(a => a.AlertType == "position" && a.Reason == reason).ToArray();
        }

        // TeamDetails' "Find" on Operations, the prompt answered with reason (a string, or false to cancel).
        TeamDetailsViewModel Find(LoggedIn s, object reason)
        {
            // Reaches the company tab and the team "Operations" through CompanyTests' helpers.
            var team = CompanyTests.OpenTeam(s, CompanyTests.OpenCompanyTab(s), "Operations");
            // The answer is queued before the action runs, so the reason prompt takes it; false
            // stands for the prompt being cancelled.
            UserDialogs.Answers.Enqueue(reason);
            On(() => team.ActionMenuItems.First(a => a.ActionName == "Position").Action.Execute(null));
            return team;
        }

        [Fact]
        public void FindSendsTheReasonThenPollsUntilEveryDeviceIsFoundAndStops()
        {
            var s = LogIn(_fixture);
            // Ola and Kari carry their own phones: this phone, where earlier tests logged them in, is Jane's alone.
            var mine = Handset.MainThread.Invoke(() => DependencyService.Get<TelraNia.Interfaces.IDeviceIdentifiers>().GetDeviceId());
            lock (Store.Gate)
                foreach (var user in new long[] { 2, 3 })
                    Store.User(user).Devices.RemoveAll(d => d.Id == mine);
            // The list is locked while it is changed, and the place is removed again in finally.
            lock (Geocoding.KnownPlaces)
                Geocoding.KnownPlaces.Add(Storgata);
            try
            {
                // A reason unique to this run, such as "Drill 3fa91c", so Positionings(reason)
                // finds only this run's alert.
                var reason = "Drill " + Guid.NewGuid().ToString("N").Substring(0, 6);
                Find(s, reason);
                Assert.True(Until(() => Top(s.App).GetType().Name == "PositionResultView"), "results not shown");
                var vm = Top(s.App).BindingContext;
                // Exactly one positioning alert must have been stored with this reason.
                var alert = Assert.Single(Positionings(reason));
                MessageData[] messages;
                // Messages are copied under the lock; the assertions and posts below use the copy.
                lock (Store.Gate)
                    messages = alert.Messages.ToArray();
                Assert.Equal(new long[] { 10 }, alert.Target.Teams);
                // Team 10 reaches users 1, 2 and 3.
                Assert.Equal(new long[] { 1, 2, 3 }, messages.Select(m => m.UserId).Distinct().OrderBy(x => x));
                Assert.Equal(alert.AlertId, (long)Get(vm, "AlertId"));

                // Every phone of the team answers at once with its place, as their apps would.
                foreach (var m in messages)
                    Http.PostAsync(_fixture.Server.Address + "/event/jalrenixposition", new StringContent(
                        $"{{\"alertId\":{alert.AlertId},\"messageId\":\"{m.MessageId}\",\"deviceId\":\"{m.DeviceId}\",\"position\":{{\"lat\":59.914,\"lng\":10.752,\"radius\":30}}}}",
                        Encoding.UTF8, "text/plain")).Result.EnsureSuccessStatusCode();

                // Reads FoundDevices again on each call, so the wait below sees new devices as
                // they arrive.
                IList Found() => ((IEnumerable)Get(vm, "FoundDevices")).Cast<PositioningDevice>().ToList();
                Assert.True(Until(() => Found().Count == messages.Length), "devices not found");
                On(() =>
                {
                    var found = Found().Cast<PositioningDevice>().ToList();
                    // The found devices must already be in user-name order.
                    Assert.Equal(found.Select(d => d.UserName).OrderBy(n => n), found.Select(d => d.UserName));
                    Assert.All(found, d => Assert.Equal("Storgata 1, 0155 Oslo, Norway", d.PlaceName));
                    // Each found device must have one pin, and TotalDevices must equal the number
                    // of messages.
                    Assert.Equal(messages.Length, ((ICollection)Get(vm, "Pins")).Count);
                    Assert.Equal(messages.Length, (long)Get(vm, "TotalDevices"));
                });

                On(() => Set(vm, "SelectedDevice", Found()[0]));
                // Selecting a device must open its details and draw one circle for its accuracy
                // radius.
                Assert.True(Until(() => (bool)Get(vm, "ShowsDeviceDetails") && ((ICollection)Get(vm, "Circles")).Count == 1), "device not zoomed to");

                // All found: the 5-second polling stops at its next tick, well before 20 ticks.
                Thread.Sleep(5500);
                // Counter is read twice, 5.5 s apart, which is longer than one tick; the same
                // value means polling has stopped, after 1 to 3 ticks.
                var ticks = (int)Get(vm, "Counter");
                Thread.Sleep(5500);
                Assert.Equal(ticks, (int)Get(vm, "Counter"));
                Assert.InRange(ticks, 1, 3);
            }
            finally
            {
                lock (Geocoding.KnownPlaces)
                    Geocoding.KnownPlaces.Remove(Storgata);
            }
        }

        [Theory]
        [InlineData("")]
        [InlineData(false)]
        public void FindWithoutAReasonSendsNothing(object answer)
        {
            var s = LogIn(_fixture);
            int before;
            lock (Store.Gate)
                before = Store.Alerts.Count(a => a.AlertType == "position");
            var team = Find(s, answer);
            // The last dialog must be the reason prompt itself, and no dialog may follow it.
            Assert.Equal("Prompt", UserDialogs.Shown.Last().Kind);
            // The same team page must stay on top.
            Assert.Same(team, Vm<TeamDetailsViewModel>(s.App));
            lock (Store.Gate)
                Assert.Equal(before, Store.Alerts.Count(a => a.AlertType == "position"));
        }

        // Kari locates Operations (Jane is in it), sent `ago` before now.
        AlertRecord LocatedBy(string reason, TimeSpan ago)
        {
            // Adds a positioning alert straight to the store from user 3 to team 10, with
            // recipients resolved by ResolveTarget; SentTs is moved back by ago so the tests set
            // the order (2 h, 1 h, now).
            lock (Store.Gate)
            {
                var target = new TargetData { Teams = new List<long> { 10 } };
                var alert = Store.AddAlert(new AlertRecord { AlertType = "position", CustomerId = 1, UserId = 3, Title = "Positioning", Message = reason, Reason = reason, Target = target },
                    Store.ResolveTarget(1, target), _fixture.Server.Address);
                alert.SentTs -= ago;
                return alert;
            }
        }

        [Fact]
        public void PositionNotificationOpensMyLogNewestFirstAndRefreshShowsNewOnes()
        {
            var s = LogIn(_fixture);
            var older = LocatedBy("Older " + Guid.NewGuid().ToString("N"), TimeSpan.FromHours(2));
            var newer = LocatedBy("Newer " + Guid.NewGuid().ToString("N"), TimeSpan.FromHours(1));
            // A tap on the position notification for the newer alert is sent through
            // MessagingCenter's "NotificationTapped" message.
            On(() => MessagingCenter.Send("", "NotificationTapped", new AlertDto { AlertType = "position", AlertId = newer.AlertId, CustomerId = 1 }));
            WaitTop<PositioningLogView>(s.App);
            // The log opens on the profile tab, whose root page is bound to ProfileViewModel.
            Assert.IsType<ProfileViewModel>(((NavigationPage)Handset.MainThread.Invoke(() => s.Tabs.CurrentPage)).RootPage.BindingContext);
            var log = Vm<PositioningLogViewModel>(s.App);
            Assert.True(Until(() => log.Positionings.Any(p => p.AlertId == older.AlertId)), "log not loaded");
            // Keeps only this test's entries: the older reason and the reasons starting "Newer".
            string[] Reasons() => log.Positionings.Select(p => p.Reason).Where(r => r == older.Reason || r.StartsWith("Newer")).ToArray();
            // Newest first: the alert sent 1 h ago comes before the one sent 2 h ago.
            Assert.Equal(new[] { newer.Reason, older.Reason }, Handset.MainThread.Invoke(Reasons));
            Assert.Equal("Kari Hansen", log.Positionings.First(p => p.AlertId == newer.AlertId).Username);

            // Sent now, so after a reload it must be the first entry.
            var latest = LocatedBy("Newer " + Guid.NewGuid().ToString("N"), TimeSpan.Zero);
            Run(log, nameof(log.ReloadLogs));
            Assert.True(Until(() => log.Positionings.FirstOrDefault()?.AlertId == latest.AlertId && !log.IsBusy));
        }

        // Profile tab, then the hidden tap on the company name.
        static DiagnosisViewModel OpenDiagnosis(LoggedIn s)
        {
            // The fourth tab (index 3) is the profile tab.
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[3]);
            WaitTop<ProfileView>(s.App);
            Run(Vm<ProfileViewModel>(s.App), nameof(ProfileViewModel.TopSecretCommand));
            WaitTop<DiagnosisView>(s.App);
            return Vm<DiagnosisViewModel>(s.App);
        }

        [Fact]
        public void DiagnosisChecksSendsATestAlertToItselfSwitchesModesOffAndMailsTheReport()
        {
            var s = LogIn(_fixture);
            On(() =>
            {
                var user = FreshMvvm.FreshIOC.Container.Resolve<TelraNia.Interfaces.IUserSession>().User;
                // Silent mode and hidden position are both set to end an hour from now, so those
                // checks report Error until they are switched off.
                user.SilentStopTimeStamp = user.NoPosStopTimeStamp = DateTime.Now.AddHours(1);
            });
            // With permission granted and a fix in place, the location checks can pass.
            Permissions.SetStatus<Permissions.LocationAlways>(PermissionStatus.Granted);
            Geolocation.CurrentFix = new Location(59.9139, 10.7522) { Accuracy = 20 };
            try
            {
                var vm = OpenDiagnosis(s);
                // The test alert's push reaches this phone: its notification and its receipt pass, and the page deletes it.
                Assert.True(Until(() => vm.HasReceivedReceipt && (vm.NotificationReceivedState, vm.ReceiptState) == (State.Success, State.Success)), $"{vm.SendAlertState} {vm.NotificationReceivedState} {vm.ReceiptState}");
                // Order of the ten states: the first seven (internet, API, location on, current
                // location, push, token, sent alert) pass; silent, hidden location and DoNotDistub
                // report Error.
                Assert.Equal(new[] { State.Success, State.Success, State.Success, State.Success, State.Success, State.Success, State.Success, State.Error, State.Error, State.Error },
                    new[] { vm.InternetConnectionPanelState, vm.ApiConnectionPanelState, vm.LocationEnabledState, vm.CurrentLocationState, vm.PushEnabledState, vm.TokenState,
                        vm.SendAlertState, vm.SilentAppState, vm.LocationHiddenState, vm.DoNotDistubState });
                Assert.Equal(Firebase.Messaging.FirebaseMessaging.Token, vm.DeviceToken);
                // The fix 59.9139, 10.7522 is shown as 59.914, 10.752 at the end of the address.
                Assert.EndsWith("59.914, 10.752", vm.CurrentAddress);
                lock (Store.Gate)
                {
                    // Exactly one push went out for the test alert, titled "Diagnosis test", to
                    // this phone's device; the alert itself must already be gone from the store.
                    var push = Store.Pushes.Single(p => p.AlertId == vm.AlertId);
                    Assert.Equal(("Diagnosis test", s.User.DeviceId), (push.Title, push.DeviceId));
                    Assert.DoesNotContain(Store.Alerts, a => a.AlertId == vm.AlertId);
                }
                // So do the test alarm's.
                Run(vm, nameof(vm.SendTestAlarm));
                Assert.True(Until(() => vm.HasReceivedReceipt && (vm.NotificationReceivedState, vm.ReceiptState) == (State.Success, State.Success)), $"{vm.SendAlertState} {vm.NotificationReceivedState} {vm.ReceiptState}");

                Run(vm, nameof(vm.DisableSilentMode));
                Run(vm, nameof(vm.DisableHiddenMode));
                // After both are switched off, both checks pass and SilentStopTimeStamp is back to
                // DateTime.MinValue.
                Assert.Equal((State.Success, State.Success, DateTime.MinValue), (vm.SilentAppState, vm.LocationHiddenState, s.User.SilentStopTimeStamp));
                Run(vm, nameof(vm.SendDiagnosticsMail));
                // The last mail composed is the diagnostics report; the check requires exactly one
                // recipient, and the body must hold the results in words.
                var mail = Email.Composed.Last();
                Assert.Equal("diagnostics@support.example", mail.To.Single());
                Assert.Contains("Sent test alert: Success", mail.Body);
                Assert.Contains("App is NOT in TA silent mode", mail.Body);
            }
            finally
            {
                Permissions.SetStatus<Permissions.LocationAlways>(PermissionStatus.Denied);
                Geolocation.CurrentFix = null;
                // Cleared so later tests start with no push token.
                App.PushToken = null;
            }
        }

        /// <summary>
        /// Case 1: notifications allowed but no token, so push passes and the token and every later
        /// step report Error. Case 2: notifications off but a token present, so push reports Error
        /// and the later steps stay at None, never run.
        /// </summary>
        [Theory]
        [InlineData(true, null, State.Success, State.Error)]
        [InlineData(false, "token-diagnosis", State.Error, State.None)]
        public void DiagnosisWithoutATokenOrPushPermissionSendsNoTestAlert(bool allowed, string token, State push, State rest)
        {
            // Without a token Firebase gives none from the start; the GPS is off.
            App.PushToken = null;
            // Firebase gives no token only in the no-token case.
            Firebase.Messaging.FirebaseMessaging.Available = token != null;
            try
            {
                var s = LogIn(_fixture);
                // Set after login, so only the diagnosis page sees the changed notification
                // setting and token.
                AndroidX.Core.App.NotificationManagerCompat.Enabled = allowed;
                App.PushToken = token;
                // With GPS removed from the enabled providers, LocationEnabledState must be Error.
                Android.Locations.LocationManager.EnabledProviders.Remove(Android.Locations.LocationManager.GpsProvider);
                int before;
                lock (Store.Gate)
                    before = Store.Alerts.Count;
                var vm = OpenDiagnosis(s);
                // Waits until the token check has finished and the API check has passed before
                // reading the other states.
                Assert.True(Until(() => vm.TokenState != State.Loading && vm.ApiConnectionPanelState == State.Success));
                Assert.Equal(new[] { push, rest, rest, rest, rest }, new[] { vm.PushEnabledState, vm.TokenState, vm.SendAlertState, vm.NotificationReceivedState, vm.ReceiptState });
                Assert.Equal(State.Error, vm.LocationEnabledState);
                // The store's alert count must not change: no test alert was sent.
                lock (Store.Gate)
                    Assert.Equal(before, Store.Alerts.Count);
            }
            finally
            {
                AndroidX.Core.App.NotificationManagerCompat.Enabled = true;
                App.PushToken = null;
                Firebase.Messaging.FirebaseMessaging.Available = true;
                // GPS goes back into the enabled providers for later tests.
                Android.Locations.LocationManager.EnabledProviders.Add(Android.Locations.LocationManager.GpsProvider);
            }
        }

        // An attachment tile of each kind opens the popup with that kind's viewer; it spins until the viewer has loaded.
        [Theory]
        [InlineData("photo.JPG", typeof(PinchToZoomContainer), true)]
        [InlineData("clip.mp4", typeof(CustomMediaElement), false)]
        [InlineData("plan.pdf", typeof(PdfViewer), true)]
        [InlineData("notes.docx", typeof(WebView), true)]
        [InlineData("archive.zip", typeof(Label), false)]
        public void AttachmentTileOpensTheViewerOfItsKind(string name, Type viewer, bool loading)
        {
            // Uses the Session helper Start rather than a login, and Reset in finally.
            Start();
            // The kind is chosen from the file name; the upper-case ".JPG" must still open the
            // image viewer.
            On(() => new AttachmentViewModel(new Attachment { Name = name, Url = _fixture.Server.Address + "/uploads/" + name }).OpenAttachment.Execute(null));
            try
            {
                Assert.True(Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AttachmentPopupView));
                On(() =>
                {
                    var popup = PopupNavigation.Instance.PopupStack.Last();
                    // The viewer is the content of the popup grid's single TemplatedContentView.
                    var content = ((Grid)popup.Content).Children.OfType<TemplatedContentView>().Single().Content;
                    Assert.IsType(viewer, content);
                    // Viewers that load content show the spinner; the video viewer and the Label
                    // used for unknown kinds do not.
                    Assert.Equal(loading, ((AttachmentPopupViewModel)popup.BindingContext).IsLoading);
                });
            }
            finally
            {
                Reset();
            }
        }

        [Fact]
        public void AlertAttachmentOpensInItsViewerThenDownloadsAndOpensWithTheOs()
        {
            var s = LogIn(_fixture);
            var key = "plan-" + Guid.NewGuid().ToString("N") + ".pdf";
            var bytes = Encoding.UTF8.GetBytes("%PDF-1.4 plan");
            AlertRecord alert;
            lock (Store.Gate)
            {
                // The file is stored under a unique key as user 3's upload, so the download can be
                // compared byte for byte.
                Store.Uploads[key] = new UploadSlot { Key = key, UserId = 3, Content = bytes };
                // A company-wide target, so the logged-in user 1 receives it and it shows on the
                // Alerts tab.
                var target = new TargetData { Company = true };
                alert = Store.AddAlert(new AlertRecord { AlertType = "alert", CustomerId = 1, UserId = 3, Title = "Plan", Message = "See the plan", Target = target, Status = "active" },
                    Store.ResolveTarget(1, target), _fixture.Server.Address);
                // The attachment's Url is only the key; the viewer must get the full address,
                // server + "/uploads/" + key.
                alert.Attachments.Add(new AttachmentData { Name = key, Url = key, Size = bytes.Length });
            }
            // The Alerts list view model is the root page of the second tab (index 1).
            var list = Handset.MainThread.Invoke(() => (AlertListViewModel)((NavigationPage)s.Tabs.Children[1]).RootPage.BindingContext);
            On(() => s.Tabs.CurrentPage = s.Tabs.Children[1]);
            Assert.True(Until(() => list.Alerts?.Any(a => a.AlertId == alert.AlertId) == true), "alert not listed");
            Run(list, nameof(list.ViewAlertDetails), Handset.MainThread.Invoke(() => list.Alerts.First(a => a.AlertId == alert.AlertId)));
            Assert.True(Until(() => Top(s.App).BindingContext is AlertDetailsViewModel d && d.Attachments.Count == 1), "attachment not shown");
            On(() => Vm<AlertDetailsViewModel>(s.App).Attachments[0].OpenAttachment.Execute(null));
            Assert.True(Until(() => PopupNavigation.Instance.PopupStack.LastOrDefault() is AttachmentPopupView));
            var popup = Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack.Last());
            var vm = (AttachmentPopupViewModel)popup.BindingContext;
            Assert.Equal(_fixture.Server.Address + "/uploads/" + key, Handset.MainThread.Invoke(() => ((Grid)popup.Content).Children.OfType<TemplatedContentView>().Single().Content as PdfViewer)?.Url);

            Run(vm, nameof(vm.DownloadAttachment));
            // The file opens in a viewer app (an ActionView intent with the file's content URI).
            bool Opened(Android.Content.Intent i) => i.Action == Android.Content.Intent.ActionView && i.Data.ToString().EndsWith(key);
            Assert.True(Until(() => Android.StandIn.AndroidSystem.StartedActivities.Any(Opened)), "file not opened");
            var android = Android.StandIn.AndroidSystem.Application;
            // The part after "/files/" in the content URI is the file's path under an app files
            // folder.
            var file = Android.StandIn.AndroidSystem.StartedActivities.Last(Opened).Data.ToString().Split("/files/", 2)[1];
            // The file may be in the internal or the external files folder; the first one that
            // exists must hold the uploaded bytes.
            Assert.Equal(bytes, System.IO.File.ReadAllBytes(new[] { android.FilesDir.AbsolutePath, android.GetExternalFilesDir(null).AbsolutePath }.Select(r => System.IO.Path.Combine(r, file)).First(System.IO.File.Exists)));
            // When the download is done, the percent reads "100%" and IsDownloading is false.
            Assert.Equal(("100%", false), (vm.DownloadPercent, vm.IsDownloading));
        }

        // No page of the app opens these: each popup is made with its URL as its constructor takes it.
        [Fact]
        public void PdfAndDocumentPopupsShowTheirUrlAndCloseAllPopupsAndTheWebPageItsTitle()
        {
            Start();
            var url = _fixture.Server.Address + "/uploads/file";
            // Both popups are built the same way and checked in turn.
            foreach (var make in new Func<Rg.Plugins.Popup.Pages.PopupPage>[] { () => new PdfPopupView(url), () => new DocumentPopupView(url) })
            {
                On(() =>
                {
                    var popup = make();
                    PopupNavigation.Instance.PushAsync(popup);
                    var grid = (Grid)popup.Content;
                    // The first child of the popup's grid is a WebView pointed at the given URL.
                    Assert.Equal(url, ((UrlWebViewSource)((WebView)grid.Children[0]).Source).Url);
                    // The second child is the close control; its first tap recognizer is fired
                    // directly.
                    var close = (ContentView)grid.Children[1];
                    ((TapGestureRecognizer)close.GestureRecognizers[0]).SendTapped(close);
                });
                // Closing must empty the popup stack before the next popup is made.
                Assert.True(Until(() => PopupNavigation.Instance.PopupStack.Count == 0));
            }
            // The web page takes no URL (nothing in the app gives it one): it shows its bound title.
            Assert.Equal("Help", Handset.MainThread.Invoke(() => new WebContentView { BindingContext = new { Title = "Help" } }.Title));
        }
    }
}
