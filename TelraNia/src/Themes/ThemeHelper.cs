/*
 * Applies a named theme to the running application and keeps the tab bar, status bar and listeners
 * in step with it. ChangeTheme saves the request, resolves "auto" through the platform
 * IEnvironment service, builds the matching dictionary, and adds its merged dictionaries and keys
 * to Application.Current.Resources before recording CurrentTheme. SetTabNavigationColors reads
 * colours from those application resources, so it runs after the copy. Exceptions in both methods
 * are caught.
 */
using System;
using FreshMvvm;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Themes
{
    public static class ThemeHelper
    {
        /// <summary>
        /// Holds the resolved name, never "auto" itself; null until the first applied change.
        /// </summary>
        public static string CurrentTheme = null;

        public static async void ChangeTheme(string theme)
        {
		    try
		    {                
                // The requested value, such as "auto", is saved before it is resolved, also when
                // it is the theme shown already.
                if (theme != null)
                    Preferences.Set("Theme", theme);

                // A null or unchanged request only refreshes the tab colours from the current
                // resources.
                if (theme == null || theme == CurrentTheme)
                {
                    SetTabNavigationColors();
                    return;
                }
		        var applicationResourceDictionary = Application.Current.Resources;
			
		        // Default: any name other than light or dark, such as "blue", keeps LightTheme,
		        // yet CurrentTheme still becomes "blue".
		        ResourceDictionary newTheme = new LightTheme();

                if (theme.Equals("auto", StringComparison.OrdinalIgnoreCase))
                {
                    var osTheme = await DependencyService.Get<Interfaces.IEnvironment>().GetOperatingSystemTheme();
                    // The OS result is turned into text and matched case-insensitively below.
                    theme = osTheme.ToString();
                }
                
		        switch (theme.ToLowerInvariant())
		        {
                    case "light":
                        newTheme = new LightTheme();
                        break;
                    case "dark":
                        newTheme = new DarkTheme();
                        break;
                }
			
		        // Merged dictionaries are appended, not swapped, so earlier themes' dictionaries
		        // stay in the list.
		        foreach (ResourceDictionary s in newTheme.MergedDictionaries)
		        {
			        applicationResourceDictionary.MergedDictionaries.Add(s);
		        }
 
                // Each key overwrites a same-named application entry.
                ManuallyCopyThemes(newTheme, applicationResourceDictionary);

		        CurrentTheme = theme;

                SetTabNavigationColors();

                // The resolved name is lowercased, e.g. "Dark" becomes "dark".
                DependencyService.Resolve<Interfaces.IEnvironment>().SetStatusBarForTheme(theme.ToLower());
		        MessagingCenter.Send(new ThemeMessage(), ThemeMessage.ThemeChanged);
            } catch (Exception ex)
		    {
                Console.WriteLine(ex);
            }
        }

        private static void SetTabNavigationColors()
        {
            try
            {
                // An exception from this lookup or the casts below is swallowed, leaving tab
                // colours unchanged.
                FreshTabbedNavigationContainer tabCont = FreshIOC.Container.Resolve<FreshTabbedNavigationContainer>(
                    Helpers.NavigationKeys.MainNavigationContainer);
                if (tabCont == null)
                {
                    // do nothing as we are on a different container
                    return;
                }

                tabCont.BarBackgroundColor = (Color)Application.Current.Resources["TabBarBackgroundColor"];
                tabCont.UnselectedTabColor = (Color)Application.Current.Resources["UnselectedTabColor"];
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Assigns every key in fromResource.Keys into toResource, replacing existing values.
        /// </summary>
        private static void ManuallyCopyThemes(ResourceDictionary fromResource, ResourceDictionary toResource)
        {
            foreach (var key in fromResource.Keys)
            {
                toResource[key] = fromResource[key];
            }
        }
    }
}
