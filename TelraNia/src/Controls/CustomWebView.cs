using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// WebView whose platform renderer loads Url itself, with file and script access set up for
    /// documents.
    /// </summary>
    public class CustomWebView : WebView
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(CustomWebView), null);

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }
    }
}
