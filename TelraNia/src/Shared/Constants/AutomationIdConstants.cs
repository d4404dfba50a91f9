/*
 * Holds automation identifiers for controls on the boarding, login, PIN and home pages. Each value
 * is built with nameof, so the string is the constant's own name.
 */
namespace TelraNia.Shared.Constants
{
    public static class AutomationIdConstants
    {
        /// <summary>
        /// Renaming a constant here also changes its string, which breaks anything that looks the
        /// control up by that text.
        /// </summary>
        public const string BoardingPage_StartButton = nameof(BoardingPage_StartButton);
        public const string BoardingPage_ItemsCarousel = nameof(BoardingPage_ItemsCarousel);
        
        public const string LoginPage_NextButton = nameof(LoginPage_NextButton);
        public const string LoginPage_MsisdnEntry = nameof(LoginPage_MsisdnEntry);
        public const string LoginPage_CountryCodeBox = nameof(LoginPage_CountryCodeBox);
        public const string LoginPage_EulaCheckbox = nameof(LoginPage_EulaCheckbox);
        
        /// <summary>
        /// The PIN page has both a Next and a Start button, each with its own identifier.
        /// </summary>
        public const string VerifyPinPage_NextButton = nameof(VerifyPinPage_NextButton);
        public const string VerifyPinPage_StartButton = nameof(VerifyPinPage_StartButton);
        public const string VerifyPinPage_PinEntry = nameof(VerifyPinPage_PinEntry);
        
        public const string HomePage_GreetingsLabel = nameof(HomePage_GreetingsLabel);
    }
}
