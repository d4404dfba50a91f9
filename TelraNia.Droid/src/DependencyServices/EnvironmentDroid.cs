/*
 * Implements IEnvironment for Android and registers it as a Xamarin.Forms dependency.
 * GetOperatingSystemTheme reads the night-mode bits of the app's current configuration and maps
 * them to the Light or Dark theme. SetStatusBarForTheme posts work to the main thread that
 * recolors the status bar and switches its icons, using GetCurrentWindow to get the current
 * activity's window prepared for custom status-bar colors. Both methods rely on
 * CrossCurrentActivity for the app context and the current activity.
 */
using Android.Content;
using Android.Content.Res;
using Android.Graphics;
using Android.OS;
using Android.Provider;
using Android.Util;
using Android.Views;
using Android.Widget;
using FFImageLoading.Forms;
using Plugin.CurrentActivity;
using System;
using System.Threading.Tasks;
using TelraNia.Droid.DependencyServices;
using TelraNia.Interfaces;
using TelraNia.Models.Enums;
using Xamarin.Forms;
using Xamarin.Forms.Platform;

[assembly: Dependency(typeof(EnvironmentDroid))]
namespace TelraNia.Droid.DependencyServices
{
    public class EnvironmentDroid : IEnvironment
    {
        public Task<Theme> GetOperatingSystemTheme()
        {
            if ((int)Build.VERSION.SdkInt >= 8)
            {
                // Masking with NightMask keeps only the night bits, so NightYes combined with a
                // UI-type bit still matches NightYes.
                var mode = CrossCurrentActivity.Current.AppContext.Resources.Configuration.UiMode & UiMode.NightMask;
                switch (mode)
                {
                    case UiMode.NightNo:
                        return Task.FromResult(Theme.Light);
                    case UiMode.NightYes:
                        return Task.FromResult(Theme.Dark);
                    default:
                        // NightUndefined, or any other unmapped value, throws instead of returning
                        // a theme.
                        throw new NotSupportedException($"UiMode {mode} not supported");
                }
            }
            else
            {
                return Task.FromResult(Theme.Light);
            }
        }

        public void SetStatusBarForTheme(string theme)
        {
            if (string.IsNullOrEmpty(theme))
                return;
            // Below API 23 the method returns without touching the status bar.
            if ((int)Build.VERSION.SdkInt >= 23)
            {
                // Window changes must run on the UI thread, so the work is queued and this method
                // returns before it is applied.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Window window = GetCurrentWindow();

                    if (window != null)
                    {
                        // Any theme other than "dark" in any letter case gets the light styling.
                        if (theme.Equals("dark", StringComparison.InvariantCultureIgnoreCase))
                        {
                            // Clearing every visibility flag restores light icons on the dark
                            // background.
                            window.DecorView.SystemUiVisibility = 0;
                            window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#262828"));
                        }
                        else
                        {
                            // LightStatusBar draws dark icons on the light background, and this
                            // assignment replaces any other visibility flags.
                            window.DecorView.SystemUiVisibility = (StatusBarVisibility)SystemUiFlags.LightStatusBar;
                            window.SetStatusBarColor(Android.Graphics.Color.ParseColor("#EAEAEA"));
                        }
                    }
                });
            }
        }

        private Window GetCurrentWindow()
        {
            var window = CrossCurrentActivity.Current.Activity.Window;
            if (window == null)
                return null;

            // Translucent status must be cleared and DrawsSystemBarBackgrounds added for
            // SetStatusBarColor to take effect.
            window.ClearFlags(WindowManagerFlags.TranslucentStatus);
            window.AddFlags(WindowManagerFlags.DrawsSystemBarBackgrounds);
            return window;
        }
    }
}
