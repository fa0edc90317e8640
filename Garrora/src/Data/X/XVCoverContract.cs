/*
 * XVCoverContract reads rows of the VCoverContract view into private-set report fields: company,
 * contract type classification and its description, dates, and the suspended flag. CreateView
 * builds that view on SQL Server by joining Contract to the Classification rows under one fixed
 * parent, keeping only live contracts that have a company. LoadDataSpecific receives a reader and
 * the field items XBase leaves to it, and copies each recognised column into its property by field
 * name. GetSearchObject supplies the matching search type.
 */
using System;
using System.Collections.Generic;
using Garrora.Search;
using Core;

namespace Garrora.Data.X
{
    public class XVCoverContract : XBase
    {
        /// <summary>
        /// The bracketed name matches the view CreateView creates and is what GetDatabaseTableName
        /// returns.
        /// </summary>
        public const string VCoverContractsDatabaseTable = "[VCoverContract]";

        protected override string GetDatabaseTableName
        {
            get
            {
                return VCoverContractsDatabaseTable;                
            }
        }
        
        #region Fields
        /// <summary>
        /// Each XField string is the column name that the switch in LoadDataSpecific matches on, so
        /// the two must be changed together.
        /// </summary>
        [GarroraReportOptions(true, false, "CompanyID")]
        [XField("CompanyID")]
        [XGroupable()]
        public int CompanyID { get; private set; }

        /// <summary>
        /// This column holds the classification id, which the view joins to Classification.ID.
        /// </summary>
        [GarroraReportOptions(true, false, "Contract Type Classification ID")]
        [XField("ContractTypeClassification")]
        [XGroupable()]
        public int ContractTypeClassificationID { get; private set; }

        /// <summary>
        /// The description comes from the joined Classification row, not from the contract itself.
        /// </summary>
        [GarroraReportOptions(true, false, "Contract Type Classification Description")]
        [XField("Description")]
        [XGroupable()]
        public string ContractTypeClassificationDescription { get; private set; }

        [GarroraReportOptions(false, false, "Start Date")]
        [XField("StartDate")]
        public DateTime? StartDate { get; private set; }

        [GarroraReportOptions(false, false, "End Date")]
        [XField("EndDate")]
        public DateTime? EndDate { get; private set; }

        /// <summary>
        /// This reads the SuspendContract column; the property name differs from the column name.
        /// </summary>
        [GarroraReportOptions(false, false, "Suspend Contract")]
        [XField("SuspendContract")]
        public bool ContractSuspended { get; private set; }
        #endregion

        #region Required
        public override TSearch GetSearchObject()
        {
            return new VCoverContractSearch();
        }

        /// <summary>
        /// Dispatches on each FieldName and uses its Ordinal to index the reader. Names missing
        /// from the switch are ignored. Each XAssignValue call is given the property's current
        /// value along with the raw column value.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "CompanyID":
                        CompanyID = XAssignValue(CompanyID, dr[fi.Ordinal]);
                        break;

                    case "ContractTypeClassification":
                        ContractTypeClassificationID = XAssignValue(ContractTypeClassificationID, dr[fi.Ordinal]);
                        break;

                    case "Description":
                        ContractTypeClassificationDescription = XAssignValue(ContractTypeClassificationDescription, dr[fi.Ordinal]);
                        break;

                    case "StartDate":
                        StartDate = XAssignValue(StartDate, dr[fi.Ordinal]);
                        break;

                    case "EndDate":
                        EndDate = XAssignValue(EndDate, dr[fi.Ordinal]);
                        break;

                    case "SuspendContract":
                        ContractSuspended = XAssignValue(ContractSuspended, dr[fi.Ordinal]);
                        break;
                }
            }
        }

        #endregion

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        /// <summary>
        /// Only SQL Server gets the view; other database types create nothing. It runs a plain
        /// CREATE VIEW, so the view must not already exist.
        /// </summary>
        public static void CreateView()
        {
            if (TContext.Current.DbConfig.DatabaseType == eDatabaseType.SQLServer)
            {
                // The inner query keeps classifications with one fixed ParentID. Because of the
                // inner join, a contract whose type is not under that parent is dropped. The outer
                // filter keeps contracts with CompanyID above 0 that are not archived, deleted or
                // draft, and whose Queued is null or 0. For example, a contract with Archived = 1
                // is excluded.
                Sql.Execute("CREATE VIEW [dbo].[VCoverContract] AS SELECT        dbo.Contract.ID, dbo.Contract.CompanyID, dbo.Contract.ContractTypeClassification, Classification.Description, dbo.Contract.StartDate, dbo.Contract.EndDate, dbo.Contract.SuspendContract, dbo.Contract.Archived,                           dbo.Contract.Deleted, dbo.Contract.__Draft, dbo.Contract.Queued FROM            dbo.Contract INNER JOIN                              (SELECT        ID, ParentID, Description, ClassificationType, FreeType, FreeNumericFormat, AllowUserValues, Internal, ParentClassifications, DateAdded, DateModified, AddedUserID, ModifiedUserID, Archived, Deleted, Demo,                                                          VersionNumber, Grouping, CurrentVersion, v3ID, v3Table, __KeyGUID, __Draft, __DraftDate, ReadOnly, SyncGUID, SyncVersionGUID, SyncPreviousVersionGUID, SyncStatus, CreatedBySystem, DefaultValue,                                                          Queued, PreviouslyAllocatedID, OriginatorDBGUID, Colour, RemoteHideForEngineer, RemoteHideForCustomer, [Order], SentToCloud, ReceivedByCloud, SentToCloudEngineers, AddedAgent, ModifiedAgent,                                                          InternalIdentifier, SentToCloudAll, AddedUserIDNonSystem, ModifiedUserIDNonSystem                                FROM            dbo.Classification AS Classification_1                                WHERE(ParentID = 575)) AS Classification ON dbo.Contract.ContractTypeClassification = Classification.ID WHERE(dbo.Contract.CompanyID > 0) AND(dbo.Contract.Archived = 0) AND(dbo.Contract.Deleted = 0) AND(dbo.Contract.__Draft = 0) AND(dbo.Contract.Queued IS NULL OR               dbo.Contract.Queued = 0)");
            }
        }
    }
}
