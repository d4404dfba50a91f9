namespace TelraNia
{
    /// <summary>
    /// MessagingCenter "ServiceStarted": tracking has started and the platform's background
    /// location service should run.
    /// </summary>
    public class StartServiceMessage
    {
        public long TrackingId { get; set; }
    }

    /// <summary>
    /// MessagingCenter "ServiceStopped": tracking has ended and the background location service
    /// should stop.
    /// </summary>
    public class StopServiceMessage
    {
        public long TrackingId { get; set; }
    }

    /// <summary>
    /// MessagingCenter "Location": one position fix from the background location service.
    /// TimeStamp is ISO 8601 with milliseconds and UTC offset, as the tracking API takes it.
    /// </summary>
    public class LocationMessage
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Radius { get; set; }
        public string TimeStamp { get; set; }
    }
}
