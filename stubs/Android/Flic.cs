// Stand-in for the Flic 2 library for Android (IO.Flic.Flic2libandroid): the manager of the paired buttons, the
// scan for a new button and the button events. There is no Bluetooth radio here: the buttons that are near the
// phone are the ones a test or the host brings near (Flic2Manager.BringNear), and a press is made with
// Flic2Button.Press; the manager then reports to the listeners as the library does.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.OS;

namespace IO.Flic.Flic2libandroid
{
    public class BatteryLevel : Java.Lang.Object
    {
        public BatteryLevel(int estimatedPercentage, float voltage, long timestampUtcMs)
        {
            EstimatedPercentage = estimatedPercentage;
            Voltage = voltage;
            TimestampUtcMs = timestampUtcMs;
        }

        public int EstimatedPercentage { get; }

        public float Voltage { get; }

        public long TimestampUtcMs { get; }
    }

    public abstract class Flic2ButtonListener : Java.Lang.Object
    {
        public virtual void OnButtonSingleOrDoubleClickOrHold(Flic2Button button, bool wasQueued, bool lastQueued, long timestamp, bool isSingleClick, bool isDoubleClick, bool isHold)
        {
        }

        public virtual void OnBatteryLevelUpdated(Flic2Button button, BatteryLevel level)
        {
        }

        public virtual void OnNameUpdated(Flic2Button button, string newName)
        {
        }

        public virtual void OnUnpaired(Flic2Button button)
        {
        }

        public virtual void OnConnect(Flic2Button button)
        {
        }

        public virtual void OnDisconnect(Flic2Button button)
        {
        }

        public virtual void OnFailure(Flic2Button button, int errorCode, int subCode)
        {
        }

        public virtual void OnReady(Flic2Button button, long timestamp)
        {
        }
    }

    public interface IFlic2ScanCallback
    {
        void OnDiscoveredAlreadyPairedButton(Flic2Button button);
        void OnDiscovered(string bdAddr);
        void OnConnected();
        void OnComplete(int result, int subCode, Flic2Button button);
    }

    public class Flic2Button : Java.Lang.Object
    {
        public const int ConnectionStateDisconnected = 0;
        public const int ConnectionStateConnecting = 1;
        public const int ConnectionStateConnectedStarting = 2;
        public const int ConnectionStateConnectedReady = 3;

        readonly List<Flic2ButtonListener> _listeners = new List<Flic2ButtonListener>();
        string _name;

        internal Flic2Button(string bdAddr, string uuid, string name)
        {
            BdAddr = bdAddr;
            Uuid = uuid;
            _name = name;
        }

        public string BdAddr { get; }

        public string Uuid { get; }

        public string Name
        {
            get => _name;
            set
            {
                _name = value;
                foreach (var listener in Listeners)
                    listener.OnNameUpdated(this, value);
            }
        }

        public int ConnectionState { get; private set; }

        public int FirmwareVersion { get; internal set; } = 9;

        public int PressCount { get; private set; }

        public bool IsUnpaired { get; internal set; }

        public long ReadyTimestamp { get; private set; }

        public BatteryLevel LastKnownBatteryLevel { get; private set; }

        internal bool IsNear { get; set; } = true;

        IReadOnlyList<Flic2ButtonListener> Listeners { get { lock (_listeners) return _listeners.ToList(); } }

        public void AddListener(Flic2ButtonListener listener)
        {
            lock (_listeners)
                _listeners.Add(listener);
        }

        public void RemoveListener(Flic2ButtonListener listener)
        {
            lock (_listeners)
                _listeners.Remove(listener);
        }

        /// <summary>Connects when the button is near: OnConnect, then OnReady.</summary>
        public void Connect()
        {
            if (IsUnpaired || !IsNear || ConnectionState == ConnectionStateConnectedReady)
                return;
            ConnectionState = ConnectionStateConnectedStarting;
            foreach (var listener in Listeners)
                listener.OnConnect(this);
            ConnectionState = ConnectionStateConnectedReady;
            ReadyTimestamp = Java.Lang.JavaSystem.CurrentTimeMillis();
            foreach (var listener in Listeners)
                listener.OnReady(this, ReadyTimestamp);
        }

        public void DisconnectOrAbortPendingConnection()
        {
            if (ConnectionState == ConnectionStateDisconnected)
                return;
            ConnectionState = ConnectionStateDisconnected;
            foreach (var listener in Listeners)
                listener.OnDisconnect(this);
        }

