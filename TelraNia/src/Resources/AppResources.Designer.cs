//------------------------------------------------------------------------------
// Strongly typed access to Resources/AppResources.resx, in the form the resx code generator
// writes (one property per key; keys that are no C# identifier get a '_' for the bad characters).
//------------------------------------------------------------------------------

namespace TelraNia.Resources {
    using System;
    
    
    public class AppResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        internal AppResources() {
        }
        
        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("TelraNia.Resources.AppResources", typeof(AppResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        /// Looks up a localized string similar to 10 minutes before.
        /// </summary>
        public static string _10MinutesBefore {
            get {
                return ResourceManager.GetString("10MinutesBefore", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 12 hours.
        /// </summary>
        public static string _12Hours {
            get {
                return ResourceManager.GetString("12Hours", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 15 minutes before.
        /// </summary>
        public static string _15MinutesBefore {
            get {
                return ResourceManager.GetString("15MinutesBefore", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 1 hour.
        /// </summary>
        public static string _1Hour {
            get {
                return ResourceManager.GetString("1Hour", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 1 hour before.
        /// </summary>
        public static string _1HourBefore {
            get {
                return ResourceManager.GetString("1HourBefore", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 24 hours.
        /// </summary>
        public static string _24Hours {
            get {
                return ResourceManager.GetString("24Hours", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 2 hours.
        /// </summary>
        public static string _2Hours {
            get {
                return ResourceManager.GetString("2Hours", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 2 hours before.
        /// </summary>
        public static string _2HoursBefore {
            get {
                return ResourceManager.GetString("2HoursBefore", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 30 minutes.
        /// </summary>
        public static string _30Minutes {
            get {
                return ResourceManager.GetString("30Minutes", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 30 minutes before.
        /// </summary>
        public static string _30MinutesBefore {
            get {
                return ResourceManager.GetString("30MinutesBefore", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 45 minutes before.
        /// </summary>
        public static string _45MinutesBefore {
            get {
                return ResourceManager.GetString("45MinutesBefore", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 4 hours.
        /// </summary>
        public static string _4Hours {
            get {
                return ResourceManager.GetString("4Hours", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 5 minutes before.
        /// </summary>
        public static string _5MinutesBefore {
            get {
                return ResourceManager.GetString("5MinutesBefore", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to 6 hours.
        /// </summary>
        public static string _6Hours {
            get {
                return ResourceManager.GetString("6Hours", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Abort.
        /// </summary>
        public static string Abort {
            get {
                return ResourceManager.GetString("Abort", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to active missions.
        /// </summary>
        public static string activeMissions {
            get {
                return ResourceManager.GetString("activeMissions", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Add +.
        /// </summary>
        public static string Add_ {
            get {
                return ResourceManager.GetString("Add+", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Please enter a name and a valid mobile number..
        /// </summary>
        public static string AddEmergencyContactValidationDescription {
            get {
                return ResourceManager.GetString("AddEmergencyContactValidationDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Missing information.
        /// </summary>
        public static string AddEmergencyContactValidationTitle {
            get {
                return ResourceManager.GetString("AddEmergencyContactValidationTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Add new emergency contact.
        /// </summary>
        public static string AddNewEmergencyContact {
            get {
                return ResourceManager.GetString("AddNewEmergencyContact", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Add SOS contact.
        /// </summary>
        public static string AddSosContact {
            get {
                return ResourceManager.GetString("AddSosContact", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Add update.
        /// </summary>
        public static string AddUpdate {
            get {
                return ResourceManager.GetString("AddUpdate", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Alarm.
        /// </summary>
        public static string Alarm {
            get {
                return ResourceManager.GetString("Alarm", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Alert.
        /// </summary>
        public static string Alert {
            get {
                return ResourceManager.GetString("Alert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send an alert to the team.
        /// </summary>
        public static string AlertActionDescription {
            get {
                return ResourceManager.GetString("AlertActionDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Alert details.
        /// </summary>
        public static string AlertDetails {
            get {
                return ResourceManager.GetString("AlertDetails", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Alert ID.
        /// </summary>
        public static string AlertId {
            get {
                return ResourceManager.GetString("AlertId", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The alert is sent without sound.
        /// </summary>
        public static string AlertSoundModeOff {
            get {
                return ResourceManager.GetString("AlertSoundModeOff", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The alert is sent with sound.
        /// </summary>
        public static string AlertSoundModeOn {
            get {
                return ResourceManager.GetString("AlertSoundModeOn", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The alert will be deleted..
        /// </summary>
        public static string AlertWillBeDeleted {
            get {
                return ResourceManager.GetString("AlertWillBeDeleted", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Allow push notifications.
        /// </summary>
        public static string AllowPushNotifications {
            get {
                return ResourceManager.GetString("AllowPushNotifications", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Allow push notifications so that you receive alerts as soon as they are sent..
        /// </summary>
        public static string AllowPushNotificationsDescription {
            get {
                return ResourceManager.GetString("AllowPushNotificationsDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to An alarm has been sent.
        /// </summary>
        public static string AnAlarmHasBeenSent {
            get {
                return ResourceManager.GetString("AnAlarmHasBeenSent", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your session has expired. Please log in again..
        /// </summary>
        public static string ApiUnauthorizedMessage {
            get {
                return ResourceManager.GetString("ApiUnauthorizedMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Not authorized.
        /// </summary>
        public static string ApiUnauthorizedTitle {
            get {
                return ResourceManager.GetString("ApiUnauthorizedTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to App version.
        /// </summary>
        public static string AppVersion {
            get {
                return ResourceManager.GetString("AppVersion", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Archive.
        /// </summary>
        public static string Archive {
            get {
                return ResourceManager.GetString("Archive", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Attachments.
        /// </summary>
        public static string Attachments {
            get {
                return ResourceManager.GetString("Attachments", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Attach photo.
        /// </summary>
        public static string AttachPhoto {
            get {
                return ResourceManager.GetString("AttachPhoto", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Confirm your identity.
        /// </summary>
        public static string AuthenticationReason {
            get {
                return ResourceManager.GetString("AuthenticationReason", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Automatic.
        /// </summary>
        public static string AutoTheme {
            get {
                return ResourceManager.GetString("AutoTheme", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Available subscribers.
        /// </summary>
        public static string AvailableSubscribers {
            get {
                return ResourceManager.GetString("AvailableSubscribers", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Receive alerts from your company and your teams..
        /// </summary>
        public static string BoardingScreen1Text {
            get {
                return ResourceManager.GetString("BoardingScreen1Text", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Stay informed.
        /// </summary>
        public static string BoardingScreen1Title {
            get {
                return ResourceManager.GetString("BoardingScreen1Title", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send alerts, alarms and SOS messages in seconds..
        /// </summary>
        public static string BoardingScreen2Text {
            get {
                return ResourceManager.GetString("BoardingScreen2Text", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Alert others.
        /// </summary>
        public static string BoardingScreen2Title {
            get {
                return ResourceManager.GetString("BoardingScreen2Title", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Share your location when you need help..
        /// </summary>
        public static string BoardingScreen3Text {
            get {
                return ResourceManager.GetString("BoardingScreen3Text", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Share your location.
        /// </summary>
        public static string BoardingScreen3Title {
            get {
                return ResourceManager.GetString("BoardingScreen3Title", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select a team to start a conference call..
        /// </summary>
        public static string CallConferenceDescription {
            get {
                return ResourceManager.GetString("CallConferenceDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The conference call could not be started..
        /// </summary>
        public static string CallConferenceErrorMessage {
            get {
                return ResourceManager.GetString("CallConferenceErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Conference error.
        /// </summary>
        public static string CallConferenceErrorTitle {
            get {
                return ResourceManager.GetString("CallConferenceErrorTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The conference call has been started..
        /// </summary>
        public static string CallConferenceStartedMessage {
            get {
                return ResourceManager.GetString("CallConferenceStartedMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Conference started.
        /// </summary>
        public static string CallConferenceStartedTitle {
            get {
                return ResourceManager.GetString("CallConferenceStartedTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cancel.
        /// </summary>
        public static string Cancel {
            get {
                return ResourceManager.GetString("Cancel", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Cancel.
        /// </summary>
        public static string CancelButton {
            get {
                return ResourceManager.GetString("CancelButton", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Caution.
        /// </summary>
        public static string Caution {
            get {
                return ResourceManager.GetString("Caution", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Click.
        /// </summary>
        public static string Click {
            get {
                return ResourceManager.GetString("Click", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Close.
        /// </summary>
        public static string Close {
            get {
                return ResourceManager.GetString("Close", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Close alert.
        /// </summary>
        public static string CloseAlert {
            get {
                return ResourceManager.GetString("CloseAlert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Closing message.
        /// </summary>
        public static string ClosePlaceholder {
            get {
                return ResourceManager.GetString("ClosePlaceholder", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Company.
        /// </summary>
        public static string Company {
            get {
                return ResourceManager.GetString("Company", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Company alerts.
        /// </summary>
        public static string CompanyAlerts {
            get {
                return ResourceManager.GetString("CompanyAlerts", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to {0} recipients in the company.
        /// </summary>
        public static string CompanyRecipientsCount {
            get {
                return ResourceManager.GetString("CompanyRecipientsCount", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Conference.
        /// </summary>
        public static string Conference {
            get {
                return ResourceManager.GetString("Conference", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Start a conference call with the team.
        /// </summary>
        public static string ConferenceActionDescription {
            get {
                return ResourceManager.GetString("ConferenceActionDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Confirm.
        /// </summary>
        public static string Confirm {
            get {
                return ResourceManager.GetString("Confirm", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Confirm and send.
        /// </summary>
        public static string ConfirmSend {
            get {
                return ResourceManager.GetString("ConfirmSend", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Coordinates.
        /// </summary>
        public static string Coordinates {
            get {
                return ResourceManager.GetString("Coordinates", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Could not retrieve your GPS position..
        /// </summary>
        public static string CouldntRetrieveGPSPos {
            get {
                return ResourceManager.GetString("CouldntRetrieveGPSPos", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to +.
        /// </summary>
        public static string CountryCodePlaceholder {
            get {
                return ResourceManager.GetString("CountryCodePlaceholder", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Dark.
        /// </summary>
        public static string DarkTheme {
            get {
                return ResourceManager.GetString("DarkTheme", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Delete.
        /// </summary>
        public static string Delete {
            get {
                return ResourceManager.GetString("Delete", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Delete device.
        /// </summary>
        public static string DeleteDevice {
            get {
                return ResourceManager.GetString("DeleteDevice", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do you want to delete this device?.
        /// </summary>
        public static string DeleteDeviceConfirmation {
            get {
                return ResourceManager.GetString("DeleteDeviceConfirmation", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do you want to delete this SOS contact?.
        /// </summary>
        public static string DeleteSosContactConfirmation {
            get {
                return ResourceManager.GetString("DeleteSosContactConfirmation", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Deleting....
        /// </summary>
        public static string Deleting {
            get {
                return ResourceManager.GetString("Deleting", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Delivery report.
        /// </summary>
        public static string Delivery_Report {
            get {
                return ResourceManager.GetString("Delivery_Report", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Not delivered.
        /// </summary>
        public static string DeliveryStatusFailed {
            get {
                return ResourceManager.GetString("DeliveryStatusFailed", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Delivered.
        /// </summary>
        public static string DeliveryStatusOK {
            get {
                return ResourceManager.GetString("DeliveryStatusOK", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Details.
        /// </summary>
        public static string Details {
            get {
                return ResourceManager.GetString("Details", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Didn't get a verification code?.
        /// </summary>
        public static string DidntGetVerificationCodeLabel {
            get {
                return ResourceManager.GetString("DidntGetVerificationCodeLabel", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Dismiss.
        /// </summary>
        public static string Dismiss {
            get {
                return ResourceManager.GetString("Dismiss", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Double click.
        /// </summary>
        public static string DoubleClick {
            get {
                return ResourceManager.GetString("DoubleClick", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Download.
        /// </summary>
        public static string Download {
            get {
                return ResourceManager.GetString("Download", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Downloading....
        /// </summary>
        public static string Downloading {
            get {
                return ResourceManager.GetString("Downloading", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Edit subscribers.
        /// </summary>
        public static string EditSubscribers {
            get {
                return ResourceManager.GetString("EditSubscribers", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Emergency alert.
        /// </summary>
        public static string EmergencyAlert {
            get {
                return ResourceManager.GetString("EmergencyAlert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Enable location in the app.
        /// </summary>
        public static string EnableInAppLocation {
            get {
                return ResourceManager.GetString("EnableInAppLocation", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location is turned off in the app. Turn it on to send your position..
        /// </summary>
        public static string EnableInAppLocationMessage {
            get {
                return ResourceManager.GetString("EnableInAppLocationMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Enable location services.
        /// </summary>
        public static string EnableLocationServices {
            get {
                return ResourceManager.GetString("EnableLocationServices", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Enter a closing message.
        /// </summary>
        public static string EnterClosingMessage {
            get {
                return ResourceManager.GetString("EnterClosingMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Enter PIN code.
        /// </summary>
        public static string EnterPinCode {
            get {
                return ResourceManager.GetString("EnterPinCode", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Enter the reason for the positioning.
        /// </summary>
        public static string EnterPositioningReason {
            get {
                return ResourceManager.GetString("EnterPositioningReason", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Enter an update message.
        /// </summary>
        public static string EnterUpdateMessage {
            get {
                return ResourceManager.GetString("EnterUpdateMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Verification code.
        /// </summary>
        public static string EnterVerificationCodePlaceholder {
            get {
                return ResourceManager.GetString("EnterVerificationCodePlaceholder", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The comment could not be added..
        /// </summary>
        public static string ErrorAddingComment {
            get {
                return ResourceManager.GetString("ErrorAddingComment", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The mission could not be added..
        /// </summary>
        public static string ErrorAddingMission {
            get {
                return ResourceManager.GetString("ErrorAddingMission", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The team details could not be loaded..
        /// </summary>
        public static string ErrorGettingTeamDetails {
            get {
                return ResourceManager.GetString("ErrorGettingTeamDetails", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The alarm could not be sent..
        /// </summary>
        public static string ErrorSendingAlarm {
            get {
                return ResourceManager.GetString("ErrorSendingAlarm", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The alert could not be sent..
        /// </summary>
        public static string ErrorSendingAlert {
            get {
                return ResourceManager.GetString("ErrorSendingAlert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The positioning request could not be sent..
        /// </summary>
        public static string ErrorSendingPositioningRequest {
            get {
                return ResourceManager.GetString("ErrorSendingPositioningRequest", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The SOS could not be sent..
        /// </summary>
        public static string ErrorSendingSOS {
            get {
                return ResourceManager.GetString("ErrorSendingSOS", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location sharing could not be started..
        /// </summary>
        public static string ErrorStartingTrackMe {
            get {
                return ResourceManager.GetString("ErrorStartingTrackMe", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The alert could not be updated..
        /// </summary>
        public static string ErrorUpdatingAlert {
            get {
                return ResourceManager.GetString("ErrorUpdatingAlert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The mission could not be updated..
        /// </summary>
        public static string ErrorUpdatingMission {
            get {
                return ResourceManager.GetString("ErrorUpdatingMission", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The push token could not be updated..
        /// </summary>
        public static string ErrorUpdatingPushtoken {
            get {
                return ResourceManager.GetString("ErrorUpdatingPushtoken", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Expires in.
        /// </summary>
        public static string ExpiresIn {
            get {
                return ResourceManager.GetString("ExpiresIn", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to expires soon.
        /// </summary>
        public static string ExpiresSoon {
            get {
                return ResourceManager.GetString("ExpiresSoon", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Find.
        /// </summary>
        public static string Find {
            get {
                return ResourceManager.GetString("Find", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do you want to finish the mission?.
        /// </summary>
        public static string FinishMissionDialogMessage {
            get {
                return ResourceManager.GetString("FinishMissionDialogMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Finish mission.
        /// </summary>
        public static string FinishMissionDialogTitle {
            get {
                return ResourceManager.GetString("FinishMissionDialogTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to First.
        /// </summary>
        public static string First {
            get {
                return ResourceManager.GetString("First", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Flic button.
        /// </summary>
        public static string FlicButton {
            get {
                return ResourceManager.GetString("FlicButton", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The Flic button service is running..
        /// </summary>
        public static string FlicServiceDescription {
            get {
                return ResourceManager.GetString("FlicServiceDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Flic buttons.
        /// </summary>
        public static string FlicServiceTitle {
            get {
                return ResourceManager.GetString("FlicServiceTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Found {0} users with {1} devices.
        /// </summary>
        public static string FoundXUsersXDevices {
            get {
                return ResourceManager.GetString("FoundXUsersXDevices", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Gathering files....
        /// </summary>
        public static string GatheringFiles {
            get {
                return ResourceManager.GetString("GatheringFiles", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Gathering photo....
        /// </summary>
        public static string GatheringPhoto {
            get {
                return ResourceManager.GetString("GatheringPhoto", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Gathering video....
        /// </summary>
        public static string GatheringVideo {
            get {
                return ResourceManager.GetString("GatheringVideo", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Something went wrong. Please try again..
        /// </summary>
        public static string GenericErrorMessage {
            get {
                return ResourceManager.GetString("GenericErrorMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Error.
        /// </summary>
        public static string GenericErrorTitle {
            get {
                return ResourceManager.GetString("GenericErrorTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Getting alert details....
        /// </summary>
        public static string GettingAlertDetails {
            get {
                return ResourceManager.GetString("GettingAlertDetails", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location services are turned off on this device..
        /// </summary>
        public static string GlobalLocationDisabledErrorDescription {
            get {
                return ResourceManager.GetString("GlobalLocationDisabledErrorDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Good afternoon.
        /// </summary>
        public static string GoodAfternoon {
            get {
                return ResourceManager.GetString("GoodAfternoon", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Good evening.
        /// </summary>
        public static string GoodEvening {
            get {
                return ResourceManager.GetString("GoodEvening", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Good morning.
        /// </summary>
        public static string GoodMorning {
            get {
                return ResourceManager.GetString("GoodMorning", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Grant location permission.
        /// </summary>
        public static string GrantLocationPermission {
            get {
                return ResourceManager.GetString("GrantLocationPermission", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Hold.
        /// </summary>
        public static string Hold {
            get {
                return ResourceManager.GetString("Hold", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Home.
        /// </summary>
        public static string HomeMenuOption {
            get {
                return ResourceManager.GetString("HomeMenuOption", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to I have finished the mission..
        /// </summary>
        public static string IHaveFinishedTheMission {
            get {
                return ResourceManager.GetString("IHaveFinishedTheMission", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location is disabled in the app.
        /// </summary>
        public static string InAppLocationDisabled {
            get {
                return ResourceManager.GetString("InAppLocationDisabled", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to I understand.
        /// </summary>
        public static string IUnderstand {
            get {
                return ResourceManager.GetString("IUnderstand", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Latest.
        /// </summary>
        public static string Latest {
            get {
                return ResourceManager.GetString("Latest", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Leave.
        /// </summary>
        public static string Leave {
            get {
                return ResourceManager.GetString("Leave", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Leave page.
        /// </summary>
        public static string LeavePage {
            get {
                return ResourceManager.GetString("LeavePage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do you want to leave? The alert has not been sent..
        /// </summary>
        public static string LeavingCreateAlertMessageQuestion {
            get {
                return ResourceManager.GetString("LeavingCreateAlertMessageQuestion", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do you want to leave this page?.
        /// </summary>
        public static string LeavingPageQuestion {
            get {
                return ResourceManager.GetString("LeavingPageQuestion", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Light.
        /// </summary>
        public static string LightTheme {
            get {
                return ResourceManager.GetString("LightTheme", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to List.
        /// </summary>
        public static string List {
            get {
                return ResourceManager.GetString("List", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Loading....
        /// </summary>
        public static string Loading {
            get {
                return ResourceManager.GetString("Loading", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Authentication.
        /// </summary>
        public static string LocalAuthenticationTitle {
            get {
                return ResourceManager.GetString("LocalAuthenticationTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Authentication failed..
        /// </summary>
        public static string LocalAuthorizationErrorDescription {
            get {
                return ResourceManager.GetString("LocalAuthorizationErrorDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Authentication error.
        /// </summary>
        public static string LocalAuthorizationErrorTitle {
            get {
                return ResourceManager.GetString("LocalAuthorizationErrorTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Locating {0} users with {1} devices.
        /// </summary>
        public static string LocatingXUsersWithXDevices {
            get {
                return ResourceManager.GetString("LocatingXUsersWithXDevices", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Alerts.
        /// </summary>
        public static string LocPrimerAlerts {
            get {
                return ResourceManager.GetString("LocPrimerAlerts", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your position decides which location based alerts you receive..
        /// </summary>
        public static string LocPrimerAlerts2 {
            get {
                return ResourceManager.GetString("LocPrimerAlerts2", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Features that use your location in the background.
        /// </summary>
        public static string LocPrimerBackgroundFeatures {
            get {
                return ResourceManager.GetString("LocPrimerBackgroundFeatures", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The app uses your location for these features..
        /// </summary>
        public static string LocPrimerFeats {
            get {
                return ResourceManager.GetString("LocPrimerFeats", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your location is only shared when a feature needs it..
        /// </summary>
        public static string LocPrimerFeats2 {
            get {
                return ResourceManager.GetString("LocPrimerFeats2", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Features that use your location while the app is open.
        /// </summary>
        public static string LocPrimerForegroundFeatures {
            get {
                return ResourceManager.GetString("LocPrimerForegroundFeatures", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Why the app uses your location.
        /// </summary>
        public static string LocPrimerHeading {
            get {
                return ResourceManager.GetString("LocPrimerHeading", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location sharing.
        /// </summary>
        public static string LocPrimerLocationShare {
            get {
                return ResourceManager.GetString("LocPrimerLocationShare", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Missions.
        /// </summary>
        public static string LocPrimerMission {
            get {
                return ResourceManager.GetString("LocPrimerMission", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your last known position is sent if a mission alarm goes off..
        /// </summary>
        public static string LocPrimerMission2 {
            get {
                return ResourceManager.GetString("LocPrimerMission2", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Positioning.
        /// </summary>
        public static string LocPrimerPositioning {
            get {
                return ResourceManager.GetString("LocPrimerPositioning", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your team can request your position..
        /// </summary>
        public static string LocPrimerPositioning2 {
            get {
                return ResourceManager.GetString("LocPrimerPositioning2", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SOS.
        /// </summary>
        public static string LocPrimerSos {
            get {
                return ResourceManager.GetString("LocPrimerSos", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your position is sent with an SOS..
        /// </summary>
        public static string LocPrimerSos2 {
            get {
                return ResourceManager.GetString("LocPrimerSos2", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Track me.
        /// </summary>
        public static string LocPrimerTracking {
            get {
                return ResourceManager.GetString("LocPrimerTracking", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your position is shared while Track me is active..
        /// </summary>
        public static string LocPrimerTracking2 {
            get {
                return ResourceManager.GetString("LocPrimerTracking2", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Map.
        /// </summary>
        public static string Map {
            get {
                return ResourceManager.GetString("Map", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Map type.
        /// </summary>
        public static string MapType {
            get {
                return ResourceManager.GetString("MapType", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Satellite.
        /// </summary>
        public static string MapTypeSatellite {
            get {
                return ResourceManager.GetString("MapTypeSatellite", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Street.
        /// </summary>
        public static string MapTypeStreet {
            get {
                return ResourceManager.GetString("MapTypeStreet", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Terrain.
        /// </summary>
        public static string MapTypeTerrain {
            get {
                return ResourceManager.GetString("MapTypeTerrain", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Members.
        /// </summary>
        public static string Members {
            get {
                return ResourceManager.GetString("Members", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Message.
        /// </summary>
        public static string Message {
            get {
                return ResourceManager.GetString("Message", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Please enter a message..
        /// </summary>
        public static string MissingMessageMessage {
            get {
                return ResourceManager.GetString("MissingMessageMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Missing title.
        /// </summary>
        public static string MissingTitle {
            get {
                return ResourceManager.GetString("MissingTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Please enter a title..
        /// </summary>
        public static string MissingTitleMessage {
            get {
                return ResourceManager.GetString("MissingTitleMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The mission has been finished..
        /// </summary>
        public static string MissionClosedComment {
            get {
                return ResourceManager.GetString("MissionClosedComment", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The end time must be at least 5 minutes from now..
        /// </summary>
        public static string MissionInvalidTimeMessage {
            get {
                return ResourceManager.GetString("MissionInvalidTimeMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Invalid time.
        /// </summary>
        public static string MissionInvalidTimeTitle {
            get {
                return ResourceManager.GetString("MissionInvalidTimeTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Mission reminder.
        /// </summary>
        public static string MissionReminderNotificationTitle {
            get {
                return ResourceManager.GetString("MissionReminderNotificationTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Mission started.
        /// </summary>
        public static string MissionStarted {
            get {
                return ResourceManager.GetString("MissionStarted", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Mobile.
        /// </summary>
        public static string Mobile {
            get {
                return ResourceManager.GetString("Mobile", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Alerts.
        /// </summary>
        public static string MyAlertsMenuOption {
            get {
                return ResourceManager.GetString("MyAlertsMenuOption", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to My devices.
        /// </summary>
        public static string MyDevices {
            get {
                return ResourceManager.GetString("MyDevices", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to My missions.
        /// </summary>
        public static string MyMissions {
            get {
                return ResourceManager.GetString("MyMissions", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to My reported tracks.
        /// </summary>
        public static string MyReportedTracks {
            get {
                return ResourceManager.GetString("MyReportedTracks", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Name.
        /// </summary>
        public static string Name {
            get {
                return ResourceManager.GetString("Name", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to New mission.
        /// </summary>
        public static string NewMission {
            get {
                return ResourceManager.GetString("NewMission", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Next.
        /// </summary>
        public static string NextButton {
            get {
                return ResourceManager.GetString("NextButton", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No.
        /// </summary>
        public static string No {
            get {
                return ResourceManager.GetString("No", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No one shares their location with you..
        /// </summary>
        public static string NoActiveTrackingSubscriptions {
            get {
                return ResourceManager.GetString("NoActiveTrackingSubscriptions", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No camera.
        /// </summary>
        public static string NoCamera {
            get {
                return ResourceManager.GetString("NoCamera", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No camera is available..
        /// </summary>
        public static string NoCameraAvailable {
            get {
                return ResourceManager.GetString("NoCameraAvailable", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No users found..
        /// </summary>
        public static string NoDeliveryUserSearchResult {
            get {
                return ResourceManager.GetString("NoDeliveryUserSearchResult", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Add the people who should receive your SOS..
        /// </summary>
        public static string NoEmergencyContactsDescription {
            get {
                return ResourceManager.GetString("NoEmergencyContactsDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No emergency contacts.
        /// </summary>
        public static string NoEmergencyContactsHeading {
            get {
                return ResourceManager.GetString("NoEmergencyContactsHeading", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No action is set up for.
        /// </summary>
        public static string NoEventsSetUpClickType {
            get {
                return ResourceManager.GetString("NoEventsSetUpClickType", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No internet connection..
        /// </summary>
        public static string NoInternet {
            get {
                return ResourceManager.GetString("NoInternet", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No internet connection.
        /// </summary>
        public static string NoInternetToastText {
            get {
                return ResourceManager.GetString("NoInternetToastText", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No message.
        /// </summary>
        public static string NoMessage {
            get {
                return ResourceManager.GetString("NoMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No missions found..
        /// </summary>
        public static string NoMissionSearchResult {
            get {
                return ResourceManager.GetString("NoMissionSearchResult", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Missing title.
        /// </summary>
        public static string NoMissionTitleHeading {
            get {
                return ResourceManager.GetString("NoMissionTitleHeading", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Please enter a title for the mission..
        /// </summary>
        public static string NoMissionTitleMessage {
            get {
                return ResourceManager.GetString("NoMissionTitleMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No recipients.
        /// </summary>
        public static string NoRecipients {
            get {
                return ResourceManager.GetString("NoRecipients", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Please select at least one recipient..
        /// </summary>
        public static string NoSelectedRecipientsMessage {
            get {
                return ResourceManager.GetString("NoSelectedRecipientsMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do not disturb access.
        /// </summary>
        public static string NotificationPolicyNotEnabled {
            get {
                return ResourceManager.GetString("NotificationPolicyNotEnabled", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Allow do not disturb access so that alarms can sound..
        /// </summary>
        public static string NotificationPolicyNotEnabledMessage {
            get {
                return ResourceManager.GetString("NotificationPolicyNotEnabledMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Not now.
        /// </summary>
        public static string NotNow {
            get {
                return ResourceManager.GetString("NotNow", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No subscribers selected..
        /// </summary>
        public static string NoTrackingSubscribersSelected {
            get {
                return ResourceManager.GetString("NoTrackingSubscribersSelected", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to OK.
        /// </summary>
        public static string OK {
            get {
                return ResourceManager.GetString("OK", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to OK.
        /// </summary>
        public static string OKButton {
            get {
                return ResourceManager.GetString("OKButton", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Only mine.
        /// </summary>
        public static string OnlyMine {
            get {
                return ResourceManager.GetString("OnlyMine", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Open profile page.
        /// </summary>
        public static string OpenProfilePage {
            get {
                return ResourceManager.GetString("OpenProfilePage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Open settings.
        /// </summary>
        public static string OpenSettings {
            get {
                return ResourceManager.GetString("OpenSettings", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Permission to access photos was not granted..
        /// </summary>
        public static string PermissionNotGrantedToPhotos {
            get {
                return ResourceManager.GetString("PermissionNotGrantedToPhotos", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Permission to access videos was not granted..
        /// </summary>
        public static string PermissionNotGrantedToVideos {
            get {
                return ResourceManager.GetString("PermissionNotGrantedToVideos", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Photos are not supported on this device..
        /// </summary>
        public static string PhotosNotSupported {
            get {
                return ResourceManager.GetString("PhotosNotSupported", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Find the positions of the team members.
        /// </summary>
        public static string PositionActionDescription {
            get {
                return ResourceManager.GetString("PositionActionDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Press and hold.
        /// </summary>
        public static string PressAndHold {
            get {
                return ResourceManager.GetString("PressAndHold", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Profile.
        /// </summary>
        public static string Profile {
            get {
                return ResourceManager.GetString("Profile", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Profile.
        /// </summary>
        public static string ProfileMenuOption {
            get {
                return ResourceManager.GetString("ProfileMenuOption", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to No profile was found for this mobile number..
        /// </summary>
        public static string ProfileNotFoundMessage {
            get {
                return ResourceManager.GetString("ProfileNotFoundMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Profile not found.
        /// </summary>
        public static string ProfileNotFoundTitle {
            get {
                return ResourceManager.GetString("ProfileNotFoundTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Push notifications are turned off. Turn them on in the settings..
        /// </summary>
        public static string ReAllowPushNotificationsDescription {
            get {
                return ResourceManager.GetString("ReAllowPushNotificationsDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Received.
        /// </summary>
        public static string Received {
            get {
                return ResourceManager.GetString("Received", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to A click was received from another button..
        /// </summary>
        public static string ReceivedClickOtherButton {
            get {
                return ResourceManager.GetString("ReceivedClickOtherButton", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Recipients.
        /// </summary>
        public static string Recipients {
            get {
                return ResourceManager.GetString("Recipients", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Registered.
        /// </summary>
        public static string Registered {
            get {
                return ResourceManager.GetString("Registered", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Remaining.
        /// </summary>
        public static string Remaining {
            get {
                return ResourceManager.GetString("Remaining", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Results.
        /// </summary>
        public static string Results {
            get {
                return ResourceManager.GetString("Results", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Scenario.
        /// </summary>
        public static string Scenario {
            get {
                return ResourceManager.GetString("Scenario", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to This scenario sends your position. Allow location access..
        /// </summary>
        public static string ScenarioLocationPermission {
            get {
                return ResourceManager.GetString("ScenarioLocationPermission", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Scenario started from button.
        /// </summary>
        public static string ScenarioStartedFromButton {
            get {
                return ResourceManager.GetString("ScenarioStartedFromButton", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Search.
        /// </summary>
        public static string Search {
            get {
                return ResourceManager.GetString("Search", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Searching for position....
        /// </summary>
        public static string SearchingForPos {
            get {
                return ResourceManager.GetString("SearchingForPos", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select alerts.
        /// </summary>
        public static string SelectAlerts {
            get {
                return ResourceManager.GetString("SelectAlerts", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select which alerts to show.
        /// </summary>
        public static string SelectAlertsDescription {
            get {
                return ResourceManager.GetString("SelectAlertsDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Selected subscribers.
        /// </summary>
        public static string SelectedSubscribers {
            get {
                return ResourceManager.GetString("SelectedSubscribers", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select photo.
        /// </summary>
        public static string SelectPhoto {
            get {
                return ResourceManager.GetString("SelectPhoto", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select a team for the conference.
        /// </summary>
        public static string SelectTeamForConference {
            get {
                return ResourceManager.GetString("SelectTeamForConference", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select a team for positioning.
        /// </summary>
        public static string SelectTeamForPositioning {
            get {
                return ResourceManager.GetString("SelectTeamForPositioning", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select theme.
        /// </summary>
        public static string SelectTheme {
            get {
                return ResourceManager.GetString("SelectTheme", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Select video.
        /// </summary>
        public static string SelectVideo {
            get {
                return ResourceManager.GetString("SelectVideo", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send.
        /// </summary>
        public static string Send {
            get {
                return ResourceManager.GetString("Send", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send a copy.
        /// </summary>
        public static string SendACopy {
            get {
                return ResourceManager.GetString("SendACopy", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send alert.
        /// </summary>
        public static string SendAlert {
            get {
                return ResourceManager.GetString("SendAlert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sending....
        /// </summary>
        public static string Sending {
            get {
                return ResourceManager.GetString("Sending", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sending alarm....
        /// </summary>
        public static string SendingAlarm {
            get {
                return ResourceManager.GetString("SendingAlarm", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sending alert....
        /// </summary>
        public static string SendingAlert {
            get {
                return ResourceManager.GetString("SendingAlert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sending positioning request....
        /// </summary>
        public static string SendingPositioningRequest {
            get {
                return ResourceManager.GetString("SendingPositioningRequest", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sending SOS....
        /// </summary>
        public static string SendingSOS {
            get {
                return ResourceManager.GetString("SendingSOS", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send SOS.
        /// </summary>
        public static string SendSOS {
            get {
                return ResourceManager.GetString("SendSOS", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send update.
        /// </summary>
        public static string SendUpdate {
            get {
                return ResourceManager.GetString("SendUpdate", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Send without position.
        /// </summary>
        public static string SendWithoutPosition {
            get {
                return ResourceManager.GetString("SendWithoutPosition", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sent {0}.
        /// </summary>
        public static string SentAt {
            get {
                return ResourceManager.GetString("SentAt", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to dd.MM.yyyy HH:mm.
        /// </summary>
        public static string SentAtTimeFormat {
            get {
                return ResourceManager.GetString("SentAtTimeFormat", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sent.
        /// </summary>
        public static string SentOk {
            get {
                return ResourceManager.GetString("SentOk", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SOS sent.
        /// </summary>
        public static string SentSOS {
            get {
                return ResourceManager.GetString("SentSOS", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Share.
        /// </summary>
        public static string Share {
            get {
                return ResourceManager.GetString("Share", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Share with comments.
        /// </summary>
        public static string ShareWithComments {
            get {
                return ResourceManager.GetString("ShareWithComments", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sharing stopped.
        /// </summary>
        public static string SharingStopped {
            get {
                return ResourceManager.GetString("SharingStopped", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The location sharing has stopped..
        /// </summary>
        public static string SharingStoppedMessage {
            get {
                return ResourceManager.GetString("SharingStoppedMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Sign up your team.
        /// </summary>
        public static string SignUpYourTeam {
            get {
                return ResourceManager.GetString("SignUpYourTeam", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Single click.
        /// </summary>
        public static string SingleClick {
            get {
                return ResourceManager.GetString("SingleClick", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SMS sent, delivery not confirmed.
        /// </summary>
        public static string SmsNotConfirmedDelivered {
            get {
                return ResourceManager.GetString("SmsNotConfirmedDelivered", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SOS contacts.
        /// </summary>
        public static string SOSContacts {
            get {
                return ResourceManager.GetString("SOSContacts", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to These contacts receive a text message when you send an SOS..
        /// </summary>
        public static string SOSContactsDescription {
            get {
                return ResourceManager.GetString("SOSContactsDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to SOS.
        /// </summary>
        public static string SosText {
            get {
                return ResourceManager.GetString("SosText", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Start.
        /// </summary>
        public static string Start {
            get {
                return ResourceManager.GetString("Start", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do you want to start a conference call with the team?.
        /// </summary>
        public static string StartConferenceConfirmationMessage {
            get {
                return ResourceManager.GetString("StartConferenceConfirmationMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Start conference.
        /// </summary>
        public static string StartConferenceConfirmationTitle {
            get {
                return ResourceManager.GetString("StartConferenceConfirmationTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Started locating the team members.
        /// </summary>
        public static string StartedLocatingTeamMembers {
            get {
                return ResourceManager.GetString("StartedLocatingTeamMembers", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Starting location sharing....
        /// </summary>
        public static string StartingTrackMe {
            get {
                return ResourceManager.GetString("StartingTrackMe", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Do you want to find the positions of the team members?.
        /// </summary>
        public static string StartPositioningConfirmationMessage {
            get {
                return ResourceManager.GetString("StartPositioningConfirmationMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Start positioning.
        /// </summary>
        public static string StartPositioningTitle {
            get {
                return ResourceManager.GetString("StartPositioningTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Status.
        /// </summary>
        public static string Status {
            get {
                return ResourceManager.GetString("Status", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Stay.
        /// </summary>
        public static string Stay {
            get {
                return ResourceManager.GetString("Stay", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Stay notified.
        /// </summary>
        public static string StayNotified {
            get {
                return ResourceManager.GetString("StayNotified", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Stay on page.
        /// </summary>
        public static string StayOnPage {
            get {
                return ResourceManager.GetString("StayOnPage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Stopping....
        /// </summary>
        public static string Stopping {
            get {
                return ResourceManager.GetString("Stopping", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Stopping location sharing....
        /// </summary>
        public static string StoppingTrackMe {
            get {
                return ResourceManager.GetString("StoppingTrackMe", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Stop sharing my location.
        /// </summary>
        public static string StopTrackingMe {
            get {
                return ResourceManager.GetString("StopTrackingMe", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Take photo.
        /// </summary>
        public static string TakePhoto {
            get {
                return ResourceManager.GetString("TakePhoto", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Take video.
        /// </summary>
        public static string TakeVideo {
            get {
                return ResourceManager.GetString("TakeVideo", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to You received this alert because it was sent to your whole company..
        /// </summary>
        public static string TargetCompanyDescription {
            get {
                return ResourceManager.GetString("TargetCompanyDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Company.
        /// </summary>
        public static string TargetCompanyTitle {
            get {
                return ResourceManager.GetString("TargetCompanyTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to You received this alert because you were in the alert area..
        /// </summary>
        public static string TargetLocationDescription {
            get {
                return ResourceManager.GetString("TargetLocationDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location.
        /// </summary>
        public static string TargetLocationTitle {
            get {
                return ResourceManager.GetString("TargetLocationTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to You received this alert for another reason..
        /// </summary>
        public static string TargetOtherReasonDescription {
            get {
                return ResourceManager.GetString("TargetOtherReasonDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to You received this alert because you are a member of the team..
        /// </summary>
        public static string TargetTeamDescription {
            get {
                return ResourceManager.GetString("TargetTeamDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Team.
        /// </summary>
        public static string TargetTeamTitle {
            get {
                return ResourceManager.GetString("TargetTeamTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to You received this alert because it was sent to you..
        /// </summary>
        public static string TargetUsersDescription {
            get {
                return ResourceManager.GetString("TargetUsersDescription", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Users.
        /// </summary>
        public static string TargetUsersTitle {
            get {
                return ResourceManager.GetString("TargetUsersTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Choose an action for the team..
        /// </summary>
        public static string TeamActionsExplanation {
            get {
                return ResourceManager.GetString("TeamActionsExplanation", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Team.
        /// </summary>
        public static string TeamDetailsTitle {
            get {
                return ResourceManager.GetString("TeamDetailsTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Teams.
        /// </summary>
        public static string Teams {
            get {
                return ResourceManager.GetString("Teams", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to {0} recipients in {1} teams.
        /// </summary>
        public static string TeamsRecipientsCount {
            get {
                return ResourceManager.GetString("TeamsRecipientsCount", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to https://jalrenix.example/terms.
        /// </summary>
        public static string TermsAndConditionUrl {
            get {
                return ResourceManager.GetString("TermsAndConditionUrl", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to This week.
        /// </summary>
        public static string ThisWeek {
            get {
                return ResourceManager.GetString("ThisWeek", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Title.
        /// </summary>
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Error.
        /// </summary>
        public static string ToastError {
            get {
                return ResourceManager.GetString("ToastError", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Today.
        /// </summary>
        public static string Today {
            get {
                return ResourceManager.GetString("Today", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Total unique users.
        /// </summary>
        public static string TotalUniqueUsers {
            get {
                return ResourceManager.GetString("TotalUniqueUsers", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to  shares the location with you.
        /// </summary>
        public static string TrackedSubscriberNamePostfix {
            get {
                return ResourceManager.GetString("TrackedSubscriberNamePostfix", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location sharing is active.
        /// </summary>
        public static string TrackingIsActive {
            get {
                return ResourceManager.GetString("TrackingIsActive", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your location is shared..
        /// </summary>
        public static string TrackingIsActiveNotification {
            get {
                return ResourceManager.GetString("TrackingIsActiveNotification", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Started.
        /// </summary>
        public static string TrackingStartedPrefix {
            get {
                return ResourceManager.GetString("TrackingStartedPrefix", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to The location sharing has been stopped..
        /// </summary>
        public static string TrackingStopped {
            get {
                return ResourceManager.GetString("TrackingStopped", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location sharing.
        /// </summary>
        public static string TrackingSubscriptions {
            get {
                return ResourceManager.GetString("TrackingSubscriptions", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to They share their location with you.
        /// </summary>
        public static string TrackingSubscriptionsListHeading {
            get {
                return ResourceManager.GetString("TrackingSubscriptionsListHeading", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Track me.
        /// </summary>
        public static string TrackMe {
            get {
                return ResourceManager.GetString("TrackMe", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Location sharing started.
        /// </summary>
        public static string TrackMeStarted {
            get {
                return ResourceManager.GetString("TrackMeStarted", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Try again.
        /// </summary>
        public static string TryAgainButton {
            get {
                return ResourceManager.GetString("TryAgainButton", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Unknown reason.
        /// </summary>
        public static string UnknownReason {
            get {
                return ResourceManager.GetString("UnknownReason", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Until further notice.
        /// </summary>
        public static string UntilFurtherNotice {
            get {
                return ResourceManager.GetString("UntilFurtherNotice", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Update.
        /// </summary>
        public static string Update {
            get {
                return ResourceManager.GetString("Update", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Updated.
        /// </summary>
        public static string Updated {
            get {
                return ResourceManager.GetString("Updated", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Update message.
        /// </summary>
        public static string UpdatePlaceholder {
            get {
                return ResourceManager.GetString("UpdatePlaceholder", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Updating....
        /// </summary>
        public static string Updating {
            get {
                return ResourceManager.GetString("Updating", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Updating SOS list....
        /// </summary>
        public static string UpdatingSosList {
            get {
                return ResourceManager.GetString("UpdatingSosList", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Uploading comment....
        /// </summary>
        public static string UploadingComment {
            get {
                return ResourceManager.GetString("UploadingComment", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Urgent alert.
        /// </summary>
        public static string UrgentAlert {
            get {
                return ResourceManager.GetString("UrgentAlert", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Please enter a valid mobile number..
        /// </summary>
        public static string UserIdValidationMessage {
            get {
                return ResourceManager.GetString("UserIdValidationMessage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Invalid mobile number.
        /// </summary>
        public static string UserIdValidationTitle {
            get {
                return ResourceManager.GetString("UserIdValidationTitle", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Verification needed.
        /// </summary>
        public static string VerificationNeeded {
            get {
                return ResourceManager.GetString("VerificationNeeded", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Videos are not supported on this device..
        /// </summary>
        public static string VideosNotSupported {
            get {
                return ResourceManager.GetString("VideosNotSupported", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to View recipients.
        /// </summary>
        public static string ViewRecipients {
            get {
                return ResourceManager.GetString("ViewRecipients", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Waiting for locations....
        /// </summary>
        public static string WaitingForLocations {
            get {
                return ResourceManager.GetString("WaitingForLocations", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to We have sent a verification code to.
        /// </summary>
        public static string WeHaveSentVerificationCodeToLabel {
            get {
                return ResourceManager.GetString("WeHaveSentVerificationCodeToLabel", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Welcome back.
        /// </summary>
        public static string WelcomeExistingUser {
            get {
                return ResourceManager.GetString("WelcomeExistingUser", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Well done.
        /// </summary>
        public static string WellDone {
            get {
                return ResourceManager.GetString("WellDone", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to https://jalrenix.example/signup.
        /// </summary>
        public static string WelviTroignupPage {
            get {
                return ResourceManager.GetString("WelviTroignupPage", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Yes.
        /// </summary>
        public static string Yes {
            get {
                return ResourceManager.GetString("Yes", resourceCulture);
            }
        }

        /// <summary>
        /// Looks up a localized string similar to Your current location will be sent.
        /// </summary>
        public static string YourCurrentLocationWillBeSent {
            get {
                return ResourceManager.GetString("YourCurrentLocationWillBeSent", resourceCulture);
            }
        }
    }
}
