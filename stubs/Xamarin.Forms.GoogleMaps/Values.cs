// Stand-in for the value types of Xamarin.Forms.GoogleMaps: Position, Distance, MapSpan, CameraPosition,
// CameraUpdate(Factory), BitmapDescriptor(Factory), PinType, MapType, MapStyle and UiSettings.
using System;
using System.IO;

namespace Xamarin.Forms.GoogleMaps
{
    public struct Position : IEquatable<Position>
    {
        /// <summary>
        /// Latitude and longitude are kept exactly as given, whereas the library's Position clamps
        /// latitude to ±90 and longitude to ±180.
        /// </summary>
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public bool Equals(Position other) => Latitude.Equals(other.Latitude) && Longitude.Equals(other.Longitude);

        public override bool Equals(object obj) => obj is Position other && Equals(other);

        public override int GetHashCode() => HashCode.Combine(Latitude, Longitude);

        public static bool operator ==(Position left, Position right) => left.Equals(right);

        public static bool operator !=(Position left, Position right) => !left.Equals(right);

        public override string ToString() => $"{Latitude}, {Longitude}";
    }

    public struct Distance : IEquatable<Distance>
    {
        const double MetersPerKilometer = 1000d;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public double Kilometers => Meters / MetersPerKilometer;

        public static Distance FromMeters(double meters) => new Distance(meters);

        public static Distance FromKilometers(double kilometers) => new Distance(kilometers * MetersPerKilometer);

        public bool Equals(Distance other) => Meters.Equals(other.Meters);

        public override bool Equals(object obj) => obj is Distance other && Equals(other);

        public override int GetHashCode() => Meters.GetHashCode();

        public static bool operator ==(Distance left, Distance right) => left.Equals(right);

        public static bool operator !=(Distance left, Distance right) => !left.Equals(right);
    }

    /// <summary>The part of the map around a centre: a square of twice the radius on a side.</summary>
    public sealed class MapSpan
    {
        const double MetersPerDegreeLatitude = 111320d;

        /// <summary>
        /// Spans are kept as given with no limit, whereas the library's MapSpan caps latitude
        /// degrees at 90 and longitude degrees at 180.
        /// </summary>
        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = latitudeDegrees;
            LongitudeDegrees = longitudeDegrees;
        }

        public Position Center { get; }

        public double LatitudeDegrees { get; }

        public double LongitudeDegrees { get; }

        /// <summary>
        /// Only the latitude span is used here, whereas the library takes half the smaller of the
        /// latitude and longitude spans. Away from the equator the longitude span is wider, so both
        /// give the same radius for spans made by FromCenterAndRadius.
        /// </summary>
        public Distance Radius => Distance.FromMeters(LatitudeDegrees / 2d * MetersPerDegreeLatitude);

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            var latitudeDegrees = 2d * radius.Meters / MetersPerDegreeLatitude;
            var cos = Math.Cos(center.Latitude * Math.PI / 180d);
            var longitudeDegrees = cos > 1e-9 ? latitudeDegrees / cos : 180d;
            return new MapSpan(center, latitudeDegrees, longitudeDegrees);
        }
    }

    public sealed class CameraPosition
    {
        public CameraPosition(Position target, double zoom)
        {
            Target = target;
            Zoom = zoom;
        }

        public Position Target { get; }

        public double Zoom { get; }
    }

    /// <summary>A camera move to a camera position.</summary>
    public sealed class CameraUpdate
    {
        internal CameraUpdate(CameraPosition position)
        {
            CameraPosition = position;
        }

        public CameraPosition CameraPosition { get; }
    }

    public static class CameraUpdateFactory
    {
        public static CameraUpdate NewCameraPosition(CameraPosition cameraPosition) => new CameraUpdate(cameraPosition);
    }

    /// <summary>A pin image: a stream with an id, or the name of an image bundled with the app.</summary>
    public sealed class BitmapDescriptor
    {
        internal BitmapDescriptor(string id, Stream stream, string bundleName)
        {
            Id = id;
            Stream = stream;
            BundleName = bundleName;
        }

        public string Id { get; }

        public Stream Stream { get; }

        public string BundleName { get; }
    }

    public static class BitmapDescriptorFactory
    {
        public static BitmapDescriptor FromStream(Stream stream, string id) => new BitmapDescriptor(id, stream, null);

        public static BitmapDescriptor FromBundle(string bundleName) => new BitmapDescriptor(bundleName, null, bundleName);
    }

    public enum PinType
    {
        Generic,
        Place
    }

    public enum MapType
    {
        Street,
        Satellite,
        Hybrid,
        Terrain,
        None
    }

    /// <summary>A map style given as Google Maps style JSON.</summary>
    public sealed class MapStyle
    {
        MapStyle(string jsonStyle)
        {
            JsonStyle = jsonStyle;
        }

        public string JsonStyle { get; }

        public static MapStyle FromJson(string json) => new MapStyle(json);
    }

    public sealed class UiSettings
    {
        public bool ZoomControlsEnabled { get; set; } = true;
    }
}
