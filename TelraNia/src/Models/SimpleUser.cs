/*
 * User contact read from JSON, plus a command that opens the phone dialer for the user passed in
 * as the command parameter.
 */
using Newtonsoft.Json;
using System;
using System.Windows.Input;
using Microsoft.AppCenter.Crashes;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Models
{
    public class SimpleUser
    {
        [JsonProperty("mobile")]
        public string Mobile { get; set; }

        [JsonProperty("userId")]
        public long UserId { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("role")]
        public string Role { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }
        [JsonProperty("profilePhoto")]
        public string ProfilePhoto { get; set; }

        /// <summary>
        /// Expression-bodied, so each read builds a new Command. It dials the Mobile number of the
        /// command parameter, not of this instance.
        /// </summary>
        public ICommand PlacePhoneCall =>
            new Command(delegate (object user)
            {
                try
                {
                    // If the parameter is not a SimpleUser, the as cast yields null and the member
                    // access throws NullReferenceException. The final catch then sends that
                    // exception to Crashes.TrackError.
                    PhoneDialer.Open((user as SimpleUser).Mobile);
                }
                catch (ArgumentNullException)
                {
                    // Number was null or white space
                }
                catch (FeatureNotSupportedException)
                {
                    // Phone Dialer is not supported on this device.
                }
                catch (Exception ex)
                {
                    // Any failure not caught above is reported to App Center and then swallowed,
                    // so the command never rethrows.
                    Crashes.TrackError(ex);
                }
            });
    }
}
