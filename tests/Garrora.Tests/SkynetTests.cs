/*
 * Tests in the "Database" collection cover four things: SkyNet requests over SSL, listing a job's
 * sync records, marking records sent by a send-to-all sync, and synchronizing a record between two
 * databases. They write shared Settings.Skynet values and the current connection spec. The SSL and
 * send-to-all tests point SkyNet at a port where nothing answers, so the code runs up to its
 * network failure. The last test builds a second database on the same server, syncs a link both
 * ways, changes it on one side and syncs again.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Reflection;
using System.Net.Sockets;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    [Collection("Database")]
    public class SkynetTests
    {
        /// <summary>
        /// The NewDatabase fixture is requested only so it exists before these tests run.
        /// </summary>
        public SkynetTests(NewDatabase db)
        {
        }

        [Fact]
        public void ASyncRequestOverSslLeavesTheProcessWideCertificateCheckAlone()
        {
            // A port with nothing listening: the request fails to connect.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            // Starting and at once stopping a listener on port 0 yields a port that was free a
            // moment ago, so the request meets a refused connection rather than a server.
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            Settings.Skynet.UseSSL = true;
            Settings.Skynet.ManaullySetURL("127.0.0.1:" + port);

            Assert.Throws<Core.Exceptions.SkynetException>(() => Skynet.Request.doRequest("/ping", "", "", 0));
            // ServerCertificateValidationCallback is process-wide; finding it still null after a
            // failed SSL request shows the request left no handler behind.
            Assert.Null(ServicePointManager.ServerCertificateValidationCallback);
        }

        [Fact]
        public void AJobsSyncsOfEveryFlavourAreListedWhenNoFlavourIsGiven()
        {
            // The database GUID column is a SkyNet database's.
            Sql.ExecuteSQL("alter table ContactSync add [_SKYNET_DatabaseGUID] [nvarchar](500) NULL");
            // Add creates the row; the foreign ID, table and Engineer flavour are then stored by
            // Update.
            TContactSync sync = new TContactSync();
            sync.Add();
            sync.ForeignID = 4242;
            sync.ForeignTable = "[Job]";
            sync.SyncFlavour = Core.eSyncFlavour.Engineer;
            sync.Update();
            // The GUID is written with raw SQL because its column exists only through the alter
            // statement above.
            Sql.ExecuteSQL(Sql.Format("update ContactSync set [_SKYNET_DatabaseGUID] = 'server' where ID = {0}", sync.ID));

            // The call passes no flavour, yet must still return the Engineer-flavoured row.
            Assert.Contains(TContactSync.GetListJobs(4242, "server"), o => o.ID == sync.ID);
        }

        [Fact]
        public void ASendToAllSyncMarksOnlyTheRecordsItSendsAsSentToAll()
        {
            // Two records for every engineer (contact 7): the first already sent to 7, so it is
            // skipped as unchanged; the second not sent yet. No SkyNet server answers.
            Settings.Skynet.ManaullySetURL("127.0.0.1:1");
            // Both entries are keyed to contact 7 with flavour NONE and come from a SendToAll
            // sync.
            List<Skynet.Sync.DataToSyncInformation> data = new List<Skynet.Sync.DataToSyncInformation>();
            for (int i = 0; i < 2; i++)
            {
                TEngineerCompanyLink link = new TEngineerCompanyLink();
                link.Add();
                link.Update();
                data.Add(new Skynet.Sync.DataToSyncInformation(link.ID, new List<Skynet.Sync.DictionaryKey> { new Skynet.Sync.DictionaryKey(7, Core.eSyncFlavour.NONE, false) }, Skynet.Sync.eSyncSource.SendToAll));
            }
            // Only the first link is recorded as already sent to contact 7.
            Sql.ExecuteSQL(Sql.Format("update EngineerCompanyLink set SentToCloudEngineers = '7' where ID = {0}", data[0].ObjectID));
            Skynet.Sync sync = new Skynet.Sync(Skynet.Sync.eSync.GarroraJobs);
            // The private SendToAllContactIds field is set through reflection to {7}, making
            // contact 7 the whole send-to-all audience.
            typeof(Skynet.Sync).GetField("SendToAllContactIds", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(sync, new[] { 7 });

            // Record.Exception swallows the failure from the unreachable URL; only the database
            // state afterwards is checked.
            Record.Exception(() => new Skynet.Sync.ObjectToSkynet<TEngineerCompanyLink>(sync, data, true).ToSkynet(false, 6));

            // The first link, skipped as unchanged, must not be flagged as sent to all.
            Assert.False(new TEngineerCompanyLink(data[0].ObjectID, TBase.eReadOptions.Any_USE_WITH_CARE).SentToCloudAll);
        }

        [Fact]
        public void ARecordChangedOnOneSideOnlyIsCopiedToTheOtherAtTheNextSync()
        {
            // A second database on the same server, for the other side of the sync.
            const string other = NewDatabase.ConnectionName + "Other";
            // The second connection copies the test connection's server and credentials, with a
            // fresh database name of "GarroraTest" plus eight hex digits.
            ConnectionSectionElement main = TDbConfig.ConfiguredConnections.Find(o => o.Name == NewDatabase.ConnectionName);
            TDbConfig.ConfiguredConnections.Add(new ConnectionSectionElement
            {
                Name = other, DatabaseType = main.DatabaseType, Server = main.Server,
                DbName = "GarroraTest" + Guid.NewGuid().ToString("N").Substring(0, 8), User = main.User, Password = main.Password
            });
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = other;
                Db.CreateDb(eDatabaseTypeRequired.StandardApplication, Core.eMajorFlavour.NoFlavour, Core.eMinorFlavour.NoFlavour,
                    other, "sa", "stand-in", false, false, false, false, null);
                // The spec is switched back after CreateDb so the link is created in the main
                // database.
                TContext.Current.DbConfig.CurrentConnectionSpec = NewDatabase.ConnectionName;
                TEngineerCompanyLink link = new TEngineerCompanyLink();
                link.Add();
                link.CompanyID = 1;
                link.Update();
                Synchronizer synchronizer = new Synchronizer(NewDatabase.ConnectionName, other, Synchronizer.eSyncOption.NoIdea);
                // This first pass copies the new link to the other database.
                synchronizer.BidirectionallySynchronizeObject(typeof(TEngineerCompanyLink));

                // Changed on this side only, then synchronized again.
                TContext.Current.DbConfig.CurrentConnectionSpec = NewDatabase.ConnectionName;
                link = new TEngineerCompanyLink(link.ID, TBase.eReadOptions.Active);
                link.CompanyID = 2;
                link.Update();
                synchronizer.BidirectionallySynchronizeObject(typeof(TEngineerCompanyLink));

                TContext.Current.DbConfig.CurrentConnectionSpec = other;
                // The copy is matched by SyncGUID, not ID, and must show the CompanyID changed on
                // one side only.
                Assert.Contains(TEngineerCompanyLink.GetList(), o => o.SyncGUID == link.SyncGUID && o.CompanyID == 2);
            }
            finally
            {
                // The current connection spec is shared, so it is restored even when a step fails.
                TContext.Current.DbConfig.CurrentConnectionSpec = NewDatabase.ConnectionName;
            }
        }
    }
}
