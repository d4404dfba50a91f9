using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Essentials;

namespace TelraNia.Helpers
{
    public static class PermissionChecker
    {
        /// <summary>
        /// Asks for the location permissions the app uses: while in use first, then always (for
        /// tracking and positioning in the background).
        /// </summary>
        public static async Task CheckAllPermissions(IUserDialogs userDialogs)
        {
            if (await HandleLocationPermission(userDialogs))
            {
                if (await Permissions.CheckStatusAsync<Permissions.LocationAlways>() != PermissionStatus.Granted)
                {
                    await Permissions.RequestAsync<Permissions.LocationAlways>();
                }
            }
        }

        /// <summary>
        /// True when location may be used while the app is in use, asking for it if needed. When it
        /// is refused, offers to open the app settings and gives false.
        /// </summary>
        public static async Task<bool> HandleLocationPermission(IUserDialogs userDialogs)
        {
            var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
            if (status != PermissionStatus.Granted)
            {
                status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
            }
            if (status == PermissionStatus.Granted)
                return true;

            var openSettings = await userDialogs.ConfirmAsync(new ConfirmConfig
            {
                Title = TranslationManager.Translate("GrantLocationPermission"),
                Message = TranslationManager.Translate("ScenarioLocationPermission"),
                OkText = TranslationManager.Translate("OpenSettings"),
                CancelText = TranslationManager.Translate("NotNow")
            });
            if (openSettings)
                AppInfo.ShowSettingsUI();
            return false;
        }
    }
}
