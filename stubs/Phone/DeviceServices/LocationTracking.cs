// Stands in for the Android part's MainActivity "ServiceStarted"/"ServiceStopped" subscriptions and its foreground
// AndroidLocationService: "ServiceStarted" runs the app's shared tracking loop (TelraNia.Services.Location) in the
// background, "ServiceStopped" cancels it.
using System.Threading;
using System.Threading.Tasks;
using TelraNia;
using Xamarin.Forms;

namespace Phone
{
    public class PhoneLocationTracking
    {
        CancellationTokenSource _cts;

        internal PhoneLocationTracking()
        {
            MessagingCenter.Subscribe<StartServiceMessage>(this, "ServiceStarted", _ => Start());
            MessagingCenter.Subscribe<StopServiceMessage>(this, "ServiceStopped", _ => _cts?.Cancel());
        }

        // The running loop, until it has ended.
        public Task Loop { get; private set; } = Task.CompletedTask;

        void Start()
        {
            var cts = _cts = new CancellationTokenSource();
            var location = new TelraNia.Services.Location();
            location.setRunningStateLocationService(true);
            Loop = Task.Run(() => location.Run(cts.Token));
        }
    }
}
