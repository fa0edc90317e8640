/*
 * Lazily builds, once per process, a static map from runtime data types to ObjectDescription
 * records, each giving the type's bracket-quoted database object name, a description, a boolean
 * flag and its object kind (table, view, stored procedure, trigger or unknown), plus for some
 * entries synchronization and trigger-creation settings or a list of bracket-quoted table names.
 * The first caller takes a lock, assigns an empty dictionary to the shared field, fills it with
 * one Add per type and sets the loaded flag in a finally block. A caller that finds the field
 * assigned but the flag still false polls it every 500 ms, up to ten times, and then throws. A
 * type added twice makes the build throw a developer exception. Once assigned, the same dictionary
 * instance is returned by every later call without locking.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing.Design;
using Core;
using Core.Exceptions;
using System.Text.RegularExpressions;

namespace Garrora
{
    public partial class TConst
    {
        /// <summary>
        /// Monitor for the one-time build in the ObjectMetadata getter. It is private, static and
        /// readonly, so no other code can lock on it and one instance guards every call. The whole
        /// build, including its finally block, runs while this lock is held, so a thread blocked on
        /// it resumes only after the map is filled or the build has thrown.
        /// </summary>
        private static readonly object _objectMetadataBuildLock = new object();

        /// <summary>
        /// A dictioany of runtime objects to closs description/metadata objects
        /// </summary>
        public static Dictionary<Type, ObjectDescription> ObjectMetadata
        {
            // The getter has three outcomes: build the map (first caller), return it at once
            // (field assigned and flag true), or poll the flag until the builder finishes. Nothing
            // in this getter sets the field back to null, so once assigned, even by a build that
            // threw, no later call runs the build again.
            get
            {
                // A null field is the only signal that the map has not been built yet. Only the
                // first thread to take the lock builds it; one that waited on the lock finds it
                // assigned, and one that finds it assigned but not yet filled waits below.
                if (_objectMetadata == null)
                lock (_objectMetadataBuildLock)
                {
                // Second test, made under the lock. Without it, two threads that both saw null at
                // the outer test would each run the build in turn, and the second would replace a
                // dictionary the first may already have handed out.
                if (_objectMetadata == null)
                {
                    // The flag is cleared before the field is assigned on the next line. A thread
                    // that sees the field non-null skips the lock and decides on this flag alone,
                    // so the flag has to read false before the empty dictionary becomes visible;
                    // with the two steps swapped, such a thread could return a dictionary that is
                    // still being filled.
                    objectMetadataLoaded = false;
                    // The empty dictionary is published here and filled in place below, so other
                    // threads can observe it before it holds any entries; that is why the loaded
                    // flag, not the field, marks completion. Keys compare by exact Type, so a
                    // derived class is a separate key and a lookup with it finds nothing unless
                    // that exact type was added.
                    _objectMetadata = new Dictionary<Type, ObjectDescription>();
                    // Everything in this try is a run of Dictionary.Add calls. Add throws
                    // ArgumentException when the key is already present, which the catch below
                    // turns into a developer exception; the finally runs whether the build
                    // completes or throws.
                    try
                    {
                        // The [UNKNOWN] entry is the only one with eDatabaseObjectType.Unknown; it
                        // disallows sync and sets trigger creation to Both. In every entry the
                        // square brackets belong to the stored name string itself; nothing here
                        // adds or strips them.
                        _objectMetadata.Add(typeof(Data.TTEMPLATE), new ObjectDescription("[UNKNOWN]", "", false, eDatabaseObjectType.Unknown, eSynchronization.Disallow, eSQLTriggerCreation.Both));
                        // Unlike the [UNKNOWN] entry, this one is a Table, allows sync with
                        // trigger creation Both, and has the non-empty description "empty".
                        _objectMetadata.Add(typeof(Data.TEmpty), new ObjectDescription("[EMPTY]", "empty", false, eDatabaseObjectType.Table, eSynchronization.Allow, eSQLTriggerCreation.Both)); // empty object for objects with no module 

                        // Stored procedure entries pass only four arguments, so they set neither a
                        // synchronization nor a trigger-creation value here, and their
                        // descriptions are empty strings.
                        _objectMetadata.Add(typeof(Data.SPSearchAllTables), new ObjectDescription("[SearchAllTables]", "", false, eDatabaseObjectType.StoredProcedure));
                        _objectMetadata.Add(typeof(Data.SPUpdateSkynetReads), new ObjectDescription("[SP_UpdateSkynetReads]", "", false, eDatabaseObjectType.StoredProcedure));
                        // Stored names need not follow the type names: SPIndexDefrag maps to
                        // [SP_C4_IndexDefrag], SPUpdateSkynetReads gains an SP_ prefix and
                        // SPSearchAllTables loses its SP. The database name is therefore read from
                        // this map, not derived from the type.
                        _objectMetadata.Add(typeof(Data.SPIndexDefrag), new ObjectDescription("[SP_C4_IndexDefrag]", "", false, eDatabaseObjectType.StoredProcedure));
                        // A name containing {0} is a composite format template rather than a
                        // finished name. For example, formatting this one with the argument Job,
                        // as string.Format does, gives [AuditSQLDeleteOn_Job]; the update trigger
                        // works the same way.
                        _objectMetadata.Add(typeof(Data.Triggers.TriggerAuditSQLDeletes), new ObjectDescription("[AuditSQLDeleteOn_{0}]", "", false, eDatabaseObjectType.Trigger));
                        _objectMetadata.Add(typeof(Data.Triggers.TriggerAuditSQLUpdates), new ObjectDescription("[AuditSQLUpdatesOn_{0}]", "", false, eDatabaseObjectType.Trigger));
                        // [AuditSQLDrops] has no placeholder, so it names a single object rather
                        // than one per formatted argument.
                        _objectMetadata.Add(typeof(Data.Triggers.TriggerAuditSQLDrops), new ObjectDescription("[AuditSQLDrops]", "", false, eDatabaseObjectType.Trigger));


                        // View entries take a fifth argument, a list of bracket-quoted names. Each
                        // name listed in this block matches the stored name of a table entry in
                        // this same map: [Job] is TJob's name, and [SLA], [Contract] and
                        // [ContractAddressLink] belong to TSLA, TContract and
                        // TContractAddressLink. Renaming one of those table names leaves these
                        // strings unmatched unless they change with it.
                        _objectMetadata.Add(typeof(Data.X.XVJobHasQueued), new ObjectDescription("[VJobHasQueued]", "VJobHasQueued", false, eDatabaseObjectType.View, new List<string>() { "[Job]" }));
                        // The stored view name [VSLAsByCompanyAddressGrouping] has an s that the
                        // type name XVSLAByCompanyAddressGrouping lacks; only the string here
                        // carries the database name.
                        _objectMetadata.Add(typeof(Data.X.XVSLAByCompanyAddressGrouping), new ObjectDescription("[VSLAsByCompanyAddressGrouping]", "VSLAsByCompanyAddressGrouping", false, eDatabaseObjectType.View, new List<string>() { "[SLA]", "[Contract]", "[ContractAddressLink]" }));
                        
                        // Linkers
                        _objectMetadata.Add(typeof(Data.X.XVInvoiceLinker), new ObjectDescription("[VInvoiceLinker]", "VInvoiceLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        // All nineteen linker entries follow one pattern: the view name in
                        // brackets, the same name without brackets as description, false, View,
                        // and a list holding only [Linker].
                        _objectMetadata.Add(typeof(Data.X.XVProjectLinker), new ObjectDescription("[VProjectLinker]", "VProjectLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVQuoteLinker), new ObjectDescription("[VQuoteLinker]", "VQuoteLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVPOLinker), new ObjectDescription("[VPOLinker]", "VPOLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVPILinker), new ObjectDescription("[VPILinker]", "VPILinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVPOItemLinker), new ObjectDescription("[VPOItemLinker]", "VPOItemLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVPIItemLinker), new ObjectDescription("[VPIItemLinker]", "VPIItemLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVJobLinker), new ObjectDescription("[VJobLinker]", "VJobLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVSOLinker), new ObjectDescription("[VSOLinker]", "VSOLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVSILinker), new ObjectDescription("[VSILinker]", "VSILinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVIncidentItemLinker), new ObjectDescription("[VIncidentItemLinker]", "VIncidentItemLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVPCItemLinker), new ObjectDescription("[VPCItemLinker]", "VPCItemLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVCreditLinker), new ObjectDescription("[VCreditLinker]", "VCreditLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVContractLinker), new ObjectDescription("[VContractLinker]", "VContractLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVPurchaseCreditLinker), new ObjectDescription("[VPurchaseCreditLinker]", "VPurchaseCreditLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVCompanyLinker), new ObjectDescription("[VCompanyLinker]", "VCompanyLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVContractVisitLinker), new ObjectDescription("[VContractVisitLinker]", "VContractVisitLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVJobItemLinker), new ObjectDescription("[VJobItemLinker]", "VJobItemLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        _objectMetadata.Add(typeof(Data.X.XVInvoiceItemLinker), new ObjectDescription("[VInvoiceItemLinker]", "VInvoiceItemLinker", false, eDatabaseObjectType.View, new List<string>() { "[Linker]" }));
                        // End linkers



                        _objectMetadata.Add(typeof(Data.TGoodsInward), new ObjectDescription("[GoodsInward]", "", false, eDatabaseObjectType.Table, eSynchronization.Allow, eSQLTriggerCreation.Both));
                                               
                        _objectMetadata.Add(typeof(Data.TAudit), new ObjectDescription("[Audit]", "Audit", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TAuditSQL), new ObjectDescription("[AuditSQL]", "AuditSQL", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TRemoteAudit), new ObjectDescription("[RemoteAudit]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TRemoteError), new ObjectDescription("[RemoteError]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TRemoteException), new ObjectDescription("[RemoteException]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TRemoteMetric), new ObjectDescription("[RemoteMetric]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TDebug), new ObjectDescription("[Debug]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TDataVersion), new ObjectDescription("[DataVersion]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.Both));
                        _objectMetadata.Add(typeof(Data.TSchemaVersion), new ObjectDescription("[SchemaVersion]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.Both));

                        // The third constructor argument is true only for a minority of entries:
                        // Company, Contact, Job, Address, Equipment, EquipmentActionListLink,
                        // Invoice, OutlookEntry, Reminder, Product, IncidentItem, Call, Quote,
                        // PurchaseOrder, PurchaseInvoice, PurchaseCredit, Project, SalesOrder,
                        // FGas, Credit, Contract, ServiceIncident and RefrigerationSystem. Every
                        // other entry passes false.
                        _objectMetadata.Add(typeof(Data.TCompany), new ObjectDescription("[Company]", "Company", true, eDatabaseObjectType.Table) { AllowNegativeIncrementPrimaryKey = true });
                        _objectMetadata.Add(typeof(Data.TContact), new ObjectDescription("[Contact]", "Contact", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TJob), new ObjectDescription("[Job]", "Job", true, eDatabaseObjectType.Table));
                        // Header and item tables differ in the third argument: TJob passes true
                        // while TJobItem passes false, and the same split holds for invoices,
                        // quotes, purchase orders, purchase invoices, purchase credits, sales
                        // orders and credits with their item tables.
                        _objectMetadata.Add(typeof(Data.TJobItem), new ObjectDescription("[JobItem]", "Job Item", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TJobAccess), new ObjectDescription("[JobAccess]", "Job Access/appointment information", false, eDatabaseObjectType.Table));
                        // TLock belongs to the group that passes eSynchronization.Disallow with
                        // eSQLTriggerCreation.None. The same pair is used by the audit and remote
                        // logging tables, the licence, the server backup, update package and bug
                        // tracker tables, SynchronizeData and the first four GalbeZo customer
                        // tables.
                        _objectMetadata.Add(typeof(Data.TLock), new ObjectDescription("[Lock]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        // AllowNegativeIncrementPrimaryKey is set by an object initializer, which
                        // runs after the constructor. Only seven entries set it: Company, Address,
                        // ContactItem, Document, SignatureInstance, Signature and CertificateData.
                        // All the others keep whatever value ObjectDescription gives it.
                        _objectMetadata.Add(typeof(Data.TAddress), new ObjectDescription("[Address]", "Address", true, eDatabaseObjectType.Table) { AllowNegativeIncrementPrimaryKey = true });
                        _objectMetadata.Add(typeof(Data.TEquipment), new ObjectDescription("[Equipment]", "Equipment", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TEquipmentActionListLink), new ObjectDescription("[EquipmentActionListLink]", "Equipment Action List Link", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TGroup), new ObjectDescription("[Group]", "Group", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TUser), new ObjectDescription("[User]", "User", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TUserPriv), new ObjectDescription("[UserPriv]", "User Privilege", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TGroupPriv), new ObjectDescription("[GroupPriv]", "Group Privilege", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TContactItem), new ObjectDescription("[ContactItem]", "Contact Item", false, eDatabaseObjectType.Table) { AllowNegativeIncrementPrimaryKey = true });
                        _objectMetadata.Add(typeof(Data.TUserAlias), new ObjectDescription("[UserAlias]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TEngineerPlanning), new ObjectDescription("[EngineerPlanning]", "Engineer Planning", false, eDatabaseObjectType.Table));
                        // GalbeZo-named types are stored under Garrora-prefixed names, here
                        // [GarroraJobsMessageStateHistory]. The key is the type and the name is
                        // only a string, so the two spellings exist side by side without conflict.
                        _objectMetadata.Add(typeof(Data.GalbeZoJobsMessageStateHistory), new ObjectDescription("[GarroraJobsMessageStateHistory]", "Garrora Jobs Message State History", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TInvoice), new ObjectDescription("[Invoice]", "Invoice", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TInvoiceItem), new ObjectDescription("[InvoiceItem]", "", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TCurrency), new ObjectDescription("[Currency]", "Currency", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TGlobalSetting), new ObjectDescription("[GlobalSetting]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TUserSetting), new ObjectDescription("[UserSetting]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TUserMachineSetting), new ObjectDescription("[UserMachineSetting]", "", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TClassification), new ObjectDescription("[Classification]", "Classification Type", false, eDatabaseObjectType.Table));
                        // Descriptions are free text and need not echo the table name:
                        // [Classification] is described as "Classification Type" and
                        // [ClassificationTable] as "Classification".
                        _objectMetadata.Add(typeof(Data.TClassificationTable), new ObjectDescription("[ClassificationTable]", "Classification", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TClassificationLink), new ObjectDescription("[ClassificationLink]", "Classification Link", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TContactLink), new ObjectDescription("[ContactLink]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TDiary), new ObjectDescription("[Diary]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TDiaryException), new ObjectDescription("[DiaryException]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TUserObjectInterestLink), new ObjectDescription("[UserObjectInterestLink]", "", false, eDatabaseObjectType.Table));
                        // OutlookEntry and Reminder allow sync with trigger creation Update. Only
                        // these two and the message queue use Update, and the message queue pairs
                        // it with Disallow.
                        _objectMetadata.Add(typeof(Data.TOutlookEntry), new ObjectDescription("[OutlookEntry]", "", true, eDatabaseObjectType.Table, eSynchronization.Allow, eSQLTriggerCreation.Update));
                        _objectMetadata.Add(typeof(Data.TReminder), new ObjectDescription("[Reminder]", "", true, eDatabaseObjectType.Table, eSynchronization.Allow, eSQLTriggerCreation.Update));
                        _objectMetadata.Add(typeof(Data.TReminderNotification), new ObjectDescription("[ReminderNotification]", "", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TLicence), new ObjectDescription("[Licence]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TMessageQueue), new ObjectDescription("[MessageQueue]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.Update));
                        _objectMetadata.Add(typeof(Data.TOutlookSynchroniser), new ObjectDescription("[OutlookSynchroniser]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TOutlookSynchroniserItem), new ObjectDescription("[OutlookSynchroniserItem]", "", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TDocument), new ObjectDescription("[Document]", "", false, eDatabaseObjectType.Table) { AllowNegativeIncrementPrimaryKey = true });
                        _objectMetadata.Add(typeof(Data.GalbeZoJobsDatabaseBackup), new ObjectDescription("[GarroraJobsDatabaseBackup]", "", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TProduct), new ObjectDescription("[Product]", "Product", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TProductCategory), new ObjectDescription("[ProductCategory]", "Product Category", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TProductLocation), new ObjectDescription("[ProductLocation]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TProductLocationLink), new ObjectDescription("[ProductLocationLink]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TVehicle), new ObjectDescription("[Vehicle]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TVehicleHistory), new ObjectDescription("[VehicleHistory]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TBatchLocationLink), new ObjectDescription("[BatchLocationLink]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TStockAllocation), new ObjectDescription("[StockAllocation]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TProductAllocation), new ObjectDescription("[ProductAllocation]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TProductSupplier), new ObjectDescription("[ProductSupplier]", "", false, eDatabaseObjectType.Table));

                        // [Linker] is the name every linker view above lists. Registering this
                        // table after those views does no harm, because the lists are plain
                        // strings and nothing in this build resolves them against the map.
                        _objectMetadata.Add(typeof(Data.TLinker), new ObjectDescription("[Linker]", "", false, eDatabaseObjectType.Table));
                        // The incident pair reverses the usual header/item split: [Incident]
                        // passes false and [IncidentItem] passes true.
                        _objectMetadata.Add(typeof(Data.TIncident), new ObjectDescription("[Incident]", "Incident Header", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TIncidentItem), new ObjectDescription("[IncidentItem]", "Incident Item", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCall), new ObjectDescription("[Call]", "Call", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TActionList), new ObjectDescription("[ActionList]", "Action List", false, eDatabaseObjectType.Table));
                        // Descriptions may repeat. [ActionList] and [ActionListTable] are both
                        // "Action List", and [SLA] and [ServiceLevelAgreement] are both "Service
                        // Level Agreements". Only a repeated type key makes Add throw.
                        _objectMetadata.Add(typeof(Data.TActionListTable), new ObjectDescription("[ActionListTable]", "Action List", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TActionListItem), new ObjectDescription("[ActionListItem]", "Action List Item", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TActionListItemLink), new ObjectDescription("[ActionListItemLink]", "Action List Item Link", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TNote), new ObjectDescription("[Note]", "Note", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTaxCode), new ObjectDescription("[TaxCode]", "", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TQuote), new ObjectDescription("[Quote]", "Quote", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TQuoteItem), new ObjectDescription("[QuoteItem]", "Quote Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TClientBackupJobItem), new ObjectDescription("[ClientBackupJobItem]", "", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TClientBackupJob), new ObjectDescription("[ClientBackupJob]", "", false, eDatabaseObjectType.Table));

                        // The server backup tables take the Disallow and None pair, while the
                        // client backup tables just above pass only four arguments and so set
                        // neither value here.
                        _objectMetadata.Add(typeof(Data.TServerBackupJobItem), new ObjectDescription("[ServerBackupJobItem]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TServerBackupJob), new ObjectDescription("[ServerBackupJob]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));

                        _objectMetadata.Add(typeof(Data.TUpdatePackage), new ObjectDescription("[UpdatePackage]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TUpdatePermission), new ObjectDescription("[UpdatePermission]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TUpdatePermissionGroup), new ObjectDescription("[UpdatePermissionGroup]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));

                        // The Garrora customer tables are excluded from sync and from trigger
                        // creation.
                        _objectMetadata.Add(typeof(Data.GalbeZoCustomer), new ObjectDescription("[GarroraCustomer]", "", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        // GalbeZoCustomer has an empty description, while the three entries after
                        // it use their bare table name as the description; all four share the
                        // Disallow and None settings that the comment above describes.
                        _objectMetadata.Add(typeof(Data.GalbeZoCustomerPriceList), new ObjectDescription("[GarroraCustomerPriceList]", "GarroraCustomerPriceList", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.GalbeZoCustomerTraining), new ObjectDescription("[GarroraCustomerTraining]", "GarroraCustomerTraining", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.GalbeZoProductLinker), new ObjectDescription("[GarroraProductLinker]", "GarroraProductLinker", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));

                        _objectMetadata.Add(typeof(Data.TPurchaseOrder), new ObjectDescription("[PurchaseOrder]", "Purchase Order", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPurchaseOrderItem), new ObjectDescription("[PurchaseOrderItem]", "Purchase Order Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TPurchaseInvoice), new ObjectDescription("[PurchaseInvoice]", "Purchase Invoice", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPurchaseInvoiceItem), new ObjectDescription("[PurchaseInvoiceItem]", "Purchase Invoice Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TPurchaseCredit), new ObjectDescription("[PurchaseCredit]", "Purchase Credit", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPurchaseCreditItem), new ObjectDescription("[PurchaseCreditItem]", "Purchase Credit Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TBatch), new ObjectDescription("[Batch]", "Batch", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TSearchExclusion), new ObjectDescription("[SearchExclusion]", "Search exclusions", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TPrintTemplate), new ObjectDescription("[PrintTemplate]", "Print Templates", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPrintTemplateCategory), new ObjectDescription("[PrintTemplateCategory]", "Print Template Category", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPrintCustomModule), new ObjectDescription("[PrintCustomModule]", "Custom Print Module", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPrintDocumentBuilder), new ObjectDescription("[PrintDocumentBuilder]", "Print Document Builder", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPrintDocumentBuilderItem), new ObjectDescription("[PrintDocumentBuilderItem]", "Print Document Builder Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TSignatureInstance), new ObjectDescription("[SignatureInstance]", "Signature Instance", false, eDatabaseObjectType.Table) { AllowNegativeIncrementPrimaryKey = true });
                        _objectMetadata.Add(typeof(Data.TSignature), new ObjectDescription("[Signature]", "Signature", false, eDatabaseObjectType.Table) { AllowNegativeIncrementPrimaryKey = true });

                        _objectMetadata.Add(typeof(Data.TDataConversionLookup), new ObjectDescription("[DataConversionLookup]", "Used for data conversion ONLY", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TStaffRecord), new ObjectDescription("[StaffRecord]", "Staff Records", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TStaffSalary), new ObjectDescription("[StaffSalary]", "Staff Salary", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TStaffVacation), new ObjectDescription("[StaffVacation]", "Staff Vacations", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TStaffAbsent), new ObjectDescription("[StaffAbsent]", "Staff Absenteeism", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TRate), new ObjectDescription("[Rate]", "Rate", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TRateLink), new ObjectDescription("[RateLink]", "Rate Link", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TProject), new ObjectDescription("[Project]", "Project", true, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TJobCostingItem), new ObjectDescription("[JobCostingItem]", "Job Costing Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TSalesOrder), new ObjectDescription("[SalesOrder]", "Sales Order", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSalesOrderItem), new ObjectDescription("[SalesOrderItem]", "Sales Order Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TTask), new ObjectDescription("[Task]", "Task List", false, eDatabaseObjectType.Table));

                        // recurring things
                        _objectMetadata.Add(typeof(Data.TRecurringItem), new ObjectDescription("[RecurringItem]", "Recurring Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TFGas), new ObjectDescription("[FGas]", "FGas", true, eDatabaseObjectType.Table));

                        // Finance
                        _objectMetadata.Add(typeof(Data.TFinancialLimit), new ObjectDescription("[FinancialLimit]", "FinancialLimit", false, eDatabaseObjectType.Table));

                        //---------------------FGas Equipment Info Info

                        _objectMetadata.Add(typeof(Data.TVehicleRecord), new ObjectDescription("[VehicleRecord]", "Vehicle Record", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCylinder), new ObjectDescription("[Cylinder]", "Cylinder", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCylinderHistory), new ObjectDescription("[CylinderHistory]", "CylinderHistory", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTool), new ObjectDescription("[Tool]", "Tool", false, eDatabaseObjectType.Table));
                        
                        _objectMetadata.Add(typeof(Data.TToolRecord), new ObjectDescription("[ToolRecord]", "Tool Record", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TFGasCylinder), new ObjectDescription("[FGasCylinder]", "FGasCylinder", false, eDatabaseObjectType.Table));

                        // pricing
                        _objectMetadata.Add(typeof(Data.TProductPricesCustomer), new ObjectDescription("[ProductPricesCustomer]", "ProductPricesCustomer", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TProductPricesTrade), new ObjectDescription("[ProductPricesTrade]", "ProductPricesTrade", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TProductPricesTradeDescription), new ObjectDescription("[ProductPricesTradeDescription]", "ProductPricesTradeDescription", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TEquipmentLink), new ObjectDescription("[EquipmentLink]", "Equipment Link", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TMailMergeTableColumn), new ObjectDescription("[MailMergeTableColumn]", "MailMergeTableColumn", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TMailMergeTableStyle), new ObjectDescription("[MailMergeTableStyle]", "MailMergeTableStyle", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TPropertyChange), new ObjectDescription("[PropertyChange]", "Property Change", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPropertyChangeRestriction), new ObjectDescription("[PropertyChangeRestriction]", "PropertyChangeRestriction", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPropertyChangeRestrictionItem), new ObjectDescription("[PropertyChangeRestrictionItem]", "PropertyChangeRestrictionItem", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPropertyAction), new ObjectDescription("[PropertyAction]", "Property Action", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TActionRecipient), new ObjectDescription("[ActionRecipient]", "Action Recipient", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TCredit), new ObjectDescription("[Credit]", "Credit", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCreditItem), new ObjectDescription("[CreditItem]", "Credit Item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TKBItem), new ObjectDescription("[KBItem]", "Knowledge base item", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TUserObjectInterestLinkContainer), new ObjectDescription("[UserObjectInterestLinkContainer]", "UserObjectInterestLinkContainer", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TObjectColour), new ObjectDescription("[ObjectColour]", "Custom colouring of grids per user", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TPrintRecord), new ObjectDescription("[PrintRecord]", "Record of printed garrora objects", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TContract), new ObjectDescription("[Contract]", "Contract", true, eDatabaseObjectType.Table));
                        // TContractVisit is stored as [ContractItem] with the description
                        // "Contract Item". A search of this map by the text ContractVisit finds
                        // nothing, because the name comes only from this string.
                        _objectMetadata.Add(typeof(Data.TContractVisit), new ObjectDescription("[ContractItem]", "Contract Item", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSLA), new ObjectDescription("[SLA]", "Service Level Agreements", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TServiceLevelAgreement), new ObjectDescription("[ServiceLevelAgreement]", "Service Level Agreements", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TServiceLevelAgreementLinker), new ObjectDescription("[ServiceLevelAgreementLinker]", "Links a Service Level Agreement to an individual object", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TServiceLevelAgreementInstance), new ObjectDescription("[ServiceLevelAgreementInstance]", "Actual instance of an running SLA", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TCountry), new ObjectDescription("[Country]", "Country", false, eDatabaseObjectType.Table));


                        _objectMetadata.Add(typeof(Data.TCommunicationTemplate), new ObjectDescription("[CommunicationTemplate]", "Communication Template Storage( email/text message)", false, eDatabaseObjectType.Table));

                        //bug tracker
                        _objectMetadata.Add(typeof(Data.TBug), new ObjectDescription("[Bug]", "Bug list (for Bug tracker only)", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TBugProject), new ObjectDescription("[BugProject]", "Bug project list (for Bug tracker only)", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TBugProjectLookup), new ObjectDescription("[BugProjectLookup]", "Bug project lookup (for Bug tracker only)", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));

                        _objectMetadata.Add(typeof(Data.TReport), new ObjectDescription("[Report]", "Report Templates", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TUserLayout), new ObjectDescription("[UserLayout]", "User Layout", false, eDatabaseObjectType.Table));


                        _objectMetadata.Add(typeof(Data.TPaymentLink), new ObjectDescription("[PaymentLink]", "Links payments to invoice and invoice items", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPayment), new ObjectDescription("[Payment]", "Payments", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPaymentType), new ObjectDescription("[PaymentType]", "Payment Types", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TPaymentBank), new ObjectDescription("[PaymentBank]", "Bank Details", false, eDatabaseObjectType.Table));
                        
                        _objectMetadata.Add(typeof(Data.TProductComponent), new ObjectDescription("[ProductComponent]", "Product component link table", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TSynchronizeData), new ObjectDescription("[SynchronizeData]", "Synchronize Data", false, eDatabaseObjectType.Table, eSynchronization.Disallow, eSQLTriggerCreation.None));
                        _objectMetadata.Add(typeof(Data.TContractAddressLink), new ObjectDescription("[ContractAddressLink]", "Contract Address Link", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TServiceIncident), new ObjectDescription("[ServiceIncident]", "Service Incident", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TLinkerAddress), new ObjectDescription("[LinkerAddress]", "Address Group Linker", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TContractProduct), new ObjectDescription("[ContractProduct]", "Contract Product Link", false, eDatabaseObjectType.Table));
                        
                        _objectMetadata.Add(typeof(Data.TStockTake), new ObjectDescription("[StockTake]", "Stock Take", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TNonWorkTime), new ObjectDescription("[NonWorkTime]", "Non Work Time", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TNonWorkType), new ObjectDescription("[NonWorkType]", "Non Work Type", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TNonWorkTypeContactLink), new ObjectDescription("[NonWorkTypeContactLink]", "Non Work Type Contact Link", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TItemGroup), new ObjectDescription("[ItemGroup]", "Item Group", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TEngineerCompanyLink), new ObjectDescription("[EngineerCompanyLink]", "Engineer Company Link", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TNonStockGI), new ObjectDescription("[NonStockGI]", "Non Stock Goods Inwards", false, eDatabaseObjectType.Table));
                        // The ten Skynet tables pass only four arguments, so unlike the
                        // Disallow/None group they set no sync or trigger value here. Each stored
                        // name is its type name without the leading T.
                        _objectMetadata.Add(typeof(Data.TSkynetCode), new ObjectDescription("[SkynetCode]", "Skynet codes", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetData), new ObjectDescription("[SkynetData]", "Skynet data", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetAudit), new ObjectDescription("[SkynetAudit]", "Skynet audit", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetUse), new ObjectDescription("[SkynetUse]", "Skynet usage", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetDevice), new ObjectDescription("[SkynetDevice]", "Skynet device usage", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetMessage), new ObjectDescription("[SkynetMessage]", "Skynet messages", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetAccessDate), new ObjectDescription("[SkynetAccessDate]", "SkynetAccessDate", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetSyncHistory), new ObjectDescription("[SkynetSyncHistory]", "SkynetSyncHistory", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetAverageSyncTime), new ObjectDescription("[SkynetAverageSyncTime]", "SkynetAverageSyncTime", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSkynetDeviceToken), new ObjectDescription("[SkynetDeviceToken]", "Skynet Device Tokens", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TStandardDescription), new ObjectDescription("[StandardDescription]", "Standard descriptions for objects", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TFault), new ObjectDescription("[Fault]", "Faults", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TRepair), new ObjectDescription("[Repair]", "Repairs", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TProductPricesCustomerCategory), new ObjectDescription("[ProductPricesCustomerCategory]", "Customer Category Pricing", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TContactSync), new ObjectDescription("[ContactSync]", "Skynet sync info", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TGPSCaptureSession), new ObjectDescription("[GPSCaptureSession]", "GPS Capture", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TGPSCaptureItem), new ObjectDescription("[GPSCaptureItem]", "GPS Location", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TGPSPing), new ObjectDescription("[GPSPing]", "GPS Ping", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TMaintenancePrivilege), new ObjectDescription("[MaintenancePrivilege]", "Privileges for maintenance program", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TTableInfo), new ObjectDescription("[TableInfo]", "Table info", false, eDatabaseObjectType.Table));

                        // The type spelling differs from some stored names: TRefrigerentSystem
                        // becomes [RefrigerationSystem] and TRefrigerentAllocation becomes
                        // [RefrigerantAllocation], while TRefrigerentType keeps [RefrigerentType].
                        // Each name is exactly the string given here.
                        _objectMetadata.Add(typeof(Data.TRefrigerentSystem), new ObjectDescription("[RefrigerationSystem]", "FGas Refrigeration System", true, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TRefrigerentAllocation), new ObjectDescription("[RefrigerantAllocation]", "FGas Refrigeration Allocation", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TRefrigerentAllocationIncomming), new ObjectDescription("[RefrigerantAllocationIncomming]", "Temp FGas Refrigeration Allocation for Garrora Jobs", false, eDatabaseObjectType.Table));
                        // The description here is the TConst member PrivClassQualifications, not a
                        // literal. It is read when this Add runs during the first build, so it has
                        // to hold its intended value before the first call to ObjectMetadata.
                        _objectMetadata.Add(typeof(Data.TQualification), new ObjectDescription("[Qualification]", PrivClassQualifications, false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TQualificationLevel), new ObjectDescription("[QualificationLevel]", "Qualification Levels", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TQualificationItem), new ObjectDescription("[QualificationItem]", "Qualification for items (user/company)", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TQualificationRegulation), new ObjectDescription("[QualificationRegulation]", "Qualification Regulations", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TConsignmentNote), new ObjectDescription("[ConsignmentNote]", "Consignment Note for refrigerant returns", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TRefrigerentType), new ObjectDescription("[RefrigerentType]", "Refrigerant Types", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TWidget), new ObjectDescription("[Widget]", "Widgets for dashboard setup", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TRemoteLayout), new ObjectDescription("[RemoteLayout]", "layout for remote users", false, eDatabaseObjectType.Table));

                        // GalbeZoBug, stored as [GarroraBug], is separate from TBug's [Bug], with
                        // a different key and name. Unlike TBug it passes only four arguments, so
                        // it does not set the Disallow/None pair.
                        _objectMetadata.Add(typeof(Data.GalbeZoBug), new ObjectDescription("[GarroraBug]", "Garrora Bug Object", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TChksum), new ObjectDescription("[Chksum]", "Checksum Object", false, eDatabaseObjectType.Table));


                        _objectMetadata.Add(typeof(Data.TObjectPackage), new ObjectDescription("[ObjectPackage]", "ObjectPackage Object", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TSage50Project), new ObjectDescription("[Sage50Project]", "Sage50 Project", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TSage50ProjectCostCode), new ObjectDescription("[Sage50ProjectCostCode]", "Sage 50 Project Cost Code", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TVerifiedTemplate), new ObjectDescription("[VerifiedTemplate]", "Verfifed Certificate Schemas", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TVerifiedTemplateCategory), new ObjectDescription("[VerifiedTemplateCategory]", "Verfifed Certificate Categories", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCertificateData), new ObjectDescription("[CertificateData]", "Certificate Data", false, eDatabaseObjectType.Table) { AllowNegativeIncrementPrimaryKey = true });
                        _objectMetadata.Add(typeof(Data.TAuxiliaryData), new ObjectDescription("[AuxiliaryData]", "Auxiliary Data", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCertificateReminder), new ObjectDescription("[CertificateReminder]", "Certificate Reminder", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TNotificationItem), new ObjectDescription("[NotificationItem]", "Notification Item", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCertificateLookUp), new ObjectDescription("[CertificateLookUp]", "Certificate LookUp", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCertificateNumber), new ObjectDescription("[CertificateNumber]", "Certificate Numbers", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCertificateChangeLog), new ObjectDescription("[CertificateChangeLog]", "Certificate Changes", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TCertificateHistory), new ObjectDescription("[CertificateHistory]", "Certificate History", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TVerifiedTemplatePack), new ObjectDescription("[VerifiedTemplatePack]", "Verified Temaplte Pack", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TVerifiedTemplatePackLink), new ObjectDescription("[VerifiedTemplatePackLink]", "Verified Temaplte Pack Link", false, eDatabaseObjectType.Table));

                        // Unlike the first GalbeZo customer group, which disallows sync and
                        // trigger creation, the later GalbeZoCustomer entries (the certificate
                        // link, group and update ones and the print ones) pass four arguments and
                        // set neither value here.
                        _objectMetadata.Add(typeof(Data.GalbeZoCustomerCertificateLink), new ObjectDescription("[GarroraCustomerCertificateLink]", "Garrora Company to Certificate Schema Link", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.GalbeZoCustomerCertificateGroup), new ObjectDescription("[GarroraCustomerCertificateGroup]", "Garrora Company to Certificate Schema Link Group", false, eDatabaseObjectType.Table));

                        // Stored names can reorder the words of the type name:
                        // TCertificateSetupServer becomes [CertificateServerSetup] and
                        // THelpContextItem becomes [HelpItemContext].
                        _objectMetadata.Add(typeof(Data.TCertificateSetupServer), new ObjectDescription("[CertificateServerSetup]", "Shortlived server setup record", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.THelpContextItem), new ObjectDescription("[HelpItemContext]", "Software help links", false, eDatabaseObjectType.Table));


                        _objectMetadata.Add(typeof(Data.GalbeZoCustomerCertificateUpdate), new ObjectDescription("[GarroraCustomerCertificateUpdate]", "Software update records", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.GalbeZoCustomerPrintShareSession), new ObjectDescription("[GarroraCustomerPrintShareSession]", "Print Session storage", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.GalbeZoCustomerPrintTemplate), new ObjectDescription("[GarroraCustomerPrintTemplate]", "Print template storage", false, eDatabaseObjectType.Table));

                        // Only three entries explicitly pair eSynchronization.Allow with
                        // eSQLTriggerCreation.Both: [EMPTY], [GoodsInward] and this one.
                        _objectMetadata.Add(typeof(Data.TAuthenticationToken), new ObjectDescription("[AuthenticationToken]", "Authentication Token", false, eDatabaseObjectType.Table, eSynchronization.Allow, eSQLTriggerCreation.Both));
                        _objectMetadata.Add(typeof(Data.TImportMapping), new ObjectDescription("[ImportMapping]", "Import Mapping", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TImportMappingColumn), new ObjectDescription("[ImportMappingColumn]", "Import Mapping Column", false, eDatabaseObjectType.Table));

                        // The twelve ticket tables all take the four-argument form with a readable
                        // description. Adding another follows the same pattern and needs only a
                        // type key not already in the map.
                        _objectMetadata.Add(typeof(Data.TTicket), new ObjectDescription("[Ticket]", "Ticket", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketQueue), new ObjectDescription("[TicketQueue]", "Ticket Queue", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketUpdate), new ObjectDescription("[TicketUpdate]", "Ticket Update", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketProduct), new ObjectDescription("[TicketProduct]", "Ticket Product", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketComment), new ObjectDescription("[TicketComment]", "Ticket Comment", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketProductComponent), new ObjectDescription("[TicketProductComponent]", "Ticket Product Component", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketUpdateNotification), new ObjectDescription("[TicketUpdateNotification]", "Ticket Update Notification", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketKB), new ObjectDescription("[TicketKB]", "Ticket KB", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketJIRAIssue), new ObjectDescription("[TicketJIRAIssue]", "Ticket JIRA Issue Link", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketReminder), new ObjectDescription("[TicketReminder]", "Ticket Reminder", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketWatch), new ObjectDescription("[TicketWatch]", "Ticket Watch", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TTicketStatusTracker), new ObjectDescription("[TicketStatusTracker]", "Ticket Status Tracking", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TZendeskComment), new ObjectDescription("[ZendeskComment]", "Zendesk Comment", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TZendeskUser), new ObjectDescription("[ZendeskUser]", "Zendesk User", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TZendeskWebhookTracker), new ObjectDescription("[ZendeskWebhookTracker]", "Zendesk Webhook Tracker", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TStaffFurlough), new ObjectDescription("[StaffFurlough]", "Staff Furlough", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TStaffFurloughPeriod), new ObjectDescription("[StaffFurloughPeriod]", "Staff Furlough Period", false, eDatabaseObjectType.Table));

                        // TDataVersionHash is registered apart from TDataVersion. Unlike
                        // TDataVersion, which disallows sync but keeps trigger creation Both, it
                        // sets no sync or trigger value here.
                        _objectMetadata.Add(typeof(Data.TDataVersionHash), new ObjectDescription("[DataVersionHash]", "Hashes of DVs that have been run", false, eDatabaseObjectType.Table));


                        _objectMetadata.Add(typeof(Data.TMSGraphToken), new ObjectDescription("[MSGraphToken]", "MS Graph Token", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TMSGraphTokenCalendar), new ObjectDescription("[MSGraphTokenCalendar]", "MS Graph Token Calendar", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TSiteLogin), new ObjectDescription("[SiteLogin]", "Remote Site Login", false, eDatabaseObjectType.Table));
                        _objectMetadata.Add(typeof(Data.TMSGraphAlternativeFolder), new ObjectDescription("[MSGraphAlternativeFolder]", "MS Graph Alternative Folder", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TIndexGUIDHistory), new ObjectDescription("[IndexGUIDHistory]", "Index GUID History", false, eDatabaseObjectType.Table)); 

                        _objectMetadata.Add(typeof(Data.TMSTeamsConnections), new ObjectDescription("[MSTeamsConnections]", "MS Teams Connections", false, eDatabaseObjectType.Table));

                        _objectMetadata.Add(typeof(Data.TProductLocationQuantity), new ObjectDescription("[ProductLocationQuantity]", "Product Location Quantity", false, eDatabaseObjectType.Table));

                        // Last registration of the build. An entry added after it but still inside
                        // the try gets the same duplicate handling as the others. One placed after
                        // the finally would be added after the flag is set, so polling threads
                        // could return the map before it exists.
                        _objectMetadata.Add(typeof(Data.TMSGraphCalendarUpload), new ObjectDescription("[MSGraphCalendarUpload]", "MS Graph Calendar Upload", false, eDatabaseObjectType.Table));

                       
                    }
                    catch (ArgumentException e) // http://msdn.microsoft.com/en-us/library/k7z0zy8k.aspx - An element with the same key already exists in the System.Collections.Generic.Dictionary`2.
                    {
                        // The text goes to standard output before the exception is raised. Neither
                        // this message nor the new exception names the repeated type, and the
                        // caught exception is not passed on to it, so finding the duplicate means
                        // searching these Add calls for a typeof that occurs twice.
                        Console.WriteLine("**** An item with the same key has been added to ObjectMetadata.  You've probably added the same object into the dictionary more than once.  Fool. ***");
                        // For example, adding typeof(Data.TJob) a second time throws at that Add.
                        // This block runs, the finally sets the flag to true, the lock is released
                        // and the GarroraDeveloperException leaves the getter. Entries added
                        // before the duplicate stay in the dictionary the field holds.
                        throw new GarroraDeveloperException("An item with the same key has been added to ObjectMetadata.  You've probably added the same object into the dictionary more than once.  Fool.");
                    }
                    finally
                    {
                        // Runs whether the build completes or throws, so polling threads are
                        // released either way instead of waiting out all ten polls. After a failed
                        // build they return the same partly filled dictionary the field still
                        // holds.
                        objectMetadataLoaded = true;
                    }
                }
                }

                // Every caller reaches this test after the lock section. The builder and any
                // thread that waited on the lock see the flag true here. Only a thread that found
                // the field already assigned at the outer test while the build was running can see
                // it false and enter the wait.
                if (!objectMetadataLoaded)
                {
                    // Counts polls; together with the post-increment in the loop test it allows at
                    // most ten sleeps.
                    int z = 1;
                    // A do-while sleeps before its first test. With z starting at 1, the test z++
                    // < 10 passes for z = 1 through 9 and fails at 10, so the loop sleeps ten
                    // times unless the flag turns true first. Because && short-circuits, the flag
                    // is not read on the test that fails on the count.
                    do
                    {
                        // Thread.Sleep blocks the calling thread for 500 ms per poll, up to 5000
                        // ms over ten polls. A thread that runs a message loop handles no messages
                        // while it sleeps here.
                        System.Threading.Thread.Sleep(500);
                    } while (z++ < 10 && !objectMetadataLoaded);

                    // This last check catches a flag that turned true during the final sleep,
                    // which the short-circuited loop test did not read. A build that finishes
                    // within the tenth sleep therefore still returns the map instead of throwing.
                    if (!objectMetadataLoaded)
                    {
                        // ok - bomb out
                        throw new GarroraGeneralException("Objectmeta data loading problem.  Still not loaded after 5 seconds waiting");
                    }
                }

                // Returns the shared instance itself, so every caller works with the same
                // dictionary. Lookups need the exact runtime Type: the indexer throws
                // KeyNotFoundException for a type never registered, while TryGetValue returns
                // false.
                return _objectMetadata;
            }
        }
    }
}
