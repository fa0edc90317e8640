/*
 * Lists the filterable reminder columns as label|(type)|table|column strings on the
 * CertificateReminder table. The nested Company and Notes groups use table segments that are the
 * aliases TCertificateReminderSearch creates when it joins those tables.
 */
namespace Garrora.Search
{
    public class TCertificateReminderField : TSearchableFieldClass
    {
        public const string reminderTable = "CertificateReminder";
        /// <summary>
        /// Private aliases built from a join prefix and a table name; they have to agree with the
        /// names in the reminder search's ON clauses.
        /// </summary>
        const string CompanyTable = "_COMPANY_Company";
        const string NoteTable = "_NOTE_Note";

        [GarroraCanFilterAttribute(false, true)]
        public const string ID = ("ID|(int)|" + TCertificateReminderField.reminderTable + "|ID");
        [GarroraCanFilterAttribute(false, false)]
        public const string UserID = ("UserID|(int)|" + TCertificateReminderField.reminderTable + "|UserID");
        [GarroraCanFilterAttribute(false, true)]
        public const string CompanyID = ("CompanyID|(int)|" + TCertificateReminderField.reminderTable + "|CompanyID");
        [GarroraCanFilterAttribute(false, false)]
        public const string Title = ("Title|(string)|" + TCertificateReminderField.reminderTable + "|Title");
        [GarroraCanFilterAttribute(false, false)]
        public const string ReminderType = ("ReminderType|(string)|" + TCertificateReminderField.reminderTable + "|ReminderType");
        [GarroraCanFilterAttribute(false, false)]
        public const string RemindeDueDate = ("ReminderDueDate|(datetime)|" + TCertificateReminderField.reminderTable + "|ReminderDueDate");

        public class Company
        {
            [GarroraCanFilterAttribute(false, true)]
            public const string CompanyName = ("Company Name|(string)|" + TCertificateReminderField.CompanyTable + "|CompanyName");
            
        }

        public class Notes
        {
            /// <summary>
            /// Typed (text) and read from Notes_PlainText on the joined note row, which is linked
            /// to the reminder through ForeignID and ForeignTable.
            /// </summary>
            [GarroraCanFilterAttribute()]
            public const string NotesText = ("Notes|(text)|" + TCertificateReminderField.NoteTable + "|Notes_PlainText");
            
        }

    }
}
