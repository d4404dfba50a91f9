/*
 * Shows short or long Android toast messages using the application context; a null toast from
 * MakeText is skipped instead of shown.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using TelraNia.Interfaces;

namespace TelraNia.Droid
{
    public class ToastDroid : IToast
    {
        public void Short(string message)
        {
            var view = Toast.MakeText(Application.Context, message, ToastLength.Short);
            view?.Show();
        }

        public void Long(string message)
        {
            var view = Toast.MakeText(Application.Context, message, ToastLength.Long);
            view?.Show();
        }
    }
}
