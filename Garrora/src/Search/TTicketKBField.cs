/*
 * Declares the searchable columns of the TicketKB table and, in Comments, the PlainText column of
 * _COMMENT_TicketComment. The labels here are the column names themselves, and none of the (false,
 * false) fields has a render key, unlike in TTicketField.
 */
using System.Data.SqlClient;

namespace Garrora.Search
{
    public class TTicketKBField : TSearchableFieldClass
    {
        public const string ticketKBTable = "TicketKB";
        private const string CommentsTable = "_COMMENT_TicketComment";
        /// <summary>
        /// This formats is as follows: Description in GUI | type | fieldValue in database | databaseFieldName in database table | GUIRenderMethodKey
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|TicketKB|ID";
        [GarroraCanFilter(false, false)]
        public const string OwnerUserID = "OwnerUserID|(int)|TicketKB|OwnerUserID";
        [GarroraCanFilter(false, false)]
        public const string StatusClassificationID = "StatusClassificationID|(int)|TicketKB|StatusClassificationID";
        [GarroraCanFilter(false, false)]
        public const string CategoryClassificationID = "CategoryClassificationID|(int)|TicketKB|CategoryClassificationID";
        [GarroraCanFilter(false, false)]
        public const string TypeClassificationID = "TypeClassificationID|(int)|TicketKB|TypeClassificationID";
        [GarroraCanFilter(false, false)]
        public const string ProductID = "ProductID|(int)|TicketKB|ProductID";
        [GarroraCanFilter(false, false)]
        public const string ProductComponentID = "ProductComponentID|(int)|TicketKB|ProductComponentID";


        /// <summary>
        /// The label "Comments" is also used by Comments.CommentsPlainText below; only the table
        /// segment, TicketKB versus _COMMENT_TicketComment, tells them apart.
        /// </summary>
        [GarroraCanFilter]
        public const string PlainText = "Comments|(text)|TicketKB|PlainText";

        public class Comments
        {
            /// <summary>
            /// This string is the same as TTicketField.Comments.CommentsPlainText, the class that
            /// TTicketKBSearch tests for its comment join.
            /// </summary>
            [GarroraCanFilter]
            public const string CommentsPlainText = "Comments|(text)|" + CommentsTable + "|PlainText";
        }

        public TTicketKBField()
        {
        }

    }
}
