// Stand-in for the shared part of the OneSignal SDK (Com.OneSignal, Com.OneSignal.Abstractions):
// there is no push service here, so nothing is sent; the set-up and the calls are kept where a
// test or the host can read them.
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public static class OneSignal
    {
        public static IOneSignal Current { get; } = new Recorder();

        /// <summary>The app id of the last initialisation that was ended (EndInit), null before.</summary>
        public static string AppId { get; private set; }
        public static OSInFocusDisplayOption InFocusDisplayOption { get; private set; }
        public static IReadOnlyDictionary<string, bool> Settings { get; private set; } = new Dictionary<string, bool>();
        public static bool UnsubscribeWhenNotificationsAreDisabled { get; private set; }
        public static bool? LocationShared { get; private set; }
        public static string ExternalUserId { get; private set; }

        public sealed class Builder
        {
            readonly string _appId;
            OSInFocusDisplayOption _inFocus;
            Dictionary<string, bool> _settings = new Dictionary<string, bool>();
            bool _unsubscribe;

            internal Builder(string appId)
            {
                _appId = appId;
            }

            public Builder InFocusDisplaying(OSInFocusDisplayOption display)
            {
                _inFocus = display;
                return this;
            }

            public Builder Settings(Dictionary<string, bool> settings)
            {
                _settings = new Dictionary<string, bool>(settings);
                return this;
            }

            public Builder UnsubscribeWhenNotificationsAreDisabled(bool set)
            {
                _unsubscribe = set;
                return this;
            }

            public void EndInit()
            {
                AppId = _appId;
                InFocusDisplayOption = _inFocus;
                OneSignal.Settings = _settings;
                OneSignal.UnsubscribeWhenNotificationsAreDisabled = _unsubscribe;
            }
        }

        sealed class Recorder : IOneSignal
        {
            public Builder StartInit(string appId) => new Builder(appId);

            public void SetLocationShared(bool shared) => LocationShared = shared;

            public void SetExternalUserId(string externalId) => ExternalUserId = externalId;
        }
    }
}

namespace Com.OneSignal.Abstractions
{
    public interface IOneSignal
    {
        OneSignal.Builder StartInit(string appId);
        void SetLocationShared(bool shared);
        void SetExternalUserId(string externalId);
    }

    public enum OSInFocusDisplayOption
    {
        None
    }
}
