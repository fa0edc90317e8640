/*
 * Declares the searchable fields of the job and engineer-planning view as pipe-separated strings:
 * label, type in parentheses, table, column, and an optional selector key. XASearchMapping pairs
 * each field with the matching string of the job search class, the planning search class, or both.
 * The JobID field joins the two sources: a job's ID pairs with a planning entry's ForeignID. Most
 * combined fields name the JobEngineerPlanning table. The status-classification fields name
 * _STATUS_Classification in every string.
 */
using System;

namespace Garrora.Data.X.Amalgamation.Search
{
    /// <summary>
    /// Combines jobs with engineer schedule entries. Fields given GarroraCanFilter(false, true)
    /// are the identifying and link fields; the rest are ordinary filters.
    /// </summary>
    public class XAJobEngineerPlanningField : Garrora.Search.TSearchableFieldClass
    {
        // Actual Tables
        const string jobEngineerTable = "JobEngineerPlanning";
        /// <summary>
        /// Same name as the table segment written literally in the status-classification field
        /// strings below, so renaming one means changing the others too.
        /// </summary>
        const string statusClassificationTable = "_STATUS_Classification";

        // Searchable Fields
        [XASearchMapping(typeof(Garrora.Search.TJobField), "ID|(int)|Job|ID")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "ForeignID|(string)|EngineerPlanning|ForeignID")]
        [GarroraCanFilter(false, true)]
        public const String JobID = "JobID|(int)|JobEngineerPlanning|JobID";

        /// <summary>
        /// Only a planning mapping is declared for PlanningID and ForeignTable; no job mapping is
        /// given.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "ID|(string)|EngineerPlanning|ID")]
        [GarroraCanFilter(false, true)]
        public const String PlanningID = "PlanningID|(int)|JobEngineerPlanning|PlanningID";

        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "ForeignTable|(string)|EngineerPlanning|ForeignTable")]
        [GarroraCanFilter(false, true)]
        public const String ForeignTable = "ForeignTable|(string)|JobEngineerPlanning|ForeignTable";

        [XASearchMapping(typeof(Garrora.Search.TJobField), "Start Date|(datetime)|Job|StartDate")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "Start Date|(datetime)|EngineerPlanning|StartDate")]
        [GarroraCanFilter()]
        public const String StartDate = "StartDate|(datetime)|JobEngineerPlanning|StartDate";

        [XASearchMapping(typeof(Garrora.Search.TJobField), "End Date|(datetime)|Job|EndDate")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "End Date|(datetime)|EngineerPlanning|EndDate")]
        [GarroraCanFilter()]
        public const String EndDate = "EndDate|(datetime)|JobEngineerPlanning|EndDate";

        /// <summary>
        /// For jobs, the engineer comes through the related planning table and is typed (int?).
        /// Planning entries carry ContactID themselves as (int). Both use the engineer dropdown
        /// key.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TJobField), "Engineer|(int?)|_ENGINEERPLANNING_EngineerPlanning|ContactID|ENGINEER_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "Engineer|(int)|EngineerPlanning|ContactID|ENGINEER_DROPDOWN")]
        [GarroraCanFilter()]
        public const String EngineerID = "EngineerID|(int)|JobEngineerPlanning|EngineerID";

        /// <summary>
        /// Status, category and fault code come from the job itself for jobs, and from the linked
        /// _JOB_Job table for planning entries. Of the planning mappings, only status carries a
        /// dropdown key.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TJobField), "Status|(int)|Job|StatusClassificationID|JOBSHEET_STATUS_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "Job Status|(int)|_JOB_Job|StatusClassificationID|JOBSHEET_STATUS_DROPDOWN")]
        [GarroraCanFilter()]
        public const String StatusID = "StatusID|(int)|JobEngineerPlanning|StatusID";

        [XASearchMapping(typeof(Garrora.Search.TJobField), "Category|(int)|Job|CategoryClassificationID|JOBSHEET_CATEGORY_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "Job Category|(int)|_JOB_Job|CategoryClassificationID")]
        [GarroraCanFilter()]
        public const String CategoryID = "CategoryID|(int)|JobEngineerPlanning|CategoryID";

        [XASearchMapping(typeof(Garrora.Search.TJobField), "Fault Code|(int)|Job|FaultCodeClassificationID|JOBSHEET_FAULTCODE_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "Job Fault Code|(int)|_JOB_Job|FaultCodeClassificationID")]
        [GarroraCanFilter()]
        public const String FaultCodeID = "FaultCodeID|(int)|JobEngineerPlanning|FaultCodeID";

        /// <summary>
        /// For planning entries, completion is read from the linked job. Both mappings use the
        /// yes/no dropdown key.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TJobField), "Complete|(bool)|Job|Complete|BOOLEAN_YESNO_DROPDOWN")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "Complete|(bool)|_JOB_Job|Complete|BOOLEAN_YESNO_DROPDOWN")]
        [GarroraCanFilter()]
        public const String Complete = "Complete|(bool)|JobEngineerPlanning|Complete";

        /// <summary>
        /// These three status-classification fields use the same string in the combined field and
        /// in both mappings, since each reads _STATUS_Classification directly.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TJobField), "ID|(int)|_STATUS_Classification|ID")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "ID|(int)|_STATUS_Classification|ID")]
        [GarroraCanFilter(false, true)]
        public const String StatusClassificationID = "ID|(int)|_STATUS_Classification|ID";

        /// <summary>
        /// The remote-hide flags, like the status ID, are marked GarroraCanFilter(false, true) and
        /// have no dropdown key.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TJobField), "RemoteHideForEngineer|(bool)|_STATUS_Classification|RemoteHideForEngineer")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "RemoteHideForEngineer|(bool)|_STATUS_Classification|RemoteHideForEngineer")]
        [GarroraCanFilter(false, true)]
        public const String RemoteHideForEngineer = "RemoteHideForEngineer|(bool)|_STATUS_Classification|RemoteHideForEngineer";
        
        [XASearchMapping(typeof(Garrora.Search.TJobField), "RemoteHideForCustomer|(bool)|_STATUS_Classification|RemoteHideForCustomer")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "RemoteHideForCustomer|(bool)|_STATUS_Classification|RemoteHideForCustomer")]
        [GarroraCanFilter(false, true)]
        public const String RemoteHideForCustomer = "RemoteHideForCustomer|(bool)|_STATUS_Classification|RemoteHideForCustomer";

        /// <summary>
        /// Both mappings read the Grouping column of _LOCATIONADDRESS_Address. The job side labels
        /// it as a location-address choice with a select-button key; the planning side gives only
        /// the bare column.
        /// </summary>
        [XASearchMapping(typeof(Garrora.Search.TJobField), "Location Address <use existing>|(int)|_LOCATIONADDRESS_Address|Grouping|COMPANY_ADDRESS_SELECT_BUTTON")]
        [XASearchMapping(typeof(Garrora.Search.TEngineerPlanningField), "Grouping|(int)|_LOCATIONADDRESS_Address|Grouping")]
        [GarroraCanFilter(false, true)]
        public const String JobLocationAddressGrouping = "LocationAddressGrouping|(int)|JobEngineerPlanning|LocationAddressGrouping";
    }
}
