using System;
using System.Collections.Generic;
using TelraNia.Models.Enums;

namespace TelraNia.Models
{
    /// <summary>
    /// The signed-in user of this device, kept by the session and cached as JSON.
    /// </summary>
    public class User
    {
        public long UserId { get; set; }

        public string UserName { get; set; }

        public string Email { get; set; }

        public string Mobile { get; set; }

        public string Role { get; set; }

        public string DeviceId { get; set; }

        /// <summary>
        /// Only read to move an older cached token to secure storage; it is blank afterwards.
        /// </summary>
        public string AccessToken { get; set; }

        public string PushToken { get; set; }

        public UserType UserType { get; set; }

        public List<Customer> Customers { get; set; }

        public Customer SelectedCustomer { get; set; }

        public long SelectedCustomerId { get; set; }

        public string CustomerName { get; set; }

        public long ActiveTrackingId { get; set; }

        public long[] TrackingSubscriberIds { get; set; }

        public DateTime NoPosStopTimeStamp { get; set; }

        public DateTime SilentStopTimeStamp { get; set; }

        public bool RequiresLocalAuthentication { get; set; }

        public bool MuteComments { get; set; }
    }
}
