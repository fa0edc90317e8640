using System.Net;
using System.Net.Sockets;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class SkynetTests
    {
        public SkynetTests(NewDatabase db)
        {
        }

        [Fact]
        public void ASyncRequestOverSslLeavesTheProcessWideCertificateCheckAlone()
        {
            // A port with nothing listening: the request fails to connect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Settings.Skynet.UseSSL = true;
            Settings.Skynet.ManaullySetURL("127.0.0.1:" + port);

            Assert.Throws<Core.Exceptions.SkynetException>(() => Skynet.Request.doRequest("/ping", "", "", 0));
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }
    }
}
