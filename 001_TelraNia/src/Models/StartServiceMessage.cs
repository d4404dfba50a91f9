namespace TelraNia.Models
{
    /// <summary>
    /// Sent through MessagingCenter under "ServiceStarted".
    /// </summary>
    public class StartServiceMessage
    {
        public long TrackingId { get; set; }
    }
}
