/*
 * Declares search-field descriptors for engineer bookings as compile-time string constants. Nested
 * classes follow the records each field reads: the booking row, its contact, and its job with the
 * job's equipment link, location address and three companies, each company with an address. Each
 * constant joins a label, a bracketed type, a table name or role-prefixed alias held in a private
 * const, a column, and sometimes a dropdown or select-button key. A GarroraCanFilter attribute,
 * with or without arguments, sits on almost every constant.
 */
using Garrora.Data;

namespace Garrora.Search
{
    /// <summary>
    /// Search fields for engineer bookings, which live in the EngineerPlanning table. Descriptors
    /// use the same "Label|(type)|Table|Column[|dropdown]" format as TSalesIncidentField.
    /// </summary>
    public class TJobEngineerField
    {
        /// <summary>
        /// Because this is a const, each descriptor that uses it folds into a single literal at
        /// compile time. For example, JobID becomes "Job ID|(int)|EngineerPlanning|JobID".
        /// Assemblies that reference these public constants keep their own copy of the literal, so
        /// a change here only reaches them after they are rebuilt.
        /// </summary>
        private const string jobEngineerTable = "EngineerPlanning";
        
        #region Primary Table Fields
        /// <summary>
        /// Attribute arguments follow a pattern in this file. (false, true) sits on raw ID and
        /// bookkeeping columns such as JobID, ForeignTable, AddedUserID and EquipmentID. Every
        /// (false, false) field carries a dropdown key. Keep a new field consistent with its
        /// neighbours.
        /// </summary>
        [GarroraCanFilter(false, true)]
        public const string JobID = "Job ID|(int)|" + jobEngineerTable + "|JobID";
        [GarroraCanFilter(false, true)]
        public const string ForeignTable = "ForeignTable|(string)|" + jobEngineerTable + "|ForeignTable";
        [GarroraCanFilter]
        public const string StartDate = "Start Date|(datetime)|" + jobEngineerTable + "|StartDate";
        [GarroraCanFilter]
        public const string EndDate = "End Date|(datetime)|" + jobEngineerTable + "|EndDate";
        /// <summary>
        /// This field is named ID but filters EngineerPlanning.ContactID through the engineer
        /// dropdown. Contact.ID reads the same column without the dropdown.
        /// </summary>
        [GarroraCanFilter(false, false)]
        public const string ID = "Engineer|(int)|" + jobEngineerTable + "|ContactID|"+TSearchableFieldClass.ENGINEER_DROPDOWN;
        #endregion

        /// <summary>
        /// A nested type may read its enclosing class's private consts, which is how Contact and
        /// Job reach jobEngineerTable and Job's aliases without making them public.
        /// </summary>
        public class Contact
        {
            /// <summary>
            /// The label "Contact ID" keeps this apart from the outer "Engineer" field on the same
            /// column. Its (false, true) arguments match the other raw ID columns rather than the
            /// dropdown ones.
            /// </summary>
            [GarroraCanFilter(false, true)]
            public const string ID = "Contact ID|(int)|" + jobEngineerTable + "|ContactID";
        }

        #region Job
        public class Job
        {
            /// <summary>
            /// Job-related fields read joined tables whose prefix names the role. The Company class
            /// uses jobCompanyTable, InvoiceCompany uses jobInvoiceCompanyTable and LocationCompany
            /// uses jobLocationCompanyTable, and each company's address class has its own alias.
            /// </summary>
            const string jobTable = "_JOB_Job";
            /// <summary>
            /// Each alias is an underlying table name after an underscore-wrapped role. So the
            /// three company aliases all name the Company table, and the address aliases all name
            /// Address. Editing one alias moves only the descriptors that concatenate that const.
            /// </summary>
            const string jobCompanyTable = "_COMPANY_Company";
            const string jobInvoiceCompanyTable = "_INVOICECOMPANY_Company";
            const string jobLocationCompanyTable = "_LOCATIONCOMPANY_Company";
            const string siteAddressTable = "_SITEADDRESS_Address";
            const string companyAddressTable = "_COMPANYADDRESS_Address";
            const string invoiceCompanyAddressTable = "_INVOICECOMPANYADDRESS_Address";
            const string locationCompanyAddressTable = "_LOCATIONCOMPANYADDRESS_Address";
            const string locationAddressTable = "_LOCATIONADDRESS_Address";

