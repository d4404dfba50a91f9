/*
 * Shows one tracking subscription's location history on a Google map and keeps it refreshed while
 * the page is visible. On appearing, it fetches the trace for the subscription passed to Init. It
 * sorts the track points by time and draws them as a polyline plus one pin per point, then centres
 * the map on the newest point. A one-shot 40-second timer re-runs the fetch, and each successful
 * pass schedules the next one. The chain stops when the page disappears, because that bumps
 * _refreshGeneration, or when a push message reports that sharing stopped, because that clears
 * AutoRefreshIsRunning.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Helpers;
using TelraNia.Models;
using TelraNia.Models.Responses;
using TelraNia.Themes;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{

    public class TrackDetailsViewModel : BaseViewModel
    {
        private readonly JsonSerializer _serializer = new JsonSerializer();

        /// <summary>
        /// Starting view is a 200 km radius around latitude 60, longitude 5; ViewIsAppearing
        /// narrows it to 1000 m around the newest track point once data arrives.
        /// </summary>
        private MapSpan _region = MapSpan.FromCenterAndRadius(new Position(60, 5), Distance.FromKilometers(200));

        public MapSpan Region
        {
            get => _region;
            set
            {
                if (_region == value)
                {
                    return;
                }

                _region = value;
                RaisePropertyChanged(nameof(Region));
            }
        }

        private ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();

        public ObservableCollection<Pin> Pins
        {
            get => _pins;
            set
            {
                if (Equals(_pins, value))
                {
                    return;
                }

                _pins = value;
                RaisePropertyChanged(nameof(Pins));
            }
        }

        private ObservableCollection<Circle> _circles = new ObservableCollection<Circle>();

        public ObservableCollection<Circle> Circles
        {
            get => _circles;
            set
            {
                if (Equals(_circles, value))
                {
                    return;
                }

                _circles = value;
                RaisePropertyChanged(nameof(Circles));
            }
        }

        private ObservableCollection<Polyline> _polylines = new ObservableCollection<Polyline>();

        public ObservableCollection<Polyline> Polylines
        {
            get => _polylines;
            set
            {
                if (Equals(_polylines, value))
                {
                    return;
                }

                _polylines = value;
                RaisePropertyChanged(nameof(Polylines));
            }
        }

        private TraceResponse _currentTrace;

        public TraceResponse CurrentTrace
        {
            get => _currentTrace;
            private set
            {
                if (Equals(_currentTrace, value))
                {
                    return;
                }

                _currentTrace = value;
                // PlacePhoneCall builds a new Command on every get, so raising its change makes
                // bindings fetch a command that reads the new trace's Msisdn.
                RaisePropertyChanged(nameof(PlacePhoneCall));
                RaisePropertyChanged(nameof(CurrentTrace));
            }
        }

        private IEnumerable<Track> _tracks = new List<Track>();

        private IEnumerable<Track> Tracks
        {
            get => _tracks;
            set
            {
                if (Equals(_tracks, value))
                {
                    return;
                }

                _tracks = value;
                RaisePropertyChanged(nameof(Tracks));
            }
        }

        private Track _selectedTrack;

        public Track SelectedTrack
        {
            get => _selectedTrack;
            private set
            {
                if (Equals(_selectedTrack, value))
                {
                    return;
                }

                _selectedTrack = value;
                RaisePropertyChanged(nameof(SelectedTrack));
            }
        }

        private TrackingSubscription _subscription;

        public TrackingSubscription TrackingSubscription
        {
            get => _subscription;
            set
            {
                if (Equals(_subscription, value))
                {
                    return;
                }

                _subscription = value;
                RaisePropertyChanged(nameof(TrackingSubscription));
            }
        }

        private int _trackCount;

        public int TrackCount
        {
            get => _trackCount;
            set
            {
                if (_trackCount == value)
                {
                    return;
                }

                _trackCount = value;
                RaisePropertyChanged(nameof(TrackCount));
            }
        }

        /// <summary>
        /// Counter that invalidates pending refreshes: GetUserTracks and each timer capture its
        /// value and quit if it has changed. For example, a timer scheduled at generation 0 finds 1
        /// after the page disappears and does not fetch.
        /// </summary>
        private int _refreshGeneration;

        private bool _autoRefreshIsRunning;

        /// <summary>
        /// Cleared by the push handler and on disappearing; the timer callback checks it before
        /// fetching.
        /// </summary>
        private bool AutoRefreshIsRunning
        {
            get => _autoRefreshIsRunning;
            set
            {
                if (_autoRefreshIsRunning == value)
                {
                    return;
                }

                _autoRefreshIsRunning = value;
                RaisePropertyChanged(nameof(AutoRefreshIsRunning));
            }
        }

        /// <summary>
        /// Set to the track count only when there are at least two points, so a single point leaves
        /// it at its previous value.
        /// </summary>
        private int _maxTrackSliderValue = 1;

        public int MaxTrackSliderValue
        {
            get => _maxTrackSliderValue;
            set
            {
                if (_maxTrackSliderValue == value)
                {
                    return;
                }

                _maxTrackSliderValue = value;
                RaisePropertyChanged(nameof(MaxTrackSliderValue));
            }
        }

        private int _selectedTrackIndex;

        /// <summary>
        /// The same index selects both a track in Tracks and a pin in Pins, so selection relies on
        /// pin i belonging to track i; AddPins adds pins in Tracks order.
        /// </summary>
        public int SelectedTrackIndex
        {
            get => _selectedTrackIndex;
            set
            {
                if (_selectedTrackIndex == value)
                {
                    return;
                }

                try
                {
                    _selectedTrackIndex = value;
                    RaisePropertyChanged(nameof(SelectedTrackIndex));

                    // ElementAtOrDefault yields null for an out-of-range index instead of
                    // throwing, which the null check below relies on.
                    var track = Tracks.ElementAtOrDefault(_selectedTrackIndex);
                    
                    // Pins are added asynchronously on the main thread, so right after a fetch the
                    // index can exceed Pins.Count. The method then returns before SelectedTrack is
                    // set, which is why ViewIsAppearing also assigns SelectedTrack directly.
                    if (value >= Pins.Count)
                    {
                        return;
                    }

                    var pin = Pins[value];

                    if (pin != null)
                    {
                        // Every pin is first turned back to the past-location icon, so only the
                        // selected pin shows the latest-location icon.
                        ResetPinIcons();

                        var assembly = typeof(ActiveTrackView).GetTypeInfo().Assembly;
                        // The resource is looked up under the plain name first, then under the
                        // "local" prefix.
                        var stream = assembly.GetManifestResourceStream("TelraNia.latestLocation.png") ?? assembly.GetManifestResourceStream("TelraNia.local.latestLocation.png");
                        pin.Icon = BitmapDescriptorFactory.FromStream(stream,"latestLocation.png");
                    }

                    if (track != null) SelectedTrack = track;
                }
                catch (Exception)
                {
                    // ignored
                }
            }
        }

        public TrackDetailsViewModel(IUserDialogs userDialogs)
            : base(userDialogs)
        {}

        public override void Init(object initData)
        {
            base.Init(initData);

            // Any other initData leaves TrackingSubscription unset, yet ViewIsAppearing reads its
            // Id, so this page expects a TrackingSubscription.
            if (initData is TrackingSubscription subscription)
            {
                TrackingSubscription = subscription;
            }
        }

        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);

            if (CurrentPage.Parent is NavigationPage nav)
            {
                nav.BarBackgroundColor = (Color) Application.Current.Resources["PageBackground"];
                nav.BarTextColor = (Color) Application.Current.Resources["BodyColor"];
            }

            // Awaited first so that Tracks is filled before the map is centred and the newest
            // point selected.
            await GetUserTracks(TrackingSubscription.Id);

            if (Tracks.HasAny())
            {
                var lastTrack = Tracks.LastOrDefault();

                if (lastTrack != null)
                {
                    Region = MapSpan.FromCenterAndRadius(new Position(lastTrack.Lat, lastTrack.Lng),
                        Distance.FromMeters(1000));

                    // Tracks is sorted by LocTime in GetUserTracks, so the last index is the
                    // newest point; with 4 tracks this selects index 3.
                    SelectedTrackIndex = Tracks.Count() - 1;

                    SelectedTrack = lastTrack;
                }
            }

            // Set after the first fetch. The timer it gates fires only 40 seconds after that fetch
            // scheduled it.
            AutoRefreshIsRunning = true;

            SubscribeToMessagingcenter();

        }

        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            // Both refresh guards are tripped before the base call, so any fetch or timer still in
            // flight sees the page as gone.
            AutoRefreshIsRunning = false;
            _refreshGeneration++;

            UnsubscribeMessagingcenter();

            base.ViewIsDisappearing(sender, e);
        }
        
        private void UnsubscribeMessagingcenter()
        {
            Console.WriteLine($" {Tag} MessagingCenter Unsubscribe");

            MessagingCenter.Unsubscribe<string, AlertDto>(this, "PushReceivedInApp");
            MessagingCenter.Unsubscribe<ThemeMessage>(this, "ThemeChanged");
        }

        /// <summary>
        /// Reapplies the same resource colours as ViewIsAppearing, so the navigation bar follows a
        /// theme switch while the page is open.
        /// </summary>
        private void ThemeChanged()
        {
            if (CurrentPage.Parent is NavigationPage nav)
            {
                nav.BarBackgroundColor = (Color) Application.Current.Resources["PageBackground"];
                nav.BarTextColor = (Color) Application.Current.Resources["BodyColor"];
            }
        }
        
        private void SubscribeToMessagingcenter()
        {
            Console.WriteLine($" {Tag} SubscribeToMessagingcenter");
            
            // Each subscription is paired with an Unsubscribe in UnsubscribeMessagingcenter,
            // called on disappearing.
            MessagingCenter.Subscribe<ThemeMessage>(this, "ThemeChanged", tm => { ThemeChanged(); });

            MessagingCenter.Subscribe<string, AlertDto>(this, "PushReceivedInApp", async (sender, alert) =>
            {
                // Only update events from tracking-subscriber notifications are handled; every
                // other push is ignored here.
                if(!alert.IsTypeTrackingSubscriberNotification() || !alert.IsEventUpdate()) return;
                
                Console.WriteLine($"{Tag} MessagingCenter PushReceivedInApp");

                // Stops further timer fetches before the dialog is shown, whatever the user then
                // chooses.
                AutoRefreshIsRunning = false;

                bool confirmed = await UserDialogs.ConfirmAsync(new ConfirmConfig()
                    {
                        Title = TranslationManager.Translate("SharingStopped"),
                        Message = TranslationManager.Translate("SharingStoppedMessage"),
                        OkText = TranslationManager.Translate("LeavePage"),
                        CancelText = TranslationManager.Translate("StayOnPage")
                    });

                if (confirmed)
                {
                    // Navigation back to the root runs on the main thread.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await CoreMethods.PopToRoot(true);
                    });
                }
            });
        }
        
        private async Task GetUserTracks(long trackingId)
        {
            // The generation is captured before the network call so a page that disappears during
            // the await can be detected afterwards.
            var generation = _refreshGeneration;

            using (var response = await ApiManager.GetTracking(trackingId))
            {
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (StreamReader streamReader = new StreamReader(stream))
                    using (JsonTextReader json = new JsonTextReader(streamReader))
                    {
                        var trace = _serializer.Deserialize<TraceResponse>(json);
                        // Assigned before the null checks, so a trace without tracks still updates
                        // the phone number used by PlacePhoneCall.
                        CurrentTrace = trace;

                        // This return exits the method inside the using blocks, skipping
                        // StartTimerForNextRefresh, so a null trace or missing track list ends the
                        // refresh chain. A non-success status code instead falls through and still
                        // schedules the next fetch.
                        if (trace?.Tracks == null) return;

                        // Oldest first, so the last element is the newest position and the
                        // polyline runs in time order.
                        var sortedTracks = trace.Tracks.OrderBy(x => x.LocTime).ToList();
                        
                        Tracks = sortedTracks;

                        TrackCount = Tracks.Count();

                        if (Tracks.Any())
                        {
                            // A polyline needs two points; for example, 3 tracks give a 3-point
                            // line and a slider maximum of 3.
                            if (Tracks.Count() >= 2)
                            {
                                AddPolyline();

                                MaxTrackSliderValue = Tracks.Count();
                            }

                            AddPins();
                        }
                    }
                }
            }

            if (generation != _refreshGeneration) return;

            StartTimerForNextRefresh();
        }
        
        /// <summary>
        /// Device.StartTimer repeats only while the callback returns true; every path here returns
        /// false, so each timer fires once and the next one comes from the following GetUserTracks.
        /// </summary>
        private void StartTimerForNextRefresh()
        {
            var generation = _refreshGeneration;

            Device.StartTimer(TimeSpan.FromSeconds(40), () =>
            {
                if (AutoRefreshIsRunning == false || generation != _refreshGeneration)
                {
                    return false;
                }

                // The returned task is not awaited, so the timer callback finishes at once while
                // the fetch continues and schedules its own successor.
                GetUserTracks(TrackingSubscription.Id);
                
                return false;
            });
        }

        private void AddPolyline()
        {
            // Clears the old line so each refresh shows a single polyline built from the current
            // Tracks.
            Polylines.Clear();

            var trace = new Polyline
            {
                StrokeColor = Color.DarkRed,
                StrokeWidth = 2
            };

            foreach (var track in Tracks)
            {
                var position = new Position(track.Lat, track.Lng);
                trace.Positions.Add(position);
            }

            // The finished polyline is added on the main thread because the map is bound to
            // Polylines.
            Device.BeginInvokeOnMainThread(() =>
            {
                Polylines.Add(trace);
            });
        }
        
        private void AddPins()
        {
            if (!Tracks.Any()) return;

            foreach (var track in Tracks)
            {
                // Each track opens its own resource stream, so no pin shares an icon stream with
                // another pin.
                var assembly = typeof(TrackDetailsView).GetTypeInfo().Assembly;

                const string fileName = "pastLocation.png";
                // (0.5, 0.5) centres the icon on the position instead of placing its bottom edge
                // there.
                Point anchor = new Point(0.5, 0.5);

                var stream = assembly.GetManifestResourceStream($"TelraNia.{fileName}") ?? assembly.GetManifestResourceStream("TelraNia.local." + fileName);

                // The pin is created and added on the main thread because Pins is bound to the
                // map, so pins appear after this method returns.
                Device.BeginInvokeOnMainThread(() =>
                {
                    var pin = new Pin
                        {
                            Position = new Position(track.Lat, track.Lng),
                            Label = $"{track.LocTime}",
                            Type = PinType.Place,
                            IsVisible = true,
                            Icon = BitmapDescriptorFactory.FromStream(stream, fileName),
                            Anchor = anchor,
                            BindingContext = track,
                            ZIndex = track.ListIndex
                        };

                    if (!Pins.Contains(pin))
                    {
                        Pins.Add(pin);
                    }
                });
            }
        }

        /// <summary>
        /// Each pin's icon gets its own resource stream.
        /// </summary>
        private void ResetPinIcons()
        {
            var assembly = typeof(ActiveTrackView).GetTypeInfo().Assembly;

            foreach (var p in Pins)
            {
                var stream = assembly.GetManifestResourceStream("TelraNia.pastLocation.png") ?? assembly.GetManifestResourceStream("TelraNia.local.pastLocation.png");
                p.Icon = BitmapDescriptorFactory.FromStream(stream, "pastLocation.png");
            }
        }

        public ICommand PlacePhoneCall => new Command(() =>
        {
            // Nothing is dialled without a number. A missing number and devices without a dialer
            // are ignored, and any other error is reported to App Center Crashes.
            try
            {
                if (!string.IsNullOrEmpty(CurrentTrace?.Msisdn))
                {
                    PhoneDialer.Open(CurrentTrace.Msisdn);
                }
            }
            catch (ArgumentNullException)
            {
                // no Phone number exists
            }
            catch (FeatureNotSupportedException)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                Crashes.TrackError(ex);
            }
        });
        
        public ICommand OpenMapLayerOptions => new Command(async () =>
        {
            // The popup gets this view model's dialog service.
            await Rg.Plugins.Popup.Services.PopupNavigation.Instance.PushAsync(new MapLayerOptionsPopupView(UserDialogs));
        });
    }
}
