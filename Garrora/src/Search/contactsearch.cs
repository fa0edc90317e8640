/*
 * Defines the contact fields a user can filter on, and the search that turns those filters into
 * joins over contacts. Each field constant is a pipe-separated string of label, type tag, table
 * alias and column, sometimes followed by a fifth token. The nested classes group fields by the
 * related table they need. TContactSearch.GetJoins checks each criteria item's Field, either by
 * substring or with IsFieldInClass against those nested classes, and appends join tables and ON
 * clauses to the two lists it is given. GetList wraps the base _GetList and casts its results to
 * TContact.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Garrora.Data;

namespace Garrora.Search
{
    public class TContactField : TSearchableFieldClass
    {
        // SQL Provider Definition
        public const string contactTable = "Contact";
        /// <summary>
        /// Alias names are a prefix followed by the real table name. GetJoins registers this join
        /// as AddJoinItem(joinTables, "_SITE_", "Address"), and its ON clauses name
        /// [_SITE_Address], so these constants must stay in step with those calls.
        /// </summary>
        public const string siteTable = "_SITE_Address";
        public const string addressTable = "_ADDRESS_Address";
        public const string companyTable = "_COMPANY_Company";
        public const string contactLinkTable = "_CONTACTLINK_ContactLink";

        // Virtual Field Names
        public const string VIRTUAL_CONTACT_FULLNAME = "***VIRTUAL_CONTACT_FULLNAME";
        public const string VIRTUAL_CONTACT_COMPANY = "***VIRTUAL_CONTACT_COMPANY";
        public const string VIRTUAL_CONTACT_SITE_WHOLEADDRESS = "***VIRTUAL_CONTACT_SITE_WHOLEADDRESS";
        public const string VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS = "***VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS";
        public const string VIRTUAL_CONTACT_COMPANY_NAME = "***VIRTUAL_CONTACT_COMPANY_NAME";

        // Classification Tables Schema
        private const string contactClassificationTable = "_CONTACT_CLASSIFICATION_Classification";
        private const string contactClassificationLinkTable = "_CONTACT_CLASSIFICATIONLINK_ClassificationLink";
        private const string companyClassificationTable = "_COMPANY_CLASSIFICATION_Classification";
        private const string companyClassificationLinkTable = "_COMPANY_CLASSIFICATIONLINK_ClassificationLink";
        private const string siteClassificationTable = "_SITE_CLASSIFICATION_Classification";
        private const string siteClassificationLinkTable = "_SITE_CLASSIFICATIONLINK_ClassificationLink";

        // Main Contact Form Tab OR TContactForm.TContactForm_Screen_WhereClauses
        [GarroraCanFilter]
        public const string Surname = $"Surname|(string)|{contactTable}|Surname";
        [GarroraCanFilter]
        public const string FirstName = $"First Name|(string)|{contactTable}|FirstName";
        [GarroraCanFilter]
        public const string Salutation = $"Salutation|(string)|{contactTable}|Salutation";
        [GarroraCanFilter]
        public const string FullName = $"Full Name|(string)|{contactTable}|{VIRTUAL_CONTACT_FULLNAME}";
        /// <summary>
        /// The fifth pipe-separated token, here CONTACT_TYPE_DROPDOWN, follows the column. Fields
        /// without such a token end at the column.
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string ContactTypeClassificationID = $"Contact Type|(int)|{contactTable}|ContactTypeClassificationID|CONTACT_TYPE_DROPDOWN";
        /// <summary>
        /// This string contains both _CONTACT_ and _CLASSIFICATION_Classification, so GetJoins
        /// answers it with the two-join chain from the classification link to the classification.
        /// </summary>
        [GarroraCanFilter(true)]
        public const string ClassificationID = $"Contact|(int)|{contactClassificationTable}|ParentClassifications";
        /// <summary>
        /// The four value fields share the label Contact and the link table. They differ in type
        /// tag, in UserValue column and in the eClassificationFreeType passed to the attribute, and
        /// each takes only the single ClassificationLink join.
        /// </summary>
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)]
        public const string ClassificationLinkValueNumber = $"Contact|(decimal)|{contactClassificationLinkTable}|UserValueNumber";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)]
        public const string ClassificationLinkValueText = $"Contact|(string)|{contactClassificationLinkTable}|UserValueText";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)]
        public const string ClassificationLinkValueDateTime = $"Contact|(datetime)|{contactClassificationLinkTable}|UserValueDateTime";
        [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)]
        public const string ClassificationLinkValueYesNo = $"Contact|(bool)|{contactClassificationLinkTable}|UserValueYesNo";
        [GarroraCanFilter]
        public const string Engineer = $"Engineer|(bool)|{contactTable}|Engineer";
        [GarroraCanFilter(false, true)]
        public const string HubspotID = $"HubspotID|(int)|{contactTable}|HubspotID";
        [GarroraCanFilter(false, true)]
        public const string NoLongerEmployed = $"NoLongerEmployed|(bool)|{contactTable}|NoLongerEmployed|BOOLEAN_YESNO_DROPDOWN";

        [GarroraCanFilter(false, true)]
        public const string ID = $"ID|(int)|{contactTable}|ID";

        /// <summary>
        /// These are fields on the contact-to-address link row. GetJoins finds them through
        /// IsFieldInClass and joins the link on ContactID.
        /// </summary>
        public class ContactLink
        {
            // Contact Link Object or TContactForm.TContactForm_ContactLinkObject_WhereClauses
            [GarroraCanFilter]
            public const string MainContact = $"Main Contact|(bool)|{contactLinkTable}|MainContact|BOOLEAN_YESNO_DROPDOWN";
            [GarroraCanFilter]
            public const string InvoiceContact = $"Invoice Contact|(bool)|{contactLinkTable}|InvoiceContact|BOOLEAN_YESNO_DROPDOWN";

            [GarroraCanFilter(false, true)]
            public const string AddressGrouping = $"AddressGrouping|(int)|{contactLinkTable}|AddressGrouping";
        }

        /// <summary>
        /// Site fields reach the address through the contact's link row. GetJoins joins ContactLink
        /// on ContactID, then joins the current Address version whose Grouping equals the link's
        /// AddressGrouping.
        /// </summary>
        public class Site
        {
            // Site Object or TContactForm.TContactForm_SiteObject_WhereClauses
            [GarroraCanFilter]
            public const string WholeAddress = $"Site Address|(string)|{siteTable}|{VIRTUAL_CONTACT_SITE_WHOLEADDRESS}";
            [GarroraCanFilter]
            public const string Description = $"Site Description|(string)|{siteTable}|Description";
            [GarroraCanFilter]
            public const string Line1 = $"Site Line 1|(string)|{siteTable}|Line1";
            [GarroraCanFilter]
            public const string Line2 = $"Site Line 2|(string)|{siteTable}|Line2";
            [GarroraCanFilter]
            public const string Line3 = $"Site Line 3|(string)|{siteTable}|Line3";
            [GarroraCanFilter]
            public const string Town = $"Site Town|(string)|{siteTable}|Town";
            [GarroraCanFilter]
            public const string Postcode = $"Site Postcode|(string)|{siteTable}|Postcode";
            [GarroraCanFilter]
            public const string County = $"Site County|(string)|{siteTable}|County";

            [GarroraCanFilter(false, true)]
            public const string ForeignID = $"ForeignID|(int)|{siteTable}|ForeignID";
            [GarroraCanFilter(false, true)]
            public const string ForeignTable = $"ForeignTable|(string)|{siteTable}|ForeignTable";

            /// <summary>
            /// Although it sits in the Site class, this field puts the VIRTUAL_CONTACT_COMPANY name
            /// in its column slot and ends with the CUSTOMER_SELECT_BUTTON token.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string CompanyID = $"Company|(string)|{siteTable}|{VIRTUAL_CONTACT_COMPANY}|CUSTOMER_SELECT_BUTTON";

            /// <summary>
            /// Company fields are nested inside Site. GetJoins reaches the Company table through
            /// its own ContactLink and Address pair under the _COMPANY_ prefix, then matches
            /// Company.ID to the address's ForeignID.
            /// </summary>
            public class Company
            {
                // Site Company Object or TContactForm.TContactForm_SiteObject_CompanyObject_WhereClauses
                [GarroraCanFilter]
                public const string Name = $"Company Name|(string)|{companyTable}|{VIRTUAL_CONTACT_COMPANY_NAME}";

                [GarroraCanFilter(false, true)]
                public const string CompanyName = $"Company Name|(string)|{companyTable}|CompanyName";
                [GarroraCanFilter(false, true)]
                public const string Salutation = $"Company Salutation|(string)|{companyTable}|Salutation";
                [GarroraCanFilter(false, true)]
                public const string FirstName = $"Company First Name|(string)|{companyTable}|FirstName";
                [GarroraCanFilter(false, true)]
                public const string Surname = $"Company Surname|(string)|{companyTable}|Surname";
                [GarroraCanFilter(false, true)]
                public const string RecordType = $"RecordType|(bool)|{companyTable}|RecordType";
                [GarroraCanFilter]
                public const string OnHold = $"Company On Hold|(bool)|{companyTable}|OnHold|BOOLEAN_YESNO_DROPDOWN";
                [GarroraCanFilter]
                public const string Customer = $"Company is Customer|(bool)|{companyTable}|Customer|BOOLEAN_YESNO_DROPDOWN";
                [GarroraCanFilter]
                public const string Supplier = $"Company is Supplier|(bool)|{companyTable}|Supplier|BOOLEAN_YESNO_DROPDOWN";
                [GarroraCanFilter]
                public const string Other = $"Company is Other|(bool)|{companyTable}|Other|BOOLEAN_YESNO_DROPDOWN";
                [GarroraCanFilter]
                public const string AccountManagerID = $"Company Account Manager|(int)|{companyTable}|AccountManagerID|ACCOUNT_MANAGER_DROPDOWN";
                [GarroraCanFilter]
                public const string CustomerAccountCode = $"Customer Account Code|(string)|{companyTable}|CustomerAccountCode";
                [GarroraCanFilter]
                public const string SupplierAccountCode = $"Supplier Account Code|(string)|{companyTable}|SupplierAccountCode";
                /// <summary>
                /// This string contains _COMPANY_ and _CLASSIFICATION_Classification, so it gets
                /// the four-join company classification chain rather than the contact chain.
                /// </summary>
                [GarroraCanFilter(true)]
                public const string ClassificationID = $"Company|(int)|{companyClassificationTable}|ParentClassifications";

                [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Number)]
                public const string ClassificationLinkValueNumber = $"Company|(decimal)|{companyClassificationLinkTable}|UserValueNumber";
                [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.Text)]
                public const string ClassificationLinkValueText = $"Company|(string)|{companyClassificationLinkTable}|UserValueText";
                [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.DateTime)]
                public const string ClassificationLinkValueDateTime = $"Company|(datetime)|{companyClassificationLinkTable}|UserValueDateTime";
                [GarroraCanFilter(true, false, true, Garrora.Data.eClassificationFreeType.YesNo)]
                public const string ClassificationLinkValueYesNo = $"Company|(bool)|{companyClassificationLinkTable}|UserValueYesNo";
            }
        }
        /// <summary>
        /// Address fields refer to the contact's own address rows. These are joined directly on
        /// ForeignID and ForeignTable rather than through a link row.
        /// </summary>
        public class Address
        {
            // Address Object or TContactForm.TContactForm_AddressObject_WhereClauses
            [GarroraCanFilter]
            public const string WholeAddress = $"Address|(string)|{addressTable}|{VIRTUAL_CONTACT_ADDRESS_WHOLEADDRESS}";
            [GarroraCanFilter]
            public const string Description = $"Address Description|(string)|{addressTable}|Description";
            [GarroraCanFilter]
            public const string Line1 = $"Address Line 1|(string)|{addressTable}|Line1";
            [GarroraCanFilter]
            public const string Line2 = $"Address Line 2|(string)|{addressTable}|Line2";
            [GarroraCanFilter]
            public const string Line3 = $"Address Line 3|(string)|{addressTable}|Line3";
            [GarroraCanFilter]
            public const string Town = $"Address Town|(string)|{addressTable}|Town";
            [GarroraCanFilter]
            public const string Postcode = $"Address Postcode|(string)|{addressTable}|Postcode";
            [GarroraCanFilter]
            public const string County = $"Address County|(string)|{addressTable}|County";
        }
    }

    /// <summary>
    /// Returns typed contacts, and supplies the contact-specific joins to the TSearch base.
    /// </summary>
    public class TContactSearch : TSearch
    {
        /// <summary>
        /// A single criterion is placed in a new AND group so that both overloads share one query
        /// path. With only one item in the group, the AND operator has no effect on the result.
        /// </summary>
        public List<TContact> GetList(TSearchCriteriaItem searchCriteriaItem)
        {
            TSearchCriteriaGroup group = new TSearchCriteriaGroup(eSearchLogicOperator.AND);
            group.Items.Add(searchCriteriaItem);

            return GetList(group);
        }

        /// <summary>
        /// Each returned TSuperBase is cast to TContact. An empty result gives an empty list, and
        /// an object of any other type makes the cast throw InvalidCastException.
        /// </summary>
        public List<TContact> GetList(TSearchCriteriaGroup searchCriteriaGroup)
        {
            var data = _GetList(searchCriteriaGroup);
            var converted = new List<TContact>();
            foreach (TSuperBase item in data)
            {
                converted.Add((TContact)item);
            }

            return converted;
        }

        /// <summary>
        /// Returns a new empty list on each call, so no table is named here.
        /// </summary>
        protected override List<string> TablesShowingArchivedData()
        {
            return new List<string>() {
            };
        }

        protected override string GetPrimaryTableName() // This is the main table used in the querying and for building up the TSearchResult
        {
            return TContact.DatabaseTableName;
        }

        /// <summary>
        /// The type returned here is TContact, which matches the cast in GetList.
        /// </summary>
        protected override Type GetTBaseType_For_GetList()
        {
            return typeof(TContact);
        }

        protected override Type GetVBaseType_For_GetList()
        {
            return null;
        }

        /// <summary>
        /// Walks the criteria tree, and for each leaf takes only the first branch whose test
        /// matches its Field; a field that matches no branch adds nothing. Example: a group holding
        /// Surname and Site.Town adds no join for Surname. For Town it adds the _SITE_ContactLink
        /// and _SITE_Address joins with their two ON clauses.
        /// </summary>
        protected override void GetJoins(TSearchItem item, List<TSearchQueryBuilder.JoinTable> joinTables, List<string> joinOnClauses)
        {
            if (item is TSearchCriteriaGroup)
            {
                foreach (TSearchItem subItem in ((TSearchCriteriaGroup)item).Items)
                {
                    GetJoins(subItem, joinTables, joinOnClauses);
                }
            }
            else if (item is TSearchCriteriaItem)
            {
                TSearchCriteriaItem criteriaItem = (TSearchCriteriaItem)item;

                // Contact Classification
                if (criteriaItem.Field.Contains("_CONTACT_") && criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // The ON clauses are written only when AddJoinItem returns true, and the
                    // return then ends work on this item.
                    if (AddJoinItem(joinTables, "_CONTACT_CLASSIFICATIONLINK_", "ClassificationLink", true))
                    {
                        // ForeignTable must equal Contact so that only contact link rows are used,
                        // and ForeignID ties those rows to the contact's ID.
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[_CONTACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='{TContactField.contactTable}'",
                            $"[_CONTACT_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[{TContactField.contactTable}].[ID]" });

                        return;
                    }
                }
                else if (criteriaItem.Field.Contains("_CONTACT_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // The same link table is joined here under the _CONTACT_CLASSIFICATION_
                    // prefix. Its alias therefore differs from the link-only join above, and the
                    // two names do not collide.
                    if (AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "ClassificationLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[_CONTACT_CLASSIFICATION_ClassificationLink].[ForeignTable]='{TContactField.contactTable}'",
                            $"[_CONTACT_CLASSIFICATION_ClassificationLink].[ForeignID]=[{TContactField.contactTable}].[ID]" });

                        // The Classification join comes after the link join because its ON clause
                        // reads ClassificationID from that link.
                        AddJoinItem(joinTables, "_CONTACT_CLASSIFICATION_", "Classification");

                        AddOnClauses(joinOnClauses, new string[] {
                            "[_CONTACT_CLASSIFICATION_Classification].[ID]=[_CONTACT_CLASSIFICATION_ClassificationLink].[ClassificationID]" });

                        return;
                    }
                }
                // Site
                else if (IsFieldInClass(typeof(TContactField.Site), criteriaItem.Field))
                {
                    if (AddJoinItem(joinTables, "_SITE_", "ContactLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[_SITE_ContactLink].[ContactID]=[{TContactField.contactTable}].[ID]" });

                        AddJoinItem(joinTables, "_SITE_", "Address");
                        // In this interpolated string the doubled braces produce the literal
                        // {true} token, which the non-interpolated company clauses write directly.
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[{TContactField.siteTable}].[Grouping]=[_SITE_ContactLink].[AddressGrouping] AND [{TContactField.siteTable}].[CurrentVersion]={{true}}" });

                        return;
                    }
                }
                // Company Classification
                else if (criteriaItem.Field.Contains("_COMPANY_") && criteriaItem.Field.Contains("_CLASSIFICATIONLINK_ClassificationLink"))
                {
                    // Company classification values are reached from the contact in three steps.
                    // First the link row by ContactID, then the current address version by
                    // grouping, then the classification links of the company named by that
                    // address's ForeignID.
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ContactLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[_COMPANY_CLASSIFICATIONLINK_ContactLink].[ContactID]=[{TContactField.contactTable}].[ID]" });

                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "Address");
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_COMPANY_CLASSIFICATIONLINK_Address].[Grouping]=[_COMPANY_CLASSIFICATIONLINK_ContactLink].[AddressGrouping] AND [_COMPANY_CLASSIFICATIONLINK_Address].[CurrentVersion]={true}" });

                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATIONLINK_", "ClassificationLink", false);

                        // ForeignTable is fixed to 'Company', and ForeignID is matched to the
                        // address's ForeignID. The address row is therefore the bridge to the
                        // company's classifications.
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignTable]='Company'",
                            "[_COMPANY_CLASSIFICATIONLINK_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATIONLINK_Address].[ForeignID]" });

                        return;
                    }
                }
                else if (criteriaItem.Field.Contains("_COMPANY_") && criteriaItem.Field.Contains("_CLASSIFICATION_Classification"))
                {
                    // Uses the same three joins as the link branch, under the
                    // _COMPANY_CLASSIFICATION_ prefix, plus the Classification table: four joins
                    // in all.
                    if (AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ContactLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[_COMPANY_CLASSIFICATION_ContactLink].[ContactID]=[{TContactField.contactTable}].[ID]" });

                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Address");
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_COMPANY_CLASSIFICATION_Address].[Grouping]=[_COMPANY_CLASSIFICATION_ContactLink].[AddressGrouping] AND [_COMPANY_CLASSIFICATION_Address].[CurrentVersion]={true}" });

                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "ClassificationLink", false);

                        AddOnClauses(joinOnClauses, new string[] {
                            "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignTable]='Company'",
                            "[_COMPANY_CLASSIFICATION_ClassificationLink].[ForeignID]=[_COMPANY_CLASSIFICATION_Address].[ForeignID]" });

                        // Classification must come after ClassificationLink because its ON clause
                        // reads the link's ClassificationID.
                        AddJoinItem(joinTables, "_COMPANY_CLASSIFICATION_", "Classification");

                        AddOnClauses(joinOnClauses, new string[] {
                            "[_COMPANY_CLASSIFICATION_Classification].[ID]=[_COMPANY_CLASSIFICATION_ClassificationLink].[ClassificationID]" });

                        return;
                    }
                }
                // Company
                else if (IsFieldInClass(typeof(TContactField.Site.Company), criteriaItem.Field))
                {
                    // Company is joined only after ContactLink and Address, because its ID is
                    // matched against the ForeignID of the current address row.
                    if (AddJoinItem(joinTables, "_COMPANY_", "ContactLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[_COMPANY_ContactLink].[ContactID]=[{TContactField.contactTable}].[ID]" });

                        AddJoinItem(joinTables, "_COMPANY_", "Address");
                        AddOnClauses(joinOnClauses, new string[] {
                            "[_COMPANY_Address].[Grouping]=[_COMPANY_ContactLink].[AddressGrouping] AND [_COMPANY_Address].[CurrentVersion]={true}" });

                        AddJoinItem(joinTables, "_COMPANY_", "Company");

                        AddOnClauses(joinOnClauses, new string[] {
                            $"[{TContactField.companyTable}].[ID]=[_COMPANY_Address].[ForeignID]" });

                        return;
                    }
                }
                // Address
                else if (IsFieldInClass(typeof(TContactField.Address), criteriaItem.Field))
                {
                    // No link row is involved here. The contact's own address is its current
                    // version with ForeignTable Contact and ForeignID equal to the contact's ID,
                    // all in one ON clause.
                    if (AddJoinItem(joinTables, "_ADDRESS_", "Address", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[{TContactField.addressTable}].[ForeignID]=[{TContactField.contactTable}].[ID] AND [{TContactField.addressTable}].[CurrentVersion]={{true}} AND [{TContactField.addressTable}].[ForeignTable]='{TContactField.contactTable}'" });

                        return;
                    }
                }
                // Contact Link
                else if (IsFieldInClass(typeof(TContactField.ContactLink), criteriaItem.Field))
                {
                    // This is the last branch, so no return is needed. The link row is matched on
                    // ContactID alone.
                    if (AddJoinItem(joinTables, "_CONTACTLINK_", "ContactLink", true))
                    {
                        AddOnClauses(joinOnClauses, new string[] {
                            $"[{TContactField.contactLinkTable}].[ContactID]=[{TContactField.contactTable}].[ID]"});
                    }
                }
            }
        }
    }
}
