/*
 * Declares the searchable columns of the ActionList table and, in the nested Project class, of the
 * _PROJECT_Project table, as label|type|table|column strings with an optional GUI render key.
 * TProjectActionListSearch always inner-joins _PROJECT_Project, so the Project fields resolve in
 * any search it builds, and only action lists tied to a project come back.
 */
using System;
using System.Collections.Generic;

namespace Garrora.Search
{
    public class TProjectActionListField : TSearchableFieldClass
    {
        public const string actionListTable = "ActionList";
        private const string projectProjectTable = "_PROJECT_Project";


		/// <summary>
		/// This formats is as follows: Description in GUI | type | fieldValue in database | databaseFieldName in database table | GUIRenderMethodKey
		/// </summary>

		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|ActionList|ID";
		[GarroraCanFilter(false, true)]
		public const string ForeignID = "ForeignID|(int)|ActionList|ForeignID";
		/// <summary>
		/// Typed (string) because ForeignTable holds a table name that the search compares against a
		/// string literal.
		/// </summary>
		[GarroraCanFilter(false, true)]
		public const string ForeignTable = "ForeignTable|(string)|ActionList|ForeignTable";
		/// <summary>
		/// This is the same TemplateID column as in the job and quote field classes; only the
		/// render key, PROJECT_ACTION_LISTS_DROPDOWN, differs.
		/// </summary>
		[GarroraCanFilter(false, false)]
		public const string TemplateID = "Action List|(int)|ActionList|TemplateID|PROJECT_ACTION_LISTS_DROPDOWN";

		public class Project
		{
			/// <summary>
			/// Only CompanyID in this class uses GarroraCanFilter(false, false). The other
			/// render-keyed fields below, such as Project Status and Responsible User, keep the
			/// default attribute, unlike the job fields.
			/// </summary>
			[GarroraCanFilter(false, false)]
			public const string CompanyID = "Project Customer|(int)|" + projectProjectTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
			[GarroraCanFilter]
			public const string ProjectDate = "Project Date|(datetime)|" + projectProjectTable + "|ProjectDate";
			[GarroraCanFilter]
			public const string TenderDate = "Tender Date|(datetime)|" + projectProjectTable + "|TenderDate";
			[GarroraCanFilter]
			public const string Description = "Description|(string)|" + projectProjectTable + "|Description";
			[GarroraCanFilter]
			public const string CustomerRef = "Customer Reference|(string)|" + projectProjectTable + "|CustomerRef";
			/// <summary>
			/// Ref and CustomerRef are separate columns, labelled Reference and Customer Reference.
			/// </summary>
			[GarroraCanFilter]
			public const string Ref = "Reference|(string)|" + projectProjectTable + "|Ref";
			[GarroraCanFilter]
			public const string ProjectStatusClassificationID = "Project Status|(int)|" + projectProjectTable + "|ProjectStatusClassificationID|PROJECT_STATUS_DROPDOWN";
			[GarroraCanFilter]
			public const string ProjectTypeClassificationID = "Project Type|(int)|" + projectProjectTable + "|ProjectTypeClassificationID|PROJECT_TYPE_DROPDOWN";
			[GarroraCanFilter]
			public const string StartDate = "Start Date|(datetime)|" + projectProjectTable + "|StartDate";
			[GarroraCanFilter]
			public const string EndDate = "End Date|(datetime)|" + projectProjectTable + "|EndDate";
			/// <summary>
			/// The member name and the column differ: Active reads the ActiveProject column, shown
			/// as a yes/no dropdown.
			/// </summary>
			[GarroraCanFilter]
			public const string Active = "Active|(bool)|" + projectProjectTable + "|ActiveProject|BOOLEAN_YESNO_DROPDOWN";
			[GarroraCanFilter]
			public const string Complete = "Complete|(bool)|" + projectProjectTable + "|Complete|BOOLEAN_YESNO_DROPDOWN";
			[GarroraCanFilter]
			public const string ResponsibleUserID = "Responsible User|(int)|" + projectProjectTable + "|ResponsibleUserID|STAFF_MEMBERS_DROPDOWN";
		}

        public TProjectActionListField()
        {

        }

    }
}
