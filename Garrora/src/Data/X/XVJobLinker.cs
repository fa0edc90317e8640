/*
 * Maps rows of a view that presents the Linker table from a job's side. A link holds two ends
 * (ID1/Table1 and ID2/Table2), and whichever end is '[Job]' becomes JobID while the other end
 * becomes ForeignID and ForeignTable. The Job foreign key feeds a set of pass-through properties
 * that return an empty string or null when Job is absent. CreateView and DropView build and remove
 * the view. On Access they use two separate views, one per orientation; on other databases they
 * use one view that unions both orientations.
 */
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Data.X.Interfaces;
using Garrora.Search;

namespace Garrora.Data.X
{
    /// <summary>
    /// A representation of the VJobLinker view in the database.
    /// </summary>
	public class XVJobLinker : XBase, IVLinker, IXView
	{
		/// <summary>
		/// Shares the static DatabaseTableName, so queries use the same view name that the
		/// non-Access branches of CreateView and DropView create and drop.
		/// </summary>
		protected override string GetDatabaseTableName
		{
			get
			{
                return DatabaseTableName;
			}
		}

        public static string DatabaseTableName
        {
            get
            {
                // Keyed on this class's own type, unlike lookups keyed on a separate table type.
                return TConst.ObjectMetadata[typeof(XVJobLinker)].DatabaseTable;
            }
        }

		public Garrora.Data.SchemaManagement.Schemas.SchemaBase GetSchema()
		{
			// A view schema generic over this class, so the schema is built from XVJobLinker
			// itself.
			return new Garrora.Data.SchemaManagement.Schemas.XViewSchema<XVJobLinker>();
		}


		public override Garrora.Search.TSearch GetSearchObject()
		{
			return new VJobLinkerSearch();
		}

        /// <summary>
        /// The job end of the link, taken from ID2 or ID1 depending on which side holds '[Job]'.
        /// </summary>
        [XField("JobID")]
        public int JobID { get; private set; }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }


