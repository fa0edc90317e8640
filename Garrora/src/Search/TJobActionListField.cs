/*
 * Declares the searchable columns of the ActionList table and, in the nested Job class, of the
 * _JOB_Job table. Each string has the form label|type|table|column, with an optional fifth segment
 * naming a GUI render key such as a dropdown or a customer picker. The Job strings take their
 * table segment from jobJobTable, so they name the _JOB_Job alias and resolve only in a query that
 * joins that table.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;

namespace Garrora.Search
{
    public class TJobActionListField : TSearchableFieldClass
    {
        public const string actionListTable = "ActionList";
        /// <summary>
        /// Private, yet usable in the nested Job constants, because a nested class can read the
        /// private members of the class that contains it.
        /// </summary>
        private const string jobJobTable = "_JOB_Job";


		/// <summary>
		/// This formats is as follows: Description in GUI | type | fieldValue in database | databaseFieldName in database table | GUIRenderMethodKey
		/// </summary>

		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|ActionList|ID";
		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|ActionList|ForeignID";
		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|ActionList|ForeignTable";
		/// <summary>
		/// The fifth segment, JOB_ACTION_LISTS_DROPDOWN, is all that separates this TemplateID from
		/// the project and quote versions, whose strings are otherwise the same.
		/// </summary>
		[GarroraCanFilter(false, false)]
		public const string TemplateID = "Action List|(int)|ActionList|TemplateID|JOB_ACTION_LISTS_DROPDOWN";

		public class Job
		{
			/// <summary>
			/// The fields with a render key in Job use GarroraCanFilter(false, false), and those
			/// without one use the default form.
			/// </summary>
			[GarroraCanFilter(false, false)]
			public const string CompanyID = "Job Customer|(int)|" + jobJobTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
			[GarroraCanFilter(false, false)]
			public const string Complete = "Job Complete|(bool)|" + jobJobTable + "|Complete|BOOLEAN_YESNO_DROPDOWN";
			/// <summary>
			/// The member name differs from the column: JobNo reads the JobNumber column.
			/// </summary>
			[GarroraCanFilter]
			public const string JobNo = "Job No|(int)|" + jobJobTable + "|JobNumber";
			[GarroraCanFilter]
			public const string Prefix = "Job Prefix|(string)|" + jobJobTable + "|Prefix";
			[GarroraCanFilter]
			public const string OrderRef = "Job Customer Ref|(string)|" + jobJobTable + "|OrderRef";
			[GarroraCanFilter]
			public const string JobRef = "Job Our Ref|(string)|" + jobJobTable + "|JobRef";
			[GarroraCanFilter]
			public const string Title = "Job Title|(string)|" + jobJobTable + "|Title";
			[GarroraCanFilter]
			public const string CompleteDate = "Job Complete Date|(datetime)|" + jobJobTable + "|CompleteDate";
			[GarroraCanFilter]
			public const string StartDate = "Job Start Date|(datetime)|" + jobJobTable + "|StartDate";
			[GarroraCanFilter]
			public const string EndDate = "Job End Date|(datetime)|" + jobJobTable + "|EndDate";
			/// <summary>
			/// CategoryID, StatusID and FaultCodeID read the CategoryClassificationID,
			/// StatusClassificationID and FaultCodeClassificationID columns.
			/// </summary>
			[GarroraCanFilter(false, false)]
			public const string CategoryID = "Job Category|(int)|" + jobJobTable + "|CategoryClassificationID|JOBSHEET_CATEGORY_DROPDOWN";
			[GarroraCanFilter(false, false)]
			public const string StatusID = "Job Status|(int)|" + jobJobTable + "|StatusClassificationID|JOBSHEET_STATUS_DROPDOWN";
			[GarroraCanFilter(false, false)]
			public const string FaultCodeID = "Job Fault Code|(int)|" + jobJobTable + "|FaultCodeClassificationID|JOBSHEET_FAULTCODE_DROPDOWN";
		}

        public TJobActionListField()
        {

        }

    }
}
