using System;
using System.Collections.Generic;
using Garrora.Data.DatabaseDataManager;
using Garrora.Data.SchemaManagement;
using static Core.Db;

namespace Garrora.Data
{
    /// <summary>
    /// The start-up check of the open database: its schema is validated against the
    /// application's table and view definitions and repaired, then the data version changes not
    /// yet run are applied. Init.Initalize runs it before anything else reads the database.
    /// </summary>
    public class RestructureDatabase
    {
        public enum eRestructureType
        {
            Standard,
            ReRun,
            Schema,
            Data
        }

        public enum eRestructureResultType
        {
            Warning,
            Error
        }

        /// <summary>
        /// Progress for the front end: the version being applied, the pass, a message and a
        /// detail line.
        /// </summary>
        public delegate void RestructMessageCallback(int newDataVersion, eRestructureType restructurePass, string message, string extraMessage);

        /// <summary>
        /// Shows the warnings and errors of a restructure once it has finished.
        /// </summary>
        public delegate void RestructFeedbackForm(List<RestructureSingleResult> restructureInfo);

        public class RestructureSingleResult
        {
            public eRestructureResultType ResultType { get; private set; }
            public string Message { get; private set; }
            public Errors Error { get; private set; }

            /// <summary>
            /// The data version change (its hash) the result is about; empty for schema results.
            /// </summary>
            public string DataVersionReferingTo { get; set; } = string.Empty;

            public RestructureSingleResult(eRestructureResultType resultType, string message, Errors error)
            {
                ResultType = resultType;
                Message = message;
                Error = error;
            }
        }

        /// <summary>
        /// True when the schema check was stopped by the caller and the program must not load.
        /// </summary>
        public bool AbortLoad { get; private set; }

        /// <summary>
        /// Runs the data version changes only; used once a new database has been created, when
        /// its schema is known to be current.
        /// </summary>
        public RestructureDatabase()
        {
            new DataVersionManager().Run(null, delegate (List<RestructureSingleResult> errors) { });
        }

        /// <summary>
        /// Validates the schema for the application type and fixes what can be fixed, then
        /// runs the data version changes. schemaManagerValidationDone, where given, sees the
        /// validated schema manager first: it may choose the issues to fix (SelectedForFix) and
        /// returns false to stop the load. Without it every fixable issue is fixed.
        /// </summary>
        public RestructureDatabase(RestructMessageCallback callback, RestructFeedbackForm feedbackFormCallback,
                                   eDatabaseTypeRequired applicationDatabaseType,
                                   Func<DatabaseSchemaManager, bool> schemaManagerValidationDone = null)
        {
            if (callback != null) callback(0, eRestructureType.Schema, "Checking the database structure", "");

            DatabaseSchemaManager schemaManager = new DatabaseSchemaManager(TContext.Current.DbConfig.DatabaseType, applicationDatabaseType);
            schemaManager.Validate();

            if (schemaManagerValidationDone != null)
            {
                if (!schemaManagerValidationDone(schemaManager))
                {
                    AbortLoad = true;
                    return;
                }
                schemaManager.FixSelected();
            }
            else
            {
                schemaManager.AutoFix();
            }

            List<RestructureSingleResult> results = new List<RestructureSingleResult>();
            foreach (SchemaIssueBase issue in schemaManager.FixErrors)
            {
                results.Add(new RestructureSingleResult(eRestructureResultType.Error, issue.Message + " " + issue.FixErrorMessage, Errors.None));
            }
            if (results.Count > 0 && feedbackFormCallback != null)
                feedbackFormCallback(results);

            new DataVersionManager().Run(callback, feedbackFormCallback ?? delegate (List<RestructureSingleResult> errors) { });
        }
    }
}
