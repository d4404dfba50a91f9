using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using FreshMvvm;
using Microsoft.AppCenter.Crashes;
using TelraNia.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Services
{
    /// <summary>
    /// The tracking loop that the platform's background location service runs while "Track me"
    /// is on: every minute it takes a position fix and sends it as a "Location" message (the home
    /// page posts it to the tracking API). When the chosen tracking time is over it sends
    /// "ServiceStopped" and ends; when it ends it tells the tracking API that the tracking stopped.
    /// </summary>
    public class Location
    {
        static readonly TimeSpan Interval = TimeSpan.FromSeconds(60);

        bool _isRunning;

        public void setRunningStateLocationService(bool isRunning)
        {
            _isRunning = isRunning;
        }

        public async Task Run(CancellationToken token)
        {
            try
            {
                while (_isRunning && !token.IsCancellationRequested)
                {
                    if (DateTime.Now >= Xamarin.Essentials.Preferences.Get("TrackingEndTimeStamp", DateTime.MinValue))
                    {
                        var trackingId = FreshIOC.Container.Resolve<IUserSession>().User.ActiveTrackingId;
                        MainThread.BeginInvokeOnMainThread(() =>
                            MessagingCenter.Send(new StopServiceMessage { TrackingId = trackingId }, "ServiceStopped"));
                        break;
                    }

                    try
                    {
                        var fix = await Geolocation.GetLocationAsync(new GeolocationRequest
                        {
                            DesiredAccuracy = GeolocationAccuracy.High,
                            Timeout = TimeSpan.FromSeconds(10)
                        });
                        if (fix != null)
                        {
                            var message = new LocationMessage
                            {
                                Latitude = fix.Latitude,
                                Longitude = fix.Longitude,
                                Radius = (long)(fix.Accuracy ?? 0),
                                TimeStamp = fix.Timestamp.ToString("yyyy-MM-ddTHH:mm:ss.fffzzz", CultureInfo.InvariantCulture)
                            };
                            MainThread.BeginInvokeOnMainThread(() => MessagingCenter.Send(message, "Location"));
                        }
                    }
                    catch (Exception e) when (!(e is OperationCanceledException))
                    {
                        Crashes.TrackError(e);
                    }

                    await Task.Delay(Interval, token);
                }
            }
            catch (OperationCanceledException)
            {
                // Stopping the service cancels the token; the loop just ends.
            }

            await StopTrack();
        }

        // The tracking is over: the tracking API is told (App.SendStopTrack) and the session forgets it.
        static async Task StopTrack()
        {
            var session = FreshIOC.Container.Resolve<IUserSession>();
            var user = session.User;
            await App.SendStopTrack(user.DeviceId, user.SelectedCustomerId, await SecureStorage.GetAsync("Accesstoken"), user.ActiveTrackingId);
            user.ActiveTrackingId = -1;
            session.InsertUserIntoCache();
            Xamarin.Essentials.Preferences.Remove("TrackingEndTimeStamp");
        }
    }
}
