// Stand-in for Plugin.Fingerprint's CrossFingerprint.Current. The phone has no biometric sensor
// and no device lock set up: authentication is not available, and an authentication asked for
// anyway is not granted, unless a test or the host sets a sensor up (SensorAvailable); then each
// authentication takes the next finger from Fingers (true = recognised; none given = not granted), answering after
// the caller has gone on.
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint.Abstractions;

namespace Plugin.Fingerprint
{
    public static class CrossFingerprint
    {
        public static IFingerprint Current { get; } = new NoSensor();

        public static bool SensorAvailable { get; set; }

        public static ConcurrentQueue<bool> Fingers { get; } = new ConcurrentQueue<bool>();

        sealed class NoSensor : IFingerprint
        {
            public Task<bool> IsAvailableAsync(bool allowAlternativeAuthentication = false) => Task.FromResult(SensorAvailable);

            // The prompt answers once the caller has gone on (on the caller's thread), as a prompt on the screen does.
            public async Task<FingerprintAuthenticationResult> AuthenticateAsync(AuthenticationRequestConfiguration authRequestConfig, CancellationToken cancellationToken = default)
            {
                await Task.Yield();
                return new FingerprintAuthenticationResult(SensorAvailable && Fingers.TryDequeue(out var finger) && finger);
            }
        }
    }
}
