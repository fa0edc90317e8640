/*
 * Holds a read-only certificate row built for reporting and display. LoadDataSpecific copies the
 * table's own columns from a data reader. BuildResultSpecific then attaches the joined companies,
 * addresses, user, certificate number, contact syncs, job linkers and print records. Each company
 * and address is joined twice, once on its plain ID and once on PreviouslyAllocatedID plus
 * OriginatorDBGUID, and the display getters choose between each pair by the sign of the stored ID.
 * Several getters cache their result on first read, so they must not be read before
 * BuildResultSpecific has filled the lists they depend on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.Interfaces;

namespace Garrora.Data.X
{
    /// <summary>
    /// A class providing a read-only representation of the CertificateData table.
    /// This class was designed to provide highly performant data reads.
    /// It provides certain gets for "display" fields; because we join with foreign tables we differentiate between
    /// "normal" IDs and "negative" IDs. In practice, positive IDs come from the main, server database, while negative
    /// IDs will come from a device's database. It is important that XCertificateDataQueued combine both sources of data.
    /// </summary>
    public class XCertificateDataQueued : XBase, IPrintable, Garrora.Data_Classes.X.Interfaces.IXCertificateData
    {
        #region Func Properties

        /// <summary>
        /// We can swap the value output by CertNo
        /// </summary>
        public static Func<Garrora.Data_Classes.X.Interfaces.IXCertificateData, string> GetCertificateNumberForDisplayFunc { get; set; }

        #endregion

        /// <summary>
        /// Looks up the table name in the metadata registered for TCertificateData, so this class
        /// reads whatever table that type maps to instead of naming it here.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            // The indexer needs an ObjectMetadata entry keyed by typeof(TCertificateData).
            get { return TConst.ObjectMetadata[typeof(TCertificateData)].DatabaseTable; }
        }

        #region XForeignKeys

        /// <summary>
        /// Plain join used for zero and positive IDs: the local CompanyID is matched to Company.ID,
        /// and archived companies are included as well as active ones.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived)]
        public XCompany Company { get; private set; }
        /// <summary>
        /// Plain address join: the local AddressID is matched to Address.ID, including archived
        /// addresses, and is used by AddressOneLine and Postcode when AddressID is not negative.
        /// </summary>
        [XForeignKey("Address", "ID", "AddressID", eXReadOption.ActiveAndArchived)]
        public XAddress Address { get; private set; }

        /// <summary>
        /// Same Company table as the Company property, but keyed on InstallationCompanyID, so a
        /// certificate can name two different companies.
        /// </summary>
        [XForeignKey("Company", "ID", "InstallationCompanyID", eXReadOption.ActiveAndArchived)]
        public XCompany InstallationCompany { get; private set; }
        /// <summary>
        /// Installation address joined on InstallationAddressID, read by the installation address,
        /// postcode and occupier getters for non-negative IDs.
        /// </summary>
        [XForeignKey("Address", "ID", "InstallationAddressID", eXReadOption.ActiveAndArchived)]
        public XAddress InstallationAddress { get; private set; }

        /// <summary>
        /// Negative-ID join: CompanyID is matched to Company.PreviouslyAllocatedID and the two
        /// OriginatorDBGUID columns must also be equal. For example, CompanyID -5 resolves to the
        /// company whose PreviouslyAllocatedID is -5 and whose OriginatorDBGUID equals this row's
        /// OriginatorDBGUID.
        /// </summary>
        [XForeignKey("Company", "PreviouslyAllocatedID|OriginatorDBGUID", "CompanyID|OriginatorDBGUID", eXReadOption.NONE_UseWithCare)]
        public XCompany Company_NegativeID { get; private set; }
        /// <summary>
        /// Negative-ID address join, pairing AddressID with Address.PreviouslyAllocatedID under the
        /// same OriginatorDBGUID.
        /// </summary>
        [XForeignKey("Address", "PreviouslyAllocatedID|OriginatorDBGUID", "AddressID|OriginatorDBGUID", eXReadOption.NONE_UseWithCare)]
        public XAddress Address_NegativeID { get; private set; }

        /// <summary>
        /// Negative-ID join for the installation company, used by InstallationCompanyName only when
        /// InstallationCompanyID is below zero.
        /// </summary>
        [XForeignKey("Company", "PreviouslyAllocatedID|OriginatorDBGUID", "InstallationCompanyID|OriginatorDBGUID", eXReadOption.NONE_UseWithCare)]
        public XCompany InstallationCompany_NegativeID { get; private set; }
        /// <summary>
        /// Negative-ID join for the installation address, feeding the installation one-line
        /// address, postcode and occupier when InstallationAddressID is below zero.
        /// </summary>
        [XForeignKey("Address", "PreviouslyAllocatedID|OriginatorDBGUID", "InstallationAddressID|OriginatorDBGUID", eXReadOption.NONE_UseWithCare)]
        public XAddress InstallationAddress_NegativeID { get; private set; }

        #endregion

        #region Fields

        /// <summary>
        /// Not filled by LoadDataSpecific, so it keeps its default until the MergeStatus setter
        /// assigns it.
        /// </summary>
        private TCertificateData.eMergingStatus _MergeStatus;

        public TCertificateData.eMergingStatus MergeStatus
        {
            get { return _MergeStatus; }
            set
            {
                _MergeStatus = value;
                // Raises the base class change notification under the property's own name after
                // the value is stored.
                OnPropertyChanged("MergeStatus");
            }
        }

        /// <summary>
        /// The JobNumber (in 'human-readable' form) of the Certificate.
        /// </summary>
        [XField(Garrora.Enums.CertificateData.JobNumber)]
        public int JobNumber { get; private set; }

        /// <summary>
        /// Gives the job number as text only when it is positive: 1203 gives "1203", while 0 or a
        /// negative value gives an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Uploaded Job Number")]
        public string UploadedJobNumber
        {
            get
            {
                if (JobNumber > 0)
                {
                    return JobNumber.ToString();
                }
                return "";
            }
        }

        /// <summary>
        /// Accounts for Original Company IDs pre-Initial Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Company Name")]
        [XGroupable]
        [XPropertyDependency("Company", "DisplayName")]
        [XPropertyDependency("Company_NegativeID", "DisplayName")]
        [XPropertyDependency("this", "CompanyID")]
        public string CompanyName
        {
            get
            {
                // The sign of CompanyID picks the join. A negative ID came from a device database
                // and resolves through Company_NegativeID. Zero or a positive ID uses the plain
                // Company join.
                if (this.CompanyID < 0)
                {
                    if (Company_NegativeID != null)
                    {
                        return Company_NegativeID.DisplayName;
                    }
                }
                else
                {
                    // Reached for CompanyID of zero or more; ID 0 normally finds no company and
                    // falls through to the empty string.
                    if (Company != null)
                    {
                        return Company.DisplayName;
                    }
                }
                // Returned when the join selected by the sign of the ID was not loaded, in either
                // branch.
                return "";
            }
        }

        /// <summary>
        /// Accounts for Original Address IDs pre-Initial Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Address")]
        [XGroupable]
        [XPropertyDependency("Address", "AddressOneLine")]
        [XPropertyDependency("Address_NegativeID", "AddressOneLine")]
        [XPropertyDependency("this", "AddressID")]
        public string AddressOneLine
        {
            get
            {
                // A negative AddressID resolves only through Address_NegativeID. The plain Address
                // join is never consulted for it, even if one happened to be loaded.
                if (this.AddressID < 0)
                {
                    if (Address_NegativeID != null)
                    {
                        return Address_NegativeID.AddressOneLine;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    // Zero and positive AddressIDs use the plain join; a missing join gives an
                    // empty string instead of null.
                    if (Address != null)
                    {
                        return Address.AddressOneLine;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Accounts for Original Address IDs pre-Initial Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Postcode")]
        [XGroupable]
        [XPropertyDependency("Address", "Postcode")]
        [XPropertyDependency("Address_NegativeID", "Postcode")]
        [XPropertyDependency("this", "AddressID")]
        public string Postcode
        {
            get
            {
                // Same sign rule as AddressOneLine: -3 reads the postcode from Address_NegativeID,
                // 3 reads it from Address.
                if (this.AddressID < 0)
                {
                    if (Address_NegativeID != null)
                    {
                        return Address_NegativeID.Postcode;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    if (Address != null)
                    {
                        return Address.Postcode;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Accounts for Original Address IDs pre-Initial Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Installation Address")]
        [XGroupable]
        [XPropertyDependency("InstallationAddress", "AddressOneLine")]
        [XPropertyDependency("InstallationAddress_NegativeID", "AddressOneLine")]
        [XPropertyDependency("this", "InstallationAddressID")]
        public string InstallationAddressOneLine
        {
            get
            {
                // The installation address follows the same rule, keyed on InstallationAddressID
                // instead of AddressID.
                if (this.InstallationAddressID < 0)
                {
                    if (InstallationAddress_NegativeID != null)
                    {
                        return InstallationAddress_NegativeID.AddressOneLine;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    if (InstallationAddress != null)
                    {
                        return InstallationAddress.AddressOneLine;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Accounts for Original Address IDs pre-Initial Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Postcode")]
        [XGroupable]
        [XPropertyDependency("InstallationAddress", "Postcode")]
        [XPropertyDependency("InstallationAddress_NegativeID", "Postcode")]
        [XPropertyDependency("this", "InstallationAddressID")]
        public string InstallationPostcode
        {
            get
            {
                // Postcode of the installation address, picked by the sign of
                // InstallationAddressID; it returns "" when the selected join is absent.
                if (this.InstallationAddressID < 0)
                {
                    if (InstallationAddress_NegativeID != null)
                    {
                        return InstallationAddress_NegativeID.Postcode;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    if (InstallationAddress != null)
                    {
                        return InstallationAddress.Postcode;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Accounts for Original Address IDs pre-Initial Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Occupier")]
        [XGroupable]
        [XPropertyDependency("InstallationAddress", "Description")]
        [XPropertyDependency("InstallationAddress_NegativeID", "Description")]
        [XPropertyDependency("this", "InstallationAddressID")]
        public string InstallationOccupier
        {
            get
            {
                // The occupier is read from the installation address's Description field, chosen
                // by the sign of InstallationAddressID like the other installation getters.
                if (this.InstallationAddressID < 0)
                {
                    if (InstallationAddress_NegativeID != null)
                    {
                        return InstallationAddress_NegativeID.Description;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    if (InstallationAddress != null)
                    {
                        return InstallationAddress.Description;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// Accounts for Original Company IDs pre-Initial Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Installation Company Name")]
        [XGroupable]
        [XPropertyDependency("InstallationCompany", "DisplayName")]
        [XPropertyDependency("InstallationCompany_NegativeID", "DisplayName")]
        [XPropertyDependency("this", "InstallationCompanyID")]
        public string InstallationCompanyName
        {
            get
            {
                // Negative InstallationCompanyID values resolve through
                // InstallationCompany_NegativeID, and the rest through InstallationCompany.
                if (this.InstallationCompanyID < 0)
                {
                    if (InstallationCompany_NegativeID != null)
                    {
                        return InstallationCompany_NegativeID.DisplayName;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    if (InstallationCompany != null)
                    {
                        return InstallationCompany.DisplayName;
                    }
                }
                return "";
            }
        }

        /// <summary>
        /// The engineer ContactSync with the lowest ID found on the CertificateData.
        /// </summary>
        [XPropertyDependency("ContactSyncs", "ContactName")]
        public XContactSync ContactSync
        {
            // Picks the sync with the smallest ID, so syncs with IDs 12, 7 and 30 give the one
            // with ID 7. Returns null when ContactSyncs was never loaded.
            get { return ContactSyncs != null ? ContactSyncs.OrderBy(c => c.ID).First() : null; }
        }

        /// <summary>
        /// Text copy of the schema identifier, read straight from the SchemaGUID column.
        /// </summary>
        [GarroraReportOptions(true, false, "Schema Guid")]
        [XField(Garrora.Enums.CertificateData.SchemaGUID)]
        [XGroupable]
        public string SchemaGUID { get; private set; }

        /// <summary>
        /// Joins ContactSync rows whose ForeignID equals this row's ID. The #LITERAL_STRING# entry
        /// compares ForeignTable with the fixed text [CertificateData] rather than with a column.
        /// </summary>
        [XForeignKey("ContactSync", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[CertificateData]")]
        public List<XContactSync> ContactSyncs { get; private set; }

        /// <summary>
        /// Depends on both the loaded syncs and the base Queued flag, since either can change the
        /// text.
        /// </summary>
        [XPropertyDependency("ContactSyncs", "ID")]
        [XPropertyDependency("this", "Queued")]
        [GarroraReportOptions(true, false, "Cloud Status")]
        public string Status
        {
            get
            {
                // Queued takes precedence, so a queued row reads "Received" even when syncs exist.
                // Otherwise at least one sync gives "Sent", and no syncs or an unloaded list gives
                // an empty string.
                if (this.Queued)
                {
                    return "Received";
                }
                else if (ContactSyncs != null && ContactSyncs.Count > 0)
                {
                    return "Sent";
                }
                return "";
            }
        }

        /// <summary>
        /// Accounts for ContactSyncs being attached BEFORE a Device Sync
        /// </summary>
        [GarroraReportOptions(true, true, "Engineer Name")]
        [XGroupable]
        [XPropertyDependency("ContactSyncs", "ContactName")]
        public string EngineerName
        {
            get
            {
                // Uses the lowest-ID sync chosen by ContactSync, so with several engineers only
                // that one's name is shown.
                if (this.ContactSync != null)
                {
                    return this.ContactSync.ContactName;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Engineers")]
        [XGroupable]
        [XPropertyDependency("ContactSyncs", "ContactName")]
        public string EngineersOneLine
        {
            get
            {
                var result = "";
                // Appends each non-empty contact name followed by MULTIPLE_SEPARATOR, in list
                // order. Null or empty names are skipped entirely, so they add no separator.
                if (this.ContactSyncs != null && this.ContactSyncs.Count > 0)
                {
                    foreach (XContactSync contactSync in this.ContactSyncs)
                    {
                        if (!string.IsNullOrEmpty(contactSync.ContactName))
                        {
                            result += contactSync.ContactName + MULTIPLE_SEPARATOR;
                        }
                    }
                    // Cuts the last two characters to drop the separator added after the final
                    // name. The length check stops Remove from failing when no name was appended.
                    if (result.Length >= 2)
                    {
                        result = result.Remove(result.Length - 2);
                    }
                }
                return result;
            }
        }

        [XGroupable]
        [XPropertyDependency("ContactSyncs", "ContactName")]
        public string Engineers
        {
            get
            {
                var result = "";
                // Same walk as EngineersOneLine, but with Environment.NewLine after each name,
                // giving one engineer per line.
                if (this.ContactSyncs != null && this.ContactSyncs.Count > 0)
                {
                    foreach (XContactSync contactSync in this.ContactSyncs)
                    {
                        if (!string.IsNullOrEmpty(contactSync.ContactName))
                        {
                            result += contactSync.ContactName + System.Environment.NewLine;
                        }
                    }
                    if (result.Length >= 2)
                    {
                        // Removes the final two characters written after the last name; the length
                        // guard leaves an empty result untouched.
                        result = result.Remove(result.Length - 2, 2);
                    }
                }
                return result;
            }
        }

        [XGroupable]
        [XPropertyDependency("ContactSyncs", "ID")]
        public string TotalEngineers
        {
            get
            {
                string result = "";
                if (this.ContactSyncs != null)
                {
                    // With three syncs the result is "x3", with one it is that engineer's name via
                    // EngineerName, and with none or an unloaded list it is "". Syncs with empty
                    // names still count toward the total.
                    if (this.ContactSyncs?.Count > 1)
                    {
                        int numEngineers = this.ContactSyncs.Count;
                        result = "x" + numEngineers.ToString();
                    }
                    else if (this.ContactSyncs?.Count == 1)
                    {
                        result = this.EngineerName;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Combined with CertNo to build CertificateReference.
        /// </summary>
        [GarroraReportOptions(true, false, "Short Code")]
        [XField(Garrora.Enums.CertificateData.ShortCode)]
        [XGroupable]
        public string ShortCode { get; private set; }

        /// <summary>
        /// The description of the certificate
        /// </summary>
        [GarroraReportOptions(true, false, "Description")]
        [XField(Garrora.Enums.CertificateData.Description)]
        [XGroupable]
        public string Description { get; private set; }

        /// <summary>
        /// Only set by the Device. Set to the Device.CertNo where the Template was found.
        /// </summary>
        [XField(Garrora.Enums.CertificateData.CertNo)]
        public string CertNo_Device { get; private set; }

        /// <summary>
        /// Joins the CertificateNumber row whose CertDataID equals this row's ID, including
        /// archived rows.
        /// </summary>
        [XForeignKey("CertificateNumber", "CertDataID", "ID", eXReadOption.ActiveAndArchived)]
        public Garrora.Data.X.XCertificateNumber CertificateNumber { get; private set; }

        /// <summary>
        /// The number of the certificate.
        /// </summary>
        [XPropertyDependency("CertificateNumber", "Number")]
        [XPropertyDependency("this", "CertNo_Device", "ServerCertificateNumber")]
        public string CertNo
        {
            get
            {
                // Precedence: the static GetCertificateNumberForDisplayFunc, once assigned,
                // overrides the number for every instance of this class. Without it, device mode
                // shows the device's own CertNo column. Otherwise the joined
                // CertificateNumber.Number is used, and "-" is shown when no number was joined.
                if (GetCertificateNumberForDisplayFunc != null)
                {
                    return GetCertificateNumberForDisplayFunc(this);
                }
                // The device path never consults the joined CertificateNumber, even when one is
                // loaded.
                if (this.IsDeviceMode())
                {
                    return this.CertNo_Device;
                }
                else if (this.CertificateNumber != null)
                {
                    return this.CertificateNumber.Number.ToString();
                }
                return "-";
            }
        }

        /// <summary>
        /// Read from its column but not used by the CertNo getter shown here; it appears only as a
        /// dependency of CertNo and CertificateReference.
        /// </summary>
        [XField(Garrora.Enums.CertificateData.ServerCertificateNumber)]
        public int ServerCertificateNumber { get; private set; }

        [GarroraReportOptions(true, false, "Template Name")]
        [XField(Garrora.Enums.CertificateData.TemplateName)]
        [XGroupable]
        public string TemplateName { get; private set; }

        [GarroraReportOptions(true, false, "Template Category")]
        [XField(Garrora.Enums.CertificateData.TemplateCategory)]
        [XGroupable]
        public string TemplateCategory { get; private set; }

        /// <summary>
        /// Formats as short code, slash, number: ShortCode "AB" with CertNo "104" gives "AB/104". A
        /// null ShortCode formats as empty, giving "/104".
        /// </summary>
        [XPropertyDependency("this", "ShortCode", "CertNo", "ServerCertificateNumber")]
        public string CertificateReference { get { return string.Format("{0}/{1}", this.ShortCode, this.CertNo); } }

        /// <summary>
        /// The actual date of the certificate. Inputted into RenderDataContext.InputValue of certificate. (XFieldConverter is used to determine accepted input format)
        /// Not to be confused with DateCreated, which is system defined.
        /// </summary>
        [XField(Garrora.Enums.CertificateData.CertificateDate)]
        [GarroraReportOptions(true, true, "Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? CertificateDate { get; private set; }

        [XField(Garrora.Enums.CertificateData.Complete)]
        public bool Complete { get; private set; }

        [XField(Garrora.Enums.CertificateData.Verified)]
        public bool Verified { get; private set; }

        [XField(Garrora.Enums.CertificateData.Void)]
        public bool Void { get; private set; }

        /// <summary>
        /// Is this certificate a template for others to be created from?
        /// </summary>
        [XField(Garrora.Enums.CertificateData.IsTemplate)]
        public bool IsTemplate { get; private set; }

        /// <summary>
        /// TRUE if the Certificate has been uploaded already.
        /// </summary>
        [XPropertyDependency("this", "EngineerName")]
        public bool Locked
        {
            get
            {
                // Because && binds tighter than ||, this reads as (a sync exists with ID above
                // zero) or Void. A voided certificate is always locked, and a sync whose ID is
                // zero or negative does not lock it.
                return this.ContactSync != null && this.ContactSync.ID > 0 || this.Void;
            }
        }

        [XField(Garrora.Enums.CertificateData.BaseColourHex)]
        public string BaseColourHex { get; private set; }

        /// <summary>
        /// Publicly settable, unlike most fields here, and also filled by LoadDataSpecific.
        /// </summary>
        [XField(Garrora.Enums.CertificateData.ModifiedUserIDNonSystem)]
        public int ModifiedUserIDNonSystem { get; set; }

        /// <summary>
        /// Joins User.ID to ModifiedUserIDNonSystem, with the column given by its enum constant
        /// rather than a literal string.
        /// </summary>
        [XForeignKey("User", "ID", Garrora.Enums.CertificateData.ModifiedUserIDNonSystem)]
        public XUser ModifiedUserNonSystem { get; set; }

        [GarroraReportOptions(true, true, "Modified User")]
        [XGroupable]
        [XPropertyDependency("ModifiedUserNonSystem", "DisplayName")]
        public string ModifiedUserNameNonSystem
        {
            get
            {
                // Empty string when no user was joined, for example when ModifiedUserIDNonSystem
                // matched no user row.
                if (ModifiedUserNonSystem != null)
                {
                    return ModifiedUserNonSystem.DisplayName;
                }
                else
                {
                    return "";
                }
            }
        }

        [GarroraReportOptions(false, false, "Uploaded Date")]
        [XField(Garrora.Enums.CertificateData.DateLastUploaded)]
        public DateTime? DateLastUploaded { get; set; }

        #endregion

        /// <summary>
        /// Holds the text built by the JobNumbers getter.
        /// </summary>
        private string _JobNumbers;
        private bool JobNumbers_CACHED = false;

        /// <summary>
        /// SQL Server databases supply linkers through JobLinkers, while Access supplies them
        /// through JobLinkers1 and JobLinkers2. The getter reads EffectiveJobLinkers, so both
        /// layouts produce the same text.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "JobLinkers", "JobNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "JobLinkers1", "JobNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "JobLinkers2", "JobNumber")]
        [GarroraReportOptions(true, false, "Job Number/s")]
        public string JobNumbers
        {
            get
            {
                if (!this.JobNumbers_CACHED)
                {
                    // Resets to empty first, so a null EffectiveJobLinkers yields "" rather than a
                    // stale value.
                    _JobNumbers = "";
                    if (this.EffectiveJobLinkers != null)
                    {
                        // Collects distinct job numbers and skips linkers that have none. Linkers
                        // carrying 17, null, 5 and 17 give the list 17 and 5.
                        List<int> jobNumbers = new List<int>();
                        foreach (XVJobLinker jLinker in EffectiveJobLinkers)
                        {
                            if (jLinker.JobNumber.HasValue)
                            {
                                if (!jobNumbers.Contains(jLinker.JobNumber.Value))
                                {
                                    jobNumbers.Add(jLinker.JobNumber.Value);
                                }
                            }
                        }
                        StringBuilder result = new StringBuilder();
                        // Sorts ascending and puts MULTIPLE_SEPARATOR only between items, so the
                        // example becomes 5, separator, 17, with nothing at either end.
                        foreach (int i in jobNumbers.OrderBy(o => o))
                        {
                            if (result.Length == 0)
                            {
                                result.Append(i.ToString());
                            }
                            else
                            {
                                result.Append(MULTIPLE_SEPARATOR + i.ToString());
                            }
                        }
                        // Empty when no linker carries a job number.
                        _JobNumbers = result.ToString();
                    }
                }
                return _JobNumbers;
            }
        }

        /// <summary>
        /// Merged result shared by JobNumbers and any other reader; null means every source list
        /// was null at the first read.
        /// </summary>
        private List<XVJobLinker> _EffectiveJobLinkers = null;
        private bool EffectiveJobLinkers_CACHED = false;
        
        /// <summary>
        /// Returns all non-null sets of JobLinkers combined. If all are null then it is null.
        /// </summary>
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get 
            {
                // Computed once: the flag is set after the first read and nothing here clears it.
                // Reading this before BuildResultSpecific has attached the linker lists would
                // leave the result fixed at null.
                if (!EffectiveJobLinkers_CACHED)
                {
                    _EffectiveJobLinkers = null;
                    // Null only when all three lists are null. If any one is loaded, even as an
                    // empty list, the result is a list, possibly empty.
                    if (this.JobLinkers != null || JobLinkers1 != null || JobLinkers2 != null)
                    {
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        if (JobLinkers != null)
                        {
                            // Appends in the order JobLinkers, JobLinkers1, JobLinkers2, keeping
                            // duplicates across lists; JobNumbers removes repeated numbers itself.
                            _EffectiveJobLinkers.AddRange(JobLinkers);
                        }
                        if (JobLinkers1 != null)
                        {
                            _EffectiveJobLinkers.AddRange(JobLinkers1);
                        }
                        if (JobLinkers2 != null)
                        {
                            _EffectiveJobLinkers.AddRange(JobLinkers2);
                        }
                    }
                    EffectiveJobLinkers_CACHED = true;
                }
                return _EffectiveJobLinkers;
            }
        }

        /// <summary>
        /// Each of the three linker joins matches ForeignTable against the fixed text
        /// [CertificateData] and ForeignID against this row's ID; they differ only in the source
        /// name.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[CertificateData]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers { get; private set; }
        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[CertificateData]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers1 { get; private set; }
        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[CertificateData]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVJobLinker> JobLinkers2 { get; private set; }

        /// <summary>
        /// Print history rows whose ForeignID is this row's ID and whose ForeignTable is the fixed
        /// text [CertificateData].
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[CertificateData]")]
        public List<XPrintRecord> PrintRecords { get; private set; }

        private bool _IsPrinted;
        private bool IsPrinted_CACHED = false;

        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Printed")]
        public bool IsPrinted
        {
            get
            {
                // Cached on first read. True when any print record has type Printed. False when
                // none match, or when PrintRecords is null at that first read, and that result
                // then sticks.
                if (!IsPrinted_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        _IsPrinted = PrintRecords.Find(o => o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Printed) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        private bool _IsEmailed;
        private bool IsEmailed_CACHED = false;
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Emailed")]
        public bool IsEmailed
        {
            get
            {
                // Only records of type PdfAndEmailed count as emailed; the result is cached on
                // first read like IsPrinted.
                if (!IsEmailed_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        _IsEmailed = PrintRecords.Find(o => o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        private bool _IsPDF;
        private bool IsPDF_CACHED = false;
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "PDF")]
        public bool IsPDF
        {
            get
            {
                // True when any record has type Pdf. The value is cached on the first read, so
                // PrintRecords must already be attached by then.
                if (!IsPDF_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        _IsPDF = PrintRecords.Find(o => o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Pdf || o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Pdf) != null;
                    }
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        #region Address/Company IDs

        /// <summary>
        /// The sign of each of these four IDs decides which join the display getters use, and a
        /// negative value means the ID was allocated on a device.
        /// </summary>
        [XField(Garrora.Enums.CertificateData.CompanyID)]
        public int CompanyID { get; private set; }
        [XField(Garrora.Enums.CertificateData.AddressID)]
        public int AddressID { get; private set; }

        [XField(Garrora.Enums.CertificateData.InstallationCompanyID)]
        public int InstallationCompanyID { get; private set; }
        [XField(Garrora.Enums.CertificateData.InstallationAddressID)]
        public int InstallationAddressID { get; private set; }

        #endregion

        /// <summary>
        /// An internal reference
        /// </summary>
        [XField(Garrora.Enums.CertificateData.InternalRef)]
        public string InternalRef { get; private set; }

        /// <summary>
        /// A contractor reference
        /// </summary>
        [GarroraReportOptions(true, false, "Contractor Reference")]
        [XField(Garrora.Enums.CertificateData.ContractorReference)]
        [XGroupable]
        public string ContractorReference { get; private set; }

        /// <summary>
        /// No UI that uses XCertificateData. Use TCertificateData creating objects.
        /// </summary>
        public override Garrora.Search.TSearch GetSearchObject()
        {
            // Returns a new certificate search instance on every call.
            return new Garrora.Search.TCertificateSearch();
        }

        /// <summary>
        /// Matches each requested non-base column by field name and copies the reader value at that
        /// column's ordinal into the property. Columns not listed in the switch are ignored.
        /// Properties whose column is absent from nonXBaseFieldItems keep their previous values.
        /// </summary>
        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case Garrora.Enums.CertificateData.Description:
                        // XAssignValue receives the property's current value alongside the raw
                        // reader value, and its return is stored back into the property.
                        this.Description = XBase.XAssignValue(Description, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.ShortCode:
                        this.ShortCode = XBase.XAssignValue(ShortCode, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.CertNo:
                        // The CertNo column fills CertNo_Device. The public CertNo is computed and
                        // is not loaded directly.
                        this.CertNo_Device = XBase.XAssignValue(CertNo_Device, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.BaseColourHex:
                        this.BaseColourHex = XBase.XAssignValue(BaseColourHex, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.Complete:
                        this.Complete = XBase.XAssignValue(Complete, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.Verified:
                        this.Verified = XBase.XAssignValue(Verified, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.Void:
                        this.Void = XBase.XAssignValue(Void, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.IsTemplate:
                        this.IsTemplate = XBase.XAssignValue(IsTemplate, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.TemplateName:
                        this.TemplateName = XBase.XAssignValue(TemplateName, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.TemplateCategory:
                        this.TemplateCategory = XBase.XAssignValue(TemplateCategory, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.CertificateDate:
                        this.CertificateDate = XBase.XAssignValue(CertificateDate, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.DateLastUploaded:
                        this.DateLastUploaded = XBase.XAssignValue(DateLastUploaded, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.CompanyID:
                        // Loading the four ID columns is what lets the sign checks in the display
                        // getters pick a join.
                        this.CompanyID = XBase.XAssignValue(CompanyID, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.AddressID:
                        this.AddressID = XBase.XAssignValue(AddressID, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.InstallationCompanyID:
                        this.InstallationCompanyID = XBase.XAssignValue(InstallationCompanyID, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.InstallationAddressID:
                        this.InstallationAddressID = XBase.XAssignValue(InstallationAddressID, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.ModifiedUserIDNonSystem:
                        this.ModifiedUserIDNonSystem = XBase.XAssignValue(ModifiedUserIDNonSystem, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.InternalRef:
                        this.InternalRef = XBase.XAssignValue(InternalRef, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.ContractorReference:
                        this.ContractorReference = XBase.XAssignValue(ContractorReference, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.ServerCertificateNumber:
                        this.ServerCertificateNumber = XBase.XAssignValue(ServerCertificateNumber, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.SchemaGUID:
                        this.SchemaGUID = XBase.XAssignValue(SchemaGUID, dr[fi.Ordinal]);
                        break;
                    case Garrora.Enums.CertificateData.JobNumber:
                        // JobNumber drives UploadedJobNumber, which shows it only when positive.
                        this.JobNumber = XBase.XAssignValue(JobNumber, dr[fi.Ordinal]);
                        break;
                }
            }
        }

        /// <summary>
        /// Attaches each joined object to the property named by the string, and each string is the
        /// name of a foreign-key property declared above. One-to-one joins use ReadSingleton, while
        /// ContactSyncs, the three linker sets and PrintRecords use ReadList.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XCertificateDataQueued, XCompany>(path, stuff, "Company");
            // Both joins of each plain/negative pair are attached, so the getters can choose
            // either by the ID's sign.
            ReadSingleton<XCertificateDataQueued, XCompany>(path, stuff, "Company_NegativeID");

            ReadSingleton<XCertificateDataQueued, XAddress>(path, stuff, "Address");
            ReadSingleton<XCertificateDataQueued, XAddress>(path, stuff, "Address_NegativeID");

            ReadSingleton<XCertificateDataQueued, XCompany>(path, stuff, "InstallationCompany");
            ReadSingleton<XCertificateDataQueued, XCompany>(path, stuff, "InstallationCompany_NegativeID");

            ReadSingleton<XCertificateDataQueued, XAddress>(path, stuff, "InstallationAddress");
            ReadSingleton<XCertificateDataQueued, XAddress>(path, stuff, "InstallationAddress_NegativeID");

            // Supplies ModifiedUserNameNonSystem.
            ReadSingleton<XCertificateDataQueued, XUser>(path, stuff, "ModifiedUserNonSystem");

            // Supplies the number that CertNo shows outside device mode.
            ReadSingleton<XCertificateDataQueued, XCertificateNumber>(path, stuff, "CertificateNumber");

            // Contact syncs feed Status, the engineer getters and Locked.
            ReadList<XCertificateDataQueued, XContactSync>(path, stuff, "ContactSyncs");

            // All three linker sets are read whichever database is in use. Sets that were not
            // loaded stay null, and EffectiveJobLinkers merges only the non-null ones.
            ReadList<XCertificateDataQueued, XVJobLinker>(path, stuff, "JobLinkers");
            ReadList<XCertificateDataQueued, XVJobLinker>(path, stuff, "JobLinkers1");
            ReadList<XCertificateDataQueued, XVJobLinker>(path, stuff, "JobLinkers2");

            // Must be attached before IsPrinted, IsEmailed or IsPDF are first read, since those
            // cache their value.
            ReadList<XCertificateDataQueued, XPrintRecord>(path, stuff, "PrintRecords");
        }
    }
}