            /// <summary>
            /// This is the only attribute here that takes five arguments, apparently a free-entry
            /// number filter.
            /// </summary>
            [GarroraCanFilter(false, false, false, eClassificationFreeType.Number, true)]
            public const string JobNo = "Job No|(int)|" + jobTable + "|JobNumber";
            [GarroraCanFilter]
            public const string Prefix = "Job Prefix|(string)|" + jobTable + "|Prefix";
            [GarroraCanFilter]
            public const string OrderRef = "Job Order Ref|(string)|" + jobTable + "|OrderRef";
            [GarroraCanFilter]
            public const string JobRef = "Our Ref|(string)|" + jobTable + "|JobRef";
            [GarroraCanFilter]
            public const string Title = "Job Title|(string)|" + jobTable + "|Title";
            /// <summary>
            /// This traces to "Job Complete|(bool)|_JOB_Job|Complete|" followed by the
            /// BOOLEAN_YESNO_DROPDOWN value. Unlike the classification dropdowns below, this
            /// five-segment field keeps the argument-less attribute.
            /// </summary>
            [GarroraCanFilter]
            public const string Complete = "Job Complete|(bool)|" + jobTable + "|Complete|"+TSearchableFieldClass.BOOLEAN_YESNO_DROPDOWN;
            /// <summary>
            /// The three classification fields pair an (int) column with a JOBSHEET_* dropdown key.
            /// Their labels name the classification while the column holds its numeric id.
            /// </summary>
            [GarroraCanFilter(false, false)]
            public const string StatusID = "Job Status|(int)|" + jobTable + "|StatusClassificationID|" + TSearchableFieldClass.JOBSHEET_STATUS_DROPDOWN;
            [GarroraCanFilter(false, false)]
            public const string CategoryID = "Job Category|(int)|" + jobTable + "|CategoryClassificationID|" + TSearchableFieldClass.JOBSHEET_CATEGORY_DROPDOWN;
            [GarroraCanFilter(false, false)]
            public const string FaultCodeID = "Job Fault Code|(int)|" + jobTable + "|FaultCodeClassificationID|" + TSearchableFieldClass.JOBSHEET_FAULTCODE_DROPDOWN;
            /// <summary>
            /// The "Job" label prefix separates these from the booking's own Start Date and End
            /// Date, which read EngineerPlanning instead of _JOB_Job.
            /// </summary>
            [GarroraCanFilter]
            public const string StartDate = "Job Start Date|(datetime)|" + jobTable + "|StartDate";
            [GarroraCanFilter]
            public const string EndDate = "Job End Date|(datetime)|" + jobTable + "|EndDate";
            /// <summary>
            /// This field has no GarroraCanFilter attribute, so it is not offered as a filter.
            /// </summary>
            public const string DateModified = "Job Date Modified|(datetime)|" + jobTable + "|DateModified";
            [GarroraCanFilter(false, true)]
            public const string AddedUserID = "Added UserID|(int)|" + jobTable + "|AddedUserID";
            [GarroraCanFilter(false, true)]
            public const string LocationAddressID = "LocationAddressID|(int)|" + jobTable + "|LocationAddressID";
            /// <summary>
            /// The fifth segment here is CUSTOMER_SELECT_BUTTON rather than a dropdown, so the
            /// optional last segment is not only ever a dropdown. The three customer fields differ
            /// only in label and column.
            /// </summary>
            [GarroraCanFilter]
            public const string CompanyID = "Customer|(int)|" + jobTable + "|CompanyID|" + TSearchableFieldClass.CUSTOMER_SELECT_BUTTON;
            [GarroraCanFilter]
            public const string LocationCompanyID = "Location Customer|(int)|" + jobTable + "|LocationCompanyID|" + TSearchableFieldClass.CUSTOMER_SELECT_BUTTON;
            [GarroraCanFilter]
            public const string InvoiceCompanyID = "Invoice Customer|(int)|" + jobTable + "|InvoiceCompanyID|" + TSearchableFieldClass.CUSTOMER_SELECT_BUTTON;

