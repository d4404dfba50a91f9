namespace TelraNia.Models.Responses
{
    /// <summary>
    /// An AlertMessageDetails with the display flags and texts of the user details list; the
    /// constructor copies the message, and the caller fills in the rest.
    /// </summary>
    public class ExtendedAlertMessageDetails : AlertMessageDetails
    {
        public ExtendedAlertMessageDetails(AlertMessageDetails message)
        {
            this.MessageId = message.MessageId;
            this.UserId = message.UserId;
            this.UserName = message.UserName;
            this.ProfilePhoto = message.ProfilePhoto;
            this.DeviceId = message.DeviceId;
            this.DeviceName = message.DeviceName;
            this.DeviceOS = message.DeviceOS;
            this.Channel = message.Channel;
            this.Status = message.Status;
            this.SentTs = message.SentTs;
            this.UpdateTs = message.UpdateTs;
            this.Position = message.Position;
        }

        public bool IsPush { get; set; }

        public bool IsSms { get; set; }

        public bool IsIos { get; set; }

        public string BackgroundImage { get; set; }

        public string ChannelFriendlyName { get; set; }

        public bool Success { get; set; }
    }
}
