// Stands in for the phone's launcher: sets up the phone (stubs/Phone), launches the Android part's MainActivity through
// stubs/Android (it loads and starts the app's own App), shows the app's first page, then keeps the main thread
// running and prints each page that the screen shows.
// The app talks to the backend stand-in (stubs/Server), started here on 127.0.0.1 unless TELRANIA_API_URL already
// names a server; its pushes for this phone reach the app (Fcm). Runs until Ctrl+C, or for the number of seconds
// given as the first argument.
using System;
using System.Threading;
using Phone;
using TelraNia;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using var server = string.IsNullOrEmpty(Environment.GetEnvironmentVariable("TELRANIA_API_URL")) ? Server.StandIn.Start() : null;
            if (server != null)
            {
                server.PointAppHere();
                Fcm.Join(server);
                Console.WriteLine("Server: " + server.Address);
            }

            Handset.Start();
            Handset.Screen.PageShown += (line, page) => Console.WriteLine(line);
            Handset.MainThread.UnhandledException += e => Console.Error.WriteLine("Unhandled on the main thread: " + e);

            var activity = (Xamarin.Forms.Platform.Android.FormsAppCompatActivity)Handset.MainThread.Invoke(() =>
                Android.StandIn.AndroidSystem.LaunchMainActivity(typeof(TelraNia.Droid.MainActivity).Assembly));
            Handset.Show(activity.LoadedApplication);

            using var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            if (args.Length > 0 && int.TryParse(args[0], out var seconds))
                stop.Wait(TimeSpan.FromSeconds(seconds));
            else
                stop.Wait();

            // Leaving the app finishes its activity, which sends the app to sleep, as the phone does.
            Handset.MainThread.Invoke(activity.Finish);
            return 0;
        }
    }
}
