using System;
using System.IO;
using System.Linq;
using System.Reflection;
using Core.Licensing;
using Garrora.Data;
using Garrora.Loader;
using NorvaRo.Helpers;
using WelviMex.Models;
using Xunit;

namespace Garrora.Tests
{
    /// <summary>
    /// The certificate program's start (WelviMex's GarroraConnectionInitialiser, with the answers
    /// that CertificatetionSoftwareLoader's windows give) and the staff screen's model, against
    /// the SQL Server stand-in.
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
        /// With no activation key, the loader's own (RunActivation's no-key branch: 5 licences of
        /// the certificate program in the edition of PreLoader's flavour.hash), and a connection
        /// whose database is missing: InitaliseConnection asks for the administrator password
        /// (OnGetPassword) and what to do (OnDatabaseAction: create it), makes the database and
        /// starts on it in that edition.
        /// </summary>
        [Fact]
        public void AMissingDatabaseIsCreatedAndInitialised()
        {
            string previous = TContext.Current.DbConfig.CurrentConnectionSpec;
            var previousFlavour = TContext.Current.ApplicationFlavour;
            Activation activation;
            try
            {
                activation = new Activation();
            }
            catch (Core.Licensing.Exceptions.ActivationException e) when (e.Error == Activation.Errors.eNoActivationKey)
            {
                activation = new Activation("Start test")
                {
                    MajorFlavour = Core.eMajorFlavour.CertMatePlus,
                    Licences = 5,
                    MinorFlavour = AppFlavourHelper.MinorFlavourFromHashFile(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "flavour.hash")).MinorFlavour
                };
            }
            GarroraConnectionInitialiser initialiser = new GarroraConnectionInitialiser();
            initialiser.OnGetPassword += e => { e.PasswordSupplied = true; e.Password = "stand-in"; };
            initialiser.OnDatabaseAction += e => e.DatabaseActionResult = GarroraConnectionInitialiser.eDatabaseActionResult.createNew;
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = AddConnection();
                GarroraConnectionInitialiser.InitResult result = initialiser.InitaliseConnection(activation, activation.MajorFlavour, activation.MinorFlavour, "1.0.0.0", false, false);

