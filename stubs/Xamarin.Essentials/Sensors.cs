// Stands in for Xamarin.Essentials' Permissions, Geolocation, Location and Connectivity: a phone whose user has
// granted nothing yet, with no location fix and with internet access, until the host or a test says otherwise.
using System;
using System.Collections.Concurrent;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public enum PermissionStatus
    {
        Unknown,
        Denied,
        Disabled,
        Granted,
        Restricted
    }

    public static class Permissions
    {
        static readonly ConcurrentDictionary<Type, PermissionStatus> Statuses = new ConcurrentDictionary<Type, PermissionStatus>();

        public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().CheckStatusAsync();

        public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
            new TPermission().RequestAsync();

        // What the phone's user has answered for a permission (the host or a test sets it).
        public static void SetStatus<TPermission>(PermissionStatus status) where TPermission : BasePermission =>
            Statuses[typeof(TPermission)] = status;

        public abstract class BasePermission
        {
            // Android answers Denied for a permission that was never granted.
            public virtual Task<PermissionStatus> CheckStatusAsync() =>
                Task.FromResult(Statuses.TryGetValue(GetType(), out var status) ? status : PermissionStatus.Denied);

            // Nobody is there to tap "Allow": the answer stays what the user has set.
            public virtual Task<PermissionStatus> RequestAsync() => CheckStatusAsync();
        }

        // Granting "always" also grants "when in use", as on the phone.
        public class LocationWhenInUse : BasePermission
        {
            public override Task<PermissionStatus> CheckStatusAsync() =>
                Statuses.TryGetValue(typeof(LocationAlways), out var always) && always == PermissionStatus.Granted
                    ? Task.FromResult(PermissionStatus.Granted)
                    : base.CheckStatusAsync();
        }

        public class LocationAlways : BasePermission
        {
        }
    }

    public class FeatureNotSupportedException : NotSupportedException
    {
        public FeatureNotSupportedException()
        {
        }

        public FeatureNotSupportedException(string message) : base(message)
        {
        }
    }

    public class FeatureNotEnabledException : InvalidOperationException
    {
        public FeatureNotEnabledException()
        {
        }

        public FeatureNotEnabledException(string message) : base(message)
        {
        }
    }

    public class Location
    {
        public Location()
        {
            Timestamp = DateTimeOffset.UtcNow;
        }

        public Location(double latitude, double longitude) : this()
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; set; }

        public double Longitude { get; set; }

        // Metres.
        public double? Accuracy { get; set; }

        public DateTimeOffset Timestamp { get; set; }
    }

    public enum GeolocationAccuracy
    {
        Default,
        Lowest,
        Low,
        Medium,
        High,
        Best
    }

    public class GeolocationRequest
    {
        public GeolocationAccuracy DesiredAccuracy { get; set; } = GeolocationAccuracy.Default;

        public TimeSpan Timeout { get; set; }
    }

    public static class Geolocation
    {
        // The fix the phone's location provider has; null while it has none (the host or a test sets it).
        public static Location CurrentFix { get; set; }

        public static Task<Location> GetLastKnownLocationAsync() => Task.FromResult(CurrentFix);

        public static Task<Location> GetLocationAsync(GeolocationRequest request) => Task.FromResult(CurrentFix);
    }

    public enum NetworkAccess
    {
        Unknown,
        None,
        Local,
        ConstrainedInternet,
        Internet
    }

    public class ConnectivityChangedEventArgs : EventArgs
    {
        public ConnectivityChangedEventArgs(NetworkAccess access) => NetworkAccess = access;

        public NetworkAccess NetworkAccess { get; }
    }

    public static class Connectivity
    {
        static NetworkAccess _networkAccess = NetworkAccess.Internet;

        public static NetworkAccess NetworkAccess => _networkAccess;

        public static event EventHandler<ConnectivityChangedEventArgs> ConnectivityChanged;

        // The network comes or goes (the host or a test calls this); subscribers hear of a change.
        public static void SetNetworkAccess(NetworkAccess access)
        {
            if (_networkAccess == access)
                return;
            _networkAccess = access;
            ConnectivityChanged?.Invoke(null, new ConnectivityChangedEventArgs(access));
        }
    }
}
