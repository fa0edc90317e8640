using System;
using System.IO;
using System.Linq;
using Core.Licensing;
using Garrora.Data;
using Xunit;

namespace Garrora.Tests
{
    /// <summary>
    /// The certificate program's start (WelviMex's CertificatetionSoftwareLoader and
    /// GarroraConnectionInitialiser, which are WPF's and don't load here) through the calls it makes
    /// into the library, against the SQL Server stand-in.
    /// </summary>
    [Collection("Database")]
    public class StartTests
    {
        private readonly NewDatabase _db;

        public StartTests(NewDatabase db)
        {
            _db = db;
        }

        /// <summary>
        /// GarroraConnectionInitialiser.InitaliseConnection(createSilently) on a connection whose
        /// database is missing: Db.Exsists says it does not exist (SQL Server's 4060), Db.CreateDb
        /// makes it and Init.Initalize starts on it under the no-key flavour. The administrator
        /// password is given, as the initialiser asks for it (OnGetPassword): createSilently's
        /// empty one means Windows authentication, which Mono's SqlClient can't do.
        /// </summary>
        [Fact]
        public void AMissingDatabaseIsCreatedAndInitialised()
        {
            string previous = TContext.Current.DbConfig.CurrentConnectionSpec;
            string connection = AddConnection();
            Core.eMinorFlavour minor = Core.eMinorFlavour.UNITED_KINGDOM_WI_ENGLAND_NORTH;
            Activation demo = new Activation("Start test") { MajorFlavour = Core.eMajorFlavour.CertMatePlus, Licences = 5, MinorFlavour = minor };
            var previousFlavour = TContext.Current.ApplicationFlavour;
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = connection;
                Assert.Equal(Core.Db.Errors.DatabaseDoesNotExsist, Db.Exsists(connection));

                Core.Db.Errors created = Db.CreateDb(eDatabaseTypeRequired.StandardApplication, demo.MajorFlavour, demo.MinorFlavour, connection, "sa", "stand-in", false, true, false, false, null);
                Assert.True(created == Core.Db.Errors.NoErrors, created + ": " + Db.ErrorMessage);

                TBase.SetUserInfo(new TUserInfo());
                Assert.True(Init.Initalize(demo, demo.MajorFlavour, demo.MinorFlavour, eDatabaseTypeRequired.StandardApplication, "1.0.0.0", 64,
                    (v, pass, message, extra) => { }, results => { }));
                Assert.Equal("Certification_UNITED_KINGDOM_WI_ENGLAND_NORTH", TContext.Current.ApplicationFlavour.DisplayName);
            }
            finally
            {
                TContext.Current.ApplicationFlavour = previousFlavour;
                TContext.Current.DbConfig.CurrentConnectionSpec = previous;
            }
        }

        /// <summary>
        /// The staff screen's "add office user" (CStaffListModel.AddContact, CStaffModel's
        /// IsOfficeModeUser and Save) and the start's log-in page's list (SplashScreen.Login).
        /// </summary>
        [Fact]
        public void AStaffMemberMadeAnOfficeUserIsListedAtLogIn()
        {
            TBase.SetUserInfo(new TUserInfo());
            TOwnerCompany owner = new TOwnerCompany();
            Assert.True(owner.Lock(false));
            TContact contact = new TContact();
            contact.Add();
            contact.ParentObject = owner.MainAddress;
            TContactLink link = new TContactLink();
            link.AddressGrouping = owner.MainAddress.Grouping;
            link.ContactID = contact.ID;
            link.ParentObject = owner.MainAddress;
            link.Add();
            contact.FirstName = "Office";
            contact.Surname = "User" + contact.ID;

            contact.HasUser = true;
            contact.User.PrivContainers.Find(o => o.Privilege.Enum == TConst.ePriv.CertCanUseOffice).Grant = true;
            contact.User.Password = "stand-in";
            contact.SetSomethingChanged();
            contact.User.SetSomethingChanged();
            contact.Update();
            link.Update();
            owner.Update();

            var listed = TUser.GetList().FindAll(o => !o.IsSuspended && o.UserType != TUser.eUserTypes.Service)
                .Where(o => o.HasPrivilege(TConst.ePriv.CertCanUseOffice) && !((o.Link as TContact)?.NoLongerEmployed ?? false));
            Assert.Contains(listed, o => o.ID == contact.User.ID);
        }

        /// <summary>
        /// A database backup (Backup.BackupDatabase, which the loader's backup screens run) put back
        /// by Backup.RestoreDatabase: what was added after the backup is gone.
        /// </summary>
        [Fact]
        public void ABackupIsRestored()
        {
            string previous = TContext.Current.DbConfig.CurrentConnectionSpec;
            string connection = AddConnection();
            string folder = Path.Combine(Path.GetTempPath(), "garrora-backup-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = connection;
                Core.Db.Errors created = Db.CreateDb(eDatabaseTypeRequired.StandardApplication, Core.eMajorFlavour.NoFlavour, Core.eMinorFlavour.NoFlavour, connection, "sa", "stand-in", false, true, false, false, null);
                Assert.True(created == Core.Db.Errors.NoErrors, created + ": " + Db.ErrorMessage);
                TBase.SetUserInfo(new TUserInfo());

                Backup backup = new Backup();
                Assert.True(backup.BackupDatabase(folder) > 0, backup.BackupResultString);
                string file = Path.Combine(folder, backup.BackupFile.Replace('\\', '/').Split('/').Last());
                Assert.True(File.Exists(file));

                decimal before = Sql.ExecuteSQLGetFirstValueD("select count(*) from " + TContact.DatabaseTableName);
                TContact later = new TContact();
                later.Add();
                later.Update();
                Assert.Equal(before + 1, Sql.ExecuteSQLGetFirstValueD("select count(*) from " + TContact.DatabaseTableName));

                Core.Db.Errors restored = Backup.RestoreDatabase(connection, "stand-in", file, false);
                Assert.True(restored == Core.Db.Errors.OK, restored + ": " + Backup.ErrorMessage);
                Assert.Equal(before, Sql.ExecuteSQLGetFirstValueD("select count(*) from " + TContact.DatabaseTableName));
            }
            finally
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = previous;
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        private static string AddConnection()
        {
            string name = "GarroraStart" + Guid.NewGuid().ToString("N").Substring(0, 8);
            TDbConfig.ConfiguredConnections.Add(new ConnectionSectionElement
            {
                Name = name,
                DatabaseType = Core.eDatabaseType.SQLServer,
                Server = "127.0.0.1," + (Environment.GetEnvironmentVariable("GARRORA_SQL_PORT") ?? "14330"),
                DbName = name,
                User = "sa",
                Password = "stand-in"
            });
            return name;
        }
    }
}
