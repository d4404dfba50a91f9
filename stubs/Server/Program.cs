// Stand-in for the app's backend (the alert API behind IWelviTroerverApi, the cloud function behind
// IGoogleCloudFunctionsApi, the push callback and upload routes): an in-memory ASP.NET Core server on
// 127.0.0.1, started as a program or in-process by stubs/Host and the tests.
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Server
{
    public sealed class StandIn : IDisposable
    {
        private readonly WebApplication _app;

        private StandIn(WebApplication app, Store store, string address)
        {
            _app = app;
            Store = store;
            Address = address;
        }

        /// <summary>The address it listens on, e.g. http://127.0.0.1:41234 (no trailing slash).</summary>
        public string Address { get; }

        public Store Store { get; }

        /// <summary>The seed file: $TELRANIA_SEED, else seed.json beside this assembly.</summary>
        public static string DefaultSeedPath =>
            Environment.GetEnvironmentVariable("TELRANIA_SEED") is string path && path != ""
                ? path
                : Path.Combine(Path.GetDirectoryName(typeof(StandIn).Assembly.Location) ?? AppContext.BaseDirectory, "seed.json");

        /// <summary>Starts the server in-process; port 0 picks a free port.</summary>
        public static StandIn Start(string url = "http://127.0.0.1:0", string seedPath = null)
        {
            var app = Build(new string[0], url, seedPath, quiet: true, out var store);
            app.StartAsync().GetAwaiter().GetResult();
            return new StandIn(app, store, app.Urls.First().TrimEnd('/'));
        }

        /// <summary>The last login code sent to this number (the stand-in's SMS outbox), or null.</summary>
        public string LastCode(string msisdn) => Store.LastCode(msisdn)?.Code;

        /// <summary>Points the app's address settings (its Helpers/ApiAddresses) at this server.</summary>
        public void PointAppHere()
        {
            foreach (var name in new[] { "TELRANIA_API_URL", "TELRANIA_FUNCTIONS_URL", "TELRANIA_ALERT_API_URL", "TELRANIA_CLOUD_FUNCTIONS_URL", "TELRANIA_TRACKING_URL" })
                Environment.SetEnvironmentVariable(name, Address);
        }

        public void Dispose()
        {
            _app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)_app).Dispose();
        }

        internal static WebApplication Build(string[] args, string url, string seedPath, bool quiet, out Store store)
        {
            var builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                Args = args,
                ContentRootPath = AppContext.BaseDirectory,
                ApplicationName = typeof(StandIn).Assembly.GetName().Name
            });
            builder.Logging.ClearProviders();
            if (!quiet)
            {
                builder.Logging.AddConsole();
                builder.Logging.SetMinimumLevel(LogLevel.Warning);
            }
            if (url != null)
            {
                builder.WebHost.UseUrls(url);
            }
            var app = builder.Build();
            store = new Store(seedPath ?? DefaultSeedPath);
            Api.Map(app, store);
            return app;
        }
    }

    public static class Program
    {
        /// <summary>dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080 [--seed path]</summary>
        public static async Task Main(string[] args)
        {
            string seed = null;
            var seedIndex = Array.IndexOf(args, "--seed");
            if (seedIndex >= 0 && seedIndex + 1 < args.Length)
            {
                seed = args[seedIndex + 1];
            }
            var hasUrls = args.Any(a => a.StartsWith("--urls"));
            var app = StandIn.Build(args, hasUrls ? null : "http://127.0.0.1:5080", seed, quiet: false, out _);
            await app.StartAsync();
            Console.WriteLine($"TelraNia backend stand-in listening on {string.Join(", ", app.Urls)}");
            await app.WaitForShutdownAsync();
        }
    }
}
