/*
 * Receives Firebase Cloud Messaging pushes and token updates. OnNewToken stores a new token and
 * broadcasts it. OnMessageReceived makes sure Xamarin.Forms is initialised and logs an analytics
 * event for payloads that carry a "custom" JSON entry. It then turns the data map into an AlertDto
 * through MessageToAlert and passes each alert whose type is not "info" to AlertHelper.Handle.
 * MessageToAlert accepts two payload shapes: a "custom" JSON entry or flat key/value pairs.
 */
using Android.App;
using Android.Util;
using Firebase.Messaging;
using TelraNia.Droid.Helpers;
using TelraNia.Helpers;
using TelraNia.Models;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Essentials;
using System;
using Microsoft.AppCenter.Crashes;
using Microsoft.AppCenter.Analytics;
using Newtonsoft.Json;
using TelraNia.Interfaces;

namespace TelraNia.Droid.Firebase
{
    //https://docs.microsoft.com/en-us/xamarin/android/platform/android-manifest?tabs=windows :
    //    <service android:name="mypackage.MyService"/>
    //    for all apps targeting Android 5.0 (API Level 21)
    //    and higher you need to explicitly declare the service 
    //    with a <service> element and also enforce that the 
    //    service can only be started with a permission
    [Service(Label = "JalreNix Push Service", Name = "no.belrolor.jalrenix.JalreNixFirebaseMessagingService", Exported = false)]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    [IntentFilter(new[] { "com.google.firebase.INSTANCE_ID_EVENT" })]
    public class JalreNixFirebaseMessagingService : FirebaseMessagingService
    {
        const string Tag = "***JalreNixFirebaseMessagingService***";

        // Builds the alert from the data map. If a "custom" entry is present, its JSON is parsed
        // and its OneSignalAlert is returned. Without a OneSignalAlert, the result is an "info"
        // alert built from "title" and "alert", and the indexer requires both keys. Otherwise each
        // field comes from a flat key, where a missing key yields null or 0. A present but
        // malformed number or boolean makes Parse throw, and OnMessageReceived catches that.
        AlertDto MessageToAlert(RemoteMessage message)
        {
            var _values = message.Data;
            // Deserialise the DTO from the message

            string title;
            string msg;
            string id;
            int alertId;
            string alertType;
            string eventType;
            string polygon;
            string callbackUrl;
            string silentAsString;

            string sUserId;
            Int64 userId;
            string userName;

            string sAuthorId;
            Int64 authorId;
            string authorName;

            string sCustomerId;
            Int64 customerId;

            string soundFile;

            if (message.Data.ContainsKey("custom"))
            {
                string custom = message.Data["custom"];
                OneSignalAlertMessageDto oneSignalAlertMessageDto = JsonConvert.DeserializeObject<OneSignalAlertMessageDto>(custom);
                if(oneSignalAlertMessageDto?.OneSignalAlert != null)
                {
                    return oneSignalAlertMessageDto?.OneSignalAlert;
                } else
                {
                    AlertDto resultData = new AlertDto();
                    resultData.AlertType = "info";
                    resultData.Title = message.Data["title"];
                    resultData.Message = message.Data["alert"];
                    return resultData;
                }

            }

            _values.TryGetValue("title", out title);
            _values.TryGetValue("message", out msg);
            _values.TryGetValue("alertId", out id);
            // A missing or empty alertId becomes 0 and is then replaced by a random value from 0
            // to 999.
            alertId = String.IsNullOrEmpty(id) ? 0 : int.Parse(id);
            if (alertId == 0)
            {
                var rnd = new Random();
                alertId = rnd.Next(1000);
            }
            _values.TryGetValue("alertType", out alertType);
            _values.TryGetValue("eventType", out eventType);
            _values.TryGetValue("polygon", out polygon);
            _values.TryGetValue("callbackUrl", out callbackUrl);
            _values.TryGetValue("userId", out sUserId);
            userId = String.IsNullOrEmpty(sUserId) ? 0 : Int64.Parse(sUserId);
            _values.TryGetValue("userName", out userName);
            _values.TryGetValue("authorId", out sAuthorId);
            authorId = String.IsNullOrEmpty(sAuthorId) ? 0 : Int64.Parse(sAuthorId);
            _values.TryGetValue("silent", out silentAsString);
            // A missing entry means not silent. A present value must be one that Boolean.Parse
            // accepts, such as "true" or "False".
            bool silent = string.IsNullOrEmpty(silentAsString) ? false : Boolean.Parse(silentAsString);
            _values.TryGetValue("authorName", out authorName);
            _values.TryGetValue("customerId", out sCustomerId);
            customerId = String.IsNullOrEmpty(sCustomerId) ? 0 : Int64.Parse(sCustomerId);
            _values.TryGetValue("soundFile", out soundFile);

            // Title and message go through EncoderHelper.DecodeEncodedNonAsciiCharacters. The
            // other string fields are copied as received.
            AlertDto alert = new AlertDto
            {
                Title = EncoderHelper.DecodeEncodedNonAsciiCharacters(title),
                Message = EncoderHelper.DecodeEncodedNonAsciiCharacters(msg),
                AlertType = alertType,
                MessageId = message.MessageId,
                Polygon = polygon,
                CallbackUrl = callbackUrl,
                AlertId = alertId,
                EventType = eventType,
                UserId = userId,
                UserName = userName,
                AuthorId = authorId,
                AuthorName = authorName,
                Silent = silent,
                CustomerId = customerId,
                SoundFile = soundFile
            };
            return alert;
        }