        /// <summary>
        /// Holds the Table1 or Table2 value of the non-job end, so callers can tell what kind of
        /// record ForeignID refers to.
        /// </summary>
        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("Reason")]
        public string Reason { get; private set; }

		
        /// <summary>
        /// Allows access to the Job foreign key
        /// </summary>
		[XForeignKey("Job", "ID", "JobID", eXReadOption.Active, eXJoinType.LEFT, "")]
		public XJob Job { get; private set; }


        /// <summary>
        /// field : JobCategory
        /// </summary>
        [XPropertyDependency("Job", "CategoryString")]
        public string JobCategory { get { return Job == null ? "" : Job.CategoryString; } }

        /// <summary>
        /// field : JobNumber
        /// </summary>
        [XPropertyDependency("Job", "JobNumber")]
        public int? JobNumber { get { return Job == null ? (int?)null : Job.JobNumber; } }

        /// <summary>
        /// field : JobNumberPrefixed
        /// </summary>
        [XPropertyDependency("Job", "FullJobNumber")]
        public string JobNumberPrefixed { get { return Job == null ? null : Job.FullJobNumber; } }
        /// <summary>
        /// field : LocationAddressOneLine
        /// </summary>
        [XPropertyDependency("Job", "LocationAddressOneLine")]
        public string LocationAddressOneLine { get { return Job == null ? "" : Job.LocationAddressOneLine; } }

        /// <summary>
        /// field : LocationAddressDescriptionAndAddressOneLine
        /// </summary>
        [XPropertyDependency("Job", "LocationAddressDescriptionAndAddressOneLine")]
        public string LocationAddressDescriptionAndAddressOneLine { get { return Job == null ? "" : Job.LocationAddressDescriptionAndAddressOneLine; } }

        /// <summary>
        /// field : LocationAddressDescription
        /// </summary>
        [XPropertyDependency("Job", "LocationAddressDescription")]
        public string LocationAddressDescription { get { return Job == null ? "" : Job.LocationAddressDescription; } }

        /// <summary>
        /// field : JobTotalCost
        /// </summary>
        [XPropertyDependency("Job", "TotalStoredCost")]
        public decimal? JobTotalCost { get { return Job == null ? (decimal?)null : Job.TotalStoredCost; } }
        
        /// <summary>
        /// field : JobExchangeRate
        /// </summary>
        [XPropertyDependency("Job", "ExchangeRate")]
        public decimal? JobExchangeRate { get { return Job == null ? (decimal?)null : Job.ExchangeRate; } }

        /// <summary>
        /// field : JobCurrency
        /// </summary>
        [XPropertyDependency("Job", "Currency")]
        public XCurrency JobCurrency { get { return Job == null ? null : Job.Currency; } }

        /// <summary>
        /// field : JobTotal
        /// </summary>
        [XPropertyDependency("Job", "TotalStored")]
        public decimal? JobTotal { get { return Job == null ? (decimal?)null : Job.TotalStored; } }

        /// <summary>
        /// field : JobTotalTimeCost
        /// </summary>
        [XPropertyDependency("Job", "TotalTimeCost")]
        public decimal? JobTotalTimeCost { get { return Job == null ? (decimal?)null : Job.TotalTimeCost; } }

        /// <summary>
        /// field : JobCurrencyID
        /// </summary>
        [XPropertyDependency("Job", "CurrencyID")]
        public int? JobCurrencyID { get { return Job == null ? (int?)null : Job.CurrencyID; } }

        /// <summary>
        /// field : JobHoursUsedTotal
        /// </summary>
        [XPropertyDependency("Job", "JobHoursUsedTotal")]
        public decimal? JobHoursUsedTotal { get { return Job == null ? (decimal?)null : Job.JobHoursUsedTotal; } }

        /// <summary>
        /// field : JobTotalMaterialCostNativeCurrency
        /// </summary>
        [XPropertyDependency("Job", "TotalMaterialCostNativeCurrency")]
        public decimal? JobTotalMaterialCostNativeCurrency { get { return Job == null ? (decimal?)null : Job.TotalMaterialCostNativeCurrency; } }

        /// <summary>
        /// field : JobTotalMaterialCost
        /// </summary>
        [XPropertyDependency("Job", "TotalMaterialCost")]
        public decimal? JobTotalMaterialCost { get { return Job == null ? (decimal?)null : Job.TotalMaterialCost; } }

        #region Methods

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Reads the "Job" singleton, the same name given in the XForeignKey on the Job
            // property, with this class and XJob as the type arguments.
            ReadSingleton<XVJobLinker, XJob>(path, stuff, "Job", true);
        }

        /// <summary>
        /// Sets only the four field-backed properties; Job is not assigned here, and field names
        /// without a case are skipped.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            //Loop through any property that represents a field in this view/table. Load it's value from the data reader
            foreach (FieldItem fieldItem in nonXBaseFieldItems)
            {
                //set the x object property value
                switch (fieldItem.FieldName)
                {
                    case "JobID":
                        JobID = XBase.XAssignValue(JobID, dr[fieldItem.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XBase.XAssignValue(ForeignID, dr[fieldItem.Ordinal]);
                        break;

                    case "ForeignTable":
                        ForeignTable = XBase.XAssignValue(ForeignTable, dr[fieldItem.Ordinal]);
                        break;

                    case "Reason":
                        Reason = XBase.XAssignValue(Reason, dr[fieldItem.Ordinal]);
                        break;
                }
            }
        }

        /// <summary>
        /// Uses the current context's connection spec and eMajorFlavour.Base.
        /// </summary>
        public void CreateView()
        {
            CreateView(TContext.Current.DbConfig.CurrentConnectionSpec, Core.eMajorFlavour.Base);
        }

        /// <summary>
        /// Covers links stored with the job in the second slot: ID2 becomes JobID and ID1/Table1
        /// become the foreign end. Rows that are deleted, archived, drafts or queued are excluded,
        /// and a NULL queued value counts as not queued.
        /// </summary>
        public void CreateView1(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            string sql =
                "create view [VJobLinker1] as " +
                "SELECT ID, ID2 AS JobID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table2 = '[Job]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL) ";

            Sql.Execute(sql);   
        }

        /// <summary>
        /// Mirror of CreateView1 for links stored with the job in the first slot: ID1 becomes JobID
        /// and ID2/Table2 become the foreign end, under the same filters.
        /// </summary>
        public void CreateView2(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            string sql =
                "create view [VJobLinker2] as " +
                "SELECT ID, ID1 AS JobID, ID2 AS ForeignID, Table2 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table1 = '[Job]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL)";
            
            Sql.Execute(sql);  
        }

        public void CreateView(string connectionSpec, Core.eMajorFlavour majorFlavour)
        {
            // Access creates the two halves as separate views, and the early return skips the
            // union view entirely, so an Access database has VJobLinker1 and VJobLinker2 but no
            // combined view.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                CreateView1(connectionSpec, majorFlavour);   
                CreateView2(connectionSpec, majorFlavour);

                return;
            }

            // Example: a row with Table1='[Job]', ID1=7, Table2='[Task]', ID2=12 matches only the
            // second SELECT and gives JobID 7, ForeignID 12, ForeignTable '[Task]'. A row linking
            // job 7 to job 9 matches both SELECTs and appears twice with the ends swapped, because
            // the two result rows differ. UNION removes only exact duplicates, such as a job
            // linked to itself, where both SELECTs produce the same row.
            string sql =
                "create view " + DatabaseTableName + " as " +    
                "SELECT ID, ID2 AS JobID, ID1 AS ForeignID, Table1 AS ForeignTable, Reason " +
                "FROM Linker " +
                "WHERE table2 = '[Job]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL) " +
                "UNION " +
                "SELECT ID, ID1 AS JobID, ID2 AS ForeignID, Table2 AS ForeignTable , Reason " +
                "FROM Linker " +
                "WHERE table1 = '[Job]' AND [deleted] = 0 AND [archived] = 0 AND [__draft] = 0 AND ([queued] = 0 OR " +
                "[queued] IS NULL)";

            Sql.Execute(sql);
        }

        /// <summary>
        /// Uses the current context's connection spec, as the parameterless CreateView does.
        /// </summary>
        public void DropView()
        {
            DropView(TContext.Current.DbConfig.CurrentConnectionSpec);
        }

        public void DropView(string connectionSpec)
        {
            // Follows the same Access split as CreateView, so each view created on that database
            // type is dropped by name.
            if (TContext.FindByConnectionSpecName(connectionSpec).DbConfig.DatabaseType == Core.eDatabaseType.Access)
            {
                Sql.Execute("drop view [VJobLinker1]", false);
                Sql.Execute("drop view [VJobLinker2]", false);

                return;
            }

            // Other databases hold a single union view under the metadata name.
            Sql.Execute("drop view " + DatabaseTableName, false);
        }

        #endregion
    }
}
