/*
 * Declares the searchable columns of the Ticket table and, in the nested Comments class, the
 * PlainText column of _COMMENT_TicketComment, as label|type|table|column strings with an optional
 * GUI render key. TTicketSearch joins the comment table when Comments.CommentsPlainText is used,
 * and TTicketKBSearch tests the same nested class.
 */
using System;
using System.Reflection;
using System.Data.SqlClient;

namespace Garrora.Search
{
    public class TTicketField : TSearchableFieldClass
    {
		public const string ticketTable = "Ticket";
        private const string CommentsTable = "_COMMENT_TicketComment";

		/// <summary>
		/// This formats is as follows: Description in GUI | type | fieldValue in database | databaseFieldName in database table | GUIRenderMethodKey
		/// </summary>
		[GarroraCanFilter(false, true)]
		public const string ID = "ID|(int)|Ticket|ID";
		/// <summary>
		/// Description, TicketNumber and the three date fields end in a trailing '|', so their
		/// fifth segment is present but empty, while ID and DateModified simply have four segments.
		/// </summary>
		[GarroraCanFilter]
		public const string Description = "Description|(string)|Ticket|Description|";
		[GarroraCanFilter]
		public const string TicketNumber = "Ticket Number|(int)|Ticket|TicketNumber|";
        [GarroraCanFilter]
	    public const string DateAdded = "Date Added|(datetime)|Ticket|DateAdded|";
	    [GarroraCanFilter]
	    public const string CallDate = "Call Date|(datetime)|Ticket|CallDate|";
	    [GarroraCanFilter]
	    public const string ClosedDate = "Closed Date|(datetime)|Ticket|ClosedDate|";
		[GarroraCanFilter]
		public const string MissingKB = "Missing KB|(bool)|Ticket|MissingKB|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter]
		public const string MissingWiki = "Missing Wiki|(bool)|Ticket|MissingWiki|BOOLEAN_YESNO_DROPDOWN";
		[GarroraCanFilter(false, true)]
        public const string DateModified = "Date Modified|(datetime)|Ticket|DateModified";
		[GarroraCanFilter(false, true)]
        public const string ModifiedUserID = "Modified User ID|(int)|Ticket|ModifiedUserID";
		/// <summary>
		/// Typed (int?), the only nullable type in this class; ReporterUserID uses the same
		/// USER_DROPDOWN key but is a plain (int).
		/// </summary>
		[GarroraCanFilter(false, false)]
		public const string AssignedUserID = "Assigned User|(int?)|Ticket|AssignedUserID|USER_DROPDOWN";
		[GarroraCanFilter(false, false)]
		public const string ReporterUserID = "Reporter|(int)|Ticket|ReporterUserID|USER_DROPDOWN";
	    [GarroraCanFilter(false, false)]
		public const string StatusClassificationID = "Status|(int)|Ticket|StatusClassificationID|TICKET_STATUS_DROPDOWN";
		[GarroraCanFilter(false, false)]
		public const string TypeClassificationID = "Type|(int)|Ticket|TypeClassificationID|TICKET_TYPE_DROPDOWN";
		[GarroraCanFilter(false, false)]
		public const string ProductComponentID = "Component|(int)|Ticket|ProductComponentID|TICKET_COMPONENT_DROPDOWN";
		[GarroraCanFilter(false, false)]
		public const string TeamClassificationID = "Team|(int)|Ticket|TeamClassificationID|TICKET_TEAM_DROPDOWN";
		[GarroraCanFilter(false, false)]
		public const string ResolutionClassificationID = "Resolution Type|(int)|Ticket|ResolutionClassificationID|TICKET_RESOLUTION_DROPDOWN";
		/// <summary>
		/// Resolution uses GarroraCanFilter(false, false) like the dropdown fields, but it has no
		/// render key.
		/// </summary>
		[GarroraCanFilter(false, false)]
		public const string Resolution = "Resolution|(string)|Ticket|Resolution";
		[GarroraCanFilter(false, false)]
		public const string CompanyID = "Customer|(int)|Ticket|CompanyID|CUSTOMER_SELECT_BUTTON";
		/// <summary>
		/// ContactID has no render key and uses (false, true), like ID, DateModified and
		/// ModifiedUserID.
		/// </summary>
		[GarroraCanFilter(false, true)]
		public const string ContactID = "ContactID|(int)|Ticket|ContactID";
		[GarroraCanFilter(false, false)]
		public const string ProductID = "Product|(int)|Ticket|ProductID|TICKET_PRODUCT_DROPDOWN";
		[GarroraCanFilter(false, false)]
		public const string PriorityClassificationID = "Priority|(string)|Ticket|PriorityClassificationID|TICKET_PRIORITY_DROPDOWN";

        public class Comments
        {
            /// <summary>
            /// Typed (text) rather than (string), the only such type in this class; TTicketKBField
            /// declares the same string in its own Comments class.
            /// </summary>
            [GarroraCanFilter]
            public const string CommentsPlainText = "Comments|(text)|" + CommentsTable + "|PlainText";
        }

        public TTicketField()
        {
        }

    }
}
