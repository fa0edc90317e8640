/*
 * Declares the equipment fields a search can filter on, each as a constant string of
 * pipe-separated parts: a label, a type in parentheses, a table alias and a column, with an
 * optional fifth part such as EQUIPMENT_CATEGORY_DROPDOWN. Constants on the outer class cover the
 * Equipment table and its classification tables, while the nested classes group fields that live
 * on joined tables. TEquipmentSearch.GetJoins chooses joins by the nested class that declares a
 * field, or by substrings of the field string, and its ON clauses use the same alias text these
 * constants carry.
 */
namespace Garrora.Search
{
    using Garrora.Data;

    public class TEquipmentField : TSearchableFieldClass
    {
        public const string equipmentTable = "Equipment";

        public const string jobTable = "Job";

        public const string quoteTable = "Quote";

        /// <summary>
        /// The aliases below are a prefix plus a table name, so this one reads
        /// _EQUIPMENT_CLASSIFICATION_Classification; TEquipmentSearch.GetJoins tests field strings
        /// for such substrings, so changing a prefix changes which join a field gets.
        /// </summary>
        public const string equipmentClassificationTable = "_EQUIPMENT_CLASSIFICATION_" + "Classification";

        public const string equipmentClassificationLinkTable = "_EQUIPMENT_CLASSIFICATIONLINK_" + "ClassificationLink";

        public const string categoryClassificationTable = "_CATEGORY_" + "Classification";

        /// <summary>
        /// Equals the [_ADDRESS_Address] alias that TEquipmentSearch.GetJoins builds from the
        /// _ADDRESS_ prefix and the Address table, which differs from the [_COMPANY_Address] alias
        /// of the forced join.
        /// </summary>
        public const string equipmentAddressTable = "_ADDRESS_" + "Address";

        public const string equipmentJobTable = "_JOB_" + "Job";

        public const string equipmentQuoteTable = "_QUOTE_" + "Quote";

        public const string equipmentLinkTable = "_EQUIPMENTLINK_" + "EquipmentLink";

        /// <summary>
        /// Virtual Company alias so search field can remain unique.
        /// </summary>
        public const string VIRTUAL_EQUIPMENT_COMPANY = "***VIRTUAL_EQUIPMENT_COMPANY";

        /// <summary>
        /// Virtual Site alias so search field can remain unique.
        /// </summary>
        public const string VIRTUAL_SITE_WHOLEADDRESS = "***VIRTUAL_SITE_WHOLEADDRESS";

        /// <summary>
        /// Virtual ContractVisitID alias so search field can remain unique.
        /// </summary>
        public const string VIRTUAL_EQUIPMENT_CONTRACT_VISITID = "***VIRTUAL_EQUIPMENT_CONTRACT_VISITID";

        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|" + TEquipmentField.equipmentTable + "|ID";

        [GarroraCanFilter]
        public const string Description = "Description|(string)|" + TEquipmentField.equipmentTable + "|Description";

        [GarroraCanFilter]
        public const string Make = "Make|(string)|" + TEquipmentField.equipmentTable + "|Make";

        [GarroraCanFilter]
        public const string Model = "Model|(string)|" + TEquipmentField.equipmentTable + "|Model";

        [GarroraCanFilter]
        public const string Serial = "Serial|(string)|" + TEquipmentField.equipmentTable + "|Serial";

        [GarroraCanFilter]
        public const string RefNo = "Ref No|(string)|" + TEquipmentField.equipmentTable + "|RefNo";

        /// <summary>
        /// Describes the InstallDate column, labelled Install Date and typed (datetime), whatever
        /// the constant's name.
        /// </summary>
        [GarroraCanFilter]
        public const string CountryCode = "Install Date|(datetime)|" + TEquipmentField.equipmentTable + "|InstallDate";

        [GarroraCanFilter]
        public const string Decommissioned = "Decommissioned|(bool)|" + TEquipmentField.equipmentTable + "|Decommissioned|" + "BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter]
        public const string DecommissionedDate = "Decommissioned Date|(datetime)|" + TEquipmentField.equipmentTable + "|DecommissionedDate";

        [GarroraCanFilter]
        public const string WarrantyExpiry = "Warranty Expiry|(datetime)|" + TEquipmentField.equipmentTable + "|WarrantyExpiry";

        [GarroraCanFilter]
        public const string NextServiceDue = "Next Service Due|(datetime)|" + TEquipmentField.equipmentTable + "|NextServiceDue";

        [GarroraCanFilter]
        public const string PlantLocation = "Plant Location|(string)|" + TEquipmentField.equipmentTable + "|PlantLocation";

        [GarroraCanFilter]
        public const string FGasReferenceNo = "FGas Reference No|(string)|" + TEquipmentField.equipmentTable + "|FGasReferenceNo";

        [GarroraCanFilter]
        public const string CategoryID = "Category|(int)|" + TEquipmentField.equipmentTable + "|CategoryClassificationID|" + "EQUIPMENT_CATEGORY_DROPDOWN";

        [GarroraCanFilter]
        public const string RefrigerentSystemID = "Refrigerant System|(int)|" + TEquipmentField.equipmentTable + "|RefrigerentSystemID|" + "REFRIGERANT_SYSTEM_SELECT_BUTTON";

