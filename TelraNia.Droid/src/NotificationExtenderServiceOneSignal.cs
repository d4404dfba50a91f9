/*
 * OneSignal extender that sees each push before OneSignal displays it. A push without additional
 * data is treated as a plain info message. Xamarin.Forms is initialised if needed, and the title
 * and body go to AlertHelper.HandleInfoMessage. Every payload returns true, which in OneSignal's
 * extender API means OneSignal shows no notification of its own.
 */
using TelraNia.Droid.Helpers;
using TelraNia.Helpers;
using Xamarin.Forms;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Com.OneSignal.Android;

namespace TelraNia.Droid
{
    /// <summary>
    /// The BIND_JOB_SERVICE permission lets only the system's job scheduler bind to this service.
    /// </summary>
    [Service(Label = "JalreNix OneSignal Push Service",
            Permission = "android.permission.BIND_JOB_SERVICE",
            Exported = false,
            Name = "no.belrolor.jalrenix.NotificationExtenderServiceOneSignal")
    //Specify name to override package for namespace changes.
    ]
    [IntentFilter(new[] { "com.onesignal.NotificationExtender" })]
    public class NotificationExtenderServiceOneSignal : NotificationExtenderService
    {
        private const string Tag = "***NotificationExtenderServiceOneSignal***";
        protected override void OnHandleIntent(Intent intent)
        {
        }
       
        protected override bool OnNotificationProcessing(OSNotificationReceivedResult notification)
        {
            var additionalData = notification.Payload.AdditionalData;
            if(additionalData == null)
            {
                string title = notification.Payload.Title;
                string message = notification.Payload.Body;

                if (!Forms.IsInitialized)
                {
                    Forms.Init(ApplicationContext, null);
                }

                AlertHelper.HandleInfoMessage(title, message);

                return true;
            }
            
            // A payload that carries additional data is not processed here, yet still suppresses
            // OneSignal's display.
            return true;
        }
    }
}
