/*
 * Starts and stops two kinds of location updates, significant-change and continuous tracking, each
 * reporting success as a bool. It also checks whether location services are enabled and opens the
 * location settings.
 */
namespace TelraNia.Interfaces
{
    public interface ILocationService
    {
        bool StartSignificantChangeOfLocationUpdates();
        bool StopSignificantChangeOfLocationUpdates();
        bool StartTrackingLocationUpdates();
        bool StopTrackingLocationUpdates();
        bool IsLocationServiceEnabled();
        void OpenGlobalLocationSettings();
    }
}
