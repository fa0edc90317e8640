using Garrora.Data;

namespace Garrora.Search
{

    /// <summary>
    /// Enumeration class for fields that are searchable and sortable on
    /// </summary>
    public class TRefrigerentSystemField : TSearchableFieldClass
    {
        /// <summary>
        /// set to the table that this search applies to
        /// </summary>
        public const string refrigerentSystemTable = "RefrigerationSystem";

        /// <summary>
        /// Joined table
        /// </summary>
        private const string locationAddressTable = "_LOCATIONADDRESS_Address";

        /// <summary>
        /// Search field for ID, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|RefrigerationSystem|ID";

        /// <summary>
        /// Search field for Description, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string Description = "Description|(string)|RefrigerationSystem|Description";

        /// <summary>
        /// Search field for InstallationDate
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string InstallationDate = "Installation Date|(datetime)|RefrigerationSystem|InstallationDate";

        /// <summary>
        /// Search field for CommissioningDate
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string CommissioningDate = "Commissioning Date|(datetime)|RefrigerationSystem|CommissioningDate";

        /// <summary>
        /// Search field for Reference, converted to index automatically by BuildSQLScript.exe. 
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string Reference = "Reference|(string)|RefrigerationSystem|Reference";

        /// <summary>
        /// Search field for RefrigerantID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string RefrigerantID = "Refrigerant|(int)|RefrigerationSystem|RefrigerentTypeID|FGAS_REFRIGERANT_DROPDOWN";

        /// <summary>
        /// Search field for CompanyID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string CompanyID = "Company|(int)|RefrigerationSystem|CompanyID|CUSTOMER_SELECT_BUTTON";

        /// <summary>
        /// Search field for CommissioningCompanyID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string CommissioningCompanyID = "Commissioning Company|(int)|RefrigerationSystem|CommissioningCompanyID|SUPPLIER_SELECT_BUTTON";

        /// <summary>
        /// Search field for InstallerID
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string InstallerID = "Installer|(int)|RefrigerationSystem|InstallerID|SUPPLIER_SELECT_BUTTON";

        /// <summary>
        /// Search field for LocationAddressID
        /// </summary>
        [GarroraCanFilter]
        public const string LocationAddressGrouping = "Location Address|(int)|RefrigerationSystem|LocationAddressID|COMPANY_ADDRESS_SELECT_BUTTON";

        /// <summary>
        /// Used to override field used to filter, when using buttons that allow filtering on custom criteria
        /// </summary>
        public override string CustomerRemoteSearchField
        {
            // Returns CompanyID, so custom customer-button filters act on
            // RefrigerationSystem.CompanyID directly, without a join.
            get
            {
                // Changing CompanyID's string also changes the customer-button filter.
                return CompanyID;
            }
        }

        /// <summary>
        /// Describes the structure of the search results
        ///  Field selectionName localizationName TableName FieldName(when not building an SQL query, this refers to the left column header in the search results) LookupList
        /// </summary>
        public TRefrigerentSystemField()
        {
        }

        /// <summary>
        /// Mapping from Location Address Search Fields
        /// </summary>
        public class LocationAddress
        {
            /// <summary>
            /// These fields read from locationAddressTable, an aliased Address join. No GetJoins
            /// override appears alongside this field class.
            /// </summary>
            [GarroraCanFilter]
            public const string Line1 = "Location Address Line 1|(string)|" + locationAddressTable + "|Line1";

            /// <summary>
            /// Line2 uses the same alias as Line1 and needs the same join.
            /// </summary>
            [GarroraCanFilter]
            public const string Line2 = "Location Address Line 2|(string)|" + locationAddressTable + "|Line2";

            /// <summary>
            /// The postcode is matched as a string field on the same joined Address alias.
            /// </summary>
            [GarroraCanFilter]
            public const string Postcode = "Location Address Postcode|(string)|" + locationAddressTable + "|Postcode";
        }
    }
}
