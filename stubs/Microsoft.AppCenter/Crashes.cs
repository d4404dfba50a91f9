// Stand-in for Microsoft.AppCenter.Crashes: tracked errors are kept in memory and written to the
// console (nothing is sent).
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Crashes
{
    public enum UserConfirmation
    {
        DontSend,
        Send,
        AlwaysSend
    }

    public class Crashes
    {
        static readonly List<Exception> Tracked = new List<Exception>();

        /// <summary>The errors tracked so far.</summary>
        public static IReadOnlyList<Exception> TrackedErrors
        {
            get { lock (Tracked) return Tracked.ToList(); }
        }

        public static void TrackError(Exception exception, IDictionary<string, string> properties = null)
        {
            lock (Tracked)
                Tracked.Add(exception);
            Console.WriteLine($"[AppCenter] error tracked: {exception}");
        }

        public static void NotifyUserConfirmation(UserConfirmation userConfirmation)
        {
        }
    }
}
