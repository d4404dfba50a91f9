namespace TelraNia.Helpers
{
    /// <summary>
    /// FreshIOC registration names of the two navigation containers.
    /// </summary>
    public static class NavigationKeys
    {
        public const string MainNavigationContainer = "MainNavigationContainer";
        public const string BoardingNavigationContainer = "BoardingNavigationContainer";
    }
}
