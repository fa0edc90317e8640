using System;
using System.Linq;
using System.Windows.Forms;
using Garrora.Data;

namespace Garrora.Search
{
    #region Fields

    // For the field to be recognized, the name on the left hand side of the field assignment has to be exactly the same as the table name, camel cased, such that underscores are removed, and the table name is made singular
    // There has to be no other GarroraCanFilter (or derived) attributes on that field.
    // e.g. for the area table, the name of the field would be 'Area', but for 'Activity' it must be 'ActivityTable'

    // For the dropdowns in the report builder, generated from these lists, to look reasonable, supply names of the appropriate versions e.g. SysUser, User, CompanyUser as required

	// Skynet Data viewer
	// Skynet Table name, row- autoclear, findfilter text, findfilter links, internal id, is default
	// attachments class name \.[TV]Base(.+) from skynet table name, find filter may not work properly for skynet table names with weird characters, internal id is
	// what the internal id should match (in case other table names are used) links means this table has a findfilter as well, but this variant will find on another field
	// note, if you want to specify a SearchableFieldClass for a skynet data viewer but dont want it in the search page combo box, then specify "X" for the internal id
   
    public class CsvImportFieldAddress : TSearchableFieldClass
    {
        // ROOT TABLE - SessionMobileView table that contains the row in which the XMLID belongs to (its the tablename in TFirmWork... so TBase removed)
        public const string addressTable = "Address";
        public const string companyTable = "_COMPANY_Company";
        public const string contactTable = "_CONTACT_Contact";
        /// <summary>
        /// The three-star prefix marks a virtual field name, as the field-string convention above
        /// requires.
        /// </summary>
        public const string VIRTUAL_COMPANYADDRESS_CONTACT_NAME = "***VIRTUAL_COMPANYADDRESS_CONTACT_NAME";
        /// <summary>
        /// These table names must stay const, because the const field strings below concatenate
        /// them and a const initializer accepts only compile-time constants.
        /// </summary>
        public const string addressClassificationTable = "_ADDRESS_CLASSIFICATION_Classification";
        public const string addressClassificationLinkTable = "_ADDRESS_CLASSIFICATIONLINK_ClassificationLink";
        public const string VIRTUAL_WHOLEADDRESS = "***VIRTUAL_WHOLEADDRESS";
        /// <summary>
        /// Spliced into CompanyID below as the name under which the compared values are held.
        /// </summary>
        public const string VIRTUAL_ADDRESS_COMPANYID = "***VIRTUAL_ADDRESS_COMPANYID";

        // Optional real properties that the xmlid in question in question has. Prefix field name with the skynet table name to make it unique

        // Note, these are all the fields that appear of an address viewer form when imported. It would be nice to make this automatic from the form.

        // For foreign key fields use a field name of 'FieldName|(dataType)|tablename|replace_wIth_field_name'
        // For virtual fields (added as client side supplementary fields) use a field name (should start with 3 stars) |(data type)|SkynetCompareTableName|field_name_underwhich_the_compared_values_are_in_the_md5hash
        [GarroraCanFilter]
        public const string Description = "Description|(string)|Address|Description";
        [GarroraCanFilter]
        public const string Reference = "Reference|(string)|Address|Reference";
        [GarroraCanFilter]
        public const string Town = "Town|(string)|Address|Town";
        [GarroraCanFilter]
        public const string PostCode = "PostCode|(string)|Address|PostCode";
        [GarroraCanFilter]
        public const string County = "County|(string)|Address|County";
        [GarroraCanFilter]
        public const string CountryCode = "Country Code|(string)|Address|CountryCode";

        [GarroraCanFilter(false, true)]
        public const string CurrentVersion = "CurrentVersion|(bool)|Address|CurrentVersion";


        /// <summary>
        /// This builds
        /// "Address|(int)|_ADDRESS_CLASSIFICATION_Classification|ParentClassifications"; the first
        /// part is "Address", not a field name as in the plain fields above.
        /// </summary>
        [GarroraCanFilter(true)]
        public const string ClassificationID = "Address" + "|(int)|" + addressClassificationTable + "|" + "ParentClassifications";

        /// <summary>
        /// The four classification link fields differ only in the data type in the string and the
        /// eClassificationFreeType argument. Keep the two matched when adding another, e.g.
        /// (decimal) with Number on the UserValueNumber column.
        /// </summary>
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "Address" + "|(decimal)|" + addressClassificationLinkTable + "|" + "UserValueNumber";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "Address" + "|(string)|" + addressClassificationLinkTable + "|" + "UserValueText";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "Address" + "|(datetime)|" + addressClassificationLinkTable + "|" + "UserValueDateTime";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "Address" + "|(bool)|" + addressClassificationLinkTable + "|" + "UserValueYesNo";

        /// <summary>
        /// Unlike the others, this string has five parts:
        /// "Company|(int)|Address|***VIRTUAL_ADDRESS_COMPANYID|CUSTOMER_SELECT_BUTTON".
        /// </summary>
        [GarroraCanFilter]
        public const string CompanyID = "Company" + "|(int)|Address|" + VIRTUAL_ADDRESS_COMPANYID + "|CUSTOMER_SELECT_BUTTON";

        /// <summary>
        /// The table type this address is actually for
        /// </summary>        
        [GarroraCanFilter(false, true)]
        public const string ForeignTable = "ForeignTable|(string)|Address|ForeignTable";

        /// <summary>
        /// The id into the ForeignTable for whatever this address is for.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ForeignID = "ForeignID|(int)|Address|ForeignID";

        /// <summary>
        /// Returns the CompanyID field string, so the customer search field is the virtual company
        /// id field rather than a column on Address.
        /// </summary>
        public override string CustomerRemoteSearchField
        {
            get
            {
                return CompanyID;
            }
        }
    }

    #endregion Search object

}
