// Stand-in for the shared part of the OneSignal SDK (Com.OneSignal, Com.OneSignal.Abstractions):
// there is no push service here, so nothing is sent; the external user id is kept where a test or the
// host can read it.
using System.Collections.Generic;
using Com.OneSignal.Abstractions;

namespace Com.OneSignal
{
    public static class OneSignal
    {
        public static IOneSignal Current { get; } = new Recorder();

        /// <summary>The external user id the app set last, null before.</summary>
        public static string ExternalUserId { get; private set; }

        /// <summary>The initialisation's settings; with no push service here they change nothing.</summary>
        public sealed class Builder
        {
            public Builder InFocusDisplaying(OSInFocusDisplayOption display) => this;

            public Builder Settings(Dictionary<string, bool> settings) => this;

            public Builder UnsubscribeWhenNotificationsAreDisabled(bool set) => this;

            public void EndInit()
            {
            }
        }

        sealed class Recorder : IOneSignal
        {
            public Builder StartInit(string appId) => new Builder();

            public void SetLocationShared(bool shared)
            {
            }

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
