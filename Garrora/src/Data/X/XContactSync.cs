/*
 * Maps one contact-sync row, read from the table registered for TContactSync, and flattens fields
 * of up to five related records onto it for reporting. LoadDataSpecific copies the five stored
 * columns from the reader. BuildResultSpecific then fills the contact, address, certificate,
 * product and job properties by name, each through a LEFT-join foreign key. Every other public
 * property is a read-only getter that reaches into one of those related objects. Each getter turns
 * a missing match into an empty string, zero or null, as its own code shows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X{
    public class XContactSync : XBase {
        protected override string GetDatabaseTableName {
            // The table name comes from the metadata entry for TContactSync, so this class reads
            // the table that type's metadata names.
            get { return TConst.ObjectMetadata[typeof(TContactSync)].DatabaseTable; }
        }

            /// <summary>
            /// Joins Contact rows whose ID equals this row's ContactID, reading active contacts
            /// only. As a LEFT join, a row with no match still loads and leaves Contact null.
            /// </summary>
            [XForeignKey("Contact", "ID", "ContactID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public XContact Contact{get; private set;}

        [GarroraReportOptions(true, false, "Contact ID")]
            [XField("ContactID")][XGroupable]
        public int ContactID {get; private set;}

        /// <summary>
        /// The dependency attribute names the navigation property and field that the getter reads.
        /// Each derived property below follows the same pattern, so a getter and its attribute have
        /// to change together. A missing contact gives an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Engineer Name")]
        [XGroupable]
        [XPropertyDependency("Contact", new string[]{"FullName"})]
        public string ContactName {
            get{
                if(Contact == null) {return "";}
            return(Contact.FullName);
            }
        }
        [GarroraReportOptions(true, false, "Foreign Table")]
            [XField("ForeignTable")][XGroupable]
        public string ForeignTable {get; private set;}

        [GarroraReportOptions(true, false, "Foreign ID")]
            [XField("ForeignID")][XGroupable]
        public int ForeignID {get; private set;}

        [GarroraReportOptions(true, false, "Sync Flavour")]
            [XField("SyncFlavour")][XGroupable]
        public string SyncFlavour {get; private set;}

        [GarroraReportOptions(true, false, "Foreign Grouping")]
            [XField("ForeignGrouping")][XGroupable]
        public int ForeignGrouping {get; private set;}


            /// <summary>
            /// Composite key: the pipe-separated lists pair by position. Address.Grouping must
            /// equal ForeignGrouping, and Address.CurrentVersion must equal the literal true.
            /// Archived addresses are read as well as active ones.
            /// </summary>
            [XForeignKey("Address", "Grouping|CurrentVersion", "ForeignGrouping|#LITERAL_BOOL#{true}", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress ContactSyncAddress{get; set;}

        [GarroraReportOptions(true, false, "Address One Line")]
        [XGroupable]
        [XPropertyDependency("ContactSyncAddress", new string[]{"AddressOneLine"})]
        public string AddressOneLine {
            get{
                if(ContactSyncAddress == null) {return "";}
            return(ContactSyncAddress.AddressOneLine);
            }
        }

        [GarroraReportOptions(true, false, "Description And Address One Line")]
        [XGroupable]
        [XPropertyDependency("ContactSyncAddress", new string[]{"DescriptionAndAddressOneLine"})]
        public string DescriptionAndAddressOneLine {
            get{
                if(ContactSyncAddress == null) {return "";}
            return(ContactSyncAddress.DescriptionAndAddressOneLine);
            }
        }

        [GarroraReportOptions(true, false, "Site Description")]
        [XGroupable]
        [XPropertyDependency("ContactSyncAddress", new string[]{"Description"})]
        public string AddressDescription {
            get{
                if(ContactSyncAddress == null) {return "";}
            return(ContactSyncAddress.Description);
            }
        }


        [GarroraReportOptions(true, false, "Company Name")]
        [XGroupable]
        [XPropertyDependency("ContactSyncAddress", new string[]{"CompanyName"})]
        public string DisplayName {
            get{
                if(ContactSyncAddress == null) {return "";}
            return(ContactSyncAddress.CompanyName);

            }
        }
        /// <summary>
        /// When no address is joined this returns 0 rather than null, even though the type is int?,
        /// so callers see 0 for a missing address.
        /// </summary>
        [GarroraReportOptions(false, false, "CompanyID")]
        [XGroupable]
        [XPropertyDependency("ContactSyncAddress", new string[]{"CompanyID"})]
        public int? CompanyID {
            get{
                if(ContactSyncAddress == null) {return 0;}
            return(ContactSyncAddress.CompanyID);
            }
        }


            /// <summary>
            /// The certificate, product and job keys below all match their target's ID against the
            /// same ForeignID column, and none of these join conditions mentions ForeignTable.
            /// Archived rows are read as well as active ones.
            /// </summary>
            [XForeignKey("CertificateData", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCertificateData ContactSyncCertificate{get; set;}

        [GarroraReportOptions(true, false, "Certificate Is Template")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"IsTemplate"})]
        public bool? CertficateIsTemplate {
            get{
    return ContactSyncCertificate?.IsTemplate;
            }
        }
        [GarroraReportOptions(true, false, "Certificate Template Name")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"TemplateName"})]
        public string CertificateTemplateName {
            get{
    return ContactSyncCertificate?.TemplateName ?? "";
            }
        }
        [GarroraReportOptions(true, false, "Certificate Base Colour")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"BaseColourHex"})]
        public string CertificateBaseColour {
            get{
    return ContactSyncCertificate?.BaseColourHex ?? "";
            }
        }
        /// <summary>
        /// From here on, the certificate getters pass null through when no certificate is joined,
        /// unlike the two above. This one also has no XGroupable attribute.
        /// </summary>
        [GarroraReportOptions(true, false, "Certificate Reference")]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"CertificateReference"})]
        public string CertificateReference {
            get{
    return ContactSyncCertificate?.CertificateReference;
            }
        }
        [GarroraReportOptions(true, false, "Certificate Client")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"CompanyName"})]
        public string CertificateClient {
            get{
    return ContactSyncCertificate?.CompanyName;
            }
        }
        [GarroraReportOptions(true, false, "Certificate Title")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"Description"})]
        public string CertificateTitle {
            get{
    return ContactSyncCertificate?.Description;
            }
        }
        [GarroraReportOptions(true, false, "Certificate Instalaltion Address")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"InstallationAddressOneLine"})]
        public string CertificateInstallationAddressOneLine {
            get{
    return ContactSyncCertificate?.InstallationAddressOneLine;
            }
        }
        [GarroraReportOptions(true, false, "Certificate Date")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"CertificateDate"})]
        public DateTime? CertificateDate {
            get{
    return ContactSyncCertificate?.CertificateDate;
            }
        }
        /// <summary>
        /// Null here means no certificate was joined or its own value was null; it is never turned
        /// into false.
        /// </summary>
        [GarroraReportOptions(true, false, "Certificate Verified")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"Verified"})]
        public bool? CertificateIsVerified {
            get{
    return ContactSyncCertificate?.Verified;
            }
        }
        [GarroraReportOptions(true, false, "Certificate Void")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"Void"})]
        public bool? CertificateIsVoid {
            get{
    return ContactSyncCertificate?.Void;
            }
        }
        [GarroraReportOptions(true, false, "Certificate Template Category")]
        [XGroupable]
        [XPropertyDependency("ContactSyncCertificate", new string[]{"TemplateCategory"})]
        public string CertificateTemplateCategory {
            get{
    return ContactSyncCertificate?.TemplateCategory;
            }
        }


            /// <summary>
            /// Joins Product rows with ID equal to ForeignID, active or archived. The product and
            /// job getters below have no report-options attribute, and all of them return null when
            /// nothing is joined.
            /// </summary>
            [XForeignKey("Product", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XProduct ContactSyncProduct{get; set;}

        [XPropertyDependency("ContactSyncProduct", new string[]{"Description"})]
        public string ProductDescription {
            get{
    return ContactSyncProduct?.Description;
            }
        }
        [XPropertyDependency("ContactSyncProduct", new string[]{"ProductCode"})]
        public string ProductCode {
            get{
    return ContactSyncProduct?.ProductCode;
            }
        }
        [XPropertyDependency("ContactSyncProduct", new string[]{"ProductCategoryDescription"})]
        public string ProductCategoryDescription {
            get{
    return ContactSyncProduct?.ProductCategoryDescription;
            }
        }
        [XPropertyDependency("ContactSyncProduct", new string[]{"ProductType"})]
        public string ProductType {
            get{
    return ContactSyncProduct?.ProductType;
            }
        }


            /// <summary>
            /// Joins Job rows with ID equal to ForeignID, active or archived.
            /// </summary>
            [XForeignKey("Job", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XJob ContactSyncJob{get; set;}

        [XPropertyDependency("ContactSyncJob", new string[]{"FullJobNumber"})]
        public string FullJobNumber {
            get{
    return ContactSyncJob?.FullJobNumber;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"JobNumber"})]
        public int? JobNumber {
            // Null when no job is joined, not 0, unlike CompanyID above.
            get{
    return ContactSyncJob?.JobNumber;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"CategoryString"})]
        public string JobCategory {
            get{
    return ContactSyncJob?.CategoryString;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"StatusDescription"})]
        public string JobStatus {
            get{
    return ContactSyncJob?.StatusDescription;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"Title"})]
        public string JobTitle {
            get{
    return ContactSyncJob?.Title;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"StartDate"})]
        public DateTime? JobStartDate {
            get{
    return ContactSyncJob?.StartDate;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"EndDate"})]
        public DateTime? JobEndDate {
            get{
    return ContactSyncJob?.EndDate;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"Complete"})]
        public bool? JobComplete {
            get{
    return ContactSyncJob?.Complete;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"CompanyName"})]
        public string JobCompanyName {
            get{
    return ContactSyncJob?.CompanyName;
            }
        }
        [XPropertyDependency("ContactSyncJob", new string[]{"LocationAddressOneLine"})]
        public string JobLocationAddressOneLine {
            get{
    return ContactSyncJob?.LocationAddressOneLine;
            }
        }

        /// <summary>
        /// Returns a fresh search object on every call.
        /// </summary>
        public override Search.TSearch GetSearchObject() {
             return new Garrora.Search.TContactSyncSearch();
        }

        /// <summary>
        /// Walks the non-base field items and assigns each one whose name matches a case, reading
        /// the reader at that item's ordinal. Names without a case are skipped. The case texts
        /// match the XField names above, so a new stored column needs both an XField attribute and
        /// a case here to be assigned by this method.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems) {
            foreach (FieldItem fi in nonXBaseFieldItems) {
                switch (fi.FieldName) {
                    case "ForeignID": ForeignID = XAssignValue(ForeignID, dr[fi.Ordinal]); break;
                    case "ForeignGrouping": ForeignGrouping = XAssignValue(ForeignGrouping, dr[fi.Ordinal]); break;
                    case "ForeignTable": ForeignTable = XAssignValue(ForeignTable, dr[fi.Ordinal]); break;
                    case "ContactID": ContactID = XAssignValue(ContactID, dr[fi.Ordinal]); break;
                    case "SyncFlavour": SyncFlavour = XAssignValue(SyncFlavour, dr[fi.Ordinal]); break;
                }
            }
        }

        /// <summary>
        /// Loads each related object into the property named by the string argument. The strings
        /// must match the foreign-key property names exactly, and any foreign-key property left out
        /// of this list is not filled here.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff) {
            this.ReadSingleton<XContactSync, XContact>(path, stuff, "Contact", true);
            this.ReadSingleton<XContactSync, XAddress>(path, stuff, "ContactSyncAddress", true);
            this.ReadSingleton<XContactSync, XCertificateData>(path, stuff, "ContactSyncCertificate", true);
            this.ReadSingleton<XContactSync, XProduct>(path, stuff, "ContactSyncProduct", true);
            this.ReadSingleton<XContactSync, XJob>(path, stuff, "ContactSyncJob", true);
        }
    }
}
