/*
 * Reads the Android default locale as a .NET CultureInfo and sets the current thread's cultures.
 */
using System;
using System.Globalization;
using System.Threading;
using TelraNia.Interfaces;
using Android.Runtime;
using Android.Util;
using Android.Content;
using Android.App;

namespace TelraNia.Droid
{
    public class LocalizeDroid : ILocalize
    {
        public CultureInfo GetCurrentCultureInfo()
        {
            var androidLocale = Java.Util.Locale.Default;

            // Java locales use underscores, so en_GB becomes en-GB before mapping.
            var netLanguage = AndroidToDotnetLanguage(androidLocale.ToString().Replace("_", "-"));

            try
            {
                return new CultureInfo(netLanguage);
            }
            catch (CultureNotFoundException)
            {
                // Any tag .NET does not recognise falls back to en-GB.
                return new CultureInfo("en-GB");
            }
        }

        public void SetLocale(CultureInfo ci)
        {
            // Only the calling thread changes; other threads keep their cultures.
            Thread.CurrentThread.CurrentCulture = ci;
            Thread.CurrentThread.CurrentUICulture = ci;
        }

        string AndroidToDotnetLanguage(string androidLanguage)
        {
            // Tags not listed below are returned unchanged; for example ms-MY becomes ms and in-ID
            // becomes id-ID.
            var netLanguage = androidLanguage;
            //certain languages need to be converted to CultureInfo equivalent
            switch (androidLanguage)
            {
                case "ms-BN":
                case "ms-MY":
                case "ms-SG":
                    netLanguage = "ms";
                    break;
                case "in-ID":
                    netLanguage = "id-ID";
                    break;
                case "gsw-CH":
                    netLanguage = "de-CH";  //use standard german as fallback
                    break;
            }
            return netLanguage;
        }
    }
}
