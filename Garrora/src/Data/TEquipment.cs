/*
 * TEquipment maps one Equipment table row to an object whose setters record changes through
 * propertyChangeChecks and afterPropertyChanged. Related records (site address, supplier,
 * classifications, documents, gas logs, jobs, SLA linker and others) are loaded on first read and
 * kept behind public _CACHED flags that callers can clear to force a reload. Static helpers run
 * SQL through Sql.Format and build objects with the private GetList, which sorts by Description. A
 * save goes through UpdateSpecific in a fixed order: the warranty interest container first, then
 * the row itself, then child documents, links and classifications, then reminder recalculation and
 * contact sync clearing. Setters for the warranty date and the reminder settings raise
 * TriggerReminderCalc, and UpdateSpecific clears it once the reminders have been recalculated.
 */
using Garrora.SLA;
using Core.Exceptions;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Garrora.Interfaces;

namespace Garrora.Data
{
    // TABLE: EQUIPMENT

    [DataContract()]
    public class TEquipment : TBase, IHasNotes, IHasClassifications, Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.IHasReminderNotificationDescriptor, Garrora.Interfaces.IRemoteCustomerIsolation, IObjectWithSLA, Garrora.Interfaces.IBase, IHasDocuments, IIsSyncable, Garrora.Interfaces.IAmAListType, Garrora.Interfaces.IHasEquipmentActionListTemplateLinks, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2
    {
        /// <summary>The names of this table's columns, for SQL built from them.</summary>
        public static class TableColumns
        {
            /// <summary>
            /// Only these five columns have constants here. Every other column name appears as a
            /// string literal in LoadDataSpecific and UpdateSpecific, so renaming a column means
            /// changing those literals as well.
            /// </summary>
            public const string Description = "Description";
            public const string Make = "Make";
            public const string Model = "Model";
            public const string RefNo = "RefNo";
            public const string Serial = "Serial";
        }

        // fields

        private int _AddressID;

        /// <summary>
        /// Holds the supplier company's ID. Supplier resolves it on demand, and zero or less leaves
        /// no supplier.
        /// </summary>
        private int _SupplierCompanyID;

        /// <summary>
        /// Can hold null after a load or an assignment. The Description getter turns null into an
        /// empty string, but change checks compare against this raw value.
        /// </summary>
        private string _Description;

        private string _Make;

        private string _Model;

        private string _Serial;

        private string _RefNo;

        /// <summary>
        /// A null value means no install date is recorded. The separate UnknownInstallDate flag is
        /// stored independently and is not derived from this field.
        /// </summary>
        private DateTime? _InstallDate;

        private bool _Decommissioned;

        private DateTime? _DecommissionedDate;

        private DateTime? _WarrantyExpiry;

        private DateTime? _NextServiceDue;

        private bool _IsSystem;

        /// <summary>
        /// A stored figure written and read as a plain column. It is separate from
        /// ActualChargeRealTime, which is taken from the gas logs.
        /// </summary>
        private decimal _ActualCharge;

        private decimal _DesignCharge;

        /// <summary>
        /// Zero or less means no refrigerant type. RefrigerantClassification then stays null and
        /// skips the database read.
        /// </summary>
        private int _RefrigerantClassificationID;

        private decimal _RefrigerantCapacity;

        private string _PlantLocation;

        private string _CoolingLoadsServed;

        private string _FGasReferenceNo;

        /// <summary>
        /// Backs UnknownInstallDate. The field spelling differs from the property and from the
        /// UnknownInstallDate column it loads from.
        /// </summary>
        private bool _UnknowInstallDate;

        /// <summary>
        /// Despite its name, this backs AddressGrouping, which is the grouping key of the site
        /// address and not a key of the equipment itself.
        /// </summary>
        private int _EquipmentGrouping;

        private int _RefrigerentSystemID;

        /// <summary>
        /// The starting charge from which ProcessLogErties replays the gas logs, and the fallback
        /// for ActualChargeRealTime when there are no logs.
        /// </summary>
        private decimal _InitialSystemCharge;

        private int _CategoryClassificationID;

        /// <summary>
        /// Filled by TDocument.GetList with a false fourth argument. It is cached apart from the
        /// full document list, and UpdateSpecific saves both lists.
        /// </summary>
        private List<TDocument> _DocumentsNoDataIncludingDeleted;

        /// <summary>
        /// Each _CACHED flag pairs with one backing field. False means the next getter read loads
        /// from the database. True means the field is returned as it is, even when it is null.
        /// Setting a flag back to false forces a reload on the next read.
        /// </summary>
        [GarroraCacheFlag()]
        public bool Documents_No_Data_CACHED = false;

        private List<TDocument> _DocumentsIncludingDeleted;

        [GarroraCacheFlag()]
        public bool Documents_CACHED = false;

        [GarroraCacheFlag()]
        public bool CategoryClassification_CACHED = false;

        private TClassification _CategoryClassification;

        private TRefrigerentSystem _RefrigerantSystem;

        [GarroraCacheFlag()]
        public bool RefrigerantSystem_CACHED = false;

        private TAddress _Address;

        [GarroraCacheFlag()]
        public bool Address_CACHED = false;

        private TClassification _RefrigerantClassification;

        [GarroraCacheFlag()]
        public bool RefrigerantClassification_CACHED = false;

        /// <summary>
        /// Holds whatever the CompanyID setter last assigned. The CompanyID getter overwrites it
        /// whenever the site address carries a company ID.
        /// </summary>
        private int _CompanyID;

        /// <summary>
        /// Stays null until FGasLogs loads it, and it never loads while the item has no positive
        /// ID.
        /// </summary>
        private List<TFGas> _fGasLogs;

        [GarroraCacheFlag()]
        public bool FGasLogs_CACHED = false;

        /// <summary>
        /// Guards all three jobsheet fields together. Only GetJobSheetValues sets it, and only
        /// after it reads at least one row.
        /// </summary>
        [GarroraCacheFlag()]
        public bool JobsheetValues_CAHCED = false;

        /// <summary>
        /// The jobsheet fields start at zero, and they keep returning zero while the query yields
        /// no reader.
        /// </summary>
        private decimal _JobsheetCost = 0;
        private decimal _JobsheetTotal = 0;
        private int _JobsheetCount = 0;

        private TCompany _Supplier;

        [GarroraCacheFlag()]
        public bool Supplier_CACHED = false;

        private List<TContractVisit> _ContractVisits;

        [GarroraCacheFlag()]
        public bool ContractVisits_CACHED = false;

        private List<TJob> _Jobs;

        [GarroraCacheFlag()]
        public bool Jobs_CACHED = false;

        private List<TQuote> _Quotes;

        [GarroraCacheFlag()]
        public bool Quotes_CACHED = false;

        /// <summary>
        /// Stays null until ClassificationContainer is first read. UpdateSpecific saves
        /// classifications only when this field is non-null.
        /// </summary>
        private TClassificationContainer _ClassificationContainer;

        [GarroraCacheFlag()]
        public bool ClassificationContainer_CACHED = false;

        /// <summary>
        /// The cached template links, including those removed in memory. UpdateSpecific saves them
        /// through the property, which loads them first if needed.
        /// </summary>
        private List<TEquipmentActionListLink> _ActionListTemplateLinks_IncludingDeleted;

        [GarroraCacheFlag()]
        public bool ActionListTemplateLinks_CACHE = false;

        /// <summary>
        /// Loaded by TEquipmentActionListLink.GetLinks. UpdateSpecific does not save this list.
        /// </summary>
        private List<TEquipmentActionListLink> _ActionListLinks;

        [GarroraCacheFlag()]
        public bool ActionListLinks_CACHE = false;

        /// <summary>
        /// Set only by LoadSiteDescription when a list query preloads SiteDescription. Otherwise it
        /// stays null.
        /// </summary>
        private string _siteDescription;

        /// <summary>
        /// A public flag raised by the WarrantyExpiry setter, the three warranty reminder setters,
        /// and a changed warranty container. UpdateSpecific clears it before recalculating
        /// reminders.
        /// </summary>
        public bool TriggerReminderCalc;

        private bool _EnableWarrantyReminder;

        private int _WarrantyReminderDays;

        /// <summary>
        /// Only the time-of-day part of this value is used, by WarrantyReminderStartDateTime. Its
        /// date part is ignored there.
        /// </summary>
        private DateTime _WarrantyReminderTime;

        /// <summary>
        /// The ID of the saved warranty interest container, or zero when none has been saved.
        /// UpdateSpecific writes this field directly after saving the container.
        /// </summary>
        private int _WarrantyUserObjectInterestLindContainerID;

        private TUserObjectInterestLinkContainer _WarrantyUserObjectInterestLinkContainer;

        [GarroraCacheFlag()]
        public bool WarrantyUserObjectInterestLinkContainer_CACHED = false;


        /// <summary>
        /// Null until SLALinker is read or assigned. When TServiceLevelAgreementLinker.Get returns
        /// nothing, it stays null.
        /// </summary>
        private TServiceLevelAgreementLinker _SLALinker;

        [GarroraCacheFlag()]
        public bool SLALinker_CACHED = false;

        private TServiceLevelAgreement _ServiceLevelAggreement;

        [GarroraCacheFlag()]
        public bool ServiceLevelAgreement_CACHED = false;

        /// <summary>
        /// Supplies the base class with the static FriendlyName taken from TConst.ObjectMetadata
        /// for this type.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        /// <summary>
        /// Supplies the base class with the static DatabaseTableName. The list and lookup SQL in
        /// this class also uses that value.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get
            {
                return DatabaseTableName;
            }
        }

        public bool IsSendToAll { get; set; }

        // properties

        public List<TDocument> DocumentsNoData
        {
            // Reading this triggers the lazy load of DocumentsNoDataIncludingDeleted. FindAll
            // returns a new list, so adding to the result does not add to the cached list that
            // UpdateSpecific saves.
            get
            {
                // Both rows removed in memory and rows archived or deleted in the store are
                // excluded.
                return DocumentsNoDataIncludingDeleted.FindAll(o => !o.InMemoryDeleted && !o.ArchivedOrDeleted);
            }
        }

        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                // Unlike DocumentsIncludingDeleted, this passes false as the fourth argument to
                // TDocument.GetList. The result is cached in its own field.
                if (Documents_No_Data_CACHED)
                {
                    return _DocumentsNoDataIncludingDeleted;
                }
                _DocumentsNoDataIncludingDeleted = TDocument.GetList(this.ID, this._databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            // The setter does not set Documents_No_Data_CACHED. A list assigned before the first
            // read is therefore replaced by a database load on that read.
            set
            {
                _DocumentsNoDataIncludingDeleted = value;
            }
        }

