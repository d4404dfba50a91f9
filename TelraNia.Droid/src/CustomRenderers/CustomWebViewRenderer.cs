/*
 * Renders the shared CustomWebView control on Android, registered through the assembly-level
 * ExportRenderer attribute. When a new element is attached, it configures the native WebView
 * settings for JavaScript, zoom controls, pop-up windows, and file and content access, then loads
 * the element's Url into the native control.
 */
using Android.Content;
using TelraNia.Controls;
using TelraNia.Droid.CustomRenderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

[assembly: ExportRenderer(typeof(CustomWebView), typeof(CustomWebViewRenderer))]
namespace TelraNia.Droid.CustomRenderers
{
    public class CustomWebViewRenderer : WebViewRenderer
    {
        public CustomWebViewRenderer(Context context) : base(context)
        {
        }

        protected override void OnElementChanged(ElementChangedEventArgs<WebView> e)
        {
            base.OnElementChanged(e);
            // This runs only when an element is attached; on detach NewElement is null and the
            // native settings are left as they were.
            if (e.NewElement != null)
            {
                var webView = Element as CustomWebView;
                Control.Settings.AllowFileAccessFromFileURLs = false;
                Control.Settings.AllowUniversalAccessFromFileURLs = false;
                Control.Settings.JavaScriptEnabled = true;
                Control.Settings.BuiltInZoomControls = true;
                Control.Settings.DisplayZoomControls = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.AllowFileAccess = true;
                Control.Settings.AllowContentAccess = true;
                Control.Settings.JavaScriptCanOpenWindowsAutomatically = true;
                // The page is loaded once, from the Url value the element holds at attach time.
                Control.LoadUrl(webView.Url);
            }
        }
    }
}
