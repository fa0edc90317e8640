using System.Net;
using System.Net.Sockets;
using Garrora.Data;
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

        [Fact]
        public void AJobsSyncsOfEveryFlavourAreListedWhenNoFlavourIsGiven()
        {
            // The database GUID column is a SkyNet database's.
            Sql.ExecuteSQL("alter table ContactSync add [_SKYNET_DatabaseGUID] [nvarchar](500) NULL");
            TContactSync sync = new TContactSync();
            sync.Add();
            sync.ForeignID = 4242;
            sync.ForeignTable = "[Job]";
            sync.SyncFlavour = Core.eSyncFlavour.Engineer;
            sync.Update();
            Sql.ExecuteSQL(Sql.Format("update ContactSync set [_SKYNET_DatabaseGUID] = 'server' where ID = {0}", sync.ID));

            Assert.Contains(TContactSync.GetListJobs(4242, "server"), o => o.ID == sync.ID);
        }
    }
}
