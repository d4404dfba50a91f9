/*
 * Builds the delivery report page for one alert: the constructor takes the alert from the
 * navigation parameters and loads its report into the view model bound to the page.
 * GetDeliveryReport decides whether a report must be built, PrepareReportData merges the report
 * from DataManager.GetDeliveryReport with the alert's own delivery rows, and PrepareReportForUser
 * with GetDeliverReportUserProfile turns each row into a display entry. Each row's entry is passed
 * back through the shared ReportUsers member, so PrepareReportForUser must run before the list add
 * that reads it. The finished report is kept in AppState.deliveryReport, and a picker handler
 * switches the page between delivered and read views of the same lists.
 */
using DataHandler;
using System;
using System.Collections.Generic;
using Microsoft.AppCenter.Crashes;
using TelraNia.Definitions;
using TelraNia.Helpers;
using TelraNia.Helpers.CacheFactories;
using TelraNia.Helpers.Serializer;
using TelraNia.Models;
using TelraNia.Resx;
using TelraNia.Services;
using TelraNia.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AppCenter.Analytics;
using FFImageLoading.Forms;
using FFImageLoading.Svg.Forms;
using FFImageLoading.Transformations;

namespace TelraNia.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DeliveryStatusView : ContentPage
    {
        /// <summary>
        /// Kept so InitAlert can read the alert again; it must convert to an object array with the
        /// alert at index 1.
        /// </summary>
        NavigationParameters navigationParameters;
        /// <summary>
        /// The alert whose report is shown; set by InitAlert and then set again in the constructor.
        /// </summary>
        Alert alert;
        readonly IUserDialogs _dialogs;

        /// <summary>
        /// InitializeComponent must run first so BindingContext and the picker exist before the
        /// report is loaded into them.
        /// </summary>
        public DeliveryStatusView(NavigationParameters navigationParameters)
        {
            InitializeComponent();
            this.navigationParameters = navigationParameters;
            InitAlert();
            _dialogs = UserDialogs.Instance;

            // Reads index 1 straight from the parameters again, so the alert used below is the one
            // that was passed in.
            alert = (Alert)((object[])navigationParameters)[1];
            if (alert != null)
            {
                // OpenDeliveryStatus contains no await, so it runs to completion inside the
                // constructor; any exception it throws is stored in the discarded task and is not
                // rethrown here.
                _ = OpenDeliveryStatus(alert);
            }
        }

        private async Task OpenDeliveryStatus(Alert alert)
        {
            // BindingContext must already hold a DeliveryStatusViewModel, or the cast throws.
            DeliveryStatusViewModel viewModel = ((DeliveryStatusViewModel)BindingContext);

            // AlertID is set before GetDeliveryReport because the data lookups and the built
            // report all take the ID from the view model.
            viewModel.AlertID = alert.ItemId;

            // A null result means either the cached report already belongs to this alert or
            // building failed; in both cases the view model is left as it is.
            var entity = GetDeliveryReport(viewModel, alert);
            if (entity != null)
            {
                // The && pairs bind first, so data is shown when both lists are non-null and
                // non-empty, or when the alert type is one of the comma-separated entries in
                // AppConsts.AlertTypeForMute, even with empty lists.
                if (entity != null && ((entity.DeliveryReport != null && entity.ReceivedReport != null) && (entity.DeliveryReport.Count > 0 && entity.ReceivedReport.Count > 0) || AppConsts.AlertTypeForMute.Split(',').Contains(alert.ItemType)))
                {
                    viewModel.FilteredDeliveredList = entity.DeliveryReport;
                    viewModel.FilteredReceivedList = entity.ReceivedReport;
                    // Storing the report here makes the check in GetDeliveryReport skip rebuilding
                    // when this same alert is opened again.
                    AppState.deliveryReport = entity;
                    viewModel.IsNoDataFound = false;
                }
                else
                {
                    viewModel.IsNoDataFound = true;
                }
            }
        }

        /// <summary>
        /// Returns null when no rebuild is needed, when alert is null, or when any step throws;
        /// cloudOnly forces a rebuild even when the cached report matches the alert.
        /// </summary>
        private DeliveryReport GetDeliveryReport(DeliveryStatusViewModel viewModel, Alert alert, bool cloudOnly = false)
        {
            DeliveryReport deliveryReport = null;
            try
            {
                // A rebuild happens when nothing is cached, when the cached report has a different
                // AlertID, or when cloudOnly is set.
                if (AppState.deliveryReport == null || (AppState.deliveryReport != null && alert != null && alert.ItemId != AppState.deliveryReport.AlertID) || cloudOnly)
                {
                    DeliveryReport dataFromCache = default;

                    // With no connection or no FNM access the report is built from the alert's
                    // local rows alone.
                    if (NetworkHelper.HasInternetConnection() && IsFNMAllowed())
                    {
                        if (AppState.IsUserLoggedIn)
                        {
                            // Runs only for a logged-in user, before the report is fetched.
                            TryToSubscribeNotification();
                        }

                        // Alerts of type NA skip the fetch and get null, so only local rows are
                        // used for them.
                        dataFromCache = alert.ItemType == AppEnums.AlertType.NA.ToString() ? default : DataManager.GetDeliveryReport(viewModel.AlertID);
                    }
                    else
                    {
                        dataFromCache = null;
                    }

                    deliveryReport = (alert != null) ? PrepareReportData(viewModel, alert, dataFromCache) : null;
                }
            }
            catch (Exception e)
            {
                ExceptionHelper.HandleException(e, nameof(DeliveryStatusView), nameof(GetDeliveryReport));
            }
            return deliveryReport;
        }

        #region Private Methods

        /// <summary>
        /// Errors from a bad parameter array or a null alert are handed to ExceptionHelper, leaving
        /// alert unchanged.
        /// </summary>
        private void InitAlert()
        {
            try
            {
                var parameters = (object[])navigationParameters;
                alert = (Alert)parameters[1];

                // When AppState.SelectedAlert has the same ItemId, that instance is used instead
                // of the one passed in.
                if (AppState.SelectedAlert != null && AppState.SelectedAlert.ItemId == alert.ItemId)
                    alert = AppState.SelectedAlert;
            }
            catch (Exception e)
            {
                ExceptionHelper.HandleException(e, nameof(DeliveryStatusView), nameof(InitAlert));
            }
        }

        /// <summary>
        /// Builds the report from the given report's delivered list plus the local rows of the
        /// alert fetched by AlertID; delivered rows go to the delivered list and all others to the
        /// received list.
        /// </summary>
        private DeliveryReport PrepareReportData(DeliveryStatusViewModel viewModel, Alert alert, DeliveryReport cloudData)
        {
            List<DeliveryReportUser> receivedReportList = new List<DeliveryReportUser>();
            List<DeliveryReportUser> localDeliveredReportList = null;
            List<DeliveryReportUser> combinedReportList = new List<DeliveryReportUser>();
            DeliveryReport deliveryReport = null;
            try
            {
                ((DeliveryStatusViewModel)BindingContext).DeliveryReportStatus = FrameworkConstants.CommonConstants.PERCENTAGE_100;
                List<DeliveryReportUser> deliveredReportList = cloudData == null ? new List<DeliveryReportUser>() { } : ModelSerializer.DeepClone(cloudData.DeliveryReport);

                Alert sentAlert = DataManager.GetAlert(viewModel.AlertID, true, false);

                if (sentAlert != null && sentAlert.AlertDeliveryReport != null && sentAlert.AlertDeliveryReport.Any())
                {
                    foreach (AlertDeliveryReport item in sentAlert.AlertDeliveryReport)
                    {
                        // Because && binds before ||, a row is taken when there is no report from
                        // DataManager or that report lacks its UserID, or else when it is
                        // delivered and matches a sent user by AlertGroupID and UserID; for
                        // example, a local row for a user the fetched report does not list is
                        // always taken.
                        if (((cloudData != null && !deliveredReportList.Any(d => d.UserID == item.UserID)) || cloudData == null) || (item.IsDelivered.HasValue && item.IsDelivered.Value)
                             && alert.SentUsers.Any(x => x.AlertGroupID == item.AlertGroupID && x.UserID == item.UserID)
                            )
                        {
                            // This call leaves the row's entry in ReportUsers, which the adds
                            // below read, so it must come first.
                            PrepareReportForUser(viewModel, alert, item);

                            if (item.IsDelivered != null && item.IsDelivered.Value == true)
                            {
                                // The list is made once, on the first delivered row, and gathers
                                // every delivered local user for the merge below.
                                if (localDeliveredReportList == null)
                                    localDeliveredReportList = new List<DeliveryReportUser>();

                                // Makes sure the DeliveredReportUsers list exists before the entry
                                // is read from ReportUsers.
                                if (ReportUsers.DeliveredReportUsers == null)
                                    ReportUsers.DeliveredReportUsers = new List<DeliveryReportUser>();

                                localDeliveredReportList.Add(ReportUsers.DeliveredReportUser);

                                // The flag makes this happen once per view model: the first
                                // delivered row sets NotificationCount to "0".
                                if (!viewModel.IsNotificationCountFatched)
                                {
                                    viewModel.IsNotificationCountFatched = true;
                                    viewModel.NotificationCount = "0";
                                }
                            }
                            else
                            {
                                // Same guard as the delivered branch, for ReceivedReportUsers.
                                if (ReportUsers.ReceivedReportUsers == null)
                                    ReportUsers.ReceivedReportUsers = new List<DeliveryReportUser>();

                                receivedReportList.Add(ReportUsers.ReceivedReportUser);
                            }
                        }
                    }
                }
                // Rows from DataManager come first in the combined list, followed by the delivered
                // local rows.
                if (cloudData != null && deliveredReportList != null && deliveredReportList.Count > 0)
                    combinedReportList.AddRange(deliveredReportList);
                if (localDeliveredReportList != null && localDeliveredReportList.Count > 0)
                    combinedReportList.AddRange(localDeliveredReportList);
                // The received list holds only local rows that are not delivered.
                deliveryReport = new DeliveryReport()
                {
                    AlertID = viewModel.AlertID,
                    DeliveryReport = combinedReportList,
                    ReceivedReport = receivedReportList
                };
                // Runs only after the report is built; an exception before this point skips it.
                CleanUpMemory();
            }
            catch (Exception e)
            {
                ExceptionHelper.HandleException(e, nameof(DeliveryStatusView), nameof(PrepareReportData));
                // The exception's Data entries are cleared after it is handled, and null is
                // returned.
                e.Data.Clear();
            }
            return deliveryReport;
        }

        /// <summary>
        /// Sets ReportUsers to the display entry for one delivery row; the returned view model is
        /// the same one passed in.
        /// </summary>
        private DeliveryStatusViewModel PrepareReportForUser(DeliveryStatusViewModel viewModel, Alert alert, AlertDeliveryReport userReport)
        {
            User user = DataManager.GetUserInformation(userReport.UserID);
            string reportStatus;
            if (user == null && userReport.UserID == DataManager.LoggedInUserID())
            {
                Profile profile = new Profile
                {
                    BasicInfo = new BasicInfo
                    {
                        FirstName = Xamarin.Essentials.DeviceInfo.Name,
                        LastName = FrameworkConstants.CommonConstants.EMPTY,
                        Role = AppEnums.RoleLevel.View.ToString()
                    },
                    Access = new Access { AccessRights = new List<int> { ((int)AppEnums.UserAccessRights.ViewAlert), ((int)AppEnums.UserAccessRights.AcceptAndConfirmAlert) } },
                    ProfilePhoto = AppConsts.UnknownProfile,
                    UserReportStatus = AppEnums.DeliveryReportStatus.Delivered.ToString(),
                    LastSeenOn = TimeHelper.GetCurrentUTCTime()
                };

                user = new User
                {
                    UserID = DataManager.LoggedInUserID(),
                    OrganizationID = DataManager.LoggedInOrganizationID(),
                    Profiles = new List<Profile> { profile }
                };
            }
            // A missing user that is not the logged-in user gets an empty DeliveryReportUser, so
            // the display fields below are still set.
            ReportUsers = user == null ? new DeliveryReportUser() : GetDeliverReportUserProfile(viewModel.AlertID, user);
            // NA alerts always show Sent; other alerts show Delivered when IsDelivered is true and
            // Received otherwise, including when it is null.
            if (alert.ItemType == AppEnums.AlertType.NA.ToString())
                reportStatus = AlertDeliveryUserStatus.Sent.ToString();
            else
                reportStatus = userReport.IsDelivered == true ? AlertDeliveryUserStatus.Delivered.ToString() : AlertDeliveryUserStatus.Received.ToString();
            // A null user name becomes an empty string so the display never binds null.
            ReportUsers.DisplayName = string.IsNullOrEmpty(ReportUsers.UserName) ? string.Empty : ReportUsers.UserName;
            // DeliveredAt is turned into device time and formatted with the presentation culture;
            // without it the text is empty.
            ReportUsers.DisplayDateTime = userReport.DeliveredAt != null ? string.Format(FrameworkConstants.CommonCultureConstants.PRESENTATION_CULTURE, FrameworkConstants.FormattingConstants.DATE_TIME_FORMAT, userReport.DeliveredAt.Value.ToDeviceTime()) : string.Empty;

            ReportUsers.DisplayStatus = !string.IsNullOrEmpty(reportStatus) ? reportStatus.GetDisplayText() : reportStatus;
            // A Failed send status replaces the text above: Failed when location permission is on,
            // Pending when it is off.
            ReportUsers.DisplayStatus = userReport.Status == (int)AlertSendStatus.Failed ?
                (viewModel.IsLocationPermissionEnabled ? AlertSendStatus.Failed.ToString() : AlertSendStatus.Pending.ToString()).GetDisplayText() : ReportUsers.DisplayStatus;
            return viewModel;
        }

        /// <summary>
        /// Only profiles with ChangedOn, IsActive and LastSeenOn set are used; with none, the
        /// result comes from AssignDefaultUserProfile.
        /// </summary>
        private DeliveryReportUser GetDeliverReportUserProfile(string alertID, User user)
        {
            if (user != null)
            {
                if (user.Profiles != null && user.Profiles.Count > 0)
                {
                    // Sorting before filtering keeps the LastSeenOn then DeviceID order, so the
                    // device list is listed oldest first.
                    var updatedProfile = user.Profiles.OrderBy(profile => profile.LastSeenOn)
                                        .ThenBy(profile => profile.DeviceID)
                                        .Where(profile => profile.BasicInfo.ChangedOn.HasValue && profile.BasicInfo.IsActive && profile.LastSeenOn.HasValue)
                                        .ToList<Profile>();
                    if (updatedProfile != null && updatedProfile.Count > 0)
                    {
                        // With several profiles, name and photo come from the one seen most
                        // recently, and status is Delivered if any profile is Delivered; for
                        // example, a phone seen at 10:00 as Received and a tablet seen at 09:00 as
                        // Delivered give the phone's name and Delivered.
                        if (updatedProfile.Count != 1)
                        {
                            return new DeliveryReportUser
                            {
                                UserName = updatedProfile.OrderByDescending(profile => profile.LastSeenOn).First().BasicInfo.FirstName,
                                UserID = user.UserID,
                                UserReportStatus = updatedProfile.Where(profile => profile.UserReportStatus == AppEnums.DeliveryReportStatus.Delivered.ToString()).Count() > 0 ? AppEnums.DeliveryReportStatus.Delivered.ToString() : updatedProfile.OrderByDescending(profile => profile.LastSeenOn).First().UserReportStatus,
                                Devices = PrepareDeviceList(alertID, updatedProfile),
                                ProfilePhoto = updatedProfile.OrderByDescending(profile => profile.LastSeenOn).First().ProfilePhoto,
                                OrganizationID = user.OrganizationID
                            };
                        }
                        else if (updatedProfile.Count == 1)
                        {
                            // With one profile, every field comes from that profile.
                            return new DeliveryReportUser
                            {
                                UserName = updatedProfile.OrderByDescending(profile => profile.LastSeenOn).First().BasicInfo.FirstName,
                                UserID = user.UserID,
                                UserReportStatus = updatedProfile.First().UserReportStatus,
                                Devices = PrepareDeviceList(alertID, updatedProfile),
                                ProfilePhoto = updatedProfile.First().ProfilePhoto,
                                OrganizationID = user.OrganizationID
                            };
                        }
                    }
                }
            }
            return AssignDefaultUserProfile(user);
        }

        /// <summary>
        /// Entries keep the order of the profiles passed in.
        /// </summary>
        private List<Profile> PrepareDeviceList(string alertID, List<Profile> profiles)
        {
            List<Profile> deviceList = new List<Profile>();
            foreach (Profile profileInList in profiles)
            {
                Profile device = PrepareDevice(alertID, profileInList);
                if (device != null)
                {
                    deviceList.Add(device);
                }
            }
            return deviceList;
        }

        /// <summary>
        /// Method to prepare a device entry from the user profile info 
        /// </summary>
        /// <param name="alertID"></param>
        /// <param name="profileInList"></param>
        /// <returns> A profile containing the device information </returns>
        private Profile PrepareDevice(string alertID, Profile profileInList)
        {
            // A null profile gives an empty Profile, which PrepareDeviceList still adds because it
            // is not null.
            if (profileInList != null)
            {
                return new Profile
                {
                    DeviceID = profileInList.DeviceID,
                    UserReportStatus = profileInList.UserReportStatus,
                    LastSeenOn = profileInList.LastSeenOn,
                    IsLocationAvailable = profileInList.IsLocationAvailable,
                    LocationLatitude = profileInList.LocationLatitude,
                    LocationLongitude = profileInList.LocationLongitude,
                    LocationType = profileInList.LocationType,
                    LocationDisplayText = profileInList.LocationDisplayText,
                    DisplayStatusText = GetUserStatus(profileInList.UserReportStatus, profileInList).GetDisplayText(),
                    DisplayDateTime = profileInList.LastSeenOn == null ? FrameworkConstants.CommonConstants.EMPTY : string.Format(FrameworkConstants.CommonCultureConstants.PRESENTATION_CULTURE, FrameworkConstants.FormattingConstants.DATE_TIME_FORMAT, profileInList.LastSeenOn.Value.ToDeviceTime()),
                    IsClickable = false
                };
            }
            else
            {
                return new Profile();
            }
        }

        /// <summary>
        /// A null SKU result denies access and true grants it; false falls through to the logged-in
        /// profile's HasReportAccess.
        /// </summary>
        private bool IsFNMAllowed()
        {
            var hasFNMAccess = DataManager.LoggedInUserLicenseSKU().HasAccessToFNM();
            if (hasFNMAccess == null)
            {
                return false;
            }

            if (!hasFNMAccess.HasValue || hasFNMAccess.Value)
            {
                return true;
            }

            var alertSendFromProfile = DataManager.GetLoggedInUserProfile();
            return alertSendFromProfile != null && alertSendFromProfile.HasReportAccess;
        }

        /// <summary>
        /// Clears the two entries on ReportUsers, then forces a full collection, waits for
        /// finalizers, and collects again so that objects released by finalizers are also
        /// reclaimed.
        /// </summary>
        private void CleanUpMemory()
        {
            ReportUsers.DeliveredReportUser = null;
            ReportUsers.ReceivedReportUser = null;
            GC.Collect(2, GCCollectionMode.Forced);
            GC.WaitForPendingFinalizers();
            GC.Collect(2, GCCollectionMode.Forced);
        }
        #endregion


        /// <summary>
        /// Does nothing until the view model's DeliveryReport is set; both choices show the same
        /// two lists and differ only in the IsDeliveredReport and IsReadReport flags.
        /// </summary>
        private void ddlFilterCategory_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (((DeliveryStatusViewModel)BindingContext).DeliveryReport != null)
            {
                // Index 0 is the delivered report; any other index shows the read report.
                if (ddlFilterCategory.SelectedIndex == 0) //deliver Report
                {
                    ((DeliveryStatusViewModel)BindingContext).FilteredReceivedList = ((DeliveryStatusViewModel)BindingContext).DeliveryReport.ReceivedReport;
                    ((DeliveryStatusViewModel)BindingContext).FilteredDeliveredList = ((DeliveryStatusViewModel)BindingContext).DeliveryReport.DeliveryReport;
                    ((DeliveryStatusViewModel)BindingContext).IsDeliveredReport = true;
                    ((DeliveryStatusViewModel)BindingContext).IsReadReport = false;
                }
                else  //Read Report
                {
                    ((DeliveryStatusViewModel)BindingContext).FilteredReceivedList = null;
                    ((DeliveryStatusViewModel)BindingContext).FilteredDeliveredList = null;
                    ((DeliveryStatusViewModel)BindingContext).FilteredReceivedList = ((DeliveryStatusViewModel)BindingContext).DeliveryReport.ReceivedReport;
                    ((DeliveryStatusViewModel)BindingContext).FilteredDeliveredList = ((DeliveryStatusViewModel)BindingContext).DeliveryReport.DeliveryReport;
                    ((DeliveryStatusViewModel)BindingContext).IsReadReport = true;
                    ((DeliveryStatusViewModel)BindingContext).IsDeliveredReport = false;
                }
            }
        }

        /// <summary>
        /// The analytics event is sent on every appearance, not only on the first one.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            Analytics.TrackEvent(AnalyticsEventNames.VIEW_DELIVERY_STATUS);
        }
    }
}
