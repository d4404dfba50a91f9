/*
 * Handles the results of a Flic scan by turning each callback into a MessagingCenter message. When
 * a completed scan returns a button, the button gets a default name if it has none. It is attached
 * to the Flic service's listener when the stored flag says the service runs, and is then
 * connected.
 */
using System;
using Android.Bluetooth;
using IO.Flic.Flic2libandroid;
using TelraNia.Models.Flic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Droid.DependencyServices
{
    public class TAFlicScanCallback : Java.Lang.Object, IFlic2ScanCallback
    {
        private const string DefaultButtonName = "New Flic button";
        public void OnComplete(int result, int subCode, Flic2Button button)
        {
            // Stays null when the scan ends without a button, so the completion message then
            // carries only the result and sub codes.
            TAFlicButton flicButton = null;

            if (button != null)
            {
                flicButton = FlicButtonHelpers.ConvertToTAFlicButton(button);

                // The copy was made before this check, so the name is set on both the library
                // button and the copy.
                if (string.IsNullOrEmpty(button.Name))
                {
                    button.Name = DefaultButtonName;
                    flicButton.Name = DefaultButtonName;
                }

                if (Preferences.Get("flicServiceIsRunning", false))
                {
                    Services.FlicService.AddListener(button);
                }

                button.Connect();
            }

            MessagingCenter.Send(new TAFlicScanCallbackCompleteMessage()
            {
                Button = flicButton,
                ResultCode = result,
                SubCode = subCode
            }, "FlicScanCompleted");
        }

        public void OnConnected()
        {
            MessagingCenter.Send(new TAFlicScanCallbackMessage()
            {
                Message = "Connected"
            }, "FlicScanConnected");
        }

        public void OnDiscovered(string btnAddress)
        {
            MessagingCenter.Send(new TAFlicScanCallbackDiscoveredMessage()
            {
                ButtonAddress = btnAddress
            }, "FlicScanDiscovered");
        }

        public void OnDiscoveredAlreadyPairedButton(Flic2Button button)
        {
            var tAFlicButton = FlicButtonHelpers.ConvertToTAFlicButton(button);

            MessagingCenter.Send(new TAFlicButtonStatusMessage()
            {
                Button = tAFlicButton
            }, "FlicScandDiscoveredAlreadyPaired");
        }
    }
}