        /// <summary>The user presses the button (a single click, a double click or a hold). A connected button reports
        /// it to its listeners at once; a press made while it was not connected comes later, queued, with the time it
        /// was made.</summary>
        public void Press(bool isSingleClick, bool isDoubleClick, bool isHold, long? timestamp = null)
        {
            PressCount += isDoubleClick ? 2 : 1;
            var at = timestamp ?? Java.Lang.JavaSystem.CurrentTimeMillis();
            var wasQueued = timestamp.HasValue;
            foreach (var listener in Listeners)
                listener.OnButtonSingleOrDoubleClickOrHold(this, wasQueued, wasQueued, at, isSingleClick, isDoubleClick, isHold);
        }

        /// <summary>The button reports its battery.</summary>
        public void ReportBattery(int estimatedPercentage, float voltage)
        {
            LastKnownBatteryLevel = new BatteryLevel(estimatedPercentage, voltage, DateTimeOffset.UtcNow.ToUnixTimeMilliseconds());
            foreach (var listener in Listeners)
                listener.OnBatteryLevelUpdated(this, LastKnownBatteryLevel);
        }

        internal void Unpaired()
        {
            IsUnpaired = true;
            DisconnectOrAbortPendingConnection();
            foreach (var listener in Listeners)
                listener.OnUnpaired(this);
        }

        public override string ToString() => "Flic2Button " + BdAddr;
    }

    public class Flic2Manager : Java.Lang.Object
    {
        public const int ResultSuccess = 0;
        public const int ResultFailedNoNewButtonsFound = 2;
        static readonly object Gate = new object();
        static readonly List<Flic2Button> Near = new List<Flic2Button>();
        static Flic2Manager _instance;
        readonly List<Flic2Button> _paired = new List<Flic2Button>();

        Flic2Manager()
        {
        }

        public static Flic2Manager Instance
        {
            get
            {
                lock (Gate)
                    return _instance ?? throw new InvalidOperationException("Flic2Manager.Init has not been called");
            }
        }

        public static Flic2Manager Init(Context context, Handler handler)
        {
            lock (Gate)
                return _instance ??= new Flic2Manager();
        }

        /// <summary>A Flic 2 button comes within the phone's reach (in pairing mode when it is not paired).</summary>
        public static Flic2Button BringNear(string bdAddr, string uuid = null, string name = "")
        {
            lock (Gate)
            {
                var button = Near.FirstOrDefault(b => b.BdAddr == bdAddr) ?? _instance?._paired.FirstOrDefault(b => b.BdAddr == bdAddr);
                if (button == null)
                {
                    button = new Flic2Button(bdAddr, uuid ?? Guid.NewGuid().ToString("N"), name);
                    Near.Add(button);
                }

                button.IsNear = true;
                return button;
            }
        }

        /// <summary>The paired buttons.</summary>
        public IList<Flic2Button> Buttons
        {
            get
            {
                lock (Gate)
                    return _paired.ToList();
            }
        }

        public Flic2Button GetButtonByBdAddr(string bdAddr)
        {
            lock (Gate)
                return _paired.FirstOrDefault(b => b.BdAddr == bdAddr);
        }

        public bool IsScanning { get; private set; }

        /// <summary>Scans for a button near the phone: a paired one is reported as already paired; a new one is
        /// discovered, connected and paired, and the scan completes with it (or with no button found).</summary>
        public void StartScan(IFlic2ScanCallback callback)
        {
            IsScanning = true;
            List<Flic2Button> near;
            lock (Gate)
                near = Near.Where(b => b.IsNear).ToList();
            foreach (var button in near.Where(b => _paired.Contains(b)))
                callback.OnDiscoveredAlreadyPairedButton(button);
            var found = near.FirstOrDefault(b => !_paired.Contains(b));
            if (found == null)
            {
                IsScanning = false;
                callback.OnComplete(ResultFailedNoNewButtonsFound, 0, null);
                return;
            }

            callback.OnDiscovered(found.BdAddr);
            callback.OnConnected();
            lock (Gate)
            {
                found.IsUnpaired = false;
                _paired.Add(found);
            }

            IsScanning = false;
            callback.OnComplete(ResultSuccess, 0, found);
        }

        public void StopScan() => IsScanning = false;

        public void ForgetButton(Flic2Button button)
        {
            if (button == null)
                return;
            lock (Gate)
                _paired.Remove(button);
            button.Unpaired();
            // The forgotten button leaves pairing mode; BringNear puts it back.
            button.IsNear = false;
        }
    }
}
