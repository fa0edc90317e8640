/*
 * Checks that the current connection spec's database exists, lets the user switch to another
 * connection and check again, creates a missing database or enters restore mode, and then sets up
 * the user and runs Init.Initalize with restructure messages and results passed out. Decisions are
 * made through events raised synchronously: a handler fills in the EventArgs and the initialiser
 * reads them back, so with no handler the defaults apply (abort, no password, not OK). Failures
 * are mostly returned as InitResult with OK false and a Message; a refused reconnection or a
 * failed update throws GarroraInitializationException instead.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using Core.Licensing;
using Garrora.Data.SchemaManagement;
using Errors = Core.Db.Errors;

namespace Garrora.Loader
{
    /// <summary>
    /// Connects the program to the current connection spec and runs Init.Initalize on it. What
    /// needs the user (a missing database, the SQL administrator password, another connection,
    /// the restructure and schema results) is asked through the events, so the loader shows its
    /// own windows, and this can run on a worker thread.
    /// </summary>
    public class GarroraConnectionInitialiser
    {
        /// <summary>
        /// abort is the default in DatabaseActionEventArgs, so a missing database with no handler
        /// is reported, not created.
        /// </summary>
        public enum eDatabaseActionResult
        {
            abort,
            createNew,
            restoreDatabase
        }

        /// <summary>
        /// OK ends true only when the database was reached and Init.Initalize succeeded; DBCreated
        /// is set only when MissingDatabase created a new one.
        /// </summary>
        public class InitResult
        {
            public bool OK { get; set; }
            public string Message { get; set; }
            public bool DBCreated { get; set; }
        }

        public class DatabaseActionEventArgs : EventArgs
        {
            public string ProblemConnectionName { get; set; }
            /// <summary>
            /// A handler that leaves this untouched means abort.
            /// </summary>
            public eDatabaseActionResult DatabaseActionResult { get; set; } = eDatabaseActionResult.abort;
        }

        public class GetPasswordEventArgs : EventArgs
        {
            /// <summary>
            /// Left false when no handler answers, which stops database creation.
            /// </summary>
            public bool PasswordSupplied { get; set; }
            public string Password { get; set; }
        }

        public class SelectDatabaseEventArgs : EventArgs
        {
            /// <summary>
            /// Filled by the initialiser; the handler must set OK and SelectedConnection, or
            /// InitaliseConnection throws.
            /// </summary>
            public List<string> Connections { get; set; }
            public bool OK { get; set; }
            public bool AutoConnect { get; set; }
            public string SelectedConnection { get; set; }
        }

        public delegate void SetStatusHandler(string status);
        public delegate void DatabaseActionHandler(DatabaseActionEventArgs e);
        public delegate void GetPasswordHandler(GetPasswordEventArgs e);
        public delegate void SelectDatabaseHandler(SelectDatabaseEventArgs e);
        /// <summary>
        /// Its bool result is passed on through Init.Initalize as a Func.
        /// </summary>
        public delegate bool SchemaManagerDoneHandler(DatabaseSchemaManager dbSchema);

        public event SetStatusHandler OnSetStatus;
        public event DatabaseActionHandler OnDatabaseAction;
        public event GetPasswordHandler OnGetPassword;
        public event RestructureDatabase.RestructFeedbackForm OnShowRestructureFeedbackForm;
        public event SelectDatabaseHandler OnSelectDatabase;
        public event SchemaManagerDoneHandler OnSchemaManagerDone;

        /// <summary>
        /// autoEnterRestoreMode and createSilently skip the password and action events; restore
        /// wins when both are true.
        /// </summary>
        public InitResult InitaliseConnection(Activation activation, Core.eMajorFlavour major, Core.eMinorFlavour minor, string version, bool autoEnterRestoreMode = false, bool createSilently = false)
        {
            InitResult result = new InitResult();
            bool tryAgain;
            // Repeats only after the user picks another connection, rereading
            // CurrentConnectionSpec each pass, so it ends when a check passes or the user cancels.
            do
            {
                tryAgain = false;
                string connection = TContext.Current.DbConfig.CurrentConnectionSpec;
                // DatabaseType None skips the existence check; it is the type MissingDatabase sets
                // after entering restore mode, so a later call goes straight to Init.
                Errors dbStatus = TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.None ? Errors.NoErrors : Db.Exsists(connection);
                switch (dbStatus)
                {
                    case Errors.NoErrors:
                        result.OK = true;
                        break;

                    // The database is not there (SQL Server's 4060 and a missing Access file
                    // included): create it, restore one, or stop.
                    case Errors.DatabaseDoesNotExsist:
                        MissingDatabase(connection, major, minor, autoEnterRestoreMode, createSilently, result);
                        break;

                    // The server does not answer ("Cannot see database"): another connection may.
                    case Errors.Timeout:
                    case Errors.NotAccessible:
                    case Errors.CantOpenDatabase:
                        var select = new SelectDatabaseEventArgs { Connections = TDbConfig.KnownConnectionSpecs(true) };
                        if (OnSelectDatabase != null)
                            OnSelectDatabase(select);
                        // Without a handler, or when the user cancels, this throws instead of
                        // returning a message like the other failures.
                        if (select.OK)
                        {
                            // Switches the current spec, clears caches built for the old
                            // connection and stores the choice as the default along with its
                            // AutoConnect flag.
                            TContext.Current.DbConfig.CurrentConnectionSpec = select.SelectedConnection;
                            TContext.Current.ConnectionSpecificData.ClearALLCaches();
                            DefaultConnectionsList.SetDefaultConnection(new DefaultConnectionRecord() { DefaultConnectionName = select.SelectedConnection, AutoConnect = select.AutoConnect });
                            tryAgain = true;
                        }
                        else
                            throw new GarroraInitializationException("Cannot connect to the database " + connection, GarroraInitializationException.eInitializationException.LM_ABORT_NODBCONNECTION);
                        break;

                    case Errors.NotGarrora:
                    case Errors.NotDAD:
                    case Errors.NotGarroraOrNoPermissions:
                        // OK stays false for these, so Init is never run.
                        result.Message = "The connection you selected is a valid database, but the database doesn't appear to be a v4 database.";
                        break;

                    case Errors.InvalidSoapKey:
                        result.Message = "The SOAP Transport Keys on this client and the SOAP server don't match.";
                        break;

                    default:
                        // Puts the connection, the Errors value and Db.ErrorMessage into the
                        // message.
                        result.Message = String.Format("Cannot connect to the database [{0}]: {1}\n\n{2}", connection, dbStatus, Db.ErrorMessage);
                        break;
                }
            }
            while (tryAgain);

            // Returns before any user info is set or Init is run.
            if (!result.OK)
                return result;

            try
            {
                // The user info is replaced with a new TUserInfo before initialising.
                TBase.SetUserInfo(new TUserInfo());
                int bits = new Garrora.Utilities.TVersionInfo().Bits;
                // The event is wrapped as a Func, or null when it has no handler; the cast is
                // needed so both branches of the conditional share a type.
                result.OK = Init.Initalize(activation, major, minor, eDatabaseTypeRequired.StandardApplication, version, bits,
                    RestructMessage, RestructFeedback, OnSchemaManagerDone == null ? (Func<DatabaseSchemaManager, bool>)null : (m => OnSchemaManagerDone(m)));
                // A false result throws; the catches below don't take
                // GarroraInitializationException, so it reaches the caller and no result is
                // returned.
                if (!result.OK)
                    throw new GarroraInitializationException("The database update did not complete", GarroraInitializationException.eInitializationException.DatabaseUpdateFailed);
            }
            catch (Core.Exceptions.NoFreeLicences)
            {
                // A lack of free licences becomes a failed result instead of an exception.
                result.OK = false;
                result.Message = "There are no free licences: all licences are in use.";
            }
            catch (Core.Exceptions.DbException ex)
            {
                // Database exceptions are reported by their own message.
                result.OK = false;
                result.Message = ex.Message;
            }
            return result;
        }

        /// <summary>
        /// Only SQL Server asks for the administrator password, and only when neither automatic
        /// mode is set; otherwise saPassword stays an empty string.
        /// </summary>
        private void MissingDatabase(string connection, Core.eMajorFlavour major, Core.eMinorFlavour minor, bool autoEnterRestoreMode, bool createSilently, InitResult result)
        {
            string saPassword = "";
            bool sqlServer = TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer;
            if (sqlServer && !autoEnterRestoreMode && !createSilently)
            {
                var password = new GetPasswordEventArgs();
                if (OnGetPassword != null)
                    OnGetPassword(password);
                if (!password.PasswordSupplied)
                {
                    result.Message = "No administrator password was given for " + connection;
                    return;
                }
                saPassword = password.Password;
            }

            // Restore mode wins over createSilently, which wins over asking the handler.
            var action = new DatabaseActionEventArgs { ProblemConnectionName = connection };
            if (autoEnterRestoreMode)
                action.DatabaseActionResult = eDatabaseActionResult.restoreDatabase;
            else if (createSilently)
                action.DatabaseActionResult = eDatabaseActionResult.createNew;
            else if (OnDatabaseAction != null)
                OnDatabaseAction(action);

            switch (action.DatabaseActionResult)
            {
                case eDatabaseActionResult.createNew:
                    SetStatus("Creating database");
                    // Creates the database as the "sa" user with the collected password, passing
                    // progress through SetStatus.
                    Errors created = Db.CreateDb(eDatabaseTypeRequired.StandardApplication, major, minor, connection, "sa", saPassword, false, true, false, false, new TBase.FeedbackDelegate(SetStatus));
                    result.OK = created == Errors.NoErrors;
                    // DBCreated mirrors OK, so it is true only when CreateDb returned NoErrors.
                    result.DBCreated = result.OK;
                    if (!result.OK)
                        result.Message = String.Format("Unable to create the database: {0}\n\n{1}", created, Db.ErrorMessage);
                    break;

                case eDatabaseActionResult.restoreDatabase:
                    // The spec to restore and the restore flag are recorded before the temporary
                    // Access database is made.
                    TDbConfig.ConnectionSpecToRestore = connection;
                    TDbConfig.RestoreMode = true;
                    Errors temp = Db.CreateTempAccessDb("$$$GARRORA$$$");
                    result.OK = temp == Errors.NoErrors;
                    // Setting the type to None makes OK true here, and Init.Initalize then runs
                    // without a check of the real database.
                    if (result.OK)
                        TContext.Current.DbConfig.DatabaseType = Core.eDatabaseType.None;
                    else
                        result.Message = "Unable to enter restore mode: " + temp;
                    break;

                default:
                    // Reached on abort, including when no handler changed the action.
                    result.Message = "Cannot find the database for " + connection;
                    break;
            }
        }

        private void SetStatus(string status)
        {
            // Status messages are dropped when nothing subscribes.
            if (OnSetStatus != null)
                OnSetStatus(status);
        }

        private void RestructMessage(int newDataVersion, RestructureDatabase.eRestructureType restructurePass, string message, string extraMessage)
        {
            // With version 412 and "Adding tables" this gives "Updating to version 412: Adding
            // tables"; a version of 0 or less shows the message alone.
            SetStatus(newDataVersion > 0 ? String.Format("Updating to version {0}: {1}", newDataVersion, message) : message);
        }

        private void RestructFeedback(List<RestructureDatabase.RestructureSingleResult> restructureInfo)
        {
            // Passes the restructure results to the subscriber unchanged; without one they aren't
            // shown.
            if (OnShowRestructureFeedbackForm != null)
                OnShowRestructureFeedbackForm(restructureInfo);
        }
    }
}
