// Stands in for the Android part's FlicServiceDroid with its Flic 2 scan callback and button listener: the phone's
// paired Flic buttons. A test or the host brings a button near (Pair) and presses it (Click); the app hears of it
// through its own messages ("FlicScanCompleted", "FlicButtonReady", ...) and App.HandleFlicClickEvents.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TelraNia;
using TelraNia.Interfaces;
using TelraNia.Models.Flic;
using Xamarin.Forms;

namespace Phone
{
    public class PhoneFlicService : IFlicService
    {
        const string DefaultButtonName = "New Flic button";
        readonly List<TAFlicButton> _buttons = new List<TAFlicButton>();

        public bool IsScanning { get; private set; }

        public void ScanForButtons() => IsScanning = true;

        public void StopScan() => IsScanning = false;

        public IEnumerable<TAFlicButton> GetButtons()
        {
            lock (_buttons)
                return _buttons.Select(Copy).ToList();
        }

        public TAFlicButton GetButton(string buttonAddress)
        {
            lock (_buttons)
            {
                var button = Find(buttonAddress);
                return button == null ? null : Copy(button);
            }
        }

        public void DisconnectButton(string buttonAddress)
        {
            TAFlicButton button;
            lock (_buttons)
            {
                button = Find(buttonAddress);
                _buttons.Remove(button);
            }

            if (button != null)
            {
                button.IsUnpaired = true;
                Send(new TAFlicButtonStatusMessage { Button = Copy(button) }, "FlicButtonUnpaired");
            }
        }

        public TAFlicButton SetName(string buttonAddress, string newName)
        {
            TAFlicButton button;
            lock (_buttons)
            {
                button = Find(buttonAddress);
                if (button == null)
                    return null;
                button.Name = newName;
            }

            Send(new TAFlicButtonStatusMessage { Button = Copy(button) }, "FlicButtonNameUpdated");
            return Copy(button);
        }

        // A button is pressed to pair while the app scans: it is paired, connected and reported as the scan's result.
        // Returns false (nothing paired) when the app is not scanning.
        public bool Pair(string address, string name = null, string uuid = null)
        {
            if (!IsScanning)
                return false;
            IsScanning = false;
            var button = new TAFlicButton
            {
                Address = address,
                Name = string.IsNullOrEmpty(name) ? DefaultButtonName : name,
                Uuid = uuid ?? Guid.NewGuid().ToString("N")
            };
            lock (_buttons)
                _buttons.Add(button);
            Send(new TAFlicScanCallbackDiscoveredMessage { ButtonAddress = address }, "FlicScanDiscovered");
            Send(new TAFlicScanCallbackMessage { Message = "Connected" }, "FlicScanConnected");
            Send(new TAFlicScanCallbackCompleteMessage { Button = Copy(button), ResultCode = 0, SubCode = 0 }, "FlicScanCompleted");
            Send(new TAFlicButtonStatusMessage { Button = Copy(button) }, "FlicButtonConnect");
            Send(new TAFlicButtonStatusMessage { Button = Copy(button) }, "FlicButtonReady");
            return true;
        }

        // A paired button is pressed: the app handles the click as the button listener hands it over.
        public Task Click(string address, bool isSingleClick = true, bool isDoubleClick = false, bool isHold = false)
        {
            TAFlicButton button;
            lock (_buttons)
            {
                button = Find(address) ?? throw new ArgumentException("No paired button " + address, nameof(address));
                button.PressCount++;
            }

            var message = new TAFlicClickMessage
            {
                Button = Copy(button),
                IsSingleClick = isSingleClick,
                IsDoubleClick = isDoubleClick,
                IsHold = isHold
            };
            var handled = new TaskCompletionSource<bool>();
            Device.BeginInvokeOnMainThread(async () =>
            {
                try
                {
                    await App.HandleFlicClickEvents(message);
                    handled.SetResult(true);
                }
                catch (Exception e)
                {
                    handled.SetException(e);
                }
            });
            return handled.Task;
        }

        // A paired button reports its battery.
        public void ReportBattery(string address, int estimatedPercentage, double voltage)
        {
            TAFlicButton button;
            lock (_buttons)
                button = Find(address);
            if (button == null)
                return;
            var level = new BatteryLevel
            {
                EstimatedPercentage = estimatedPercentage,
                Voltage = voltage,
                TimestampUtc = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()
            };
            button.LastKnownBatteryLevel = level;
            Send(new TAFlicBatteryLevelUpdatedCallbackMessage { Button = Copy(button), BatteryLevel = level }, "FlicBatteryUpdated");
        }

        TAFlicButton Find(string address) => _buttons.FirstOrDefault(b => b.Address == address);

        static TAFlicButton Copy(TAFlicButton button) => new TAFlicButton
        {
            Name = button.Name,
            Address = button.Address,
            ConnectionState = button.ConnectionState,
            FirmwareVersion = button.FirmwareVersion,
            PressCount = button.PressCount,
            Uuid = button.Uuid,
            IsUnpaired = button.IsUnpaired,
            LastKnownBatteryLevel = button.LastKnownBatteryLevel
        };

        // The listener's messages reach the app on its main thread.
        static void Send<TMessage>(TMessage message, string key) where TMessage : class =>
            Device.BeginInvokeOnMainThread(() => MessagingCenter.Send(message, key));
    }
}
