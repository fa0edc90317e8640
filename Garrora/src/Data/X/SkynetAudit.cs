/*
 * Reads sync audit rows for jobs and answers three questions from them: the newest audit entry per
 * ObjectSyncGuid (optionally only among rows modified after a date), and the latest DateModified
 * for one origin. LoadDataSpecific copies the loaded columns into read-only properties. Action
 * parses the stored action text into TSkynetAudit.eActions on first read. The two subclasses below
 * differ from the base only in the CacheName value they return.
 */
using System;
using System.Collections;
using System.Data.Common;
using System.Text;

namespace Garrora.Data.X
{
    /// <summary>
    /// Shares table, search object and loading with XSkynetAudit; only the CacheName string
    /// differs, and the base returns "NA".
    /// </summary>
    public class XSkynetAudit_ServerDate : XSkynetAudit
    {
        public override string CacheName { get { return "XSkynetAudit.Skynet"; } }
    }

    public class XSkynetAudit_LocalDate : XSkynetAudit
    {
        public override string CacheName { get { return "XSkynetAudit.Local"; } }
    }

    public class XSkynetAudit : XBase
    {
        public virtual string CacheName { get { return "NA"; } }
        /// <summary>
        /// The static queries below name the skynetaudit table directly in their SQL; only
        /// GetLastModifiedDate goes through the TSkynetAudit metadata, as this property does.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TSkynetAudit)].DatabaseTable; } }
        public override Garrora.Search.TSearch GetSearchObject() { return new Search.TSkynetAuditSearch(); }

        [XField("ObjectSyncGuid")]
        public string ObjectSyncGuid { get; private set; }

        [XField("ObjectVersionGuid")]
        public string ObjectVersionGuid { get; private set; }

        [XField("Action")]
        public string ActionString { get; private set; }

        [XField("Origin")]
        public string Origin { get; private set; }

        /// <summary>
        /// Set after the first read even when nothing parsed, so _Action is computed at most once
        /// per instance and later reads return the cached value.
        /// </summary>
        private bool Action_CACHED;
        private TSkynetAudit.eActions _Action;

        [XPropertyDependency("this", new string[] { "ActionString" })]
        public TSkynetAudit.eActions Action
        {
            get
            {
                if (!Action_CACHED)
                {
                    // A null or empty ActionString skips parsing and leaves _Action at the enum's
                    // default value.
                    if (!string.IsNullOrEmpty(ActionString))
                    {
                        try
                        {
                            // Enum.Parse is case-sensitive here and also accepts numeric text;
                            // text matching neither throws, the catch discards the exception, and
                            // _Action keeps its default.
                            _Action = (TSkynetAudit.eActions)Enum.Parse(typeof(TSkynetAudit.eActions), ActionString);
                        }
                        // ReSharper disable once EmptyGeneralCatchClause
                        catch { }
                    }
                    Action_CACHED = true;
                }
                return _Action;
            }
        }

        /// <summary>
        /// The class declares no XForeignKey members, so there are no related objects to read;
        /// XRefrigerentSystem fills its override with ReadSingleton and ReadList calls instead.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {

        }

