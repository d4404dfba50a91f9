/*
 * Registers an Android IKeyboardHelper dependency whose HideKeyboard does nothing, so callers
 * resolving it through DependencyService get a no-op on Android.
 */
using Android.Content;
using Android.Views.InputMethods;
using Android.Graphics;
using Android.Widget;
using Android.OS;
using Android.Text;
using Xamarin.Forms;
using TelraNia.Droid.DependencyServices;
using TelraNia.Interfaces;
[assembly: Dependency(typeof(KeyboardHelperDroid))]
namespace TelraNia.Droid.DependencyServices
{
    public class KeyboardHelperDroid : IKeyboardHelper
    {
        public void HideKeyboard()
        {
        }
    }
}
