/*
 * Registered as a Xamarin.Forms dependency, so shared code reaches the Flic 2 SDK through
 * IFlicService without touching Android types. The class keeps no fields: every method goes
 * through the process-wide Flic2Manager.Instance. GetButtons, GetButton and SetName each copy the
 * same button fields and optional battery reading into a new TAFlicButton, so a field added to the
 * model must be copied in all three places. GetButtons also has a side effect, since its result
 * decides whether a ToggleFlicService message starts or stops the background service.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using Newtonsoft.Json;
using IO.Flic.Flic2libandroid;
using TelraNia.Droid.Services;
using TelraNia.Interfaces;
using TelraNia.Models;
using TelraNia.Models.Flic;
using Xamarin.Forms;
using TelraNia.Extensions;

[assembly: Dependency(typeof(TelraNia.Droid.DependencyServices.FlicServiceDroid))]
namespace TelraNia.Droid.DependencyServices
{
    /// <summary>
    /// Maps Flic 2 SDK buttons to shared TAFlicButton models and routes scan and forget requests to
    /// the Flic2Manager singleton.
    /// </summary>
    public class FlicServiceDroid : IFlicService
    {
        public void ScanForButtons()
        {
            try
            {
                // Each scan call gets a new callback instance, so results from this scan are
                // delivered to that instance only.
                TAFlicScanCallback scan = new TAFlicScanCallback();
                // Requires Flic2Manager.Init, done in FlicService; before that Instance can fail,
                // and the error is only reported.
                Flic2Manager.Instance.StartScan(scan);
            }
            catch (Exception ex)
            {
                // The error is reported to App Center and swallowed, so the caller gets no sign
                // that the scan never started.
                Crashes.TrackError(ex);
            }
        }

        public void StopScan()
        {
            try
            {
                Flic2Manager.Instance.StopScan();
            }
            catch (Exception e)
            {
                // As with ScanForButtons, a failure is only reported, and the caller cannot tell
                // whether a scan is still running.
                Crashes.TrackError(e);
            }
        }

        public IEnumerable<TAFlicButton> GetButtons()
        {
            List<TAFlicButton> result = new List<TAFlicButton>();
            // flicButtons is iterated before the null check further down, so a null list would
            // throw first.
            var flicButtons = Flic2Manager.Instance.Buttons;
            foreach (var flicButton in flicButtons)
            {
                // Name is Unicode-normalized here (form C when no form is given), while GetButton
                // copies the raw name, so the two can differ in code points for the same button.
                var taFlicButton = new TAFlicButton()
                {
                    Name = flicButton.Name.Normalize(),
                    Address = flicButton.BdAddr,
                    ConnectionState = flicButton.ConnectionState,
                    FirmwareVersion = flicButton.FirmwareVersion,
                    PressCount = flicButton.PressCount,
                    Uuid = flicButton.Uuid,
                };

                // The model's battery level stays null when the SDK has no reading; otherwise
                // Voltage is cast to double and the millisecond UTC timestamp is copied unchanged.
                if (flicButton.LastKnownBatteryLevel != null)
                {
                    taFlicButton.LastKnownBatteryLevel = new Models.Flic.BatteryLevel
                    {
                        EstimatedPercentage = flicButton.LastKnownBatteryLevel.EstimatedPercentage,
                        Voltage = (double)flicButton.LastKnownBatteryLevel.Voltage,
                        TimestampUtc = flicButton.LastKnownBatteryLevel.TimestampUtcMs
                    };
                }

                result.Add(taFlicButton);
            }

            // Listing buttons also starts or stops the background service, depending on whether
            // any paired button remains.
            if (flicButtons != null && flicButtons.Count > 0)
            {
                // The message goes out on every call, even when the button count has not changed,
                // so the same start or stop request can arrive many times in a row.
                MessagingCenter.Send<ToggleFlicServiceOnOffMessage>(new ToggleFlicServiceOnOffMessage { Start = true }, "ToggleFlicService");
            } else
            {
                MessagingCenter.Send<ToggleFlicServiceOnOffMessage>(new ToggleFlicServiceOnOffMessage { Start = false }, "ToggleFlicService");
            }

            // The returned list holds new model objects, so it is a snapshot that later SDK
            // changes do not alter.
            return result;
        }

        /// <summary>
        /// Nothing checks for null if the address is unknown; what ForgetButton does with that is
        /// up to the SDK.
        /// </summary>
        public void DisconnectButton(string buttonAddress)
        {
            Flic2Button button = Flic2Manager.Instance.GetButtonByBdAddr(buttonAddress);
            Flic2Manager.Instance.ForgetButton(button);
        }

        public TAFlicButton GetButton(string buttonAddress)
        {
            Flic2Button button = Flic2Manager.Instance.GetButtonByBdAddr(buttonAddress);

            // An unknown address gives null instead of an exception, so callers must check the
            // result.
            if (button != null)
            {
                var taFlicButton = new TAFlicButton
                {
                    Name = button.Name,
                    Address = button.BdAddr,
                    ConnectionState = button.ConnectionState,
                    FirmwareVersion = button.FirmwareVersion,
                    PressCount = button.PressCount,
                    Uuid = button.Uuid,
                };

                // Same battery mapping as in GetButtons: no reading leaves the model's battery
                // level null.
                if (button.LastKnownBatteryLevel != null)
                {
                    taFlicButton.LastKnownBatteryLevel = new Models.Flic.BatteryLevel
                    {
                        EstimatedPercentage = button.LastKnownBatteryLevel.EstimatedPercentage,
                        Voltage = (double)button.LastKnownBatteryLevel.Voltage,
                        TimestampUtc = button.LastKnownBatteryLevel.TimestampUtcMs
                    };
                }

                return taFlicButton;
            }
            return null;
        }

        public TAFlicButton SetName(string buttonAddress, string newName)
        {
            Flic2Button button = Flic2Manager.Instance.GetButtonByBdAddr(buttonAddress);

            if (button != null)
            {
                // The rename happens in the SDK; the returned model echoes newName instead of
                // reading it back.
                button.Name = newName;

                var taFlicButton = new TAFlicButton
                {
                    Name = newName,
                    Address = button.BdAddr,
                    ConnectionState = button.ConnectionState,
                    FirmwareVersion = button.FirmwareVersion,
                    PressCount = button.PressCount,
                    Uuid = button.Uuid,
                };

                if (button.LastKnownBatteryLevel != null)
                {
                    taFlicButton.LastKnownBatteryLevel = new Models.Flic.BatteryLevel
                    {
                        EstimatedPercentage = button.LastKnownBatteryLevel.EstimatedPercentage,
                        Voltage = (double)button.LastKnownBatteryLevel.Voltage,
                        TimestampUtc = button.LastKnownBatteryLevel.TimestampUtcMs
                    };
                }

                return taFlicButton;
            }
            // An unknown address renames nothing and yields null, so a null result means the name
            // was not changed.
            return null;
        }

    }
}
