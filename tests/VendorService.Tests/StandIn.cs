using System;
using System.Configuration;
using System.IO;
using System.Net;
using System.Threading;
using Xunit;

namespace VendorService.Tests
{
    /// <summary>
    /// The vendor service stand-in (stubs/VendorService), started here on the port of the
    /// GarroraRestService setting (App.config) with a data folder of its own.
    /// </summary>
    public class StandIn : IDisposable
    {
        private readonly HttpListener _listener = new HttpListener();

        public string Folder { get; } = Path.Combine(Path.GetTempPath(), "vendorservice-" + Guid.NewGuid().ToString("N"));

        public StandIn()
        {
            Uri address = new Uri(ConfigurationManager.AppSettings["GarroraRestService"]);
            _listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", address.Port));
            _listener.Start();
            Service service = new Service(Folder);
            new Thread(() => service.Run(_listener)) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            _listener.Stop();
            Directory.Delete(Folder, true);
        }
    }

    [CollectionDefinition("VendorService")]
    public class VendorServiceCollection : ICollectionFixture<StandIn>
    {
    }
}
