// Stands in for Firebase Cloud Messaging's servers between the backend stand-in (stubs/Server) and the phone
// (stubs/Android): each push that the backend sends to the registration token of the app on this phone reaches the
// app through FirebaseMessaging.Deliver, as Firebase delivers it; pushes to other tokens reach no phone here.
using System.Threading;
using Firebase.Messaging;
using Server;

namespace Host
{
    public static class Fcm
    {
        /// <summary>From now on, the server's pushes for this phone's token are delivered to it.</summary>
        public static void Join(StandIn server) => server.Store.Pushed += push =>
        {
            if (push.Token == FirebaseMessaging.Token)
                ThreadPool.QueueUserWorkItem(_ => FirebaseMessaging.Deliver(Message(push)));
        };

        /// <summary>The push as Firebase hands it to the app: its message id and the flat data keys.</summary>
        public static RemoteMessage Message(PushData push, params (string Key, string Value)[] more)
        {
            var builder = new RemoteMessage.Builder(push.Token).SetMessageId(push.MessageId)
                .AddData("alertId", push.AlertId.ToString()).AddData("alertType", push.AlertType).AddData("eventType", push.EventType)
                .AddData("title", push.Title).AddData("message", push.Message).AddData("callbackUrl", push.CallbackUrl)
                .AddData("userId", push.UserId.ToString()).AddData("userName", push.UserName).AddData("authorId", push.AuthorId.ToString())
                .AddData("authorName", push.AuthorName).AddData("silent", push.Silent).AddData("customerId", push.CustomerId.ToString());
            foreach (var (key, value) in more)
                builder.AddData(key, value);
            return builder.Build();
        }
    }
}
