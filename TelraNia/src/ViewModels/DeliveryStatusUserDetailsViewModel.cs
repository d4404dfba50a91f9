/*
 * Shows how alert messages reached one user. Init takes a pair made of the alert's message
 * response and the chosen delivery report user, and keeps that user's messages. It wraps each one
 * in ExtendedAlertMessageDetails with channel flags, an icon, a readable channel name and success
 * state for display. Missing or wrongly typed init data pops the page instead.
 */
using Acr.UserDialogs;
using System.Collections.ObjectModel;
using System.Linq;
using TelraNia.Models;
using TelraNia.Models.Responses;

namespace TelraNia.ViewModels
{
    public class DeliveryStatusUserDetailsViewModel : BaseViewModel
    {
        #region Fields
        /// <summary>
        /// Starts empty, and Init appends to it without clearing.
        /// </summary>
        private ObservableCollection<ExtendedAlertMessageDetails> _messages = new ObservableCollection<ExtendedAlertMessageDetails>();
        #endregion

        #region Properties
        public ObservableCollection<ExtendedAlertMessageDetails> Messages
        {
            get => _messages;
            set
            {
                if (Equals(_messages, value)) return;
                _messages = value;
                RaisePropertyChanged();
            }
        }

        private string _username;
        public string Username
        {
            get => _username; 
            set
            {
                if (string.Equals(_username, value, System.StringComparison.Ordinal)) return;
                _username = value;
                RaisePropertyChanged();
            }
        }
        #endregion

        #region Constructor
        public DeliveryStatusUserDetailsViewModel(IUserDialogs userDialogs) : base(userDialogs)
        {
        }
        #endregion

        #region Overrides
        public async override void Init(object initData)
        {
            base.Init(initData);
            if (initData != null)
            {
                // Anything other than this exact tuple type closes the page before any state is
                // set.
                if (!(initData is System.Tuple<AlertMessagesResponse, DeliveryReportUser> deliveryStatusDetails))
                {
                    await CoreMethods.PopPageModel();
                    return;
                }
                var alertSmsPushResult = deliveryStatusDetails.Item1;
                var selectedUser = deliveryStatusDetails.Item2;
                // Only messages whose UserId equals the selected user's Id are kept; if none
                // match, the list stays empty.
                var userMessageDetails = alertSmsPushResult.Messages
                                                                .Where(x => x.UserId == selectedUser.Id);
                Username = selectedUser.UserName;
                foreach (var message in userMessageDetails)
                {
                    var msg = new ExtendedAlertMessageDetails(message);
                    // Channel and OS comparisons ignore case, so "Push" or "IOS" match.
                    if (msg.Channel.Equals("push", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        msg.IsPush = true;
                        // A push message for another OS stays marked as push but gets no icon or
                        // friendly name.
                        if (msg.DeviceOS.Equals("ios", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            msg.IsIos = true;
                            msg.BackgroundImage = "resource://TelraNia.Svg.apple-logo.svg";
                            msg.ChannelFriendlyName = "iOS app";
                        }
                        else if (msg.DeviceOS.Equals("android", System.StringComparison.InvariantCultureIgnoreCase))
                        {
                            msg.IsIos = false;
                            msg.BackgroundImage = "resource://TelraNia.Svg.android-logo.svg";
                            msg.ChannelFriendlyName = "Android app";
                        }

                    }
                    else if (msg.Channel.Equals("sms", System.StringComparison.InvariantCultureIgnoreCase))
                    {
                        // SMS messages clear IsPush and set IsSms; a channel that is neither push
                        // nor sms keeps whatever the wrapper set.
                        msg.IsPush = false;
                        msg.IsSms = true;
                        msg.BackgroundImage = "resource://TelraNia.Svg.sms-icon.svg";
                        msg.ChannelFriendlyName = "SMS";
                    }
                    // Only a "delivered" status sets Success; every other status leaves it as the
                    // wrapper set it.
                    if (msg.Status.Equals("delivered", System.StringComparison.InvariantCultureIgnoreCase))
                        msg.Success = true;
                    Messages.Add(msg);
                }
            }
            else
            {
                // Null init data also closes the page.
                await CoreMethods.PopPageModel();
            }
        }
        #endregion
    }
}
