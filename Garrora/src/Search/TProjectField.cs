/*
 * Defines the project search fields as pipe-separated string constants: display label, bracketed
 * type, table or alias, column, and for some fields an editor key. Fields stored on the Project
 * row are top-level constants, while fields from other tables sit in the nested LocationAddress
 * and Notes classes or use prefixed aliases. This mirrors the credit fields, which
 * TCreditSearch.GetJoins reads by alias substring and by nested class. Each attribute says whether
 * the field can filter, can be displayed, or is a classification field.
 */
using System;

namespace Garrora.Search
{
    /// <summary>
    /// Field definitions for project searches, using the same pipe-separated spec as the other
    /// field classes.
    /// </summary>
    public class TProjectField
    {
        #region Tables

        /// <summary>
        /// The only table name here without an underscore prefix; the prefixed aliases below mark
        /// fields held in other tables.
        /// </summary>
        const string ProjectTable = "Project";

        /// <summary>
        /// Column placeholder written with the location address alias in LocationWholeAddress, in
        /// place of a real column name.
        /// </summary>
        private const string VirtualCompanyWholeaddress = "***VIRTUAL_COMPANY_WHOLEADDRESS";

        /// <summary>
        /// There is a single address alias, so location is the only address these fields reach. In
        /// the credit fields, each address kind has its own prefix so that both can be joined in
        /// one query.
        /// </summary>
        const string ProjectLocationAddress = "_ADDRESS_Address";

        /// <summary>
        /// Built like the credit and FGas classification aliases, whose GetJoins methods match the
        /// owner prefix and the _CLASSIFICATION_Classification suffix as substrings.
        /// </summary>
        const string ProjectClassificationTable = "_PROJECT_CLASSIFICATION_Classification";

        /// <summary>
        /// Public, unlike the other aliases here.
        /// </summary>
        public const string ProjectClassificationLinkTable = "_PROJECT_CLASSIFICATIONLINK_ClassificationLink";

        /// <summary>
        /// Holds the same text as the credit class's private NoteTable, but it is a separate
        /// constant, so changing one leaves the other as it is.
        /// </summary>
        const string NoteTable = "_NOTE_Note";

        #endregion

        #region Project
        /// <summary>
        /// Has no filter attribute, unlike every other project field.
        /// </summary>
        public const string ID = "ID|(int)|" + ProjectTable + "|ID";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string ProjectNumber = "Project Number|(int)|" + ProjectTable + "|ProjectNumber";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string ProjectDate = "Project Date|(datetime)|" + ProjectTable + "|ProjectDate";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string TenderDate = "Tender Date|(datetime)|" + ProjectTable + "|TenderDate";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string Description = "Description|(string)|" + ProjectTable + "|Description";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string CustomerRef = "Customer Reference|(string)|" + ProjectTable + "|CustomerRef";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string Ref = "Reference|(string)|" + ProjectTable + "|Ref";

        /// <summary>
        /// "&lt;use existing&gt;" in the label matches the other fields that take a select button
        /// for an existing record.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string CompanyExisting = "Customer <use existing>|(int)|" + ProjectTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";

        /// <summary>
        /// Reads a classification ID stored on the project row itself through a dropdown, unlike
        /// ClassificationID below, which goes through the classification tables.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string ProjectStatusClassificationID = "Project Status|(int)|" + ProjectTable + "|ProjectStatusClassificationID|PROJECT_STATUS_DROPDOWN";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string ProjectTypeClassificationID = "Project Type|(int)|" + ProjectTable + "|ProjectTypeClassificationID|PROJECT_TYPE_DROPDOWN";

        /// <summary>
        /// Classification fields share the label "Project" and differ only in table and type; the
        /// attribute's free type picks the user-value column.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true)]
        public const string ClassificationID = "Project|(int)|" + ProjectClassificationTable + "|ParentClassifications";

        /// <summary>
        /// The four link-value fields pair each free type with a matching column and bracketed
        /// type: Number with UserValueNumber as (decimal), Text as (string), DateTime as (datetime)
        /// and YesNo as (bool).
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "Project|(decimal)|" + ProjectClassificationLinkTable + "|UserValueNumber";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "Project|(string)|" + ProjectClassificationLinkTable + "|UserValueText";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "Project|(datetime)|" + ProjectClassificationLinkTable + "|UserValueDateTime";

        [GarroraCanFilter(canFilter: true, canDisplay: false, isClassificationField: true, classificationFreeType: Garrora.Data.eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "Project|(bool)|" + ProjectClassificationLinkTable + "|UserValueYesNo";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string StartDate = "Start Date|(datetime)|" + ProjectTable + "|StartDate";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string EndDate = "End Date|(datetime)|" + ProjectTable + "|EndDate";

        /// <summary>
        /// The label and column parts are independent: this spec splits into "Active", "(bool)",
        /// "Project", "ActiveProject" and "BOOLEAN_YESNO_DROPDOWN".
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string Active = "Active|(bool)|" + ProjectTable + "|ActiveProject|BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string Complete = "Complete|(bool)|" + ProjectTable + "|Complete|BOOLEAN_YESNO_DROPDOWN";

        /// <summary>
        /// Shown in results but not offered as a filter.
        /// </summary>
        [GarroraCanFilter(canFilter: false, canDisplay: true)]
        public const string CostSetting = "CostSetting|(int)|" + ProjectTable + "|CostSetting";

        /// <summary>
        /// The editor key is what ties this int column to a staff list rather than a raw number
        /// entry.
        /// </summary>
        [GarroraCanFilter(canFilter: true, canDisplay: true)]
        public const string ResponsibleUserID = "Responsible User|(int)|" + ProjectTable + "|ResponsibleUserID|STAFF_MEMBERS_DROPDOWN";

        #endregion

        #region Project Location Address
        /// <summary>
        /// Location address fields all use the _ADDRESS_ alias.
        /// </summary>
        public class LocationAddress
        {
            /// <summary>
            /// Grouping is the one location field with an editor key, a button for picking an
            /// existing company address.
            /// </summary>
            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string Grouping = "Location Address <use existing>|(int)|" + ProjectLocationAddress + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";

            /// <summary>
            /// Concatenates to "Location
            /// Address|(string)|_ADDRESS_Address|***VIRTUAL_COMPANY_WHOLEADDRESS", so the column
            /// part is the placeholder and not a real column.
            /// </summary>
            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string LocationWholeAddress = "Location Address|(string)|" + ProjectLocationAddress + "|" + VirtualCompanyWholeaddress;

            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string LocationPostCode = "Location Postcode|(string)|" + ProjectLocationAddress + "|Postcode";

            /// <summary>
            /// ForeignTable and ForeignID are display-only, as in the credit address classes.
            /// </summary>
            [GarroraCanFilter(canFilter: false, canDisplay: true)]
            public const string ForeignTable = "ForeignTable|(string)|" + ProjectLocationAddress + "|ForeignTable";

            [GarroraCanFilter(canFilter: false, canDisplay: true)]
            public const string ForeignID = "ForeignID|(int)|" + ProjectLocationAddress + "|ForeignID";

        }
        #endregion
        #region Notes
        /// <summary>
        /// Its only field uses the note alias, so membership of this class and the _NOTE_ prefix
        /// both identify a note field.
        /// </summary>
        public class Notes
        {
            /// <summary>
            /// Typed (text) rather than (string) and read from the plain-text column, as the credit
            /// item description and note fields are.
            /// </summary>
            [GarroraCanFilter(canFilter: true, canDisplay: true)]
            public const string NotesText = "Notes|(text)|" + NoteTable + "|Notes_PlainText";
        }
        #endregion
    }
}
