using TelraNia.Resources;

namespace TelraNia.Helpers
{
    /// <summary>
    /// Looks a text up by its key in AppResources, in the culture that LoadingScreenView.SetCulture
    /// set. An unknown key gives null, so callers that need text write Translate(key) ?? "".
    /// </summary>
    public static class TranslationManager
    {
        public static string Translate(string key)
        {
            if (string.IsNullOrEmpty(key))
                return null;
            return AppResources.ResourceManager.GetString(key, AppResources.Culture);
        }
    }
}