            #region EquipmentLink
            /// <summary>
            /// EquipmentID is an internal field read from the _EQUIPMENTLINK_EquipmentLink alias.
            /// </summary>
            public class EquipmentLink
            {
                const string equipmentLinkJobTable = "_EQUIPMENTLINK_Job";
                const string equipmentLinkTable = "_EQUIPMENTLINK_EquipmentLink";

                /// <summary>
                /// Traced, this gives "EquipmentID|(int)|_EQUIPMENTLINK_EquipmentLink|EquipmentID".
                /// The label repeats the column name, as with the other internal fields such as
                /// LocationAddressID and ForeignTable.
                /// </summary>
                [GarroraCanFilter(false, true)]
                public const string EquipmentID = "EquipmentID|(int)|" + equipmentLinkTable + "|EquipmentID";
            }
            #endregion

            #region Location Address
            /// <summary>
            /// Grouping here is an internal string field, unlike the select-button Grouping in
            /// TSalesIncidentField.
            /// </summary>
            public class LocationAddress
            {
                [GarroraCanFilter(false, true)]
                public const string Grouping = "Grouping|(string)|" + locationAddressTable + "|Grouping";
                /// <summary>
                /// These read Job's locationAddressTable, while each company's Address class reads
                /// its own alias. Labels begin "Location Address", which keeps them apart from
                /// LocationCompany.Address ("Location Company Address") over the same Line1 to
                /// Postcode columns.
                /// </summary>
                [GarroraCanFilter]
                public const string Line1 = "Location Address Line 1|(string)|" + locationAddressTable + "|Line1";
                [GarroraCanFilter]
                public const string Line2 = "Location Address Line 2|(string)|" + locationAddressTable + "|Line2";
                [GarroraCanFilter]
                public const string Line3 = "Location Address Line 3|(string)|" + locationAddressTable + "|Line3";
                [GarroraCanFilter]
                public const string Town = "Location Address Town|(string)|" + locationAddressTable + "|Town";
                [GarroraCanFilter]
                public const string Postcode = "Location Address Postcode|(string)|" + locationAddressTable + "|Postcode";
            }
            #endregion

            #region Customer
            /// <summary>
            /// Labels here say Customer, matching the "Customer" label of Job.CompanyID. But these
            /// fields read name text from the _COMPANY_Company alias, not the id column in
            /// _JOB_Job.
            /// </summary>
            public class Company
            {
                [GarroraCanFilter]
                public const string CompanyName = "Customer Name|(string)|" + jobCompanyTable + "|CompanyName";
                [GarroraCanFilter]
                public const string FirstName = "Customer First Name|(string)|" + jobCompanyTable + "|FirstName";
                [GarroraCanFilter]
                public const string Surname = "Customer Surname|(string)|" + jobCompanyTable + "|Surname";

                #region CompanyAddress
                public class Address
                {
                    [GarroraCanFilter]
                    public const string Line1 = "Customer Address Line 1|(string)|" + companyAddressTable + "|Line1";
                    [GarroraCanFilter]
                    public const string Line2 = "Customer Address Line 2|(string)|" + companyAddressTable + "|Line2";
                    [GarroraCanFilter]
                    public const string Line3 = "Customer Address Line 3|(string)|" + companyAddressTable + "|Line3";
                    /// <summary>
                    /// Traced, this gives "Customer Address
                    /// Town|(string)|_COMPANYADDRESS_Address|Town". The label prefix, alias and
                    /// column together tell the five customer address fields apart from the other
                    /// address groups.
                    /// </summary>
                    [GarroraCanFilter]
                    public const string Town = "Customer Address Town|(string)|" + companyAddressTable + "|Town";
                    [GarroraCanFilter]
                    public const string Postcode = "Customer Address Postcode|(string)|" + companyAddressTable + "|Postcode";
                }
                #endregion
            }

