/*
 * Maps one certificate row to an object and back. GetList and its overloads run a SELECT and fill
 * a new instance per row through LoadDataSpecific, then sort by Description. Property setters pass
 * through propertyChangeChecks and afterPropertyChanged before UpdateSpecific writes a fixed
 * column list through DoUpdate. After a save, contact syncs are refreshed by one of two paths
 * chosen from settings, and the linked certificate number is saved. Related objects (company,
 * addresses, contact syncs, change logs, number) load lazily and are held behind public _CACHED
 * flags that stay set until a caller clears them. Two static delegates let the host decide how
 * CertNo is shown and whether a number exists.
 */
using System;
using System.Collections;
using System.Runtime.Serialization;
using Garrora.Interfaces;
using System.Text;
using Garrora.Printing;
using Garrora.Attributes;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Common;
using Garrora.Utilities;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using Core.Exceptions;
using static Garrora.Printing.PrintEngine;

namespace Garrora.Data
{
    /// <summary>
    /// Persistable certificate entity built on TBase; the interfaces it lists tie it into linking,
    /// sync, company ownership, change notifications, merging and contact-sync handling.
    /// </summary>
    [global::System.Runtime.Serialization.DataContract()]
    public class TCertificateData : TBase, IIsLinkable, IIsSyncable, Garrora.Interfaces.IHasCompany, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2,
        Garrora.Interfaces.IHasPCNCalculatedFields, Garrora.Interfaces.IMergeableParentObject, Garrora.Interfaces.IHasContactSyncEntries
    {
        /// <summary>
        /// Process-wide hook: when set, the CertNo getter returns its result for every instance,
        /// ahead of the device and standard-client paths.
        /// </summary>
        public static Func<TCertificateData, string> GetCertificateNumberForDisplayFunc { get; set; }

        /// <summary>
        /// Process-wide hook read by HasCertificateNumber; while it is null that method returns
        /// false for every certificate.
        /// </summary>
        public static Func<TCertificateData, Boolean> HasCertificateNumberFunc { get; set; }

        #region  "Standard overridable members"


        /// <summary>
        /// Supplies the base class with the friendly name taken from the static metadata lookup
        /// below.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        /// <summary>
        /// Supplies the base class with the table name that every query in this class also formats
        /// into its SQL.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }


        #endregion

        #region" Initialisation "

        /// <summary>
        /// Backing field for the stored CertNo column. It starts as "" and is filled from the row
        /// by LoadDataSpecific. UpdateSpecific writes this field rather than the CertNo property,
        /// because that getter can return a display value such as "-" or "Invalid".
        /// </summary>
        private string _CertNo = "";
        /// <summary>
        /// Parameterless form used by GetList, which then fills the object from a reader. It passes
        /// -1 with eReadOptions.none, and whether that triggers a read is left to CanRead.
        /// </summary>
        public TCertificateData() : this(-1, TBase.eReadOptions.none)
        {
        }

        /// <summary>
        /// Loads by ID with eReadOptions.Archived; which rows that option admits is decided by the
        /// base class.
        /// </summary>
        public TCertificateData(int ItemID) : this(ItemID, eReadOptions.Archived) { }

        public TCertificateData(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History is turned off before any read, so the loaded state is not recorded as
            // history.
            _keepHistory = false;
            // ReadDatabase runs only when CanRead accepts the ID, so an ID it rejects leaves every
            // field at its default.
            if (CanRead(ItemID))
                ReadDatabase();
        }


        #endregion
        #region "  Static methods "


        /// <summary>
        /// Every certificate row, subject to the {!dad} clause that Sql.Format expands, and sorted
        /// by Description in the private GetList.
        /// </summary>
        public static List<TCertificateData> GetList()
        {
            return GetList(Sql.Format("select * from {0} Where 1=1 {!dad}", DatabaseTableName));
               
        }

        /// <summary>
        /// The company ID is an int formatted into the SQL, so no quoting is needed. Example: 12
        /// gives "Where CompanyID = 12".
        /// </summary>
        public static List<TCertificateData> GetList(int companyID)
        {
            return GetList(Sql.Format("select * from {0} Where CompanyID = {1} {!dad}", DatabaseTableName, companyID));

        }

        #region  Remote clients

        /// <summary>
        /// Looks up a certificate by its sync GUID and returns null when no row matches.
        /// </summary>
        public static TCertificateData GetFromSyncGuid(string syncGUID)
        {

            // A null GUID becomes "" and each single quote is doubled, which keeps the value
            // inside its SQL string literal. Example: ab'c becomes ab''c.
            List<TCertificateData> list = GetList(Sql.Format("select * from {0} where SyncGuid ='{1}'", DatabaseTableName, (syncGUID ?? "").Replace("'", "''")));
            if (list.Count > 0)
            {
                // If several rows share the GUID, the one returned is the first after the
                // Description sort in GetList.
                return list[0];
            }
            else
            {
                return null;
            }
        }

        #endregion

        /// <summary>
        /// Copies a certificate as a normal certificate rather than a template, with empty template
        /// name and category.
        /// </summary>
        public static TCertificateData CreateCopyOfCertificateAndSave(TCertificateData orignalCert, bool save = true)
        {
            return CreateCopyOfCertificateAndSave(orignalCert, false, "", "", save);
        }
        /// <summary>
        /// Makes a row copy with CopyRow, loads it, and resets identity, sync and status fields so
        /// the copy starts as a new, incomplete, live certificate. Example: an archived, void,
        /// complete source with version 7 gives a copy that is not archived, not void, not
        /// complete, at version 1, with fresh GUIDs.
        /// </summary>
        public static TCertificateData CreateCopyOfCertificateAndSave(TCertificateData orignalCert, bool IsTemplate, string templateName, string TemplateCategory, bool save)
        {
            // The value CopyRow returns is passed to the ID constructor and read with AnyButDraft.
            TCertificateData newCert = new TCertificateData(orignalCert.CopyRow(), TBase.eReadOptions.AnyButDraft);
           
          

            // Locking is off and archived or deleted rows may be updated, so the copy can be
            // written even though it came from an archived source.
            newCert.UseLockingForThisObject = false;
            newCert.CanUpdateArchivedOrDeleted = true;
            newCert.VersionNumber = 1;
            // New SyncGUID and SyncVersionGUID values stop the copy from matching the source in
            // GetFromSyncGuid or in sync comparisons.
            newCert.SyncGUID = Guid.NewGuid().ToString();
            newCert.SyncVersionGUID = Guid.NewGuid().ToString();
            // DateTime.Now is read twice here, so DateAdded and DateModified can differ by a few
            // ticks.
            newCert.DateAdded = DateTime.Now;
            newCert.DateModified = DateTime.Now;
            newCert.Complete = false;
            // Server number, server ID and data hash are cleared, so the copy carries nothing from
            // the source's server identity.
            newCert.ServerCertificateID = 0;
            newCert.ServerCertificateNumber = 0;
            newCert.CertificateDataHash = "";
            newCert.IsTemplate = IsTemplate;
            newCert.Void = false;
            newCert.TemplateName = templateName;
            newCert.TemplateCategory = TemplateCategory;
            newCert.Archived = false;

            // With save false the reset values stay in memory only, until the caller calls Update.
            if (save)
            {
                newCert.Update();
            }
            
            return newCert;
        }
        #endregion

        #region " Private methods "

        /// <summary>
        /// Shared loader for the public list methods. Rows are streamed from the reader handed back
        /// by TSuperBase.GetListStart, and GetListEnd always runs in finally.
        /// </summary>
        private static List<TCertificateData> GetList(string sqlText)
        {
            // This first instance is replaced on every row, so only the per-row instances are
            // returned.
            TCertificateData dataItem = new TCertificateData();

            List<TCertificateData> returnList = new List<TCertificateData>();


            // A fresh container exists before the try, so finally has something to pass to
            // GetListEnd even if GetListStart throws.
            TSuperBase.DbContainer dbContainer = new TSuperBase.DbContainer();
            // The cap is -1, so the check in the loop never breaks early and every row is read.
            int lMaxCount = -1;
            try
            {
                TSuperBase.BeginGetListHandler BeginGetListCallBack = null;
                dbContainer = TSuperBase.GetListStart(sqlText, BeginGetListCallBack);
                // A null reader yields an empty list, and finally still runs GetListEnd.
                if ((dbContainer.dataReader == null))
                    return returnList;


                int lCount = 0;

                while (dbContainer.dataReader.Read())
                {
                    lCount = (lCount + 1);
                    dataItem = new TCertificateData();
                    // Each row fills a new object through LoadData, which lands in
                    // LoadDataSpecific below for the certificate columns.
                    dataItem.LoadData(dbContainer.dataReader);
                    returnList.Add(dataItem);
                    if (lMaxCount >= 0 && lCount >= lMaxCount)
                        break;
                }

                // The sort uses string.CompareTo, which is culture-sensitive. It is done in memory
                // after every row is read, so it ignores any ORDER BY in the SQL.
                returnList.Sort(
                    delegate (TCertificateData a, TCertificateData b)
                    {
                        return a.Description.CompareTo(b.Description);
                    }
                );
            }

            finally
            {
                TSuperBase.GetListEnd(dbContainer);
            }
            return returnList;

        }



        #endregion

        #region "  internals  "
        /// <summary>
        /// Resolved once, when the type is first used, from TConst.ObjectMetadata. The field is
        /// public static and not readonly, so any code can reassign it for the whole process.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TCertificateData)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TCertificateData)].FriendlyName;


        #endregion

        #region "  Main Methods  "

        /// <summary>
        /// Process-wide switch for the queued-contact-sync guard in UpdateSpecific; setting it
        /// false lets every save skip that check.
        /// </summary>
        public static bool RunCotactSyncCheeckBeforeSaving = true;
       

        /// <summary>
        /// Delete for this type archives the row instead of removing it.
        /// </summary>
        protected override TBase.eDeleteMethod DeleteMethod()
        {
           return TBase.eDeleteMethod.Archive;
            
        }

        public override void Delete()
        {
            base.Delete();
        }

        /// <summary>
        /// Always returns the fixed word "Certificate", never any field of the instance.
        /// </summary>
        public override string ToString()
        {
            return "Certificate";
        }

        /// <summary>
        /// Writes this certificate's columns when something changed or a draft is saved, then
        /// refreshes contact syncs and saves the certificate number. The guard below can return
        /// before both the write and the number save.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // vNumber goes into DoUpdate by ref and is copied back into VersionNumber, so the
            // version the save produced is kept on the object.
            ArrayList fieldsToUpdate = new ArrayList();
            int vNumber = VersionNumber;

            // The non-short-circuit | evaluates both flags. Either one true is enough to write.
            if ((SomethingChanged | isDraft))
            {
                #region check contactsyncs
                // can only update cert if something changed
                // check for contact syncs, if we have any, then this cert needs to be QUEUED
                // CAN Save certificate if IsTemplate
                if (RunCotactSyncCheeckBeforeSaving && !TBase.IsDeviceMode() && SentToCloud != TContext.Current.DbConfig.CurrDb.MinDate() && !IsTemplate)
                {
                    // Counts contact-sync rows whose ForeignTable is this table and whose
                    // ForeignID is this certificate. The guard runs only outside device mode, for
                    // non-templates whose SentToCloud differs from the database minimum date.
                    int? totalContactSyncForThisCertficate = Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where ForeignTable='{1}' and ForeignID={2} {!dad}"
                        , TContactSync.DatabaseTableName,
                        DatabaseTableName,
                        this.ID));


                    // A null count, such as a failed read, skips the guard and lets the save go
                    // on.
                    if (totalContactSyncForThisCertficate.HasValue && totalContactSyncForThisCertficate.Value > 0)
                    {
                        // it is a contact sync so it should definitely be queued
                        int? numQueuedAndLiveContactSyncs =
                            Sql.ExecuteGetFirstValue(Sql.Format("select count(id) from {0} where SyncGuid ='{1}' and Queued={true} and Archived={false}",
                            DatabaseTableName, (SyncGUID ?? "").Replace("'", "''")));

                        if (numQueuedAndLiveContactSyncs.HasValue && numQueuedAndLiveContactSyncs == 0)
                        {
                            // It should be queued but it isn't don't save
                            try
                            {
                                // StackTrace(true) asks for file and line data. Where none is
                                // available, GetFileName gives null and the line number is 0.
                                StackTrace trace = new StackTrace(true);
                                StringBuilder sb = new StringBuilder();
                                foreach (var fram in trace.GetFrames())
                                {
                                    sb.AppendLine(string.Format("{0} in {1} line {2}", fram.GetMethod(), fram.GetFileName(), fram.GetFileLineNumber()));
                                }

                                // The warning carries the full call path, so the code that tried
                                // to save can be found from the remote audit alone.
                                TAudit.RemoteWrite(TConst.eRemoteAuditType.Warning, string.Format("Attempt to save a certificate that has contact syncs and is not queued \r\n\r\nstacktrace:\r\n\r\n{0}", sb.ToString()));
                            }
                            catch (Exception e)
                            {
                            }


                            // Returning here skips the column write, the contact-sync refresh, the
                            // reset of the previous address IDs and the certificate number save.
                            return;
                        }
                    }
                }
                #endregion

               
                // Each entry pairs a column name with its current value. A column left out of this
                // list is never written, even though LoadDataSpecific reads it.
                fieldsToUpdate.Add(new TBase.columnInfo("CertificateJson", CertificateJson));
                fieldsToUpdate.Add(new TBase.columnInfo("ShortCode", ShortCode));
                fieldsToUpdate.Add(new TBase.columnInfo("Description", Description));
                fieldsToUpdate.Add(new TBase.columnInfo("SchemaGUID", SchemaGUID));
                fieldsToUpdate.Add(new TBase.columnInfo("CompanyID", CompanyID));
                fieldsToUpdate.Add(new TBase.columnInfo("AddressID", AddressID));
                fieldsToUpdate.Add(new TBase.columnInfo("InstallationCompanyID", InstallationCompanyID));
                fieldsToUpdate.Add(new TBase.columnInfo("InstallationAddressID", InstallationAddressID));
                fieldsToUpdate.Add(new TBase.columnInfo("SchemaCreationVersion", SchemaCreationVersion));
                fieldsToUpdate.Add(new TBase.columnInfo("IsTemplate", IsTemplate));
                fieldsToUpdate.Add(new TBase.columnInfo("TemplateName", TemplateName));
                fieldsToUpdate.Add(new TBase.columnInfo("TemplateCategory", TemplateCategory));
                fieldsToUpdate.Add(new TBase.columnInfo("BaseColourHex", BaseColourHex));
                fieldsToUpdate.Add(new TBase.columnInfo("CompleteDate", CompleteDate));
                fieldsToUpdate.Add(new TBase.columnInfo("Complete", Complete));
                fieldsToUpdate.Add(new TBase.columnInfo("Void", Void));
                fieldsToUpdate.Add(new TBase.columnInfo("Verified", Verified));
                fieldsToUpdate.Add(new TBase.columnInfo("CertificateDate", CertificateDate));
                fieldsToUpdate.Add(new TBase.columnInfo("DateLastUploaded", DateLastUploaded));
                // The backing field is stored, not the display string the CertNo getter builds.
                fieldsToUpdate.Add(new TBase.columnInfo("CertNo", _CertNo));
                fieldsToUpdate.Add(new TBase.columnInfo("LogCount", LogCount));
                fieldsToUpdate.Add(new TBase.columnInfo("InternalRef", InternalRef));
                fieldsToUpdate.Add(new TBase.columnInfo("Exported", Exported));
                fieldsToUpdate.Add(new TBase.columnInfo("ProcessedVersion", ProcessedVersion));
                fieldsToUpdate.Add(new TBase.columnInfo("ContractorReference", ContractorReference));
                fieldsToUpdate.Add(new TBase.columnInfo("ServerCertificateNumber", this.ServerCertificateNumber));
                fieldsToUpdate.Add(new TBase.columnInfo("ServerCertificateID", ServerCertificateID));
                fieldsToUpdate.Add(new TBase.columnInfo("CertificateDataHash", CertificateDataHash));
                fieldsToUpdate.Add(new TBase.columnInfo("JobNumber", JobNumber));
                fieldsToUpdate.Add(new TBase.columnInfo("WorkCompleteDate", WorkCompleteDate));




