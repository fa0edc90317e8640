/*
 * Maps one staff holiday row to a read-only report object filled only by the data layer.
 * LoadDataSpecific copies the duration and date columns from a data reader, and
 * BuildResultSpecific attaches the joined staff contact and that contact's classification links.
 * DurationText, the day-of-week properties and ContactName are derived on each read from those
 * values. Each derived property declares what it reads through its dependency attribute, so asking
 * for it pulls the needed columns and joins into the query.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Garrora.ReportClasses;
using Garrora.Search;
using Garrora.Data.X.Interfaces;


namespace Garrora.Data.X
{
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XStaffVacation>))]
    public class XStaffVacation : XBase, IXClassifications
    {
        /// <summary>
        /// The table name comes from the metadata registered for TStaffVacation, so both types
        /// resolve to the same table.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TStaffVacation)].DatabaseTable;
            }
        }

        public eClassificationTableName ClassificationTable
        {
            get
            {
                return eClassificationTableName.Contact;
            }
        }

        [XFoxyClassificationContainer(eClassificationTableName.Contact, "")]
        [XPropertyDependency("ClassificationLinks", "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText")]
        public TClassificationContainer ClassificationContainer
        {
            get;
            set;
        }

        /// <summary>
        /// The classification links joined here are those whose ForeignID is this row's ContactID
        /// and whose ForeignTable is the literal text Contact, so they describe the staff member.
        /// Only active links are read, and the LEFT join keeps holidays with no links.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ContactID|#LITERAL_STRING#Contact", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XClassificationLink> ClassificationLinks
        {
            get;
            set;
        }

        public override TSearch GetSearchObject()
        {
            return new TStaffVacationSearch();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|StaffVacation|ID";
            }
        }

        /// <summary>
        /// Closes the generic base RunReport over XStaffVacation, passing each argument through
        /// unchanged.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XStaffVacation>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }
        #region Specific Properties

        [GarroraReportOptions(true, true, "Duration")]
        [XPropertyDependency("this", "VacationDuration")]
        public string DurationText
        {
            get
            {
                // Only a value exactly equal to the AllDay enum name is rewritten as "All Day".
                // Other values, and null, come back as stored.
                string text = VacationDuration;
                if (VacationDuration == Data.TStaffVacation.eVacationDuration.AllDay.ToString())
                {
                    text = "All Day";
                }
                return text;
            }
        }

        [XField("VacationDuration")]
        public string VacationDuration
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Holiday Date")]
        [XField("VacationDate")]
        public DateTime VacationDate
        {
            get;
            private set;
        }

        /// <summary>
        /// Derived from VacationDate alone. If that column was never loaded, the default DateTime
        /// is used, and it reports Monday.
        /// </summary>
        [XPropertyDependency("this", "VacationDate")]
        public DayOfWeek VacationDate_DayOfWeek
        {
            get
            {
                return VacationDate.DayOfWeek;
            }
        }

        /// <summary>
        /// The dependency chains through VacationDate_DayOfWeek, so asking for this string also
        /// brings in VacationDate. Enum ToString gives the English member name, such as Monday,
        /// whatever the current culture.
        /// </summary>
        [XPropertyDependency("this", "VacationDate_DayOfWeek")]
        public string VacationDate_DayOfWeekString
        {
            get
            {
                return VacationDate_DayOfWeek.ToString();
            }
        }

        /// <summary>
        /// Gives an empty string when no contact was joined, instead of dereferencing null.
        /// </summary>
        [GarroraReportOptions(true, true, "Staff Member")]
        [XPropertyDependency("Contact", "FullName")]
        public string ContactName
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.FullName;
                }
                return "";
            }
        }
        #endregion
        #region System Properties

        /// <summary>
        /// Archived contacts are still joined, so holidays of archived staff keep their names.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact Contact
        {
            get;
            private set;
        }
        #endregion
        #region Generated Code

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // These names must match the XForeignKey-attributed properties ClassificationLinks and
            // Contact.
            ReadList<XStaffVacation, XClassificationLink>(path, stuff, "ClassificationLinks", true);
            ReadSingleton<XStaffVacation, XContact>(path, stuff, "Contact", true);
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Each leftover field is matched by its XField name. Unknown names fall to the default
            // case and are ignored.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "VacationDuration": VacationDuration = XAssignValue(VacationDuration, dr[fi.Ordinal]); break;
                    case "VacationDate": VacationDate = XAssignValue(VacationDate, dr[fi.Ordinal]); break;
                    default: break;
                }
            }
        }
        #endregion
    }
}
