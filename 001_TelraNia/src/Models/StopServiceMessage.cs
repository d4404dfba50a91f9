namespace TelraNia.Models
{
    /// <summary>
    /// Sent through MessagingCenter under "ServiceStopped".
    /// </summary>
    public class StopServiceMessage
    {
        public long TrackingId { get; set; }
    }
}
