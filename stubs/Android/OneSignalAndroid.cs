// Stand-in for the Android part of the OneSignal SDK (Com.OneSignal.Android): the notification extender service that
// OneSignal hands each push to before it shows one, and the received payload (Org.Json.JSONObject for its additional
// data). OneSignal's handing over is NotificationExtenderService.Receive.
using System.Collections.Generic;
using Android.StandIn;

namespace Org.Json
{
    public class JSONObject : Java.Lang.Object
    {
        readonly Dictionary<string, object> _values;

        public JSONObject(IDictionary<string, object> values) => _values = new Dictionary<string, object>(values);
    }
}

namespace Com.OneSignal.Android
{
    public class OSNotificationPayload : Java.Lang.Object
    {
        public string Title { get; set; }

        public string Body { get; set; }

        public Org.Json.JSONObject AdditionalData { get; set; }
    }

    public class OSNotificationReceivedResult : Java.Lang.Object
    {
        public OSNotificationPayload Payload { get; set; }

        public bool IsAppInFocus { get; set; }

        public bool Restoring { get; set; }
    }

    public abstract class NotificationExtenderService : global::Android.App.Service
    {
        public override global::Android.OS.IBinder OnBind(global::Android.Content.Intent intent) => null;

        protected virtual void OnHandleIntent(global::Android.Content.Intent intent)
        {
        }

        protected abstract bool OnNotificationProcessing(OSNotificationReceivedResult notification);

        /// <summary>OneSignal hands a received push to the app's extender service (the one whose intent filter is
        /// com.onesignal.NotificationExtender), on the main thread; true when the app has shown it itself.</summary>
        public static bool Receive(OSNotificationReceivedResult notification)
        {
            var service = AndroidSystem.CreateService<NotificationExtenderService>("com.onesignal.NotificationExtender");
            var handled = false;
            AndroidSystem.RunOnMainThread(() => handled = service.OnNotificationProcessing(notification));
            return handled;
        }
    }
}

namespace Plugin.CurrentActivity
{
    public interface ICurrentActivity
    {
        global::Android.App.Activity Activity { get; set; }

        global::Android.Content.Context AppContext { get; }

        void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle);
    }

    /// <summary>Stand-in for Plugin.CurrentActivity: the activity that is on top and the application context.</summary>
    public static class CrossCurrentActivity
    {
        sealed class Tracker : ICurrentActivity
        {
            global::Android.App.Activity _activity;

            public global::Android.App.Activity Activity
            {
                get
                {
                    var top = AndroidSystem.Activities;
                    return top.Count > 0 ? top[top.Count - 1] : _activity;
                }
                set => _activity = value;
            }

            public global::Android.Content.Context AppContext => global::Android.App.Application.Context;

            public void Init(global::Android.App.Activity activity, global::Android.OS.Bundle bundle) => _activity = activity;
        }

        public static ICurrentActivity Current { get; } = new Tracker();
    }
}