                // DoUpdate returns the row ID, which is stored back so a new certificate holds its
                // database ID before the contact-sync steps use it.
                ID = DoUpdate(fieldsToUpdate, ref vNumber, isDraft);

                VersionNumber = vNumber;

                #region contact syncs save

                // The SyncV5 setting forces the newer path. Otherwise the product flavour decides
                // whether the Garrora4 or the Certificates SyncV4 setting applies.
                bool syncV5 = false;
                // Example: SyncV5 false, Garrora flavour, Garrora4.SyncV4 true gives the newer
                // path. The same settings under another flavour would use Certificates.SyncV4
                // instead.
                if(Settings.Skynet.Garrora4.SyncV5 == true)
                {
                    syncV5 = true;
                }
                else
                {
                    if (TContext.Current.ApplicationFlavour.Major == Core.eMajorFlavour.GARRORA)
                    {
                        syncV5 = Settings.Skynet.Garrora4.SyncV4;
                    }
                    else
                    {
                        syncV5 = Settings.Skynet.Certificates.SyncV4;
                    }
                }

                if (!syncV5)
                {
                    // Older path: every contact sync, deleted ones included, is marked changed and
                    // saved again. This list comes from the cache, so it may be the one loaded
                    // before this save.
                    foreach (var syncEntry in ContactSyncsIncludingDeleted)
                    {
                        syncEntry.SetSomethingChanged();
                        syncEntry.Update();
                    }
                }
                else
                {
                    // Newer path: runs only if a contact sync exists for this row's base ID and
                    // table name.
                    bool doContactSync = TContactSync.Exists(_ID, 0, _databaseTableName);
                    if (doContactSync)
                    {
                        // Stored last-sync data for the updated contact syncs is cleared before
                        // the address steps below create or update syncs.
                        ContactSyncHelpers.ClearLastSyncDataForUpdatedContactSyncs();

                        if (syncV5)
                        {
                            #region call address repository to get list Installation Address of syncs (address is main contact) 

                            // The main-contact address is used only when it is set and its row is
                            // not deleted or archived. A removed address is skipped without error.
                            if (AddressID > 0 && !RecordIsDeletedAchived(TAddress.DatabaseTableName, AddressID) )
                            {
                                TAddress mainContactAddress = new TAddress(AddressID, TBase.eReadOptions.Active);

                                // doing this will update the existing installation address using colour stuff and create a new one if needed
                                if (mainContactAddress != null)
                                {
                                    // The address creates or updates contact syncs for this
                                    // certificate. It is given the cached sync list so it can
                                    // match against existing entries.
                                    mainContactAddress.CreateContactSyncFromParent(this, ContactSyncsIncludingDeleted);
                                }

                                // If AddressID has changed in this save, we will have a previousAddressID > 0
                                // Need to check previous AddressID for orphans and convert to live.
                                if (previousAddressID > 0)
                                {
                                    // A non-zero previousAddressID means the AddressID setter ran
                                    // since the last save, so syncs left on the old address are
                                    // checked and converted to live.
                                    ContactSyncHelpers.CheckAddressAndConvertToLive(this.GetType(), ID, previousAddressID);    
                                }
                            }

                            #endregion


                            #region call address repository to get list Installation Address of syncs (InstallationAddressID may or may not be set and may be the same as address) 
                            // Same steps for the installation address, which may equal the main
                            // address. In that case both blocks run against one address.
                            if (InstallationAddressID > 0 && !RecordIsDeletedAchived(TAddress.DatabaseTableName, InstallationAddressID))
                            {
                                TAddress installationAddress = new TAddress(InstallationAddressID, TBase.eReadOptions.Active);

                                // doing this will update the existing installation address using colour stuff and create a new one if needed
                                if (installationAddress != null)
                                {
                                    installationAddress.CreateContactSyncFromParent(this, ContactSyncsIncludingDeleted);
                                }

                                // If InstallationAddressID has changed in this save, we will have a previousInstallationAddressID > 0
                                // Need to check previous InstallationAddressID for orphans and convert to live.
                                if (previousInstallationAddressID > 0)
                                {
                                    ContactSyncHelpers.CheckAddressAndConvertToLive(this.GetType(), ID, previousInstallationAddressID);
                                }
                            }
                            #endregion
                        }
                    }
                }