        /// <summary>
        /// Only documents removed in memory are filtered out here. Archived or deleted rows stay
        /// in, unlike DocumentsNoData. FindAll returns a new list on each read.
        /// </summary>
        public List<TDocument> Documents
        {
            get
            {
                // The list can be null only if it was set to null, or if GetList returned null.
                if (DocumentsIncludingDeleted == null)
                {
                    return new List<TDocument>();
                }
                return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                // Passes the cache state, the ID and a label to Utils.DebugGetter before the
                // cached value is used.
                Utils.DebugGetter(Documents_CACHED, this._ID, "TEquipment.DocumentsIncludingDeleted");
                if (Documents_CACHED)
                {
                    return _DocumentsIncludingDeleted;
                }
                // Loads by _ID without the fourth argument, so this is the full document list. It
                // is cached in a field separate from the no-data list.
                _DocumentsIncludingDeleted = TDocument.GetList(this._ID, this._databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            // Like the no-data setter, this leaves Documents_CACHED untouched. An assignment made
            // before the first read is lost when that read loads from the database.
            set
            {
                _DocumentsIncludingDeleted = value;
            }
        }

        /// <summary>
        /// DisplayName supplies the folder name. Description "Pump", Make "A", no model or serial
        /// and ID 42 give "Equipment\Pump: A (42)\", which includes the colon from DisplayName.
        /// </summary>
        public string CloudStorageFolderPath
        {
            get
            {
                // The display name goes into the path unescaped. Characters that are not valid in
                // a path component end up in the folder name.
                return $"Equipment\\{DisplayName} ({ID})\\";
            }
        }

        #region Category

        /// <summary>
        /// The PCN attributes expose this ID for property-change notifications with the
        /// EQUIPMENT_CATEGORY_DROPDOWN spec. They show the TClassification Description in place of
        /// the raw number.
        /// </summary>
        [Garrora.Attributes.PCNProperty(typeof(int), "Category", nameof(CategoryClassificationID), DropDownSpec = "EQUIPMENT_CATEGORY_DROPDOWN")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TClassification), ValueLookUpPropertyName = "Description")]
        [DataMember() ]
        public int CategoryClassificationID
        {
            get
            {
                return _CategoryClassificationID;
            }
            set
            {
                // This is the pattern every tracked setter follows. The value is stored only when
                // propertyChangeChecks returns true. afterPropertyChanged then receives the
                // setter's method name, which is "set_CategoryClassificationID" here.
                if (this.propertyChangeChecks(this, _CategoryClassificationID, value, "CategoryClassificationID"))
                {
                    _CategoryClassificationID = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    // Clearing the flag makes the next CategoryClassification read reload from the
                    // new ID.
                    CategoryClassification_CACHED = false;
                }
            }
        }

        /// <summary>
        /// A read-only alias of the base _ID, so reports can show the key under the heading
        /// "Equipment ID".
        /// </summary>
        [GarroraReportOptions(true, false, "Equipment ID")]
        public int EquipmentID
        {
            get
            {
                return _ID;
            }
        }

        public decimal ActualChargeRealTime
        {
            get
            {
                // The decimal starts at zero, and one of the two branches below always overwrites
                // it.
                decimal Actualcharge = new decimal();
                // This takes entry 0's NewCharge. After ProcessLogErties that is the lowest log
                // ID, not the latest. With no logs it falls back to InitialSystemCharge. When the
                // item is unsaved, FGasLogs can be null and Count would throw.
                if (FGasLogs.Count > 0)
                {
                    Actualcharge = FGasLogs[0].NewCharge;

                }
                else
                {
                    Actualcharge = InitialSystemCharge;
                }
                return Actualcharge;
            }
        }

        /// <summary>
        /// Delegates to CategoryClassification, so the first read can query the database. It
        /// returns an empty string when no category resolves.
        /// </summary>
        [Garrora.Attributes.ObjectTree("Category", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Category")]
        public string Category
        {
            get
            {
                if (CategoryClassification != null)
                {
                    return CategoryClassification.Description;
                }
                else
                {
                    return "";
                }
            }
        }

        [CsvImportField("Category")]
        public TClassification CategoryClassification
        {
            get
            {
                // The load runs once per cache cycle. The Archived read option lets an archived
                // category still resolve. A missing record is swallowed and null is cached.
                if (!CategoryClassification_CACHED)
                {
                    _CategoryClassification = null;
                    try
                    {
                        if ((_CategoryClassificationID > 0))
                        {
                            _CategoryClassification = new TClassification(_CategoryClassificationID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    CategoryClassification_CACHED = true;
                }
                return _CategoryClassification;
            }
            // Assigning null clears the category ID. UpdateFromImport passes the imported record's
            // classification here, so an import with no category clears the category.
            set
            {
                _CategoryClassification = value;
                this.CategoryClassificationID = value?.ID ?? 0;
                // This is set after the ID assignment because that setter clears this flag
                // whenever the ID changes. Without this line, the next read would reload from the
                // database and drop the object just assigned.
                CategoryClassification_CACHED = true;
            }
        }
        #endregion

        /// <summary>
        /// The CSV column is "Unknown Install Date", and the change name passed on is
        /// "UnknownInstallDate", which matches the property rather than the field.
        /// </summary>
        [CsvImportField("Unknown Install Date")]
        [DataMember()]
        public bool UnknownInstallDate
        {
            get
            {
                return _UnknowInstallDate;
            }
            set
            {
                if (this.propertyChangeChecks(this, _UnknowInstallDate, value, "UnknownInstallDate"))
                {
                    _UnknowInstallDate = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #region RefrigerentSystem

        [DataMember()]
        public int RefrigerentSystemID
        {
            get
            {
                return _RefrigerentSystemID;
            }
            set
            {
                // Unlike the classification ID setters, this one does not clear
                // RefrigerantSystem_CACHED. RefrigerantSystem keeps returning the system loaded
                // before the change until the flag is cleared.
                if (this.propertyChangeChecks(this, _RefrigerentSystemID, value, "RefrigerentSystemID"))
                {
                    _RefrigerentSystemID = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TRefrigerentSystem RefrigerantSystem
        {
            get
            {
                // Reads with Active, whereas the classifications use Archived. A missing record is
                // swallowed, and a null result is cached just like a found one.
                if (!RefrigerantSystem_CACHED)
                {
                    _RefrigerantSystem = null;
                    if ((RefrigerentSystemID > 0))
                    {
                        try
                        {
                            _RefrigerantSystem = new TRefrigerentSystem(RefrigerentSystemID, eReadOptions.Active);
                        }
                        catch (RecordNotFoundException)
                        { }
                    }
                    RefrigerantSystem_CACHED = true;
                }
                return _RefrigerantSystem;
            }
        }
        #endregion  // RefrigerentSystem

        #region Address

        /// <summary>
        /// Walks Address and then Address.Company. An empty string stands in for either link being
        /// absent. After the first load, Address comes from its cache.
        /// </summary>
        [GarroraReportOptions(true, false, "Company")]
        public string CompanyName
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else if ((Address.Company == null))
                {
                    return "";
                }
                else
                {
                    return Address.Company.DisplayName;
                }
            }
        }

        /// <summary>
        /// Returns only the site's own description. AddressDescription below returns the
        /// description together with the one-line address.
        /// </summary>
        [CsvImportField("Site Description")]
        [GarroraReportOptions(true, false, "Site Description")]
        public string AddressSiteDescription
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.Description;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site")]
        public string AddressDescription
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.DescriptionAndAddressOneLine;
                }
            }
        }

        /// <summary>
        /// This getter and the site address getters after it share one pattern. They return an
        /// empty string when Address is null, and otherwise pass the matching TAddress member
        /// through unchanged.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Address Line 1")]
        public string AddressSiteLine1
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.Line1;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site Address Line 2")]
        public string AddressSiteLine2
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.Line2;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site Address Line 3")]
        public string AddressSiteLine3
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.Line3;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site Address Town")]
        public string AddressSiteTown
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.Town;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site Address Postcode")]
        public string AddressSitePostcode
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.Postcode;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site Address Country")]
        public string AddressSiteCountry
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    // Returns the address's CountryCode under the "Site Address Country" heading.
                    return Address.CountryCode;
                }
            }
        }

        [GarroraReportOptions(true, false, "Site Address County")]
        public string AddressSiteCounty
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.County;
                }
            }
        }

        /// <summary>
        /// The CSV column is "Site Reference" and the report heading is "Site Ref". Both read
        /// TAddress.Reference.
        /// </summary>
        [CsvImportField("Site Reference")]
        [GarroraReportOptions(true, false, "Site Ref")]
        public string AddressSiteRef
        {
            get
            {
                if ((Address == null))
                {
                    return "";
                }
                else
                {
                    return Address.Reference;
                }
            }
        }

