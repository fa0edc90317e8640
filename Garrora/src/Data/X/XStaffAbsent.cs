/*
 * Maps one staff absence row to a read-only report object whose values are set only by the data
 * layer. LoadDataSpecific copies the absence's own columns from a data reader, and
 * BuildResultSpecific attaches the joined staff contact and that contact's classification links,
 * as the XForeignKey attributes describe. DurationText and ContactName are worked out on each read
 * from those loaded values, so the columns and joins named in their dependency attributes have to
 * be part of the query.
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
    [TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<XStaffAbsent>))]
    public class XStaffAbsent : XBase, IXClassifications, Garrora.Interfaces.IAbsent
    {
        /// <summary>
        /// The table name comes from the metadata registered for TStaffAbsent, so this read class
        /// and that type always resolve to the same table.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TStaffAbsent)].DatabaseTable;
            }
        }

        /// <summary>
        /// Classifications are looked up against the contact table, not the absence, which matches
        /// the ClassificationLinks join below.
        /// </summary>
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
        /// Links are joined on ForeignID equal to this row's ContactID and ForeignTable equal to
        /// the literal text Contact, so the classifications belong to the staff member rather than
        /// the absence. Only active links are read, and the LEFT join keeps absences that have
        /// none.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ContactID|#LITERAL_STRING#Contact", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XClassificationLink> ClassificationLinks
        {
            get;
            set;
        }

        public override TSearch GetSearchObject()
        {
            return new TStaffAbsentSearch();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|StaffAbsent|ID";
            }
        }

        /// <summary>
        /// Closes the generic base RunReport over XStaffAbsent and passes every argument through
        /// unchanged.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            return RunReport<XStaffAbsent>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }
        #region Specific Properties

        [GarroraReportOptions(true, true, "Duration")]
        [XPropertyDependency("this", "AbsentDuration")]
        public string DurationText
        {
            get
            {
                // A stored value equal to the AllDay enum name becomes the readable "All Day", and
                // any other value, including null, is returned as stored. The string comparison is
                // exact and case-sensitive, so a differently cased name is not converted.
                string text = AbsentDuration;
                if (AbsentDuration == Data.TStaffAbsent.eAbsentDuration.AllDay.ToString())
                {
                    text = "All Day";
                }
                return text;
            }
        }

        [XField("AbsentDuration")]
        public string AbsentDuration
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Absent Date")]
        [XField("AbsentDate")]
        public DateTime AbsentDate
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Type")]
        [XField("AbsentType")]
        public string AbsentType
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns an empty string when the LEFT join found no contact, rather than dereferencing a
        /// null Contact.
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
        /// ActiveAndArchived lets an absence still show the name of a staff member whose contact is
        /// archived.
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
            // The string names must match the properties that carry the corresponding XForeignKey
            // attributes.
            ReadList<XStaffAbsent, XClassificationLink>(path, stuff, "ClassificationLinks", true);
            ReadSingleton<XStaffAbsent, XContact>(path, stuff, "Contact", true);
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Only fields not handled by the base class arrive here, and each is matched by its
            // XField name. A name with no case is skipped, which leaves that property unchanged.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "AbsentDuration": AbsentDuration = XAssignValue(AbsentDuration, dr[fi.Ordinal]); break;
                    case "AbsentDate": AbsentDate = XAssignValue(AbsentDate, dr[fi.Ordinal]); break;
                    case "AbsentType": AbsentType = XAssignValue(AbsentType, dr[fi.Ordinal]); break;
                    default: break;
                }
            }
        }
        #endregion
    }
}