                // Used to make sure syncs aren't converted to live when multiple updates happen (with existing code)
                previousAddressID = 0;
                // The reset happens only inside the changed branch. A save that returns early
                // keeps the previous IDs for the next attempt.
                previousInstallationAddressID = 0;
                #endregion

            }

            // Runs on every save that gets past the guard, changed or not. Reading
            // CertificateNumber here may itself load the number from the database.
            SaveItem<TCertificateNumber>(this.CertificateNumber);
        }


        /// <summary>
        /// Detaches the linked number and clears the cache flag, so the next CertificateNumber read
        /// reloads from the database.
        /// </summary>
        public void RemoveCertificateNumber(bool supportsCustomNumbers)
        {
            // Reading CertificateNumber can load the number first if it is not cached yet.
            if (CertificateNumber != null)
            {
                CertificateNumber.RemoveFromCert();
            }
            CertificateNumber_CACHED = false;
        }

        /// <summary>
        /// Copies each certificate column from the reader into its backing field. Setters are
        /// bypassed, so loading raises no change notifications and leaves previousAddressID alone.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                // AssignValue receives the current field value together with the column value.
                _CertificateJson = TBase.AssignValue(_CertificateJson, dr["CertificateJson"]);
                _ShortCode = TBase.AssignValue(_ShortCode, dr["ShortCode"]);
                _Description = TBase.AssignValue(_Description, dr["Description"]);
                _SchemaGUID = TBase.AssignValue(_SchemaGUID, dr["SchemaGUID"]);
                _CertNo = TBase.AssignValue(_CertNo, dr["CertNo"]);
                _CompanyID = TBase.AssignValue(_CompanyID, dr["CompanyID"]);
                _AddressID = TBase.AssignValue(_AddressID, dr["AddressID"]);
                _InstallationCompanyID = TBase.AssignValue(_InstallationCompanyID, dr["InstallationCompanyID"]);
                _InstallationAddressID = TBase.AssignValue(_InstallationAddressID, dr["InstallationAddressID"]);
                _SchemaCreationVersion = TBase.AssignValue(_SchemaCreationVersion, dr["SchemaCreationVersion"]);
                _IsTemplate = TBase.AssignValue(_IsTemplate, dr["IsTemplate"]);
                _TemplateName = TBase.AssignValue(_TemplateName, dr["TemplateName"]);
                _TemplateCategory = TBase.AssignValue(_TemplateCategory, dr["TemplateCategory"]);
                _BaseColourHex = TBase.AssignValue(_BaseColourHex, dr["BaseColourHex"]);
                _CompleteDate = TBase.AssignValue(_CompleteDate, dr["CompleteDate"]);
                _Complete = TBase.AssignValue(_Complete, dr["Complete"]);
                _Void = TBase.AssignValue(_Void, dr["Void"]);
                _Verified = TBase.AssignValue(_Verified, dr["Verified"]);
                _CertificateDate = TBase.AssignValue(_CertificateDate, dr["CertificateDate"]);
                _DateLastUploaded = TBase.AssignValue(_DateLastUploaded, dr["DateLastUploaded"]);
                _LogCount = TBase.AssignValue(_LogCount, dr["LogCount"]);
                _InternalRef = TBase.AssignValue(_InternalRef, dr["InternalRef"]);
                _Exported = TBase.AssignValue(_Exported, dr["Exported"]);        
                _ProcessedVersion = TBase.AssignValue(_ProcessedVersion, dr["ProcessedVersion"]);
                _ContractorReference = TBase.AssignValue(_ContractorReference, dr["ContractorReference"]);
                _ServerCertificateNumber = TBase.AssignValue(_ServerCertificateNumber, dr["ServerCertificateNumber"]);
                _ServerCertificateID = TBase.AssignValue(_ServerCertificateID, dr["ServerCertificateID"]);
                _CertificateDataHash = TBase.AssignValue(_CertificateDataHash, dr["CertificateDataHash"]);
                _JobNumber = TBase.AssignValue(_JobNumber, dr["JobNumber"]);
                _WorkCompleteDate = TBase.AssignValue(_WorkCompleteDate, dr["WorkCompleteDate"]);
            }
            catch (System.IndexOutOfRangeException ex)
            {

                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }

        }

        #endregion
        //+ =========================================================  public properties 

        #region properties specific to table

        private string _CertificateJson;
        /// <summary>
        /// Backing fields for the table's columns. Each is read in LoadDataSpecific, and all but
        /// _CertificateJson are written through UpdateSpecific's column list.
        /// </summary>
        private string _ShortCode;
        private string _Description;
        private string _SchemaGUID;
        private int _CompanyID;
        private int _AddressID;
        private int _InstallationCompanyID;
        private int _InstallationAddressID;
        private int _SchemaCreationVersion;
        private DateTime? _CertificateDate;
        private string _BaseColourHex;
        private bool _IsTemplate;
        private string _TemplateName;
        private string _TemplateCategory;
        private bool _Complete;
        private DateTime? _CompleteDate;
        private bool _Void;
        private bool _Verified;
        private int _LogCount;
        private bool _Exported;
        private int _ProcessedVersion;
        private string _ContractorReference;
        private string _InternalRef;
        private int _JobNumber;
        private DateTime? _DateLastUploaded;
        private DateTime? _WorkCompleteDate;
        private int _ServerCertificateNumber;
        private int _ServerCertificateID;
        private string _CertificateDataHash;

        /// <summary>
        /// Cache for the Company property, together with its public flag.
        /// </summary>
        TCompany _Company = null;
        public bool Company_CACHED;

        [global::System.Runtime.Serialization.DataMember()]
        [GarroraReportOptions(true, false, "Uploaded Job Number")]
        public int JobNumber
        {
            get
            {
                return _JobNumber;
            }
            set
            {
                // Every setter of this pattern passes through propertyChangeChecks and then
                // afterPropertyChanged. The reflected accessor name it passes is of the form
                // set_JobNumber, not the bare property name.
                if (propertyChangeChecks(this, _JobNumber, value, "JobNumber"))
                {
                    _JobNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [UserCanMap()]
        [GarroraReportOptions(true, false, "Work Complete Date")]
        public DateTime? WorkCompleteDate
        {
            get
            {
                return _WorkCompleteDate;
            }
            set
            {
                if (propertyChangeChecks(this, _WorkCompleteDate, value, "WorkCompleteDate"))
                {
                    _WorkCompleteDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Example: ShortCode "AB" and CertNo "42" give "AB/42". A null ShortCode gives "/42", and
        /// CertNo is built fresh by its getter on every read.
        /// </summary>
        [ObjectTree("Certificate Reference", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string CertificateReference
        {
            get
            {
                return string.Format("{0}/{1}", ShortCode, CertNo);
            }
        }


        /// <summary>
        /// Cache and flag for the installation address. A change to InstallationAddressID does not
        /// clear the flag, so the cached address stays until a caller resets it.
        /// </summary>
        TAddress _InstallationAddress = null;
        [GarroraCacheFlag]
        public bool InstalationAddress_CACHED;

        [ActionRecipient("Installation Address (Main Contact)")]
        [ObjectTree("Installation Adddress", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress InstallationAdddress
        {
            get
            {
                // An ID of 0 or less returns null without any read.
                if (!InstalationAddress_CACHED && _InstallationAddressID > 0)
                {
                    try
                    {
                        _InstallationAddress = new TAddress(_InstallationAddressID, TBase.eReadOptions.Active);
                        InstalationAddress_CACHED = true;
                    }
                    catch (RecordNotFoundException e)
                    {

                    }


                }
                return _InstallationAddress;
            }
        }

        /// <summary>
        /// Cache and flag for the main-contact address. It works like the installation address
        /// cache, including retries after a missing record.
        /// </summary>
        TAddress _Address = null;
        [GarroraCacheFlag]
        public bool Address_CACHED;

        [ActionRecipient("Address (Main Contact)")]
        [ObjectTree("Adddress", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress Address
        {
            get
            {
                if (!Address_CACHED && _AddressID > 0)
                {
                    try
                    {
                        _Address = new TAddress(_AddressID, TBase.eReadOptions.Active);
                        Address_CACHED = true;
                    }
                    catch (RecordNotFoundException e)
                    {

                    }


                }
                return _Address;
            }
        }

        /// <summary>
        /// Set by the AddressID and InstallationAddressID setters and read in UpdateSpecific to
        /// check the old address for orphaned syncs. Zero means no change is pending.
        /// </summary>
        private int previousAddressID = 0;
        private int previousInstallationAddressID = 0;

        public bool IsSendToAll { get; set; }

        // Para Mapping code.

        [global::System.Runtime.Serialization.DataMember()]
        [UserCanMap()]
        [ObjectTree("Certificate Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Certificate Date", "CertificateDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? CertificateDate
        {
            get
            {
                return _CertificateDate;
            }
            set
            {
                if (propertyChangeChecks(this, _CertificateDate, value, "CertificateDate"))
                {
                    _CertificateDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("Description")]
        [ObjectTree("Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description
        {
            get
            {
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("ShortCode")]
        [ObjectTree("Short Code", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Short Code", "ShortCode", DropDownSpec = "CERTIFICATE_SHORTCODE_SELECT_BUTTON", IsTriggerProperty = false)]
        public string ShortCode
        {
            get
            {
                return _ShortCode;
            }
            set
            {
                if (propertyChangeChecks(this, _ShortCode, value, "ShortCode"))
                {
                    _ShortCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("CertificateJson")]
        public string CertificateJson
        {
            get
            {
                return _CertificateJson;
            }
            set
            {
                if (propertyChangeChecks(this, _CertificateJson, value, "CertificateJson"))
                {
                    _CertificateJson = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("SchemaGUID")]
        public string SchemaGUID
        {
            get
            {
                return _SchemaGUID;
            }
            set
            {
                if (propertyChangeChecks(this, _SchemaGUID, value, "SchemaGUID"))
                {
                    _SchemaGUID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [UserCanMap()]
        [PCNProperty(typeof(int), "Company", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        public int CompanyID
        {
            get
            {
                return _CompanyID;
            }
            set
            {
                if (propertyChangeChecks(this, _CompanyID, value, "CompanyID"))
                {
                    _CompanyID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [UserCanMap()]
        public int AddressID
        {
            get
            {
                return _AddressID;
            }
            set
            {
                if (propertyChangeChecks(this, _AddressID, value, "AddressID"))
                {
                    // The old value is recorded before overwrite. Example: 5 to 7 to 9 before a
                    // save leaves previousAddressID at 7, so address 5 is never checked. A change
                    // from 0 records 0, so no check runs.
                    previousAddressID = _AddressID;
                    _AddressID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [UserCanMap()]
        [PCNProperty(typeof(int), "Installation Company", "InstallationCompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        public int InstallationCompanyID
        {
            get
            {
                return _InstallationCompanyID;
            }
            set
            {
                if (propertyChangeChecks(this, _InstallationCompanyID, value, "InstallationCompanyID"))
                {
                    _InstallationCompanyID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [UserCanMap()]
        public int InstallationAddressID
        {
            get
            {
                return _InstallationAddressID;
            }
            set
            {
                if (propertyChangeChecks(this, _InstallationAddressID, value, "InstallationAddressID"))
                {
                    // The same rule applies here: only the value just before the last change is
                    // kept.
                    previousInstallationAddressID = _InstallationAddressID;
                    _InstallationAddressID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        public int SchemaCreationVersion
        {
            get
            {
                return _SchemaCreationVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _SchemaCreationVersion, value, "SchemaCreationVersion"))
                {
                    _SchemaCreationVersion = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        public bool IsTemplate
        {
            get
            {
                return _IsTemplate;
            }
            set
            {
                if (propertyChangeChecks(this, _IsTemplate, value, "IsTemplate"))
                {
                    _IsTemplate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("TemplateName")]
        public string TemplateName
        {
            get
            {
                return _TemplateName;
            }
            set
            {
                if (propertyChangeChecks(this, _TemplateName, value, "TemplateName"))
                {
                    _TemplateName = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        public string TemplateCategory
        {
            get
            {
                return _TemplateCategory;
            }
            set
            {
                if (propertyChangeChecks(this, _TemplateCategory, value, "TemplateCategory"))
                {
                    _TemplateCategory = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("BaseColourHex")]
        public string BaseColourHex
        {
            get
            {
                return _BaseColourHex;
            }
            set
            {
                if (propertyChangeChecks(this, _BaseColourHex, value, "BaseColourHex"))
                {
                    _BaseColourHex = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("InternalRef")]
        [UserCanMap()]
        public string InternalRef
        {
            get
            {
                return _InternalRef;
            }
            set
            {
                if (propertyChangeChecks(this, _InternalRef, value, "InternalRef"))
                {
                    _InternalRef = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [DatabaseFieldName("ContractorReference")]
        [UserCanMap()]
        [ObjectTree("Contractor Reference", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string ContractorReference
        {
            get
            {
                return _ContractorReference;
            }
            set
            {
                if (propertyChangeChecks(this, _ContractorReference, value, "ContractorReference"))
                {
                    _ContractorReference = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Day-month-year text of CompleteDate, or "" when no date is set.
        /// </summary>
        public string CompleteDateString
        {
            get
            {
                return CompleteDate.HasValue ? CompleteDate.Value.ToString("dd-MM-yyyy") : string.Empty;
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [UserCanMap()]
        [ObjectTree("Complete Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        [PCNProperty(typeof(DateTime), "Complete Date", "CompleteDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateAndTime)]
        public DateTime? CompleteDate
        {
            get
            {
                return _CompleteDate;
            }
            set
            {
                if (propertyChangeChecks(this, _CompleteDate, value, "CompleteDate"))
                {
                    _CompleteDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [UserCanMap()]
        [global::System.Runtime.Serialization.DataMember()]
        [ObjectTree("Complete", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Complete", "Complete", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool Complete
        {
            get
            {
                return _Complete;
            }
            set
            {
                // Setting Complete true stamps CompleteDate with the current time only when no
                // date exists. Setting it false leaves the date in place.
                if (propertyChangeChecks(this, _Complete, value, "Complete"))
                {
                    _Complete = value;
                    if (_Complete && !_CompleteDate.HasValue)
                    {
                        // The backing field is written directly, so no separate change
                        // notification is raised for CompleteDate.
                        _CompleteDate = DateTime.Now;
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [PCNProperty(typeof(bool), "Void", "Void", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("Void", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Void
        {
            get
            {
                return _Void;
            }
            set
            {
                if (propertyChangeChecks(this, _Void, value, "Void"))
                {
                    _Void = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [global::System.Runtime.Serialization.DataMember()]
        [PCNProperty(typeof(bool), "Verified", "Verified", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("Verified", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Verified
        {
            get
            {
                return _Verified;
            }
            set
            {
                if (propertyChangeChecks(this, _Verified, value, "Verified"))
                {
                    _Verified = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        [global::System.Runtime.Serialization.DataMember()]
        public DateTime? DateLastUploaded
        {
            get
            {
                return _DateLastUploaded;
            }
            set
            {
                if (propertyChangeChecks(this, _DateLastUploaded, value, "DateLastUploaded"))
                {
                    _DateLastUploaded = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int LogCount
        {
            get { return _LogCount; }
            set
            {
                if (propertyChangeChecks(this, _LogCount, value, "LogCount"))
                {
                    _LogCount = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public bool Exported
        {
            get
            {
                return _Exported;
            }
            set
            {
                if (propertyChangeChecks(this, _Exported, value, "Exported"))
                {
                    _Exported = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ProcessedVersion
        {
            get
            {
                return _ProcessedVersion;
            }
            set
            {
                if (propertyChangeChecks(this, _ProcessedVersion, value, "ProcessedVersion"))
                {
                    _ProcessedVersion = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int ServerCertificateNumber
        {
            get
            {
                return _ServerCertificateNumber;
            }
            set
            {
                if (propertyChangeChecks(this, _ServerCertificateNumber, value, "ServerCertificateNumber"))
                {
                    _ServerCertificateNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public int ServerCertificateID
        {
            get
            {
                return _ServerCertificateID;
            }
            set
            {
                if (propertyChangeChecks(this, _ServerCertificateID, value, "ServerCertificateID"))
                {
                    _ServerCertificateID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        public string CertificateDataHash
        {
            get
            {
                return _CertificateDataHash;
            }
            set
            {
                if (propertyChangeChecks(this, _CertificateDataHash, value, "CertificateDataHash"))
                {
                    _CertificateDataHash = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Contact-sync list, loaded once and shared by Engineers, CertificateLocked and the sync
        /// steps in UpdateSpecific.
        /// </summary>
        List<TContactSync> _ContactSyncs;

        /// <summary>
        /// Public flag; clearing it makes the next read reload the list.
        /// </summary>
        [GarroraCacheFlag]
        public bool CONTACT_SYNC_CAHCED;

        public List<TContactSync> ContactSyncsIncludingDeleted
        {
            get
            {
                if (!CONTACT_SYNC_CAHCED)
                {
                    

                    // The third argument is false. The list includes deleted entries, as the
                    // property name says.
                    _ContactSyncs = TContactSync.GetList(ID, DatabaseTable, false);
                    CONTACT_SYNC_CAHCED = true;
                }
                return _ContactSyncs;
            }
        }


        /// <summary>
        /// Joins each non-empty contact display name with ", ". Example: "Ann", "" and "Bo" give
        /// "Ann, Bo". With no syncs the result is "".
        /// </summary>
        public String Engineers
        {
            get
            {
                String engineers = "";
                if (ContactSyncsIncludingDeleted != null && ContactSyncsIncludingDeleted.Count > 0)
                {
                    foreach (var sync in ContactSyncsIncludingDeleted)
                    {
                        if (!String.IsNullOrEmpty(sync.Contact.DisplayName))
                            engineers += sync.Contact.DisplayName + ", ";
                    }

                    // Each name appends ", ", so the last separator is removed from the end.
                    if (engineers.EndsWith(", "))
                        engineers = engineers.Remove(engineers.Length - 2);
                }
                return engineers;
            }
        }


        List<TCertificateChangeLog> _ChangeLogs;

        [GarroraCacheFlag]
        public bool ChangeLogs_CACHED;

        /// <summary>
        /// Change logs for this ID, loaded once. ChangeLogCount and ChangeLogDescription both read
        /// through this cache.
        /// </summary>
        public List<TCertificateChangeLog> ChangeLogs
        {
            get
            {
                if (!ChangeLogs_CACHED)
                {
                    _ChangeLogs = TCertificateChangeLog.GetList(ID);
                    ChangeLogs_CACHED = true;
                }
                return _ChangeLogs;
            }
        }

        public int ChangeLogCount
        {
            get
            {
                return ChangeLogs.Count;
            }
        }

        /// <summary>
        /// Example: three logs give "...modified 3 time(s) since it was completed". Zero gives "".
        /// </summary>
        public string ChangeLogDescription
        {
            get
            {
                string description = "";
                if (ChangeLogCount > 0)
                {
                    description = String.Format("This certificate has been modified {0} time(s) since it was completed", ChangeLogCount);
                }
                return description;
            }
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so the test is (syncs exist) || Void. Result: true
        /// only for a non-template that has contact syncs or is void. Every template, and every
        /// other case, gives false.
        /// </summary>
        public bool CertificateLocked
        {
            get
            {
                if (ContactSyncsIncludingDeleted != null && ContactSyncsIncludingDeleted.Count > 0 || Void)
                {
                    if (IsTemplate)
                    {
                        return false;
                    }
                    else
                    {
                        return true;
                    }
                }

                if (IsTemplate)
                {
                    return false;
                }
                else
                {
                    return false;
                }
            }
        }
        #endregion

        [ObjectTree("Company", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Company
        {
            get
            {
                // Loaded with eReadOptions.Archived and with no catch, unlike the address
                // properties. A CompanyID of 0 or less gives null and no read.
                if (!Company_CACHED && CompanyID > 0)
                {
                    _Company = new TCompany(_CompanyID,TBase.eReadOptions.Archived);
                    Company_CACHED = true;
                }
                return _Company;
            }
        }

        /// <summary>
        /// Empty string when there is no company, so callers never get null from this property.
        /// </summary>
        public string CompanyName
        {
            get {
                if(Company != null)
                {
                    return Company.DisplayName;
                }
                else
                {
                    return "";
                }
                
            }
        }

        /// <summary>
        /// Raw stored value, which CertNo returns in device mode.
        /// </summary>
        public string GetCertNo_DEVICE()
        {
            return _CertNo;
        }

        public bool HasCertificateNumber()
        {
            return HasCertificateNumberFunc != null && HasCertificateNumberFunc(this);
        }

        [DataMember()]
        [ObjectTree("CertNo", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string CertNo
        {
            // Order of sources: the static display hook first, then device mode, which returns the
            // stored field, then the standard client. The standard client shows the linked number,
            // "Invalid" when that number is not valid, or "-" when none exists.
            get
            {

                if (GetCertificateNumberForDisplayFunc != null)
                {
                    // for server
                    return GetCertificateNumberForDisplayFunc(this);
                }
                else if (TBase.IsDeviceMode())
                {
                    // for device
                    return GetCertNo_DEVICE();
                }
                else
                {
                    // for standard client
                    if (CertificateNumber != null)
                    {
                        return CertificateNumber.IsValid ? CertificateNumber.Number.ToString() : "Invalid";
                    }
                    else
                    {
                        return "-";
                    }
                }            
}
            // The setter writes only the backing field. It skips propertyChangeChecks and
            // afterPropertyChanged, so a new CertNo raises no notification.
            set
            {
                _CertNo = value;
            }
        }
  

        private bool _UpdatedFromMerge;

        TCertificateNumber _CertificateNumber;
        public bool CertificateNumber_CACHED;

        /// <summary>
        /// Number object loaded once by certificate ID. It may be null, which CertNo shows as "-".
        /// It is reloaded after RemoveCertificateNumber clears the flag.
        /// </summary>
        public TCertificateNumber CertificateNumber
        {
            get
            {
                if (!CertificateNumber_CACHED)
                {
                    _CertificateNumber = TCertificateNumber.GetCertificateNumber(ID);
                    CertificateNumber_CACHED = true;
                }

                return _CertificateNumber;
            }

        }


        /// <summary>
        /// Exposes the inverse of the base Queued flag as a calculated property for change
        /// notifications.
        /// </summary>
        [PCNCalculatedProperty(typeof(bool), GarroraReportOptions.eDisplayFormat.None, "Garrora Cert - New Certificate Created On Device (Merged)", "QueuedReverse", DropDownSpec = "FORCE_TRUE_BOOLEAN_FORCE")]
        public bool QueuedReverse
        {
            get
            {
                return !Queued;
            }
        }

        [PCNProperty(typeof(bool), "Garrora Cert - Updated (Merged Back)", "UpdatedFromMerge", DropDownSpec = "FORCE_TRUE_BOOLEAN_FORCE")]
        public bool UpdatedFromMerge
        {
            get
            {
                return this._UpdatedFromMerge;
            }
            set
            {
                // Unlike the other setters, this one notifies through afterPropertyChangedCMN with
                // the plain property name.
                if (propertyChangeChecks(this, this._UpdatedFromMerge, value, "UpdatedFromMerge"))
                {
                    this._UpdatedFromMerge = value;
                    this.afterPropertyChangedCMN("UpdatedFromMerge");
                }
            }
        }


        /// <summary>
        /// The int is cast straight to TPrintRecordType. An enum cast does not check the value, so
        /// a number outside the defined members is passed on as-is.
        /// </summary>
        public void UpdateMyPrintRecord(int printRecordType)
        {
            var _with5 = this;
            var _RecordType = (TPrintRecordType)printRecordType;
            _with5.UpdatePrintRecord(_RecordType);
        }
        #region "SyncMapping"
        /// <summary>
        /// Marker attribute with no members. It carries no data beyond its presence.
        /// </summary>
        public class UserCanMapAttribute : Attribute
        {
        }

        #endregion

        /// <summary>
        /// Merging states. Without explicit values they run from 0 for None to 4 for Open, so
        /// reordering them changes any stored numbers.
        /// </summary>
        public enum eMergingStatus
        {
            None,
            Working,
            Complete,
            Error,
            Open
        }
    }
}
