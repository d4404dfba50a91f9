// Stand-in for Microsoft.AppCenter.Analytics: tracked events are kept in memory (nothing is sent).
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter.Analytics
{
    public class Analytics
    {
        static readonly List<KeyValuePair<string, IDictionary<string, string>>> Tracked = new List<KeyValuePair<string, IDictionary<string, string>>>();

        /// <summary>The events tracked so far: name and properties (null when none).</summary>
        public static IReadOnlyList<KeyValuePair<string, IDictionary<string, string>>> TrackedEvents
        {
            get { lock (Tracked) return Tracked.ToList(); }
        }

        public static void TrackEvent(string name, IDictionary<string, string> properties = null)
        {
            lock (Tracked)
                Tracked.Add(new KeyValuePair<string, IDictionary<string, string>>(
                    name, properties == null ? null : new Dictionary<string, string>(properties)));
            AppCenter.Log(LogLevel.Debug, $"event {name}");
        }
    }
}
