/*
 * Describes one device of a delivery report recipient, with its status.
 */
namespace TelraNia.Models
{
    public class DeliveryReportDevice
    {
        public string Status { get; set; }
        public string DeviceName { get; set; }
        public string OS { get; set; }
        public string DeviceId { get; set; }
    }
}
