/*
 * Holds one certificate row read from the database, together with its joined records, and turns
 * them into display strings and flags for reports and grids. LoadDataSpecific copies the plain
 * columns from a data reader by field name. BuildResultSpecific then attaches the joined company,
 * address, certificate-number, user, engineer-sync, job-linker and print-record objects, so the
 * computed properties give full results only after both steps have run. The computed getters fall
 * back to "", "-" or false when their joined object or list is null, so a row read without a join
 * still displays. EffectiveJobLinkers, IsPrinted, IsEmailed and IsPDF keep their first result for
 * the life of the instance. Outside loading, only MergeStatus, the modified-user members, the two
 * upload dates and the static display hook can be assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.Data_Classes.X.Interfaces;
using Garrora.Interfaces;
using Garrora.Search;
using System.Data.Common;
using System.Data;
using Core;
using Garrora.Data.SchemaManagement.Schemas.Definitions;

namespace Garrora.Data.X
{
    /// <summary>
    /// Certificate row read from the database, with joined company, addresses, engineers, job links
    /// and print records, exposed as read-only values for reports and grids.
    /// </summary>
    public class XCertificateData : XBase, IPrintable, IXCertificateData
    {
        #region Variables
        /// <summary>
        /// Backing field for MergeStatus. LoadDataSpecific never sets it, so it keeps the enum
        /// default until a caller assigns the property.
        /// </summary>
        private TCertificateData.eMergingStatus _MergeStatus;
        #endregion

        #region Static Properties

        /// <summary>
        /// When set, this hook decides the displayed certificate number for every instance and
        /// overrides both the device and the server lookup in CertNo.
        /// </summary>
        public static Func<IXCertificateData, string> GetCertificateNumberForDisplayFunc { get; set; }
        #endregion

        #region Properties
        protected override string GetDatabaseTableName
        {
            get
            {
                // The table name is looked up in the metadata registered for TCertificateData
                // rather than written here, so this class reads whatever table that type is mapped
                // to.
                return TConst.ObjectMetadata[typeof(TCertificateData)].DatabaseTable;
            }
        }
        #endregion

        #region X Properties
        /// <summary>
        /// Company stays null until BuildResultSpecific reads this join. CompanyName and
        /// CompanyAccountCode then return "".
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Company
        {
            get;
            private set;
        }

        /// <summary>
        /// Address feeds AddressOneLine and Postcode. Both return "" while it is null.
        /// </summary>
        [XForeignKey("Address", "ID", "AddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress Address
        {
            get;
            private set;
        }

        /// <summary>
        /// This is a second company join, on the InstallationCompanyID column, so it can point to a
        /// different company from Company on the same row.
        /// </summary>
        [XForeignKey("Company", "ID", "InstallationCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany InstallationCompany
        {
            get;
            private set;
        }

        /// <summary>
        /// InstallationAddress is a second address join, on InstallationAddressID. It feeds
        /// InstallationOccupier, InstallationAddressOneLine and InstallationPostcode, which each
        /// return "" while it is null.
        /// </summary>
        [XForeignKey("Address", "ID", "InstallationAddressID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress InstallationAddress
        {
            get;
            private set;
        }

        /// <summary>
        /// Unlike the loaded fields, this value is set from outside and raises a change
        /// notification so bound grids refresh.
        /// </summary>
        public TCertificateData.eMergingStatus MergeStatus
        {
            get { return _MergeStatus; }
            set
            {
                _MergeStatus = value;
                // The notification is raised on every assignment, even when the new value equals
                // the old one.
                OnPropertyChanged(nameof(MergeStatus));
            }
        }

        /// <summary>
        /// The dependency names the ContactSyncs list and its ContactName column because the single
        /// sync is picked from that list and its name is read by EngineerName.
        /// </summary>
        [XPropertyDependency("ContactSyncs", new string[] {
            nameof(XContactSync.ContactName)
        })]
        public XContactSync ContactSync
        {
            // The engineer shown singly is the contact sync with the lowest ID, so the order of
            // the joined list does not matter.
            get
            {
                if (ContactSyncs != null)
                {
                    // OrderBy is a stable sort on ID, and FirstOrDefault returns null for an empty
                    // list, so a loaded but empty list gives the same null as an unloaded one. For
                    // example, syncs with IDs 9, 4 and 7 give the one with ID 4.
                    return ContactSyncs.OrderBy((c) =>
                    {
                        return c.ID;
                    }).FirstOrDefault();
                }

                return null;
            }
        }

        /// <summary>
        /// This getter and the postcode, occupier, installation and company-name getters below all
        /// return "" instead of null when their joined record is missing, so callers get a string
        /// without a null check.
        /// </summary>
        [GarroraReportOptions(true, true, "Address")]
        [XGroupable]
        [XPropertyDependency("Address", new string[] { nameof(XAddress.AddressOneLine) })]
        public string AddressOneLine
        {
            get
            {
                if (Address != null)
                {
                    return Address.AddressOneLine;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Postcode")]
        [XGroupable]
        [XPropertyDependency("Address", new string[] { nameof(XAddress.Postcode) })]
        public string Postcode
        {
            get
            {
                if (Address != null)
                {
                    return Address.Postcode;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Occupier")]
        [XGroupable]
        [XPropertyDependency("InstallationAddress", new string[] { nameof(XAddress.Description) })]
        public string InstallationOccupier
        {
            get
            {
                if (InstallationAddress != null)
                {
                    // The occupier is taken from the installation address's Description, not from
                    // a company or contact record.
                    return InstallationAddress.Description;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Installation Address")]
        [XGroupable]
        [XPropertyDependency("InstallationAddress", new string[] { nameof(XAddress.AddressOneLine) })]
        public string InstallationAddressOneLine
        {
            get
            {
                if (InstallationAddress != null)
                {
                    return InstallationAddress.AddressOneLine;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Postcode")]
        [XGroupable]
        [XPropertyDependency("InstallationAddress", new string[] { nameof(XAddress.Postcode) })]
        public string InstallationPostcode
        {
            get
            {
                if (InstallationAddress != null)
                {
                    return InstallationAddress.Postcode;
                }

                return "";
            }
        }

        /// <summary>
        /// The pipe-separated key lists pair up by position: ForeignID is matched with this row's
        /// ID, and ForeignTable with the literal CertificateData marker. Both must match, so sync
        /// rows with the same ID that belong to another table are not joined.
        /// </summary>
        [XForeignKey("ContactSync", "ForeignID|ForeignTable", "ID|" + XBase.LITERAL_STRING + "[" + nameof(CertificateData) + "]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XContactSync> ContactSyncs
        {
            get;
            private set;
        }

        [XPropertyDependency("ContactSyncs", new string[] {
            "ID"
        })]
        [XPropertyDependency("this", new string[] { nameof(Queued) })]
        [GarroraReportOptions(true, false, "Cloud Status")]
        public string Status
        {
            // Queued wins over the sync list, so a queued certificate shows "Received" even when
            // engineers are linked. With neither, the status is blank.
            get
            {
                // Queued is inherited rather than declared here. The dependency on "this" lists it
                // so the status column has the value it needs.
                if (Queued)
                {
                    return "Received";
                }
                else
                {
                    // A loaded but empty list gives "", the same as an unloaded one. Only one or
                    // more syncs give "Sent".
                    if (ContactSyncs != null)
                    {
                        if (ContactSyncs.Count > 0)
                        {
                            return "Sent";
                        }
                    }
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Company Name")]
        [XGroupable]
        [XPropertyDependency("Company", new string[] { nameof(XCompany.DisplayName) })]
        public string CompanyName
        {
            get
            {
                if (Company != null)
                {
                    return Company.DisplayName;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, false, "Company Account Code")]
        [XPropertyDependency("Company", new string[] { nameof(XCompany.CustomerAccountCode) })]
        public string CompanyAccountCode
        {
            get
            {
                if (Company != null)
                {
                    return Company.CustomerAccountCode;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Installation Company Name")]
        [XGroupable]
        [XPropertyDependency("InstallationCompany", new string[] { nameof(XCompany.DisplayName) })]
        public string InstallationCompanyName
        {
            get
            {
                if (InstallationCompany != null)
                {
                    return InstallationCompany.DisplayName;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Engineer Name")]
        [XGroupable]
        [XPropertyDependency("ContactSyncs", new string[] {
            nameof(XContactSync.ContactName)
        })]
        public string EngineerName
        {
            get
            {
                // Only the lowest-ID sync's name is returned, exactly as loaded. If that name is
                // blank, the result is blank even when another sync has a name. EngineersOneLine
                // and Engineers skip blank names instead.
                if (ContactSync != null)
                {
                    return ContactSync.ContactName;
                }

                return "";
            }
        }

        [GarroraReportOptions(true, true, "Engineers")]
        [XGroupable]
        [XPropertyDependency("ContactSyncs", new string[] {
            nameof(XContactSync.ContactName)
        })]
        public string EngineersOneLine
        {
            get
            {
                // Blank engineer names are skipped. The trailing separator is then cut by two
                // characters, so two names give "A" + separator + "B".
                string sReturn = "";
                if (ContactSyncs != null)
                {
                    if (ContactSyncs.Count > 0)
                    {
                        foreach (XContactSync c in ContactSyncs)
                        {
                            if (!string.IsNullOrEmpty(c.ContactName))
                            {
                                sReturn += c.ContactName + XBase.MULTIPLE_SEPARATOR;
                            }
                        }

                        // If every name was blank, sReturn is still "", and this check stops
                        // Remove from receiving a negative start index and throwing.
                        if (sReturn.Length >= 2)
                        {
                            sReturn = sReturn.Remove(sReturn.Length - 2);
                        }
                    }
                }

                return sReturn;
            }
        }

        [XGroupable]
        [XPropertyDependency("ContactSyncs", new string[] {
            nameof(XContactSync.ContactName)
        })]
        public string Engineers
        {
            get
            {
                // Environment.NewLine is "\r\n" on Windows, so dropping the last two characters
                // removes only the final line break. For example, "Ann\r\nBob\r\n" becomes
                // "Ann\r\nBob".
                string sReturn = "";
                if (ContactSyncs != null)
                {
                    if (ContactSyncs.Count > 0)
                    {
                        foreach (XContactSync c in ContactSyncs)
                        {
                            if (!string.IsNullOrEmpty(c.ContactName))
                            {
                                sReturn += c.ContactName + Environment.NewLine;
                            }
                        }

                        // The same guard as in EngineersOneLine. If every name is blank, the
                        // string stays empty, and Remove is skipped rather than given a negative
                        // index.
                        if (sReturn.Length >= 2)
                        {
                            sReturn = sReturn.Remove(sReturn.Length - 2, 2);
                        }
                    }
                }

                return sReturn;
            }
        }

        [XGroupable]
        [XPropertyDependency("ContactSyncs", new string[] {
            "ID"
        })]
        public string TotalEngineers
        {
            // No engineers gives "", one gives that engineer's name, and several give a count. For
            // example, three syncs give "x3".
            get
            {
                string sReturn = "";

                if (ContactSyncs != null)
                {
                    // A count of zero, or a list that was never loaded, leaves sReturn as "".
                    if (ContactSyncs?.Count > 1)
                    {
                        sReturn = "x" + ContactSyncs.Count.ToString();
                    }
                }

                // Exactly one sync reuses EngineerName, so a single sync whose name is blank gives
                // "" rather than "x1".
                if (ContactSyncs?.Count == 1)
                {
                    sReturn = EngineerName;
                }

                return sReturn;
            }
        }

        [GarroraReportOptions(true, false, "Short Code")]
        [XField("ShortCode")]
        [XGroupable]
        public string ShortCode
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Schema Guid")]
        [XField("SchemaGUID")]
        [XGroupable]
        public string SchemaGUID
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Description")]
        [XField("Description")]
        [XGroupable]
        public string Description
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Contractor Reference")]
        [XField("ContractorReference")]
        [XGroupable]
        public string ContractorReference
        {
            get;
            private set;
        }

        /// <summary>
        /// CertNo_Device holds the raw CertNo column. The computed CertNo returns it only in device
        /// mode.
        /// </summary>
        [XField("CertNo")]
        public string CertNo_Device
        {
            get;
            private set;
        }

        [XForeignKey("CertificateNumber", "CertDataID", "ID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCertificateNumber CertificateNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// The dependencies list the number join and both stored number columns that the display
        /// choice below can draw on.
        /// </summary>
        [XPropertyDependency("CertificateNumber", new string[] { nameof(XCertificateNumber.Number) })]
        [XPropertyDependency("this", new string[] {
            nameof(CertNo_Device),
            nameof(ServerCertificateNumber)
        })]
        public string CertNo
        {
            // The order is the static hook first, then the device column, then the server number
            // record. "-" is returned when the server number record is missing.
            get
            {
                if (GetCertificateNumberForDisplayFunc != null)
                {
                    // When the hook is set, it is called on every read and its result is used
                    // unchanged, even when that result is null or empty.
                    return GetCertificateNumberForDisplayFunc(this);
                }

                if (IsDeviceMode())
                {
                    // IsDeviceMode is inherited. In device mode the raw column is returned as
                    // loaded, which may be null or empty, and the "-" fallback does not apply.
                    return CertNo_Device;
                }
                else
                {
                    // Outside device mode, CertNo_Device is not used even when it holds a value.
                    // Only the joined number record counts.
                    if (CertificateNumber != null)
                    {
                        return CertificateNumber.Number.ToString();
                    }
                }

                return "-";
            }
        }

        /// <summary>
        /// This column is loaded, but CertNo takes the server number from the CertificateNumber
        /// join, not from this property.
        /// </summary>
        [XField("ServerCertificateNumber")]
        public int ServerCertificateNumber
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Template Name")]
        [XField("TemplateName")]
        [XGroupable]
        public string TemplateName
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Template Category")]
        [XField("TemplateCategory")]
        [XGroupable]
        public string TemplateCategory
        {
            get;
            private set;
        }

        /// <summary>
        /// CertNo is computed, so this reference follows the same hook, device and server choice.
        /// string.Format writes a null ShortCode as empty, so a missing short code with number 42
        /// gives "/42".
        /// </summary>
        [XPropertyDependency("this", new string[] {
            nameof(ShortCode),
            nameof(CertNo),
            nameof(ServerCertificateNumber)
        })]
        public string CertificateReference
        {
            get
            {
                // Short code and number are joined with a slash. For example, ShortCode "EIC" and
                // CertNo "42" give "EIC/42". With no number record this gives "EIC/-".
                return string.Format("{0}/{1}", ShortCode, CertNo);
            }
        }

        [XField("CertificateDate")]
        [GarroraReportOptions(true, true, "Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? CertificateDate
        {
            get;
            private set;
        }

        [XField("CompleteDate")]
        [GarroraReportOptions(true, true, "Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? CompleteDate
        {
            get;
            private set;
        }

        [XField("Complete")]
        public bool Complete
        {
            get;
            private set;
        }

        [XField("Verified")]
        public bool Verified
        {
            get;
            private set;
        }

        [XField("Void")]
        public bool Void
        {
            get;
            private set;
        }

        [XField("IsTemplate")]
        public bool IsTemplate
        {
            get;
            private set;
        }

        [XPropertyDependency("this", new string[] {
            nameof(EngineerName)
        })]
        public bool Locked
        {
            get
            {
                // A certificate is treated as locked once any engineer sync with a positive ID
                // exists, or when it is void.
                return (ContactSync != null && ContactSync.ID > 0) || Void;
            }
        }

        [XField("BaseColourHex")]
        public string BaseColourHex
        {
            get;
            private set;
        }
        #region ModifiedUserNonSystem
        /// <summary>
        /// Only the ID is loaded here. The user record itself comes from the ModifiedUserNonSystem
        /// join.
        /// </summary>
        [XField("ModifiedUserIDNonSystem")]
        public int ModifiedUserIDNonSystem { get; set; }

        /// <summary>
        /// Unlike the other joins, this property has a public setter. Code outside can replace the
        /// loaded user, and ModifiedUserNameNonSystem then follows the new value.
        /// </summary>
        [XForeignKey("User", "ID", "ModifiedUserIDNonSystem", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XUser ModifiedUserNonSystem
        {
            get;
            set;
        }

        [GarroraReportOptions(true, true, "Modified User")]
        [XGroupable]
        [XPropertyDependency("ModifiedUserNonSystem", new string[] { nameof(XUser.DisplayName) })]
        public string ModifiedUserNameNonSystem
        {
            get
            {
                if (ModifiedUserNonSystem != null)
                {
                    return ModifiedUserNonSystem.DisplayName;
                }

                return "";
            }
        }
        #endregion
        #region DateLastUploaded
        /// <summary>
        /// Both the public setter and LoadDataSpecific assign this value, so whichever runs last
        /// decides it.
        /// </summary>
        [GarroraReportOptions(false, false, "Uploaded Date")]
        [XField("DateLastUploaded")]
        public DateTime? DateLastUploaded
        {
            get;
            set;
        }
        #endregion

        #region Work Complete Date
        /// <summary>
        /// Like DateLastUploaded, this is both loaded from its column and publicly settable.
        /// </summary>
        [GarroraReportOptions(false, false, "Work Complete Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("WorkCompleteDate")]
        public DateTime? WorkCompleteDate
        {
            get;
            set;
        }
        #endregion

        #region JobNumbers,UploadedJobNumber
        /// <summary>
        /// Computed on first read and held for the life of this instance. Later changes to the
        /// linkers are not reflected.
        /// </summary>
        string _JobNumbers;
        bool JobNumbers_CACHED;
        /// <summary>
        /// The attributes name JobLinkers for SQL Server and JobLinkers1 and JobLinkers2 for
        /// Access, plus JobNumber for the fallback text. The getter reaches all three lists through
        /// EffectiveJobLinkers.
        /// </summary>
        [XPropertyDependency("this", new string[] { nameof(JobNumber) })]
        [XPropertyDependency(eDatabaseType.SQLServer, nameof(JobLinkers), new string[] { nameof(XVJobLinker.JobNumber) })]
        [XPropertyDependency(eDatabaseType.Access, nameof(JobLinkers1), new string[] { nameof(XVJobLinker.JobNumber) })]
        [XPropertyDependency(eDatabaseType.Access, nameof(JobLinkers2), new string[] { nameof(XVJobLinker.JobNumber) })]
        [GarroraReportOptions(true, false, "Job Number/s")]
        public string JobNumbers
        {
            get
            {
                if (!JobNumbers_CACHED)
                {
                    _JobNumbers = "";
                    // Numbers are de-duplicated and sorted ascending. For example, linked jobs 12,
                    // 5, 12 give "5" + separator + "12". Linkers without a job number are ignored.
                    if (EffectiveJobLinkers != null && EffectiveJobLinkers.Count > 0)
                    {
                        // A List with a Contains check drops repeats in first-seen order. That
                        // order is replaced by the ascending sort below, so only uniqueness
                        // matters here.
                        List<int> lItems = new List<int>();
                        foreach (XVJobLinker l in EffectiveJobLinkers)
                        {
                            if (l.JobNumber.HasValue)
                            {
                                if (!lItems.Contains(l.JobNumber.Value))
                                {
                                    lItems.Add(l.JobNumber.Value);
                                }
                            }
                        }

                        StringBuilder sb = new StringBuilder();
                        foreach (int i in lItems.OrderBy((o) => { return o; }))
                        {
                            // The separator is put before every number except the first, so no
                            // trailing separator has to be trimmed, unlike in EngineersOneLine.
                            if (sb.Length == 0)
                            {
                                sb.Append(i.ToString());
                            }
                            else
                            {
                                sb.Append(XBase.MULTIPLE_SEPARATOR + i.ToString());
                            }
                        }

                        _JobNumbers = sb.ToString();
                    }

                    // When no linked job is found but the row still holds a positive JobNumber,
                    // the text says so rather than staying blank.
                    if (String.IsNullOrEmpty(_JobNumbers))
                    {
                        // The fallback also covers linkers that were loaded but held no job
                        // numbers. For example, JobNumber 77 with no usable linkers gives "Linked
                        // job 77 not found", while a JobNumber of zero or less leaves "".
                        if (JobNumber > 0)
                        {
                            _JobNumbers = string.Format("Linked job {0} not found", JobNumber);
                        }
                    }
                }

                return _JobNumbers;
            }
        }

        [XField("JobNumber")]
        public int JobNumber
        {
            get;
            private set;
        }

        /// <summary>
        /// A zero or negative JobNumber means no job, so blank is returned instead of "0".
        /// </summary>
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
        /// Backing store and flag for EffectiveJobLinkers. Once the flag is set, the stored list is
        /// returned as is, including a null.
        /// </summary>
        List<XVJobLinker> _EffectiveJobLinkers;
        bool EffectiveJobLinkers_CACHED;
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                // Per the dependency attributes, MS SQL fills JobLinkers and Postgres fills
                // JobLinkers1 and JobLinkers2. Merging all three gives one list whichever database
                // is in use. The result is computed once per instance.
                if (!EffectiveJobLinkers_CACHED)
                {
                    // The stored value is reset before the check, so the branch below alone
                    // decides whether the result is null or a list.
                    _EffectiveJobLinkers = null;

                    // The result stays null when none of the three lists was loaded, which callers
                    // can tell apart from an empty list when lists were loaded but held no rows.
                    if (JobLinkers != null || JobLinkers1 != null || JobLinkers2 != null)
                    {
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        if (JobLinkers != null)
                        {
                            // The lists are appended in the order JobLinkers, JobLinkers1,
                            // JobLinkers2, without removing duplicates. A linker held by two lists
                            // appears twice, and JobNumbers absorbs that by skipping repeated
                            // numbers.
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

                    // The flag is set even when the result is null. If the lists are filled after
                    // this first read, the merged list is not rebuilt.
                    EffectiveJobLinkers_CACHED = true;
                }

                return _EffectiveJobLinkers;
            }
        }
        /// <summary>
        /// The key order here is ForeignTable then ForeignID, the reverse of ContactSyncs, and the
        /// right-hand list is reversed to match. The pairs therefore stay ForeignTable with the
        /// literal marker and ForeignID with ID, and any edit must keep both lists in the same
        /// order.
        /// </summary>
        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", XBase.LITERAL_STRING + "[" + nameof(CertificateData) + "]" + "|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers { get; private set; }
        /// <summary>
        /// Same key pairing as JobLinkers, read from a separate join source so it can be filled
        /// independently.
        /// </summary>
        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", XBase.LITERAL_STRING + "[" + nameof(CertificateData) + "]" + "|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers1 { get; private set; }
        /// <summary>
        /// Same key pairing again. EffectiveJobLinkers merges this list with the other two.
        /// </summary>
        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", XBase.LITERAL_STRING + "[" + nameof(CertificateData) + "]" + "|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers2 { get; private set; }
        #endregion
        #region PrintRecords
        /// <summary>
        /// The key pairing matches ContactSyncs: ForeignID with this row's ID, and ForeignTable
        /// with the CertificateData marker. IsPrinted, IsEmailed and IsPDF all read this one list.
        /// </summary>
        [XForeignKey("PrintRecord", "ForeignID|ForeignTable", "ID|" + XBase.LITERAL_STRING + "[" + nameof(CertificateData) + "]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XPrintRecord> PrintRecords { get; private set; }
        bool IsPrinted_CACHED;
        bool _IsPrinted;
        [XPropertyDependency(nameof(PrintRecords), new string[] {
            nameof(XPrintRecord.PrintRecordType)
        })]
        [GarroraReportOptions(true, false, "Printed")]
        public bool IsPrinted
        {
            get
            {
                // The result is cached after the first read. If PrintRecords was not loaded, it
                // stays false rather than being recomputed later.
                if (!IsPrinted_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        // Find returns the first matching record or null, so a single Printed
                        // record among any number of others makes this true.
                        _IsPrinted = (PrintRecords.Find((o) =>
                        {
                            return o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Printed;
                        }) != null);
                    }

                    IsPrinted_CACHED = true;
                }

                return _IsPrinted;
            }
        }
        bool IsEmailed_CACHED;
        bool _IsEmailed;
        [XPropertyDependency(nameof(PrintRecords), new string[] {
            nameof(XPrintRecord.PrintRecordType)
        })]
        [GarroraReportOptions(true, false, "Emailed")]
        public bool IsEmailed
        {
            get
            {
                if (!IsEmailed_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        // True when at least one print record of the EMAIL type exists. The result
                        // is cached the same way as IsPrinted.
                        _IsEmailed = (PrintRecords.Find((o) =>
                        {
                            // Only the PdfAndEmailed type counts here. A record of any other type
                            // leaves the result false.
                            return o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.PdfAndEmailed;
                        }) != null);
                    }

                    IsEmailed_CACHED = true;
                }

                return _IsEmailed;
            }
        }
        bool IsPDF_CACHED;
        bool _IsPDF;
        [XPropertyDependency(nameof(PrintRecords), new string[] {
            nameof(XPrintRecord.PrintRecordType)
        })]
        [GarroraReportOptions(true, false, "PDF")]
        public bool IsPDF
        {
            get
            {
                if (!IsPDF_CACHED)
                {
                    if (PrintRecords != null)
                    {
                        // Both saving to a file and saving to a drive count as a PDF output.
                        _IsPDF = (PrintRecords.Find((o) =>
                         {
                             return o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Pdf || o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Pdf;
                         }) != null);
                    }

                    IsPDF_CACHED = true;
                }

                return _IsPDF;
            }
        }
        #endregion

        [XField("InternalRef")]
        public string InternalRef { get; private set; }
        #endregion

        #region Search
        /// <summary>
        /// Each call returns a new TCertificateSearch. No state from this instance is passed to it.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TCertificateSearch();
        }
        #endregion

        /// <summary>
        /// Only columns named in the cases below are copied. Any other field item is ignored
        /// silently.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Each field item carries its column name and its ordinal in the reader, so the
            // reader's column order does not matter. Only the ordinal is used to fetch the value.
            foreach (FieldItem field in nonXBaseFieldItems)
            {
                // Most case labels use nameof, so renaming one of these properties also changes
                // the column name it matches. A rename must therefore keep the database column
                // name in step, or that value stops loading without any error.
                switch (field.FieldName)
                {
                    case nameof(Description):
                        Description = XAssignValue(Description, dr[field.Ordinal]);
                        break;
                    case nameof(ShortCode):
                        ShortCode = XAssignValue(ShortCode, dr[field.Ordinal]);
                        break;
                    // The database column is named CertNo, but CertNo is the computed display
                    // property, so the raw value goes to CertNo_Device.
                    case "CertNo":
                        CertNo_Device = XAssignValue(CertNo_Device, dr[field.Ordinal]);
                        break;
                    case nameof(BaseColourHex):
                        BaseColourHex = XAssignValue(BaseColourHex, dr[field.Ordinal]);
                        break;
                    case nameof(CompleteDate):
                        CompleteDate = XAssignValue(CompleteDate, dr[field.Ordinal]);
                        break;
                    case nameof(Complete):
                        Complete = XAssignValue(Complete, dr[field.Ordinal]);
                        break;
                    case nameof(Verified):
                        Verified = XAssignValue(Verified, dr[field.Ordinal]);
                        break;
                    case nameof(Void):
                        Void = XAssignValue(Void, dr[field.Ordinal]);
                        break;
                    case nameof(IsTemplate):
                        IsTemplate = XAssignValue(IsTemplate, dr[field.Ordinal]);
                        break;
                    case nameof(TemplateName):
                        TemplateName = XAssignValue(TemplateName, dr[field.Ordinal]);
                        break;
                    case nameof(TemplateCategory):
                        TemplateCategory = XAssignValue(TemplateCategory, dr[field.Ordinal]);
                        break;
                    case nameof(CertificateDate):
                        CertificateDate = XAssignValue(CertificateDate, dr[field.Ordinal]);
                        break;
                    case nameof(DateLastUploaded):
                        DateLastUploaded = XAssignValue(DateLastUploaded, dr[field.Ordinal]);
                        break;
                    case nameof(ModifiedUserIDNonSystem):
                        // Only the user key is stored here. The XUser record itself is attached
                        // later by BuildResultSpecific.
                        ModifiedUserIDNonSystem = XAssignValue(ModifiedUserIDNonSystem, dr[field.Ordinal]);
                        break;
                    case nameof(InternalRef):
                        InternalRef = XAssignValue(InternalRef, dr[field.Ordinal]);
                        break;
                    case nameof(ContractorReference):
                        ContractorReference = XAssignValue(ContractorReference, dr[field.Ordinal]);
                        break;
                    case nameof(ServerCertificateNumber):
                        ServerCertificateNumber = XAssignValue(ServerCertificateNumber, dr[field.Ordinal]);
                        break;
                    case nameof(SchemaGUID):
                        SchemaGUID = XAssignValue(SchemaGUID, dr[field.Ordinal]);
                        break;
                    case nameof(JobNumber):
                        // JobNumber drives both UploadedJobNumber and the "Linked job ... not
                        // found" fallback in JobNumbers.
                        JobNumber = XAssignValue(JobNumber, dr[field.Ordinal]);
                        break;
                    case nameof(WorkCompleteDate):
                        WorkCompleteDate = XAssignValue(WorkCompleteDate, dr[field.Ordinal]);
                        break;

                }
            }
        }

        /// <summary>
        /// Each joined property must be read here, or it stays null even though the query joined
        /// it. The names passed must match the property names exactly.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // The singleton joins are read first and the list joins after. Address and
            // InstallationAddress share the XAddress type and are told apart only by the property
            // name passed.
            ReadSingleton<XCertificateData, XCompany>(path, stuff, nameof(Company), true);
            ReadSingleton<XCertificateData, XCertificateNumber>(path, stuff, nameof(CertificateNumber), true);
            ReadSingleton<XCertificateData, XAddress>(path, stuff, nameof(Address), true);
            ReadSingleton<XCertificateData, XAddress>(path, stuff, nameof(InstallationAddress), true);
            ReadSingleton<XCertificateData, XCompany>(path, stuff, nameof(InstallationCompany), true);
            ReadSingleton<XCertificateData, XUser>(path, stuff, nameof(ModifiedUserNonSystem), true);
            ReadList<XCertificateData, XContactSync>(path, stuff, nameof(ContactSyncs), true);
            // All three linker lists are read regardless of database type, so EffectiveJobLinkers
            // can merge whichever ones were filled.
            ReadList<XCertificateData, XVJobLinker>(path, stuff, nameof(JobLinkers), true);
            ReadList<XCertificateData, XVJobLinker>(path, stuff, nameof(JobLinkers1), true);
            ReadList<XCertificateData, XVJobLinker>(path, stuff, nameof(JobLinkers2), true);
            // Reading PrintRecords here is what lets IsPrinted, IsEmailed and IsPDF see records.
            // If any of those is read before this call, it keeps false.
            ReadList<XCertificateData, XPrintRecord>(path, stuff, nameof(PrintRecords), true);
        }
    }
}
