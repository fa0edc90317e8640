/*
 * Maps certificate reminder rows onto a read-only object holding a company link, reminder fields
 * and attached notes. LoadDataSpecific copies the reminder's own columns from a data reader by
 * field name, and BuildResultSpecific attaches the joined company and note rows. CompanyName,
 * ReminderTypeText, ReminderDueIn and Notes_PlainText derive display text from those loaded
 * values, and their XPropertyDependency attributes name the members each one reads.
 * Notes_PlainText caches its text on first read, so Notes must be filled before it is first
 * accessed.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;
using Garrora.Data.SchemaManagement.Schemas.Definitions;

namespace Garrora.Data.X
{
    public class XCertificateReminder : XBase, IXPreloadNotes
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                // The table name comes from the metadata entry for TCertificateReminder, not from
                // this class's own type.
                return TConst.ObjectMetadata[typeof(TCertificateReminder)].DatabaseTable;
            }
        }

        /// <summary>
        /// A left join keeps reminders that have no matching company row; Company is then null.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Company
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Company Name")]
        [XGroupable]
        [XPropertyDependency("Company", new string[] { nameof(XCompany.DisplayName) })]
        public string CompanyName
        {
            get
            {
                // With no joined company the name falls back to an empty string instead of
                // throwing.
                if (Company != null)
                {
                    return Company.DisplayName;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, false, "Title")]
        [XField("Title")]
        [XGroupable]
        public string Title
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Remind Period")]
        [XField("ReminderDays")]
        [XGroupable]
        public int ReminderDays
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Enabled")]
        [XField("ReminderEnabled")]
        [XGroupable]
        public bool ReminderEnabled
        {
            get;
            private set;
        }

        eCertificateReminderType _ReminderType;
        [XField("ReminderType")]
        [XGroupable]
        public eCertificateReminderType ReminderType
        {
            get { return _ReminderType; }
            private set { _ReminderType = value; }
        }

        [GarroraReportOptions(true, false, "Reminder Type Text")]
        [XPropertyDependency(nameof(ReminderType), new string[] { })]
        public string ReminderTypeText
        {
            get
            {
                // Shows the enum value's description attribute text rather than its member name.
                return Utils.GetDescriptionAttr(ReminderType);
            }
        }

        [GarroraReportOptions(true, false, "ReminderDueDate")]
        [XField("ReminderDueDate")]
        [XGroupable]
        public DateTime ReminderDueDate
        {
            get;
            private set;
        }

        [XPropertyDependency("this", new string[] { nameof(ReminderDueDate) })]
        public string ReminderDueIn
        {
            get
            {
                // The text is produced by TCertificateReminder.GetDueInDays from the loaded due
                // date alone.
                return TCertificateReminder.GetDueInDays(ReminderDueDate);
            }
        }

        [XPrecachedListProperty("ID", "[" + nameof(CertificateReminder) + "]")]
        public List<XNote> Notes
        {
            get { return _Notes; }
            private set { _Notes = value; }
        }
        /// <summary>
        /// Joins active notes whose ForeignID equals this row's ID and whose ForeignTable equals a
        /// literal built from the CertificateReminder name in square brackets.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|" + LITERAL_STRING + "[" + nameof(CertificateReminder) + "]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD { get; private set; }
        [XPropertyDependency(nameof(Notes_FORPRELOAD), new string[] {
            nameof(XNote.ForeignID), nameof(XNote.Notes_PlainText),
            nameof(XNote.PropertyName), nameof(XNote.DateAdded), nameof(XNote.CreatedByUserName)
        })]
        public bool Notes_FORPRELOAD_Thing
        {
            // The value is constant false; the dependency attribute above lists the note columns
            // that the preload reads.
            get { return false; }
        }
        bool Notes_PlainText_CACHED;
        string _Notes_PlainText;
        [GarroraReportOptions(true, true, "Notes (Plain Text)")]
        [XPropertyDependency("this", new string[] { nameof(Notes) })]
        public string Notes_PlainText
        {
            get
            {
                // The first read builds the text and sets the flag, so later changes to Notes are
                // not reflected in the returned text.
                if (!Notes_PlainText_CACHED)
                {
                    // Notes_Sorted is passed by reference, so BuildNote can read and update the
                    // shared sorted state of the note list.
                    _Notes_PlainText = XBase.BuildNote(Notes, false, "", ref Notes_Sorted);
                    Notes_PlainText_CACHED = true;
                }
                return _Notes_PlainText;
            }
        }
        bool Notes_Sorted;
        List<XNote> _Notes;

        public override TSearch GetSearchObject()
        {
            return new TCertificateReminderSearch();
        }

        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only fields that XBase does not handle arrive here; a field name with no matching
            // case is skipped.
            foreach (FieldItem field in nonXBaseFieldItems)
            {
                switch (field.FieldName)
                {
                    case nameof(Title):
                        Title = XAssignValue(Title, dr[field.Ordinal]);
                        break;
                    case nameof(ReminderDueDate):
                        ReminderDueDate = XAssignValue(ReminderDueDate, dr[field.Ordinal]);
                        break;
                    case nameof(ReminderDays):
                        ReminderDays = XAssignValue(ReminderDays, dr[field.Ordinal]);
                        break;
                    case nameof(ReminderEnabled):
                        ReminderEnabled = XAssignValue(ReminderEnabled, dr[field.Ordinal]);
                        break;
                    case nameof(ReminderType):

                        // The stored value is read as text, with the CertificateRenewal member
                        // name as the default, and is then parsed into the enum by name.
                        string sReminderType = XAssignValue(eCertificateReminderType.CertificateRenewal.ToString(), dr[field.Ordinal]);
                        _ReminderType = eCertificateReminderType.CertificateRenewal;
                        Enum.TryParse(sReminderType, out _ReminderType);
                        break;
                }
            }
        }

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Attaches the joined company row to Company.
            ReadSingleton<XCertificateReminder, XCompany>(path, stuff, nameof(Company), true);
            // Fills the preload list from the joined note rows, which are read through the
            // Notes_FORPRELOAD foreign key.
            ReadList<XCertificateReminder, XNote>(path, stuff, nameof(XCertificateReminder.Notes_FORPRELOAD), true);
        }
    }
}
