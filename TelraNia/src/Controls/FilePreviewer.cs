/*
 * Turns each Url change into a new UrlWebViewSource, so the web view loads the document as soon as
 * the address is bound.
 */
using Xamarin.Forms;

namespace TelraNia.Controls
{
    /// <summary>
    /// Shows the document at Url in a web view.
    /// </summary>
    public class FilePreviewer : WebView
    {
        /// <summary>
        /// A null Url clears Source instead of making a source with no address.
        /// </summary>
        public static readonly BindableProperty UrlProperty =
            BindableProperty.Create(nameof(Url), typeof(string), typeof(FilePreviewer), null,
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((FilePreviewer)bindable).Source = newValue == null ? null : new UrlWebViewSource { Url = (string)newValue });

        public string Url
        {
            get => (string)GetValue(UrlProperty);
            set => SetValue(UrlProperty, value);
        }
    }
}
