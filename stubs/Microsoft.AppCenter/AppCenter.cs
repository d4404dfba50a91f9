// Stand-in for Microsoft.AppCenter's AppCenter, LogLevel and CustomProperties. Nothing is sent:
// the start, the user id and the custom properties are kept in memory where a test or the host
// can read them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.AppCenter
{
    public enum LogLevel
    {
        Verbose,
        Debug,
        Info,
        Warn,
        Error,
        Assert,
        None
    }

    public static class AppCenter
    {
        public static LogLevel LogLevel { get; set; } = LogLevel.Assert;

        /// <summary>The app secret of the last Start, null before it.</summary>
        public static string AppSecret { get; private set; }

        /// <summary>The services started (Analytics, Crashes).</summary>
        public static IReadOnlyList<Type> StartedServices { get; private set; } = Array.Empty<Type>();

        public static string UserId { get; private set; }

        /// <summary>The custom properties set so far, the last value of each key.</summary>
        public static IReadOnlyDictionary<string, object> Properties
        {
            get { lock (PropertiesSet) return new Dictionary<string, object>(PropertiesSet); }
        }

        static readonly Dictionary<string, object> PropertiesSet = new Dictionary<string, object>();

        public static void Start(string appSecret, params Type[] services)
        {
            AppSecret = appSecret;
            StartedServices = StartedServices.Union(services ?? Array.Empty<Type>()).ToList();
            Log(LogLevel.Info, $"started {string.Join(", ", StartedServices.Select(s => s.Name))}");
        }

        public static void SetUserId(string userId)
        {
            UserId = userId;
            Log(LogLevel.Info, $"user id {userId}");
        }

        public static void SetCustomProperties(CustomProperties customProperties)
        {
            lock (PropertiesSet)
                foreach (var pair in customProperties.Values)
                    PropertiesSet[pair.Key] = pair.Value;
        }

        internal static void Log(LogLevel level, string text)
        {
            if (level >= LogLevel)
                Console.WriteLine($"[AppCenter] {text}");
        }
    }

    public class CustomProperties
    {
        internal Dictionary<string, object> Values { get; } = new Dictionary<string, object>();

        public CustomProperties Set(string key, string value)
        {
            Values[key] = value;
            return this;
        }

        public CustomProperties Set(string key, long value)
        {
            Values[key] = value;
            return this;
        }

        public CustomProperties Set(string key, double value)
        {
            Values[key] = value;
            return this;
        }
    }
}
