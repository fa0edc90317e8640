/*
 * Maps one reminder row onto a read-only object and exposes details of the records it points at.
 * ContractVisit and Diary are both LEFT joined on ForeignID, and Ticket is joined separately.
 * BuildResultSpecific fills all three joined objects, and the computed properties read through
 * them. When a joined object is null, those properties return null, false, zero or an empty
 * string. LoadDataSpecific copies the reminder's own columns from a data reader.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XReminder : XBase
    {
        protected override string GetDatabaseTableName => TConst.ObjectMetadata[typeof(TReminder)].DatabaseTable;

        public override Search.TSearch GetSearchObject()
        {
            return new Search.TReminderSearch();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|Reminder|ID";
            }
        }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        /// <summary>
        /// This is bound to the "ForeignID" column. LoadDataSpecific switches on
        /// "ForeignID", so that case only runs if a field of that name comes from the reader.
        /// </summary>
        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("DueIn")]
        public string DueIn { get; private set; }

        [XField("Subject")]
        public string Subject { get; private set; }

        [XField("ReminderDue")]
        public DateTime ReminderDue { get; private set; }

        /// <summary>
        /// Null when no contract visit was joined, so a missing visit can be told apart from a real
        /// start time.
        /// </summary>
        [XPropertyDependency("ContractVisit", "ReminderStartDateTime")]
        public DateTime? ContractVisitReminderStartDateTime
        {
            get
            {
                if (ContractVisit != null)
                {
                    return ContractVisit.ReminderStartDateTime;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// True only when a contract visit was joined and is archived or deleted; a null
        /// ContractVisit gives false.
        /// </summary>
        [XPropertyDependency("ContractVisit", "Archived", "Deleted")]
        public bool ContractVisitArchivedOrDeleted
        {
            get
            {
                return ContractVisit != null && (ContractVisit.Archived || ContractVisit.Deleted);
            }
        }
        /// <summary>
        /// Joins on ForeignID with the ActiveAndArchived read option, the same key and option as
        /// Diary below. ForeignTable is not part of either join condition.
        /// </summary>
        [XForeignKey("ContractItem", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContractVisit ContractVisit { get; private set; }

        [XForeignKey("Diary", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XDiary Diary { get; private set; }

        [XPropertyDependency("Diary", "Archived", "Deleted")]
        public bool DiaryArchivedOrDeleted
        {
            get
            {
                return Diary != null && (Diary.Archived || Diary.Deleted);
            }
        }

        [XPropertyDependency("Diary", "ReminderStartDateTime")]
        public DateTime? DiaryReminderStartDateTime
        {
            get
            {
                if (Diary != null)
                {
                    return Diary.ReminderStartDateTime;
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Zero stands for no joined ticket, in both TicketID and TicketNumber.
        /// </summary>
        [XPropertyDependency("Ticket", "ID")]
        public int TicketID
        {
            get
            {
                if (Ticket != null)
                {
                    return Ticket.ID;
                }
                else
                {
                    return 0;
                }
            }
        }

        [XPropertyDependency("Ticket", "TicketNumber")]
        public int TicketNumber
        {
            get
            {
                if (Ticket != null)
                {
                    return Ticket.TicketNumber;
                }
                else
                {
                    return 0;
                }
            }
        }

        [XPropertyDependency("Ticket", "CompanyName")]
        public string TicketCompany
        {
            get
            {
                if (Ticket != null)
                {
                    return Ticket.CompanyName;
                }
                else
                {
                    return "";
                }
            }
        }

        [XForeignKey("Ticket", "ID", "ForeignID2", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XTicket Ticket { get; private set; }

        /// <summary>
        /// Fills the three joined objects by the property names declared with XForeignKey, so a new
        /// foreign-key property needs its own call here.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XReminder, XContractVisit>(path, stuff, "ContractVisit", true);
            this.ReadSingleton<XReminder, XDiary>(path, stuff, "Diary", true);
            this.ReadSingleton<XReminder, XTicket>(path, stuff, "Ticket", true);
        }

        /// <summary>
        /// Copies the reminder's own columns, and a column that no case matches is skipped. The
        /// order of the cases does not matter, because each one sets a different property.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "ForeignTable":
                        ForeignTable = XAssignValue(ForeignTable, dr[fi.Ordinal]);
                        break;

                    case "ForeignID":
                        ForeignID = XAssignValue(ForeignID, dr[fi.Ordinal]);
                        break;

                    case "ReminderDue":
                        ReminderDue = XAssignValue(ReminderDue, dr[fi.Ordinal]);
                        break;

                    case "DueIn":
                        DueIn = XAssignValue(DueIn, dr[fi.Ordinal]);
                        break;

                    case "Subject":
                        Subject = XAssignValue(Subject, dr[fi.Ordinal]);
                        break;
                }
            }
        }
    }
}
