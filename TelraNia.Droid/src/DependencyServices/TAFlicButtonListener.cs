/*
 * Receives Flic button events from the library and forwards each one into the shared app. Clicks
 * are first checked for stale queued events, then turned into a TAFlicClickMessage and passed
 * directly to App.HandleFlicClickEvents after making sure Xamarin.Forms is initialized. Every
 * other event is converted with FlicButtonHelpers and broadcast through MessagingCenter under its
 * own string key, which subscribers must match exactly.
 */
using System;
using Android.Runtime;
using IO.Flic.Flic2libandroid;
using TelraNia.Models.Flic;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace TelraNia.Droid.DependencyServices
{
    public class TAFlicButtonListener : Flic2ButtonListener
    {
        public override void OnButtonSingleOrDoubleClickOrHold(
            Flic2Button button,
            bool wasQueued,
            bool lastQueued,
            long timestamp,
            bool isSingleClick,
            bool isDoubleClick,
            bool isHold)
        {
            // The base handler runs before filtering, so it sees every event, including stale ones
            // dropped below.
            base.OnButtonSingleOrDoubleClickOrHold(button, wasQueued,
                lastQueued, timestamp, isSingleClick, isDoubleClick, isHold);

            // Ignore old events that have been delayed by Android due to Bluetooth connection.
            if (wasQueued && button.ReadyTimestamp - timestamp > 15000)
            {
                // do nothing
                return;
            }

            Console.WriteLine($"BUTTON PRESSED!!!!! {button} isSingleClick: {isSingleClick}, isDoubleClick: {isDoubleClick}, isHold: {isHold}");

            var tAFlicButton = FlicButtonHelpers.ConvertToTAFlicButton(button);

            var message = new TAFlicClickMessage()
            {
                Button = tAFlicButton,
                IsDoubleClick = isDoubleClick,
                IsHold = isHold,
                IsSingleClick = isSingleClick
            };

            // If Forms has not been initialized in this process, it is initialized here with the
            // application context and no saved-state bundle before App code runs.
            if (!Forms.IsInitialized)
            {
                Console.WriteLine("AutoStart Forms not initialized, init");
                Xamarin.Forms.Forms.Init(Android.App.Application.Context, null);
            }

            App.HandleFlicClickEvents(message);
        }

        public override void OnBatteryLevelUpdated(Flic2Button button, IO.Flic.Flic2libandroid.BatteryLevel level)
        {
            base.OnBatteryLevelUpdated(button, level);

            // The library battery reading is copied into the app model, with its millisecond
            // timestamp stored as TimestampUtc, and sent alongside the converted button.
            MessagingCenter.Send(new TAFlicBatteryLevelUpdatedCallbackMessage()
            {
                Button = FlicButtonHelpers.ConvertToTAFlicButton(button),
                BatteryLevel = new Models.Flic.BatteryLevel()
                {
                    EstimatedPercentage = level.EstimatedPercentage,
                    Voltage = level.Voltage,
                    TimestampUtc = level.TimestampUtcMs
                }
            }, "FlicBatteryUpdated");
        }

        public override void OnNameUpdated(Flic2Button button, string newName)
        {
            base.OnNameUpdated(button, newName);

            // Name, unpair, connect, disconnect and ready events all send the same status message
            // type carrying only a fresh snapshot of the button; the key alone tells subscribers
            // which event occurred.
            MessagingCenter.Send(new TAFlicButtonStatusMessage()
            {
                Button = FlicButtonHelpers.ConvertToTAFlicButton(button)
            }, "FlicButtonNameUpdated");
        }

        public override void OnUnpaired(Flic2Button button)
        {
            base.OnUnpaired(button);

            MessagingCenter.Send(new TAFlicButtonStatusMessage()
            {
                Button = FlicButtonHelpers.ConvertToTAFlicButton(button)
            }, "FlicButtonUnpaired");
        }

        public override void OnConnect(Flic2Button button)
        {
            base.OnConnect(button);

            MessagingCenter.Send(new TAFlicButtonStatusMessage()
            {
                Button = FlicButtonHelpers.ConvertToTAFlicButton(button)
            }, "FlicButtonConnect");
        }

        public override void OnDisconnect(Flic2Button button)
        {
            base.OnDisconnect(button);

            MessagingCenter.Send(new TAFlicButtonStatusMessage()
            {
                Button = FlicButtonHelpers.ConvertToTAFlicButton(button)
            }, "FlicButtonDisconnect");
        }

        public override void OnFailure(Flic2Button button, int errorCode, int subCode)
        {
            base.OnFailure(button, errorCode, subCode);

            // Error and sub codes are passed through unchanged; subscribers must register for
            // exactly the key string sent here.
            MessagingCenter.Send(new TAFlicErrorMessage()
            {
                Button = FlicButtonHelpers.ConvertToTAFlicButton(button),
                ErrorCode = errorCode,
                SubCode = subCode
            }, "FlicButtonFailiure");
        }

        public override void OnReady(Flic2Button button, long timestamp)
        {
            base.OnReady(button, timestamp);

            MessagingCenter.Send(new TAFlicButtonStatusMessage()
            {
                Button = FlicButtonHelpers.ConvertToTAFlicButton(button)
            }, "FlicButtonReady");
        }
    }
}
