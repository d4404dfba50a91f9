/*
 * XAML markup extension that looks up the key in Text in the assembly's AppResources string table
 * and falls back to the key itself when there is no entry; the culture is captured when the
 * extension is constructed.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Reflection;
using TelraNia.Resources;

namespace TelraNia.Views
{
    [ContentProperty("Text")]
    public class TranslateExtension : IMarkupExtension
    {
        readonly System.Globalization.CultureInfo ci;
        const string ResourceId = "TelraNia.Resources.AppResources";

        public TranslateExtension()
        {
            // On other platforms ci stays null, so GetString uses the current UI culture.
            if (Xamarin.Forms.Device.RuntimePlatform == "iOS" ||
               Xamarin.Forms.Device.RuntimePlatform == "Android")
            {
                ci = AppResources.Culture;
            }
        }

        public string Text { get; set; }

        public object ProvideValue(IServiceProvider serviceProvider)
        {
            // With no key set, the result is an empty string and no lookup runs.
            if (Text == null)
                return "";
            var translation = new System.Resources.ResourceManager(ResourceId,
                typeof(TranslateExtension).GetTypeInfo().Assembly).GetString(Text, ci);
            // A missing entry shows the raw key, so Text="Save" displays "Save".
            if (translation == null)
            {
                translation = Text;
            }

            return translation;
        }
    }
}
