/*
 * Subclasses the Xamarin.Forms Android button renderer without changing its behavior: the
 * constructor passes the Android context to the base, and OnElementChanged only calls the base
 * implementation.
 */
using Android.Content;
using Android.Widget;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.OS;
using TelraNia.Droid.CustomRenderers;

namespace TelraNia.Droid.CustomRenderers
{
    public class ButtonRenderer : Xamarin.Forms.Platform.Android.ButtonRenderer
    {
        public ButtonRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<Xamarin.Forms.Button> e)
        {
            base.OnElementChanged(e);
        }
    }
}
