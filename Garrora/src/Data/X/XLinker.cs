/*
 * Builds and loads link records that join two rows, each named by a table name and an integer ID,
 * together with a reason. The three public list methods differ only in which side of the link must
 * match the given table and ID: the Table1 side, the Table2 side, or either. Each passes a
 * select-IDs query from GetLinkerSQL to GetList. LoadDataSpecific fills the four raw columns from
 * a data reader. The report properties read through the joined Job and fall back to empty values
 * when it is absent.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;

namespace Garrora.Data.X
{
    public class XLinker : XBase
    {
        #region XProperties

        /// <summary>
        /// Each Job-based property below returns the joined Job's value when Job is loaded, and
        /// otherwise an empty string (null for the date properties), so a linker without a job
        /// never dereferences null; the dependency attribute names the Job member that the property
        /// reads.
        /// </summary>
        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, false, "Company")]
        [XPropertyDependency("Job", new string[] { "CompanyName" })]
        public string JobCompanyName
        {
            get
            {
                if (Job != null)
                {
                    return Job.CompanyName;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Location Company")]
        [XPropertyContext(ePropertyContext.JobSheet)]
        [XPropertyDependency("Job", new string[] { "LocationCompanyName" })]
        public string JobLocationCompanyName
        {
            get
            {
                if (Job != null)
                {
                    return Job.LocationCompanyName;
                }
                return "";
            }
        }

        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, true, "Job Title")]
        [XPropertyDependency("Job", new string[] { "Title" })]
        public string JobTitle
        {
            get
            {
                if (Job != null)
                {
                    return Job.Title;
                }
                return "";
            }
        }

        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, true, "Job Start Date")]
        [XPropertyDependency("Job", new string[] { "StartDate" })]
        public DateTime? JobStartDate
        {
            get
            {
                if (Job != null)
                {
                    return Job.StartDate;
                }
                return null;
            }
        }

        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, true, "Job End Date")]
        [XPropertyDependency("Job", new string[] { "EndDate" })]
        public DateTime? JobEndDate
        {
            get
            {
                if (Job != null)
                {
                    return Job.EndDate;
                }
                return null;
            }
        }

        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, true, "Job Status")]
        [XPropertyDependency("Job", new string[] { "StatusDescription" })]
        public string JobStatus
        {
            get
            {
                if (Job != null)
                {
                    return Job.StatusDescription;
                }
                return "";
            }
        }

        [XPropertyContext(ePropertyContext.JobSheet)]
        [GarroraReportOptions(true, false, "Job Fault Code")]
        [XPropertyDependency("Job", new string[] { "FaultCodeClassificationDescription" })]
        public string JobFaultCode
        {
            get
            {
                if (Job != null)
                {
                    return Job.FaultCodeClassificationDescription;
                }
                return "";
            }
        }

        #endregion XProperties

        /// <summary>
        /// Looks the table name up in the shared metadata keyed by the TLinker type rather than by
        /// this class.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TLinker)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TLinkerSearch();
        }

        #region Properties

        [XField("Table1")]
        public string Table1
        {
            get;
            private set;
        }

        [XField("ID1")]
        public int ID1
        {
            get;
            private set;
        }

        [XField("Table2")]
        public string Table2
        {
            get;
            private set;
        }

        [XField("ID2")]
        public int ID2
        {
            get;
            private set;
        }

        /// <summary>
        /// The attribute ties Job to ID1 with an inner join and the Active read option, so the job
        /// is found only through the Table1 side of the link.
        /// </summary>
        [XForeignKey("Job", "ID", "ID1", eXReadOption.Active, eXJoinType.INNER)]
        public XJob Job
        {
            get;
            private set;
        }
        #endregion Properties

        /// <summary>
        /// Reads the related Job into this object under the name "Job", which matches the Job
        /// property; the dependency attributes above also refer to "Job".
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XLinker, XJob>(path, stuff, "Job", true);
        }

        /// <summary>
        /// Assigns only the four columns this class declares; a field name that matches none of
        /// them is skipped, and continue stops the remaining name checks once one matches.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem nonFieldItemItem in nonXBaseFieldItems)
            {
                if (nonFieldItemItem.FieldName == "Table1")
                {
                    Table1 = XAssignValue(Table1, dr[nonFieldItemItem.Ordinal]);
                    continue;
                }
                if (nonFieldItemItem.FieldName == "Table2")
                {
                    Table2 = XAssignValue(Table2, dr[nonFieldItemItem.Ordinal]);
                    continue;
                }
                if (nonFieldItemItem.FieldName == "ID1")
                {
                    ID1 = XAssignValue(ID1, dr[nonFieldItemItem.Ordinal]);
                    continue;
                }
                if (nonFieldItemItem.FieldName == "ID2")
                {
                    ID2 = XAssignValue(ID2, dr[nonFieldItemItem.Ordinal]);
                }
            }
        }


        /// <summary>
        /// Matches links whose Table2 and ID2 equal the given table and ID, with the given reason.
        /// </summary>
        public List<XLinker> GetXList_Table2_Source(
            string foreignTable,
            int foreignID,
            TLinker.eLinkReason reason,
            List<string> requiredProperties
        )
        {
            return GetList<XLinker>(requiredProperties, null, GetLinkerSQL(foreignTable, foreignID, reason, TableSource.Table2), null);
        }

        /// <summary>
        /// Matches links whose Table1 and ID1 equal the given table and ID, with the given reason.
        /// </summary>
        public List<XLinker> GetXList_Table1_Source(
            string foreignTable,
            int foreignID,
            TLinker.eLinkReason reason,
            List<string> requiredProperties
        )
        {
            return GetList<XLinker>(requiredProperties, null, GetLinkerSQL(foreignTable, foreignID, reason, TableSource.Table1), null);
        }

        /// <summary>
        /// Matches links where either side equals the given table and ID, with the given reason.
        /// </summary>
        public List<XLinker> GetXList(
            string foreignTable,
            int foreignID,
            TLinker.eLinkReason reason,
            List<string> requiredProperties
        )
        {
            return GetList<XLinker>(requiredProperties, null, GetLinkerSQL(foreignTable, foreignID, reason, TableSource.Both), null);
        }

        private enum TableSource
        {
            Table1,
            Table2,
            Both
        }

        /// <summary>
        /// Picks a where clause by side, appends a fragment and fills the placeholders. For
        /// example, table "Job", id 42 and Both give Table1= 'Job' and ID1 = 42, or Table2= 'Job'
        /// and ID2 = 42, inside one parenthesised group, followed by the Reason test.
        /// </summary>
        private string GetLinkerSQL(string table, int id, TLinker.eLinkReason reason, TableSource source)
        {
            string SQL = "";
            switch (source)
            {
                case TableSource.Table1:
                    SQL = "select ID from Linker " +
                         " where Linker.Table1= '{0}' and Linker.ID1 = {1} and Reason='{2}'";
                    break;
                case TableSource.Table2:
                    SQL = "select ID from Linker " +
                         " where Linker.Table2= '{0}' and Linker.ID2 = {1} and Reason='{2}'";
                    break;
                // AND binds tighter than OR, so each table and ID pair is tested together and the
                // parentheses keep the Reason test applied to both alternatives.
                case TableSource.Both:
                    SQL = "select ID from Linker " +
                         " where (Linker.Table1= '{0}' and Linker.ID1 = {1} or Linker.Table2= '{0}' and Linker.ID2 = {1}) and Reason='{2}'";
                    break;
            }

            // The fragment comes from Sql.Format using the TLinker table name and is appended
            // after the where clause text.
            var del = Sql.Format("{!dad}", true, TLinker.DatabaseTableName);
            SQL = SQL + del;
            // Placeholders {0} and {1} occur twice in the Both clause, so both occurrences receive
            // the same table and ID.
            SQL = Sql.Format(false, SQL, table, id, reason);

            return SQL;
        }
    }
}
