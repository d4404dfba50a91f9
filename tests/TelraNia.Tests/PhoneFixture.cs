using System;
using System.IO;
using Phone;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TelraNia.Tests
{
    /// <summary>
    /// Starts the backend stand-in and the phone once, as the host does (the app's own Android part registers the device
    /// services when its MainActivity starts; the server's pushes for the phone reach it), with the phone's data folder in a new
    /// temporary folder.
    /// </summary>
    public sealed class PhoneFixture : IDisposable
    {
        public PhoneFixture()
        {
            Server = global::Server.StandIn.Start();
            Server.PointAppHere();
            Host.Fcm.Join(Server);
            var dataDir = Path.Combine(Path.GetTempPath(), "telrania-tests-" + Guid.NewGuid().ToString("N"));
            Environment.SetEnvironmentVariable("TELRANIA_DATA_DIR", dataDir);
            Handset.Start();
            Android.StandIn.AndroidSystem.MainThread = Handset.MainThread;
        }

        public global::Server.StandIn Server { get; }

        public void Dispose() => Server.Dispose();
    }

    [CollectionDefinition("Phone")]
    public class PhoneCollection : ICollectionFixture<PhoneFixture>
    {
    }
}
