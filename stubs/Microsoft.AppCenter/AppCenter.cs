// Stand-in for Microsoft.AppCenter's AppCenter, LogLevel and CustomProperties. Nothing is sent or
// kept: the start and the user id are written to the console.
using System;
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

        public static void Start(string appSecret, params Type[] services)
        {
            Log(LogLevel.Info, $"started {string.Join(", ", (services ?? Array.Empty<Type>()).Select(s => s.Name))}");
        }

        public static void SetUserId(string userId)
        {
            Log(LogLevel.Info, $"user id {userId}");
        }

        /// <summary>
        /// The properties are ignored here; the App Center SDK sends them to the service.
        /// </summary>
        public static void SetCustomProperties(CustomProperties customProperties)
        {
        }

        internal static void Log(LogLevel level, string text)
        {
            if (level >= LogLevel)
                Console.WriteLine($"[AppCenter] {text}");
        }
    }

    public class CustomProperties
    {
        public CustomProperties Set(string key, string value)
        {
            return this;
        }

        public CustomProperties Set(string key, long value)
        {
            return this;
        }

        public CustomProperties Set(string key, double value)
        {
            return this;
        }
    }
}
