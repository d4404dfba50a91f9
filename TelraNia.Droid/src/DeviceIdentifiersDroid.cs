/*
 * Supplies the device id, push token, device name and settings access for Android. The id and
 * token are cached in SecureStorage. The getters return what is already known and ask Firebase
 * when needed, with completion listeners that save new values for later calls.
 */
using System;
using System.Threading.Tasks;
using Android.Gms.Tasks;
using Android.Util;
using Firebase.Installations;
using Firebase.Messaging;
using TelraNia.Interfaces;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Droid
{
    public class DeviceIdentifiersDroid : IDeviceIdentifiers
    {
        const string TAG = "***DeviceIdentifiersDroid***";

        public string GetDeviceId()
        {
            // Blocks until the storage read finishes; any storage exception becomes an empty
            // string, which leads to the Firebase request below.
            string deviceId = GetDeviceIdFromStorage().Result;
            
            if(!String.IsNullOrEmpty(deviceId))
            {
                return deviceId;
            }
            
            // The listener runs when Firebase completes the task. If that has not happened by the
            // check below, deviceId is still empty and the fallback text is returned, while the
            // saved id serves later calls.
            FirebaseInstallations.Instance.GetId().AddOnCompleteListener(new OnCompleteListener(task =>
            {
                if (!task.IsSuccessful)
                {
                    return;
                }

                deviceId = task.Result?.ToString();
                
                if (!String.IsNullOrEmpty(deviceId))
                {
                    SaveDeviceIdToStorage(deviceId);
                }
            }));
            
            if (!String.IsNullOrEmpty(deviceId))
            {
                return deviceId;
            }

            return "Not able to get InstanceId";
        }

        async System.Threading.Tasks.Task SaveDeviceIdToStorage(string deviceId)
        {
            try
            {
                await SecureStorage.SetAsync("jalreNixDeviceId", deviceId);
            }
            catch
            {
            }
            
        }

        async System.Threading.Tasks.Task<string> GetDeviceIdFromStorage()
        {
            try
            {
                var deviceId = await SecureStorage.GetAsync("jalreNixDeviceId");
                // Null and empty values both come back as an empty string, so callers need only
                // one emptiness check.
                return !String.IsNullOrEmpty(deviceId) ? deviceId : "";
            }
            catch
            {
                return "";
            }
            
        }

        public string GetPushToken()
        {
            if(!String.IsNullOrEmpty(App.PushToken))
            {
                return App.PushToken;
            }

            try
            {
                // A stored token fills App.PushToken; a storage failure leaves it unchanged.
                string token = SecureStorage.GetAsync("jalreNixPushToken").Result;
                if (!string.IsNullOrEmpty(token))
                {
                    App.PushToken = token;
                }
            }
            catch
            {
                //explicitly do nothing
            }
            
            // A fresh token is requested even when one was cached. On success it replaces
            // App.PushToken, is saved, and is broadcast under PushTokenRefresh with an empty
            // sender string.
            FirebaseMessaging.Instance.GetToken().AddOnCompleteListener(new OnCompleteListener(task =>
            {
                if (!task.IsSuccessful)
                {
                    return;
                }

                string token = task.Result?.ToString();
                App.PushToken = token;
                SecureStorage.SetAsync("jalreNixPushToken", token);

                MessagingCenter.Send<string, string>("", "PushTokenRefresh", token);
            }));
            
            return App.PushToken;
        }

        public string GetDeviceName()
        {
            // For manufacturer M and model N this returns M_N.
            return Android.OS.Build.Manufacturer + "_" + Android.OS.Build.Model;
        }

        public void OpenSettings()
        {
            AppInfo.ShowSettingsUI();
        }

        public bool SetUserId(long userId)
        {
            return true;
        }

        public void SetUserForExtension(Models.User user)
        {
        }
    }
}
