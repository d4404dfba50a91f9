namespace TelraNia.Models
{
    /// <summary>
    /// A location fix, sent through MessagingCenter under "Location".
    /// </summary>
    public class LocationMessage
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public long Radius { get; set; }
        public string TimeStamp { get; set; }
    }
}
