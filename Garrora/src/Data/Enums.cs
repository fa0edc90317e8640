/*
 * Groups database column names as string constants, one static class per set of columns, with each
 * constant's text the same as its member name; renaming a member does not change the column it
 * names.
 */
namespace Garrora.Enums
{
    // The column names of the certificate tables, as the X classes name them in their field attributes.
    public static class CertificateData
    {
        /// <summary>
        /// Members are kept in alphabetical order. Being const, their values are compiled into any
        /// code that uses them, so a changed value reaches other assemblies only once they are
        /// rebuilt.
        /// </summary>
        public const string AddressID = "AddressID";
        public const string BaseColourHex = "BaseColourHex";
        public const string CertNo = "CertNo";
        public const string CertificateDate = "CertificateDate";
        public const string CompanyID = "CompanyID";
        public const string Complete = "Complete";
        public const string ContractorReference = "ContractorReference";
        public const string DateLastUploaded = "DateLastUploaded";
        public const string Description = "Description";
        public const string InstallationAddressID = "InstallationAddressID";
        public const string InstallationCompanyID = "InstallationCompanyID";
        public const string InternalRef = "InternalRef";
        public const string IsTemplate = "IsTemplate";
        public const string JobNumber = "JobNumber";
        public const string ModifiedUserIDNonSystem = "ModifiedUserIDNonSystem";
        public const string SchemaGUID = "SchemaGUID";
        public const string ServerCertificateNumber = "ServerCertificateNumber";
        public const string ShortCode = "ShortCode";
        public const string TemplateCategory = "TemplateCategory";
        public const string TemplateName = "TemplateName";
        public const string Verified = "Verified";
        public const string Void = "Void";
    }

    /// <summary>
    /// A second set of column-name constants, with the same name-equals-text pattern as above.
    /// </summary>
    public static class CertificateNumber
    {
        public const string CertDataID = "CertDataID";
        public const string CreatedFromOrderNumber = "CreatedFromOrderNumber";
        public const string Number = "Number";
        public const string SchemaGUID = "SchemaGUID";
        public const string Used = "Used";
    }

    public static class VerifiedTemplate
    {
        /// <summary>
        /// Holds the same text as the SchemaGUID constants of the other two classes.
        /// </summary>
        public const string SchemaGUID = "SchemaGUID";
    }
}
