/*
 * Page title strings for the four main pages.
 */
namespace TelraNia.Shared.Constants
{
    public static class PageTitles
    {
        public const string BoardingPage = "JalreNix";
        public const string VerifyPinPage = "VerifyPin";
        public const string LoginPage = "LoginPage";
        /// <summary>
        /// Same text as BoardingPage, so the title alone cannot tell these two pages apart.
        /// </summary>
        public const string HomePage = "JalreNix";
    }
}