        /// <summary>
        /// This field carries no GarroraCanFilter attribute, unlike its neighbours.
        /// </summary>
        public const string AddressGrouping = "Site|(int)|" + TEquipmentField.equipmentTable + "|AddressGrouping|" + "COMPANY_ADDRESS_SELECT_BUTTON";

        /// <summary>
        /// Here the first part is the Equipment table name rather than a label, and the alias part
        /// _EQUIPMENT_CLASSIFICATION_Classification is what GetJoins matches by substring to join
        /// the link table and then Classification.
        /// </summary>
        [GarroraCanFilter(true)]
        public const string ClassificationID = TEquipmentField.equipmentTable + "|(int)" + "|" + TEquipmentField.equipmentClassificationTable + "|" + "ParentClassifications";

        /// <summary>
        /// The four value fields differ only in their type part and column; each carries the
        /// _EQUIPMENT_CLASSIFICATIONLINK_ClassificationLink alias, so any of them makes GetJoins
        /// add the link join filtered to ForeignTable 'Equipment'.
        /// </summary>
        [GarroraCanFilter(true, false, true, eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = TEquipmentField.equipmentTable + "|(decimal)" + "|" + TEquipmentField.equipmentClassificationLinkTable + "|" + "UserValueNumber";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = TEquipmentField.equipmentTable + "|(string)" + "|" + TEquipmentField.equipmentClassificationLinkTable + "|" + "UserValueText";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = TEquipmentField.equipmentTable + "|(datetime)" + "|" + TEquipmentField.equipmentClassificationLinkTable + "|" + "UserValueDateTime";

        [GarroraCanFilter(true, false, true, eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = TEquipmentField.equipmentTable + "|(bool)" + "|" + TEquipmentField.equipmentClassificationLinkTable + "|" + "UserValueYesNo";

        /// <summary>
        /// Membership in this nested class is what makes TEquipmentSearch.GetJoins join
        /// [_ADDRESS_Address] to Equipment on AddressGrouping, limited to the current address
        /// version.
        /// </summary>
        public class Address
        {
            [GarroraCanFilter()]
            public const string CompanyID = "Company|(int)|" + TEquipmentField.equipmentAddressTable + "|" + TEquipmentField.VIRTUAL_EQUIPMENT_COMPANY + "|" + "CUSTOMER_SELECT_BUTTON";

            public const string ForeignTable = "ForeignTable|(string)|" + TEquipmentField.equipmentAddressTable + "|" + "ForeignTable";

            [GarroraCanFilter(false, true)]
            public const string ForeignID = "ForeignID|(int)|" + TEquipmentField.equipmentAddressTable + "|" + "ForeignID";

            public const string AddressGrouping = "AddressGrouping|(int)|" + TEquipmentField.equipmentAddressTable + "|" + "AddressGrouping";
        }

        /// <summary>
        /// Fields here cause GetJoins to reach Job through an EquipmentLink row whose ForeignTable
        /// is '[Job]', under the _JOB_ prefix.
        /// </summary>
        public class Job
        {
            [GarroraCanFilter()]
            public const string StartDate = "Job Start Date|(datetime)|" + TEquipmentField.equipmentJobTable + "|" + "StartDate";

            [GarroraCanFilter()]
            public const string EndDate = "Job End Date|(datetime)|" + TEquipmentField.equipmentJobTable + "|" + "EndDate";
        }

        /// <summary>
        /// Quote fields follow the same EquipmentLink route as Job but under the _QUOTE_ prefix and
        /// ForeignTable '[Quote]', so a search using both adds two separate EquipmentLink aliases.
        /// </summary>
        public class Quote
        {
            [GarroraCanFilter()]
            public const string QuoteDate = "Quote Date|(datetime)|" + TEquipmentField.equipmentQuoteTable + "|" + "QuoteDate";
        }

        /// <summary>
        /// Fields here join EquipmentLink on EquipmentID alone, with no ForeignTable condition in
        /// the ON clause; ForeignTable and ForeignID appear as fields of this class.
        /// </summary>
        public class EquipmentLink
        {
            [GarroraCanFilter(false, true)]
            public const string ContractVisitID = "Company|(int)|" + TEquipmentField.equipmentLinkTable + "|" + TEquipmentField.VIRTUAL_EQUIPMENT_CONTRACT_VISITID;

            [GarroraCanFilter(false, true)]
            public const string ForeignID = "ForeignID|(int)|" + TEquipmentField.equipmentLinkTable + "|" + "ForeignID";

            [GarroraCanFilter(false, true)]
            public const string ForeignTable = "ForeignTable|(string)|" + TEquipmentField.equipmentLinkTable + "|" + "ForeignTable";
        }

        /// <summary>
        /// Names Address.CompanyID as the customer field; when a criterion uses it, GetJoins adds
        /// the [_ADDRESS_Address] join because that constant sits in the Address class.
        /// </summary>
        public override string CustomerRemoteSearchField
        {
            get
            {
                return TEquipmentField.Address.CompanyID;
            }
        }
    }
}
