/*
 * Defines the fields a contract visit search can filter on, using the same layout of caption, type
 * tag, alias, column and optional token, with ContractItem as the primary table. Nested classes
 * group the fields by the alias they read. TContractVisitSearch chooses a join for each field by
 * that class or by classification alias substrings in the string.
 */
namespace Garrora.Search
{
    using System;

    public class TContractVisitField : TSearchableFieldClass
    {
        /// <summary>
        /// Most field strings below spell table names as literals instead of using these constants.
        /// The literals ContractItem and _CONTRACT_Contract must stay equal to contractVisitTable
        /// and contractTable.
        /// </summary>
        public const string contractVisitTable = "ContractItem";
        public const string contractTable = "_CONTRACT_Contract";
        public const string locationAddressTable = "_LOCATIONADDRESS_Address";
        public const string contractVisitEquipmentTable = "_EQUIPMENT_EquipmentLink";
        public const string engineerPlanningTable = "_ENGINEERPLANNING_EngineerPlanning";
        public const string contractClassificationTable = "_CONTRACT_CLASSIFICATION_Classification";
        public const string contractClassificationLinkTable = "_CONTRACT_CLASSIFICATIONLINK_ClassificationLink";

        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|ContractItem|ID";
        [GarroraCanFilter]
        public const string Title = "Title|(string)|ContractItem|Title";
        [GarroraCanFilter]
        public const string Complete = "Complete|(bool)|ContractItem|Complete|BOOLEAN_YESNO_DROPDOWN";
        [GarroraCanFilter]
        public const string StartDate = "Start Date|(datetime)|ContractItem|StartDate";
        [GarroraCanFilter]
        public const string EndDate = "End Date|(datetime)|ContractItem|EndDate";
        [GarroraCanFilter(false, true)]
        public const string ContractID = "ContractID|(int)|ContractItem|ContractID";

        /// <summary>
        /// Grouping is read through _LOCATIONADDRESS_Address, which the search joins on
        /// ContractItem.SiteID.
        /// </summary>
        public class LocationAddress
        {
            [GarroraCanFilter(false, true)]
            public const string Grouping = "Grouping|(int)|_LOCATIONADDRESS_Address|Grouping";
        }

        /// <summary>
        /// Holds fields of the contract that owns the visit. The first five read
        /// _CONTRACT_Contract. The classification fields carry _CONTRACT_ plus a classification
        /// alias, so they are routed to separate join chains under their own prefixes.
        /// </summary>
        public class Contract
        {
            [GarroraCanFilter]
            public const string CompanyID = "Customer|(int)|_CONTRACT_Contract|CompanyID|CUSTOMER_SELECT_BUTTON";
            [GarroraCanFilter]
            public const string ContractLevelClassificationID = "Contract Level|(int)|_CONTRACT_Contract|ContractLevelClassificationID|CONTRACT_LEVEL_DROPDOWN";
            [GarroraCanFilter]
            public const string ContractTypeClassification = "Contract Type|(int)|_CONTRACT_Contract|ContractTypeClassification|CONTRACT_TYPE_DROPDOWN";
            [GarroraCanFilter]
            public const string CustomerReference = "Customer Reference|(string)|_CONTRACT_Contract|CustomerReference";
            [GarroraCanFilter]
            public const string Title = "Contract Title|(string)|_CONTRACT_Contract|Title";
            [GarroraCanFilter(true)]
            public const string ContractClassificationID = "Contract" + "|(int)|" + contractClassificationTable + "|ParentClassifications";
            /// <summary>
            /// Each link-value field pairs its free type with a matching type tag, for example
            /// Number with (decimal) and YesNo with (bool).
            /// </summary>
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.Number)]
            public const string ContractClassificationLinkValueNumber = "Contract" + "|(decimal)|" + contractClassificationLinkTable + "|UserValueNumber";
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.Text)]
            public const string ContractClassificationLinkValueText = "Contract" + "|(string)|" + contractClassificationLinkTable + "|UserValueText";
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.DateTime)]
            public const string ContractClassificationLinkValueDateTime = "Contract" + "|(datetime)|" + contractClassificationLinkTable + "|UserValueDateTime";
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.YesNo)]
            public const string ContractClassificationLinkValueYesNo = "Contract" + "|(bool)|" + contractClassificationLinkTable + "|UserValueYesNo";
        }

        /// <summary>
        /// Equipment link rows are joined to the visit, not to its contract.
        /// </summary>
        public class Equipment
        {
            [GarroraCanFilter(false, true)]
            public const string EquipmentID = "Equipment ID|(string)|" + contractVisitEquipmentTable + "|EquipmentID";
        }

        /// <summary>
        /// EngineerID reads the ContactID column of the engineer planning alias, which is joined by
        /// ForeignID and ForeignTable on the visit.
        /// </summary>
        public class EngineerPlanning
        {
            [GarroraCanFilter(false, false)]
            public const string EngineerID = "Engineer|(string)|" + engineerPlanningTable + "|ContactID|ENGINEER_DROPDOWN";
        }
    }
}
