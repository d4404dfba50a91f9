/*
 * Loads the signed-in user's positioning log and shows it newest first. PositioningLogViewModel
 * requests one page with a page size of 50 each time the page appears or ReloadLogs runs. It
 * streams the JSON response into a PositioningsLogResponse and wraps each entry in a
 * PoisitioningLogItemViewModel. The item class is a read-only projection of a PositioningLog for
 * binding and replaces a missing reason with translated text. The list is replaced as a whole, so
 * the view receives one Positionings change per load.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Xamarin.CommunityToolkit.ObjectModel;
using Xamarin.Forms;
using System.Linq;
using TelraNia.Models.Requests;
using TelraNia.Models;
using Microsoft.AppCenter.Crashes;
using TelraNia.Models.Responses;
using TelraNia.Helpers;
using TelraNia.Interfaces;

namespace TelraNia.ViewModels
{
    /// <summary>
    /// Wraps one log entry; every property reads straight through to the wrapped entry at the
    /// moment it is read.
    /// </summary>
    public class PoisitioningLogItemViewModel : INotifyPropertyChanged
    {
        private PositioningLog LogItem;

        public PoisitioningLogItemViewModel(PositioningLog logItem)
        {
            this.LogItem = logItem;
        }

        public long AlertId
        {
            get
            {
                return LogItem.AlertId;
            }

        }

        public string Reason
        {
            get
            {
                // Null or empty reasons become the translated UnknownReason text; any other value
                // passes through unchanged.
                if (string.IsNullOrEmpty(LogItem.Reason))
                    return TranslationManager.Translate("UnknownReason");
                return LogItem.Reason;

            }
        }

        public DateTime SentTs
        {
            get
            {
                return LogItem.SentTs;
            }

        }

        public bool SimulationMode
        {
            get
            {
                return LogItem.SimulationMode;
            }

        }

        public string Status
        {
            get
            {
                return LogItem.Status;
            }
        }

        public long UserUd
        {
            get
            {
                return LogItem.UserId;
            }

        }

        public string Username
        {
            get
            {
                return LogItem.UserName;
            }

        }

        public string ImageUrl
        {
            get
            {
                return LogItem.ProfilePhoto;
            }

        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(PropertyChangedEventArgs eventArgs)
        {
            // Copying the handler first means an unsubscribe between the null check and the call
            // cannot leave a null delegate to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, eventArgs);
        }

    }

    public class PositioningLogViewModel : BaseViewModel
    {
        private readonly IUserSession _userSession;

        public ObservableCollection<PoisitioningLogItemViewModel> Positionings
        {
            get
            {
                return this.positionings;
            }
            private set
            {
                if (object.Equals(this.positionings, value))
                    return;

                this.positionings = value;
                this.RaisePropertyChanged(nameof(this.Positionings));
            }
        }

        /// <summary>
        /// One serializer instance is reused for every load, reading directly from the response
        /// stream instead of from a string.
        /// </summary>
        JsonSerializer _serializer = new JsonSerializer();

        ObservableCollection<PoisitioningLogItemViewModel> positionings = new ObservableCollection<PoisitioningLogItemViewModel>();

        public PositioningLogViewModel(IUserSession userSession, Acr.UserDialogs.IUserDialogs userDialogs) : base(userDialogs)
        {
            this._userSession = userSession;
        }


        /// <summary>
        /// The override keeps the void signature, so the fetch is awaited here but not by the
        /// caller; the log is fetched again on every appearance, after the bar colours are set.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if(CurrentPage.Parent is NavigationPage navPage)
            {
                navPage.BarBackgroundColor = (Color)Application.Current.Resources["PageBackground"];
                navPage.BarTextColor = (Color)Application.Current.Resources["BodyColor"];
            }
            await GetPositioningLog();
        }

        private async Task GetPositioningLog()
        {
            // do request
            using (var response = await ApiManager.GetUserPositionings(new PagedRequest() { PageSize = 50 }))
            {
                // A non-success status leaves Positionings as it was.
                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    using (var streamReader = new StreamReader(stream))
                    using (var jsonTextReader = new JsonTextReader(streamReader))
                    {
                        // Any exception while reading or building the list, including one from a
                        // body with no Positionings array, goes to Crashes.TrackError and is
                        // swallowed, so the previous list stays in place.
                        try
                        {
                            var data = _serializer.Deserialize<PositioningsLogResponse>(jsonTextReader);
                            ObservableCollection<PoisitioningLogItemViewModel> sorted = new ObservableCollection<PoisitioningLogItemViewModel>();
                            foreach (var item in data.Positionings)
                            {
                                sorted.Add(new PoisitioningLogItemViewModel(item));
                            }
                            // Sorting runs on the wrapped items by SentTs: entries sent at 09:00,
                            // 11:30 and 10:15 end up ordered 11:30, 10:15, 09:00.
                            var ordered = sorted.OrderByDescending(x => x.SentTs);
                            Positionings = new ObservableCollection<PoisitioningLogItemViewModel>(ordered);
                        }
                        catch (Exception ex)
                        {
                            Crashes.TrackError(ex);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each read builds a new Command; IsBusy is set before the fetch and cleared after it
        /// finishes.
        /// </summary>
        public Command ReloadLogs
        {
            get
            {
                return new Command(async () =>
                {
                    IsBusy = true;
                    await GetPositioningLog();
                    IsBusy = false;
                });
            }
        }
    }
}
