/*
 * Shows a list of alert summaries from the API, with two switches: the user's own alerts or
 * company-wide alerts (admins only), and active or completed statuses. GetAlerts is the one reload
 * path. It skips when a load is already flagged, picks the endpoint from role and
 * ShowsCompanyAlerts, and replaces Alerts with a new collection. It then registers cross-thread
 * synchronization on that new collection. MessagingCenter handlers and the commands all funnel
 * into GetAlerts, except push messages, which insert a single fetched alert at the top.
 * Subscriptions are reset in Init and on every appearance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;
using System.Net.Http;

using Microsoft.AppCenter.Crashes;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using Acr.UserDialogs;

using Xamarin.Essentials;

using Rg.Plugins.Popup.Services;

using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Views;
using TelraNia.Interfaces;
using TelraNia.Models.Responses;

namespace TelraNia.ViewModels
{
    public class AlertListViewModel : BaseViewModel
    {
        /// <summary>
        /// One serializer instance is reused by GetAlert to read each single-alert response stream.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private readonly IUserSession _userSession;
        private bool showsClosedAlerts;
        private bool isAdministrator;
        private bool showsCompanyAlerts;
        private ObservableCollection<AlertSummary> alerts;
        /// <summary>
        /// Sent as Statuses in both list requests. It starts as active and is swapped between the
        /// "active" and "completed" arrays by ToggleShowClosedAlerts and the AlertClosed handler.
        /// </summary>
        private string[] alertFilter = new string[] { "active" };
        /// <summary>
        /// Set and cleared only inside GetAlerts, where it is checked at entry to skip a second
        /// concurrent load.
        /// </summary>
        private bool isLoadingAlerts;
        
        public bool ShowsClosedAlerts
        {
            get { return showsClosedAlerts; }
            set
            {
                if (showsClosedAlerts == value) return;
                showsClosedAlerts = value;
                RaisePropertyChanged(nameof(ShowsClosedAlerts));
            }
        }
        public bool IsAdministrator
        {
            get => isAdministrator;
            set
            {
                if (isAdministrator == value) return;
                isAdministrator = value;
                RaisePropertyChanged(nameof(IsAdministrator));
            }
        }
        public bool ShowsCompanyAlerts
        {
            get => showsCompanyAlerts;
            set
            {
                if (showsCompanyAlerts == value) return;
                showsCompanyAlerts = value;
                RaisePropertyChanged(nameof(ShowsCompanyAlerts));
            }
        }
        public ObservableCollection<AlertSummary> Alerts
        {
            get => alerts;
            set
            {
                if (Equals(alerts, value)) return;
                alerts = value;
                RaisePropertyChanged(nameof(Alerts));
            }
        }
        private string[] AlertFilter
        {
            get => alertFilter;
            set
            {
                // Equals on arrays compares references, so assigning a new array with the same
                // contents still counts as a change and raises the notification.
                if (Equals(alertFilter, value)) return;
                alertFilter = value;
                RaisePropertyChanged(nameof(AlertFilter));
            }
        }
        public bool IsLoadingAlerts
        {
            get => isLoadingAlerts;
            private set
            {
                if (isLoadingAlerts == value) return;
                isLoadingAlerts = value;
                RaisePropertyChanged(nameof(IsLoadingAlerts));
            }
        }
        public AlertSummary SelectedAlert
        {
            get => _selectedAlert;
            set
            {
                if (Equals(_selectedAlert, value)) return;
                _selectedAlert = value;
                RaisePropertyChanged(nameof(SelectedAlert));
            }
        }
        /// <summary>
        /// Starts as an empty AlertSummary, but ViewIsAppearing sets it to null. After the first
        /// appearance nothing is selected, so picking the same row again is a real change in the
        /// setter.
        /// </summary>
        private AlertSummary _selectedAlert = new AlertSummary();

        public AlertListViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
            
            Alerts = new ObservableCollection<AlertSummary>();
            // Registration is per collection instance, so GetAlerts repeats it each time it
            // assigns a fresh collection. The null context means the callback has nothing to lock
            // except the collection itself.
            BindingBase.EnableCollectionSynchronization(Alerts, null, ObservableCollectionCallback);
        }

        /// <summary>
        /// Xamarin.Forms calls this around each access it makes to a registered collection. Locking
        /// on the collection serializes the binding engine's reads with any other code that locks
        /// the same object.
        /// </summary>
        private void ObservableCollectionCallback(IEnumerable collection, object context, Action accessMethod, bool writeAccess)
        {
            lock (collection)
            {
                accessMethod?.Invoke();
            }
        }

        public override void Init(object initData)
        {
            base.Init(initData);
            SubscribeToMessagingcenter();
            // Restores the admin's last company/own choice saved by OpenAdminFilter. If no value
            // is stored, it defaults to only their own alerts.
            ShowsCompanyAlerts = Preferences.Get("DefaultCompanyAlertsEnabled", false);
        }
        
        public override async Task LazyIsAppearing()
        {
            // The admin flag is re-read from the current session role before each lazy load, so
            // the UI and the endpoint choice in GetAlerts agree.
            IsAdministrator = IsAdmin(_userSession.User.Role);
            await GetAlerts();
        }

        protected override void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            // SubscribeToMessagingcenter unsubscribes first, so calling it here and in Init does
            // not stack duplicate handlers.
            SubscribeToMessagingcenter();
            SelectedAlert = null;
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // Only the "NotifiationReceiced" subscription is removed while the page is hidden. The
            // push and AlertClosed handlers stay registered.
            MessagingCenter.Unsubscribe<string>(this, "NotifiationReceiced");
        }

        private async Task GetAlerts()
        {
            try
            {
                // A call made while IsLoadingAlerts is true returns without fetching.
                if (IsLoadingAlerts)
                {
                    return;
                }
                IsLoadingAlerts = true;
                // Admins with ShowsCompanyAlerts set get the company endpoint. Admins without it,
                // and all non-admins, get their own alerts.
                if (IsAdmin(_userSession.User.Role))
                {
                    if (ShowsCompanyAlerts)
                    {
                        Alerts = await GetCompanyAlerts();
                    }
                    else
                    {
                        Alerts = await GetMyAlerts();
                    }
                }
                else
                {
                    Alerts = await GetMyAlerts();
                }
                // The fetch methods return null when offline, on a non-success status, on a parse
                // error, or when the body has no alerts. That null has already been assigned to
                // Alerts here, so the bound list becomes null.
                if (Alerts == null)
                {
                    IsLoadingAlerts = false;
                    return;
                }
                BindingBase.EnableCollectionSynchronization(Alerts, null, ObservableCollectionCallback);
            }
            catch (Exception e)
            {
                // Failures are reported to App Center and not shown to the user. The finally block
                // clears the loading flag on every path.
                Crashes.TrackError(e);
            }
            finally
            {
                IsLoadingAlerts = false;
            }
        }
        
        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string, AlertDto>(this, "PushReceivedInApp");
            MessagingCenter.Unsubscribe<string>(this, "NotifiationReceiced");
            MessagingCenter.Unsubscribe<string>(this, "AlertClosed");
        }

        private void SubscribeToMessagingcenter()
        {
            // Unsubscribing first makes this method safe to call repeatedly, whether from Init or
            // from each ViewIsAppearing.
            UnsubscribeFromMessagingCenter();
            MessagingCenter.Subscribe<string, AlertDto>(this, "PushReceivedInApp", async (sender, alert) =>
            {
                // Pushes without a positive id are ignored, as are position and mission-position
                // types. Of the rest, only event-start pushes fetch and insert the single alert;
                // other types do nothing here.
                if (alert.AlertId <= 0)
                {
                    return;
                }
                
                if (alert.IsTypePosition() || alert.IsTypeMissionPosition())
                {
                    return;
                }

                if (alert.IsEventStart())
                {
                    await GetAlert(alert.AlertId);
                }
            });
            
            MessagingCenter.Subscribe<string>(this, "NotifiationReceiced", async (s) =>
            {
                await GetAlerts();
            });

            MessagingCenter.Subscribe<string>(this, "AlertClosed", async(alertId) =>
            {
                // For non-admins, a closed alert switches the list to completed alerts and
                // reloads. ShowsClosedAlerts is set after the load finishes, and setting the
                // property directly does not run ToggleShowClosedAlerts. Admins just reload with
                // the current filter.
                if (!IsAdmin(_userSession.User.Role))
                {
                    AlertFilter = new string[] { "completed" };
                    await GetAlerts();
                    ShowsClosedAlerts = true;
                }
                else
                {
                    await GetAlerts();
                }
            });
        }

        /// <summary>
        /// Fetches one alert and maps the nested AlertInfo into the flat AlertSummary shape used by
        /// the list. Message content and title come from Alert.Message. The inner catch covers
        /// reading and mapping; the outer one covers the request itself.
        /// </summary>
        private async Task GetAlert(long alertId)
        {
            try
            {
            using (var response = await ApiManager.GetAlert(alertId))
            {
                if (response.IsSuccessStatusCode)
                {
                    try
                    {
                        using (Stream stream = await response.Content.ReadAsStreamAsync())
                        using (StreamReader reader = new StreamReader(stream))
                        using (JsonTextReader json = new JsonTextReader(reader))
                        {
                            AlertInfo alertInfo = _serializer.Deserialize<AlertInfo>(json);

                            AlertSummary newAlert = new AlertSummary()
                            {
                                AlertId = alertInfo.AlertId,
                                AlertType = alertInfo.AlertType,
                                Message = alertInfo.Alert.Message.Content,
                                SentTs = alertInfo.SentTs,
                                SimulationMode = alertInfo.Alert.SimulationMode,
                                Title = alertInfo.Alert.Message.Title,
                                Status = alertInfo.Status
                            };
                            // The AlertId check stops a repeated push from adding the same alert
                            // twice. Insert at index 0 puts the new alert at the top of the list.
                            if (Alerts.HasAny() && !Alerts.Any(x => x.AlertId == newAlert.AlertId))
                            {
                                Alerts.Insert(0, newAlert);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        Crashes.TrackError(e);
                    }
                }
            }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Returns null with a no-internet error when offline. Otherwise it requests only page 1
        /// with 50 items under the current AlertFilter, so alerts beyond the first 50 are not
        /// loaded.
        /// </summary>
        private async Task<ObservableCollection<AlertSummary>> GetMyAlerts()
        {
            if (!ConnectionHelper.CheckConnection())
            {
                ShowNoInternetError();
                return null;
            }
            
            GetAlertsRequest request = new GetAlertsRequest
            {
                Page = 1,
                PageSize = 50,
                Statuses = AlertFilter
            };

            using (var alertResults = await ApiManager.GetMyAlerts(request))
            {
                if (alertResults.IsSuccessStatusCode)
                {
                    try
                    {
                        using (Stream stream = await alertResults.Content.ReadAsStreamAsync())
                        using (StreamReader reader = new StreamReader(stream))
                        using (JsonTextReader json = new JsonTextReader(reader))
                        {
                            JObject jObject = await JObject.LoadAsync(json);
                            // Returns null when the "alerts" key is absent or deserializes to
                            // null. GetAlerts treats that the same as a failure.
                            if (jObject["alerts"] == null || jObject.ToObject<AlertList>().Alerts == null) return null;
                            var alertList = jObject.ToObject<AlertList>().Alerts;
                            // Admins get CanUpdateAndClose set to true on every item, while
                            // non-admins keep the value from the JSON. The Select lambda changes
                            // each item in place, and ToList forces it to run.
                            if (IsAdmin(_userSession.User.Role))
                            {
                                alertList = alertList.Select(x =>
                                    {
                                        x.CanUpdateAndClose = true;
                                        return x;
                                    })
                                    .ToList();
                            }
                            return new ObservableCollection<AlertSummary>(alertList);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        return null;
                    }
                }
                // A non-success HTTP status yields null with no message to the user.
                return null;
            }
        }

        /// <summary>
        /// Same flow as GetMyAlerts, but it calls GetAllAlerts. GetAlerts only reaches this for
        /// admins, so the admin branch below applies on that path.
        /// </summary>
        private async Task<ObservableCollection<AlertSummary>> GetCompanyAlerts()
        {
            if (!ConnectionHelper.CheckConnection())
            {
                ShowNoInternetError();
                return null;
            }
            
            GetAlertsRequest request = new GetAlertsRequest
            {
                Page = 1,
                PageSize = 50,
                Statuses = AlertFilter
            };

            using (var alertResults = await ApiManager.GetAllAlerts(request))
            {
                if (alertResults.IsSuccessStatusCode)
                {
                    try
                    {
                        using (Stream stream = await alertResults.Content.ReadAsStreamAsync())
                        using (StreamReader reader = new StreamReader(stream))
                        using (JsonTextReader json = new JsonTextReader(reader))
                        {
                            JObject jObject = await JObject.LoadAsync(json);
                            if (jObject["alerts"] == null || jObject.ToObject<AlertList>().Alerts == null) return null;
                            var alertList = jObject.ToObject<AlertList>().Alerts;
                            if (IsAdmin(_userSession.User.Role))
                            {
                                alertList = alertList.Select(x =>
                                    {
                                        x.CanUpdateAndClose = true;
                                        return x;
                                    })
                                    .ToList();
                            }
                            return new ObservableCollection<AlertSummary>(alertList);
                        }
                    }
                    catch (Exception ex)
                    {
                        Crashes.TrackError(ex);
                        return null;
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// The expression body builds a new Command on each property read. Parameters that are not
        /// an AlertSummary are ignored. Status "completed" opens the closed-alert details and any
        /// other status opens the active details, with the AlertId passed as init data.
        /// </summary>
        public ICommand ViewAlertDetails => new Command<object>(async alert  =>
        {
            if (alert is AlertSummary alertSummary)
            {
                if (alertSummary.Status == "completed")
                {
                    await CoreMethods.PushPageModel<ClosedAlertDetailsViewModel>(alertSummary.AlertId);
                }
                else
                {
                    await CoreMethods.PushPageModel<AlertDetailsViewModel>(alertSummary.AlertId);
                }
            }
        });

        /// <summary>
        /// bool.Parse accepts only "True"/"False" in any case and throws on other text. For
        /// example, "true" while showing active sets ShowsClosedAlerts to true, sets the filter to
        /// ["completed"] and reloads. Passing the current value reassigns the filter but skips the
        /// reload.
        /// </summary>
        public ICommand ToggleShowClosedAlerts => new Command<string>(
            async value =>
            {
                var oldValue = ShowsClosedAlerts;
                ShowsClosedAlerts = bool.Parse(value);
                AlertFilter = ShowsClosedAlerts ? new[] { "completed" } : new[] { "active" };
                if (oldValue != ShowsClosedAlerts)
                {
                    await GetAlerts();
                }
            });
        
        /// <summary>
        /// The string parameter is not read; every execution runs a full GetAlerts.
        /// </summary>
        public ICommand ReloadAlerts => new Command<string>(async value =>
        {
            await GetAlerts();
        });

        /// <summary>
        /// Each option writes the choice under the same preference key that Init reads, then
        /// reloads. Cancel changes nothing.
        /// </summary>
        public ICommand OpenAdminFilter => new Command(() =>
        {
            var config = new ActionSheetConfig();
            config.SetTitle(TranslationManager.Translate("SelectAlerts"));
            config.SetMessage(TranslationManager.Translate("SelectAlertsDescription"));
            config.SetCancel(Resources.AppResources.CancelButton);
            config.Add(TranslationManager.Translate("OnlyMine"), async () =>
            {
                ShowsCompanyAlerts = false;
                Preferences.Set("DefaultCompanyAlertsEnabled", ShowsCompanyAlerts);
                await GetAlerts();
            });
            config.Add(TranslationManager.Translate("CompanyAlerts"), async () =>
            {
                ShowsCompanyAlerts = true;
                Preferences.Set("DefaultCompanyAlertsEnabled", ShowsCompanyAlerts);
                await GetAlerts();
            });
            UserDialogs.ActionSheet(config);
        });

        /// <summary>
        /// Nothing is requested unless the user confirms. The loading dialog stays up through the
        /// follow-up reload and is closed when the using block exits. A non-success delete leaves
        /// the list unchanged and shows no message.
        /// </summary>
        public async Task DeleteAlert(AlertSummary alert)
        {
            if (!await UserDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = TranslationManager.Translate("Caution"),
                Message = TranslationManager.Translate("AlertWillBeDeleted"),
                OkText = TranslationManager.Translate("OKButton"),
                CancelText = TranslationManager.Translate("Cancel")
            })) return;
            try
            {
                using (UserDialogs.Loading(TranslationManager.Translate("Deleting")))
                {
                    var result = await ApiManager.DeleteAlert(alert.AlertId);
                    if (result.IsSuccessStatusCode)
                    {
                        await GetAlerts();
                    }
                }
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        }

        /// <summary>
        /// Both methods open the same popup and differ only by the "close" or "update" mode string
        /// passed with the AlertId.
        /// </summary>
        public static async Task CloseAlert(AlertSummary alert)
        {
            await PopupNavigation.Instance.PushAsync(new UpdateAlertPopupView("close", alert.AlertId));
        }
        
        public static async Task UpdateAlert(AlertSummary alert)
        {
            await PopupNavigation.Instance.PushAsync(new UpdateAlertPopupView("update", alert.AlertId));
        }
    }
}
