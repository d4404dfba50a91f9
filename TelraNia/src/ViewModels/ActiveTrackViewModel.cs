/*
 * Shows the live location track for one tracking session on a map and lets the user stop sharing.
 * Init stores the session id and picks a culture for humanized text. Each time the view appears it
 * subscribes to messaging-center events, asks for location permission once, centres the map and
 * loads the track points. GetUserTracks fetches and sorts the points, then rebuilds the polyline
 * and pins that the map binds to. SelectedTrackIndex links a slider position to a pin and track,
 * and StopTracking ends the session and clears the stored end time.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Humanizer;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Models.Responses;
using TelraNia.Resources;
using TelraNia.Themes;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.PlatformConfiguration;
using Circle = Xamarin.Forms.GoogleMaps.Circle;
using Color = Xamarin.Forms.Color;
using Device = Xamarin.Forms.Device;
using Pin = Xamarin.Forms.GoogleMaps.Pin;
using Position = Xamarin.Forms.GoogleMaps.Position;

namespace TelraNia.ViewModels
{
    public class ActiveTrackViewModel : BaseViewModel
    {
        /// <summary>
        /// Culture passed to Humanizer when formatting RemainingTrackingTime; set in Init, with
        /// "en" as the fallback.
        /// </summary>
        private CultureInfo _humCulture;
        /// <summary>
        /// One serializer instance is reused for every tracking response that GetUserTracks reads.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private readonly IUserSession _userSession;
        private int _selectedTrackIndex;
        /// <summary>
        /// Starts as an empty list so Any() and Count() work before the first fetch; after a fetch
        /// it holds points sorted by LocTime, oldest first.
        /// </summary>
        private IEnumerable<Track> _tracks = new List<Track>();
        /// <summary>
        /// Lets ViewIsAppearing run the permission prompt only once per view model instance.
        /// </summary>
        private bool _hasAskedForPermission;
        private long _activeTrackingId;
        private bool _locationEnabled;
        /// <summary>
        /// Initial map region, used until ViewIsAppearing replaces it with the device location or
        /// the first track point.
        /// </summary>
        private MapSpan _mapRegion = MapSpan.FromCenterAndRadius(new Position(60d, 5d), Distance.FromKilometers(200d));
        private ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        private ObservableCollection<Circle> _circles = new ObservableCollection<Circle>();
        private ObservableCollection<Polyline> _polylines = new ObservableCollection<Polyline>();
        private Track _selectedTrack;
        private int _trackCount;
        private Distance _distance;
        private DateTimeOffset _firstTrackTimestamp;
        private string _remainingTrackingTime;
        /// <summary>
        /// Starts at 1 and is raised to the point count only once at least two points have been
        /// loaded.
        /// </summary>
        private int _maxTrackSliderValue = 1;

        public ActiveTrackViewModel(IUserSession userSession, IUserDialogs userDialogs) : base(userDialogs)
        {
            _userSession = userSession;
        }

        private IEnumerable<Track> Tracks
        {
            get { return _tracks; }
            set
            {
                if (Equals(_tracks, value)) return;
                _tracks = value;
                RaisePropertyChanged("Tracks");
            }
        }

        /// <summary>
        /// Index into both Tracks and Pins, which stay aligned because AddPins adds one pin per
        /// track in the same sorted order.
        /// </summary>
        public int SelectedTrackIndex
        {
            get { return _selectedTrackIndex; }
            set
            {
                // Ignoring an unchanged value avoids reloading pin icons when the binding writes
                // back the same index.
                if (_selectedTrackIndex == value) return;
                try
                {
                    _selectedTrackIndex = value;
                    RaisePropertyChanged("SelectedTrackIndex");
                    var track = Tracks.ElementAtOrDefault(_selectedTrackIndex);

                    // Without a pin at this index the setter stops here, so SelectedTrack keeps
                    // its old value even when a track exists at the index.
                    if (value >= Pins.Count) return;
                    var pin = Pins[value];
                    if (pin != null)
                    {
                        // All pins are reset to the past icon first, so only the chosen pin ends
                        // up with the latest icon.
                        ResetPinIcons();


                        var assembly = typeof(ActiveTrackView).GetTypeInfo().Assembly;
                        // The image is looked up under two resource names, and the second name is
                        // used when the first is not found in the assembly.
                        Stream stream = assembly.GetManifestResourceStream("TelraNia.latestLocation.png") ??
                                        assembly.GetManifestResourceStream("TelraNia.local.latestLocation.png");
                        pin.Icon = BitmapDescriptorFactory.FromStream(stream, "latestLocation.png");
                    }
                    if (track != null)
                        SelectedTrack = track;
                }
                catch (Exception e)
                {
                }
            }
        }

        /// <summary>
        /// Gives every current pin the past-location icon, opening a new resource stream for each
        /// pin.
        /// </summary>
        private void ResetPinIcons()
        {
            var assembly = typeof(ActiveTrackView).GetTypeInfo().Assembly;
            foreach (var pin in Pins)
            {
                Stream stream = assembly.GetManifestResourceStream("TelraNia.pastLocation.png") ??
                                assembly.GetManifestResourceStream("TelraNia.local.pastLocation.png");
                pin.Icon = BitmapDescriptorFactory.FromStream(stream, "pastLocation.png");
            }
        }

        private bool HasAskedForPermission
        {
            get { return _hasAskedForPermission; }
            set
            {
                if (_hasAskedForPermission == value) return;
                _hasAskedForPermission = value;
                RaisePropertyChanged("HasAskedForPermission");
            }
        }

        private long ActiveTrackingId
        {
            get { return _activeTrackingId; }
            set
            {
                if (_activeTrackingId == value) return;
                _activeTrackingId = value;
                RaisePropertyChanged("ActiveTrackingId");
            }
        }

        public bool LocationEnabled
        {
            get { return _locationEnabled; }
            set
            {
                if (_locationEnabled == value) return;
                _locationEnabled = value;
                RaisePropertyChanged("LocationEnabled");
            }
        }

        public MapSpan Region
        {
            get { return _mapRegion; }
            set
            {
                if (_mapRegion == value) return;
                _mapRegion = value;
                RaisePropertyChanged("Region");
            }
        }

        public ObservableCollection<Pin> Pins
        {
            get { return _pins; }
            set
            {
                if (Equals(_pins, value)) return;
                _pins = value;
                RaisePropertyChanged("Pins");
            }
        }

        public ObservableCollection<Circle> Circles
        {
            get { return _circles; }
            set
            {
                if (Equals(_circles, value)) return;
                _circles = value;
                RaisePropertyChanged("Circles");
            }
        }
        public ObservableCollection<Polyline> Polylines
        {
            get { return _polylines; }
            set
            {
                if (Equals(_polylines, value)) return;
                _polylines = value;
                RaisePropertyChanged("Polylines");
            }
        }
        public Track SelectedTrack
        {
            get { return _selectedTrack; }
            private set
            {
                if (Equals(_selectedTrack, value)) return;
                _selectedTrack = value;
                RaisePropertyChanged("SelectedTrack");
            }
        }

        public int TrackCount
        {
            get { return _trackCount; }
            set
            {
                if (_trackCount == value) return;
                _trackCount = value;
                RaisePropertyChanged("TrackCount");
            }
        }
        public Distance Distance
        {
            get { return _distance; }
            set
            {
                if (_distance == value) return;
                _distance = value;
                RaisePropertyChanged(nameof(Distance));
            }
        }
        public DateTimeOffset FirstTrackTimestamp
        {
            get { return _firstTrackTimestamp; }
            set
            {
                if (_firstTrackTimestamp == value) return;
                _firstTrackTimestamp = value;
                RaisePropertyChanged("FirstTrackTimestamp");
            }
        }

        public string RemainingTrackingTime
        {
            get { return _remainingTrackingTime; }
            set
            {
                if (_remainingTrackingTime == value) return;
                _remainingTrackingTime = value;
                RaisePropertyChanged("RemainingTrackingTime");
            }
        }

        public int MaxTrackSliderValue
        {
            get { return _maxTrackSliderValue; }
            set
            {
                if (_maxTrackSliderValue == value) return;
                _maxTrackSliderValue = value;
                RaisePropertyChanged("MaxTrackSliderValue");
            }
        }


        /// <summary>
        /// initData, when given, must be a boxed long holding the tracking id; any other type makes
        /// the cast throw.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData != null)
            {
                ActiveTrackingId = (long)initData;
            }

            try
            {
                // If the two-letter language name cannot form a CultureInfo, the catch falls back
                // to English so Humanize still has a culture.
                _humCulture = new CultureInfo(AppResources.Culture.TwoLetterISOLanguageName);
            }
            catch (Exception e)
            {
                _humCulture = new CultureInfo("en");
            }
            // TrackCount is kept at least 1 until real points are loaded.
            if (TrackCount == 0)
            {
                TrackCount = 1;
            }
            // Subscriptions are made here and again in ViewIsAppearing, because ViewIsDisappearing
            // removes them.
            SubscribeToMessagingcenter();
        }

        private void UnsubscribeFromMessagingCenter()
        {
            MessagingCenter.Unsubscribe<string>(this, "TrackingResultSent");
            MessagingCenter.Unsubscribe<ThemeMessage>(this, "ThemeChanged");
            MessagingCenter.Unsubscribe<LocationMessage>(this, "Location");
            MessagingCenter.Unsubscribe<StopServiceMessage>(this, "ServiceStopped");
        }
        /// <summary>
        /// Removing the handlers first means repeated calls leave one handler per message, not
        /// several.
        /// </summary>
        private void SubscribeToMessagingcenter()
        {
            UnsubscribeFromMessagingCenter();
    
            MessagingCenter.Subscribe<string>(this, "TrackingResultSent", async (sender) =>
            {
                // Waits 5 seconds before refetching after a result is sent, then reloads the whole
                // track.
                await Task.Delay(5000);
                await GetUserTracks();
            });

            // The handler ignores the message content and only reapplies the bar colours.
            MessagingCenter.Subscribe<ThemeMessage>(this, "ThemeChanged", (tm) => { ThemeChanged(); });
            MessagingCenter.Subscribe<LocationMessage>(this, "Location", async (message) =>
            {
                // Each location message causes a refetch after 15 seconds; several messages close
                // together cause several fetches.
                await Task.Delay(15000);
                await GetUserTracks();
            });
            // StopTracking sends this message on non-iOS platforms, so that path ends here: an
            // alert, then a return to the root page.
            MessagingCenter.Subscribe<StopServiceMessage>(this, "ServiceStopped", async (message) =>
            {
                await _userDialogs.AlertAsync(new AlertConfig
                {
                    Title = TranslationManager.Translate("SharingStopped"),
                    Message = TranslationManager.Translate("TrackingStopped"),
                    OkText = TranslationManager.Translate("OKButton")
                });
                // The pop is sent to the main thread because the handler may run on another thread
                // after the awaited alert.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    await CoreMethods.PopToRoot(true);

                });
               
               
            });
            
        }

        /// <summary>
        /// Reapplies the navigation bar colours from the application resources after a theme
        /// change; pages without a NavigationPage parent are left unchanged.
        /// </summary>
        private void ThemeChanged()
        {
            if (CurrentPage.Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = (Color) Application.Current.Resources["PageBackground"];
                navigationPage.BarTextColor = (Color) Application.Current.Resources["BodyColor"];
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            SubscribeToMessagingcenter();
            // The bar colours are set on every appearance, so a theme change made while this page
            // was hidden still shows.
            if (CurrentPage.Parent is NavigationPage navigationPage)
            {
                navigationPage.BarBackgroundColor = (Color) Application.Current.Resources["PageBackground"];
                navigationPage.BarTextColor = (Color) Application.Current.Resources["BodyColor"];
            }
            
            if (TrackCount == 0)
            {
                TrackCount = 1;
            }

            // Once HasAskedForPermission is true, LocationEnabled keeps the result of the first
            // prompt.
            if (!HasAskedForPermission)
                LocationEnabled = await PermissionChecker.HandleLocationPermission(_userDialogs);

            HasAskedForPermission = true;
            if (LocationEnabled)
            {
                var location = await Geolocation.GetLastKnownLocationAsync();
                // Radius is the reported accuracy plus 1000 m, or 1500 m without a reading; for
                // example, 200 m accuracy gives a 1200 m radius.
                var accuracy = 1500d;
                if (location != null)
                {
                    if (location.Accuracy != null)
                    {
                        accuracy = (double) location.Accuracy + 1000;
                    }

                    Region = MapSpan.FromCenterAndRadius(
                        new Position(location.Latitude, location.Longitude),
                        Distance.FromMeters(accuracy));
                }
            }

            // Track points take priority: when any exist, the region set from the device location
            // is replaced by a 1 km region around the first point.
            await GetUserTracks();
            if (Tracks.Any())
            {
                // After sorting, the first point is the one with the earliest LocTime.
                var track = Tracks.FirstOrDefault();
                if (track != null)
                    Region = MapSpan.FromCenterAndRadius(
                        new Position(track.Lat, track.Lng),
                        Distance.FromMeters(1000));
            }
        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            // After this the messages are ignored by this instance until the view appears again.
            UnsubscribeFromMessagingCenter();
        }

        /// <summary>
        /// Loads the points for ActiveTrackingId and refreshes the count, remaining time, polyline,
        /// slider range and pins.
        /// </summary>
        private async Task GetUserTracks()
        {
            using var response = await ApiManager.GetTracking(ActiveTrackingId);
            // On a failed status, nothing changes and the map keeps its current points.
            if (!response.IsSuccessStatusCode) return;
            using var stream = await response.Content.ReadAsStreamAsync();

            using var reader = new StreamReader(stream);
            using var jsonReader = new JsonTextReader(reader);
            var responseObject = _serializer.Deserialize<TraceResponse>(jsonReader);
            // An empty Tracks list in the response leaves the earlier Tracks, count and remaining
            // time as they were.
            if (responseObject != null && responseObject.Tracks.Any())
            {
                var sortedList = responseObject.Tracks.OrderBy(x => x.LocTime).ToList();
                Tracks = sortedList;
                TrackCount = Tracks.Count();
                // With no stored end time the default is DateTime.MinValue, so the span is
                // negative.
                var endDateTime = Preferences.Get("TrackingEndTimeStamp", DateTime.MinValue);
                var timeToEnd = endDateTime - DateTime.Now;
                // Precision is 2 units for an hour or more and 1 unit below that; for example, 90
                // minutes yields two units (an hour and 30 minutes) and 45 minutes yields one.
                RemainingTrackingTime = (endDateTime - DateTime.Now).Humanize(timeToEnd.TotalMinutes >= 60 ? 2 : 1,
                    _humCulture, maxUnit: Humanizer.Localisation.TimeUnit.Week);
            }

            // A line needs at least two points, so a single point only gets a pin and the slider
            // keeps its previous maximum.
            if (Tracks.Count() >= 2)
            {
                AddPolyline();
                MaxTrackSliderValue = Tracks.Count();
            }

            // Pins are added even when this fetch returned no new points, as long as earlier
            // points exist.
            AddPins();
        }

        /// <summary>
        /// Replaces the map line with one built from all points in time order; errors are caught so
        /// drawing cannot break the refresh.
        /// </summary>
        private void AddPolyline()
        {
            try
            {
                if (!Tracks.Any()) return;
                // Clearing and adding are both queued to the main thread, because the bound
                // collection drives the map control.
                Device.BeginInvokeOnMainThread(() => { Polylines.Clear(); });

                var polyline = new Polyline
                {
                    StrokeColor = Color.DarkRed,
                    StrokeWidth = 2
                };

                foreach (var track in Tracks)
                {
                    var position = new Position(track.Lat, track.Lng);
                    polyline.Positions.Add(position);
                }

                Device.BeginInvokeOnMainThread(() => { Polylines.Add(polyline); });
            }
            catch (Exception e)
            {
            }
        }

        /// <summary>
        /// Builds one pin per track point, centred on its position, and adds it on the main thread.
        /// </summary>
        private void AddPins()
        {
            if (!Tracks.Any()) return;
            var index = 0;
            foreach (var track in Tracks)
            {
                var assembly = typeof(ActiveTrackView).GetTypeInfo().Assembly;
                var file = "pastLocation.png";
                // Only the first point, and only while no pins exist yet, gets the latest icon;
                // every other point gets the past icon.
                if (!Pins.Any() && index == 0)
                {
                    file = "latestLocation.png";
                }

                index++;

                Point anchor = new Point(0.5, 0.5);
                // A new stream is opened on each pass and captured by that pass's main-thread
                // callback.
                Stream stream = assembly.GetManifestResourceStream("TelraNia." + file) ??
                                assembly.GetManifestResourceStream("TelraNia.local." + file);
                Device.BeginInvokeOnMainThread(() =>
                {
                    var pin = new Pin
                    {
                        Position = new Position(track.Lat, track.Lng),
                        Label = $"{track.LocTime}",
                        Type = PinType.Place,
                        IsVisible = true,
                        Icon = BitmapDescriptorFactory.FromStream(stream, file),
                        Anchor = anchor,
                        BindingContext = track,
                        ZIndex = track.ListIndex
                    };
                    // A pin is added only when the collection does not already contain an equal
                    // pin.
                    if (!Pins.Contains(pin))
                    {
                        Pins.Add(pin);
                    }
                });
            }
        }

        /// <summary>
        /// A new Command is created each time the property is read.
        /// </summary>
        public ICommand StopTracking => new Command(async () =>
        {
            try
            {
                // The loading dialog is disposed when the using block ends, whether through a
                // return or an exception.
                using (_userDialogs.Loading(TranslationManager.Translate("StoppingTrackMe")))
                {
                    // Only iOS stops updates here and calls the server; other platforms leave that
                    // to whatever handles the ServiceStopped message.
                    if (Device.RuntimePlatform == "iOS")
                    {
                        DependencyService.Resolve<ILocationService>().StopTrackingLocationUpdates();
                    }
                    else
                    {
                        Analytics.TrackEvent("Tracking LocationService",
                            new Dictionary<string, string> {{"Stop", "From user command"}});
                        MessagingCenter.Send(new StopServiceMessage() {TrackingId = ActiveTrackingId},
                            "ServiceStopped");
                        return;
                    }

                    var request = await ApiManager.StopTrackingMe(new TraceRequest
                        {TrackingId = ActiveTrackingId});
                    // NotFound counts as stopped, so only other failures show an error and keep
                    // the session active.
                    if (!request.IsSuccessStatusCode && request.StatusCode != System.Net.HttpStatusCode.NotFound)
                    {
                        var error = TranslationManager.Translate("ErrorStartingTrackMe");
                        _userDialogs.Alert(error, TranslationManager.Translate("GenericErrorTitle"),
                            TranslationManager.Translate("OKButton"));

                        return;
                    }

                    // A tracking id of -1 marks the user as having no active session; the change
                    // is then written to the cache.
                    _userSession.User.ActiveTrackingId = -1;
                    _userSession.InsertUserIntoCache();
                    // Removing the end time means GetUserTracks reads DateTime.MinValue from now
                    // on.
                    Preferences.Remove("TrackingEndTimeStamp");
                    await CoreMethods.PushPageModel<SentOkViewModel>(TranslationManager.Translate("TrackingStopped"),
                        false, true);
                }
            }
            catch (Exception e)
            {
                // Exceptions are reported to App Center Crashes rather than shown to the user.
                Crashes.TrackError(e);
            }
        });

        /// <summary>
        /// Opens the map layer options as a popup that shares this view model's dialog service.
        /// </summary>
        public ICommand OpenMapLayerOptions => new Command(async () =>
        {
            await PopupNavigation.Instance.PushAsync(new MapLayerOptionsPopupView(_userDialogs));
        });
    }
}