        [Garrora.Attributes.ObjectTree("Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress Address
        {
            get
            {
                if (!Address_CACHED)
                {
                    _Address = null;
                    // The grouping is resolved to the current version's ID before the grouping is
                    // checked. An address can have several versions sharing one grouping, and only
                    // the most recent is wanted.
                    int AddressID = TBase.GetCurrentVersionIDFromGrouping(TAddress.DatabaseTableName, AddressGrouping);
                    // A grouping of zero or less means no site, and Address stays null. A grouping
                    // whose record is missing also leaves it null. In both cases the result is
                    // cached.
                    if ((this.AddressGrouping > 0))
                    {
                        try
                        {
                            _Address = new TAddress(AddressID, eReadOptions.MostRecent);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    Address_CACHED = true;
                }
                return _Address;
            }
        }
        /// <summary>
        /// The PCN attributes present the grouping through the COMPANY_ADDRESS_SELECT_BUTTON spec
        /// and show the address's DescriptionAndAddressOneLine instead of the number.
        /// </summary>
        [DataMember()]
        [Garrora.Attributes.PCNProperty(typeof(int), "Address", nameof(AddressGrouping), DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = nameof(TAddress.DescriptionAndAddressOneLine))]
        public int AddressGrouping
        {
            get
            {
                // AddressGrouping is stored in the field named _EquipmentGrouping and persisted to
                // the AddressGrouping column.
                return _EquipmentGrouping;
            }
            set
            {
                // The setter does not clear Address_CACHED. Address, and through it CompanyID and
                // the site getters, keep the previous site until that flag is cleared.
                if (this.propertyChangeChecks(this, _EquipmentGrouping, value, "AddressGrouping"))
                {
                    _EquipmentGrouping = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Additional Refrigerent Classification2
        /// <summary>
        /// Reads with Archived, the same as the category lookup. A missing record leaves null,
        /// which is cached.
        /// </summary>
        [GarroraReportOptions(true, false, "Refrigerant")]
        public TClassification RefrigerantClassification
        {
            get
            {
                if (!RefrigerantClassification_CACHED)
                {
                    _RefrigerantClassification = null;
                    try
                    {
                        if ((_RefrigerantClassificationID > 0))
                        {
                            _RefrigerantClassification = new TClassification(_RefrigerantClassificationID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    RefrigerantClassification_CACHED = true;
                }
                return _RefrigerantClassification;
            }
            set
            {
                // Assigning here does not change RefrigerantClassificationID. UpdateSpecific
                // writes that ID column, not this object, so the assignment affects reads only.
                _RefrigerantClassification = value;
                RefrigerantClassification_CACHED = true;
            }
        }

        public string DesignChargeKg
        {
            get
            {
                // decimal.ToString uses the current culture and keeps the stored scale, so 12.50
                // becomes "12.50 Kg".
                return DesignCharge.ToString() + " Kg";
            }
        }

        #endregion

        #region Company

        [GarroraMailMerge("CompanyID", "(Equipment) Company ID", false, false)]
        public int CompanyID
        {
            // Reading CompanyID can trigger the lazy Address load, which includes the version
            // lookup from the grouping.
            get
            {
                // When the address has a company, that company overwrites any value set through
                // the setter. The setter only sticks when there is no address or the address has
                // no company ID.
                if (Address != null)
                {
                    if (Address.CompanyID.HasValue)
                        _CompanyID = Address.CompanyID.Value;
                }

                return _CompanyID;
            }
            set
            {
                // The setter bypasses propertyChangeChecks. CompanyID is not among the columns
                // UpdateSpecific writes, so the value lives only in memory.
                _CompanyID = value;
            }
        }
        #endregion

        // original fields

        [DataMember()]
        [Obsolete()]
        public int AddressID
        {
            // Although marked Obsolete, this is still loaded from the AddressID column and written
            // back by UpdateSpecific. Address resolves from AddressGrouping, not from this value.
            get
            {
                return _AddressID;
            }
            set
            {
                if (this.propertyChangeChecks(this, _AddressID, value, "AddressID"))
                {
                    _AddressID = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember()]
        [Garrora.Attributes.PCNProperty(typeof(int), "Supplier", nameof(SupplierCompanyID), DropDownSpec = "SUPPLIER_SELECT_BUTTON")]
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = nameof(TCompany.DisplayName))]
        
        public int SupplierCompanyID
        {
            get
            {
                return _SupplierCompanyID;
            }
            set
            {
                // Changing the supplier ID does not clear Supplier_CACHED. Supplier and
                // SupplierName keep the earlier company until the flag is cleared.
                if (this.propertyChangeChecks(this, _SupplierCompanyID, value, "SupplierCompanyID"))
                {
                    _SupplierCompanyID = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #region Make and Model and Serial
        /// <summary>
        /// Combines the Make Model and Serial with a single space between them. But does not add space between the 2 where the preceeding one is blank
        /// </summary>
        [Garrora.Attributes.ObjectTree("Make, Model & Serial", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string MakeModelSerial
        {
            get
            {
                StringBuilder sb = new StringBuilder();
                // A part is appended only when it is non-empty, and a space is added only after
                // earlier text. Make "A", an empty Model and Serial "9" give "A 9".
                if (!string.IsNullOrEmpty(Make))
                {
                    sb.Append(Make);

                }
                if (!string.IsNullOrEmpty(Model))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }
                    sb.Append(Model);
                }

                if (!string.IsNullOrEmpty(Serial))
                {
                    if (sb.Length > 0)
                    {
                        sb.Append(" ");
                    }
                    sb.Append(Serial);
                }

                return sb.ToString();

            }
        }
        #endregion

        /// <summary>
        /// The attributes register Make under string names for the database, reports, mail merge,
        /// CSV import, remote field lists, the object tree and PCN. Renaming the property updates
        /// only the nameof reference. The literal strings stay as they are.
        /// </summary>
        [DatabaseFieldName("Make")]
        [GarroraReportOptions(true, true, "Make")]
        [GarroraMailMerge("Make", "(Equipment) Make")]
        [CsvImportField("Make")]
        [DataMember()]
        [Garrora.Remote.RemoteFieldListDefinition("Make")]
        [Garrora.Attributes.ObjectTree("Make", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(string), "Make", nameof(Make))]
        public string Make
        {
            get
            {
                return _Make;
            }
            set
            {
                if (this.propertyChangeChecks(this, _Make, value, "Make"))
                {
                    _Make = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Uses the same attribute set as Make, with "Model" as every string name.
        /// </summary>
        [GarroraReportOptions(true, true, "Model")]
        [DatabaseFieldName("Model")]
        [GarroraMailMerge("Model", "(Equipment) Model")]
        [CsvImportField("Model")]
        [DataMember()]
        [Garrora.Remote.RemoteFieldListDefinition("Model")]
        [Garrora.Attributes.ObjectTree("Model", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(string), "Model", nameof(Model))]
        public string Model
        {
            get
            {
                return _Model;
            }
            set
            {
                if (this.propertyChangeChecks(this, _Model, value, "Model"))
                {
                    _Model = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Serial")]
        [DatabaseFieldName("Serial")]
        [GarroraMailMerge("Serial", "(Equipment) Serial")]
        [CsvImportField("Serial")]
        [DataMember()]
        [Garrora.Remote.RemoteFieldListDefinition("Serial")]
        [Garrora.Attributes.ObjectTree("Serial", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(string), "Serial", nameof(Serial))]
        public string Serial
        {
            get
            {
                return _Serial;
            }
            set
            {
                if (this.propertyChangeChecks(this, _Serial, value, "Serial"))
                {
                    _Serial = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The database column is "RefNo", but CSV import and remote field lists call it
        /// "Reference". CompareOnProperties also matches on "Reference", using GetIDForReference.
        /// </summary>
        [GarroraReportOptions(true, true, "Ref No")]
        [DatabaseFieldName("RefNo")]
        [CsvImportField("Reference")]
        [DataMember()]
        [Garrora.Remote.RemoteFieldListDefinition("Reference")]
        [Garrora.Attributes.ObjectTree("RefNo", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(string), "RefNo", nameof(RefNo))]
        public string RefNo
        {
            get
            {
                return _RefNo;
            }
            set
            {
                if (this.propertyChangeChecks(this, _RefNo, value, "RefNo"))
                {
                    _RefNo = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The PCN type is given as DateTime although the property is nullable. The change name
        /// comes from nameof, so it follows renames.
        /// </summary>
        [GarroraReportOptions(true, false, "Install Date")]
        [CsvImportField("Install Date")]
        [DataMember()]
        [Garrora.Attributes.ObjectTree("Install Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(DateTime), "Install Date", nameof(InstallDate))]
        public DateTime? InstallDate
        {
            get
            {
                return _InstallDate;
            }
            set
            {
                if (this.propertyChangeChecks(this, _InstallDate, value, nameof(InstallDate)))
                {
                    _InstallDate = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Decommissioned and DecommissionedDate are independent. Setting one does not set or clear
        /// the other.
        /// </summary>
        [GarroraReportOptions(true, false)]
        [CsvImportField("Decommissioned")]
        [DataMember()]
        [Garrora.Remote.RemoteFieldListDefinition("Decommissioned")]
        [Garrora.Attributes.ObjectTree("Decommissioned", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(bool), "Decommissioned", nameof(Decommissioned), DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        public bool Decommissioned
        {
            get
            {
                return _Decommissioned;
            }
            set
            {
                if (this.propertyChangeChecks(this, _Decommissioned, value, "Decommissioned"))
                {
                    _Decommissioned = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// DateOnly display means reports drop the time part of the stored value.
        /// </summary>
        [GarroraReportOptions(true, false, "Decommissioned Date", displayFormat: GarroraReportOptions.eDisplayFormat.DateOnly)]
        [CsvImportField("Decommissioned Date")]
        [DataMember()]
        [Garrora.Remote.RemoteFieldListDefinition("Decommissioned Date")]
        [Garrora.Attributes.ObjectTree("Decommissioned Date", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(DateTime), "Decommissioned Date", nameof(DecommissionedDate))]
        public DateTime? DecommissionedDate
        {
            get
            {
                return _DecommissionedDate;
            }
            set
            {
                if (this.propertyChangeChecks(this, _DecommissionedDate, value, nameof(DecommissionedDate)))
                {
                    _DecommissionedDate = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The CSV column is "Warranty Date" and the report heading is "Warranty Expiry". Both map
        /// to this one value.
        /// </summary>
        [GarroraReportOptions(true, false, "Warranty Expiry", displayFormat: GarroraReportOptions.eDisplayFormat.DateOnly)]
        [CsvImportField("Warranty Date")]
        [DataMember()]
        [Garrora.Attributes.ObjectTree("Warranty Expiry", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(DateTime), "Warranty Expiry", nameof(WarrantyExpiry))]
        public DateTime? WarrantyExpiry
        {
            get
            {
                return _WarrantyExpiry;
            }
            set
            {
                if (this.propertyChangeChecks(this, _WarrantyExpiry, value, nameof(WarrantyExpiry)))
                {
                    _WarrantyExpiry = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    // Set only when the value actually changed. UpdateSpecific reads the flag
                    // after the row is saved, so warranty reminders are recalculated for the new
                    // expiry.
                    TriggerReminderCalc = true;
                }
            }
        }

        /// <summary>
        /// Unlike WarrantyExpiry, changing this date does not raise TriggerReminderCalc.
        /// </summary>
        [GarroraReportOptions(true, false, "Next Service Due", displayFormat: GarroraReportOptions.eDisplayFormat.DateOnly)]
        [CsvImportField("Next Service Due")]
        [Garrora.Attributes.ObjectTree("Next Service Due", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(DateTime), "Next Service Due", nameof(NextServiceDue))]
        [DataMember()]
        public DateTime? NextServiceDue
        {
            get
            {
                return _NextServiceDue;
            }
            set
            {
                if (this.propertyChangeChecks(this, _NextServiceDue, value, nameof(NextServiceDue)))
                {
                    _NextServiceDue = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember()]
        public bool IsSystem
        {
            get
            {
                return _IsSystem;
            }
            set
            {
                if (this.propertyChangeChecks(this, _IsSystem, value, "IsSystem"))
                {
                    _IsSystem = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A stored value, loaded and saved like any other column. Nothing in this class computes
        /// it from the gas logs.
        /// </summary>
        [GarroraReportOptions(true, false, "Actual Charge")]
        [DataMember()]
        public decimal ActualCharge
        {
            get
            {
                return _ActualCharge;
            }
            set
            {
                if (this.propertyChangeChecks(this, _ActualCharge, value, "ActualCharge"))
                {
                    _ActualCharge = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, false, "Design Charge")]
        [DataMember()]
        public decimal DesignCharge
        {
            get
            {
                return _DesignCharge;
            }
            set
            {
                if (this.propertyChangeChecks(this, _DesignCharge, value, "DesignCharge"))
                {
                    _DesignCharge = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing this does not rerun ProcessLogErties. Running charges already stamped on loaded
        /// logs keep the old starting point until FGasLogs_CACHED is cleared and the logs reload.
        /// </summary>
        [GarroraReportOptions(true, false, "Initial System Charge")]
        [DataMember()]
        public decimal InitialSystemCharge
        {
            get
            {
                return _InitialSystemCharge;
            }
            set
            {
                if (this.propertyChangeChecks(this, _InitialSystemCharge, value, nameof(InitialSystemCharge)))
                {
                    _InitialSystemCharge = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember()]
        public int RefrigerantClassificationID
        {
            get
            {
                return _RefrigerantClassificationID;
            }
            set
            {
                if (this.propertyChangeChecks(this, _RefrigerantClassificationID, value, "RefrigerantClassificationID"))
                {
                    _RefrigerantClassificationID = value;
                    // Clearing the flag makes the next RefrigerantClassification read reload from
                    // the new ID.
                    RefrigerantClassification_CACHED = false;
                    // The flag is cleared before afterPropertyChanged here, so a read of
                    // RefrigerantClassification made during that call would already reload.
                    // CategoryClassificationID clears its flag after the call instead.
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, false, "Refrigerant Capacity")]
        [DataMember()]
        public decimal RefrigerantCapacity
        {
            get
            {
                return _RefrigerantCapacity;
            }
            set
            {
                if (this.propertyChangeChecks(this, _RefrigerantCapacity, value, "RefrigerantCapacity"))
                {
                    _RefrigerantCapacity = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("PlantLocation")]
        [GarroraReportOptions(true, false, "Plant Location")]
        [CsvImportField("Plant Location")]
        [DataMember()]
        public string PlantLocation
        {
            get
            {
                return _PlantLocation;
            }
            set
            {
                if (this.propertyChangeChecks(this, _PlantLocation, value, "PlantLocation"))
                {
                    _PlantLocation = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This column has no CSV import attribute, so imports never fill it.
        /// </summary>
        [DatabaseFieldName("CoolingLoadsServed")]
        [GarroraReportOptions(true, false, "Cooling Loads Served")]
        [DataMember()]
        public string CoolingLoadsServed
        {
            get
            {
                return _CoolingLoadsServed;
            }
            set
            {
                if (this.propertyChangeChecks(this, _CoolingLoadsServed, value, "CoolingLoadsServed"))
                {
                    _CoolingLoadsServed = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("FGasReferenceNo")]
        [DataMember()]
        public string FGasReferenceNo
        {
            get
            {
                return _FGasReferenceNo;
            }
            set
            {
                if (this.propertyChangeChecks(this, _FGasReferenceNo, value, "FGasReferenceNo"))
                {
                    _FGasReferenceNo = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Serialised under the data member name "EquipmentDescription" rather than "Description",
        /// so contract consumers see that name.
        /// </summary>
        [DatabaseFieldName("Description")]
        [GarroraReportOptions(true, false, "Description")]
        [GarroraMailMerge("Description", "(Equipment) Description")]
        [CsvImportField("Description")]
        [DataMember(Name = "EquipmentDescription")]
        [Garrora.Remote.RemoteFieldListDefinition("Description")]
        [Garrora.Attributes.ObjectTree("Description", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event| Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Garrora.Attributes.PCNProperty(typeof(string), "Description", nameof(Description))]
        public string Description
        {
            get
            {
                // Because of this null guard, ToString, GetList's sort and SearchTitle never
                // receive null from this property.
                if (_Description == null)
                {
                    return "";
                }
                else
                {
                    return _Description;
                }
            }
            set
            {
                // The change check compares the raw field, which may be null, so assigning an
                // empty string over a null field may count as a change.
                if (this.propertyChangeChecks(this, _Description, value, "Description"))
                {
                    _Description = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public List<TFGas> FGasLogs
        {
            get
            {
                // An unsaved item (ID of zero or less) never loads, so the result stays null until
                // the item has an ID.
                if (!FGasLogs_CACHED & this.ID > 0)
                {
                    // Loads by this.ID and caches the result before the replay below runs.
                    _fGasLogs = TFGas.GetList(this.ID);
                    FGasLogs_CACHED = true;

                    // This runs after the cache flag is set, so the FGasLogs reads inside
                    // ProcessLogErties return the list just loaded instead of reloading it and
                    // recursing.
                    ProcessLogErties();
                }
                return _fGasLogs;
            }
        }

        /// <summary>
        /// Replays the gas log in ascending ID order from InitialSystemCharge and stamps each entry
        /// with the running charge. Each entry's charge is the previous one plus added, minus
        /// removed, minus leakage. Example: initial 10, then a log adding 2 and leaking 0.5 gives
        /// 11.5, and a next log removing 1 gives 10.5.
        /// </summary>
        private void ProcessLogErties()
        {
            // The starting charge is read once per replay. A log adding 3 and removing 1 from an
            // initial 10 stamps 12.
            decimal charge = this.InitialSystemCharge;
            // The sort sorts the cached list in place, so FGasLogs stays in ID order for every
            // later reader. The running total depends on that ordering.
            FGasLogs.Sort((a, b) => a.ID.CompareTo(b.ID));
            foreach (TFGas log in FGasLogs)
            {
                decimal NewRefrigerantCharge = charge;
                NewRefrigerantCharge += log.RefrigerantAdded;
                NewRefrigerantCharge -= log.RefrigerantRemoved;
                NewRefrigerantCharge -= log.LeakageAmount;
                // Only the in-memory LogEnteryCharge is set. This method does not save the logs.
                log.LogEnteryCharge = NewRefrigerantCharge;
                charge = NewRefrigerantCharge;
            }
        }

        /// <summary>
        /// The report heading is "Ref No (as number)", which lets references sort numerically.
        /// </summary>
        [GarroraReportOptions(true, false, "Ref No (as number)")]
        public int RefNoInterger
        {
            get
            {
                int retval = 0;
                // A RefNo that does not parse as a whole number gives 0.
                int.TryParse(RefNo, out retval);
                return retval;
            }
        }

        [GarroraReportOptions(true, false, "Jobsheet Cost")]
        public decimal JobsheetCost
        {
            get
            {
                // Any one of the three jobsheet getters runs the shared query, and that query
                // fills cost, total and count together.
                if (!JobsheetValues_CAHCED)
                {
                    GetJobSheetValues();
                }
                return _JobsheetCost;
            }
        }

        [GarroraReportOptions(true, false, "Jobsheet Total")]
        public decimal JobsheetTotal
        {
            get
            {
                if (!JobsheetValues_CAHCED)
                {
                    GetJobSheetValues();
                }
                return _JobsheetTotal;
            }
        }

        [GarroraReportOptions(true, false, "Jobsheet Count")]
        public int JobsheetCount
        {
            get
            {
                if (!JobsheetValues_CAHCED)
                {
                    GetJobSheetValues();
                }
                return _JobsheetCount;
            }
        }

        #region Supplier

        /// <summary>
        /// Reads Supplier, so it inherits that property's Active fallback lookup on each read while
        /// the supplier is unresolved.
        /// </summary>
        [GarroraReportOptions(true, false, "Supplier")]
        public string SupplierName
        {
            get
            {
                if ((Supplier == null))
                {
                    return "";
                }
                else
                {
                    return Supplier.DisplayName;
                }
            }
        }

        [Garrora.Attributes.ObjectTree("Supplier", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Supplier
        {
            get
            {
                // The first pass reads with Archived and caches the result. The fallback below
                // then tries an Active read whenever that cached result is null.
                if (!Supplier_CACHED)
                {
                    _Supplier = null;
                    if ((SupplierCompanyID > 0))
                    {
                        try
                        {
                            _Supplier = new TCompany(SupplierCompanyID, eReadOptions.Archived);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    Supplier_CACHED = true;
                }

                // A null cached supplier does not stay null. Every read retries an Active lookup,
                // so each read can hit the database when SupplierCompanyID is zero or
                // unresolvable.
                if(_Supplier == null)
                {
                    try
                    {
                        // This returned company is not stored in _Supplier.
                        return new TCompany(SupplierCompanyID, eReadOptions.Active);
                    }
                    catch (RecordNotFoundException)
                    {
                        return null;
                    }                
                }
                return _Supplier;
            }
        }
        #endregion  // Supplier

        #region Contract Site Links

        public List<TContractVisit> ContractVisits
        {
            get
            {
                if (ContractVisits_CACHED)
                {
                    return _ContractVisits;
                }
                // This loads every equipment link in the table and then filters in memory to this
                // item's contract-visit links.
                List<TEquipmentLink> equipmentLinks = TEquipmentLink.GetList().FindAll((o) => (o.EquipmentID == this.ID) && o.ForeignTable == TContractVisit.DatabaseTableName);
                // The list is created only once. If the cache flag is cleared, visits are appended
                // to the existing list again, which can duplicate entries.
                if (_ContractVisits == null)
                {
                    _ContractVisits = new List<TContractVisit>();
                }
                foreach (TEquipmentLink link in equipmentLinks)
                {
                    try
                    {
                        // Links whose contract visit no longer exists as Active are skipped
                        // silently.
                        _ContractVisits.Add(new TContractVisit(link.ForeignID, eReadOptions.Active));
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                }
                // Set after the loop, so the next read returns this list without querying again.
                this.ContractVisits_CACHED = true;
                return _ContractVisits;
            }
        }
        #endregion

        #region Job Site Link

        public List<TJob> Jobs
        {
            get
            {
                if (!Jobs_CACHED)
                {
                    // Passes _ID as it is. For an unsaved item that is -1, and the result is
                    // cached like any other.
                    _Jobs = TJob.GetListByEquipment(this._ID);
                    Jobs_CACHED = true;
                }
                return _Jobs;
            }
        }
        #endregion

        public List<TQuote> Quotes
        {
            get
            {
                if (!Quotes_CACHED)
                {
                    // Loaded and cached the same way as Jobs, by TQuote.GetListByEquipment with
                    // _ID.
                    _Quotes = TQuote.GetListByEquipment(this._ID);
                    Quotes_CACHED = true;
                }
                return _Quotes;
            }
        }

        #region Classifications

        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // Passes the cache state, ID and label to Utils.DebugGetter, just like
                // DocumentsIncludingDeleted.
                Utils.DebugGetter(ClassificationContainer_CACHED, this._ID, "TEquipment.ClassificationContainer");
                if (ClassificationContainer_CACHED)
                {
                    return _ClassificationContainer;
                }
                // Built from this object, the Equipment classification table and _ID.
                // UpdateSpecific saves it only after this line has run.
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Equipment, this._ID);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }

        public eClassificationTableName ClassificationTable
        {
            get
            {
                // Fixed to the Equipment classification table, matching the container built above.
                return eClassificationTableName.Equipment;
            }
        }

        public List<eClassificationTableName> ExtraClassificationTables
        {
            get
            {
                // A new empty list on every read, so no extra classification tables apply to
                // equipment.
                return new List<eClassificationTableName>();
            }
        }

        #endregion

        #region Mail merge support functions
        [GarroraMailMerge("Warranty Expiry", "(Equipment) Warranty Expiry")]
        public string WarrantyExpiryDate
        {
            get
            {
                if (WarrantyExpiry.HasValue)
                {
                    // ToShortDateString formats with the current culture. GetMessage uses this
                    // string for the expiry line.
                    return ((DateTime)WarrantyExpiry).ToShortDateString();
                }
                else
                {
                    return "";
                }

            }

        }


        [GarroraMailMerge("Next Service Due", "(Equipment) Next Service Due")]
        public string NextServiceDate
        {
            get
            {
                if (NextServiceDue.HasValue)
                {
                    // Same formatting as WarrantyExpiryDate. An empty string means no service date
                    // is set.
                    return ((DateTime)NextServiceDue).ToShortDateString();
                }
                else
                {
                    return "";
                }
            }
        }

        #endregion

        #region IsGenericSearchable interface

        public string SearchTitle
        {
            get
            {
                // Generic search shows the description as the title, the base DateAdded as the
                // creation date and the serial as the reference.
                return Description;
            }
        }

        public DateTime? SearchDateCreated
        {
            get
            {
                return DateAdded;
            }
        }

        public string SearchRef
        {
            get
            {
                return Serial;
            }
        }

        #endregion

        #region ActionLists

        public List<TEquipmentActionListLink> ActionListTemplateLinks_IncludingDeleted
        {
            get
            {
                if (!ActionListTemplateLinks_CACHE)
                {
                    // Loaded by TEquipmentActionListLink.GetTemplates, given this object rather
                    // than an ID.
                    _ActionListTemplateLinks_IncludingDeleted = TEquipmentActionListLink.GetTemplates(this);
                    ActionListTemplateLinks_CACHE = true;
                }
                return _ActionListTemplateLinks_IncludingDeleted;
            }
        }
        public List<TEquipmentActionListLink> ActionListTemplateLinks
        {
            get
            {
                if (ActionListTemplateLinks_IncludingDeleted == null)
                {
                    return new List<TEquipmentActionListLink>();
                }
                // Filters out links removed in memory. The result is a new list, so adding to it
                // does not reach the cached list that UpdateSpecific saves.
                return ActionListTemplateLinks_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }

        public List<TEquipmentActionListLink> ActionListLinks
        {
            get
            {
                if (!ActionListLinks_CACHE)
                {
                    // Loaded by ID. Unlike the template list, no in-memory deletion filter is
                    // applied.
                    _ActionListLinks = TEquipmentActionListLink.GetLinks(ID);
                    ActionListLinks_CACHE = true;
                }
                return _ActionListLinks;
            }
        }

        #endregion

        // database object

        public TEquipment() : this(-1)
        {
        }

        /// <summary>
        /// The single-argument constructor reads with Archived, so an archived equipment ID still
        /// loads.
        /// </summary>
        public TEquipment(int ItemID) : this(ItemID, eReadOptions.Archived)
        {
        }

        /// <summary>
        /// History is turned off for this type. Only a positive ID reads the database, and -1
        /// builds a blank, unsaved item.
        /// </summary>
        public TEquipment(int ItemID, eReadOptions opt) : base(ItemID, opt)
        {
            // History is switched off after the base constructor has run and before ReadDatabase
            // is called.
            _keepHistory = false;
            if ((ItemID > 0))
            {
                this.ReadDatabase();
            }
        }

        /// <summary>
        /// This has no empty or null guard, unlike GetIDForSerial and GetIDForReference. The table
        /// name is written literally as [Equipment] rather than taken from DatabaseTableName.
        /// </summary>
        public static int GetIDForDescription(string description)
        {
            string SQL = "";
            // Single quotes are doubled so the value can sit inside a quoted SQL literal. The call
            // throws on a null description.
            description = description.Replace("'", "''");
            // {!dad} is expanded by Sql.Format into the table's archived, deleted and draft
            // filter. The first matching ID is returned, or 0 when there is none.
            SQL = Sql.Format("select ID from [Equipment] where [Description] = '{0}' {!dad}", description);
            if ((SQL != ""))
            {
                // ExecuteGetFirstValue returns a nullable int, and the null case, meaning no row,
                // becomes 0.
                int? retval = Sql.ExecuteGetFirstValue(SQL);
                return retval ?? 0;
            }
            return 0;
        }


        /// <summary>
        /// A null or empty serial returns 0 without querying, so blank serials never match an
        /// existing row.
        /// </summary>
        public static int GetIDForSerial(string serial)
        {
            if (string.IsNullOrEmpty(serial))
            {
                return 0;
            }

            string SQL = "";
            // Doubling single quotes turns "O'Neil" into "O''Neil", which stays inside the quoted
            // literal.
            serial = serial.Replace("'", "''");
            SQL = Sql.Format("select ID from [Equipment] where [Serial] = '{0}' {!dad}", serial);
            if ((SQL != ""))
            {
                int? retval = Sql.ExecuteGetFirstValue(SQL);
                return retval ?? 0;
            }
            return 0;
        }

        /// <summary>
        /// Matches on serial and site grouping together. A grouping of 17 becomes the literal '17'
        /// in the SQL.
        /// </summary>
        public static int GetIDForSerialAndAddressGrouping(string serial, int grouping)
        {
            if (string.IsNullOrEmpty(serial))
            {
                return 0;
            }
            string sGrouping = grouping.ToString();
            string SQL = "";
            serial = serial.Replace("'", "''");
            // The grouping is compared as a quoted string literal.
            SQL = Sql.Format("select ID from [Equipment]where [Serial] = '{0}' and [AddressGrouping] = '{1}' {!dad}", serial, sGrouping);
            if ((SQL != ""))
            {
                int? retval = Sql.ExecuteGetFirstValue(SQL);
                return retval ?? 0;
            }
            return 0;
        }

        /// <summary>
        /// A null or empty reference returns 0 without a query. Otherwise it follows the same
        /// pattern as GetIDForSerial, on the RefNo column.
        /// </summary>
        public static int GetIDForReference(string reference)
        {
            if (string.IsNullOrEmpty(reference))
            {
                return 0;
            }

            string SQL = "";
            reference = reference.Replace("'", "''");
            SQL = Sql.Format("select ID from [Equipment] where [RefNo] = '{0}' {!dad}", reference);
            if ((SQL != ""))
            {
                int? retval = Sql.ExecuteGetFirstValue(SQL);
                return retval ?? 0;
            }
            return 0;
        }

        /// <summary>
        /// Value fields of the clone can change without affecting the original. The cache flags are
        /// copied too, so the clone reuses whatever the original had already loaded.
        /// </summary>
        public TEquipment CloneShallow()
        {
            // MemberwiseClone shares the cached lists and related objects with the original.
            return (TEquipment)this.MemberwiseClone();
        }

        /// <summary>
        /// Returns Description, which is never null, so string conversion always yields text.
        /// </summary>
        public override string ToString()
        {
            return this.Description;
        }


        /// <summary>
        /// Returns archived or deleted equipment only when its site's current address version
        /// belongs to an active company. Equipment on other sites is not included.
        /// </summary>
        public new static List<TEquipment> GetArchivedAndDeleted()
        {
            string SQL = Sql.Format(@"select [Equipment].* from ([Equipment] INNER JOIN [Address] "
                        + "ON ([address].[Grouping] = [Equipment].[AddressGrouping])) "
                        + "INNER JOIN [Company] ON (([Company].[ID] = [Address].[ForeignID]) AND ([Address].[ForeignTable] = '[Company]')) "
                        + "WHERE ([Equipment].[Archived]={true} OR [Equipment].[Deleted]={true}) AND "
                        + "Company.[Deleted]=0 and company.[Archived]=0 and company.[__Draft]=0 "
                        + "AND [Address].[CurrentVersion]={true} AND [Address].[Archived]=0 AND [Address].[Deleted]=0 AND [Address].[__Draft]=0 ", DatabaseTableName);

            // The private GetList builds the objects without site preloading and sorts them by
            // Description.
            return GetList(SQL, false);
        }

		#region GetList

		public new static List<TEquipment> GetList()
        {
            // The "1=1" condition gives the filter from {!dad} a predicate to follow, so this
            // returns every row that passes it.
            return GetList(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), false);
        }

        /// <summary>
        /// Only the Active option adds the {!dad} filter. Any other read option returns every row
        /// for the grouping, including archived, deleted and draft ones.
        /// </summary>
        public static List<TEquipment> GetList(int eaddressGroupingID, eReadOptions readOptions = eReadOptions.Active)
        {
            string SQL = "select Equipment.* from Equipment ";
            SQL += "where Equipment.AddressGrouping = {0} ";
            if (readOptions == eReadOptions.Active)
            {
                SQL += "{!dad} ";
            }
            // The true argument and DatabaseTableName are passed to Sql.Format ahead of the
            // grouping value that the {0} placeholder refers to.
            SQL = Sql.Format(SQL, true, DatabaseTableName, eaddressGroupingID);
            return GetList(SQL, false);
        }

        public string EquipmentSiteDescription
        {
            get
            {
                // Null unless the item came from a list query that preloaded SiteDescription.
                return _siteDescription;
            }
        }

        /// <summary>
        /// Rows are kept only where a current address version matched, because the CurrentVersion
        /// test sits in the WHERE clause.
        /// </summary>
        public static List<TEquipment> GetList(int eaddressGroupingID, bool preloadSiteDescription)
        {
            // The query must select SiteDescription, because LoadSiteDescription reads that column
            // whenever preloadSiteDescription is true.
            string SQL = Sql.Format("select Address.Description as [SiteDescription], Equipment.* from (Equipment " +
				" left join address on Address.Grouping = Equipment.AddressGrouping) " +	
                "where Equipment.AddressGrouping = {0} and address.CurrentVersion={true} " +
                "{!dad} ", true, DatabaseTableName, eaddressGroupingID);
            return GetList(SQL, preloadSiteDescription);
        }

        /// <summary>
        /// The SQL sums cost and total and counts jobs linked through EquipmentLink. The cache flag
        /// is set only when a row is read. If the reader is null, the values stay 0 and the query
        /// runs again on every later read.
        /// </summary>
        private void GetJobSheetValues ()
        {
            // Two linked jobs costing 10 and 5 with totals 12 and 6 give JobCost 15, JobTotal 18
            // and JobCount 2.
            string sql = "select  sum(job.cost) as JobCost , sum(job.total) as JobTotal , count(job.id) as JobCount from equipment ";
            // The inner join to EquipmentLink means equipment with no job links returns a single
            // row with a zero count and null sums.
            sql +=       "inner join EquipmentLink on (EquipmentLink.foreignTable='[Job]' and equipmentlink.equipmentid=equipment.id) ";
            sql +=       "left join job on (job.id = equipmentlink.foreignID ) ";
            sql +=       "where equipment.id={0}";

            // The SQL is formatted with this.ID. An unsaved item queries -1 and finds no links.
            sql = Sql.Format(sql, this.ID);

            TSuperBase.DbContainer db = null;
            try
            {
                db = TSuperBase.GetListStart(sql);
                // Returning here skips setting the cache flag, but the finally block still calls
                // GetListEnd.
                if (db.dataReader == null)
                {
                    return;
                }

                int rowCount = 0;

                while (db.dataReader.Read() == true)
                {
                    rowCount++;
                    _JobsheetCost = TBase.AssignValue(_JobsheetCost, db.dataReader["JobCost"]);
                    _JobsheetCount = TBase.AssignValue(_JobsheetCount, db.dataReader["JobCount"]);
                    _JobsheetTotal = TBase.AssignValue(_JobsheetTotal, db.dataReader["JobTotal"]);
                    JobsheetValues_CAHCED = true;
                }
            }
            finally
            {
                TSuperBase.GetListEnd(db);
            }

        }

        /// <summary>
        /// Gets equipment on a current site address that has a warranty expiry date
        /// </summary>
        public static List<TEquipment> GetListWithWarrantyExpiryDates(bool showExpired)
        {
            string SQL = "select Address.Description as [SiteDescription], Equipment.* from (Equipment ";
            SQL += " left join address on Address.Grouping = Equipment.AddressGrouping) ";
            SQL += "where  address.CurrentVersion={true} and Equipment.WarrantyExpiry is not null ";
            if (!showExpired)
                SQL += " and Equipment.WarrantyExpiry >= " + TContext.Current.DbConfig.CurrDb.FormatDate(DateTime.Now);
            // The archive and deleted filter is formatted separately, and the whole SQL text is
            // then passed through Sql.Format again.
            string archiveClause = Sql.Format("{!dad}", true, DatabaseTableName);
            SQL += archiveClause;
            return GetList(Sql.Format(SQL), true);
        }
        
        /// <summary>
        /// Runs the caller's SQL as given, with no site preloading. The SQL must return the
        /// Equipment columns that LoadDataSpecific reads.
        /// </summary>
        public static List<TEquipment> GetListSQL(string sql)
        {
            return GetList(sql, false);
        }

		/// <summary>
		/// Builds one TEquipment per row, optionally with the SiteDescription column, and sorts by
		/// Description. Description never returns null, so the sort cannot hit a null. rowAmount is
		/// fixed at -1, so no row limit applies.
		/// </summary>
		private static List<TEquipment> GetList(string sqlText, bool preloadAddressSdescription)
		{
			TEquipment item = new TEquipment();
			List<TEquipment> retVal = new List<TEquipment>();
			TSuperBase.DbContainer db = null;
			int rowAmount = -1;
			try
			{
				db = TSuperBase.GetListStart(sqlText);
				if ((db.dataReader == null))
				{
					return retVal;
				}

				int rowCount = 0;
				while ((db.dataReader.Read() == true))
				{
					rowCount += 1;
					// The parameterless constructor passes -1, so no database read happens before
					// LoadData fills the item from the current row.
					item = new TEquipment();
					item.LoadData(db.dataReader, false);

					// Only the preloading list queries select the SiteDescription column. Passing
					// true with SQL that lacks it fails in LoadSiteDescription.
					if (preloadAddressSdescription)
					{
						LoadSiteDescription(db.dataReader, item);
					}

					retVal.Add(item);
					if (((rowAmount >= 0) && (rowCount >= rowAmount)))
					{
						break;
					}
				}
				// sort by description
				retVal.Sort((a,b)=> a.Description.CompareTo(b.Description));
			}
			finally
			{
				// Runs on both the early return and an exception, so the container opened by
				// GetListStart is always handed back.
				TSuperBase.GetListEnd(db);
			}
			return retVal;
		}

		/// <summary>
		/// Runs the SQL through the private GetList and returns the items typed as TSuperBase for
		/// the generic search code.
		/// </summary>
		public static List<TSuperBase> GetSearchListSQL(string SQL)
		{
            List<TSuperBase> returnList = new List<TSuperBase>();

            foreach (TEquipment item in GetList(SQL, false))
            {
                returnList.Add(item);
            }
            return returnList;

        }

        private static void LoadSiteDescription(DbDataReader reader, TEquipment item)
        {
            // reader["SiteDescription"] needs that column in the result set, otherwise the indexer
            // throws.
            item._siteDescription = TBase.AssignValue(item._siteDescription, reader["SiteDescription"]);
        }

		#endregion GetList


		#region IBase

		// display name (database representation)

		public override string DisplayName
        {
            get
            {
				// This returns "Description: Make Model Serial". A blank MakeModelSerial still
				// leaves the ": " separator.
				return Description + ": " + MakeModelSerial;
			}
        }

        // delete behavior

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting archives the row instead of removing it.
            return eDeleteMethod.Archive;
        }


        #endregion


		// compare on method

		public override int CompareOnProperties(string compareOn)
        {
            // Returns the ID of an existing row matching the named key, for import duplicate
            // detection. Zero means no match, or an unknown key.
            int retVal = 0;

            // The keys are compared case-sensitively. The serial key is "SerialNumber", not
            // "Serial", so "serialnumber" or "Serial" return 0. A null compareOn throws.
            if ((compareOn.Equals("Description")))
            {
                retVal = GetIDForDescription(this.Description);
            }

            else if ((compareOn.Equals("SerialNumber")))
            {
                retVal = GetIDForSerial(this.Serial);
            }

            else if ((compareOn.Equals("Reference")))
            {
                retVal = GetIDForReference(this.RefNo);
            }

            return retVal;
        }

        // update from import method

        public override void UpdateFromImport<T>(T draftRecord)
        {
            // Only an exact TEquipment type argument is copied. Any other T leaves this item
            // unchanged.
            if ((typeof(T) != typeof(TEquipment)))
            {
                // An item of a derived or different type argument is ignored rather than cast.
                return;
            }
            // The cast goes through object because a generic T cannot be cast straight to
            // TEquipment.
            TEquipment parsedRecord = (TEquipment)((object)draftRecord);

            // Each copy goes through the tracked setter, so only values that differ are marked as
            // changed. Fields not listed, such as AddressGrouping, SupplierCompanyID and the
            // refrigerant values, keep their current values.
            Description = parsedRecord.Description;
            Make = parsedRecord.Make;
            Model = parsedRecord.Model;
            Serial = parsedRecord.Serial;
            RefNo = parsedRecord.RefNo;
            // Reading the draft's CategoryClassification can load it from the database by the
            // draft's category ID before it is assigned here.
            CategoryClassification = parsedRecord.CategoryClassification;
            InstallDate = parsedRecord.InstallDate;
            // A different expiry raises TriggerReminderCalc through the setter, so the next save
            // recalculates warranty reminders.
            WarrantyExpiry = parsedRecord.WarrantyExpiry;
            NextServiceDue = parsedRecord.NextServiceDue;
            Decommissioned = parsedRecord.Decommissioned;
            DecommissionedDate = parsedRecord.DecommissionedDate;
            this.Notes = parsedRecord.Notes;
        }

		// update method

		protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            // Holds one columnInfo per column in the order they are added. DoUpdate receives the
            // whole list.
            ArrayList parameters = new ArrayList();
            // Copied to a local so it can be passed by ref to DoUpdate, then written back after
            // the update.
            int _VersionNumber = this.VersionNumber;

            // The warranty container is saved before the equipment row, so its ID can be written
            // into WarrantyUserObjectInterestLinkContainerID in the same update. On a brand-new
            // item, this.ID is still unset at this point, so ForeignID is set again after the
            // row is written.
            if (_WarrantyUserObjectInterestLinkContainer != null)
            {
                // The container is saved only when it changed somewhere, deeply. An untouched
                // empty container made by the getter is never inserted.
                if (_WarrantyUserObjectInterestLinkContainer.SomethingChangedDeep)
                {
                    this.TriggerReminderCalc = true;
                    if (_WarrantyUserObjectInterestLinkContainer.ID <= 0)
                    {
                        // Add inserts a new container so that it gets an ID, and that ID is copied
                        // into the equipment row below.
                        _WarrantyUserObjectInterestLinkContainer.Add();
                    }
                    _WarrantyUserObjectInterestLinkContainer.ForeignID = this.ID;
                    _WarrantyUserObjectInterestLinkContainer.ForeignTable = DatabaseTableName;
                    _WarrantyUserObjectInterestLinkContainer.ContainerContext = TUserObjectInterestLinkContainer.eContainerContext.Equipment_WarrantyExpiry;
                    _WarrantyUserObjectInterestLinkContainer.Update();
                }
                // The private field is written directly, which bypasses change tracking. The ID is
                // still picked up because the row update below reads it, when it runs.
                this._WarrantyUserObjectInterestLindContainerID = _WarrantyUserObjectInterestLinkContainer.ID;
            }


            // The row is written only when a field changed or the save is a draft. The child saves
            // below run either way and use the ID that DoUpdate returns.
            if (this.SomethingChanged | isDraft)
            {
                // The column names must match those read back in LoadDataSpecific. For example,
                // the column is "EnableWarrantyReminders" even though the field name is singular.
                parameters.Add(new TBase.columnInfo("AddressID", this.AddressID));
                parameters.Add(new TBase.columnInfo("SupplierCompanyID", this.SupplierCompanyID));
                parameters.Add(new TBase.columnInfo("Description", this.Description));
                parameters.Add(new TBase.columnInfo("Make", this.Make));
                parameters.Add(new TBase.columnInfo("Model", this.Model));
                parameters.Add(new TBase.columnInfo("Serial", this.Serial));
                parameters.Add(new TBase.columnInfo("RefNo", this.RefNo));
                parameters.Add(new TBase.columnInfo("InstallDate", this.InstallDate));
                parameters.Add(new TBase.columnInfo("Decommissioned", this.Decommissioned));
                parameters.Add(new TBase.columnInfo("DecommissionedDate", this.DecommissionedDate));
                parameters.Add(new TBase.columnInfo("WarrantyExpiry", this.WarrantyExpiry));
                parameters.Add(new TBase.columnInfo("NextServiceDue", this.NextServiceDue));
                parameters.Add(new TBase.columnInfo("IsSystem", this.IsSystem));
                parameters.Add(new TBase.columnInfo("ActualCharge", this.ActualCharge));
                parameters.Add(new TBase.columnInfo("DesignCharge", this.DesignCharge));
                parameters.Add(new TBase.columnInfo("RefrigerantClassificationID", this.RefrigerantClassificationID));
                parameters.Add(new TBase.columnInfo("RefrigerantCapacity", this.RefrigerantCapacity));
                parameters.Add(new TBase.columnInfo("PlantLocation", this.PlantLocation));
                parameters.Add(new TBase.columnInfo("CoolingLoadsServed", this.CoolingLoadsServed));
                parameters.Add(new TBase.columnInfo("FGasReferenceNo", this.FGasReferenceNo));
                parameters.Add(new TBase.columnInfo("UnknownInstallDate", this.UnknownInstallDate));
                parameters.Add(new TBase.columnInfo("AddressGrouping", this.AddressGrouping));
                // Uses the backing field directly. It holds the same value as the
                // CategoryClassificationID property.
                parameters.Add(new TBase.columnInfo("CategoryClassificationID", this._CategoryClassificationID));
                parameters.Add(new TBase.columnInfo("InitialSystemCharge", this.InitialSystemCharge));
                parameters.Add(new TBase.columnInfo("EnableWarrantyReminders", this.EnableWarrantyReminders));
                parameters.Add(new TBase.columnInfo("WarrantyReminderDays", this.WarrantyReminderDays));
                parameters.Add(new TBase.columnInfo("WarrantyReminderTime", this.WarrantyReminderTime));
                // Reads the ID written into the field by the container step above, so a container
                // inserted in this save is linked in the same row write.
                parameters.Add(new TBase.columnInfo("WarrantyUserObjectInterestLinkContainerID", this.WarrantyUserObjectInterestLinkContainerID));
                // This stores the raw expiry, not the offset computed by the
                // WarrantyReminderStartDateTime property.
                if (this.WarrantyExpiry != null)
                {
                    parameters.Add(new TBase.columnInfo("WarrantyReminderStartDateTime", this.WarrantyExpiry));
                }
                else
                {
                    parameters.Add(new TBase.columnInfo("WarrantyReminderStartDateTime", null));
                }
                parameters.Add(new TBase.columnInfo("RefrigerentSystemID", this.RefrigerentSystemID));
                // DoUpdate can assign a new ID, for example on insert or versioning. Children
                // saved after this line use it as their foreign ID.
                this.ID = DoUpdate(parameters, ref _VersionNumber, isDraft);
                this.VersionNumber = _VersionNumber;
            }

            // This covers a new equipment row. The container was saved before DoUpdate assigned
            // the real ID, so it is pointed at that ID and saved again.
            if (_WarrantyUserObjectInterestLinkContainer != null && _WarrantyUserObjectInterestLinkContainer.ID > 0 && _WarrantyUserObjectInterestLinkContainer.ForeignID != this.ID)
            {
                _WarrantyUserObjectInterestLinkContainer.ForeignID = this.ID;
                _WarrantyUserObjectInterestLinkContainer.Update();
            }

            if (_SLALinker != null)
            {
                if (_SLALinker.SomethingChanged)
                {
                    // A linker that was created and then removed in memory is never inserted. It
                    // is only deleted when it already has a database ID.
                    if (_SLALinker.ID <= 0 && !_SLALinker.InMemoryDeleted)
                    {
                        _SLALinker.Add();
                    }
                    // The linker is re-pointed to this.ID on every changed save, which also covers
                    // a freshly inserted equipment row.
                    _SLALinker.ForeignID = this.ID;
                    _SLALinker.ForeignTable = DatabaseTableName;
                    _SLALinker.Update();
                }
                if (_SLALinker.ID > 0 && _SLALinker.InMemoryDeleted)
                {
                    _SLALinker.Delete();
                }
            }

            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument item in _DocumentsIncludingDeleted)
                {
                    // New or changed documents are inserted if they have no ID, then re-parented
                    // to this item and updated. Documents removed in memory are deleted only when
                    // they were already stored.
                    if (item.SomethingChangedDeep & !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            // Add with false inserts the document. It is then re-parented and
                            // updated in the next steps.
                            item.Add(false);
                        }
                        // Setting ForeignObject ties the document to this equipment before Update,
                        // including for a row that has just been inserted.
                        item.ForeignObject = this;
                        item.Update();
                    }
                    if (item.ID > 0 & item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            // The no-data document list is cached separately from the full list. Both are saved,
            // so a document present in both can be updated twice.
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument item in _DocumentsNoDataIncludingDeleted)
                {
                    if (item.SomethingChangedDeep & !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }
                        item.ForeignObject = this;
                        item.Update();
                    }
                    if (item.ID > 0 & item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            // This reads the property, not the field, so saving loads the template links from the
            // database even when they were never touched.
            if (ActionListTemplateLinks_IncludingDeleted != null)
            {
                foreach (TEquipmentActionListLink item in ActionListTemplateLinks_IncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            // AddAsTemplate inserts the link as a template before its EquipmentID
                            // is assigned.
                            item.AddAsTemplate();
                            // For a new link, EquipmentID is set after AddAsTemplate and before
                            // Update, so the update writes the link against this item.
                            item.EquipmentID = this.ID;
                        }
                        // Existing changed links are updated with their current EquipmentID. Only
                        // new links get it set from this.ID above.
                        item.Update();
                    }
                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            if (_ClassificationContainer != null)
            {
                // The container is saved only when it was loaded. Both the plain classifications
                // and those including defaults are saved.
                TClassificationLink.SaveMethod(this.ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(this.ClassificationContainer.ClassificationsIncludingDefaults);
            }


            // The flag is cleared before recalculating, so the reminder run happens once per save.
            // The run is skipped whenever AvoidDoingAdditionalProcessingInUpdateSpecific is set,
            // and the flag stays set until a later save.
            if (this.TriggerReminderCalc & !AvoidDoingAdditionalProcessingInUpdateSpecific)
            {
                this.TriggerReminderCalc = false;
                // Runs after the row write, so this.ID is the saved ID even for a newly inserted
                // item.
                RecalculateReminders(this.ID);
            }
            if (!isDraft) { 
                // When the site address has a contact sync record, its sync status is cleared so
                // the address is pushed again. This reads Address, which is null when the address
                // version cannot be resolved.
                if(TContactSync.Exists(0, this.AddressGrouping, TAddress.DatabaseTableName))
                {
                    // Address.ID is the current version of the site, as resolved from
                    // AddressGrouping by the Address getter.
                    Utilities.ContactSyncHelpers.ClearSyncStatus(TAddress.DatabaseTableName,this.Address.ID,false) ;
                }                
            }
        }

        /// <summary>
        /// Static so it can be called with just an ID. It hands that ID and the general
        /// popup-reminder interval setting to TReminder.CalculateEquipmentWarrantyReminders.
        /// </summary>
        public static void RecalculateReminders(int ID)
        {
            TReminder.CalculateEquipmentWarrantyReminders(null, Settings.General.GeneralPopupRemindersInterval_Including_Buffer, ID, true);
        }

        /// <summary>
        /// Missing columns are reported through MissingColumnError instead of throwing. Every field
        /// after the missing one keeps its previous value.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Columns are read by name, so any result set loaded here must include all of them.
            // The list queries in this class select Equipment.* for that reason.
            try
            {
                _AddressID = AssignValue(_AddressID, dr["AddressID"]);
                _SupplierCompanyID = AssignValue(_SupplierCompanyID, dr["SupplierCompanyID"]);
                _Description = AssignValue(_Description, dr["Description"]);
                _Make = AssignValue(_Make, dr["Make"]);
                _Model = AssignValue(_Model, dr["Model"]);
                _Serial = AssignValue(_Serial, dr["Serial"]);
                _RefNo = AssignValue(_RefNo, dr["RefNo"]);
                _InstallDate = AssignValue(_InstallDate, dr["InstallDate"]);
                _Decommissioned = AssignValue(_Decommissioned, dr["Decommissioned"]);
                _DecommissionedDate = AssignValue(_DecommissionedDate, dr["DecommissionedDate"]);
                _WarrantyExpiry = AssignValue(_WarrantyExpiry, dr["WarrantyExpiry"]);
                _NextServiceDue = AssignValue(_NextServiceDue, dr["NextServiceDue"]);
                _IsSystem = AssignValue(_IsSystem, dr["IsSystem"]);
                _ActualCharge = AssignValue(_ActualCharge, dr["ActualCharge"]);
                _DesignCharge = AssignValue(_DesignCharge, dr["DesignCharge"]);
                _RefrigerantClassificationID = AssignValue(_RefrigerantClassificationID, dr["RefrigerantClassificationID"]);
                _RefrigerantCapacity = AssignValue(_RefrigerantCapacity, dr["RefrigerantCapacity"]);
                _PlantLocation = AssignValue(_PlantLocation, dr["PlantLocation"]);
                _CoolingLoadsServed = AssignValue(_CoolingLoadsServed, dr["CoolingLoadsServed"]);
                _FGasReferenceNo = AssignValue(_FGasReferenceNo, dr["FGasReferenceNo"]);
                // The column is spelled UnknownInstallDate, although the field it fills is spelled
                // _UnknowInstallDate.
                _UnknowInstallDate = AssignValue(_UnknowInstallDate, dr["UnknownInstallDate"]);
                // The AddressGrouping column feeds the field named _EquipmentGrouping.
                _EquipmentGrouping = AssignValue(_EquipmentGrouping, dr["AddressGrouping"]);
                _CategoryClassificationID = AssignValue(_CategoryClassificationID, dr["CategoryClassificationID"]);
                _InitialSystemCharge = AssignValue(_InitialSystemCharge, dr["InitialSystemCharge"]);
                // Reads the plural column name EnableWarrantyReminders into the singular field
                // _EnableWarrantyReminder.
                _EnableWarrantyReminder = AssignValue(_EnableWarrantyReminder, dr["EnableWarrantyReminders"]);
                _WarrantyReminderDays = AssignValue(_WarrantyReminderDays, dr["WarrantyReminderDays"]);
                _WarrantyReminderTime = AssignValue(_WarrantyReminderTime, dr["WarrantyReminderTime"]);
                _WarrantyUserObjectInterestLindContainerID = AssignValue(_WarrantyUserObjectInterestLindContainerID, dr["WarrantyUserObjectInterestLinkContainerID"]);
                _RefrigerentSystemID = AssignValue(_RefrigerentSystemID, dr["RefrigerentSystemID"]);
            }
            catch (IndexOutOfRangeException ex)
            {
                // Reports the missing column with the table name and the exception message, and
                // the read continues without rethrowing.
                MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        // special roots

        public override TBase Root
        {
            get
            {
                // FindRoot is given TRefrigerentSystem as the root type for this object.
                return this.FindRoot(typeof(TRefrigerentSystem));
            }
        }


        public int WarrantyUserObjectInterestLinkContainerID
        {
            get
            {
                return _WarrantyUserObjectInterestLindContainerID;
            }
            set
            {
                // Tracked like other IDs, but UpdateSpecific sets the backing field directly, so
                // that path does not go through this check.
                if (this.propertyChangeChecks(this, _WarrantyUserObjectInterestLindContainerID, value, "WarrantyUserObjectInterestLinkContainerID"))
                {
                    _WarrantyUserObjectInterestLindContainerID = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime? WarrantyReminderStartDateTime
        {
            get
            {
                if (this.WarrantyExpiry != null)
                {
                    // The reminder start is the expiry date moved back by WarrantyReminderDays,
                    // then forward by the time of day of WarrantyReminderTime. Example: expiry
                    // 10th at 00:00, 3 days and a time of 09:30 gives the 7th at 09:30. Only the
                    // time part of WarrantyReminderTime is used. If the expiry already carries a
                    // time, the two add together.
                    return (this.WarrantyExpiry.Value.AddDays(-this._WarrantyReminderDays).AddTicks(this._WarrantyReminderTime.TimeOfDay.Ticks));
                }
                else
                    return null;
            }
        }

        /// <summary>
        /// Only the time of day matters in WarrantyReminderStartDateTime. Changing the date part
        /// still counts as a change and raises TriggerReminderCalc.
        /// </summary>
        public DateTime WarrantyReminderTime
        {
            get
            {
                return this._WarrantyReminderTime;
            }
            set
            {
                if (this.propertyChangeChecks(this, _WarrantyReminderTime, value, "WarrantyReminderTime"))
                {
                    _WarrantyReminderTime = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }

            }
        }
        public int WarrantyReminderDays
        {
            get
            {
                return this._WarrantyReminderDays;
            }
            set
            {
                // A negative value moves the reminder start after the expiry. A value of -2 gives
                // two days later, because AddDays receives +2.
                if (this.propertyChangeChecks(this, _WarrantyReminderDays, value, "WarrantyReminderDays"))
                {
                    _WarrantyReminderDays = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }
            }
        }

        public bool EnableWarrantyReminders
        {
            get
            {
                return this._EnableWarrantyReminder;
            }
            set
            {
                // Toggling reminders raises TriggerReminderCalc, so the next save recalculates
                // them for this item.
                if (this.propertyChangeChecks(this, _EnableWarrantyReminder, value, "EnableWarrantyReminders"))
                {
                    _EnableWarrantyReminder = value;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    TriggerReminderCalc = true;
                }

            }
        }

        public TUserObjectInterestLinkContainer WarrantyUserObjectInterestLinkContainer
        {
            get
            {
                // With no saved container ID, a new empty container is made. It is inserted during
                // UpdateSpecific only after it changes.
                if (!this.WarrantyUserObjectInterestLinkContainer_CACHED)
                {
                    _WarrantyUserObjectInterestLinkContainer = null;
                    if (WarrantyUserObjectInterestLinkContainerID > 0)
                    {
                        // This Active read is not wrapped in a try, so a missing container throws
                        // here, unlike the other lookups.
                        _WarrantyUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer(WarrantyUserObjectInterestLinkContainerID, eReadOptions.Active);
                    }
                    else
                    {
                        _WarrantyUserObjectInterestLinkContainer = new TUserObjectInterestLinkContainer();
                    }
                    // The parent is set on both a loaded and a new container, so it can reach this
                    // equipment.
                    _WarrantyUserObjectInterestLinkContainer.ParentObject = this;
                    WarrantyUserObjectInterestLinkContainer_CACHED = true;
                }
                return _WarrantyUserObjectInterestLinkContainer;
            }
            // Assigning null throws, because ParentObject is set on the value. The cache flag is
            // not set, so a later get would replace a value assigned before the first read.
            set
            {
                _WarrantyUserObjectInterestLinkContainer = value;
                _WarrantyUserObjectInterestLinkContainer.ParentObject = this;
            }
        }

        public Garrora.eReminderSource ReminderSource
        {
            get
            {
                // Always reports the Equipment reminder source for this type.
                return eReminderSource.Equipment;
            }
        }
        internal static IList<TEquipment> GetListForSytstem(int SystemID)
        {
            // The doubled braces give a literal {!dad} after interpolation, and Sql.Format then
            // expands it.
            return GetListSQL(Sql.Format($"select * from {DatabaseTableName} where RefrigerentSystemID = {SystemID} {{!dad}}"));
        }

        public string GetSubject(eMessageTransport transportType, Garrora.Data.TUserObjectInterestLinkContainer linkContainer)
        {
            // A subject is produced only for the SMTP and MSGraph transports and for a
            // warranty-expiry container. Every other case returns an empty string.
            if (transportType == eMessageTransport.SMTP
                || transportType == eMessageTransport.MSGraph)
            {
                if (linkContainer != null)
                {
                    if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Equipment_WarrantyExpiry)
                    {
                        // A description of "Chiller 2" gives "Warranty Expires for Chiller 2".
                        return string.Format("Warranty Expires for {0}", this.Description);
                    }
                }
            }
            return "";
        }

        public string GetMessage(eMessageTransport transportType, Garrora.Data.TUserObjectInterestLinkContainer linkContainer)
        {
            // Unlike GetSubject, the body ignores the transport type and depends only on the
            // container context.
            if (linkContainer != null)
            {
                if (linkContainer.ContainerContext == TUserObjectInterestLinkContainer.eContainerContext.Equipment_WarrantyExpiry)
                {
                    // Lines are separated by CRLF. The expiry uses WarrantyExpiryDate, so a null
                    // expiry prints an empty date, and a null Make or Model prints empty.
                    return string.Format("Description:{0}\r\nMake:{1},\r\nModel:{2}\r\nSerial:{3}\r\nEXPIRE DATE:{4}", this.Description, this.Make, this.Model, this.Serial, this.WarrantyExpiryDate);
                }
            }
            return "";
        }

        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            // Isolation allows access when there is no address, when the address does not belong
            // to a company, or when it belongs to the given company.
            if (Address == null || Address.ForeignTable != TCompany.DatabaseTableName || Address.ForeignID == companyID)
            {
                // Reading Address can trigger its lazy load, which includes the version lookup.
                return true;
            }
            return false;
        }

        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            // A null list or no address denies access. Otherwise access needs the site grouping to
            // be in the list.
            if (siteGroupings != null && Address != null)
            {
                // Compares the grouping of the resolved current address version against the
                // allowed groupings.
                return siteGroupings.Contains(this.Address.Grouping);
            }
            return false;
        }

        /// <summary>
        /// Null members format as empty. Description "Pump", Make "A", no model and serial "9" give
        /// "Pump - A -  - 9".
        /// </summary>
        public string SLADescriptor => $"{this.Description} - {this.Make} - {this.Model} - {this.Serial}";

        public TServiceLevelAgreementLinker SLALinker
        {
            get
            {
                if (!this.SLALinker_CACHED)
                {
                    // TServiceLevelAgreementLinker.Get can give null. That null is cached, and
                    // ServiceLevelAgreement then retries on each read.
                    _SLALinker = TServiceLevelAgreementLinker.Get(this);
                    SLALinker_CACHED = true;
                }
                return _SLALinker;
            }
            set
            {
                // The change check compares the new SLAID against -1, so setting a linker
                // registers as a change unless SLAID is -1.
                int da = -1;
                // Assigning null throws when value.SLAID is read.
                if (this.propertyChangeChecks(this, da, value.SLAID, "SLALinker"))
                {
                    _SLALinker = value;
                    SLALinker_CACHED = true;
                    // The agreement cache is cleared so the next ServiceLevelAgreement read uses
                    // the new linker's SLAID. SomethingChanged makes UpdateSpecific save the
                    // linker.
                    ServiceLevelAgreement_CACHED = false;
                    _SLALinker.SomethingChanged = true;
                    this.afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public void DeCache()
        {
            
            // Only the SLA caches are cleared. Every other cached relation keeps its loaded value.
            SLALinker_CACHED = false;
            // After this, both SLALinker and ServiceLevelAgreement reload on their next read.
            ServiceLevelAgreement_CACHED = false;
        }

        [Garrora.Attributes.ObjectTree("SLA", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TServiceLevelAgreement ServiceLevelAgreement
        {
            get
            {
                if (!ServiceLevelAgreement_CACHED)
                {
                    
                    // The agreement is cached only when a linker exists. With no linker, the
                    // linker lookup repeats on every read.
                    if (this.SLALinker != null)
                    {
                        // The agreement is read with Archived and is not wrapped in a try, so a
                        // missing agreement throws here.
                        _ServiceLevelAggreement = new TServiceLevelAgreement(SLALinker.SLAID, eReadOptions.Archived);
                        ServiceLevelAgreement_CACHED = true;
                    }
                    else
                    {
                        _ServiceLevelAggreement = null;
                    }
                }
                return _ServiceLevelAggreement;
            }
        }
        // staic properties

        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TEquipment)].DatabaseTable;

        /// <summary>
        /// Both static fields come from TConst.ObjectMetadata for this type. GetDatabaseTableName
        /// and GetObjectFriendlyName return them, and the list SQL in this class uses
        /// DatabaseTableName.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TEquipment)].FriendlyName;


	}

}
