/*
 * Describes the columns a certificate search can filter on, each as a constant string of the form
 * label|(type)|table|column, with an optional fifth hint such as a dropdown or select-button name.
 * Top-level fields sit on the CertificateData table, while each nested class groups fields from
 * one joined table alias. TCertificateSearch.GetJoins tests which nested class a criterion's field
 * belongs to and adds the matching join. The table constants are those aliases, so a field only
 * resolves if its table segment matches the alias that the join creates.
 */
namespace Garrora.Search
{
    using System;
    using Garrora.Data;

    public class TCertificateField : TSearchableFieldClass
    {
        /// <summary>
        /// Primary table name; top-level fields and the ON clauses in TCertificateSearch refer to
        /// it as [CertificateData].
        /// </summary>
        public const string certificateTable = "CertificateData";
        /// <summary>
        /// Alias built from a join prefix and a table name, for example prefix _COMPANY_ plus
        /// Company gives _COMPANY_Company, the name the Company join's ON clause uses.
        /// </summary>
        public const string companyTable = "_COMPANY_Company";
        public const string certificateNumbersTable = "_CERTIFICATENUMBER_CertificateNumber";
        /// <summary>
        /// Private aliases used only by the Address and InstallAddress groups; both point at the
        /// Address table, joined twice under different prefixes for the certificate's AddressID and
        /// InstallationAddressID.
        /// </summary>
        const string companyAddressTable = "_ADDRESS_Address";
        const string companyInstallAddressTable = "_INSTALLADDRESS_Address";
        /// <summary>
        /// Alias for the ContactSync join, which links sync rows to a certificate through ForeignID
        /// and ForeignTable.
        /// </summary>
        public const string contactSyncTable = "_CONTACTSYNC_ContactSync";

        /// <summary>
        /// Marker stored in IsUsed's column segment, in the place where other fields hold a real
        /// CertificateData column name.
        /// </summary>
        public const string VIRTUAL_ISUSED = "***VIRTUAL_ISUSED";

        [GarroraCanFilterAttribute()]
        public const string ID = "ID|(int)|" + TCertificateField.certificateTable + "|ID";
        /// <summary>
        /// Typed (int) because the filter compares the stored CompanyID; the fifth segment,
        /// CUSTOMER_SELECT_BUTTON, is an extra hint carried with the definition.
        /// </summary>
        [GarroraCanFilterAttribute()]
        public const string CompanyID = "Company|(int)|" + TCertificateField.certificateTable + "|CompanyID|CUSTOMER_SELECT_BUTTON";
        [GarroraCanFilterAttribute()]
        public const string InstallationCompanyID = "Instalation Company|(int)|" + TCertificateField.certificateTable + "|InstallationCompanyID|CUSTOMER_SELECT_BUTTON";
        [GarroraCanFilterAttribute()]
        public const string DateModified = ("Date Modified|(datetime)|" + TCertificateField.certificateTable + "|DateModified");
        /// <summary>
        /// This is typed (int) because it holds a user ID. The type segment decides how the
        /// filter value is parsed.
        /// </summary>
        [GarroraCanFilterAttribute()]
        public const string ModifiedUserID = ("Modified User ID|(int)|" + TCertificateField.certificateTable + "|ModifiedUserID");
        [GarroraCanFilterAttribute()]
        public const string Queued = ("Queued|(bool)|" + TCertificateField.certificateTable + "|Queued");
        [GarroraCanFilterAttribute()]
        public const string IsTemplate = ("Is Template|(bool)|" + TCertificateField.certificateTable + "|IsTemplate");
        [GarroraCanFilterAttribute()]
        public const string Exported = ("Exported|(bool)|" + TCertificateField.certificateTable + "|Exported");
        /// <summary>
        /// IsComplete, IsVoid and IsVerified add the BOOLEAN_YESNO_DROPDOWN hint, and their
        /// constant names differ from the Complete, Void and Verified columns they filter.
        /// </summary>
        [GarroraCanFilter()]
        public const string IsComplete = ("Complete|(bool)|" + TCertificateField.certificateTable + "|Complete|BOOLEAN_YESNO_DROPDOWN"); 
        [GarroraCanFilter()]
        public const string IsVoid = ("Void|(bool)|" + TCertificateField.certificateTable + "|Void|BOOLEAN_YESNO_DROPDOWN");
        [GarroraCanFilter()]
        public const string IsVerified = ("Verified|(bool)|" + TCertificateField.certificateTable + "|Verified|BOOLEAN_YESNO_DROPDOWN");
        [GarroraCanFilterAttribute()]
        public const string CertificateDate = ("Certificate Date|(datetime)|" + TCertificateField.certificateTable + "|CertificateDate");
        [GarroraCanFilterAttribute()]
        public const string CertificateNumberID = ("Certificate Number ID|(int)|" + TCertificateField.certificateTable + "|CertificateNumberID");
        /// <summary>
        /// The label says Certificate Type but the filter runs against the ShortCode column,
        /// because the fourth segment, not the label, names the column.
        /// </summary>
        [GarroraCanFilterAttribute()]
        public const string CertificateType = ("Certificate Type|(string)|" + TCertificateField.certificateTable + "|ShortCode"); 
        [GarroraCanFilterAttribute()]
        public const string TemplateName = ("Template Name|(string)|" + TCertificateField.certificateTable + "|TemplateName");
        [GarroraCanFilterAttribute()]
        public const string TemplateCategory = ("Template Category|(string)|" + TCertificateField.certificateTable + "|TemplateCategory");
         [GarroraCanFilterAttribute()]
        public const string CertificateJson = ("Certificate Data|(string)|" + TCertificateField.certificateTable + "|CertificateJson");
        [GarroraCanFilterAttribute()]
        public const string ContractorReference = ("Contractor Reference|(string)|" + TCertificateField.certificateTable + "|ContractorReference");
        [GarroraCanFilterAttribute()]
        public const string InternalRef = ("Internal Reference|(string)|" + TCertificateField.certificateTable + "|InternalRef");
        /// <summary>
        /// Typed (bool) with the CERTIFICATE_USED_DROPDOWN hint, yet its column segment is the
        /// VIRTUAL_ISUSED marker rather than a stored column.
        /// </summary>
        [GarroraCanFilterAttribute()]
        public const string IsUsed = ("Certificate Used|(bool)|" + TCertificateField.certificateTable + "|" + TCertificateField.VIRTUAL_ISUSED + "|" + "CERTIFICATE_USED_DROPDOWN");
        [GarroraCanFilterAttribute()]
        public const string ServerCertificateNumber = ("Server Certificate Number|(int)|" + TCertificateField.certificateTable + "|ServerCertificateNumber");

