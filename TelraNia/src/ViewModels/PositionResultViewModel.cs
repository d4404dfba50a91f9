/*
 * Tracks the result of locating the people and devices of one alert, and shows it on a map and in
 * a list. Init stores the alert id. Each time the view appears, the navigation bar is styled,
 * location permission is asked for once, and the map centres on the last known location. Then a
 * 5-second timer starts and runs UpdateStatus repeatedly. UpdateStatus reads user and device
 * totals, fetches the devices with status "delivered", merges them into FoundDevices and adds a
 * pin for each new one. Choosing a device, from a pin or the list, zooms to it and draws its
 * accuracy circle.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Input;
using Acr.UserDialogs;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Services;
using TelraNia.Helpers;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Requests;
using TelraNia.Views;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.GoogleMaps;
using Xamarin.Forms.GoogleMaps.Bindings;
using Command = Xamarin.Forms.Command;
using Distance = Xamarin.Forms.GoogleMaps.Distance;
using Position = Xamarin.Forms.GoogleMaps.Position;
using Device = Xamarin.Forms.Device;

namespace TelraNia.ViewModels
{
    internal class PositionResultViewModel : BaseViewModel
    {
        #region --Variables--

        /// <summary>
        /// One serializer is shared by the three methods that parse API responses, each reading
        /// straight from the response stream.
        /// </summary>
        private readonly JsonSerializer _serializer = new JsonSerializer();
        private long _alertId;
        private bool _showsList;
        /// <summary>
        /// Poll counter for the refresh timer. It is reset to 0 when the view appears and raised to
        /// 50 when it disappears, so ShouldStopRefresh ends the timer at its next tick.
        /// </summary>
        private int _counter;
        private ObservableCollection<Pin> _pins = new ObservableCollection<Pin>();
        private ObservableCollection<Circle> _circles = new ObservableCollection<Circle>();
        public MoveToRegionRequest Request { get; } = new MoveToRegionRequest();
        public MoveToRegionRequest MoveToRegionRequest { get; } = new MoveToRegionRequest();
        /// <summary>
        /// Starting view, shown until a last-known location or a device zoom replaces Region.
        /// </summary>
        private MapSpan _region = MapSpan.FromCenterAndRadius(new Position(60, 5), Distance.FromKilometers(200));
        private PositioningStats _userPositioningStats = new PositioningStats();
        private long _totalUsers;

        private PositioningStats _devicePositioningStats = new PositioningStats();
        private long _totalDevices;

        private ObservableCollection<PositioningDevice> _foundDevices = new ObservableCollection<PositioningDevice>();
        private int _totalFoundDevicesCount;

        /// <summary>
        /// Both status texts start as translated placeholders and are replaced by formatted counts
        /// once UpdateStatus has data.
        /// </summary>
        private string _locatingText = TranslationManager.Translate("StartedLocatingTeamMembers");

        private string _foundDevicesText = TranslationManager.Translate("WaitingForLocations");
        private bool _locationEnabled;
        private bool _hasAskedForPermission;
        private bool _showsDeviceDetails;
        /// <summary>
        /// The poll started by the most recent timer tick. The timer checks it so that at most one
        /// timer-driven poll runs at a time.
        /// </summary>
        private Task _refreshTask;
        #endregion
        
        
        #region --Properties--
        
        public long AlertId
        {
            get => _alertId;
            set
            {
                if (_alertId == value)
                {
                    return;
                }

                _alertId = value;
                RaisePropertyChanged(nameof(AlertId));
            }
        }

        public bool ShowsList
        {
            get => _showsList;
            set
            {
                if (_showsList == value)
                {
                    return;
                }

                _showsList = value;
                RaisePropertyChanged(nameof(ShowsList));
            }
        }

        public int Counter
        {
            get => _counter;
            set
            {
                if (_counter == value)
                {
                    return;
                }

                _counter = value;
                RaisePropertyChanged(nameof(Counter));
            }
        }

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

        public PositioningStats UserPositioningStats
        {
            get => _userPositioningStats;
            set
            {
                if (Equals(_userPositioningStats, value))
                {
                    return;
                }

                _userPositioningStats = value;
                RaisePropertyChanged(nameof(UserPositioningStats));
            }
        }

        public long TotalUsers
        {
            get => _totalUsers;
            set
            {
                if (_totalUsers == value)
                {
                    return;
                }

                _totalUsers = value;
                RaisePropertyChanged(nameof(TotalUsers));
            }
        }

        public PositioningStats DevicePositioningStats
        {
            get => _devicePositioningStats;
            set
            {
                if (Equals(_devicePositioningStats, value))
                {
                    return;
                }

                _devicePositioningStats = value;
                RaisePropertyChanged(nameof(DevicePositioningStats));
            }
        }

        public long TotalDevices
        {
            get => _totalDevices;
            set
            {
                if (_totalDevices == value)
                {
                    return;
                }

                _totalDevices = value;
                RaisePropertyChanged(nameof(TotalDevices));
            }
        }

        public ObservableCollection<PositioningDevice> FoundDevices
        {
            get => _foundDevices;
            set
            {
                if (Equals(_foundDevices, value))
                {
                    return;
                }

                _foundDevices = value;
                RaisePropertyChanged(nameof(FoundDevices));
            }
        }

        public int TotalFoundDevicesCount
        {
            get => _totalFoundDevicesCount;
            set
            {
                if (_totalFoundDevicesCount == value)
                {
                    return;
                }

                _totalFoundDevicesCount = value;
                RaisePropertyChanged(nameof(TotalFoundDevicesCount));
            }
        }

        public string LocatingText
        {
            get => _locatingText;
            set
            {
                if (string.Equals(_locatingText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _locatingText = value;
                RaisePropertyChanged(nameof(LocatingText));
            }
        }

        public string FoundDevicesText
        {
            get => _foundDevicesText;
            set
            {
                if (string.Equals(_foundDevicesText, value, StringComparison.Ordinal))
                {
                    return;
                }

                _foundDevicesText = value;
                RaisePropertyChanged(nameof(FoundDevicesText));
            }
        }

        public bool LocationEnabled
        {
            get => _locationEnabled;
            set
            {
                if (_locationEnabled == value)
                {
                    return;
                }

                _locationEnabled = value;
                RaisePropertyChanged(nameof(LocationEnabled));
            }
        }

        public bool HasAskedForPermission
        {
            get => _hasAskedForPermission;
            set
            {
                if (_hasAskedForPermission == value)
                {
                    return;
                }

                _hasAskedForPermission = value;
                RaisePropertyChanged(nameof(HasAskedForPermission));
            }
        }

        public bool ShowsDeviceDetails
        {
            get => _showsDeviceDetails;
            set
            {
                if (_showsDeviceDetails == value)
                {
                    return;
                }

                _showsDeviceDetails = value;
                RaisePropertyChanged(nameof(ShowsDeviceDetails));
            }
        }
        
        private PositioningDevice selectedDevice;
        /// <summary>
        /// Selecting a device switches from the list to the details panel and starts ZoomToDevice
        /// without awaiting it. A null value is ignored, so the previous selection stays in place.
        /// Assigning the same device again does nothing.
        /// </summary>
        public PositioningDevice SelectedDevice
        {
            get => selectedDevice;
            set
            {
                if (Equals(selectedDevice, value))
                {
                    return;
                }

                if (value == null)
                {
                    return;
                }

                if (value != null)
                {
                    selectedDevice = value;
                    RaisePropertyChanged(nameof(SelectedDevice));
                    ShowsList = false;
                    _ = ZoomToDevice(value);
                    ShowsDeviceDetails = true;
                }
            }
        }
        #endregion
        
        public PositionResultViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }

        /// <summary>
        /// initData must be the alert id as a boxed long, or the cast throws. With null, the id is
        /// left as it was.
        /// </summary>
        public override void Init(object initData)
        {
            base.Init(initData);
            if (initData == null)
            {
                return;
            }

            AlertId = (long) initData;
            // The backing field is set directly, so no change is raised and no zoom runs, but
            // selectedDevice is non-null from the start.
            selectedDevice = new PositioningDevice();
        }

        /// <summary>
        /// The method is async void, so every failure inside it is caught and reported to Crashes
        /// rather than rethrown.
        /// </summary>
        protected override async void ViewIsAppearing(object sender, EventArgs e)
        {
            base.ViewIsAppearing(sender, e);
            try
            {
                if (CurrentPage.Parent is NavigationPage navigation)
                {
                    navigation.BarBackgroundColor = (Color) Application.Current.Resources["PageBackground"];
                    navigation.BarTextColor = (Color) Application.Current.Resources["BodyColor"];
                }
                // Restarts the poll budget so the timer started below gets its full 20 ticks, even
                // after a previous disappearance set Counter to 50.
                Counter = 0;

                // The permission prompt is shown only once per view model. Later appearances reuse
                // the stored LocationEnabled result.
                if (!HasAskedForPermission)
                {
                    LocationEnabled = await PermissionChecker.HandleLocationPermission(_userDialogs);
                }

                HasAskedForPermission = true;

                if (LocationEnabled)
                {
                    var location = await Geolocation.GetLastKnownLocationAsync();
                    if (location != null)
                    {
                        // Radius is the reported accuracy plus 1000 m. For example, an accuracy of
                        // 35 m gives a 1035 m radius, and a missing accuracy gives 1000 m.
                        Region = MapSpan.FromCenterAndRadius(new Position(location.Latitude, location.Longitude),
                            Distance.FromMeters((location.Accuracy ?? 0) + 1000));
                    }
                }
                StartRefresh();
            }
            catch (Exception exception)
            {
                Crashes.TrackError(exception);
            }
        }

        /// <summary>
        /// Setting Counter to 50 makes the running timer stop at its next tick. Clearing the found
        /// devices and stats means the next appearance rebuilds the list from fresh polls.
        /// </summary>
        protected override void ViewIsDisappearing(object sender, EventArgs e)
        {
            base.ViewIsDisappearing(sender, e);
            Counter = 50;
            TotalUsers = 0;
            FoundDevices.Clear();
            UserPositioningStats = null;
            DevicePositioningStats = null;
        }

        private void StartRefresh()
        {
            // Returning false from the callback stops the timer. The first tick comes 5 s after
            // start. UpdateStatus is not awaited, and a tick that fires while a slow poll is
            // still running does not start another one.
            Device.StartTimer(TimeSpan.FromSeconds(5), () =>
            {
                if (_refreshTask == null || _refreshTask.IsCompleted)
                {
                    _refreshTask = UpdateStatus();
                }
                Counter++;
                if (ShouldStopRefresh())
                {
                    return false;
                }

                return true;
            });
        }

        /// <summary>
        /// Polling stops at tick 20, which is 100 s after the start. It also stops as soon as every
        /// device counted in the device stats has been found. For example, TotalDevices 4 with 4
        /// found devices stops early. Both counts must be above 0, so an alert with no devices
        /// still polls for the full 20 ticks.
        /// </summary>
        private bool ShouldStopRefresh()
        {
            if (Counter >= 20)
            {
                return true;
            }

            if (TotalDevices > 0 && TotalFoundDevicesCount > 0 && TotalFoundDevicesCount == TotalDevices)
            {
                return true;
            }

            return false;
        }
        
        /// <summary>
        /// The two stats requests run one after the other because the delivered-devices step below
        /// reads UserPositioningStats.
        /// </summary>
        private async Task UpdateStatus()
        {
            await GetUserPositioningStats();
            await GetDevicePositioningStats();
            if (TotalDevices > 0)
            {
                // The text is updated only once at least one device is known, so the placeholder
                // stays until then.
                LocatingText = string.Format(TranslationManager.Translate("LocatingXUsersWithXDevices"), TotalUsers,
                    TotalDevices);
            }

            // A null UserPositioningStats makes this comparison false, so nothing is fetched after
            // the view has disappeared or when the stats could not be parsed.
            if (UserPositioningStats?.Delivered > 0)
            {
                var devicesInAlert = await GetPositioningDevices("delivered");

                foreach (var device in devicesInAlert.Devices)
                {
                    // Devices are matched by DeviceId. An entry already in the list is kept as it
                    // is and not refreshed from the newer response.
                    var existing = FoundDevices.FirstOrDefault(x=>x.DeviceId == device.DeviceId);
                    if (existing == null)
                    {
                        if (string.IsNullOrEmpty(device.PlaceName))
                        {
                            // Reverse geocoding runs only for new devices whose place name is
                            // missing, so each device is looked up at most once.
                            device.PlaceName =
                                await GeoLocationHelper.GetAddress(device.Position.Lat, device.Position.Lng);
                        }
                        FoundDevices.Add(device);
                    }
                }

                // The sorted copy is a new collection instance, so the setter raises a change for
                // FoundDevices. The device objects themselves are the same ones as before.
                FoundDevices = new ObservableCollection<PositioningDevice>(FoundDevices.OrderBy(x=>x.UserName));

                // Devices are only ever added here, never removed, so the found count only grows
                // during polling.
                TotalFoundDevicesCount = FoundDevices.Count;
                if (FoundDevices.Count > 0)
                {
                    // The anonymous type compares by value, so rows with equal UserId and UserName
                    // count as one user. For example, three devices owned by two people give 2
                    // users and 3 devices.
                    var uniqueUsers = FoundDevices.Select(x => new {id=x.UserId, name=x.UserName}).Distinct();
                    FoundDevicesText = string.Format(TranslationManager.Translate("FoundXUsersXDevices"),
                        uniqueUsers.Count(),
                        FoundDevices.Count());
                    AddMapSymbols();
                }
            }
        }

        /// <summary>
        /// Only reading and parsing are inside the try. If the status is not a success, the
        /// previous stats and TotalUsers are kept.
        /// </summary>
        public async Task GetUserPositioningStats()
        {
            using var response = await ApiManager.GetUserPositioningStats(AlertId);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    using var stream = await response.Content.ReadAsStreamAsync();
                    using var streamReader = new System.IO.StreamReader(stream);
                    using var reader = new JsonTextReader(streamReader);
                    UserPositioningStats = _serializer.Deserialize<PositioningStats>(reader);
                    if (UserPositioningStats != null)
                    {
                        // TotalUsers is the sum of all seven status counts. For example, Sent 3,
                        // Delivered 2 and Rejected 1, with the others 0, gives 6.
                        TotalUsers = UserPositioningStats.Confirmed + UserPositioningStats.Delivered +
                                     UserPositioningStats.Expired + UserPositioningStats.NoPos +
                                     UserPositioningStats.NoTarget + UserPositioningStats.Rejected +
                                     UserPositioningStats.Sent;
                    }
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);
                }
            }
        }

        public async Task GetDevicePositioningStats()
        {
            using var response = await ApiManager.GetDevicePositioningStats(AlertId);
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    using var stream = await response.Content.ReadAsStreamAsync();
                    using var streamReader = new System.IO.StreamReader(stream);
                    using var reader = new JsonTextReader(streamReader);

                    DevicePositioningStats = _serializer.Deserialize<PositioningStats>(reader);
                    if (DevicePositioningStats != null)
                    {
                        // Device total, summed over the same seven fields as TotalUsers.
                        // ShouldStopRefresh compares it with the number of found devices.
                        TotalDevices = DevicePositioningStats.Confirmed + DevicePositioningStats.Delivered +
                                       DevicePositioningStats.Expired + DevicePositioningStats.NoPos +
                                       DevicePositioningStats.NoTarget + DevicePositioningStats.Rejected +
                                       DevicePositioningStats.Sent;
                    }
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);
                }
            }
        }

        /// <summary>
        /// status is sent as the request filter. If the response is not a success, or parsing
        /// throws, the freshly constructed result is returned instead.
        /// </summary>
        public async Task<PositioningDeviceResult> GetPositioningDevices(string status)
        {
            PositioningDeviceResult result = new PositioningDeviceResult();
            using var response = await ApiManager.GetPositioningDevices(AlertId,
                new GetPositioningDeviceRequest() {Status = status});
            if (response.IsSuccessStatusCode)
            {
                try
                {
                    using var stream = await response.Content.ReadAsStreamAsync();
                    using var streamReader = new System.IO.StreamReader(stream);
                    using var reader = new JsonTextReader(streamReader);
                    result = _serializer.Deserialize<PositioningDeviceResult>(reader);
                }
                catch (Exception exception)
                {
                    Crashes.TrackError(exception);
                }
            }

            return result;
        }

       

        /// <summary>
        /// The region change is posted to the main thread, which matters when the call comes from a
        /// background continuation.
        /// </summary>
        public async Task ZoomToDevice(PositioningDevice device)
        {
            ShowsList = false;
            if (device?.Position != null)
            {
                MainThread.BeginInvokeOnMainThread(() =>
                {
                    // The zoom radius adds 200 m to the device's reported radius. For example, a
                    // 50 m radius zooms to 250 m, so the whole circle fits on screen.
                    Region = MapSpan.FromCenterAndRadius(new Position(device.Position.Lat, device.Position.Lng),
                        Distance.FromMeters(device.Position.Radius + 200));
                });

                // Only one accuracy circle is shown at a time. Any earlier selection's circle is
                // removed first.
                Circles.Clear();
                Circles.Add(new Circle()
                {
                    Center = new Position(device.Position.Lat, device.Position.Lng),
                    Radius = Distance.FromMeters(device.Position.Radius),
                    StrokeColor = (Color) Application.Current.Resources["RedDark"],
                    StrokeWidth = 2f,
                    FillColor = Color.FromRgba(255, 0, 0, 32)
                });

                // The place name is read and written on SelectedDevice, not on the device
                // parameter. When the call comes from the SelectedDevice setter, these are the
                // same object.
                if (string.IsNullOrEmpty(selectedDevice.PlaceName))
                {
                    SelectedDevice.PlaceName =
                        await GeoLocationHelper.GetAddress(device.Position.Lat, device.Position.Lng);
                }

                ShowsDeviceDetails = true;
            }
        }

        /// <summary>
        /// New pins are added and none are removed. Pins keep the device as BindingContext, which
        /// PinClickedCommand later reads back.
        /// </summary>
        private void AddMapSymbols()
        {
            var assembly = typeof(PositionResultView).GetTypeInfo().Assembly;
            foreach (var device in FoundDevices)
            {
                // A device counts as pinned when Equals matches it to a pin's BindingContext.
                // Because the re-sort keeps the same device objects, it is not pinned twice across
                // polls.
                var existing = Pins.FirstOrDefault(x => Equals(x.BindingContext, device));
                if (existing == null)
                {
                    string icon;
                    Stream stream;
                    icon = "latestLocation.png";
                    // The icon is looked up as an embedded resource under the root namespace
                    // first, then under its local folder.
                    stream = assembly.GetManifestResourceStream("TelraNia." + icon) ??
                             assembly.GetManifestResourceStream("TelraNia.local." + icon);
                    Pins.Add(new Pin()
                    {
                        Label = device.DeviceName ?? "",
                        Position = new Position(device.Position.Lat, device.Position.Lng),
                        Type = PinType.Generic,
                        IsVisible = true,
                        Icon = BitmapDescriptorFactory.FromStream(stream, icon),
                        Anchor = new Point(0.5, 0.5),
                        BindingContext = device
                    });
                }
            }
        }
        #region --Commands--

        public ICommand PinClickedCommand => new Command(async (selectedPin) =>
        {
            if (selectedPin is PinClickedEventArgs args)
            {
                // Marking the click as handled suppresses the map's default pin-click handling, so
                // only the selection below drives the zoom and the details panel.
                args.Handled = true;
                var bindingContext = args.Pin.BindingContext;
                // A pin whose BindingContext is not a PositioningDevice yields null, which the
                // SelectedDevice setter ignores.
                SelectedDevice = bindingContext as PositioningDevice;
            }
        });

        /// <summary>
        /// Manual refresh. It does not check _refreshTask, so it can run alongside a poll started
        /// by the timer.
        /// </summary>
        public Command UpdateResults => new Command(async () =>
        {
            IsBusy = true;
            await UpdateStatus();
            IsBusy = false;
        });

        public ICommand ToggleShowsList => new Xamarin.Forms.Command<string>(async (string value) =>
        {
            // The command parameter must be a string that bool.Parse accepts, such as "True" or
            // "false". Any other value throws.
            ShowsList = bool.Parse(value);

            if (ShowsList)
            {
                // Because the SelectedDevice setter ignores null, this assignment leaves the
                // selection unchanged. Only the details panel is hidden when the list opens.
                SelectedDevice = null;
                ShowsDeviceDetails = false;
            }
        });

        public ICommand OpenMapLayerOptions => new Command(async () =>
        {
            // The popup receives the same dialog service this view model was built with.
            await PopupNavigation.Instance.PushAsync(new MapLayerOptionsPopupView(_userDialogs));
        });
        #endregion
    }
}
