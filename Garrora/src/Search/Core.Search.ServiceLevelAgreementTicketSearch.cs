/*
 * Describes the ticket fields that an SLA instance search can filter on, and builds the joins
 * those fields need. Each descriptor is one pipe-separated string of label, type, table, column
 * and an optional editor. The table part is either the primary ServiceLevelAgreementInstance table
 * or the "_TICKET_Ticket" alias. TServiceLevelAgreementSearchTicket reads each criterion's Field
 * string during GetJoins. It adds the ticket join only when that string names the ticket alias, so
 * searches that use only SLA columns run without it.
 */
using System;
using System.Collections.Generic;
using Garrora.Data;
using System.Linq;

namespace Garrora.Search
{
    /// <summary>
    /// Field descriptors for SLA instances attached to tickets. Ticket columns point at the
    /// "_TICKET_Ticket" alias.
    /// </summary>
    public class TServiceLevelAgreementFieldTicket : TSearchableFieldClass
    {
        #region ServiceLevelAgreementInstance
        /// <summary>
        /// The ON clauses in GetJoins name [ServiceLevelAgreementInstance] directly, so this table
        /// part must match that unaliased name.
        /// </summary>
        public const string SLATable = "ServiceLevelAgreementInstance";

        [GarroraCanFilter(false, true)]
        public const string ID = "ID" + "|" + "(int)" + "|" + SLATable + "|" + "ID";

        /// <summary>
        /// Takes the attribute with no arguments, and its fifth part, SLA_SELECT_BUTTON, names the
        /// editor used to pick the agreement.
        /// </summary>
        [GarroraCanFilter]
        public const string ServiceLevelAgreementID = "Service Level Agreement" + "|" + "(int)" + "|" + SLATable + "|" + "ServiceLevelAgreementID" + "|" + "SLA_SELECT_BUTTON";

        [GarroraCanFilter]
        public const string IsActive = "SLA Active" + "|" + "(bool)" + "|" + SLATable + "|" + "IsActive" + "|" + "BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter]
        public const string StartDateTime = "SLA Start Time" + "|" + "(datetime)" + "|" + SLATable + "|" + "StartDateTime";
        #endregion ServiceLevelAgreementInstance

        #region Ticket
        /// <summary>
        /// This value holds both "_TICKET_" and "_Ticket", the two substrings GetJoins tests for.
        /// It also equals the prefix "_TICKET_" plus "Ticket", the alias that the join creates.
        /// </summary>
        public const string TicketTable = "_TICKET_Ticket";

        /// <summary>
        /// Every constant in this nested class uses TicketTable, so any criterion built from one of
        /// them makes GetJoins add the ticket join.
        /// </summary>
        public class Ticket
        {
            /// <summary>
            /// For example, this becomes "Ticket No|(int)|_TICKET_Ticket|TicketNumber", which
            /// contains both substrings and so triggers the join.
            /// </summary>
            [GarroraCanFilter]
            public const string TicketNumber = "Ticket No" + "|" + "(int)" + "|" + TicketTable + "|" + "TicketNumber";

            /// <summary>
            /// The trailing "|" leaves an empty fifth part, which means no special editor.
            /// </summary>
            [GarroraCanFilter]
            public const string Description = "Description" + "|" + "(string)" + "|" + TicketTable + "|" + "Description" + "|";

            [GarroraCanFilter]
            public const string DateAdded = "Date Added" + "|" + "(datetime)" + "|" + TicketTable + "|" + "DateAdded" + "|";

            [GarroraCanFilter]
            public const string ClosedDate = "Closed Date" + "|" + "(datetime)" + "|" + TicketTable + "|" + "ClosedDate" + "|";

            [GarroraCanFilter]
            public const string MissingKB = "Missing KB" + "|" + "(bool)" + "|" + TicketTable + "|" + "MissingKB" + "|" + "BOOLEAN_YESNO_DROPDOWN";

            [GarroraCanFilter]
            public const string MissingWiki = "Missing Wiki" + "|" + "(bool)" + "|" + TicketTable + "|" + "MissingWiki" + "|" + "BOOLEAN_YESNO_DROPDOWN";

            /// <summary>
            /// Fields flagged (false, true) are kept out of the user's filter list but can still be
            /// used in code.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string DateModified = "Date Modified" + "|" + "(datetime)" + "|" + TicketTable + "|" + "DateModified";

            [GarroraCanFilter(false, true)]
            public const string ModifiedUserID = "Modified User ID" + "|" + "(int)" + "|" + TicketTable + "|" + "ModifiedUserID";

