/*
 * Runs the start-up sequence once a database connection is selected. Initalize checks that the
 * current database is a version 4 database and reads the data version. It then fills the current
 * context with flavour, activation and version details and, if asked, restructures the database.
 * After that it writes local and remote audit records describing the environment, checks the
 * licence session, clears dead locks, and may create a database user. It finishes with the core
 * post-database initializer. WebInitialize sets the same init flag and runs only that final
 * initializer. Exit writes a shutdown audit record, then frees the licence and releases the backup
 * lock.
 */
using Garrora.Data;
using Core.Licensing;
using System;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace Garrora
{
  public class Init
  {
    /// <summary>
    /// Returns true when every step completes. The only false return comes from restructuring
    /// asking to abort. A non-v4 database, a failed data-version read or an invalid licence session
    /// end initialization with an exception instead.
    /// </summary>
    public static bool Initalize(Activation ai, Core.eMajorFlavour major, Core.eMinorFlavour minor,
                                 eDatabaseTypeRequired applicationDatabaseType,
                                 string ApplicationVersion, int Bitness,
                                 RestructureDatabase.RestructMessageCallback callback, RestructureDatabase.RestructFeedbackForm feedbackFormCallback,
                                 Func<Garrora.Data.SchemaManagement.DatabaseSchemaManager, bool> schemaManagerValidationDone = null,
                                 bool cloneInfoSupplied = false,
                                 bool runFromCSLoader = false,
                                 Core.CloneFile cloneFile = null,
                                 bool doDataRestruture = true
                                 )
    {
       // This check reads the current context, so a connection must already be selected before
       // calling.
       if (!TContext.Current.DbConfig.CurrDb.v4)
         throw new Core.Exceptions.DbException("The selected database is not a version 4 database", Core.Db.Errors.NotGarrora);

        TConst.GARRORA4_INIT_RUN = true;  //Save this flag, as the ThreadStatic TContext flag may be cleared depending upon which thread executes this (e.g. SQLCared.TestConnection())
        try
        {
          // Any exception from reading the data version is rethrown, which stops initialization
          // before the context is filled.
          TDataVersion.GetDataVersion();

        } catch (Exception exc)
        {
          throw exc;
        }

        try
        {
            // The flavour is looked up by a key built from the major and minor values. A
            // TypeInitializationException here is only logged and initialization carries on; any
            // other exception propagates.
            TContext.Current.ApplicationFlavour = TConst.GarroraFlavours[Core.cUtils.Flavour(major, minor)];
            TContext.Current.ApplicationFlavour.Major = major;
            TContext.Current.ApplicationFlavour.Minor = minor;
            TContext.Current.ActivationInfo = ai;
            TContext.Current.ApplicationVersion = ApplicationVersion;
            TContext.Current.CoreVersion = Utils.CoreVersion;
            TContext.Current.Bitness = Bitness;
        }catch (TypeInitializationException)
        {
            TDebug.Write(Core.eDebugType.Bspoke, "TypeInitializationException exception:  Have you added <configSections> in <configuration> in app.config?");
        }
        
        TContext.Current.DbConfig.Azure = Garrora.Data.Sql.isAzureServer(TContext.Current.DbConfig.CurrentConnectionSpec);

            bool AbortLoad;
        // When doDataRestruture is false no restructure runs, so the method cannot return false.
        if (doDataRestruture)
          {
            RestructureDatabase restructureDatabase = new RestructureDatabase(callback, feedbackFormCallback, applicationDatabaseType, schemaManagerValidationDone);
            AbortLoad = restructureDatabase.AbortLoad;
            if (AbortLoad)
              return false;
          }


        TAudit.Write(TConst.AuditType.Initialization, "Running on " + Environment.OSVersion.ToString());

        // The version text gets " (Express)" appended for an Express server. The sysadmin text
        // stays empty unless the current login is sysadmin.
        string SqlVersion = Sql.GetSQLFullVersion() + (Sql.IsSQLServerExpress() ? " (Express)" : "");
        string SqlUser = !Sql.SqlServer.AmIsysadmin() ? "" : "sysadmin user";


            string errorDotNetVersion = "";
            Garrora.Utilities.dotNetVerison.dotNet45OrLater(ref errorDotNetVersion);

            Core.Const.WindowsVersion = Utils.GetOsVer();
            Core.Const.dotNetVersion = Garrora.Utilities.dotNetVerison.dotNetVersion(true);
            Core.Const.sqlVersion = SqlVersion;

            // For example, with cloneInfoSupplied true, runFromCSLoader false and cloneFile null,
            // the text becomes "Garrora.Init (CSLoader = NO) (clone = NO)". Without clone info it
            // stays "Garrora.Init".
            string strCloneDetails = "Garrora.Init";
            if (cloneInfoSupplied)
            {
                if (runFromCSLoader)
                    strCloneDetails += " (CSLoader = YES 99.9%)";
                else
                    strCloneDetails += " (CSLoader = NO)";

                if (cloneFile == null)
                    strCloneDetails += " (clone = NO)";
                else
                    strCloneDetails += " (clone = YES, clone of " + cloneFile.CloneOfPath + ")";
            }

            string bitdefenderModules;
            // The module lookup cannot stop start-up: any failure becomes a FAILED text that
            // carries the exception message.
            try
            {
                bitdefenderModules = ModuleInfo.ModuleInfo.LoadedBitdefenderModules();
                if (string.IsNullOrEmpty(bitdefenderModules))
                    bitdefenderModules = "BitDefender modules loaded? : NO";
                else
                    bitdefenderModules = "BitDefender modules loaded? : YES (" + bitdefenderModules + ")";
            }
            catch (Exception exc)
            {
                bitdefenderModules = "BitDefender modules loaded? : FAILED " + exc.Message;
            }

            TAudit.RemoteWrite(TConst.eRemoteAuditType.Startup,
                                strCloneDetails, Utils.AVName(),
                                bitdefenderModules,
                                Sql.SqlServer.User(),
                                SqlUser,
                                System.Windows.Forms.Application.StartupPath);

        // Licence checks are skipped for NoFlavour. Otherwise the session is pinged, and if it is
        // not valid the licence is freed before NoFreeLicences is thrown.
        if (major != Core.eMajorFlavour.NoFlavour)
        {
            TLicence.Ping();
            if (!TLicence.ThisSessionValid())
            {
                TLicence.Free();
                throw new Core.Exceptions.NoFreeLicences();
            }
        }
        TLock.ClearDeadLocks();
        if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer && Sql.SqlServer.AmIsysadmin())
        {
          // Check to see if the Garrora user exists...
          string newUser = "GarroraUser";
          // CreateUser fills cPassword through its ref parameter. The user is created only when it
          // does not already exist and the login is sysadmin. The audit record and the email are
          // produced only when creation returns NoErrors, and both carry the encrypted password
          // rather than the plain one.
          string cPassword = "";
          if (!Sql.SqlServer.UserExists(newUser) &&
              (Sql.SqlServer.CreateUser(newUser, ref cPassword) == Core.Db.Errors.NoErrors))
          {
                    // Successfully create new user, now send warning email and log event as SYSTEM for reference
                    cPassword = Core.TCrypt.EncryptText(cPassword, Core.TCrypt.ePurpose.SQL, false);
                    TAudit.RemoteWrite(TConst.eRemoteAuditType.Environment, "SQL User [" + newUser + "] created in DB " + TContext.Current.DbConfig.DbName + ". Encryped password: [" + cPassword + "]");
                    
                    // Send email
                    sendSQLUserEmailWarning(newUser, cPassword);
                }
        }

        // The reset of LastSentToAll happens only on a run where this major/minor pair is not yet
        // marked, and only when the sync setting is on.
        if (!RunInfo.HaveIBeenTouchedBy(major, minor))
        {
            RunInfo.IveBeenTouchedBy(major, minor);
            if (Settings.Skynet.Garrora4.SyncV5)
            {
                // Force a complete recompare the first time we run for the lifetime of this program
                Settings.Skynet.Garrora4.LastSentToAll = "";
            }
        }

        // Reached only after every earlier step has succeeded without aborting or throwing.
        new CoreInitializer().CorePostDBInitializer();
        return true;
    }

    /// <summary>
    /// Fills the warning template's placeholders and sends it as HTML. {CompanyName} is replaced in
    /// both subject and message; the other placeholders are replaced in the message only. Any
    /// exception, including one from sending, is swallowed, so a failed email never interrupts
    /// initialization.
    /// </summary>
    public static void sendSQLUserEmailWarning(string user, string encryptedPassword)
    {
        try
        {
            string WarningSubject = TConst.SQLUserWarning.WarningSubject;
            if (WarningSubject.Contains("{CompanyName}"))
                WarningSubject = WarningSubject.Replace("{CompanyName}", TContext.Current.ActivationInfo.CompanyName);

            string WarningMessage = TConst.SQLUserWarning.WarningMessage;
            if (WarningMessage.Contains("{CompanyName}"))
                WarningMessage = WarningMessage.Replace("{CompanyName}", TContext.Current.ActivationInfo.CompanyName);
            if (WarningMessage.Contains("{CurrentUser}"))
                WarningMessage = WarningMessage.Replace("{CurrentUser}", Sql.SqlServer.User());
            if (WarningMessage.Contains("{NewUser}"))
                WarningMessage = WarningMessage.Replace("{NewUser}", user);
            if (WarningMessage.Contains("{Password}"))
                WarningMessage = WarningMessage.Replace("{Password}", encryptedPassword);
            if (WarningMessage.Contains("{ConnectionName}"))
                WarningMessage = WarningMessage.Replace("{ConnectionName}", TContext.Current.DbConfig.CurrentConnectionSpec);
            if (WarningMessage.Contains("{Database}"))
                WarningMessage = WarningMessage.Replace("{Database}", TContext.Current.DbConfig.DbName);

            Messaging.SMTP Email = new Messaging.SMTP();
            Email.SystemMessage = true;
            Email.FromAddress = TConst.SQLUserWarning.WarningEmailFrom;
            Email.ToAddress = TConst.SQLUserWarning.WarningEmailTo;
            if (!string.IsNullOrEmpty(TConst.SQLUserWarning.WarningEmailCC))
                Email.CC = TConst.SQLUserWarning.WarningEmailCC;
            Email.Subject = WarningSubject;
            Email.Message = WarningMessage;
            Email.SendAsHTML = true;
            // Without a company name, the mail goes to a fixed alert address instead, with CC
            // cleared, a fixed subject and the activation details appended for diagnosis.
            if (!string.IsNullOrEmpty(TContext.Current.ActivationInfo.CompanyName))
            {
                Email.Send(false, "", "", "");
            }
            else
            {
                Email.ToAddress = "alerts@vendor.example";
                Email.CC = "";
                Email.Subject = "Garrora4 SQL User for UNKNOWN (ADS only)";
                Email.Message += "<br/><br/>Debugging:<br/>";
                Email.Message += "CompanyName: " + TContext.Current.ActivationInfo.CompanyName + "<br/>";
                Email.Message += "ActivationCode: " + TContext.Current.ActivationInfo.ActivationCode + "<br/>";
                Email.Message += "Demo: " + TContext.Current.ActivationInfo.Demo + "<br/>";
                Email.Message += "SecondDemo: " + TContext.Current.ActivationInfo.SecondDemo + "<br/>";
                Email.Message += "DemoAnonymous: " + TContext.Current.ActivationInfo.DemoAnonymous + "<br/>";
                Email.Message += "Date: " + TContext.Current.ActivationInfo.Date + "<br/>";
                Email.Message += "Licences: " + TContext.Current.ActivationInfo.Licences + "<br/>";
                Email.Message += "MajorFlavour: " + TContext.Current.ActivationInfo.MajorFlavour + "<br/>";
                Email.Message += "ProductStatus: " + TContext.Current.ActivationInfo.ProductStatus + "<br/>";

                Email.Send(false, "", "", "");
            }
        }
        catch
        {
        }
    }
    /// <summary>
    /// When no database connection is set, only the init flag is recorded and no core
    /// initialization runs.
    /// </summary>
    public static void WebInitialize(bool dbConnectionIsSet)
    {
      TConst.GARRORA4_INIT_RUN = true;  //Save this flag, as the ThreadStatic TContext flag may be cleared depending upon which thread executes this (e.g. SQLCared.TestConnection())

      if (dbConnectionIsSet)
      {
        new CoreInitializer().CorePostDBInitializer();
      }
    }

    /// <summary>
    /// The pause passed to the shutdown audit write is 1000 ms, or 5000 ms when remote audit
    /// records are still queued.
    /// </summary>
    public static void Exit()
    {
            // wait just a little bit more if we have a lot of stuff outstanding to write
            int sMSecs = 1000;
      if (TAudit.RemoteAuditQueueSize > 0)
        sMSecs = 5000;

      TLicence licence = TLicence.GetMyLicence();
      // If this session started the last sync, the sync is marked as no longer in progress. The ?.
      // operator means a missing licence compares as a null session ID.
      if (Settings.Skynet.SkynetSyncLastSession == licence?.SessionID)
      {
        // Exited cleanly while we were doing a sync - maybe due to a crash or a machine going offline during the sync
        Settings.Skynet.CurrentStatus = "Exited cleanly while sync running";
        Settings.Skynet.SkynetSyncInProgress = false;
      }

      TAudit.RemoteWriteWithTimoutPause(TConst.eRemoteAuditType.Shutdown, "Garrora.Exit", sMSecs);
      TAudit.Memory("Exit()", false);

      // The licence is freed and the backup lock released only after the shutdown audit write has
      // been issued.
      TLicence.Free();
      Garrora.Backup.ReleaseBackupLock();
    }
  }
}