        /// <summary>
        /// Fields on the joined certificate numbers table; TCertificateSearch joins it on
        /// CertDataID equal to the certificate ID when a criterion uses one of these.
        /// </summary>
        public class CertificateNumber
        {
            [GarroraCanFilterAttribute(false, true)]
            public const string Number = "Number|(int)|" + TCertificateField.certificateNumbersTable + "|Number";
            [GarroraCanFilterAttribute(false, true)]
            public const string Flavour = "Flavour|(string)|" + TCertificateField.certificateNumbersTable + "|Flavour";
            [GarroraCanFilterAttribute(false, true)]
            public const string SchemaGUID = "SchemaGUID|(string)|" + TCertificateField.certificateNumbersTable + "|SchemaGUID";
            [GarroraCanFilterAttribute(false, true)]
            public const string CreatedFromOrdeRNumber = "CreatedFromOrdeRNumber|(string)|" + TCertificateField.certificateNumbersTable + "|CreatedFromOrdeRNumber";
        }

        /// <summary>
        /// Company fields; a criterion on any of them makes TCertificateSearch join
        /// _COMPANY_Company on the certificate's CompanyID.
        /// </summary>
        public class Company
        {
            [GarroraCanFilterAttribute(false, true)]
            public const string CompanyName = "Company Name|(string)|" + TCertificateField.companyTable + "|CompanyName";
            [GarroraCanFilterAttribute(false, true)]
            public const string FirstName = "First Name|(string)|" + TCertificateField.companyTable + "|FirstName";
            [GarroraCanFilterAttribute(false, true)]
            public const string Surname = "Surname|(string)|" + TCertificateField.companyTable + "|Surname";
            
        }

        /// <summary>
        /// ContactSync fields, reached by joining sync rows whose ForeignTable is [CertificateData]
        /// and whose ForeignID is the certificate ID.
        /// </summary>
        public class ContactSync
        {
            [GarroraCanFilterAttribute(false, true)]
            public const string ContactID = ("Contact ID|(int)|" + TCertificateField.contactSyncTable + "|ContactID");
            [GarroraCanFilterAttribute(false, true)]
            public const string ForeignID = ("Foreign ID|(int)|" + TCertificateField.contactSyncTable + "|ForeignID");
            
        }

        /// <summary>
        /// Fields of the certificate's own address, joined on AddressID; Grouping carries the
        /// COMPANY_ADDRESS_SELECT_BUTTON hint.
        /// </summary>
        public class Address
        {
            [GarroraCanFilterAttribute()]
            public const string Grouping = "Address <use existing>|(int)|" + TCertificateField.companyAddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
            [GarroraCanFilterAttribute(false, true)]
            public const string ID = "Address ID|(int)|" + TCertificateField.companyAddressTable + "|ID";
            [GarroraCanFilterAttribute()]
            public const string Description = "Address Description|(string)|" + TCertificateField.companyAddressTable + "|Description";
            [GarroraCanFilterAttribute()]
            public const string Line1 = "Address Line 1|(string)|" + TCertificateField.companyAddressTable + "|Line1";
            [GarroraCanFilterAttribute()]
            public const string Line2 = "Address Line 2|(string)|" + TCertificateField.companyAddressTable + "|Line2";
            [GarroraCanFilterAttribute()]
            public const string Postcode = "Address Postcode|(string)|" + TCertificateField.companyAddressTable + "|Postcode";
        }

        /// <summary>
        /// Same columns as Address but on the install-address alias, joined on
        /// InstallationAddressID, so one query can filter both addresses independently.
        /// </summary>
        public class InstallAddress
        {
            [GarroraCanFilterAttribute()]
            public const string Grouping = "Address <use existing>|(int)|" + TCertificateField.companyInstallAddressTable + "|Grouping|COMPANY_ADDRESS_SELECT_BUTTON";
            [GarroraCanFilterAttribute(false, true)]
            public const string ID = "Address ID|(int)|" + TCertificateField.companyInstallAddressTable + "|ID";
            [GarroraCanFilterAttribute()]
            public const string Description = "Address Description|(string)|" + TCertificateField.companyInstallAddressTable + "|Description";
            [GarroraCanFilterAttribute()]
            public const string Line1 = "Address Line 1|(string)|" + TCertificateField.companyInstallAddressTable + "|Line1";
            [GarroraCanFilterAttribute()]
            public const string Line2 = "Address Line 2|(string)|" + TCertificateField.companyInstallAddressTable + "|Line2";
            [GarroraCanFilterAttribute()]
            public const string Postcode = "Address Postcode|(string)|" + TCertificateField.companyInstallAddressTable + "|Postcode";
        }

    }
}