            /// <summary>
            /// Marked "(int?)" because a ticket can be unassigned.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string AssignedUserID = "Assigned User" + "|" + "(int?)" + "|" + TicketTable + "|" + "AssignedUserID" + "|" + "USER_DROPDOWN";

            [GarroraCanFilter(false, false)]
            public const string ReporterUserID = "Reporter" + "|" + "(int)" + "|" + TicketTable + "|" + "ReporterUserID" + "|" + "USER_DROPDOWN";

            /// <summary>
            /// This field and the classification and lookup IDs after it each carry a dropdown or
            /// select-button name as the fifth part.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string StatusClassificationID = "Status" + "|" + "(int)" + "|" + TicketTable + "|" + "StatusClassificationID" + "|" + "TICKET_STATUS_DROPDOWN";

            [GarroraCanFilter(false, false)]
            public const string TypeClassificationID = "Type" + "|" + "(int)" + "|" + TicketTable + "|" + "TypeClassificationID" + "|" + "TICKET_TYPE_DROPDOWN";

            [GarroraCanFilter(false, false)]
            public const string ProductComponentID = "Component" + "|" + "(int)" + "|" + TicketTable + "|" + "ProductComponentID" + "|" + "TICKET_COMPONENT_DROPDOWN";

            [GarroraCanFilter(false, false)]
            public const string TeamClassificationID = "Team" + "|" + "(int)" + "|" + TicketTable + "|" + "TeamClassificationID" + "|" + "TICKET_TEAM_DROPDOWN";

            [GarroraCanFilter(false, false)]
            public const string ResolutionClassificationID = "Resolution Type" + "|" + "(int)" + "|" + TicketTable + "|" + "ResolutionClassificationID" + "|" + "TICKET_RESOLUTION_DROPDOWN";

            /// <summary>
            /// Has only four parts, so, unlike the fields around it, it names no editor.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string Resolution = "Resolution" + "|" + "(string)" + "|" + TicketTable + "|" + "Resolution";

            /// <summary>
            /// The editor here is a select button rather than a dropdown.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string CompanyID = "Customer" + "|" + "(int)" + "|" + TicketTable + "|" + "CompanyID" + "|" + "CUSTOMER_SELECT_BUTTON";

            [GarroraCanFilter(false, true)]
            public const string ContactID = "ContactID" + "|" + "(int)" + "|" + TicketTable + "|" + "ContactID";

            [GarroraCanFilter(false, false)]
            public const string ProductID = "Product" + "|" + "(int)" + "|" + TicketTable + "|" + "ProductID" + "|" + "TICKET_PRODUCT_DROPDOWN";

            /// <summary>
            /// Typed "(string)" although the column is an ID, so the value is handled as text.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string PriorityClassificationID = "Priority" + "|" + "(string)" + "|" + TicketTable + "|" + "PriorityClassificationID" + "|" + "TICKET_PRIORITY_DROPDOWN";
        }
        #endregion Ticket
    }

    /// <summary>
    /// SLA search on tickets. It only joins the ticket table when a criterion references it.
    /// </summary>
    public class TServiceLevelAgreementSearchTicket : TSearch
    {
        /// <summary>
        /// An empty list names no table whose archived rows are returned.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>();
        }

        protected override string GetPrimaryTableName()
        {
            return TServiceLevelAgreementInstance.DatabaseTableName;
        }

        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TServiceLevelAgreementInstance);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Walks the criteria tree depth-first. Both lists are shared across the whole walk, so
        /// joins found under any nested group collect into one set.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    // Recursion handles groups nested to any depth, and every leaf below them is
                    // checked.
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem searchCriteriaItem = (TSearchCriteriaItem)item;

                // Both tests run on the full descriptor string, and the match is case-sensitive. A
                // field on the SLA table, such as "SLA
                // Active|(bool)|ServiceLevelAgreementInstance|IsActive|…", fails them and adds no
                // join.
                if (searchCriteriaItem.Field.Contains("_TICKET_") && searchCriteriaItem.Field.Contains("_Ticket"))
                {
                    // The return value of this call is discarded, so it has effect only through
                    // whatever the call does itself.
                    TSearch.GetFieldDescriptor(searchCriteriaItem.Field);
                    // Returns true only when this alias is new, so a search with several ticket
                    // criteria writes these ON clauses once.
                    if (AddJoinItem(joinTables, "_TICKET_", "Ticket", true))
                    {
                        // The ForeignTable test keeps SLA instances of other record types from
                        // matching ticket IDs.
                        AddOnClauses(joinOnClauses, "[ServiceLevelAgreementInstance].[ForeignTable]='[Ticket]'", "[_TICKET_Ticket].[ID]=[ServiceLevelAgreementInstance].[ForeignID]");
                    }
                }
            }
        }
    }
}
