/*
 * Maps one row of the note table onto read-only properties. LoadDataSpecific copies each non-base
 * column into the property whose field name matches, and skips any other name. CreatedByUser is
 * tied to the AddedUserID column by its attribute rather than set in LoadDataSpecific, and
 * CreatedByUserName reads through it.
 */
using System.Data.Common;
using Garrora.Search;

namespace Garrora.Data.X
{
    /// <summary>
    /// A note attached to any record through ForeignTable and ForeignID, and optionally to one
    /// property of it through PropertyName.
    /// </summary>
    public class XNote : XBase
    {
        /// <summary>
        /// The table name comes from the metadata entry for TNote, not from this class.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TNote)].DatabaseTable; } }
        public override TSearch GetSearchObject() { return new TNoteSearch(); }

        [XField("ForeignID")]
        public int ForeignID { get; private set; }

        [XField("ForeignGrouping")]
        public int ForeignGrouping { get; private set; }

        [XField("ForeignTable")]
        public string ForeignTable { get; private set; }

        [XField("PropertyName")]
        public string PropertyName { get; private set; }

        [XField("Notes_PlainText")]
        public string Notes_PlainText { get; private set; }

        [XField("NoteType")]
        public int NoteType { get; private set; }

        [XPrecachedObjectProperty("AddedUserID", "")]
        public XUser CreatedByUser { get; private set; }

        /// <summary>
        /// Gives an empty string rather than null when the creating user is not cached, so report
        /// cells are never null.
        /// </summary>
        [XPropertyDependency("this", new string[] { "CreatedByUser"})]
        public string CreatedByUserName
        {
            get
            {
                if (CreatedByUser != null)
                {
                    return CreatedByUser.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// Left empty because the note declares no foreign-key children to read.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
        }

        protected override void LoadDataSpecific(DbDataReader dr, System.Collections.Generic.List<FieldItem> nonXBaseFieldItems)
        {
            foreach (XBase.FieldItem fi in nonXBaseFieldItems)
            {
                // Cases match the XField names exactly, so renaming a field means renaming its
                // case here too, or that column is silently left at its default.
                switch (fi.FieldName)
                {
                    case "ForeignID":
                        // The current value is passed in so that the returned value has the
                        // property's own type, here int.
                        this.ForeignID = XAssignValue(this.ForeignID, dr[fi.Ordinal]);
                        break;

                    case "ForeignGrouping":
                        this.ForeignGrouping = XAssignValue(this.ForeignGrouping, dr[fi.Ordinal]);
                        break;

                    case "ForeignTable":
                        this.ForeignTable = XAssignValue(this.ForeignTable, dr[fi.Ordinal]);
                        break;

                    case "PropertyName":
                        this.PropertyName = XAssignValue(this.PropertyName, dr[fi.Ordinal]);
                        break;

                    case "Notes_PlainText":
                        this.Notes_PlainText = XAssignValue(this.Notes_PlainText, dr[fi.Ordinal]);
                        break;

                    // NoteType stays a plain int; no mapping to named types is applied here.
                    case "NoteType":
                        this.NoteType = XAssignValue(this.NoteType, dr[fi.Ordinal]);
                        break;

                }
            }
        }
    }
}
