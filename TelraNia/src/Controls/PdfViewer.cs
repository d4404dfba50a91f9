/*
 * Each change of the bindable Url replaces the web view's Source, which starts a new load; null
 * clears the Source, and PdfLoaded is raised from the Navigated handler set up in the constructor.
 */
using System;
using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// Shows the PDF at Url in a web view and raises PdfLoaded once it has loaded.
    /// </summary>
    public class PdfViewer : WebView
    {
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(PdfViewer), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((PdfViewer)bindable).Source = newValue == null ? null : new UrlWebViewSource { Url = (string)newValue });

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }

        public event EventHandler PdfLoaded;

        public PdfViewer()
        {
            Navigated += (sender, e) =>
            {
                // Only successful navigations raise PdfLoaded, so a failed or cancelled load
                // raises nothing, and each later successful navigation raises it again.
                if (e.Result == WebNavigationResult.Success)
                    PdfLoaded?.Invoke(this, EventArgs.Empty);
            };
        }
    }
}