            #endregion


            #region Invoice Company

            /// <summary>
            /// The name fields point at the _INVOICECOMPANY_Company alias; the address fields point
            /// at the invoice company's own _INVOICECOMPANYADDRESS_Address alias.
            /// </summary>
            public class InvoiceCompany
            {
                /// <summary>
                /// The name labels begin "Invoice " while the address labels begin "Invoice Company
                /// Address". So the two groups do not share one label prefix.
                /// </summary>
                [GarroraCanFilter]
                public const string CompanyName = "Invoice Company Name|(string)|" + jobInvoiceCompanyTable + "|CompanyName";
                [GarroraCanFilter]
                public const string FirstName = "Invoice First Name|(string)|" + jobInvoiceCompanyTable + "|FirstName";
                [GarroraCanFilter]
                public const string Surname = "Invoice Surname|(string)|" + jobInvoiceCompanyTable + "|Surname";

                #region InvoiceCompanyAddress
                public class Address
                {
                    [GarroraCanFilter]
                    public const string Line1 = "Invoice Company Address Line 1|(string)|" + invoiceCompanyAddressTable + "|Line1";
                    [GarroraCanFilter]
                    public const string Line2 = "Invoice Company Address Line 2|(string)|" + invoiceCompanyAddressTable + "|Line2";
                    [GarroraCanFilter]
                    public const string Line3 = "Invoice Company Address Line 3|(string)|" + invoiceCompanyAddressTable + "|Line3";
                    [GarroraCanFilter]
                    public const string Town = "Invoice Company Address Town|(string)|" + invoiceCompanyAddressTable + "|Town";
                    [GarroraCanFilter]
                    public const string Postcode = "Invoice Company Address Postcode|(string)|" + invoiceCompanyAddressTable + "|Postcode";
                }
                #endregion
            }

            #endregion

            #region Location Company

            /// <summary>
            /// The descriptors point at the location company's own _LOCATIONCOMPANY_Company and
            /// _LOCATIONCOMPANYADDRESS_Address aliases.
            /// </summary>
            public class LocationCompany
            {
                /// <summary>
                /// The name labels begin "Location " and the address labels "Location Company
                /// Address". Take care that new labels do not collide with Job.LocationAddress's
                /// "Location Address" fields or the "Location Customer" id field.
                /// </summary>
                [GarroraCanFilter]
                public const string CompanyName = "Location Company Name|(string)|" + jobLocationCompanyTable + "|CompanyName";
                [GarroraCanFilter]
                public const string FirstName = "Location First Name|(string)|" + jobLocationCompanyTable + "|FirstName";
                [GarroraCanFilter]
                public const string Surname = "Location Surname|(string)|" + jobLocationCompanyTable + "|Surname";

                #region LocationCompanyAddress
                public class Address
                {
                    [GarroraCanFilter]
                    public const string Line1 = "Location Company Address Line 1|(string)|" + locationCompanyAddressTable + "|Line1";
                    [GarroraCanFilter]
                    public const string Line2 = "Location Company Address Line 2|(string)|" + locationCompanyAddressTable + "|Line2";
                    [GarroraCanFilter]
                    public const string Line3 = "Location Company Address Line 3|(string)|" + locationCompanyAddressTable + "|Line3";
                    [GarroraCanFilter]
                    public const string Town = "Location Company Address Town|(string)|" + locationCompanyAddressTable + "|Town";
                    [GarroraCanFilter]
                    public const string Postcode = "Location Company Address Postcode|(string)|" + locationCompanyAddressTable + "|Postcode";
                }
                #endregion
            }

            #endregion
        }
        #endregion
    }
}