                Assert.True(result.OK && result.DBCreated, result.Message);
                Assert.Equal("Certification_UNITED_KINGDOM_WI_ENGLAND_NORTH", TContext.Current.ApplicationFlavour.DisplayName);
            }
            finally
            {
                TContext.Current.ApplicationFlavour = previousFlavour;
                TContext.Current.DbConfig.CurrentConnectionSpec = previous;
            }
        }

        /// <summary>
        /// The staff screen's "add office user" (CStaffListModel.AddContact: the contact under the
        /// owner company, CStaffModel's IsOfficeModeUser, ApplyDefaultPrivs and Save) gives a user
        /// that the start's log-in lists and lets in: not suspended, no service user, with the
        /// office privilege, still employed, and its password matches.
        /// </summary>
        [Fact]
        public void AStaffMemberMadeAnOfficeUserCanLogIn()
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

            CStaffModel staff = new CStaffModel(contact) { FirstName = "Office", Surname = "User" + contact.ID };
            staff.IsOfficeModeUser = true;
            contact.User.Password = "stand-in";
            staff.ApplyDefaultPrivs(CStaffListModel.eContactAddType.OfficeUser);
            typeof(CStaffModel).GetMethod("Save", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(staff, null);
            link.Update();
            owner.Update();

            TUser user = TUser.GetList().Single(o => o.ID == contact.User.ID);
            Assert.False(user.IsSuspended);
            Assert.NotEqual(TUser.eUserTypes.Service, user.UserType);
            Assert.True(user.HasPrivilege(TConst.ePriv.CertCanUseOffice));
            Assert.False(Assert.IsType<TContact>(user.Link).NoLongerEmployed);
            Assert.True(user.PasswordMatches("stand-in"));
        }

        /// <summary>
        /// The start's look-up of the default user (TUser.GetDefaultUser) leaves the stored default
        /// users as they are when it does not read them (this build is below 864).
        /// </summary>
        [Fact]
        public void LookingUpTheDefaultUserKeepsTheStoredOnes()
        {
            DefaultUsersList stored = new DefaultUsersList();
            stored.DefaultUsers.Add(new DefaultUserRecord { Connection = "Office", DefaultUser = "Stored" });
            UserAppData.WriteObject("DefaultUsers.dat", stored, "DefaultUsersRoot", true);
            try
            {
                DefaultUsersList.GetDefaultUser("Office");
                Assert.Contains("Stored", UserAppData.Read("DefaultUsers.dat", true));
            }
            finally
            {
                UserAppData.Clear("DefaultUsers.dat", true);
            }
        }

        /// <summary>
        /// A contact under the owner company's main address is among the staff, and among the
        /// birthdays of a range only when the birthday falls in it.
        /// </summary>
        [Fact]
        public void StaffMembersAreListedWithTheirBirthdays()
        {
            TBase.SetUserInfo(new TUserInfo());
            TOwnerCompany owner = new TOwnerCompany();
            Assert.True(owner.Lock(false));
            TContact contact = new TContact();
            contact.Add();
            contact.DOB = new DateTime(1980, 3, 10);
            contact.ParentObject = owner.MainAddress;
            contact.Update();
            TContactLink link = new TContactLink();
            link.AddressGrouping = owner.MainAddress.Grouping;
            link.ContactID = contact.ID;
            link.ParentObject = owner.MainAddress;
            link.Add();
            link.Update();
            owner.Update();

            Assert.Contains(TStaff.GetList(), o => o.ID == contact.ID);
            Assert.Contains(TStaff.GetStaffBirthDays(new DateTime(2030, 3, 1), new DateTime(2030, 3, 31)), o => o.ID == contact.ID);
            Assert.DoesNotContain(TStaff.GetStaffBirthDays(new DateTime(2030, 4, 1), new DateTime(2030, 4, 30)), o => o.ID == contact.ID);
        }

        /// <summary>
        /// A database backup (Backup.BackupDatabase, which the loader's backup screens run) put back
        /// by Backup.RestoreDatabase: what was added after the backup is gone. A backup time that
        /// has passed since the last backup makes one due, under a month-first culture too.
        /// </summary>
        [Fact]
        public void ABackupIsRestored()
        {
            string previous = TContext.Current.DbConfig.CurrentConnectionSpec;
            System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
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

                System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("en-US");
                Settings.Backup.UseBackupTime = true;
                Settings.Backup.BackupTime = "00:00";
                Settings.Backup.LastDatabaseBackup = DateTime.Now.AddDays(-1);
                Assert.True(Backup.BackupRequiredByDirectTime());
            }
            finally
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                TContext.Current.DbConfig.CurrentConnectionSpec = previous;
                if (Directory.Exists(folder))
                    Directory.Delete(folder, true);
            }
        }

        /// <summary>
        /// Saving the connections (ConfigFile.WriteConnectionsToXMLConfigFile, as the loader and the
        /// set-up save them) where config.xml cannot be written, here a config folder named in
        /// c4Install.ini that is not there, tells the caller.
        /// </summary>
        [Fact]
        public void ConnectionsThatCannotBeSavedAreReportedToTheCaller()
        {
            File.WriteAllText(Core.CoreSettings.System.INIFileName, "[Paths]\r\nConfigXML=" + Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N")) + "\r\n");
            Core.CoreSettings.System.ReadLocalStorage();
            try
            {
                Assert.Throws<Core.Exceptions.ConfigException>(() => Utilities.ConfigFile.WriteConnectionsToXMLConfigFile(new System.Collections.Generic.List<ConnectionSectionElement>()));
            }
            finally
            {
                File.Delete(Core.CoreSettings.System.INIFileName);
                Core.CoreSettings.System.ReadLocalStorage();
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
