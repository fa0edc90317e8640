/*
 * Defines the fields a contract search can filter on. Each is a pipe-separated string of caption,
 * bracketed type tag, table alias and column, with an optional fifth token such as
 * CUSTOMER_SELECT_BUTTON. Top-level fields read the Contract table directly. Fields in the nested
 * Equipment, Site and Customer classes, and the classification fields, name aliases that
 * TContractSearch.GetJoins must join first. GetJoins chooses each join by testing the field string
 * for alias substrings or by which nested class declares the field, so the alias segment of each
 * string is load-bearing.
 */
namespace Garrora.Search
{
    using System;

    public class TContractField
    {
        /// <summary>
        /// Each joined alias is a prefix plus the real table name; for example _COMPANY_ plus
        /// Company gives _COMPANY_Company, the exact text that AddJoinItem and the ON clauses in
        /// TContractSearch use.
        /// </summary>
        public const string ContractTable = "Contract";
        public const string EquipmentLinkTable = "_EQUIPMENT_EquipmentLink";
        public const string ContractCompanyTable = "_COMPANY_Company";
        public const string contractAddressLinkTable = "_SITE_ContractAddressLink";
        public const string contractClassificationTable = "_CONTRACT_CLASSIFICATION_Classification";
        public const string contractClassificationLinkTable = "_CONTRACT_CLASSIFICATIONLINK_ClassificationLink";
        public const string customerClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
        public const string customerClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
        /// <summary>
        /// Holds the same text that Customer.Name writes out as a literal in its column segment, so
        /// the two must stay identical if either changes.
        /// </summary>
        public const string VIRTUAL_CONTRACT_CUSTOMER_NAME = "***VIRTUAL_CONTRACT_CUSTOMER_NAME";
        /// <summary>
        /// Same value as ContractCompanyTable.
        /// </summary>
        public const string companyTable = "_COMPANY_Company";

        [GarroraCanFilter(false, true)]
        public const string ID = "ID|(int)|" + ContractTable + "|ID";
        [GarroraCanFilter(false, true)]
        public const string ContractTypeClassificationID = "ContractTypeClassification|(int)|" + ContractTable + "|ContractTypeClassification";
        [GarroraCanFilter]
        public const string SuspendContract = "Suspend Contract|(bool)|" + ContractTable + "|SuspendContract";
        [GarroraCanFilter]
        public const string Title = "Title|(string)|" + ContractTable + "|Title";
        [GarroraCanFilter]
        public const string CompanyID = "Customer|(int)|" + ContractTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
        [GarroraCanFilter]
        public const string ContractNumber = "Contract Number|(int)|" + ContractTable + "|ContractNumber";
        [GarroraCanFilter]
        public const string Prefix = "Prefix|(string)|" + ContractTable + "|Prefix";
        [GarroraCanFilter]
        public const string StartDate = "Start Date|(datetime)|" + ContractTable + "|StartDate";
        [GarroraCanFilter]
        public const string EndDate = "End Date|(datetime)|" + ContractTable + "|EndDate";
        [GarroraCanFilter]
        public const string CustomerReference = "Customer Reference|(string)|" + ContractTable + "|CustomerReference";
        /// <summary>
        /// Classification fields use the owning entity name, Contract, as their first segment. The
        /// _CONTRACT_ alias makes TContractSearch join ClassificationLink and then Classification
        /// for this field.
        /// </summary>
        [GarroraCanFilter(true)]
        public const string ClassificationID = "Contract" + "|(int)|" + contractClassificationTable + "|ParentClassifications";
        /// <summary>
        /// In the four link-value fields, the free-type argument matches the type tag: Number with
        /// (decimal), Text with (string), DateTime with (datetime) and YesNo with (bool). Each
        /// reads a different UserValue column of the same link alias.
        /// </summary>
        [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = "Contract" + "|(decimal)|" + contractClassificationLinkTable + "|UserValueNumber";
        [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = "Contract" + "|(string)|" + contractClassificationLinkTable + "|UserValueText";
        [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = "Contract" + "|(datetime)|" + contractClassificationLinkTable + "|UserValueDateTime";
        [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = "Contract" + "|(bool)|" + contractClassificationLinkTable + "|UserValueYesNo";

        /// <summary>
        /// Carries no GarroraCanFilter attribute, unlike its neighbours.
        /// </summary>
        public const string IsTempalte ="IsTemplate|(bool)|" + ContractTable + "|IsTemplate";

        #region Equipment
        public class Equipment
        {
            [GarroraCanFilter]
            public const string ID = "Equipment|(int)|" + EquipmentLinkTable + "|EquipmentID|EQUIPMENT_SELECT_BUTTON";
        }
        #endregion

        #region Site
        public class Site
        {
            /// <summary>
            /// Reads AddressGrouping on the ContractAddressLink alias, which TContractSearch joins
            /// by ContractID.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string Grouping = "Site|(int)|" + contractAddressLinkTable + "|AddressGrouping|COMPANY_ADDRESS_SELECT_BUTTON";
        }
        #endregion

        #region Customer
        public class Customer
        {
            /// <summary>
            /// Unlike its neighbours, its column segment is the VIRTUAL_CONTRACT_CUSTOMER_NAME text
            /// rather than a plain column name, and it sits on the joined _COMPANY_Company alias.
            /// </summary>
            [GarroraCanFilter]
            public const string Name = "Customer Name|(string)|" + ContractCompanyTable + "|" + "***VIRTUAL_CONTRACT_CUSTOMER_NAME";
            [GarroraCanFilter(false, true)]
            public const string CompanyName = "Company Name|(string)|" + ContractCompanyTable + "|CompanyName";
            [GarroraCanFilter(false, true)]
            public const string Salutation = "Company Salutation|(string)|" + ContractCompanyTable + "|Salutation";
            [GarroraCanFilter(false, true)]
            public const string FirstName = "Company First Name|(string)|" + ContractCompanyTable + "|FirstName";
            [GarroraCanFilter(false, true)]
            public const string Surname = "Company Surname|(string)|" + ContractCompanyTable + "|Surname";
            [GarroraCanFilter]
            public const string AccountManagerID = "Account Manager|(int)|" + ContractCompanyTable + "|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
            [GarroraCanFilter(false, true)]
            public const string RecordType = "RecordType|(bool)|" + ContractCompanyTable + "|RecordType";
            /// <summary>
            /// These customer classification fields are declared in Customer, but their strings
            /// contain _COMPANY_ and a classification alias. TContractSearch therefore routes them
            /// to its own company-plus-classification join chain before the Customer class test is
            /// reached, not to the plain _COMPANY_Company join.
            /// </summary>
            [GarroraCanFilter(true)]
            public const string CustomerClassificationID = "Customer" + "|(int)|" + customerClassificationTable + "|ParentClassifications";
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.Number)]
            public const string CustomerClassificationLinkValueNumber = "Customer" + "|(decimal)|" + customerClassificationLinkTable + "|UserValueNumber";
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.Text)]
            public const string CustomerClassificationLinkValueText = "Customer" + "|(string)|" + customerClassificationLinkTable + "|UserValueText";
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.DateTime)]
            public const string CustomerClassificationLinkValueDateTime = "Customer" + "|(datetime)|" + customerClassificationLinkTable + "|UserValueDateTime";
            [GarroraCanFilter(true, false, true, Data.eClassificationFreeType.YesNo)]
            public const string CustomerClassificationLinkValueYesNo = "Customer" + "|(bool)|" + customerClassificationLinkTable + "|UserValueYesNo";
        }
        #endregion
    }
}
