// Stand-in for the Google libraries that the Android part uses: Play Services tasks (Android.Gms.Tasks), Firebase
// Messaging (the push service base, RemoteMessage, the registration token) and Firebase Installations (the
// installation id), and Material's bottom navigation bar. The token and the installation id are made on this phone
// the first time they are asked for, as Firebase registers the app then; pushes reach the app's
// FirebaseMessagingService through Firebase.Messaging.FirebaseMessaging.Deliver, as Firebase delivers them.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.StandIn;

namespace Android.Gms.Tasks
{
    public interface IOnCompleteListener
    {
        void OnComplete(Task task);
    }

    /// <summary>A finished task with its result (Play Services tasks that complete at once).</summary>
    public class Task : Java.Lang.Object
    {
        public Task(Java.Lang.Object result, Exception exception = null)
        {
            Result = result;
            Exception = exception;
        }

        public bool IsComplete => true;

        public bool IsSuccessful => Exception == null;

        public Java.Lang.Object Result { get; }

        public Exception Exception { get; }

        public Task AddOnCompleteListener(IOnCompleteListener listener)
        {
            listener.OnComplete(this);
            return this;
        }
    }
}

namespace Android.Gms.Common
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Android.Gms.Common.Apis
{
    internal static class NamespaceAnchor
    {
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage : Java.Lang.Object
    {
        RemoteMessage(IDictionary<string, string> data, string messageId, string messageType)
        {
            Data = data;
            MessageId = messageId;
            MessageType = messageType;
        }

        public IDictionary<string, string> Data { get; }

        public string MessageId { get; }

        public string MessageType { get; }

        public class Builder : Java.Lang.Object
        {
            readonly Dictionary<string, string> _data = new Dictionary<string, string>();
            string _messageId;
            string _messageType;

            public Builder(string to)
            {
            }

            public Builder AddData(string key, string value)
            {
                _data[key] = value;
                return this;
            }

            public Builder SetMessageId(string messageId)
            {
                _messageId = messageId;
                return this;
            }

            public Builder SetMessageType(string messageType)
            {
                _messageType = messageType;
                return this;
            }

            public RemoteMessage Build() => new RemoteMessage(new Dictionary<string, string>(_data), _messageId, _messageType);
        }
    }

    public abstract class FirebaseMessagingService : Android.App.Service
    {
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent) => null;

        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }

        public virtual void OnNewToken(string token)
        {
        }

        public virtual void OnMessageSent(string msgId)
        {
        }
    }

    public class FirebaseMessaging : Java.Lang.Object
    {
        static string _token;

        public static FirebaseMessaging Instance { get; } = new FirebaseMessaging();

        /// <summary>The registration token of this app on this phone.</summary>
        public static string Token
        {
            get
            {
                lock (Instance)
                    return _token ??= Guid.NewGuid().ToString("N") + ":APA91b" + Guid.NewGuid().ToString("N");
            }
        }

        /// <summary>Whether Firebase's servers can be reached (Play services present, online); without, GetToken fails.</summary>
        public static bool Available { get; set; } = true;

        public Android.Gms.Tasks.Task GetToken() => Available
            ? new Android.Gms.Tasks.Task(new Java.Lang.String(Token))
            : new Android.Gms.Tasks.Task(null, new System.IO.IOException("SERVICE_NOT_AVAILABLE"));

        /// <summary>Hands a push to the app, as Firebase does: its FirebaseMessagingService (the service whose intent
        /// filter is com.google.firebase.MESSAGING_EVENT) gets OnMessageReceived on the main thread.</summary>
        public static FirebaseMessagingService Deliver(RemoteMessage message)
        {
            var service = AndroidSystem.CreateService<FirebaseMessagingService>("com.google.firebase.MESSAGING_EVENT");
            AndroidSystem.RunOnMainThread(() => service.OnMessageReceived(message));
            return service;
        }
    }
}

namespace Firebase.Installations
{
    public class FirebaseInstallations : Java.Lang.Object
    {
        static readonly string Fid = Guid.NewGuid().ToString("N").Substring(0, 22);

        public static FirebaseInstallations Instance { get; } = new FirebaseInstallations();

        /// <summary>The installation id of this app on this phone.</summary>
        public static string Id => Fid;

        public Android.Gms.Tasks.Task GetId() => new Android.Gms.Tasks.Task(new Java.Lang.String(Fid));
    }
}

namespace Google.Android.Material.Navigation
{
    public class NavigationBarView : global::Android.Views.ViewGroup
    {
        public const int LabelVisibilityAuto = -1;
        public const int LabelVisibilitySelected = 0;
        public const int LabelVisibilityLabeled = 1;
        public const int LabelVisibilityUnlabeled = 2;

        public NavigationBarView(global::Android.Content.Context context) : base(context)
        {
        }

        public int LabelVisibilityMode { get; set; } = LabelVisibilityAuto;
    }
}

namespace Google.Android.Material.BottomNavigation
{
    public class BottomNavigationView : Google.Android.Material.Navigation.NavigationBarView
    {
        public BottomNavigationView(global::Android.Content.Context context) : base(context)
        {
        }
    }
}
