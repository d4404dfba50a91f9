/*
 * Foreground service that keeps location tracking alive. The first start command takes a partial
 * wake lock, shows the tracking notification and runs Location.Run on a background task until its
 * token is cancelled. Later start commands, while that task still runs, only post the notification
 * again. OnDestroy cancels the token, marks the location service as stopped and releases the wake
 * lock.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Microsoft.AppCenter.Crashes;
using System;
using System.Threading;
using System.Threading.Tasks;
using TelraNia.Services;
using Xamarin.Forms;
using TelraNia.Droid.Helpers;
using Microsoft.AppCenter.Analytics;
using System.Collections.Generic;

namespace TelraNia.Droid.Services
{
    [Service()]
    public class AndroidLocationService : Service
    {
        PowerManager.WakeLock _wakeLock;

        Location _locShared;
        CancellationTokenSource _cts;
        Task _loop;

        const int ServiceRunningNotificationId = 10000;
        /// <summary>
        /// Binding is not supported, so the service only works when started.
        /// </summary>
        public override Android.OS.IBinder OnBind(Android.Content.Intent intent)
        {
            return null;
        }
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            if(!Forms.IsInitialized)
            {
                Forms.Init(this.ApplicationContext, null);
            }

            // A start command while the loop runs keeps that loop and its wake lock: the loop reads
            // the tracking's end time and id afresh every round, so it serves a new tracking too.
            // Cancelling it would tell the server that the current tracking stopped.
            if (_loop != null && !_loop.IsCompleted)
            {
                // Posts the notification again under the same id, which replaces the one already
                // shown.
                StartForeground(ServiceRunningNotificationId, DependencyService.Get<ILocationNotification>().ReturnNotification());
                return StartCommandResult.Sticky;
            }

            _cts = new CancellationTokenSource();
            PowerManager pm = (PowerManager)GetSystemService(PowerService);
            // A loop that ended on its own leaves its wake lock held, so that lock is released first.
            if (_wakeLock != null && _wakeLock.IsHeld)
            {
                _wakeLock.Release();
            }
            // A partial wake lock keeps the CPU running with the screen off, so the loop continues
            // while the device sleeps.
            _wakeLock = pm.NewWakeLock(WakeLockFlags.Partial, nameof(AndroidLocationService));
            _wakeLock.Acquire();

            var notification = DependencyService.Get<ILocationNotification>().ReturnNotification();

            StartForeground(ServiceRunningNotificationId, notification);
            // Passing the token to Task.Run means a cancel that arrives before the task starts
            // skips the whole body, including the finally block.
            _loop = Task.Run(() =>
            {
                try
                {
                    _locShared = new Location();
                    _locShared.setRunningStateLocationService(true);
                    // Wait blocks this pool thread until Run ends, either by finishing or through
                    // the token.
                    _locShared.Run(_cts.Token).Wait();
                }
                catch (Android.OS.OperationCanceledException)
                {
                }
                finally
                {
                    // The running flag is cleared and the stop is logged only when the token was
                    // cancelled. A loop that ends on its own leaves the flag set.
                    if (_cts.IsCancellationRequested)
                    {
                        Analytics.TrackEvent("Tracking LocationService", new Dictionary<string, string>{{ "Stopped", "CancellationRequested" } });
                        _locShared.setRunningStateLocationService(false);
                    }
                }
            }, _cts.Token);

            return StartCommandResult.Sticky;
        }

        public override void OnDestroy()
        {
            try
            {
                if (_cts != null)
                {
                    // If the token is already cancelled, this throws. The rest of OnDestroy,
                    // base.OnDestroy included, is then skipped, and the exception goes to Crashes.
                    _cts.Token.ThrowIfCancellationRequested();

                    _cts.Cancel();
                }
                _locShared.setRunningStateLocationService(false);
                if (_wakeLock != null)

                {
                    // Clearing the field after release makes the next start create a fresh lock.
                    _wakeLock.Release();
                    _wakeLock = null;
                }
                base.OnDestroy();
            }
            catch (Exception e)
            {
                Crashes.TrackError(e);
                System.Console.WriteLine(e);
            }
        }
    }
}
