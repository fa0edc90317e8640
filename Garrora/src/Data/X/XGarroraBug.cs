/*
 * Maps one row of the bug table onto a read-only object for lists and reports. LoadDataSpecific
 * copies plain columns into the private-set properties by matching each field item's name.
 * BuildResultSpecific reads the two assigned contacts and the attached documents by property name.
 * The remaining getters derive display text from those values and fall back to an empty string
 * when a related object is missing. Version and BugAge are recomputed on every read, while
 * DocumentsAsString is built once and then kept.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Garrora.Data.X
{
    public class XGarroraBug : XBase
    {
        /// <summary>
        /// Set to true the first time DocumentsAsString is computed; after that the getter returns
        /// _DocumentsAsString without looking at Documents again, so the text reflects the list as
        /// it stood at that first read.
        /// </summary>
        private bool DocumentsAsString_CACHED;
        private string _DocumentsAsString;

        /// <summary>
        /// The table name comes from the metadata registered for GalbeZoBug.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(GalbeZoBug)].DatabaseTable; } }

        /// <summary>
        /// Each call creates and returns a new GalbeZoBugSearch instance.
        /// </summary>
        public override TSearch GetSearchObject() { return new GalbeZoBugSearch(); }

        #region Fields
        /// <summary>
        /// The four version parts are separate integer columns; Version further down joins them
        /// into one dotted string.
        /// </summary>
        [GarroraReportOptions(true, true, "Major")]
        [XField("Major")]
        public int Major { get; private set; }

        [GarroraReportOptions(true, true, "Minor")]
        [XField("Minor")]
        public int Minor { get; private set; }

        [GarroraReportOptions(true, true, "Build")]
        [XField("Build")]
        public int Build { get; private set; }

        [GarroraReportOptions(true, true, "Revision")]
        [XField("Revision")]
        public int Revision { get; private set; }

        /// <summary>
        /// The four classification IDs are loaded from the row, and each one is the field that the
        /// matching pre-cached XClassification property below names.
        /// </summary>
        [XField("BugTypeClassificationID")]
        public int BugTypeClassificationID { get; private set; }

        [XField("BugPriorityClassificationID")]
        public int BugPriorityClassificationID { get; private set; }

        [XField("BugStatusClassificationID")]
        public int BugStatusClassificationID { get; private set; }

        [XField("ApplicationClassificationID")]
        public int ApplicationClassificationID { get; private set; }

        [GarroraReportOptions(true, true, "Title")]
        [XField("Title")]
        public string Title { get; private set; }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        public string Description { get; private set; }

        /// <summary>
        /// Contact IDs for the assigned tech and dev; AssignedTechContact and AssignedDevContact
        /// are matched on these through their XForeignKey attributes.
        /// </summary>
        [XField("AssignedTechID")]
        public int AssignedTechID { get; private set; }

        [XField("AssignedDevID")]
        public int AssignedDevID { get; private set; }
        #endregion

        #region Pre-cached
        /// <summary>
        /// Each pre-cached property names the ID field above that it is resolved from; the
        /// description getters further down treat a null here as an empty description.
        /// </summary>
        [XPrecachedObjectProperty("BugTypeClassificationID", "")]
        public XClassification BugTypeClassification { get; private set; }

        [XPrecachedObjectProperty("BugPriorityClassificationID", "")]
        public XClassification BugPriorityClassification { get; private set; }

        [XPrecachedObjectProperty("BugStatusClassificationID", "")]
        public XClassification BugStatusClassification { get; private set; }

        [XPrecachedObjectProperty("ApplicationClassificationID", "")]
        public XClassification ApplicationClassification { get; private set; }
        #endregion

        #region Foreign keys as strings
        /// <summary>
        /// Each description getter returns the linked classification's Description, or an empty
        /// string when the classification was not resolved.
        /// </summary>
        [GarroraReportOptions(true, false, "Type")]
        [XPropertyDependency("this", "BugTypeClassificationID", "BugTypeClassification")]
        public string TypeDescription { get { return BugTypeClassification != null ? BugTypeClassification.Description : ""; } }

        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", "BugStatusClassificationID", "BugStatusClassification")]
        public string StatusDescription { get { return BugStatusClassification != null ? BugStatusClassification.Description : ""; } }

        [GarroraReportOptions(true, false, "Priority")]
        [XPropertyDependency("this", "BugPriorityClassificationID", "BugPriorityClassification")]
        public string PriorityDescription { get { return BugPriorityClassification != null ? BugPriorityClassification.Description : ""; } }

        [GarroraReportOptions(true, false, "Application")]
        [XPropertyDependency("this", "ApplicationClassificationID", "ApplicationClassification")]
        public string ApplicationDescription { get { return ApplicationClassification != null ? ApplicationClassification.Description : ""; } }
        #endregion

        [GarroraReportOptions(true, false, "Version")]
        [XPropertyDependency("this", "Major", "Minor", "Build", "Revision")]
        public string Version { get { return string.Format("{0}.{1}.{2}.{3}", Major, Minor, Build, Revision); } }

        /// <summary>
        /// Returns an empty string when no tech contact was joined, which the declared LEFT join
        /// allows when AssignedTechID matches no contact.
        /// </summary>
        [GarroraReportOptions(true, false, "Assigned Tech")]
        [XPropertyDependency("AssignedTechContact", "FullName")]
        public string AssignedTechContactName { get { return AssignedTechContact != null ? AssignedTechContact.FullName : ""; } }

        /// <summary>
        /// Declared as a LEFT join of Contact.ID to AssignedTechID that reads active and archived
        /// contacts; it is filled by the ReadSingleton call in BuildResultSpecific.
        /// </summary>
        [XForeignKey("Contact", "ID", "AssignedTechID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact AssignedTechContact { get; private set; }

        [GarroraReportOptions(true, false, "Assigned Dev")]
        [XPropertyDependency("AssignedDevContact", "FullName")]
        public string AssignedDevContactName { get { return AssignedDevContact != null ? AssignedDevContact.FullName : ""; } }

        [XForeignKey("Contact", "ID", "AssignedDevID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact AssignedDevContact { get; private set; }

        /// <summary>
        /// Age is measured against the local clock at the moment of reading, so two reads give
        /// different values.
        /// </summary>
        [GarroraReportOptions(true, true, "Age")]
        [XPropertyDependency("this", "DateAdded")]
        public TimeSpan? BugAge
        {
            get
            {
                // DateAdded is subtracted from DateTime.Now, so the result is negative if
                // DateAdded lies in the future.
                var span = (DateTime.Now).Subtract(DateAdded);
                // Rebuilding the span from its whole days, hours, minutes and seconds drops the
                // sub-second part: 2 days 03:04:05.678 becomes 2.03:04:05.
                span = new TimeSpan(span.Days, span.Hours, span.Minutes, span.Seconds, 0);
                return span;
            }
        }

        /// <summary>
        /// Documents are matched on ForeignID equal to this bug's ID and ForeignTable equal to the
        /// literal GarroraBug, and only active documents are read.
        /// </summary>
        [XForeignKey("Document", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[GarroraBug]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XDocument> Documents { get; private set; } = null;

        /// <summary>
        /// Formats the document list for reports. No documents gives an empty string and one gives
        /// its Filename as is. Two or more give a count prefix followed by the non-empty filenames
        /// joined with MULTIPLE_SEPARATOR.
        /// </summary>
        [XPropertyDependency("Documents", "ID", "Filename")]
        [GarroraReportOptions(true, false, "Documents")]
        public string DocumentsAsString
        {
            get
            {
                if (!DocumentsAsString_CACHED)
                {
                    if (Documents == null || Documents.Count == 0)
                        _DocumentsAsString = "";
                    else if (Documents.Count == 1)
                        _DocumentsAsString = Documents[0].Filename;
                    else
                    {
                        var sb = new StringBuilder();
                        // The prefix counts every document in the list, including any whose
                        // Filename is empty and which the loop below skips. For example, files
                        // a.pdf, an empty name and b.pdf give "(x3) a.pdf", then the separator,
                        // then "b.pdf".
                        sb.Append(string.Format("(x{0}) ", Documents.Count));
                        bool first = true;
                        foreach (XDocument document in Documents)
                        {
                            if (!string.IsNullOrEmpty(document.Filename))
                            {
                                sb.Append(first ? document.Filename : MULTIPLE_SEPARATOR + document.Filename);
                                first = false;
                            }
                        }
                        _DocumentsAsString = sb.ToString();
                    }
                    // The flag is set after every branch, including the empty one, so a list that
                    // is still null at first read is remembered as an empty string.
                    DocumentsAsString_CACHED = true;
                }
                return _DocumentsAsString;
            }
        }

        #region X methods
        /// <summary>
        /// Reads the related objects after the main row: the two contacts as single objects and the
        /// documents as a list. The third argument names the target property, so renaming a
        /// property means changing the string here too.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XGarroraBug, XContact>(path, stuff, "AssignedTechContact", true);
            ReadSingleton<XGarroraBug, XContact>(path, stuff, "AssignedDevContact", true);
            ReadList<XGarroraBug, XDocument>(path, stuff, "Documents", true);
        }

        /// <summary>
        /// Copies each plain column into its property by matching the field item's name and reading
        /// the reader value at that item's ordinal. Names with no case fall to default and are left
        /// alone, and case order does not matter because matching is by name.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    case "Major":
                        Major = XAssignValue(Major, dr[item.Ordinal]);
                        break;
                    case "Minor":
                        Minor = XAssignValue(Minor, dr[item.Ordinal]);
                        break;
                    case "Revision":
                        Revision = XAssignValue(Revision, dr[item.Ordinal]);
                        break;
                    case "Build":
                        Build = XAssignValue(Build, dr[item.Ordinal]);
                        break;
                    case "BugTypeClassificationID":
                        BugTypeClassificationID = XAssignValue(BugTypeClassificationID, dr[item.Ordinal]);
                        break;
                    case "BugPriorityClassificationID":
                        BugPriorityClassificationID = XAssignValue(BugPriorityClassificationID, dr[item.Ordinal]);
                        break;
                    case "BugStatusClassificationID":
                        BugStatusClassificationID = XAssignValue(BugStatusClassificationID, dr[item.Ordinal]);
                        break;
                    case "ApplicationClassificationID":
                        ApplicationClassificationID = XAssignValue(ApplicationClassificationID, dr[item.Ordinal]);
                        break;
                    case "Title":
                        Title = XAssignValue(Title, dr[item.Ordinal]);
                        break;
                    case "Description":
                        Description = XAssignValue(Description, dr[item.Ordinal]);
                        break;
                    case "AssignedTechID":
                        AssignedTechID = XAssignValue(AssignedTechID, dr[item.Ordinal]);
                        break;
                    case "AssignedDevID":
                        AssignedDevID = XAssignValue(AssignedDevID, dr[item.Ordinal]);
                        break;
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
