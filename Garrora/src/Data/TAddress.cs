/*
 * TAddress is a stored address (site) record: it loads its columns from a data reader, tracks
 * property changes, formats itself as text and saves itself together with any child records
 * already loaded. Its owner is held in ForeignID and ForeignTable. CompanyID, ContactID and
 * StaffID are working copies of that owner, and UpdateSpecific folds them back into the two owner
 * columns when saving. Related records (contacts, contact links, contact items, documents,
 * cylinders, equipment, jobs and others) load lazily into private lists guarded by public *_CACHED
 * flags, so clearing a flag makes the next read query again. Static GetList, GetListSQL and
 * GetIDFor methods build SQL through Sql.Format, and LoadDataSpecific fills each row's fields.
 * Address text is passed through GetPrivateData, which can hide it as "<private>" on private staff
 * addresses.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.Common;
using System.Runtime.Serialization;
using System.Collections;
using System.Collections.Generic;
using Garrora.Attributes;
using Garrora.Components;
using Garrora.Interfaces;
using Garrora.Utilities;
using MB = Microsoft.Graph;
using Garrora.SLA;
using Core.Exceptions;

namespace Garrora.Data
{
	[Serializable, DataContract]

	public class TAddress : TBase, IHasNotes, IIsLinkable, IHasContactItems, IHasDocuments, IHasClassifications,
		IHasCylinders, IHasContacts, IHasCountry, IHasJobSheets, IHasQuotes, IHasProjects, IHasSalesOrders,
        IHasContractVisits, IHasContracts, IHasCompany, IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation, IObjectWithSLA,
		IBase, IHasEquipment, IAudit, IIsSyncable, IIsCustomPCNType, IHasContactSyncEntries
    {
		/// <summary>The names of this table's columns, for SQL built from them.</summary>
		public static class TableColumns
		{
			public const string Description = "Description";
			public const string Grouping = "Grouping";
			public const string ID = "ID";
			public const string Line1 = "Line1";
			public const string Line2 = "Line2";
			public const string Postcode = "Postcode";
		}

        /// <summary>
        /// Both names are read once, from the shared metadata keyed by this type, when the class is
        /// first used. The constructor copies DatabaseTableName into _databaseTableName, the
        /// per-instance value that contact item and document loading pass on.
        /// </summary>
        public static String DatabaseTableName = TConst.ObjectMetadata[typeof(TAddress)].DatabaseTable;
		public static String FriendlyName = TConst.ObjectMetadata[typeof(TAddress)].FriendlyName;

		/// <summary>
		/// Default for keeping history. Each constructor copies it into _keepHistory, so a change
		/// only affects addresses built afterwards, and SetHistoryState can still override it for
		/// one instance.
		/// </summary>
		public static Boolean KeepAddressHistory { get; set; }
		=true;

		protected override String GetObjectFriendlyName { get { return FriendlyName; } }
		protected override String GetDatabaseTableName { get { return DatabaseTableName; } }

		#region Fields

		/// <summary>
		/// LoadDataSpecific fills these straight from the row, so no change tracking runs while
		/// loading. UpdateSpecific writes most of them back. _CompanyName, _FirstName, _Surname,
		/// _Salutation and _CompanyType are filled only by PopulateCompany and PreloadCompany and
		/// are never saved.
		/// </summary>
		private String _Reference;
		private String _Line1;
		private String _Line2;
		private String _Line3;
		private String _Town;
		private String _County;
		private String _Postcode;
		private String _CountryCode;
		private String _Lat;
		private String _Lng;
		private DateTime? _LatLngLastModified;
		private String _AddressText;
		private Boolean _MainAddress;
		private Boolean _InvoiceAddress;
		private String _ContactItemDisplaySerialization;
		private Int32? _CompanyID;
		private Int32? _ContactID;
		private Int32? _StaffID;
		private Int32? _InvoiceCompanyID;
		private Int32 _ForeignID;
		private String _ForeignTable;
		private String _CompanyName;
		private String _FirstName;
		private String _Surname;
		private String _Salutation;
		private TCompany.eCompanyType _CompanyType;
		private Int32 _SiteNo;
		private String _QBCustomerListID;
		private String _QBSupplierListID;
		private Boolean _PrivateStaffAddress;
		private Boolean _Anonymised;
		private DateTime? _AnonymisedDate;

		#endregion

		/// <summary>
		/// Builds a new, unsaved instance. The -1 goes through the same CanRead check in the main
		/// constructor as any other ID.
		/// </summary>
		public TAddress() : this(-1, eReadOptions.none)
		{
		}

		/// <summary>
		/// Loading by ID alone uses the Archived read option, the same option the InvoiceCompany
		/// and ServiceLevelAgreement lookups use.
		/// </summary>
		public TAddress(Int32 itemID) : this(itemID, eReadOptions.Archived) { }

		/// <summary>
		/// The history flag and the table name are set before ReadDatabase runs, so the read
		/// already works with this type's table and the configured history setting.
		/// </summary>
		public TAddress(Int32 itemID, eReadOptions opt) : base(itemID, opt)
		{
			_keepHistory = KeepAddressHistory;
			_databaseTableName = DatabaseTableName;
			if (CanRead(itemID))
			{
				ReadDatabase();
			}
		}

		/// <summary>
		/// Returns the masked Description, so for a private staff address the audit text can be
		/// "&lt;private&gt;" when the current user may not see it.
		/// </summary>
		public String AuditDescription
		{
			get { return Description; }
		}

		public Boolean IsSendToAll { get; set; }
		#region Properties

		/// <summary>
		/// Unlike most setters here this is not change-tracked. Setting it rebuilds the contact
		/// item display from the new text straight away. UpdateSpecific does not save this text as
		/// given: it recalculates the text from the three ContactItemDisplayInfoItem slots.
		/// </summary>
		[DataMember]
		public String ContactItemDisplaySerialization
		{
			get
			{
				return _ContactItemDisplaySerialization;
			}
			set
			{
				_ContactItemDisplaySerialization = value;
				ContactItem.GenerateContactItemSerialization(this, _ContactItemDisplaySerialization);
			}
		}

		/// <summary>
		/// Like the other tracked setters, the value is stored only when propertyChangeChecks
		/// returns true. afterPropertyChanged then receives the name of the running method, which
		/// for a property setter is "set_Anonymised" rather than the bare property name.
		/// </summary>
		public Boolean Anonymised
		{
			get { return _Anonymised; }
			set
			{
				if ( propertyChangeChecks( this, _Anonymised, value ) )
				{
					_Anonymised = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
			}
		}

		public DateTime? AnonymisedDate
		{
			get {return _AnonymisedDate; }
			set
			{
				if ( propertyChangeChecks( this, _AnonymisedDate, value ) )
				{
					_AnonymisedDate = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
			}
		}

		#endregion


		/// <summary>
		/// Overrides, for this instance only, the flag that construction copied from
		/// KeepAddressHistory.
		/// </summary>
		public void SetHistoryState(Boolean keep)
		{
			this._keepHistory = keep;
		}
		public delegate void SetHistoryStateDelegete(bool keep, TAddress obj);


		#region System.IDisposable Members
		/// <summary>
		/// Clears the string fields and the cached country before the base dispose runs. Cached
		/// lists and loaded related objects are not cleared here.
		/// </summary>
		public override void Dispose()
		{
			_Description = null;
			_Line1 = null;
			_Line2 = null;
			_Line3 = null;
			_Town = null;
			_Postcode = null;
			_CountryCode = null;
			_County = null;
			_Country = null;
			_Lat = null;
			_Lng = null;
			_Description = null;
			_ContactItemDisplaySerialization = null;
			_ForeignTable = null;
			base.Dispose();
		}

		#endregion
        public Boolean SelectedForSync { get; set; }

        /// <summary>
        /// Contact sync entries for this address's grouping, loaded on the first read. Set
        /// ContactSyncs_CACHED back to false to query again.
        /// </summary>
        private List<TContactSync> _contactSyncsIncludingDeleted;
        [GarroraCacheFlag]
        public bool ContactSyncs_CACHED = false;
        public List<TContactSync> ContactSyncsIncludingDeleted
        {
            get
            {
                if (!ContactSyncs_CACHED)
                {
                    _contactSyncsIncludingDeleted = TContactSync.GetListAdress(_Grouping);
                    ContactSyncs_CACHED = true;
                }
                return _contactSyncsIncludingDeleted;
            }
        }

        /// <summary>
        /// When true, GetPrivateData may return "&lt;private&gt;" for Line1 to Line3, Town, County,
        /// Postcode, Description and every ToString result, depending on the current user's
        /// privileges.
        /// </summary>
        public Boolean PrivateStaffAddress
        {
            get { return _PrivateStaffAddress; }
            set
            {
                if ( propertyChangeChecks( this, _PrivateStaffAddress, value ) )
                {
                    _PrivateStaffAddress = value;
                    afterPropertyChanged( System.Reflection
                        .MethodBase.GetCurrentMethod().Name );
                }
            }
        }

		#region Accounts

		[DatabaseFieldName("QBCustomerListID")]
		[DataMember]
		public String QBCustomerListID
		{
			get { return _QBCustomerListID; }
			set
			{
				if ( propertyChangeChecks( this, _QBCustomerListID, value ) )
				{
					_QBCustomerListID = value;
					afterPropertyChanged(System.Reflection
						.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("QBSupplierListID")]
		[DataMember]
		public String QBSupplierListID
		{
			get { return _QBSupplierListID; }
			set
			{
				if ( propertyChangeChecks( this, _QBSupplierListID, value ) )
				{
					_QBSupplierListID = value;
					afterPropertyChanged(System.Reflection
						.MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		#endregion


		#region AddressGonverter
		/// <summary>
		/// Zero means no site number yet. Add(Boolean) then assigns the next free number through
		/// GenerateSiteRef when the CRM setting is on.
		/// </summary>
		[DataMember]
        [ObjectTree("Site No", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public Int32 SiteNo
        {
            get { return _SiteNo; }
            set
            {
                if ( propertyChangeChecks( this, _SiteNo, value ) )
                {
                    _SiteNo = value;
                    afterPropertyChanged( System.Reflection
                        .MethodBase.GetCurrentMethod().Name );
                }
            }
        }
        #endregion
        /// <summary>
        /// A new instance starts with "&lt;default address&gt;". LoadDataSpecific passes this field
        /// to TBase.AssignValue as the prior value when it reads the Description column.
        /// </summary>
        private string _Description = "<default address>";

		/// <summary>
		/// Built only from the preloaded company fields: for a Person-type company it is surname,
		/// first name and salutation, otherwise _CompanyName. An address not loaded through
		/// PopulateCompany or PreloadCompany has these fields unset.
		/// </summary>
		[CsvImportField("Customer")]
		public String CompanyDisplayName
		{
			get
			{
				if (_CompanyType == TCompany.eCompanyType.Person)
					return FullNameSurnameFirst;
				else
					return CompanyName;
			}
		}

		/// <summary>
		/// Each of these three flags reads Company, which can trigger one company load. With no
		/// company the flag is false.
		/// </summary>
		public Boolean CompanyIsCustomer
		{
			get { return Company != null && Company.Customer; }
		}

		public Boolean CompanyIsSupplier
		{
			get { return Company != null && Company.Supplier; }
		}

		public Boolean CompanyIsOther
		{
			get { return Company != null && Company.Other; }
		}

		public String CompanyName
		{
			get
			{
				return _CompanyName;
			}
		}

		#region Preferred Engineers

		/// <summary>
		/// While _PrefferedEngineers_CACHED is false, each read queries TLinkerAddress for engineer
		/// links on this grouping. Once something sets that flag, the stored list is returned
		/// instead.
		/// </summary>
		private List<TLinkerAddress> _PreferredEngineers;
		[GarroraCacheFlag]
		public Boolean _PrefferedEngineers_CACHED;
		private List<TLinkerAddress> PreferredEngineersLinks
		{
			get
			{
				if (!_PrefferedEngineers_CACHED)
				{
					_PreferredEngineers = TLinkerAddress.GetList(Grouping, TLinkerAddress.eLinkReason.EngineerToAddress);
				}
				return _PreferredEngineers;
			}
			set
			{
				_PreferredEngineers = value;
			}
		}

		/// <summary>
		/// A new list is built on every read, with one TContact (Archived read option) constructed
		/// for each link whose ForeignTable is the contact table. Links to any other table are
		/// skipped.
		/// </summary>
		public List<TContact> PreferedEngineers
		{
			get
			{
				List<TContact> tmpList = new List<TContact>();
				foreach (TLinkerAddress item in PreferredEngineersLinks)
				{
					if (item.ForeignTable == TContact.DatabaseTableName)
					{
						TContact foundAddress = new TContact(item.ForeignID, eReadOptions.Archived);
						tmpList.Add(foundAddress);
					}
				}

				return tmpList;
			}
		}

		#endregion

		/// <summary>
		/// Trim only removes spaces at the ends, so blank middle parts leave inner spaces. For
		/// example, Surname "Smith", FirstName "" and Salutation "Mrs" give "Smith  Mrs" with two
		/// spaces, and all three blank give "".
		/// </summary>
		public String FullNameSurnameFirst
		{
			get
			{
				return (_Surname + " " + _FirstName + " " + _Salutation).Trim();
			}
		}

		public override TBase Root
        {
            get
            {
                return FindRoot
                (
                    typeof(TCompany),
                    typeof(TContact),
                    typeof(TJob),
					typeof(TPurchaseOrder),
					typeof(TInvoice),
					typeof(TPurchaseInvoice),
                    typeof(TQuote),
					typeof(TIncidentItem),
                    typeof(TProject),
					typeof(TSalesOrder),
                    typeof(TCredit),
                    typeof(TProductLocation),
                    typeof(IHasUserDeliveryAddress)
                );
            }
        }

        /// <summary>
        /// Reference and CountryCode are not passed through GetPrivateData, so they stay visible on
        /// private staff addresses, unlike the address lines.
        /// </summary>
        [GarroraReportOptions(true, true, "Address Reference")]
        [DatabaseFieldName("Reference")]
        [ImportField( "Reference" )]
        [CsvImportField( "Reference" )]
        [DataMember]
        [ObjectTree("Reference", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(String), "Reference", "Reference")]
        public String Reference
        {
            get { return _Reference; }
            set
            {
                if ( propertyChangeChecks( this, _Reference, value ) )
                {
                    _Reference = value;
                    afterPropertyChanged( System.Reflection
                        .MethodBase.GetCurrentMethod().Name );
                }
            }
        }

        /// <summary>
        /// The getter masks the value through GetPrivateData, but the setter compares and stores
        /// the raw field. A read never changes the stored value; only writing a masked text back
        /// would.
        /// </summary>
        [GarroraReportOptions(true, true, "Line 1")]
        [DatabaseFieldName("Line1")]
        [ImportField("Line1")]
        [CsvImportField("Line1")]
        [DataMember]
        [ObjectTree("Line1", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(String), "Line1", "Line1")]
        public String Line1
        {
            get { return GetPrivateData(_Line1); }
            set
            {
				if ( propertyChangeChecks( this, _Line1, value ) )
                {
					_Line1 = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        [GarroraReportOptions(true, true, "Line 2")]
        [DatabaseFieldName("Line2")]
        [ImportField("Line2")]
        [CsvImportField("Line2")]
        [DataMember]
        [ObjectTree("Line2", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(String), "Line2", "Line2")]
        public String Line2
        {
            get { return GetPrivateData(_Line2); }
            set
            {
				if ( propertyChangeChecks( this, _Line2, value ) )
                {
					_Line2 = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        [GarroraReportOptions(true, true, "Line 3")]
        [DatabaseFieldName("Line3")]
        [ImportField("Line3")]
        [CsvImportField("Line3")]
        [DataMember]
        [ObjectTree("Line3", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(String), "Line3", "Line3")]
        public String Line3
        {
            get { return GetPrivateData(_Line3); }
            set
            {
				if ( propertyChangeChecks( this, _Line3, value ) )
                {
					_Line3 = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        [ObjectTree("Town", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Town")]
        [DatabaseFieldName("Town")]
        [ImportField("Town")]
        [CsvImportField("Town")]
        [DataMember]
        [PCNProperty(typeof(String), "Town", "Town")]
        public String Town
        {
            get { return GetPrivateData(_Town); }
            set
            {
				if ( propertyChangeChecks( this, _Town, value ) )
                {
					_Town = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        [ObjectTree("County", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "County")]
        [DatabaseFieldName("County")]
        [ImportField("County")]
        [CsvImportField("County")]
        [DataMember]
        [PCNProperty(typeof(String), "County", "County")]
        public String County
        {
            get { return GetPrivateData(_County); }
            set
            {
				if ( propertyChangeChecks( this, _County, value ) )
                {
					_County = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        [ObjectTree("Postcode", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Postcode")]
        [DatabaseFieldName("Postcode")]
        [ImportField("Postcode")]
        [CsvImportField("Postcode")]
        [DataMember]
        [PCNProperty(typeof(String), "Postcode", "Postcode")]
        public String Postcode
        {
            get { return GetPrivateData(_Postcode); }
            set
            {
				if ( propertyChangeChecks( this, _Postcode, value ) )
                {
					_Postcode = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// A changed code drops the cached TCountry and clears Country_CACHED, so the next Country
        /// read looks up the new code.
        /// </summary>
        [ObjectTree("Country Code", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Country Code")]
        [DatabaseFieldName("CountryCode")]
        [ImportField("Country")]
        [CsvImportField("Country")]
        [DataMember]
        [PCNProperty(typeof(String), "Country Code", "CountryCode", DropDownSpec = "COUNTRY_CODE_DROPDOWN")]
        public String CountryCode
        {
            get { return _CountryCode; }
            set
            {
				if ( propertyChangeChecks( this, _CountryCode, value ) )
                {
					_CountryCode = value;
					this._Country = null;
					Country_CACHED = false;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// Returns an empty string, never null, when there is no code, no country is found, or the
        /// country has no description.
        /// </summary>
        [ObjectTree("Country", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Country")]
        public String CountryDescription
        {
            get
            {
                if (Country == null) {return ""; };
                if (Country.Description == null) { return ""; };
                return Country.Description;
            }
        }

		/// <summary>
		/// Looks up the TCountry by code once per cache cycle, and a null or empty code caches
		/// null. The getter resets _Country on that first load, so an object given to the setter
		/// before then is replaced. The setter also leaves CountryCode unchanged.
		/// </summary>
		[GarroraCacheFlag]
		public Boolean Country_CACHED;
		private TCountry _Country;
        public TCountry Country
        {
            get
            {
				if (!Country_CACHED)
				{
					_Country = null;
					if (_CountryCode != null && _CountryCode != "")
					{
						_Country = new TCountry(this.CountryCode, TCountry.eCountryQueryType.code);
					}
					Country_CACHED = true;
				}
                return _Country;
            }
            set
			{
				_Country = value;
			}
        }

        /// <summary>
        /// True when AddressText is null or empty. ToString never reads AddressText, so this flag
        /// has no effect on formatting.
        /// </summary>
        public Boolean IsTextAddress
        {
            get { return _AddressText == null || _AddressText == ""; }
        }

        [DatabaseFieldName("AddressText")]
        [DataMember]
        public String AddressText
        {
            get { return _AddressText; }
            set
            {
				if ( propertyChangeChecks( this, _AddressText, value ) )
				{
					_AddressText = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// Lat and Lng are stored as strings. LatLngLastModified dates them, and GeocodeExpired
        /// uses that date to decide whether NonExpiredLat and NonExpiredLng hand them out.
        /// </summary>
        [DatabaseFieldName("Lat")]
        [DataMember]
        public String Lat
        {
            get { return _Lat; }
            set
            {
				if ( propertyChangeChecks( this, _Lat, value ) )
				{
					_Lat = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        [DatabaseFieldName("Lng")]
        [DataMember]
        public String Lng
        {
            get { return _Lng; }
            set
            {
				if ( propertyChangeChecks( this, _Lng, value ) )
				{
					_Lng = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        [DatabaseFieldName("LatLngLastModified")]
        [DataMember]
        public DateTime? LatLngLastModified
        {
            get { return _LatLngLastModified; }
            set
            {
				if ( propertyChangeChecks( this, _LatLngLastModified, value ) )
				{
					_LatLngLastModified = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// The stored latitude while its geocode is younger than TConst.GoogleMaps.GeocodeExpiryDays,
        /// else the text "null" (for the map script), as for a blank one.
        /// </summary>
        public string NonExpiredLat()
        {
            return GeocodeExpired() || string.IsNullOrWhiteSpace(Lat) ? "null" : Lat;
        }

        /// <summary>The stored longitude while its geocode has not expired, else "null" (see NonExpiredLat).</summary>
        public string NonExpiredLng()
        {
            return GeocodeExpired() || string.IsNullOrWhiteSpace(Lng) ? "null" : Lng;
        }

        /// <summary>
        /// Counts a missing date as expired. For example, if GeocodeExpiryDays were 30, a geocode
        /// stamped 31 days ago gives a date 30 days on that is still before now, so it is expired;
        /// one stamped 10 days ago is not.
        /// </summary>
        private bool GeocodeExpired()
        {
            return !LatLngLastModified.HasValue || LatLngLastModified.Value.AddDays(TConst.GoogleMaps.GeocodeExpiryDays) < DateTime.Now;
        }

        /// <summary>
        /// ForeignID and ForeignTable name the owner row. UpdateSpecific overwrites both from
        /// CompanyID, ContactID or StaffID before saving. LoadDataSpecific works back from them
        /// only to CompanyID, and only for company owners.
        /// </summary>
        [DataMember]
        public Int32 ForeignID
        {
            get { return _ForeignID; }
            set
            {
				if ( propertyChangeChecks( this, _ForeignID, value ) )
				{
					_ForeignID = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
			}
        }

        [DatabaseFieldName("ForeignTable")]
        [DataMember]
        public String ForeignTable
        {
            get { return _ForeignTable; }
            set
            {
				if ( propertyChangeChecks( this, _ForeignTable, value ) )
                {
					_ForeignTable = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// Loads the invoice company with the Archived option once per cache cycle, and a missing
        /// record leaves null. The setter stores the object, copies its ID into the tracked
        /// InvoiceCompanyID and marks the cache valid. It reads value.ID, so it needs a non-null
        /// company.
        /// </summary>
        private TCompany _InvoiceCompany;
        public Boolean InvoiceCompany_CACHED;
        public TCompany InvoiceCompany
        {
            get
            {
                if (!InvoiceCompany_CACHED)
                {
                    if (InvoiceCompanyID.HasValue)
                    {
                        this._InvoiceCompany = null;
                        try
                        {
                            if (InvoiceCompanyID.HasValue)
                            {
                                this._InvoiceCompany = new TCompany(InvoiceCompanyID.Value, eReadOptions.Archived);
                            }
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    InvoiceCompany_CACHED = true;
                }
                return _InvoiceCompany;
            }
            set
            {
                _InvoiceCompany = value;
                InvoiceCompanyID = value.ID;
                InvoiceCompany_CACHED = true;
            }
        }

        /// <summary>
        /// Loads the company named by CompanyID with the Any_USE_WITH_CARE option;
        /// RecordNotFoundException leaves null. The CompanyID setter clears Company_CACHED, so the
        /// next read follows a new ID. When CompanyID is null, no load is attempted.
        /// </summary>
        private TCompany _Company;
        public Boolean Company_CACHED;
		[ObjectTree_PCNContexted("Company", ePCNContext.Address_Company, "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty( typeof( TCompany ), "Company", "Company", Context = ePCNContext.Address_Company )]
        public TCompany Company
        {
            get
            {
                if (!Company_CACHED)
                {
                    if ( CompanyID.HasValue )
                    {
						_Company = null;
						try
						{
							_Company = new TCompany(CompanyID.Value, eReadOptions.Any_USE_WITH_CARE);
						}
						catch (RecordNotFoundException)
						{
						}
					}
					Company_CACHED = true;
                }

                return _Company;
            }
        }

        /// <summary>
        /// Unlike Company, this follows ForeignID and ForeignTable, not ContactID. A ContactID set
        /// since loading has no effect here until UpdateSpecific copies it into ForeignID on save.
        /// </summary>
        private TContact _Contact;
        public Boolean Contact_CACHED;
		[ObjectTree_PCNContexted("Contact", ePCNContext.Address_Contact, "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty( typeof( TContact ), "Contact", "Contact", Context = ePCNContext.Address_Contact  )]
        public TContact Contact
        {
            get
            {
                if (!Contact_CACHED)
                {
                    if (ForeignID > 0 && ForeignTable == TContact.DatabaseTableName)
                    {
                        _Contact = null;
                        try
                        {
                            _Contact = new TContact(ForeignID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    Contact_CACHED = true;
                }
                return _Contact;
            }
        }

        string GetNthLine(int lineNum)
        {
            lineNum--;
            string[] lines = System.Text.RegularExpressions.Regex.Split(this.AddressMultiLine, "\r\n");
            if (lineNum < lines.Length)
            {
                return lines[lineNum];
            }
            return "";
        }

        /// <summary>
        /// Each of CompactAddressLine1 to 7 formats and splits AddressMultiLine again, so reading
        /// all seven builds the address text seven times.
        /// </summary>
        public string CompactAddressLine1
        {
            get
            {
                return GetNthLine(1);
            }
        }

        public string CompactAddressLine2
        {
            get
            {
                return GetNthLine(2); 
            }
        }

        public string CompactAddressLine3
        {
            get
            {
                return GetNthLine(3);
            }
        }

        public string CompactAddressLine4
        {
            get
            {
                return GetNthLine(4);
            }
        }

        public string CompactAddressLine5
        {
            get
            {
                return GetNthLine(5);
            }
        }

        public string CompactAddressLine6
        {
            get
            {
                return GetNthLine(6);
            }
        }

        public string CompactAddressLine7
        {
            get
            {
                return GetNthLine(7);
            }
        }

        /// <summary>
        /// Reads Company and loads it if needed, so unlike CompanyDisplayName it does not depend on
        /// preloaded name fields. Returns an empty string when there is no company.
        /// </summary>
        [GarroraReportOptions(true, false, "Company")]
        public string CompanyName_ForReports
        {
            get
            {
                if (Company == null)
                {
                    return "";
                }
                return this.Company.DisplayName;
            }
        }

        /// <summary>
        /// This flag is not change-tracked and is not among the columns UpdateSpecific saves, so it
        /// exists only in memory.
        /// </summary>
        private Boolean _UseForRouting;
        public Boolean UseForRouting
        {
            get { return _UseForRouting; }
            set { _UseForRouting = value; }
        }

        /// <summary>
        /// Not change-tracked: setting it only drops the cached Company. It reaches the database
        /// through UpdateSpecific, which copies a positive value into ForeignID with the company
        /// table name.
        /// </summary>
        public Int32? CompanyID
        {
            get { return _CompanyID; }
            set
            {
                this.Company_CACHED = false;
                _CompanyID = value;
            }
        }

        [DataMember]
        public Int32? InvoiceCompanyID
        {
            get { return _InvoiceCompanyID; }
            set
            {
				if ( propertyChangeChecks( this, _InvoiceCompanyID, value ) )
                {
					_InvoiceCompanyID = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// Saved only through ForeignID. In UpdateSpecific a positive StaffID is applied last, so
        /// it wins over ContactID and CompanyID, and it is stored with the contact table name.
        /// </summary>
        public Int32? StaffID
        {
            get { return _StaffID; }
            set
            {
				if ( propertyChangeChecks( this, _StaffID, value ) )
				{
					_StaffID = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        public Int32? ContactID
        {
            get { return _ContactID; }
            set
            {
				if ( propertyChangeChecks( this, _ContactID, value ) )
				{
					_ContactID = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// Stored flag on this address. MainContact and InvoiceContact below are separate: they
        /// come from the flags on the linked contacts, not from this value.
        /// </summary>
        [PCNProperty( typeof( Boolean ), "Main Address", "MainAddress",
            Context = ePCNContext.Address_Company, DropDownSpec = "BOOLEAN_YESNO_DROPDOWN" )]
        [ImportField( "Main Address" )]
        [CsvImportField("Main Address")]
        [ObjectTree_PCNContexted("Main Address", ePCNContext.Address_Company, "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DataMember]
        public Boolean MainAddress
        {
            get { return _MainAddress; }
            set
            {
				if ( propertyChangeChecks( this, _MainAddress, value ) )
				{
					_MainAddress = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
			}
        }

        /// <summary>
        /// Returns an empty string when no linked contact is flagged as the invoice contact.
        /// </summary>
        [GarroraReportOptions(true, false, "Invoice Contact")]
        public string InvoiceContactName
        {
            get
            {
                if (this.InvoiceContact == null)
                {
                    return "";
                }
                return this.InvoiceContact.DisplayName;
            }
        }

        /// <summary>
        /// Returns the first live contact with InvoiceAddressContact set. Reading it loads
        /// Contacts, and through them ContactLinks, when they are not cached yet.
        /// </summary>
        [ObjectTree_PCNContexted("Invoice Contact", ePCNContext.Address_Company, "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact InvoiceContact
        {
            get
            {
                return this.Contacts.Find(o => o.InvoiceAddressContact);
            }
        }

        /// <summary>
        /// Returns an empty string when no linked contact is flagged as the main contact.
        /// </summary>
        [GarroraReportOptions(true, true, "Main Contact")]
        public string MainContactName
        {
            get
            {
                if (this.MainContact == null)
                {
                    return "";
                }
                return this.MainContact.DisplayName;
            }
        }

        /// <summary>
        /// Returns the first live contact with MainAddressContact set. It loads Contacts the same
        /// way InvoiceContact does.
        /// </summary>
        [ObjectTree_PCNContexted("Main Contact", ePCNContext.Address_Company, "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact MainContact
        {
            get
            {
                return this.Contacts.Find(o => o.MainAddressContact);
            }
        }

        [ImportField( "Invoice Address" )]
        [CsvImportField("Invoice Address")]
        [ObjectTree_PCNContexted("Invoice Address", ePCNContext.Address_Company, "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty( typeof( Boolean ), "Invoice Address", "InvoiceAddress",
            Context = ePCNContext.Address_Company, DropDownSpec = "BOOLEAN_YESNO_DROPDOWN" )]
        [DataMember]
        public Boolean InvoiceAddress
        {
            get { return _InvoiceAddress; }
            set
            {
				if ( propertyChangeChecks( this, _InvoiceAddress, value ) )
                {
					_InvoiceAddress = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
            }
        }

        /// <summary>
        /// Company display name first, then the address lines with postcode and without country.
        /// With no company, only the address is returned.
        /// </summary>
        public String CompanyAndAddressMultiLine
        {
            get
            {
                return ToString(eAddressFormat.MultiLine, false, true, true, false);
            }
        }

        /// <summary>
        /// The empty setter gives the data contract serializer a set accessor for this computed
        /// member; any incoming value is discarded.
        /// </summary>
        [ObjectTree("Address MultiLine", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DataMember]
        public String AddressMultiLine
        {
            get
            {
                return ToString( eAddressFormat.MultiLine, false );
            }
            set { }
        }

        [ObjectTree("Address MultiLine (with Country)", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DataMember]
        public String AddressMultiLineWithCountry
        {
            get
            {
                return ToString(eAddressFormat.MultiLine, false, false, true, true);
            }
            set { }
        }

        /// <summary>
        /// Serialized under the name AddressDescription. The getter masks through GetPrivateData,
        /// and ToString reads this property when includeDescription is true, so the description
        /// prefix is masked too.
        /// </summary>
        [ObjectTree("Description", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DatabaseFieldName("Description")]
        [ImportField( "Description" )]
        [CsvImportField( "Description" )]
        [DataMember( Name = "AddressDescription" )]
        [GarroraReportOptions(true, false, "Description")]
        [PCNProperty(typeof(String), "Description", "Description")]
        public String Description
        {
            get
            {
                return GetPrivateData( _Description );
            }
            set
            {
				if ( propertyChangeChecks( this, _Description, value ) )
				{
					_Description = value;
					afterPropertyChanged( System.Reflection
						.MethodBase.GetCurrentMethod().Name );
				}
			}
        }

        [ObjectTree("Address One Line", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public String AsText
        {
            get
            {
                return ToString(eAddressFormat.SingleLine, false);
            }
        }

        [ObjectTree("Address MultiLine (With Description)", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public String DescriptionAndAddress
        {
            get
            {
                return ToString(eAddressFormat.MultiLine, true);
            }
        }

        [ObjectTree("Address One Line (With Description)", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public String DescriptionAndAddressOneLine
        {
            get
            {
                return ToString(eAddressFormat.SingleLine, true);
            }
        }

        /// <summary>
        /// With no company the null-conditional gives an empty name, so the text starts with "[] ".
        /// </summary>
        public String CompanyNameDescriptionAndAddressOneLine
        {
            get
            {
                return "[" + this.Company?.Description + "] " + ToString(eAddressFormat.SingleLine, true);
            }
        }

        /// <summary>
        /// Rebuilt from the three masked lines on every read and joined with single spaces without
        /// trimming, so blank lines leave extra spaces. A value given to the setter is overwritten
        /// by the next read.
        /// </summary>
        private String _AddressLines;
        public String AdddressLines
        {
            get
            {
                _AddressLines = this.Line1 + " " + this.Line2 + " " + this.Line3;
                return _AddressLines;
            }
            set { _AddressLines = value; }
        }

        /// <summary>
        /// Set once GetPrivateData has asked TContact to prepare its private data cache, so that
        /// call happens at most once per instance.
        /// </summary>
        public Boolean PrivateDataCachedChecked;

        /// <summary>
        /// Returns the value unchanged for any address not flagged PrivateStaffAddress. Otherwise
        /// it makes sure TContact has prepared its caches (once per instance) before checking them
        /// below.
        /// </summary>
        String GetPrivateData( string value )
        {
            if ( PrivateStaffAddress == false )
                return value;

            if ( !PrivateDataCachedChecked )
            {
                TContact.CheckPrivateDataCache();
                PrivateDataCachedChecked = true;
            }

            // The value is hidden only when all three tests hold: the current user's effective
            // privileges lack ViewPrivateStaffData, they also lack ManageStaff, and this grouping
            // is in the connection's staff-address cache. If any test fails, the value comes back
            // unchanged.
            if ( !TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific[ "TPrivilege_EffectivePrivsThisUser" ]
                .Cache.ContainsKey( TConst.ePriv.ViewPrivateStaffData.ToString() ) )
                if ( !TContext.Current.ConnectionSpecificData.XObjectCache_UserSpecific[ "TPrivilege_EffectivePrivsThisUser" ]
                    .Cache.ContainsKey( TConst.ePriv.ManageStaff.ToString() ) )
                    if ( TContext.Current.ConnectionSpecificData.XObjectCache_ConnectionSpecific[ "TContact_STAFF_Addresses" ]
                        .Cache.ContainsKey( Grouping ) )
                        return "<private>";

            return value;
        }

        #region IBaseData Members

        /// <summary>
        /// Single line with no description, company or postcode. The next property is the same but
        /// adds the description prefix.
        /// </summary>
        public String AddressOneLineExcludingPostcode
        {
            get { return ToString(eAddressFormat.SingleLine, false, false, false, false); }
        }

        [GarroraReportOptions(false, false, "Address")]
        public String AddressAndDescriptionOneLineExcludingPostcode
        {
            get { return ToString(eAddressFormat.SingleLine, true, false, false, false); }
        }

        [DataMember]
        public String AddressOneLine
        {
            get
            {
                return ToString(eAddressFormat.SingleLine, false);
            }
            set { }
        }

        /// <summary>
        /// Single line with the description prefix, so a described address reads, for example,
        /// "Head Office : " followed by its lines.
        /// </summary>
        public override String DisplayName
        {
            get { return ToString(eAddressFormat.SingleLine, true); }
        }
        #endregion

        /// <summary>
        /// Every ToString overload ends at the five-argument form. Here that means single line, no
        /// description, no company, with postcode and without country.
        /// </summary>
        public override String ToString()
        {
            return ToString(eAddressFormat.SingleLine, false);
        }

        public String ToString( eAddressFormat format )
        {
            return ToString(format, false);
        }

        public String ToString( eAddressFormat format, Boolean includeDescription )
        {
            return ToString(format, includeDescription, false, true, false);
        }

        public String ToString( eAddressFormat format, Boolean includeDescription, Boolean includeCoName,
                Boolean includePostcode = true, Boolean includeCountry = false )
        {
            System.Text.StringBuilder s;
            s = new System.Text.StringBuilder();
            String sep;

            // Only HtmlMultiLine and SingleLine get their own separators; MultiLine and any other
            // format use CRLF, which is what GetNthLine splits on.
            switch ( format )
            {
                case eAddressFormat.HtmlMultiLine:
                    sep = "<br/>";
                    break;
                case eAddressFormat.SingleLine:
                    sep = ", ";
                    break;
                default:
                    sep = "\r\n";
                    break;
            }

			// The company name is added first without a separator argument, and reading Company
			// may load it.
			if (includeCoName && this.Company != null)
			{
				s.AppendIfNotBlank(this.Company.DisplayName);
			}

			// In single-line form Line1 goes through the one-argument AppendIfNotBlank, as the
			// company name does. Every later part is given the separator.
			if (format == eAddressFormat.SingleLine)
                s.AppendIfNotBlank(_Line1);
            else
                s.AppendIfNotBlank(_Line1, sep);

            s.AppendIfNotBlank(_Line2, sep);
            s.AppendIfNotBlank(_Line3, sep);
            s.AppendIfNotBlank(_Town, sep);
            s.AppendIfNotBlank(_County, sep);
            if (includePostcode)
            {
                s.AppendIfNotBlank(_Postcode, sep);
            }
            // The country is added only when it is asked for and a TCountry is found for the code;
            // reading Country may trigger that lookup.
            if (includeCountry && this.Country != null)
            {
                s.AppendIfNotBlank(this.Country.Description, sep);
            }

            String d = "";

            // The description is read through the masked property. "Head Office" with address text
            // gives "Head Office : " followed by the address; with nothing else it is just "Head
            // Office", with no separator.
            if (includeDescription && !String.IsNullOrWhiteSpace(this.Description))
			{
                if (s.Length > 0) //only add the seperator if there is more than the description
                {
                    d = this.Description + " : ";
                }
                else //no seperator so do not add
                {
                    d = this.Description;
                }
            }

            // Masking runs once more on the whole result, so the full text becomes "<private>" for
            // a user who may not see it, even though the description was already masked.
            return GetPrivateData(d + s.ToString());
        }

        private Boolean _IsShared;
        public Boolean IsShared
        {
            get { return false; }
            set
            {
                _IsShared = value;
                IsShared_CACHED = true;
            }            
        }
        /// <summary>
        /// MemberwiseClone copies field values only, so the clone shares every cached list and
        /// loaded related object with this instance.
        /// </summary>
        public TAddress CloneShallow()
        {
            return (TAddress)this.MemberwiseClone();
        }

        [GarroraCacheFlag]
        public Boolean IsShared_CACHED;

        /// <summary>
        /// Every row that shares this address's grouping, as returned by GetListOfAddressHistory,
        /// loaded on the first read.
        /// </summary>
        [GarroraCacheFlag]
        public Boolean AddressHistory_CACHED;
        List<TAddress> _AddressHistory;
        public List<TAddress> AddressHistory
        {
            get
            {
                Utils.DebugGetter(AddressHistory_CACHED, _ID, "TAddress.AddressHistory");

                if (AddressHistory_CACHED)
                    return _AddressHistory;

                _AddressHistory = GetListOfAddressHistory(_Grouping);
                AddressHistory_CACHED = true;
                return _AddressHistory;
            }
        }

        /// <summary>
        /// CylinderItems filters in-memory deletions out of the cached full list. The full list
        /// keeps them so UpdateSpecific can delete the marked items on save.
        /// </summary>
        [GarroraCacheFlag]
        public Boolean CylinderItems_CACHED;
        List<TCylinder> _CylinderItemsIncludingDeleted;
        public List<TCylinder> CylinderItems
        {
            get
            {
                return CylinderItemsIncludingDeleted.FindAll( o => o.InMemoryDeleted == false );
            }
        }
        public List<TCylinder> CylinderItemsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(CylinderItems_CACHED, _ID, "TAddress.CylinderItemsIncludingDeleted");

                if (CylinderItems_CACHED)
                    return _CylinderItemsIncludingDeleted;

                _CylinderItemsIncludingDeleted = TCylinder.GetList(_Grouping, this);
                CylinderItems_CACHED = true;
                return _CylinderItemsIncludingDeleted;
            }
            set { this._CylinderItemsIncludingDeleted = value; }
        }

        /// <summary>
        /// Contact items are loaded by grouping and table name with this address as owner. The
        /// setter of ContactItemsIncludingDeleted ignores its value; Mobile, Telephone and the
        /// other setters change the cached list in place instead.
        /// </summary>
        [GarroraCacheFlag]
        public Boolean ContactItemsIncludingDeleted_CACHED;
        List<TContactItem> _ContactItemsIncludingDeleted;
        public List<TContactItem> ContactItems
        {
            get
            {
                return ContactItemsIncludingDeleted.FindAll( o => o.InMemoryDeleted == false );
            }
        }
        public List<TContactItem> ContactItemsIncludingDeleted
        {
            get
            {
                if (ContactItemsIncludingDeleted_CACHED)
                    return _ContactItemsIncludingDeleted;

                _ContactItemsIncludingDeleted = TContactItem.GetList(Grouping, _databaseTableName, this);
                ContactItemsIncludingDeleted_CACHED = true;
                return _ContactItemsIncludingDeleted;
            }
            set { }
        }

        /// <summary>
        /// Guards SetDefaultValues so the display defaults are worked out only once per instance.
        /// </summary>
        Boolean setDefaultsCalled = false;
        [GarroraCacheFlag]
        public Boolean OwnerName_CACHED;
        /// <summary>
        /// Filled either by the OwnerName getter or, during a preloaded GetList, by LoadPreload,
        /// each of which also sets OwnerName_CACHED.
        /// </summary>
        private String _OwnerName;

        /// <summary>
        /// The getter formats the mobile item text from the live contact items and the three
        /// display slots. The setter calls the parameterless propertyChangeChecks, then updates or
        /// adds the item, then reports the change as "set_Mobile".
        /// </summary>
        [CsvImportField("Mobile")]
        public String Mobile
        {
            get { return TContact.GetContactItemText(eContactMethod.Mobile, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3); }
            set { 
                propertyChangeChecks();
                ContactItemSetter(value, eContactMethod.Mobile);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        /// <summary>
        /// The label getter asks TContactItem by this address's ID rather than reading the cached
        /// list that the setter edits.
        /// </summary>
        public String MobileLabel
        {
            get { return TContactItem.GetDefaultDescription(this._ID, eContactMethod.Mobile); }
            set { 
                propertyChangeChecks();
                ContactItemLabelSetter(value, eContactMethod.Mobile);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        /// <summary>
        /// Works like Mobile, for telephone items.
        /// </summary>
        [CsvImportField("Tel")]
        public String Telephone
        {
            get { return TContact.GetContactItemText(eContactMethod.Telephone, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3); }
            set { 
                propertyChangeChecks();
                ContactItemSetter(value, eContactMethod.Telephone);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        public String TelephoneLabel
        {
            get { return TContactItem.GetDefaultDescription(this._ID, eContactMethod.Telephone); }
            set { 
                propertyChangeChecks();
                ContactItemLabelSetter(value, eContactMethod.Telephone);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        /// <summary>
        /// Works like Mobile, for fax items.
        /// </summary>
        [CsvImportField("Fax")]
        public String Fax
        {
            get { return TContact.GetContactItemText(eContactMethod.Fax, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3); }
            set { 
                propertyChangeChecks();
                ContactItemSetter(value, eContactMethod.Fax);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        public String FaxLabel
        {
            get { return TContactItem.GetDefaultDescription(this._ID, eContactMethod.Fax); }
            set { 
                propertyChangeChecks();
                ContactItemLabelSetter(value, eContactMethod.Fax);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        /// <summary>
        /// Works like Mobile, for email items.
        /// </summary>
        [CsvImportField("Email")]
        public String EmailAddress
        {
            get { return TContact.GetContactItemText(eContactMethod.Email, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3); }
            set { 
                propertyChangeChecks();
                ContactItemSetter(value, eContactMethod.Email);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        public String EmailAddressLabel
        {
            get { return TContactItem.GetDefaultDescription(this._ID, eContactMethod.Email); }
            set { 
                propertyChangeChecks();
                ContactItemLabelSetter(value, eContactMethod.Email);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); }
        }

        /// <summary>
        /// Works like Mobile, for website items.
        /// </summary>
        [CsvImportField("Website")]
        public String URL
        {
            get { return TContact.GetContactItemText(eContactMethod.URL, ContactItems, ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3); }
            set { 
                propertyChangeChecks();
                ContactItemSetter(value, eContactMethod.URL);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        public String URLLabel
        {
            get { return TContactItem.GetDefaultDescription(this._ID, eContactMethod.URL); }
            set { 
                propertyChangeChecks();
                ContactItemLabelSetter(value, eContactMethod.URL);
                afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name); 
            }
        }

        /// <summary>
        /// If an item of this contact method already exists, the label goes on the default item of
        /// that method. Otherwise a new item is added only for a non-null value.
        /// </summary>
        private void ContactItemLabelSetter(string value, eContactMethod contactMethod)
        {
            if (ContactItems != null && ContactItems.Count > 0 && ContactItems.Find(o => o.ContactType == contactMethod) != null)
            {
                InsertDescription(ref _ContactItemsIncludingDeleted, value, contactMethod);
            }
            else if (value != null)
            {
                this.ContactItemsIncludingDeleted.Add(new TContactItem("", value, contactMethod, true));
            }
        }

        /// <summary>
        /// When a live item of this method exists, its default (or first) item gets the value.
        /// Otherwise a new default item built from the value is added. A null value with no
        /// existing item adds nothing.
        /// </summary>
        private void ContactItemSetter(string value, eContactMethod contactMethod)
        {
            if (ContactItems != null && ContactItems.Count > 0 && ContactItems.Find(o => o.ContactType == contactMethod) != null)
            {
                InsertValue(ref _ContactItemsIncludingDeleted, value, contactMethod);
            }
            else if (value != null)
            {
                this.ContactItemsIncludingDeleted.Add(new TContactItem(value, "", contactMethod, true));
            }
        }

        /// <summary>
        /// By the time this runs, the ContactItems check in the caller has loaded the list, so the
        /// field is non-null. The chosen item is marked Default, so later lookups pick it first.
        /// </summary>
        private void InsertValue(ref List<TContactItem> privateList, string value, eContactMethod contactMethod)
        {
            int i = GetIndexOfDefault(ref privateList, contactMethod);
            privateList[i].Value = value;
            privateList[i].Default = true;
        }

        private void InsertDescription(ref List<TContactItem> privateList, string value, eContactMethod contactMethod)
        {
            int i = GetIndexOfDefault(ref privateList, contactMethod);
            privateList[i].Description = value;
            privateList[i].Default = true;
        }

        /// <summary>
        /// FindIndex gives -1 when no item of the method is default; that maps to the first item of
        /// the method, so the list must hold one when this is called.
        /// </summary>
        private int GetIndexOfDefault(ref List<TContactItem> privateList, eContactMethod contactMethod)
        {
            // Example: with items [Email deleted and default, Email live and not default], the
            // first search skips the deleted one and returns -1, and the second returns index 1.
            int defaultItem = privateList.FindIndex(o => o.ContactType == contactMethod && o.InMemoryDeleted == false && o.Default == true);
            if (defaultItem < 0)
                defaultItem = privateList.FindIndex(o => o.ContactType == contactMethod && o.InMemoryDeleted == false);

            return defaultItem;
        }

        /// <summary>
        /// Returns the grouping of the row with this ID, or the ID itself when the query gives
        /// null. For example, ID 12 with no matching row returns 12.
        /// </summary>
        public static Int32 GetGrouping(Int32 ID)
        {
            Int32? grouping;
			grouping = Sql.ExecuteGetFirstValue(Sql.Format("select [grouping] from [address] where id = {0}", ID));
            if (grouping == null)
                return ID;
            return (Int32)grouping;
        }

        /// <summary>
        /// Single quotes are doubled so the text fits inside the quoted SQL literal, for example
        /// "O'Brien House" becomes "O''Brien House". Returns 0 when no current-version row matches,
        /// otherwise the first ID found.
        /// </summary>
        public static Int32 GetIDForDescription(String desc)
        {
            String sql = "";
            desc = desc.Replace("'", "''");
            sql = Sql.Format("select ID from [Address] where [CurrentVersion]={true} and [Description] = '{0}' {!dad}", desc);
            if (sql != "")
            {
                Int32? id = Sql.ExecuteGetFirstValue(sql);
                if (id == null)
                    return 0;
                return id.Value;
            }
            return 0;
        }

        /// <summary>
        /// Same as GetIDForDescription, but limited to addresses owned by the given company.
        /// </summary>
        public static Int32 GetIDForDescriptionWithCompany(String desc, Int32 companyId)
        {
            String sql = "";
            desc = desc.Replace("'", "''");
            sql = Sql.Format("select ID from [Address] where [CurrentVersion]={true} and [Description] = '{0}' and [ForeignTable] = '[Company]' and [ForeignId] = {1} {!dad}", desc, companyId);
            if (sql != "")
            {
                Int32? id = Sql.ExecuteGetFirstValue(sql);
                if (id == null)
                    return 0;
                return id.Value;
            }
            return 0;
        }

        /// <summary>
        /// Same as GetIDForDescription, but limited to company-owned addresses of any company.
        /// </summary>
        public static Int32 GetIDForDescription_CompanySiteOnly(String desc)
        {
            String sql = "";
            desc = desc.Replace("'", "''");
            sql = Sql.Format("select ID from [Address] where [CurrentVersion]={true} and [Description] = '{0}' and [ForeignTable] = '[Company]' {!dad}", desc);
            if (sql != "")
            {
                Int32? id = Sql.ExecuteGetFirstValue(sql);
                if (id == null)
                    return 0;
                return id.Value;
            }
            return 0;
        }

        /// <summary>
        /// A null or empty reference returns 0 without running a query.
        /// </summary>
        public static Int32 GetIDForReference(String reference)
        {
            if (String.IsNullOrEmpty(reference))
                return 0;

            reference = reference.Replace("'", "''");
            Int32? id = Sql.ExecuteGetFirstValue(Sql.Format("select ID from [Address] where [CurrentVersion]={true} and [Reference] = '{0}' {!dad}", reference));
            if (id == null)
                return 0;
            return id.Value;
        }

        public static Int32 GetIDForReference_CompanySiteOnly(String reference)
        {
            if (String.IsNullOrEmpty(reference))
                return 0;

            reference = reference.Replace("'", "''");
            Int32? id = Sql.ExecuteGetFirstValue(Sql.Format("select ID from [Address] where [CurrentVersion]={true} and [Reference] = '{0}' and [ForeignTable] = '[Company]' {!dad}", reference));
            if (id == null)
                return 0;
            return id.Value;
        }

        public static Int32 GetIDForReferenceWithCompany(String reference, Int32 companyId)
        {
            if (String.IsNullOrEmpty(reference))
                return 0;

            reference = reference.Replace("'", "''");
            Int32? id = Sql.ExecuteGetFirstValue(Sql.Format("select ID from [Address] where [CurrentVersion]={true} and [Reference] = '{0}' and [ForeignTable] = '[Company]' and [ForeignId] = {1} {!dad}", reference, companyId));
            if (id == null)
                return 0;
            return id.Value;
        }

        /// <summary>
        /// Sets the raw company ID without change tracking and without clearing Company_CACHED.
        /// GetList calls it for each row when loading by company owner.
        /// </summary>
        public void SetCompanyInfo(Int32 companyID, Int32 addressID)
        {
            _CompanyID = companyID;
        }

        public void SetContactInfo(Int32 contactID, Int32 addressID)
        {
            _ContactID = contactID;
        }

        /// <summary>
        /// Returns the first current-version address for the owner, read with the Active option. A
        /// query result of 0 (no row) or a record not found on load both give null.
        /// </summary>
        public static TAddress GetAddress(Int32 foreignID, String foreignTable)
        {
            String safeForeignTable = foreignTable?.Replace("'", "''");
            Int32 addressID = Sql.ExecuteGetFirstValue(Sql.Format("select id from address where ForeignID = {0} and ForeignTable = '{1}' AND [CurrentVersion]={true} ", foreignID, safeForeignTable)).GetValueOrDefault();
            TAddress address;
            if (addressID > 0)
            {
                try
                {
                    address = new TAddress(addressID, eReadOptions.Active);
                }
                catch (RecordNotFoundException)
                {
                    address = null;
                }
            }
            else
            {
                return null;
            }
            return address;
        }
        
        #region GetList(s)

        /// <summary>
        /// Every row sharing the grouping, with the query's filter tokens added.
        /// </summary>
        public static List<TAddress> GetListOfAddressHistory(Int32 grouping)
        {
			return GetListSQL(Sql.Format("select * from {0} where [grouping]={1} {!dad} {!draft}", DatabaseTableName, grouping));
        }

        public static List<TAddress> GetListOfAddressesIncludingHistoric()
        {
            return GetListSQL(Sql.Format( "select * from [Address] where 1=1 {!dad}" ));
        }

        /// <summary>
        /// Company-owned addresses that are archived or deleted while their company is live and not
        /// a draft, with company name fields joined in. GetListSQL(sql, true, false) then fills
        /// those fields through PopulateCompany.
        /// </summary>
        public static List<TAddress> GetArchivedAndDeleted()
        {
            String sql = "select {0}.*, [Company].[CompanyName], [Company].[FirstName], [Company].[Surname], [Company].[Salutation], [Company].[RecordType]";
            sql += " FROM {0} INNER JOIN {1} ON {1}.[ID]={0}.[ForeignID] WHERE ([ForeignTable] = '" + TCompany.DatabaseTableName + "')";
            sql += " AND (" + DatabaseTableName + ".[archived]={true} OR " + DatabaseTableName + ".[deleted]={true})";
            sql += " AND ([Company].[archived]={false}) AND ([Company].[deleted]={false}) AND ([Company].[__Draft]={false})";
            sql = Sql.Format(sql, DatabaseTableName, TCompany.DatabaseTableName);
            return GetListSQL(sql, true, false);
        }

        /// <summary>
        /// No filter tokens are added, so every row with this grouping is returned.
        /// </summary>
        public static List<TAddress> GetListForGrouping(Int32 grouping)
        {
            return GetListSQL(Sql.Format("select * from [address] where [grouping] = " + grouping.ToString()));
        }

        /// <summary>
        /// The date is formatted by the current database configuration, so the literal matches the
        /// engine in use.
        /// </summary>
        public static List<TAddress> GetListAfterDate(DateTime afterdate)
        {
            String formattedDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(afterdate);
            return GetListSQL(Sql.Format("select * from [address] where [DateModified] >= " + formattedDate + " {!dad}"));
        }

        public static List<TAddress> GetList()
        {
            return GetList(null, null);
        }

        /// <summary>
        /// Joins Company to company-owned current addresses. The plain CompanyName, FirstName,
        /// Surname, Salutation and RecordType columns are then read by PopulateCompany.
        /// </summary>
        public static List<TAddress> GetList(Boolean preloadCompany)
        {
            if (!preloadCompany)
                return GetList();

            String addressFilter = Sql.Format(" {!dad}", true, DatabaseTableName);
            String companyFilter = Sql.Format(" {!dad}", true, TCompany.DatabaseTableName);
            String sql = "SELECT [Address].*, [Company].[CompanyName], [Company].[FirstName], [Company].[Surname], [Company].[Salutation], [Company].[RecordType]";
            sql += "FROM ([Address] INNER JOIN [Company] on [Company].[ID] = [Address].[ForeignID]) WHERE [Address].[CurrentVersion] = {true} AND [Address].[ForeignTable] = '" + TCompany.DatabaseTableName + "'" + addressFilter + " " + companyFilter;
            return GetListSQL(Sql.Format(sql), true, false);
        }

        /// <summary>
        /// Example: if the highest SiteNo among the rows kept by the filter tokens is 41, this
        /// returns 42; with no such rows MAX gives null and this returns 1.
        /// </summary>
        private Int32 GetNextSiteNo()
        {
            Int32? maxSiteNo = Sql.ExecuteGetFirstValue(Sql.Format("SELECT MAX(SiteNo) FROM [Address] WHERE 1=1 {!archived} {!deleted}"));
            if (maxSiteNo.HasValue)
                return maxSiteNo.Value + 1;
            return 1;
        }

        /// <summary>
        /// Each shorter overload fills in defaults: no event handlers, no preload, no parent,
        /// archived rows excluded, and no customer or supplier filter.
        /// </summary>
        public static List<TAddress> GetList(Int32? foreignID, String foreignTable)
        {
            return GetList(foreignID, foreignTable, (TDataEventContainer)null);
        }

        public static List<TAddress> GetList(Int32? foreignID, String foreignTable, TDataEventContainer deh)
        {
            return GetList(foreignID, foreignTable, deh, false);
        }

        public static List<TAddress> GetList(Int32? foreignID, String foreignTable, TDataEventContainer deh, Boolean preload)
        {
            return GetList(foreignID, foreignTable, deh, preload, null);
        }

        public static List<TAddress> GetList(Int32? foreignID, String foreignTable, TDataEventContainer deh, Boolean preload, TBase parentObject)
        {
            return GetList(foreignID, foreignTable, deh, preload, parentObject, false);
        }

        public static List<TAddress> GetListForTest()
        {
            return GetListSQL(Sql.Format("select * from Address where ForeignTable ='[Company]' {!dad}"));
        }

        /// <summary>
        /// Addresses where either coordinate is null or empty, loaded row by row with LoadData
        /// only.
        /// </summary>
        public static List<TAddress> GetListOfEmptyLatLng()
        {
            List<TAddress> list = new List<TAddress>();
            String sql = Sql.Format("SELECT * FROM [Address] WHERE (Lat IS NULL OR Lng IS NULL ) OR (Lat = '' OR Lng =  '') {!dad}");
            TSuperBase.DbContainer dc = GetListStart(sql, null, null, false);
            while (dc.dataReader.Read())
            {
                TAddress o = new TAddress();
                o.LoadData(dc.dataReader);
                list.Add(o);
            }
            GetListEnd(dc);
            return list;
        }

        /// <summary>
        /// Company-owned rows flagged MainAddress.
        /// </summary>
        public static List<TAddress> GetListOfMainCompanyAddresses()
        {
            String sql = "SELECT * FROM [Address] WHERE [ForeignTable]='" + TCompany.DatabaseTableName + "' AND [MainAddress] = {true} {!dad}";
            sql = Sql.Format(sql);
            return GetListSQL(sql);
        }

        public static List<TAddress> GetList(Int32? foreignID, String foreignTable, TDataEventContainer deh, Boolean preload, TBase parentObject, Boolean includeArchived)
        {
            return GetList(foreignID, foreignTable, deh, preload, parentObject, includeArchived, false, false);
        }

        public static List<TAddress> GetList(Int32? foreignID, String foreignTable, TDataEventContainer deh, Boolean preload, TBase parentObject, Boolean includeArchived, Boolean customersOnly, Boolean suppliersOnly)
        {
            TAddress o = new TAddress();
            List<TAddress> list = new List<TAddress>();
            TSuperBase.DbContainer dc = null;
            Int32 recCount = -1;

            try
            {
                String sql;
                String fromClause = DatabaseTableName;
                String selectClause = "*";
                // With preload, the owner table is inner-joined on ForeignID and ForeignTable. The
                // owner ID comes back as FoundCompanyID or FoundContactID with the other one NULL,
                // which is how LoadPreload tells them apart. Rows with no matching owner are
                // dropped by the join.
                if (preload)
                {
                    selectClause = "[Address].*";
                    if (foreignTable == TCompany.DatabaseTableName)
                    {
                        selectClause += ", {0}.[ID] AS FoundCompanyID, NULL AS FoundContactID, {0}.[CompanyName], {0}.[Salutation], {0}.[FirstName], {0}.[Surname], {0}.[RecordType]";
                    }
                    else if (foreignTable == TContact.DatabaseTableName)
                    {
                        selectClause += ", {0}.[ID] AS FoundContactID, NULL AS FoundCompanyID, {0}.[Salutation], {0}.[FirstName], {0}.[Surname]";
                    }
                    selectClause = String.Format(selectClause, foreignTable);
                    fromClause = "[Address] INNER JOIN {0} ON ({0}.[ID]=[Address].[ForeignID] AND ([Address].[ForeignTable] = '" + foreignTable + "'))";
                    fromClause = String.Format(fromClause, foreignTable);
                }
                else
                {
                    selectClause = "[Address].* ";
                    fromClause = "[Address]";
                }

                // When includeArchived is false, the {!archived} token is added for Sql.Format to
                // expand. The other tokens are added either way.
                String archivedFilter = "";
                if (!includeArchived)
                    archivedFilter = "{!archived}";

                if (!foreignID.HasValue)
                {
                    sql = "select {0} from " + fromClause + " where 1=1 " + archivedFilter + " ";
                    sql += " and [Address].CurrentVersion = {true} ";
                    // The customer and supplier filters name Company table columns, so they need
                    // the Company join that preload with the company table provides.
                    if (customersOnly)
                        sql += " AND " + TCompany.DatabaseTableName + ".[Customer]={true}";
                    if (suppliersOnly)
                        sql += " AND " + TCompany.DatabaseTableName + ".[Supplier]={true}";
                    // When the company table is joined and no owner ID is given, only rows whose
                    // company is not a draft, deleted or archived are kept.
                    if (fromClause.Contains("[Company]"))
                        sql += " AND [Company].[__Draft]={false} AND [Company].[Deleted]={false} AND [Company].[Archived]={false} ";
                    sql += " {!deleted} {!draft} {!queued}";
                    sql = Sql.Format(sql, true, DatabaseTableName, selectClause, TCompany.DatabaseTableName);
                }
                else
                {
                    sql = "select {0} from " + fromClause + " where 1=1 " + archivedFilter + " ";
                    sql += " and [Address].ForeignID = {1} ";
                    sql += " and [Address].ForeignTable = '{2}' ";
                    sql += " and [Address].CurrentVersion = {true} ";
                    if (customersOnly)
                        sql += " AND " + TCompany.DatabaseTableName + ".[Customer]={true}";
                    if (suppliersOnly)
                        sql += " AND " + TCompany.DatabaseTableName + ".[Supplier]={true}";
                    sql += " {!deleted} {!draft} {!queued} ";
                    sql = Sql.Format(sql, true, DatabaseTableName, selectClause, foreignID, foreignTable);
                }

                // recCount stays -1, so the cap check in the loop never stops it early and every
                // row is read.
                dc = GetListStart(sql, null, null, false);

                int i = 0;
                while (dc.dataReader.Read())
                {
                    i++;
                    // Each row gets a new instance. ParentObject and any lock or state handlers
                    // from deh are set before the row is loaded, and deh may be null.
                    o = new TAddress();
                    o.ParentObject = parentObject;
                    if (deh != null)
                    {
                        if (deh.OnLockError != null)
                            o.OnLockError += deh.OnLockError;
                        if (deh.OnStateChange != null)
                            o.OnStateChange += deh.OnStateChange;
                    }
                    o.LoadData(dc.dataReader);
                    if (preload)
                        o.LoadPreload(dc.dataReader);

                    // When an owner ID is given, the raw company or contact ID is set to it, so
                    // OwnerType and Company work even without preload.
                    if (foreignID.HasValue && foreignTable == TCompany.DatabaseTableName)
                        o.SetCompanyInfo(foreignID.Value, o.ID);
                    else if (foreignID.HasValue && foreignTable == TContact.DatabaseTableName)
                        o.SetContactInfo(foreignID.Value, o.ID);

                    list.Add(o);
                    if (i >= recCount && recCount >= 0)
                        break;
                }
            }
            finally
            {
                GetListEnd(dc);
            }

            return list;
        }

        /// <summary>
        /// Reads the owner columns that GetList adds when preload joins the owner table. For a
        /// company it sets the company ID, the main and invoice flags, and an order name built from
        /// the record type and name parts. For a contact it builds the order name from surname and
        /// first name. The name is cached, so OwnerName does not need a query.
        /// </summary>
        protected void LoadPreload(DbDataReader dr)
        {
            if (dr["FoundCompanyID"] != DBNull.Value)
            {
                try
                {
                    _CompanyID = (Int32)dr["FoundCompanyID"];
                    _MainAddress = TBase.AssignValue(_MainAddress, dr["MainAddress"]);
                    _InvoiceAddress = TBase.AssignValue(_InvoiceAddress, dr["InvoiceAddress"]);
                    String recordType = "";
                    String companyName = "";
                    String firstName = "";
                    String surname = "";
                    recordType = TBase.AssignValue(recordType, dr["RecordType"]);
                    companyName = TBase.AssignValue(recordType, dr["CompanyName"]);
                    firstName = TBase.AssignValue(firstName, dr["FirstName"]);
                    surname = TBase.AssignValue(surname, dr["SurName"]);
                    _OwnerName = TCompany.FormatOrderName(TCompany.GetCompanyType(recordType), companyName, firstName, surname);
                    OwnerName_CACHED = true;
                }
                catch (IndexOutOfRangeException ex)
                {
                    TBase.MissingColumnError(DatabaseTableName, ex.Message);
                }
            }
            else if (dr["FoundContactID"] != DBNull.Value)
            {
                try
                {
                    _ContactID = (Int32)dr["FoundContactID"];
                    String firstName = "";
                    String surname = "";
                    firstName = TBase.AssignValue(firstName, dr["FirstName"]);
                    surname = TBase.AssignValue(surname, dr["SurName"]);
                    _OwnerName = TContact.FormatOrderName(surname, firstName);
                    OwnerName_CACHED = true;
                }
                catch (IndexOutOfRangeException ex)
                {
                    TBase.MissingColumnError(DatabaseTableName, ex.Message);
                }
            }
            else
            {
                // When neither found ID is set, the owner name is cached as "UNKNOWN".
                _OwnerName = "UNKNOWN";
                OwnerName_CACHED = true;
            }
        }

        /// <summary>
        /// Runs only when no display serialization is stored. It takes up to three layout entries
        /// in order; a shorter layout leaves the later slots as they were.
        /// </summary>
        public void SetDefaultContactItemLayout()
        {
            if (_ContactItemDisplaySerialization == null || _ContactItemDisplaySerialization == "")
            {
                List<TContactItemDisplay> layout = ContactItem.SetDefaultContactItemLayout("[address]", ID, _ContactItemDisplaySerialization, ContactItems);
                if (layout.Count > 0)
                    ContactItemDisplayInfoItem1 = layout[0];
                if (layout.Count > 1)
                    ContactItemDisplayInfoItem2 = layout[1];
                if (layout.Count > 2)
                    ContactItemDisplayInfoItem3 = layout[2];
            }
        }

        /// <summary>
        /// Copies each column into its backing field through TBase.AssignValue, so no setter runs
        /// and loading records no changes. A missing column throws IndexOutOfRangeException, which
        /// goes to MissingColumnError; fields read before that column keep their new values.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            try
            {
                _ForeignID = TBase.AssignValue(_ForeignID, dr["ForeignID"]);
                _ForeignTable = TBase.AssignValue(_ForeignTable, dr["ForeignTable"]);
                _MainAddress = TBase.AssignValue(_MainAddress, dr["MainAddress"]);
                _InvoiceAddress = TBase.AssignValue(_InvoiceAddress, dr["InvoiceAddress"]);
                _InvoiceCompanyID = TBase.AssignValue(_InvoiceCompanyID, dr["InvoiceCompanyID"]);
                _Description = TBase.AssignValue(_Description, dr["Description"]);
                _Line1 = TBase.AssignValue(_Line1, dr["Line1"]);
                _Line2 = TBase.AssignValue(_Line2, dr["Line2"]);
                _Line3 = TBase.AssignValue(_Line3, dr["Line3"]);
                _Town = TBase.AssignValue(_Town, dr["Town"]);
                _County = TBase.AssignValue(_County, dr["County"]);
                _Postcode = TBase.AssignValue(_Postcode, dr["Postcode"]);
                _CountryCode = TBase.AssignValue(_CountryCode, dr["CountryCode"]);
                _Lat = TBase.AssignValue(_Lat, dr["Lat"]);
                _Lng = TBase.AssignValue(_Lng, dr["Lng"]);
                _LatLngLastModified = TBase.AssignValue(_LatLngLastModified, dr["LatLngLastModified"]);
                _AddressText = TBase.AssignValue(_AddressText, dr["AddressText"]);
                _Reference = TBase.AssignValue(_Reference, dr["Reference"]);
                _SiteNo = TBase.AssignValue(_SiteNo, dr["SiteNo"]);
                _QBCustomerListID = TBase.AssignValue(_QBCustomerListID, dr["QBCustomerListID"]);
                _QBSupplierListID = TBase.AssignValue(_QBSupplierListID, dr["QBSupplierListID"]);
                _PrivateStaffAddress = TBase.AssignValue(_PrivateStaffAddress, dr["PrivateStaffAddress"]);
                _ContactItemDisplaySerialization = TBase.AssignValue(_ContactItemDisplaySerialization, dr["ContactItemDisplaySerialization"]);
                // The serialized display text is truncated before it is used to build the display
                // items below.
                _ContactItemDisplaySerialization = ContactItem.TruncSerialisedDisplayText(_ContactItemDisplaySerialization);
                _Anonymised = TBase.AssignValue(_Anonymised, dr["Anonymised"]);
                _AnonymisedDate = TBase.AssignValue(_AnonymisedDate, dr["AnonymisedDate"]);
                // Only company ownership is worked back from the owner columns. ContactID and
                // StaffID stay unset after a plain load.
                if (_ForeignTable == TCompany.DatabaseTableName)
                {
                    _CompanyID = _ForeignID;
                }
                ContactItem.GenerateContactItemSerialization(this, _ContactItemDisplaySerialization);
            }
            catch (IndexOutOfRangeException ex)
            {
                TBase.MissingColumnError(DatabaseTableName, ex.Message);
            }
        }

        /// <summary>
        /// Runs the given SQL unchanged and loads each row with LoadData only, without preloaded
        /// names. GetListEnd is in the finally block, so it still runs if a row fails to load.
        /// </summary>
        public static List<TAddress> GetListSQL(String SQL)
        {
            TAddress o = new TAddress();
            List<TAddress> list = new List<TAddress>();
            TSuperBase.DbContainer dc = null;
            Int32 recCount = -1;

            try
            {
                dc = GetListStart(SQL, null, null, false);

                int i = 0;
                while (dc.dataReader.Read())
                {
                    i++;
                    o = new TAddress();
                    o.LoadData(dc.dataReader);
                    list.Add(o);
                    if (i >= recCount && recCount >= 0)
                        break;
                }
            }
            finally
            {
                GetListEnd(dc);
            }

            return list;
        }

        public static List<TAddress> GetListSQL(String SQL, Boolean preloadCompany, Boolean isSearch = false)
        {
            TAddress o = new TAddress();
            List<TAddress> list = new List<TAddress>();
            TSuperBase.DbContainer dc = null;
            Int32 recCount = -1;

            try
            {
                dc = GetListStart(SQL, null, null, false);

                int i = 0;
                while (dc.dataReader.Read())
                {
                    i++;
                    o = new TAddress();
                    o.LoadData(dc.dataReader);
					// Which reader runs depends on how the query names the company columns. Plain
					// names, from GetList(true) and GetArchivedAndDeleted, go through
					// PopulateCompany; PRELOAD_COMPANY_ names, from search queries, go through
					// PreloadCompany. Without preloadCompany neither runs.
					if (preloadCompany && isSearch == false)
					{
						o.PopulateCompany(dc);
					}
					else if (preloadCompany & isSearch)
					{
						o.PreloadCompany(dc);
					}

					list.Add(o);
                    if (i >= recCount && recCount >= 0)
                        break;
                }
            }
            finally
            {
                GetListEnd(dc);
            }

            return list;
        }

        /// <summary>
        /// Uses the search path of GetListSQL, so the query must return the PRELOAD_COMPANY_
        /// columns that PreloadCompany reads.
        /// </summary>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> superList = new List<TSuperBase>();
            var list = GetListSQL(SQL, true, true);
            foreach (TAddress item in list)
            {
                superList.Add(item);
            }
            return superList;
        }
        

        /// <summary>
        /// Fills the name fields read by CompanyDisplayName and FullNameSurnameFirst, and maps the
        /// record type text to _CompanyType.
        /// </summary>
        private void PreloadCompany(TSuperBase.DbContainer container)
        {
            String rType = "";
            _CompanyName = TBase.AssignValue(_CompanyName, container.dataReader["PRELOAD_COMPANY_CompanyName"]);
            _FirstName = TBase.AssignValue(_FirstName, container.dataReader["PRELOAD_COMPANY_FirstName"]);
            _Surname = TBase.AssignValue(_Surname, container.dataReader["PRELOAD_COMPANY_Surname"]);
            _Salutation = TBase.AssignValue(_Salutation, container.dataReader["PRELOAD_COMPANY_Salutation"]);
            rType = TBase.AssignValue(rType, container.dataReader["PRELOAD_COMPANY_RecordType"]);
            _CompanyType = TCompany.GetCompanyType(rType);
        }

        /// <summary>
        /// Same method as <see cref="PreloadCompany(TSuperBase.DbContainer)"/>, but uses different table alias.
        /// </summary>
        private void PopulateCompany(TSuperBase.DbContainer container)
        {
            String rType = "";
            _CompanyName = TBase.AssignValue(_CompanyName, container.dataReader["CompanyName"]);
            _FirstName = TBase.AssignValue(_FirstName, container.dataReader["FirstName"]);
            _Surname = TBase.AssignValue(_Surname, container.dataReader["Surname"]);
            _Salutation = TBase.AssignValue(_Salutation, container.dataReader["Salutation"]);
            rType = TBase.AssignValue(rType, container.dataReader["RecordType"]);
            _CompanyType = TCompany.GetCompanyType(rType);
        }


		public TContact AddContact()
		{
			return AddContact(true);
		}

		/// <summary>
		/// Creates a contact/contact link linked to this address
		/// </summary>
		public TContact AddContact(Boolean draftMode)
		{
			// contact.Add() runs before the link is built because the link takes contact.ID.
			// Reading the two list getters first loads any existing contacts and links, so the new
			// ones are added alongside them. Both are saved by UpdateSpecific on the next save of
			// this address.
			TContact contact = new TContact();
			contact.Add();
			contact.ParentObject = this;
			Contacts_IncludingDeleted.Add(contact);

			TContactLink link = new TContactLink();
			link.AddressGrouping = Grouping;
			link.ContactID = contact.ID;
			link.ParentObject = this;
			ContactLinks_IncludingDeleted.Add(link);
			return contact;
		}

        /// <summary>
        /// Deletes the address with its contact links and site logins
        /// </summary>
        public void Delete()
        {
            ////Delete Linkers
            List<TContactLink> contactLinks = TContactLink.GetListForAddress(this.Grouping);
            // Links are read fresh from the database by grouping, not from the cached list. Each
            // link and each site login is deleted before the address itself is deleted by the base
            // Delete call.
            foreach (TContactLink contactlink in contactLinks)
            {
                contactlink.Delete();
            }
            SiteLogins_CACHED = false; //get the cache up to date before deletes
            foreach (TSiteLogin sl in this.SiteLogins )
			{
				sl.Delete();
			}

			////Delete the Address
			Delete(false, "Garrora.Data.TAddress.Delete"); 
        }

        /// <summary>
        /// Looks up another current address matching this one: "SiteDescription" matches by
        /// Description (which is masked when read), "SiteReference" matches by Reference. Any other
        /// key, or no match, returns 0.
        /// </summary>
        public override int CompareOnProperties(string compareOn)
        {
            int matchedId = 0;

            if(compareOn.Equals("SiteDescription"))
            {
                matchedId = GetIDForDescription(Description);
            }
            else if (compareOn.Equals("SiteReference"))
            {
                matchedId = GetIDForReference(Reference);
            }

            return matchedId;

        }

        /// <summary>
        /// Same as CompareOnProperties, but the match is limited to addresses owned by companyId.
        /// </summary>
        public int CompareOnPropertiesWithCompanyId(string compareOn, int companyId)
        {
            int matchedId = 0;

            if (compareOn.Equals("SiteDescription"))
            {
                matchedId = GetIDForDescriptionWithCompany(Description, companyId);
            }
            else if (compareOn.Equals("SiteReference"))
            {
                matchedId = GetIDForReferenceWithCompany(Reference, companyId);
            }

            return matchedId;
        }

        /// <summary>
        /// Copies only fields the import record carries (non-null), through the tracked setters, so
        /// blanks in an import keep the existing values. A type argument other than TAddress is
        /// ignored.
        /// </summary>
        public override void UpdateFromImport<T>( T draftRecord )
        {
            if ( typeof( T ) != typeof( TAddress ) )
                return ;

            TAddress convertedDraftRecord = ( TAddress )(object)draftRecord;
            if (convertedDraftRecord.Description != null)
            {
                this.Description = convertedDraftRecord.Description;
            }
            if ( convertedDraftRecord.Reference != null )
            {
                this.Reference = convertedDraftRecord.Reference;
            }
            if ( convertedDraftRecord.Line1 != null )
            {
                this.Line1 = convertedDraftRecord.Line1;
            }
            if (convertedDraftRecord.Line2 != null)
            {
                this.Line2 = convertedDraftRecord.Line2;
            }
            if (convertedDraftRecord.Line3 != null)
            {
                this.Line3 = convertedDraftRecord.Line3;
            }
            if (convertedDraftRecord.Town != null)
            {
                this.Town = convertedDraftRecord.Town;
            }
            if (convertedDraftRecord.Postcode != null)
            {
                this.Postcode = convertedDraftRecord.Postcode;
            }
            if (convertedDraftRecord.County != null)
            {
                this.County = convertedDraftRecord.County;
            }
            // The check reads the draft's Country, which looks up a TCountry by code, so a code
            // that finds no country is not copied.
            if (convertedDraftRecord.Country != null)
            {
                this.CountryCode = convertedDraftRecord.CountryCode;
            }
        }

        /// <summary>
        /// Deleting through the base marks the address archived rather than removing the row.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }

        /// <summary>
        /// Stops at the first changed item. It reads the private list fields, not the lazy getters,
        /// so only collections already loaded are checked and asking never triggers a load.
        /// Classifications are checked only when their container exists.
        /// </summary>
        public override Boolean SomethingChangedDeep
        {
            get
            {
                Boolean somethingChanged = false;

                if ( this.SomethingChanged )
                    somethingChanged = true;

                if (!somethingChanged)
                {
                    if (this._ClassificationContainer != null)
                    {
                        //This will be used if any of your classifications on the record return true for SomethingChanged.
                        foreach (TClassificationLink link in this.ClassificationContainer.Classifications)
                        {
                            if (link.SomethingChangedDeep)
                            {
                                somethingChanged = true;
                                break;
                            }
                        }

                        if (!somethingChanged)
                        {
                            //This will be used if any of your classifications on the record return true for SomethingChanged.
                            foreach (TClassificationLink link in this.ClassificationContainer.ClassificationsIncludingDefaults)
                            {
                                if (link.SomethingChangedDeep)
                                {
                                    somethingChanged = true;
                                    break;
                                }
                            }
                        }
                    }

                    if ( !somethingChanged && this._Contacts_IncludingDeleted != null )
                    {
                        foreach ( TContact item in this._Contacts_IncludingDeleted )
                        {
                            if ( item.SomethingChangedDeep )
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }

                    if ( !somethingChanged && this._ContactLinks_IncludingDeleted != null )
                    {
                        foreach ( TContactLink item in this._ContactLinks_IncludingDeleted )
                        {
                            if ( item.SomethingChangedDeep )
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }

                    if ( !somethingChanged && this._ContactItemsIncludingDeleted != null )
                    {
                        foreach ( TContactItem item in this._ContactItemsIncludingDeleted )
                        {
                            if ( item.SomethingChangedDeep )
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }

                    if ( !somethingChanged && this._CylinderItemsIncludingDeleted != null )
                    {
                        foreach ( TCylinder item in this._CylinderItemsIncludingDeleted )
                        {
                            if ( item.SomethingChanged )
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }

                    if ( !somethingChanged && this._EquipmentIncludingDeleted != null )
                    {
                        foreach ( TEquipment item in this._EquipmentIncludingDeleted )
                        {
                            if ( item.SomethingChangedDeep )
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }

                    if ( !somethingChanged && this._DocumentsIncludingDeleted != null )
                    {
                        foreach ( TDocument item in this._DocumentsIncludingDeleted )
                        {
                            if ( item.SomethingChangedDeep )
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }

                    if ( !somethingChanged && this._DocumentsNoDataIncludingDeleted != null )
                    {
                        foreach ( TDocument item in this._DocumentsNoDataIncludingDeleted )
                        {
                            if ( item.SomethingChangedDeep )
                            {
                                somethingChanged = true;
                                break;
                            }
                        }
                    }
                }

                return somethingChanged;
            }
        }

        #endregion

        protected override void UpdateSpecific(Boolean isDraft, Int32 previousID)
        {
            ArrayList columns = new ArrayList();
            int versNum = VersionNumber;

            // Contact items are saved first. A changed live item is added if needed, tied to this
            // grouping and table, and updated. An in-memory-deleted item already in the database
            // is deleted, and a lock error is ignored so the rest still save. Either case sets
            // SomethingChanged, which forces the row write further down.
            if (_ContactItemsIncludingDeleted != null)
			{
				foreach (TContactItem ci in _ContactItemsIncludingDeleted)
				{
					if (ci.SomethingChangedDeep && ci.InMemoryDeleted == false)
					{
						if (ci.AddNeeded())
						{
                            ci.Add(false);
                        }
						ci.ForeignGrouping = this.Grouping;
						ci.ForeignTable = DatabaseTableName;
						if (ci.SomethingChanged)
						{
							ci.Update();
							// If subitem[contact item] has changed, then the parent needs to be save as well.
							SomethingChanged = true;
						}
					}
					if (ci.IsInDB() && ci.InMemoryDeleted)
					{
						try
						{
							// If subitem[contact item] has changed, then the parent needs to be save as well.
							SomethingChanged = true; 
							ci.Delete();
						}
						catch (GarroraLockException ) //catch the lock error and continue
						{
						}
					}
				}
                // Deleted entries are removed from the cached list after the loop, including those
                // whose delete hit a lock error, so they are not tried again on the next save.
                _ContactItemsIncludingDeleted.RemoveAll(o => o.InMemoryDeleted == true);
			}

            // Owner resolution is skipped only for a new record saved as a draft. Later
            // assignments win: with CompanyID 5 and StaffID 9 both set, ForeignID ends as 9 with
            // the contact table name.
            if ((this._newRecord && !isDraft) || !_newRecord) // Saving draft keeps the same state
			{
				if (CompanyID != null && CompanyID > 0)
				{
					ForeignID = (Int32)CompanyID;
					ForeignTable = TCompany.DatabaseTableName;
				}

				if (ContactID != null && ContactID > 0)
				{
					ForeignID = (Int32)ContactID;
					ForeignTable = TContact.DatabaseTableName;
				}

                if (StaffID != null && StaffID > 0)
                {
                    ForeignID = (Int32)StaffID;
                    ForeignTable = TContact.DatabaseTableName;
                }
            }

			// The row is written when something changed or a draft is being saved. Otherwise
			// DoUpdate is not called and ID and VersionNumber stay as they are, though the child
			// records below are still saved.
			if (SomethingChanged || isDraft)
			{
				columns.Add(new columnInfo("ForeignID", ForeignID));
				columns.Add(new columnInfo("ForeignTable", ForeignTable));
				columns.Add(new columnInfo("MainAddress", MainAddress));
				columns.Add(new columnInfo("InvoiceAddress", InvoiceAddress));
				columns.Add(new columnInfo("InvoiceCompanyID", InvoiceCompanyID));
				columns.Add(new columnInfo("Description", _Description));
				columns.Add(new columnInfo("Line1", _Line1));
				columns.Add(new columnInfo("Line2", _Line2));
				columns.Add(new columnInfo("Line3", _Line3));
				columns.Add(new columnInfo("Town", _Town));
				columns.Add(new columnInfo("County", _County));
				columns.Add(new columnInfo("Postcode", _Postcode));
				columns.Add(new columnInfo("CountryCode", CountryCode));
				columns.Add(new columnInfo("Lat", Lat));
				columns.Add(new columnInfo("Lng", Lng));
				columns.Add(new columnInfo("LatLngLastModified", LatLngLastModified));
				columns.Add(new columnInfo("AddressText", AddressText));
                columns.Add(new columnInfo("SiteNo", SiteNo));
                columns.Add(new columnInfo("Reference", Reference));
				columns.Add(new columnInfo("QBCustomerListID", QBCustomerListID));
				columns.Add(new columnInfo("QBSupplierListID", QBSupplierListID));
                columns.Add(new columnInfo("PrivateStaffAddress", PrivateStaffAddress));
				columns.Add(new columnInfo("Anonymised", _Anonymised));
				columns.Add(new columnInfo("AnonymisedDate", _AnonymisedDate));

                // The stored serialization is rebuilt from the three display slots, keeping only
                // their item and setting IDs. A null slot is left out, so the list can hold fewer
                // than three entries.
                List<TContactItemDisplay> contactItemsList = new List<TContactItemDisplay>();
                if (ContactItemDisplayInfoItem1 != null)
                {
                    contactItemsList.Add(new TContactItemDisplay(ContactItemDisplayInfoItem1.ContactItemID, ContactItemDisplayInfoItem1.GlobalSettingID));
                }
                if (ContactItemDisplayInfoItem2 != null)
                {
                    contactItemsList.Add(new TContactItemDisplay(ContactItemDisplayInfoItem2.ContactItemID, ContactItemDisplayInfoItem2.GlobalSettingID));
                }
                if (ContactItemDisplayInfoItem3 != null)
                {
                    contactItemsList.Add(new TContactItemDisplay(ContactItemDisplayInfoItem3.ContactItemID, ContactItemDisplayInfoItem3.GlobalSettingID));
                }
                columns.Add(new columnInfo("ContactItemDisplaySerialization", ContactItem.CalculateContactItemDisplaySerialization(contactItemsList)));

                // DoUpdate returns the ID to keep. The SLA linker and equipment saves below read
                // this.ID, so this step must come before them.
                this.ID = DoUpdate(columns, ref versNum, isDraft, previousID);
                this.VersionNumber = versNum;
            }

            // save SLALinker if exists and certain condition are met (i.e. no id - update if changed)
            if (this._SLALinker != null )
			{
				// The SLA linker is saved only if it was loaded or set. A changed live linker gets
				// an ID if it has none, is pointed at this address by ID and table, and updated. A
				// deleted linker that has an ID is deleted.
				if (this._SLALinker.SomethingChanged && this._SLALinker.InMemoryDeleted == false)
				{
					if (this._SLALinker.ID <= 0)
					{
						this._SLALinker.Add();
					}
					this._SLALinker.ForeignID = this.ID;
					this._SLALinker.ForeignTable = DatabaseTableName;
					this._SLALinker.Update();
				}
				if (this._SLALinker.ID > 0 && this._SLALinker.InMemoryDeleted)
				{
					this._SLALinker.Delete();
				}
			}

			if ( this._ContactLinks_IncludingDeleted != null )
			{
				foreach ( TContactLink cl in _ContactLinks_IncludingDeleted )
				{
                    // MainContact may have been set by Contact
                    if (this._Contacts_IncludingDeleted != null)
                    {
                        // Before each link is saved, its main and invoice flags are copied from
                        // the matching live contact's MainAddressContact and
                        // InvoiceAddressContact, so flags set on the contact reach the link row.
                        TContact con = this.Contacts.Find(o => o.ID == cl.ContactID);
                        if (con != null)
                        {
                            cl.MainContact = con.MainAddressContact;
                            cl.InvoiceContact = con.InvoiceAddressContact;
                        }
                    }

					if ( cl.SomethingChangedDeep && cl.InMemoryDeleted == false )
					{
						if ( cl.ID <= 0 )
                        {
							cl.Add(false);
						}
						cl.Update();
					}

					if ( cl.ID > 0 && cl.InMemoryDeleted )
					{
						cl.Delete();
					}
				}
			}

			if ( this._Contacts_IncludingDeleted != null )
			{
				foreach ( TContact con in _Contacts_IncludingDeleted )
				{
					// Changed live contacts are updated. Outside device mode, the sync status of
					// this address and of the contact's link (found in the cached links by contact
					// ID) is cleared. A deleted contact with an ID is deleted with this address's
					// ID passed.
					if ( con.SomethingChangedDeep && con.InMemoryDeleted == false )
					{
						con.Update();

						if (!TBase.IsDeviceMode())
						{
							ContactSyncHelpers.ClearSyncStatus(DatabaseTableName, Grouping, true);

							var temp = _ContactLinks_IncludingDeleted.Find(l => l.ContactID == con.ID);
							if (temp != null)
							{
								ContactSyncHelpers.ClearSyncStatus(TContactLink.DatabaseTableName, temp.ID, false);
							}
						}
					}

					if ( con.ID > 0 && con.InMemoryDeleted )
					{
						con.Delete( _ID );
					}
				}
			}

			// Documents are pointed at this grouping and table before Update. The two document
			// lists are saved separately, each with its own added and deleted items.
			if ( this._DocumentsIncludingDeleted != null )
			{
				foreach ( TDocument doc in _DocumentsIncludingDeleted )
				{
					if ( doc.SomethingChanged && doc.InMemoryDeleted == false )
					{
						if ( doc.ID <= 0 )
							doc.Add();
						doc.ForeignGrouping = this.Grouping;
						doc.ForeignTable = DatabaseTableName;
						doc.Update();
					}
					if ( doc.ID > 0 && doc.InMemoryDeleted )
					{
						doc.Delete();
					}
				}
			}

			if ( this._DocumentsNoDataIncludingDeleted != null )
			{
				foreach ( TDocument doc in _DocumentsNoDataIncludingDeleted )
				{
					if ( doc.SomethingChangedDeep && doc.InMemoryDeleted == false )
					{
						if ( doc.ID <= 0 )
                        {
							doc.Add(false);
						}
						doc.ForeignGrouping = this.Grouping;
						doc.ForeignTable = DatabaseTableName;
						doc.Update();
					}
					if ( doc.ID > 0 && doc.InMemoryDeleted )
					{
						doc.Delete();
					}
				}
			}

			if ( this._CylinderItemsIncludingDeleted != null )
			{
				foreach ( TCylinder cc in _CylinderItemsIncludingDeleted )
				{
					if ( cc.SomethingChangedDeep && cc.InMemoryDeleted == false )
					{
						if ( cc.ID <= 0 )
                        {
							cc.Add(false);
						}
						cc.Update();
					}

					if ( cc.ID > 0 && cc.InMemoryDeleted )
					{
						cc.Delete();
					}
				}
			}

			if ( this._EquipmentIncludingDeleted != null )
			{
				foreach ( TEquipment e in _EquipmentIncludingDeleted )
				{
					if ( e.SomethingChangedDeep && e.InMemoryDeleted == false )
					{
						if ( e.ID <= 0 )
                        {
							e.Add(false);
						}
						// Equipment is tied to this.ID, read after DoUpdate, whereas documents and
						// contact items are tied to the grouping.
						e.AddressID = this.ID;
						e.Update();
					}

					if ( e.ID > 0 && e.InMemoryDeleted )
					{
						e.Delete();
					}
				}
			}

			//Classifications
			if ( this._ClassificationContainer != null )
			{
				// Both classification lists are saved whenever the container has been created,
				// whether or not anything in them changed.
				TClassificationLink.SaveMethod( this.ClassificationContainer.Classifications );
				TClassificationLink.SaveMethod( this.ClassificationContainer.ClassificationsIncludingDefaults );
			}
        }

        public TContactItemDisplay ContactItemDisplayInfoItem1{ get; set; }
        public TContactItemDisplay ContactItemDisplayInfoItem2{ get; set; }
        public TContactItemDisplay ContactItemDisplayInfoItem3{ get; set; }

        /// <summary>
        /// Example: with the setting on, SiteNo 0 and a highest existing SiteNo of 41, SiteNo
        /// becomes 42 and Reference becomes "42", replacing any reference already set.
        /// </summary>
        private void GenerateSiteRef()
        {
            if (Settings.CRM.AutoGenerateSiteRefs && this.SiteNo == 0)
            {
                this.SiteNo = GetNextSiteNo();
                this.Reference = this.SiteNo.ToString();
            }
        }

		/// <summary>
		/// Fills empty display slots with telephone, email and URL, in that order, each using the
		/// global setting ID for its contact method.
		/// </summary>
		public void SetDefaultValues()
		{
            if (setDefaultsCalled)
                return;

			//since this list item is not populated, we need to check settings here for items not being populated
			int phoneText = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Telephone.ToString());
			int mobileText = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Mobile.ToString());
			int fax = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Fax.ToString());
			int URL = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.URL.ToString());
			int eMail = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Email.ToString());

            Boolean isRequiredDefaultValue = false;
            // A slot counts as empty when it is null or when both its item ID and setting ID are
            // 0. A slot that names an item or a setting is kept.
            if (ContactItemDisplayInfoItem1 == null||(ContactItemDisplayInfoItem1.ContactItemID == 0 && ContactItemDisplayInfoItem1.GlobalSettingID == 0))
            {
                isRequiredDefaultValue = true;
                this.ContactItemDisplayInfoItem1 = new TContactItemDisplay(0, phoneText);
            }

            if (ContactItemDisplayInfoItem2 == null || (ContactItemDisplayInfoItem2.ContactItemID == 0 && ContactItemDisplayInfoItem2.GlobalSettingID == 0))
            {
                isRequiredDefaultValue = true;
                this.ContactItemDisplayInfoItem2 = new TContactItemDisplay(0, eMail);
            }

            if (ContactItemDisplayInfoItem3 == null || (ContactItemDisplayInfoItem3.ContactItemID == 0 && ContactItemDisplayInfoItem3.GlobalSettingID == 0))
            {
                isRequiredDefaultValue = true;
                this.ContactItemDisplayInfoItem3 = new TContactItemDisplay(0, URL);
            }

            // The stored serialization is recalculated only when at least one slot was given a
            // default.
            if (isRequiredDefaultValue)
            {
                List<TContactItemDisplay> list = new List<TContactItemDisplay>();
                list.Add(this.ContactItemDisplayInfoItem1);
                list.Add(this.ContactItemDisplayInfoItem2);
                list.Add(this.ContactItemDisplayInfoItem3);
                _ContactItemDisplaySerialization = ContactItem.CalculateContactItemDisplaySerialization(list);
            }

            setDefaultsCalled = true;
        }

        /// <summary>
        /// The parameterless Add sets the display defaults but, unlike Add(Boolean), does not
        /// assign a site number.
        /// </summary>
        public override void Add()
        {
			SetDefaultValues();
			base.Add();
        }

        /// <summary>
        /// The standard TBase Add method, but also sets next available site ref if not given one already.
        /// </summary>
        /// <remarks>See <see cref="TBase.Add(bool)"/></remarks>
        public override void Add(Boolean CreateDraft)
        {
            // Defaults are set first, then a site number if needed, and only then the base Add
            // runs with both in place.
            SetDefaultValues();
            GenerateSiteRef();
            base.Add(CreateDraft);
        }

        /// <summary>
        /// Same as Add(Boolean) but never assigns a site number.
        /// </summary>
        public void Add_WithoutSiteRef(Boolean CreateDraft = true)
        {
            SetDefaultValues();
            base.Add(CreateDraft);
        }

		private void addDetails( TContactItem ci )
		{
			if ( ci.InMemoryDeleted == false )
			{
				if ( ci.ID <= 0 )
                {
					ci.Add(false);
				}
				ci.ForeignTable = DatabaseTableName;
				ci.ForeignID = this.ID;
				ci.IsDemo = this.IsDemo;
				ci.Update();
			}

			if ( ci.ID > 0 && ci.InMemoryDeleted )
			{
				ci.Delete();
			}
		}

        /// <summary>
        /// Takes the first owner ID present, in the order company, contact, staff. After a plain
        /// load only company-owned rows have an ID set, so contact-owned addresses give an empty
        /// type unless GetList or a setter supplied ContactID.
        /// </summary>
        public string OwnerType
        {
            get
            {
                string ownerType = "";
                if (this._CompanyID.HasValue)
                {
                    ownerType = "Company";
                }
                else if (this._ContactID.HasValue)
                {
                    ownerType = "Contact";    
                }
                else if (this._StaffID.HasValue)
                {
                    ownerType = "Staff";
                }

                return ownerType;
            }
        }

        /// <summary>
        /// Resolves the name once per cache cycle, by owner in the order company, contact, staff,
        /// using the order name or the staff full name; a missing record gives a fixed "UNKNOWN
        /// ..." text. With no owner ID the name stays uncached and an empty string is returned.
        /// </summary>
        public string OwnerName
        {
            get
            {
                if (!OwnerName_CACHED)
                {
                    Utils.DebugGetter(this.OwnerName_CACHED, this._ID, "TAddress.OwnerName");

                    if (this._CompanyID.HasValue)
                    {
                        try
                        {
                            TCompany com = new TCompany(this._CompanyID.Value, eReadOptions.Active);
                            _OwnerName = com.OrderName;
                        }
                        catch (RecordNotFoundException)
                        {
                            _OwnerName = "UNKNOWN COMPANY";
                        }
                        this.OwnerName_CACHED = true;
                    }
                    else if (this._ContactID.HasValue)
                    {
                        try
                        {
                            TContact con = new TContact(this._ContactID.Value, eReadOptions.Active);
                            _OwnerName = con.OrderName;
                        }
                        catch (RecordNotFoundException)
                        {
                            _OwnerName = "UNKNOWN CONTACT";
                        }
                        this.OwnerName_CACHED = true;
                    }
                    else if (this._StaffID.HasValue)
                    {
                        try
                        {
                            TStaff staff = new TStaff(this._StaffID.Value, eReadOptions.AnyButDraft);
                            _OwnerName = staff.FullName;
                        }
                        catch (RecordNotFoundException)
                        {
                            _OwnerName = "UNKNOWN STAFF";
                        }
                        this.OwnerName_CACHED = true;
                    }
                }

                if (string.IsNullOrEmpty(_OwnerName))
                {
                    return string.Empty;
                }
                return _OwnerName;
            }
        }

        [GarroraCacheFlag]
        public Boolean EquipmentIncludingDeleted_CACHED;
        List<TEquipment> _EquipmentIncludingDeleted;
        public List<TEquipment> Equipment
        {
            get
            {
                return this.EquipmentIncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }
        /// <summary>
        /// Only addresses with CompanyID set load equipment, read with the Active option for this
        /// grouping; otherwise the list stays empty. Each item's ParentObject is set to this
        /// address.
        /// </summary>
        public List<TEquipment> EquipmentIncludingDeleted
        {
            get
            {
                if (!EquipmentIncludingDeleted_CACHED)
                {
                    _EquipmentIncludingDeleted = new List<TEquipment>();
                    if (_CompanyID.HasValue)
                    {
                        _EquipmentIncludingDeleted = TEquipment.GetList(this._Grouping, TBase.eReadOptions.Active);
                    }

                    foreach (TEquipment item in _EquipmentIncludingDeleted)
                    {
                        item.ParentObject = this;
                    }

                    EquipmentIncludingDeleted_CACHED = true;
                }

                return _EquipmentIncludingDeleted;
            }
        }

		#region ContactLinks

		[GarroraCacheFlag]
		public Boolean ContactLinks_IncludingDeleted_CACHED;
		List<TContactLink> _ContactLinks_IncludingDeleted;
		public List<TContactLink> ContactLinks
		{
			get
			{
				return ContactLinks_IncludingDeleted.FindAll( o => o.InMemoryDeleted == false );
			}
		}
		/// <summary>
		/// Links are loaded by GroupingActual only when it is positive; otherwise the cached list
		/// starts empty. Each link's ParentObject is set to this address.
		/// </summary>
		public List<TContactLink> ContactLinks_IncludingDeleted
		{
			get
			{
				if ( !ContactLinks_IncludingDeleted_CACHED )
				{
					_ContactLinks_IncludingDeleted = new List<TContactLink>();
					if (this.GroupingActual > 0)
					{
						_ContactLinks_IncludingDeleted = TContactLink.GetListForAddress(this.GroupingActual);
					}

					foreach ( TContactLink item in _ContactLinks_IncludingDeleted )
					{
						item.ParentObject = this;
					}

					ContactLinks_IncludingDeleted_CACHED = true;
				}

				return _ContactLinks_IncludingDeleted;
			}
		}
		#endregion



		[GarroraCacheFlag]
		public Boolean Contacts_IncludingDeleted_CACHED;
		List<TContact> _Contacts_IncludingDeleted;
		public List<TContact> Contacts
		{
			get
			{
				return Contacts_IncludingDeleted.FindAll( o => o.InMemoryDeleted == false );
			}
            set
            {
            }
		}
		/// <summary>
		/// Fills both contact caches from lists the caller already holds. It takes the links whose
		/// AddressGrouping matches this address and pairs each with its contact by ID. A link with
		/// no matching contact is still kept, and contacts are not filtered for archived or
		/// deleted. Both flags are set, so neither getter queries afterwards.
		/// </summary>
		public void PopulateContactsForCompany(List<TContactLink> contactLinks, List<TContact> contacts)
		{
			this._Contacts_IncludingDeleted = new List<TContact>();
			this._ContactLinks_IncludingDeleted = new List<TContactLink>();
			foreach (TContactLink link in contactLinks.FindAll( o => o.AddressGrouping == Grouping ))
			{
				this._ContactLinks_IncludingDeleted.Add(link);
				TContact contact = contacts.Find(o => o.ID == link.ContactID);
				if (contact != null)
				{
					if (link.MainContact)
					{
						contact.SetAsAddressMainContact();
					}
					if (link.InvoiceContact)
					{
						contact.SetAsAddressInvoiceContact();
					}
					contact.ParentObject = this;
					this._Contacts_IncludingDeleted.Add(contact);
				}
			}

			this.Contacts_IncludingDeleted_CACHED = true;
			this.ContactLinks_IncludingDeleted_CACHED = true;
		}
		public List<TContact> Contacts_IncludingDeleted
        {
			get
			{
				if ( !Contacts_IncludingDeleted_CACHED )
				{
					_Contacts_IncludingDeleted = new List<TContact>();
                    // All linked contacts load in one query with an IN list of the live links'
                    // contact IDs. The query only runs when there are links, since an empty IN
                    // list would not be valid SQL.
                    if (ContactLinks?.Count > 0)
                    { 
                        foreach (TContact contact in TBase.GetList<TContact>(Sql.Format("Select * From {0} where ID in ({1}) {!dad}", TContact.DatabaseTableName, string.Join(", ", ContactLinks.Select(c => c.ContactID)))))
                        {
                            try
                            {
                                TContactLink link = ContactLinks.Find(l => l.ContactID == contact.ID);

                                // Archived or deleted contacts are left out. Each kept contact
                                // gets its main and invoice flags from its link and has this
                                // address as parent.
                                if (!contact.ArchivedOrDeleted)
                                {
                                    if (link.MainContact)
                                    {
                                        contact.SetAsAddressMainContact();
                                    }
                                    if (link.InvoiceContact)
                                    {
                                        contact.SetAsAddressInvoiceContact();
                                    }
                                    contact.ParentObject = this;
                                    _Contacts_IncludingDeleted.Add(contact);
                                }
                            }
                            catch (RecordNotFoundException)
                            {
                            }
                        }
                    }
                    Contacts_IncludingDeleted_CACHED = true; 
                }

				return _Contacts_IncludingDeleted;
			}
		}

        [GarroraCacheFlag]
        public Boolean Documents_CACHED;
        /// <summary>
        /// Loaded by grouping and table name with this address as owner. The setter replaces the
        /// list without touching Documents_CACHED.
        /// </summary>
        List<TDocument> _DocumentsIncludingDeleted;
        public List<TDocument> Documents
        {
            get
            {
                return this.DocumentsIncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
            }
        }
        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(Documents_CACHED, _ID, "TAddress.DocumentsIncludingDeleted");

                if (Documents_CACHED)
                    return _DocumentsIncludingDeleted;

                _DocumentsIncludingDeleted = TDocument.GetList(_Grouping, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set { this._DocumentsIncludingDeleted = value; }
        }

        [GarroraCacheFlag]
        public Boolean Documents_No_Data_CACHED;
        List<TDocument> _DocumentsNoDataIncludingDeleted;
        public List<TDocument> DocumentsNoData
        {
            get
            {
                return this.DocumentsNoDataIncludingDeleted.FindAll(o => o.InMemoryDeleted == false && !o.ArchivedOrDeleted);
            }
        }
        /// <summary>
        /// Same source as DocumentsIncludingDeleted, but with the extra false argument to
        /// TDocument.GetList. The filtered view also drops archived or deleted documents.
        /// </summary>
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED)
                    return _DocumentsNoDataIncludingDeleted;

                _DocumentsNoDataIncludingDeleted = TDocument.GetList(_Grouping, _databaseTableName, this, false);
                Documents_No_Data_CACHED = true;
                return _DocumentsNoDataIncludingDeleted;
            }
            set { this._DocumentsNoDataIncludingDeleted = value; }
        }

        /// <summary>
        /// The interpolation puts two literal words around the ID: ID 57 gives Address\Address
        /// (57)\ with a trailing backslash.
        /// </summary>
        public String CloudStorageFolderPath
        {
            get { return $@"{ "Address" }\{ "Address" } ({ this.ID })\"; }
        }

        [GarroraCacheFlag]
        public Boolean Jobs_CACHED;
        List<TJob> _Jobs;
        /// <summary>
        /// Jobs located at this grouping, loaded on the first read; ClearJobsheetsFlag resets the
        /// flag. The setter does not mark the list cached, so unless Jobs_CACHED is already true,
        /// the next read reloads over the value just set.
        /// </summary>
        public List<TJob> Jobs
        {
            get
            {
                Utils.DebugGetter(Jobs_CACHED, _ID, "TAddress.Jobs");

                if (Jobs_CACHED)
                    return _Jobs;

                _Jobs = TJob.GetListByLocation(this.Grouping);
                Jobs_CACHED = true;
                return _Jobs;
            }
            set
            {
                propertyChangeChecks();
                _Jobs = value;
            }
        }
        
        public Decimal Latitude { get { return 0; } set { } }
        public Decimal Longitude { get { return 0; } set { } }
        public Int32 ItemIndex { get { return 0; } set { } }

        public eClassificationTableName ClassificationTable
        {
            get { return eClassificationTableName.Address; }
        }
        public List<eClassificationTableName> ExtraClassificationTables
        {
            get
            {
                return new List<eClassificationTableName>();
            }
        }

        [GarroraCacheFlag]
        public Boolean ClassificationContainer_CACHED;
        TClassificationContainer _ClassificationContainer;

        /// <summary>
        /// Created once with this address, the Address classification table and the grouping.
        /// UpdateSpecific and SomethingChangedDeep use it only after this getter has created it.
        /// </summary>
        public TClassificationContainer ClassificationContainer
        {
            get
            {
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TAddress.ClassificationContainer");

                if (ClassificationContainer_CACHED)
                    return _ClassificationContainer;

                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Address, Grouping);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }

		#region Quotes
		[GarroraCacheFlag]
		public Boolean Quotes_CACHED;
		List<TQuote> _Quotes;
		/// <summary>
		/// Quotes at this grouping, loaded once per cache cycle; ClearQuotesCachedFlag forces a
		/// reload. QuotesIncludingDeleted returns this same list.
		/// </summary>
		public List<TQuote> Quotes
		{
			get
			{
				if (!Quotes_CACHED)
				{
					_Quotes = TQuote.GetListByLocation(this._Grouping);
					Quotes_CACHED = true;
				}
				return _Quotes;
			}
		}
        public List<TQuote> QuotesIncludingDeleted
        {
            get { return this.Quotes; }
        }

		public void ClearQuotesCachedFlag()
		{
			Quotes_CACHED = false;
		}
		#endregion

		public void ClearJobsheetsFlag()
		{
			Jobs_CACHED = false;
		}
		#region Projects
		[GarroraCacheFlag]
		public Boolean PROJECTS_CACHED;
		List<TProject> _Projects;
		/// <summary>
		/// Projects for this address grouping, loaded once per cache cycle; ClearProjectsCachedFlag
		/// forces a reload.
		/// </summary>
		public List<TProject> Projects
		{
			get
			{
				if (!PROJECTS_CACHED)
				{
					_Projects = TProject.GetListAddressGrouping(this._Grouping);
					PROJECTS_CACHED = true;
				}
				return _Projects;
			}
		}

		public void ClearProjectsCachedFlag()
		{
			PROJECTS_CACHED = false;
		}
		#endregion

		#region SalesOrders
		[GarroraCacheFlag]
		public Boolean SalesOrders_CACHED;
		List<TSalesOrder> _SalesOrders;
		/// <summary>
		/// Active sales orders for this grouping, loaded once per cache cycle;
		/// ClearSalesOrdersCachedFlag forces a reload.
		/// </summary>
		public List<TSalesOrder> SalesOrders
		{
			get
			{
				if (!SalesOrders_CACHED)
				{
					_SalesOrders = TSalesOrder.GetListFromAddressGrouping(this._Grouping, TBase.eReadOptions.Active);
					SalesOrders_CACHED = true;
				}
				return _SalesOrders;
			}
		}

		public void ClearSalesOrdersCachedFlag()
		{
			SalesOrders_CACHED = false;
		}
		#endregion



        [GarroraCacheFlag]
        public Boolean ContractVisits_CACHED;
        List<TContractVisit> _ContractVisits;
        /// <summary>
        /// Contract visits for sites with this grouping, loaded once per cache cycle;
        /// ClearContractVisitCacheFlag forces a reload.
        /// </summary>
        public List<TContractVisit> ContractVisits
        {
            get
            {
                Utils.DebugGetter(ContractVisits_CACHED, _ID, "TAddress.ContractVisits");

                if (ContractVisits_CACHED)
                    return _ContractVisits;

                _ContractVisits = TContractVisit.GetListForSitesWithGroupingID(_Grouping);
                ContractVisits_CACHED = true;
                return _ContractVisits;
            }
        }
        public void ClearContractVisitCacheFlag()
        {
            ContractVisits_CACHED = false;
        }

        #region Contracts
        [GarroraCacheFlag]
		public Boolean Contracts_CACHED;
		List<TContract> _Contracts;
		/// <summary>
		/// Contracts passed only this grouping, with the first two arguments null. There is no
		/// clear method, so reset Contracts_CACHED to reload.
		/// </summary>
		public List<TContract> Contracts
		{
			get
			{
				if (!Contracts_CACHED)
				{
					_Contracts = TContract.GetList(null, null, this._Grouping);
					Contracts_CACHED = true;
				}
				return _Contracts;
			}
		}
		#endregion

		#region Calls
		[GarroraCacheFlag]
		public Boolean Calls_CACHED;
		List<TCall> _Calls;
		/// <summary>
		/// Unlike most lists here, calls are found by table name and this ID rather than the
		/// grouping.
		/// </summary>
		public List<TCall> Calls
		{
			get
			{
				if (!Calls_CACHED)
                {
					_Calls = TCall.GetList(DatabaseTableName, ID);
                    Calls_CACHED = true;
				}
                return _Calls;
			}
		}

		public void ClearCallCachedFlag()
		{
			this.Calls_CACHED = false;
		}

		/// <summary>Creates a call of this kind stamped now, for this address and its company, and adds it.</summary>
		public TCall CreateCall(TCall.eCallType callType)
		{
			// The calls cache is dropped first so the next Calls read includes the new call. A
			// null CompanyID is stored as 0.
			Calls_CACHED = false;
			var call = new TCall(callType);
			call.CallDateAndTime = DateTime.Now;
			call.CompanyID = CompanyID ?? 0;
			call.ForeignID = ID;
			call.ForeignTable = DatabaseTableName;
			call.Add();
			return call;
		}
		#endregion

        public string FriendlyDescription
        {
            get { return DescriptionAndAddressOneLine; }
        }

		#region IRemoteCustomerIsolation Members

		/// <summary>
		/// True only for a company-owned address whose owner ID equals companyID; contact-owned
		/// addresses always give false.
		/// </summary>
		public bool RemoteCustomerIsolationAllow(int companyID)
		{
			return this.ForeignTable == TCompany.DatabaseTableName && this.ForeignID == companyID;
		}

		#endregion

		#region IRemoteSiteIsolation Members

		/// <summary>
		/// A null list of allowed site groupings denies access.
		/// </summary>
		public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
		{
			if (siteGroupings == null)
				return false;
			return siteGroupings.Contains(this.Grouping);
		}

		#endregion

		#region IObjectWithSLA

		public string SLADescriptor
		{
			get { return FriendlyDescription; }
		}

		[GarroraCacheFlag]
		public Boolean SLALinker_CACHED;
		TServiceLevelAgreementLinker _SLALinker;

		/// <summary>
		/// Reading loads the linker for this address once, even when the result is null. The setter
		/// stores the linker, marks it cached and changed so UpdateSpecific saves it, and clears
		/// ServiceLevelAgreement_CACHED so the agreement is read again.
		/// </summary>
		public TServiceLevelAgreementLinker SLALinker
		{
            get
            {
                if (!SLALinker_CACHED)
                {
                    _SLALinker = TServiceLevelAgreementLinker.Get(this);
                    SLALinker_CACHED = true;
                }

                return _SLALinker;
            }
            set
            {
                int valueCompare = -1;
                if (propertyChangeChecks(this, valueCompare, value.SLAID))
                {
                    _SLALinker = value;
                    SLALinker_CACHED = true;
                    ServiceLevelAgreement_CACHED = false;
                    _SLALinker.SomethingChanged = true;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
		}

		/// <summary>
		/// Clears both SLA flags, so the next reads load the linker and then the agreement again.
		/// </summary>
		public void DeCache()
		{
			SLALinker_CACHED = false;
			ServiceLevelAgreement_CACHED = false;
		}

		[GarroraCacheFlag]
		public Boolean ServiceLevelAgreement_CACHED;
		TServiceLevelAgreement _ServiceLevelAggreement;

        /// <summary>
        /// Reads the agreement named by the linker's SLAID with the Archived option. With no linker
        /// it returns null and stays uncached, so each read checks SLALinker again, which is itself
        /// cached.
        /// </summary>
        [ObjectTree("SLA", "", ObjectTreeAttribute.ePurpose.Office365Event
            | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice
            | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TServiceLevelAgreement ServiceLevelAgreement
		{
			get
			{
				if (!ServiceLevelAgreement_CACHED)
				{
					if (SLALinker != null)
					{
						this._ServiceLevelAggreement = new TServiceLevelAgreement(this.SLALinker.SLAID, eReadOptions.Archived);
						ServiceLevelAgreement_CACHED = true;
					}
					else
					{
						this._ServiceLevelAggreement = null;
					}
				}
				return _ServiceLevelAggreement;
			}
		}
		#endregion


        /// <summary>
        /// Resolve contactSync for this objects using its parent.
        /// </summary>
        public void CreateContactSyncFromParent(TBase parentObject, List<TContactSync> contactSyncs = null)
        {
            // Passes the parent's ID and table together with this address's grouping to the sync
            // helper.
            ContactSyncHelpers.ResolveAddressContactSyncUsingParent(parentObject.ID, parentObject.DatabaseTable, Grouping, contactSyncs);
        }

        #region Site Logins

        [GarroraCacheFlag]
        public bool SiteLogins_CACHED;
        List<TSiteLogin> _SiteLogins;
        /// <summary>
        /// Site logins for this grouping, loaded once per cache cycle. Delete clears the flag
        /// before it iterates, so it always works on a fresh list.
        /// </summary>
        public List<TSiteLogin> SiteLogins
        {
            get
            {
                if (!SiteLogins_CACHED)
                {
                    _SiteLogins = TSiteLogin.GetListForSite(Grouping);
                    SiteLogins_CACHED = true;
                }
                return _SiteLogins;
            }
        }

        #endregion Site Logins


        /// <summary>
        /// The change-notification context follows the owner table: contact owners use
        /// Address_Contact, company owners use Address_Company, and any other owner gives null.
        /// </summary>
        public Garrora.Utilities.PCNTypeWrapper.PCNTypeLookUp PCNLookUp
        {
            get
            {
                Garrora.Utilities.PCNTypeWrapper.PCNTypeLookUp tmpLookUp = null;
                if (this.ForeignTable == TContact.DatabaseTableName)
                {
                    tmpLookUp = new Garrora.Utilities.PCNTypeWrapper.PCNTypeLookUp("ForeignTable", ForeignTable, ePCNContext.Address_Contact);
                }
                else if (this.ForeignTable == TCompany.DatabaseTableName)
                {
                    tmpLookUp = new Garrora.Utilities.PCNTypeWrapper.PCNTypeLookUp("ForeignTable", ForeignTable, ePCNContext.Address_Company);
                }
                return tmpLookUp;
            }
        }

    }
}
