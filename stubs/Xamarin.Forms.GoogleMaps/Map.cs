// Stand-in for Xamarin.Forms.GoogleMaps.Map: a map view with no tiles that keeps its pins, circles, polylines,
// camera position and visible region, and moves them as the app asks.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading.Tasks;

namespace Xamarin.Forms.GoogleMaps
{
    public class Map : View
    {
        // The zoom at which the map shows a square about 2 km across, used to turn zooms into spans and back.
        const double ReferenceZoom = 14d;
        const double ReferenceRadiusMeters = 1000d;

        public static readonly BindableProperty MyLocationEnabledProperty = BindableProperty.Create(nameof(MyLocationEnabled), typeof(bool), typeof(Map), false);

        public static readonly BindableProperty MapTypeProperty = BindableProperty.Create(nameof(MapType), typeof(MapType), typeof(Map), MapType.Street);

        public static readonly BindableProperty MapStyleProperty = BindableProperty.Create(nameof(MapStyle), typeof(MapStyle), typeof(Map), null);

        public static readonly BindableProperty InitialCameraUpdateProperty = BindableProperty.Create(nameof(InitialCameraUpdate), typeof(CameraUpdate), typeof(Map), null,
            propertyChanged: (b, o, n) => ((Map)b).OnInitialCameraUpdateChanged((CameraUpdate)n));

        bool _cameraMoved;

        public Map()
        {
            Region = MapSpan.FromCenterAndRadius(new Position(0d, 0d), Distance.FromKilometers(1000d));
            CameraPosition = new CameraPosition(Region.Center, ZoomFor(Region));
        }

        public bool MyLocationEnabled
        {
            get => (bool)GetValue(MyLocationEnabledProperty);
            set => SetValue(MyLocationEnabledProperty, value);
        }

        public MapType MapType
        {
            get => (MapType)GetValue(MapTypeProperty);
            set => SetValue(MapTypeProperty, value);
        }

        /// <summary>The style of the map; null is the default look.</summary>
        public MapStyle MapStyle
        {
            get => (MapStyle)GetValue(MapStyleProperty);
            set => SetValue(MapStyleProperty, value);
        }

        /// <summary>The camera the map opens with; it applies until the camera is first moved.</summary>
        public CameraUpdate InitialCameraUpdate
        {
            get => (CameraUpdate)GetValue(InitialCameraUpdateProperty);
            set => SetValue(InitialCameraUpdateProperty, value);
        }

        public UiSettings UiSettings { get; } = new UiSettings();

        public IList<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public IList<Circle> Circles { get; } = new ObservableCollection<Circle>();

        public IList<Polyline> Polylines { get; } = new ObservableCollection<Polyline>();

        /// <summary>The region the map shows now.</summary>
        public MapSpan Region { get; private set; }

        public CameraPosition CameraPosition { get; private set; }

        public event EventHandler<PinClickedEventArgs> PinClicked;

        public void MoveToRegion(MapSpan mapSpan, bool animate = true)
        {
            if (mapSpan == null)
                throw new ArgumentNullException(nameof(mapSpan));
            _cameraMoved = true;
            Region = mapSpan;
            CameraPosition = new CameraPosition(mapSpan.Center, ZoomFor(mapSpan));
            OnPropertyChanged(nameof(Region));
            OnPropertyChanged(nameof(CameraPosition));
        }

        public Task MoveCamera(CameraUpdate cameraUpdate)
        {
            if (cameraUpdate == null)
                throw new ArgumentNullException(nameof(cameraUpdate));
            _cameraMoved = true;
            Apply(cameraUpdate);
            return Task.CompletedTask;
        }

        /// <summary>What the platform map calls when a pin is tapped; true when a handler dealt with it.</summary>
        public bool SendPinClicked(Pin pin)
        {
            var args = new PinClickedEventArgs(pin);
            PinClicked?.Invoke(this, args);
            return args.Handled;
        }

        void OnInitialCameraUpdateChanged(CameraUpdate update)
        {
            if (update != null && !_cameraMoved)
                Apply(update);
        }

        void Apply(CameraUpdate update)
        {
            CameraPosition = update.CameraPosition;
            Region = MapSpan.FromCenterAndRadius(update.CameraPosition.Target,
                Distance.FromMeters(ReferenceRadiusMeters * Math.Pow(2d, ReferenceZoom - update.CameraPosition.Zoom)));
            OnPropertyChanged(nameof(Region));
            OnPropertyChanged(nameof(CameraPosition));
        }

        // Each zoom step halves the distance shown.
        static double ZoomFor(MapSpan span) =>
            ReferenceZoom - Math.Log(Math.Max(span.Radius.Meters, 1d) / ReferenceRadiusMeters, 2d);
    }
}
