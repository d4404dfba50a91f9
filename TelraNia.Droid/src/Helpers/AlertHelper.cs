using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Firebase.Messaging;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using TelraNia.Interfaces;
using TelraNia.Models;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Droid.Helpers
{
    /// <summary>
    /// Handles a push once it has been turned into an AlertDto: answers the push's callbackUrl,
    /// shows the notification and tells the running app with "PushReceivedInApp".
    /// </summary>
    public static class AlertHelper
    {
        private const string Tag = "***AlertHelper***";

        /// <summary>
        /// Positioning pushes ("position", "missionPosition") are answered with a fresh fix, or with
        /// the no-position answer in hidden mode or without a fix. Any other push with a target
        /// polygon that the device is outside of gets the not-in-target answer and no
        /// notification; otherwise the notification is shown and the delivery receipt sent, with
        /// the last known position unless the user is hidden.
        /// </summary>
        public static async Task Handle(AlertDto alert, RemoteMessage message)
        {
            var deviceId = DependencyService.Get<IDeviceIdentifiers>().GetDeviceId();
            var hidden = IsInHiddenMode();
            var hasCallback = !string.IsNullOrEmpty(alert.CallbackUrl);

            if (alert.IsTypePosition() || alert.IsTypeMissionPosition())
            {
                ShowNotification(alert, message);
                if (!hasCallback)
                {
                    return;
                }

                var position = hidden ? null : await GetPosition();
                if (alert.IsTypePosition())
                {
                    if (position == null)
                    {
                        await App.SubscriberNoPosCallback(alert.MessageId, alert.CallbackUrl, deviceId, alert.AlertId);
                    }
                    else
                    {
                        await App.SendPositionRequestResult(alert.CallbackUrl, alert.MessageId, position, deviceId, alert.AlertId);
                    }
                }
                else
                {
                    if (position == null)
                    {
                        await App.SendMissionPositionNoPosCallback(alert.CallbackUrl, deviceId, alert.AlertId);
                    }
                    else
                    {
                        await App.SendMissionPositionRequestResult(alert.CallbackUrl, position, deviceId, alert.AlertId);
                    }
                }
                return;
            }

            var lastPosition = hidden ? null : await App.GetLastLocation();
            var target = ParsePolygon(alert.Polygon);
            // The target check needs a position; without one the alert is delivered as usual.
            if (target != null && lastPosition != null && !IsInside(target, lastPosition))
            {
                if (hasCallback)
                {
                    await App.SubscriberNotInTargetCallback(alert.MessageId, alert.CallbackUrl, lastPosition, deviceId, alert.AlertId);
                }
                return;
            }

            ShowNotification(alert, message);
            if (!hasCallback)
            {
                return;
            }

            HttpResponseMessage response = await App.SendMessageReceivedReceipt(alert.MessageId, alert.CallbackUrl, lastPosition, deviceId, alert.AlertId);
            // The diagnosis page waits for the receipt of its own test push.
            if (alert.Title == "Diagnosis test")
            {
                MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(string.Empty, "DiagnosisPushResponseSent", response));
            }
        }

        /// <summary>
        /// An info message (a OneSignal push without data) is shown as an info notification; a tap
        /// on it opens the message in the app.
        /// </summary>
        public static void HandleInfoMessage(string title, string message)
        {
            DependencyService.Get<INotificationService>().ShowInfoNotification(title, message);
        }

        private static void ShowNotification(AlertDto alert, RemoteMessage message)
        {
            DependencyService.Get<INotificationService>().ShowLocalNotification(alert, message.Data);
            MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(string.Empty, "PushReceivedInApp", alert));
        }

        /// <summary>
        /// Hidden mode runs until the cached user's NoPosStopTimeStamp; without a cached user the
        /// device is not hidden.
        /// </summary>
        private static bool IsInHiddenMode()
        {
            var userJson = Preferences.Get("UserCacheKey", "");
            var user = !string.IsNullOrEmpty(userJson) ? JsonConvert.DeserializeObject<User>(userJson) : null;
            return user != null && user.NoPosStopTimeStamp > DateTime.Now;
        }

        /// <summary>
        /// A new fix; null when there is none or location is not allowed. The accuracy in meters
        /// becomes the radius.
        /// </summary>
        private static async Task<Position> GetPosition()
        {
            try
            {
                var location = await Geolocation.GetLocationAsync(new GeolocationRequest { DesiredAccuracy = GeolocationAccuracy.High, Timeout = TimeSpan.FromSeconds(10) });
                if (location == null)
                {
                    return null;
                }

                return new Position { Lat = location.Latitude, Lng = location.Longitude, Radius = (long)(location.Accuracy ?? 0) };
            }
            catch (Exception e)
            {
                Console.WriteLine($"{Tag} GetPosition: {e.Message}");
                return null;
            }
        }

        /// <summary>
        /// The push's polygon is a JSON list of positions ({"lat", "lng"}); null when there is none
        /// or it is not such a list of at least three corners.
        /// </summary>
        private static List<Position> ParsePolygon(string polygon)
        {
            if (string.IsNullOrWhiteSpace(polygon))
            {
                return null;
            }

            try
            {
                var corners = JsonConvert.DeserializeObject<List<Position>>(polygon);
                return corners != null && corners.Count >= 3 ? corners : null;
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                return null;
            }
        }

        /// <summary>
        /// Ray casting: a ray from the position crosses the polygon's edges an odd number of times
        /// when the position is inside.
        /// </summary>
        private static bool IsInside(List<Position> polygon, Position position)
        {
            var inside = false;
            for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
            {
                var a = polygon[i];
                var b = polygon[j];
                if ((a.Lat > position.Lat) != (b.Lat > position.Lat) &&
                    position.Lng < (b.Lng - a.Lng) * (position.Lat - a.Lat) / (b.Lat - a.Lat) + a.Lng)
                {
                    inside = !inside;
                }
            }
            return inside;
        }
    }
}
