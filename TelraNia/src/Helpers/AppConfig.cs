using System.Collections.Generic;

namespace TelraNia.Helpers
{
    public static class AppConfig
    {
        /// <summary>
        /// Compared with role.ToLower(), so both stay lower case.
        /// </summary>
        public const string AdministratorRole = "administrator";
        public const string SuperAdministratorRole = "superadministrator";

        /// <summary>
        /// Culture names that have texts in Resources/AppResources.resx.
        /// </summary>
        public static readonly List<string> SupportedLanguages = new List<string> { "en", "en-GB", "en-US" };

        /// <summary>
        /// Names of the alert sounds shipped as Android raw resources. An alert's SoundFile is
        /// matched against these without regard to case.
        /// </summary>
        public static readonly List<string> AvailableSounds = new List<string> { "bell", "silence", "sinus" };
    }
}
