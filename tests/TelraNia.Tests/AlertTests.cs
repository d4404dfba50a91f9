/*
 * End-to-end tests of the Alerts screens, run on a simulated handset against an in-process server
 * whose Store holds the alerts. Each test logs in through Session and seeds alerts straight into
 * the Store, as the send route would. It then opens the Alerts tab and drives view models with
 * Session.Run, answering any dialog in advance through the UserDialogs.Answers queue. Results are
 * polled with Handset.WaitUntil, then checked in both the view models and the Store. Store is only
 * read or written while holding Store.Gate, and UI objects are touched only inside
 * Handset.MainThread.Invoke.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Phone;
using Rg.Plugins.Popup.Services;
using Server;
using TelraNia.Models;
using TelraNia.ViewModels;
using TelraNia.Views;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xunit;
using UserDialogs = Acr.UserDialogs.UserDialogs;
using MenuItem = Xamarin.Forms.MenuItem;

namespace TelraNia.Tests
{
    /// <summary>
    /// xUnit gives every class in the "Phone" collection the same PhoneFixture and never runs those
    /// classes in parallel, so tests share one server and one handset.
    /// </summary>
    [Collection("Phone")]
    public class AlertTests
    {
        readonly PhoneFixture _fixture;

        public AlertTests(PhoneFixture fixture) => _fixture = fixture;

        /// <summary>
        /// Every access to this store in this class, including reads inside polling lambdas, takes
        /// Store.Gate first.
        /// </summary>
        Store Store => _fixture.Server.Store;

        /// <summary>
        /// Logs in as the admin unless another number is given; tests use "+4790000002" for user 2.
        /// </summary>
        LoggedIn LogIn(string phone = Session.Admin) => Session.LogIn(_fixture, phone);

        // An alert in customer 1 sent by senderId, stored as the send route stores it (one message per recipient device).
        AlertRecord Seed(long senderId, TargetData target, string status = "active", string type = "alert", params (DateTime When, string Text)[] comments)
        {
            AlertRecord alert;
            // The alert, its per-device messages and its comments are added under one hold of the
            // gate, so no other holder of Store.Gate sees the alert partly built.
            lock (Store.Gate)
            {
                // The title is "T" plus the first six hex digits of a new GUID, for example
                // "T3f9a1c", so each seeded alert has its own title.
                alert = Store.AddAlert(new AlertRecord
                {
                    AlertType = type, CustomerId = 1, UserId = senderId, Title = "T" + Guid.NewGuid().ToString("N").Substring(0, 6),
                    Message = "Body", Target = target, Status = status
                }, Store.ResolveTarget(1, target), _fixture.Server.Address);
                // Comments are entered as "comment" timeline entries with the caller's timestamps
                // and fresh ids, all attributed to the sender.
                foreach (var (when, text) in comments)
                    alert.Timeline.Add(new TimelineData { TimelineId = Store.NextId(), AlertId = alert.AlertId, Created = when, MessageType = "comment", UserId = senderId, UserName = "Kari Hansen", Message = text });
            }
            // As for an alert sent a while ago, its push to this phone has been handled (the receipt sent).
            Assert.True(Handset.WaitUntil(() => { lock (Store.Gate) return Store.Pushes.Where(p => p.AlertId == alert.AlertId && p.Token == Firebase.Messaging.FirebaseMessaging.Token).All(p => alert.Messages.Single(m => m.DeviceId == p.DeviceId).Status == "delivered"); }, Session.Wait));
            Session.WaitForQuiet();
            return alert;
        }

        /// <summary>
        /// Details report an alert with this target as received by "company".
        /// </summary>
        static TargetData Company => new TargetData { Company = true };

        // Shows the Alerts tab and waits for its first load.
        static AlertListViewModel OpenAlertsTab(LoggedIn s)
        {
            // The list view model is fetched before switching tabs, so the Alerts collection read
            // next is the one from before the first load.
            var list = Handset.MainThread.Invoke(() => (AlertListViewModel)((NavigationPage)s.Tabs.Children[1]).RootPage.BindingContext);
            var empty = list.Alerts;
            Handset.MainThread.Invoke(() => s.Tabs.CurrentPage = s.Tabs.Children[1]);
            // Loaded means Alerts now refers to a different collection from the one saved before
            // the switch, and loading has finished.
            Assert.True(Handset.WaitUntil(() => list.Alerts != empty && !list.IsLoadingAlerts, Session.Wait), "alerts not loaded");
            return list;
        }

        /// <summary>
        /// A null Alerts collection counts as not listed, because "== true" turns the null result
        /// into false.
        /// </summary>
        static bool Listed(AlertListViewModel vm, long id) => vm.Alerts?.Any(a => a.AlertId == id) == true;

        // The alert's row in the list shown on the Alerts tab, as that ListView makes it for the screen.
        static (ListView View, int Index, Cell Cell) Row(LoggedIn s, AlertRecord alert) => Handset.MainThread.Invoke(() =>
        {
            var page = ((NavigationPage)s.Tabs.Children[1]).RootPage;
            // Exactly one of the open and closed lists must be visible; Single throws if neither
            // or both are.
            var shown = new[] { "AlertsList", "ClosedAlertsList" }.Select(page.FindByName<ListView>).Single(v => v.IsVisible);
            // FindIndex gives -1 for an alert not in the list, and TemplatedItems then fails, so
            // callers wait for Listed first.
            var index = shown.ItemsSource.Cast<AlertSummary>().ToList().FindIndex(a => a.AlertId == alert.AlertId);
            return (shown, index, shown.TemplatedItems[index]);
        });

        // A long-press on the alert's row shows its actions; the user taps the one chosen.
        static void Act(LoggedIn s, AlertRecord alert, Func<MenuItem, bool> which) =>
            Handset.MainThread.Invoke(() => ((IMenuItemController)Row(s, alert).Cell.ContextActions.Single(which)).Activate());

        static T Open<T>(LoggedIn s, AlertListViewModel list, AlertRecord alert) where T : class
        {
            Assert.True(Handset.WaitUntil(() => Listed(list, alert.AlertId), Session.Wait), "alert not listed");
            var (view, index, cell) = Row(s, alert);
            // NotifyRowTapped raises the ListView's own tap handling for that row, so the app
            // navigates as it would for a real tap.
            Handset.MainThread.Invoke(() => view.NotifyRowTapped(index, cell));
            // Waits until the page on top is bound to a T, then returns that view model.
            Assert.True(Handset.WaitUntil(() => Session.Top(s.App).BindingContext is T, Session.Wait), typeof(T).Name + " not shown");
            return Session.Vm<T>(s.App);
        }

        /// <summary>
        /// Gives null when no popup is open; tests use this to see that a popup has closed.
        /// </summary>
        static PopupPage TopPopup() => Handset.MainThread.Invoke(() => PopupNavigation.Instance.PopupStack.LastOrDefault());

        [Fact]
        public void AlertsTabListsActiveAndClosedAndOpensTheRightDetails()
        {
            var s = LogIn();
            // Seeds an active alert sent by user 3 and a completed alert sent by user 1; the
            // default list must show only the active one.
            var active = Seed(3, Company);
            var closed = Seed(1, Company, "completed");
            var list = OpenAlertsTab(s);
            Assert.True(Handset.WaitUntil(() => Listed(list, active.AlertId) && !Listed(list, closed.AlertId), Session.Wait));

            // Passing "true" switches to the closed list, which must then hold only the completed
            // alert.
            Session.Run(list, nameof(AlertListViewModel.ToggleShowClosedAlerts), "true");
            Assert.True(Handset.WaitUntil(() => list.ShowsClosedAlerts && Listed(list, closed.AlertId) && !Listed(list, active.AlertId), Session.Wait));
            var details = Open<ClosedAlertDetailsViewModel>(s, list, closed);
            Assert.True(Handset.WaitUntil(() => details.AlertInfo?.AlertId == closed.AlertId, Session.Wait));
        }

        [Fact]
        public void AdminChoosesCompanyAlertsAndTheChoiceIsKept()
        {
            var s = LogIn();
            // This alert goes only to user 3, so the admin's default list leaves it out.
            var others = Seed(2, new TargetData { Users = new List<long> { 3 } });
            var list = OpenAlertsTab(s);
            Assert.True(Handset.WaitUntil(() => list.IsAdministrator, Session.Wait), "not admin");
            Assert.True(Handset.WaitUntil(() => list.Alerts.Count > 0 && !list.IsLoadingAlerts, Session.Wait), "no list");
            Assert.False(Listed(list, others.AlertId));

            // The answer is queued before the command that asks. It is the translated label, so it
            // matches the option the menu offers.
            UserDialogs.Answers.Enqueue(TelraNia.Helpers.TranslationManager.Translate("CompanyAlerts"));
            Session.Run(list, nameof(AlertListViewModel.OpenAdminFilter));
            Assert.True(Handset.WaitUntil(() => list.ShowsCompanyAlerts && Listed(list, others.AlertId), Session.Wait));
            // The choice is saved under "DefaultCompanyAlertsEnabled", so later sessions start
            // with company alerts.
            Assert.True(Xamarin.Essentials.Preferences.Get("DefaultCompanyAlertsEnabled", false));
        }

        [Fact]
        public void StartPushInsertsTheAlertLive()
        {
            var s = LogIn();
            var first = Seed(3, Company);
            var list = OpenAlertsTab(s);
            Assert.True(Handset.WaitUntil(() => Listed(list, first.AlertId), Session.Wait));
            // Its push reaches the phone, whose Android part hands it to the shared app.
            var later = Seed(3, Company);
            Assert.True(Handset.WaitUntil(() => list.Alerts.FirstOrDefault()?.AlertId == later.AlertId, Session.Wait));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void DeleteFromTheListAsksFirst(bool confirm)
        {
            var s = LogIn();
            var alert = Seed(1, Company, "completed");
            var list = OpenAlertsTab(s);
            Session.Run(list, nameof(AlertListViewModel.ToggleShowClosedAlerts), "true");
            Assert.True(Handset.WaitUntil(() => Listed(list, alert.AlertId), Session.Wait));

            // The confirmation answer is queued before the destructive (delete) action asks for
            // it. A refusal must leave the alert both listed and stored.
            UserDialogs.Answers.Enqueue(confirm);
            Act(s, alert, m => m.IsDestructive);
            Assert.True(Handset.WaitUntil(() => Listed(list, alert.AlertId) == !confirm && !list.IsLoadingAlerts, Session.Wait));
            lock (Store.Gate)
                Assert.Equal(!confirm, Store.Alerts.Contains(alert));
        }

        [Fact]
        public void DetailsShowHeaderReasonAttachmentsTimelineByDayAndMap()
        {
            var s = LogIn();
            // Noon UTC keeps the -1 day entry on the previous date and keeps both of today's
            // entries, noon and 12:05, on the same date.
            var day = DateTime.UtcNow.Date.AddHours(12);
            var alert = Seed(3, Company, comments: new[] { (day.AddDays(-1), "yesterday"), (day, "today 1"), (day.AddMinutes(5), "today 2") });
            lock (Store.Gate)
            {
                // Position and attachment are set before the details open, so the first load
                // already includes them.
                alert.Position = new PositionData { Lat = 59.9, Lng = 10.7, Radius = 50 };
                alert.Attachments.Add(new AttachmentData { Name = "plan.pdf", Url = "plan.pdf", Size = 3 });
            }
            var details = Open<AlertDetailsViewModel>(s, OpenAlertsTab(s), alert);

            // Expects two day groups (today and yesterday), with the map shown because the alert
            // has a position.
            Assert.True(Handset.WaitUntil(() => details.TimelineGrouped?.Count == 2 && details.ShowMap, Session.Wait));
            Handset.MainThread.Invoke(() =>
            {
                Assert.Equal(alert.Title, details.PageTitle);
                Assert.Equal("company", details.ReceivedTarget);
                Assert.True(details.CanUpdateAndClose);
                Assert.Equal("plan.pdf", Assert.Single(details.Attachments).Attachment.Name);
                // Today's group comes first, and its entries run newest first: 12:05 before 12:00.
                Assert.Equal(new[] { "today 2", "today 1" }, details.TimelineGrouped[0].Select(t => t.Message));
                Assert.Equal("yesterday", Assert.Single(details.TimelineGrouped[1]).Message);
                // "SosMap" on the details page must show a single pin at the alert's latitude and
                // a single circle of the alert's 50 m radius.
                var map = Session.Top(s.App).FindByName<Xamarin.Forms.GoogleMaps.Map>("SosMap");
                Assert.Equal(59.9, Assert.Single(map.Pins).Position.Latitude);
                Assert.Equal(50, Assert.Single(map.Circles).Radius.Meters);
            });
        }

        // Opens the active alert's details from the Alerts tab and waits for them and the timeline.
        static AlertDetailsViewModel Details(AlertRecord alert, LoggedIn s)
        {
            var details = Open<AlertDetailsViewModel>(s, OpenAlertsTab(s), alert);
            // CanUpdateAndClose is waited for too, since the update and close tests need it; it
            // holds here for an active alert seen by the admin.
            Assert.True(Handset.WaitUntil(() => details.AlertInfo?.AlertId == alert.AlertId && details.TimelineGrouped != null && details.CanUpdateAndClose, Session.Wait), "details not loaded");
            return details;
        }

        [Fact]
        public void DetailsOfAnAlertClosedMeanwhileRedirectToClosedDetails()
        {
            var s = LogIn();
            var alert = Seed(3, Company);
            var details = Details(alert, s);
            // The store closes the alert behind the app's back; the reload must notice this and
            // replace the page with the closed details.
            lock (Store.Gate)
                alert.Status = "completed";
            Session.Run(details, nameof(AlertDetailsViewModel.ReloadTimeline));
            // On failure, the message lists the last five screens shown, to tell where navigation
            // went.
            Assert.True(Handset.WaitUntil(() => Session.Top(s.App) is ClosedAlertDetailsView, Session.Wait), string.Join("\n", Handset.Screen.Shown.TakeLast(5)));
        }

        [Fact]
        public void ActionMenuSendsACopyToSendAlert()
        {
            var s = LogIn();
            var details = Details(Seed(3, Company), s);
            // Choosing Share sends a share request whose text carries "Title: " and the page
            // title. Share.Requests is locked because it is filled from another thread.
            UserDialogs.Answers.Enqueue(TelraNia.Resources.AppResources.Share);
            Session.Run(details, nameof(AlertDetailsViewModel.OpenAlertActionMenu));
            lock (Xamarin.Essentials.Share.Requests)
                Assert.Contains("Title: " + details.PageTitle, Xamarin.Essentials.Share.Requests.Last().Text);

            UserDialogs.Answers.Enqueue(TelraNia.Resources.AppResources.SendACopy);
            Session.Run(details, nameof(AlertDetailsViewModel.OpenAlertActionMenu));
            // Choosing "send a copy" must open Send Alert prefilled with this alert's title.
            Assert.True(Handset.WaitUntil(() => Session.Top(s.App).BindingContext is SendAlertViewModel vm && vm.NewTitle == details.PageTitle, Session.Wait));
        }

        [Fact]
        public void UserClosesOwnAlertFromItsListItemAndTheListTurnsToClosed()
        {
            // User 2 sees alert actions only on the alert they sent themselves; user 3's alert has
            // none.
            var s = LogIn("+4790000002");
            var mine = Seed(2, Company);
            var karis = Seed(3, Company);
            var list = OpenAlertsTab(s);
            Assert.True(Handset.WaitUntil(() => Listed(list, mine.AlertId) && Listed(list, karis.AlertId), Session.Wait));
            Assert.Empty(Row(s, karis).Cell.ContextActions);

            Act(s, mine, m => m.IsDestructive);
            Assert.True(Handset.WaitUntil(() => TopPopup() is UpdateAlertPopupView, Session.Wait));
            var popup = (UpdateAlertPopupViewModel)Handset.MainThread.Invoke(() => TopPopup().BindingContext);
            // From a list item, the popup only closes the alert and offers no update, so
            // submitting with no text closes it.
            Assert.False(popup.ShowUpdate);
            Session.Run(popup, nameof(UpdateAlertPopupViewModel.Submit));
            // After closing, the list switches to closed alerts, which holds this alert and no
            // longer the active one from user 3.
            Assert.True(Handset.WaitUntil(() => list.ShowsClosedAlerts && Listed(list, mine.AlertId) && !Listed(list, karis.AlertId), Session.Wait));
            lock (Store.Gate)
                Assert.Equal("completed", mine.Status);
        }

        [Fact]
        public void SenderFinishesTheMissionOfAMissionAlarm()
        {
            var s = LogIn();
            // An active two-hour mission of user 1; the alert is linked to it after seeding but
            // before its details open.
            var mission = new MissionData { CustomerId = 1, UserId = 1, Title = "Patrol", Status = "active", Start = DateTimeOffset.UtcNow, End = DateTimeOffset.UtcNow.AddHours(2) };
            lock (Store.Gate)
            {
                mission.Id = Store.NextId();
                Store.Missions.Add(mission);
            }
            var alert = Seed(1, Company, type: "missionAlarm");
            lock (Store.Gate)
                alert.MissionId = mission.Id;
            var details = Details(alert, s);
            Assert.True(Handset.WaitUntil(() => details.CanFinishMission, Session.Wait));

            // Finishing asks for confirmation. A yes shows the sent-OK screen, marks the mission
            // "finished" and then returns to the list.
            UserDialogs.Answers.Enqueue(true);
            Session.Run(details, nameof(AlertDetailsViewModel.FinishMission));
            Session.WaitTop<SentOkView>(s.App);
            lock (Store.Gate)
                Assert.Equal("finished", mission.Status);
            Session.WaitTop<AlertListView>(s.App);
        }

        [Fact]
        public void UpdateThenCloseFromTheActionMenu()
        {
            var s = LogIn();
            var alert = Seed(3, Company);
            var details = Details(alert, s);

            // The update keeps the details open with the text in its timeline; closing returns to
            // the list without the alert.
            Submit(details, TelraNia.Resources.AppResources.AddUpdate, "Fire is out");
            Assert.True(Handset.WaitUntil(() => details.TimelineGrouped.SelectMany(g => g).Any(t => t.Message == "Fire is out"), Session.Wait), "update not shown");

            Submit(details, TelraNia.Resources.AppResources.CloseAlert, "All clear");
            var list = Handset.MainThread.Invoke(() => (AlertListViewModel)((NavigationPage)s.Tabs.Children[1]).RootPage.BindingContext);
            Assert.True(Handset.WaitUntil(() => Session.Top(s.App) is AlertListView && !list.IsLoadingAlerts && !Listed(list, alert.AlertId), Session.Wait), "closed alert still listed");
            lock (Store.Gate)
            {
                Assert.Equal("completed", alert.Status);
                // Both the update and the closing text are stored as "update" timeline entries, in
                // the order they were sent.
                Assert.Equal(new[] { "Fire is out", "All clear" }, alert.Timeline.Where(t => t.MessageType == "update").Select(t => t.Message));
            }
        }

        static void Submit(AlertDetailsViewModel details, string option, string text)
        {
            // The option is queued before the menu opens. Then the popup's text is set on the main
            // thread, and the helper waits until the popup closes.
            UserDialogs.Answers.Enqueue(option);
            Session.Run(details, nameof(AlertDetailsViewModel.OpenAlertActionMenu));
            Assert.True(Handset.WaitUntil(() => TopPopup() is UpdateAlertPopupView, Session.Wait));
            var popup = (UpdateAlertPopupViewModel)Handset.MainThread.Invoke(() => TopPopup().BindingContext);
            Handset.MainThread.Invoke(() => popup.Message = text);
            Session.Run(popup, nameof(UpdateAlertPopupViewModel.Submit));
            Assert.True(Handset.WaitUntil(() => TopPopup() == null, Session.Wait), "popup stays open");
        }

        [Fact]
        public void CommentWithAFileIsUploadedAndShown()
        {
            var s = LogIn();
            var alert = Seed(3, Company);
            var details = Details(alert, s);
            // The file gets a unique name under the temp folder, so parallel or repeated runs do
            // not clash, and the stored attachment name can be checked against it.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".txt");
            File.WriteAllText(file, "floor plan");

            Session.Run(details, nameof(AlertDetailsViewModel.OpenCommentEditor));
            Assert.True(Handset.WaitUntil(() => TopPopup() is AddCommentPopupView, Session.Wait));
            var editor = (AddCommentPopupViewModel)Handset.MainThread.Invoke(() => TopPopup().BindingContext);
            // The trailing space is deliberate: the timeline must show "See the plan" without it.
            Handset.MainThread.Invoke(() => editor.NewComment = "See the plan ");
            // The file is handed in before SelectFilesToAdd, so the picker it opens returns this
            // file.
            Xamarin.Essentials.FilePicker.HandIn(file);
            Session.Run(editor, nameof(AddCommentPopupViewModel.SelectFilesToAdd));
            Assert.True(Handset.WaitUntil(() => editor.Attachments.Count == 1, Session.Wait));
            Session.Run(editor, nameof(AddCommentPopupViewModel.SendComment));

            Assert.True(Handset.WaitUntil(() => TopPopup() == null && details.TimelineGrouped.SelectMany(g => g).Any(t => t.Message == "See the plan"), Session.Wait));
            lock (Store.Gate)
            {
                var attachment = Assert.Single(alert.Timeline.Single(t => t.Message == "See the plan").Attachments);
                Assert.Equal(Path.GetFileName(file), attachment.Name);
                // The upload is looked up by the attachment's Url, and its bytes must decode to
                // the text written to the file.
                Assert.Equal("floor plan", System.Text.Encoding.UTF8.GetString(Store.Uploads[attachment.Url].Content));
            }
        }

        [Fact]
        public void DeliveryStatusCountsUsersAndListsTheirDevices()
        {
            var s = LogIn();
            var alert = Seed(1, Company);
            lock (Store.Gate)
            {
                // User 3's messages are marked delivered, and an SMS for a receiver outside the
                // user list is added with status "sent".
                foreach (var m in alert.Messages.Where(m => m.UserId == 3))
                    m.Status = "delivered";
                alert.Messages.Add(new MessageData { MessageId = Store.NextId(), UserName = "Mum", DeviceId = "+4799999999", Channel = "sms", Status = "sent" });
            }
            var details = Details(alert, s);

            Session.Run(details, nameof(AlertDetailsViewModel.ViewReceiverDetails));
            // Four unique users: the three company users plus the SMS receiver.
            Assert.True(Handset.WaitUntil(() => Session.Top(s.App).BindingContext is DeliveryStatusViewModel vm && vm.Users.Count == 4, Session.Wait));
            var status = Session.Vm<DeliveryStatusViewModel>(s.App);
            Handset.MainThread.Invoke(() =>
            {
                // An SMS counts as delivered, though its user's state stays undetermined; this phone has its push.
                Assert.Equal((4d, 3d, 1d, "75%"), (status.TotalUniqueUsers, status.TotalUsersDelivered, status.TotalUsersNotDelivered, status.DeliveredPercent));
                // Three of four delivered gives 75%, and the overview chart holds 1 (not
                // delivered) and then 3 (delivered).
                Assert.Equal(new[] { 1f, 3f }, status.OverviewChart.Entries.Select(e => e.Value));
                Assert.Equal(TelraNia.Models.Enums.DeliveryState.Indeterminate, status.Users.Single(u => u.UserName == "Mum").DeliveryState);
            });

            // Opens Kari's details. Every one of her devices must show a successful push, one of
            // them the iOS device "dev-kari".
            var kari = Handset.MainThread.Invoke(() => status.Users.Single(u => u.Id == 3));
            Session.Run(status, nameof(DeliveryStatusViewModel.OpenUserDetails), kari);
            Assert.True(Handset.WaitUntil(() => Session.Top(s.App).BindingContext is DeliveryStatusUserDetailsViewModel vm && vm.Messages.Count > 0, Session.Wait));
            var devices = Handset.MainThread.Invoke(() => Session.Vm<DeliveryStatusUserDetailsViewModel>(s.App).Messages.ToList());
            Assert.All(devices, d => Assert.True(d.Success && d.IsPush));
            Assert.Contains(devices, d => d.DeviceId == "dev-kari" && d.IsIos);
        }

        [Fact]
        public void WhyDidIReceiveThisExplainsTheTarget()
        {
            var s = LogIn();
            // A team target makes "team" the received target. The help popup then marks the
            // company entry, not the team entry, as visible, and shows the translated team title.
            var details = Details(Seed(3, new TargetData { Teams = new List<long> { 10 } }), s);
            Assert.Equal("team", details.ReceivedTarget);
            Session.Run(details, nameof(AlertDetailsViewModel.OpenAlertTargetInfoPopup));
            Assert.True(Handset.WaitUntil(() => TopPopup() is AlertReasonHelpPopupView, Session.Wait));
            var help = (AlertReasonHelpPopupViewModel)Handset.MainThread.Invoke(() => TopPopup().BindingContext);
            Assert.Equal((false, true), (help.TeamVisible, help.CompanyVisible));
            Assert.Equal(TelraNia.Helpers.TranslationManager.Translate("TargetTeamTitle"), help.Target);
        }

        [Theory]
        [InlineData(Session.Admin, 3L, true)]
        [InlineData("+4790000002", 2L, true)]
        [InlineData("+4790000002", 3L, false)]
        public void ClosedDetailsLetTheSenderOrAnAdminDelete(string phone, long sender, bool canDelete)
        {
            // Cases: the admin may delete user 3's alert, user 2 may delete their own, but user 2
            // may not delete user 3's.
            var s = LogIn(phone);
            var alert = Seed(sender, Company, "completed");
            var list = OpenAlertsTab(s);
            Session.Run(list, nameof(AlertListViewModel.ToggleShowClosedAlerts), "true");
            var closed = Open<ClosedAlertDetailsViewModel>(s, list, alert);
            Assert.True(Handset.WaitUntil(() => closed.AlertInfo?.AlertId == alert.AlertId && closed.TimelineGrouped != null, Session.Wait));
            Assert.Equal(canDelete, closed.CanDelete);

            // Yes is queued in every case. When deleting is not allowed, the alert must still be
            // in the store after the command runs.
            UserDialogs.Answers.Enqueue(true);
            Session.Run(closed, nameof(ClosedAlertDetailsViewModel.DeleteAlertConfirmation));
            // Only a real deletion returns to the list, so only then is that screen waited for.
            if (canDelete)
                Session.WaitTop<AlertListView>(s.App);
            lock (Store.Gate)
                Assert.Equal(canDelete, !Store.Alerts.Contains(alert));
        }
    }
}