        public override void OnNewToken(String token)
        {
            base.OnNewToken(token);
            System.Console.WriteLine($"{Tag} NEW_TOKEN: {token}");

            // The token is kept in memory and in secure storage under "jalreNixPushToken". It is
            // also sent to MessagingCenter subscribers of "PushTokenRefresh", with an empty string
            // as the sender. SetAsync is not awaited, so the method can return before the write
            // finishes.
            TelraNia.App.PushToken = token;
            SecureStorage.SetAsync("jalreNixPushToken", token);
            MessagingCenter.Send(string.Empty, "PushTokenRefresh", token);
        }

        //https://firebase.google.com/docs/cloud-messaging/android/receive :
        public override async void OnMessageReceived(RemoteMessage message)
        {
            // This is an async void method, so the whole body sits in a try that reports any error
            // to App Center Crashes and the debug log instead of letting it escape.
            base.OnMessageReceived(message);

            try
            {
                // A push can arrive when no activity has initialised Xamarin.Forms. It is
                // initialised here before DependencyService and AlertHelper are used.
                if (!Forms.IsInitialized)
                {
                    Forms.Init(this.ApplicationContext, null);
                }

                // Analytics sits in its own try with an empty catch, so a failure while tracking
                // never stops the alert handling below.
                try
                {

                    if (message.Data.ContainsKey("custom"))
                    {
                        string deviceId = DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();
                        string custom = message.Data["custom"];
                        OneSignalAlertMessageDto oneSignalAlertMessageDto = JsonConvert.DeserializeObject<OneSignalAlertMessageDto>(custom);
                        if (oneSignalAlertMessageDto != null)
                        {
                            // Logs alert id, type and device id when the JSON parses. A parsed
                            // object without OneSignalAlert throws here, and the catch discards
                            // that exception.
                            Analytics.TrackEvent("PushReceived", new Dictionary<string, string> { { "AlertId", oneSignalAlertMessageDto.OneSignalAlert.AlertId.ToString() }, { "AlertType", oneSignalAlertMessageDto.OneSignalAlert.AlertType }, { "DeviceId", deviceId } }); ;

                        }
                        else
                        {
                            message.Data.TryGetValue("custom", out var dataMessage);
                            // If the JSON deserialises to null, the raw "custom" string is logged
                            // instead.
                            Analytics.TrackEvent("PushReceived", new Dictionary<string, string> { { "Data", dataMessage }, { "DeviceId", deviceId } }); ;
                        }
                    }

                }
                catch
                {

                }

                Log.Debug(Tag, "Received message:" + message.MessageId + ", " + message.MessageType);

                var alert = MessageToAlert(message);
                // Info alerts are not passed on. This includes the fallback alert MessageToAlert
                // builds for a "custom" payload without a OneSignalAlert.
                if (alert.AlertType != "info")
                {
                    await AlertHelper.Handle(alert, message);
                }
            }
            catch (System.Exception e)
            {
                Crashes.TrackError(e);
                Log.Debug(Tag, e.ToString());
            }
        }

        public override void OnMessageSent(string msgId)
        {
            base.OnMessageSent(msgId);

            // Logs the id of a sent upstream message under the same "Received message" prefix.
            Log.Debug(Tag, "Received message:" + msgId);
        }
    }
}