        /// <summary>
        /// Each requested column is matched by its database name; the Action column fills
        /// ActionString, not Action, and names not listed are ignored.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, System.Collections.Generic.List<FieldItem> nonXBaseFieldItems)
        {
            foreach (XBase.FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "ObjectSyncGuid":
                        this.ObjectSyncGuid = XAssignValue(this.ObjectSyncGuid, dr[fi.Ordinal]);
                        break;

                    case "ObjectVersionGuid":
                        this.ObjectVersionGuid = XAssignValue(this.ObjectVersionGuid, dr[fi.Ordinal]);
                        break;

                    case "Action":
                        this.ActionString = XAssignValue(this.ActionString, dr[fi.Ordinal]);
                        break;

                    case "Origin":
                        this.Origin = XAssignValue(this.Origin, dr[fi.Ordinal]);
                        break;
                }
            }
        }


        // Get the last audit entry since a given date for every job
        public static Hashtable GetLatestAuditPerObjectSyncGuidAfterDate(DateTime fromDate, bool? garrora4local)
        {
            // A null filter selects every origin. True selects only 'Garrora4Local', and false
            // selects everything else. The trailing AND joins this onto the fixed filters that
            // follow.
            string condition = "";
            if (garrora4local != null)
                condition = garrora4local.Value ? "(Origin='Garrora4Local') AND" : "(Origin<>'Garrora4Local') AND";

            // The date is formatted by the current database configuration and spliced into the SQL
            // text as a literal.
            string dat = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(fromDate);
            StringBuilder sql = new StringBuilder();

            sql.AppendLine("SELECT        ID");
            // row_number restarts at 1 for each ObjectSyncGuid and numbers the newest dateadded
            // first; the outer WHERE keeps row 1, giving one ID per ObjectSyncGuid. Rows with
            // equal dateadded have no defined order, so either may be kept.
            sql.AppendLine("FROM            (SELECT        ID, row_number() OVER (partition BY ObjectSyncGuid ");
            sql.AppendLine("                          ORDER BY dateadded DESC) AS rownumber");
            sql.AppendLine("FROM            skynetaudit");
            // The WHERE filters run before numbering, so the result is the newest row among those
            // modified strictly after fromDate, not the newest overall. Archived and deleted rows
            // are kept here, and the field list below adds Archived and Deleted.
            sql.AppendLine("WHERE       " + condition + " (objecttype = 'Garrora.Data.TJob') AND (DateModified > " + dat + ") AND (ObjectSyncGuid <> '') AND NOT (ObjectSyncGuid IS NULL) AND (__draft = 0) AND (queued = 0)) AS VLatestSkynetAuditResult");
            sql.AppendLine("WHERE        rownumber = 1");
            
            return new XSkynetAudit().GetHashtable<XSkynetAudit>(new System.Collections.Generic.List<string>() { "ID", "DateModified", "ObjectSyncGuid", "ObjectVersionGuid", "Action", "Archived", "Deleted" }, null, sql.ToString(), "ObjectSyncGuid");
        }

        // Get the last audit entry for every job
        public static Hashtable GetLatestAuditPerObjectSyncGuid(bool? garrora4local)
        {
            string condition = "";
            if (garrora4local != null)
                condition = garrora4local.Value ? "(Origin='Garrora4Local') AND" : "(Origin<>'Garrora4Local') AND";

            StringBuilder sql = new StringBuilder();

            sql.AppendLine("SELECT        ID");
            sql.AppendLine("FROM            (SELECT        ID, row_number() OVER (partition BY ObjectSyncGuid ");
            sql.AppendLine("                          ORDER BY dateadded DESC) AS rownumber");
            sql.AppendLine("FROM            skynetaudit");
            // Archived and deleted rows are removed before numbering, so if a job's newest audit
            // row is archived, its newest unarchived row is returned instead.
            sql.AppendLine("WHERE        " + condition + " (objecttype = 'Garrora.Data.TJob') AND (ObjectSyncGuid <> '') AND NOT (ObjectSyncGuid IS NULL) AND (__draft = 0) AND (archived = 0) AND (deleted = 0) AND (queued = 0)) AS VLatestSkynetAuditResult");
            sql.AppendLine("WHERE        rownumber = 1");

            return new XSkynetAudit().GetHashtable<XSkynetAudit>(new System.Collections.Generic.List<string>() { "ID", "DateModified", "ObjectSyncGuid", "ObjectVersionGuid", "Action" }, null, sql.ToString(), "ObjectSyncGuid");

        }


        public static DateTime GetLastModifiedDate (bool garrora4local)
        {
            // No null option here: true matches only Garrora4Local, while false uses <>, which in
            // SQL also excludes rows whose Origin is NULL.
            string condition = garrora4local ? "Origin='Garrora4Local'" : "Origin<>'Garrora4Local'";
            // MAX yields a single row, and it is NULL when no row matches the origin filter.
            return Sql.ExecuteSQLGetFirstValueDateTime(Sql.Format("select Max(DateModified) from {0} where "+condition, TConst.ObjectMetadata[typeof(TSkynetAudit)].DatabaseTable));
        }
    }
}
