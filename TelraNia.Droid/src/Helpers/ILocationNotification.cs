/*
 * Declares one method, ReturnNotification, through which implementers hand back an Android
 * notification.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.Runtime;
using Java.Lang;

namespace TelraNia.Droid.Helpers
{
    public interface ILocationNotification
    {
        Android.App.Notification ReturnNotification();
    }
}
