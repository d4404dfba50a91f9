/*
 * Platform effect that makes a bottom navigation bar show the label of every item. It looks for
 * the bar as the second child of the container's first child, and does nothing if the layout
 * differs. Detaching leaves the mode as set.
 */
using TelraNia.Droid.Effects;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Views;
using Google.Android.Material.BottomNavigation;
using Google.Android.Material.Navigation;

namespace TelraNia.Droid.Effects
{
    public class NoShiftEffect : PlatformEffect
    {
        protected override void OnAttached()
        {
            ViewGroup context = Container.GetChildAt(0) as ViewGroup;

            if (context == null) return;

            if (!(context.GetChildAt(1) is BottomNavigationView navigationBar)) return;

            navigationBar.LabelVisibilityMode = NavigationBarView.LabelVisibilityLabeled;
        }

        protected override void OnDetached()
        {
        }
    }
}
