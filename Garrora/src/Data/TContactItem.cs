/*
 * TContactItem stores one contact method (a value, an optional second value, a description and an
 * eContactMethod type) and links it to an owning record through ForeignTable plus either ForeignID
 * or ForeignGrouping. Records owned by an address are matched by grouping and all other owners by
 * ID; GetListOfAvaliable, UpdateSpecific and GetOwnerDefaultID all follow this rule. Rows are
 * loaded into fields by LoadDataSpecific and saved by UpdateSpecific, which builds a column list
 * for DoUpdate. Static helpers query the ContactItem table directly, and the remote section builds
 * editor field names from a context prefix plus an item ID.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Reflection;
using System.Runtime.Serialization;
using Garrora.Interfaces;
using Core;
using Core.Exceptions;

namespace Garrora.Data
{
	[DataContract]
	public class TContactItem : TBase, IRecipient, IChksum, IIsSyncable
	{
		/// <summary>
		/// Both statics are looked up from TConst.ObjectMetadata by this type when the class is
		/// first initialised; they are public mutable fields, not constants.
		/// </summary>
		public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TContactItem)].DatabaseTable;
		public static string FriendlyName = TConst.ObjectMetadata[typeof(TContactItem)].FriendlyName;

		private int _ForeignID;
		private int _ForeignGrouping;
		private string _ForeignTable;
		private string _Value;
		private string _Value2;
		private string _Description;
		private bool _Default;
		private string _GUID;
		private bool _PrivateStaffData;
		private bool _Anonymised;
		private DateTime? _AnonymisedDate = null;
		/// <summary>
		/// DisplayNumber is a plain public field with no change tracking, and neither
		/// LoadDataSpecific nor UpdateSpecific reads or writes it.
		/// </summary>
		public int DisplayNumber;
		private eContactMethod _ContactType;

		public bool IsSendToAll { get; set; }

		public bool Anonymised
		{
			get { return _Anonymised; }
			set
			{
				// Every tracked setter in this class works the same way: the field is written only
				// when propertyChangeChecks returns true, and afterPropertyChanged then gets the
				// accessor's own name (here set_Anonymised, because GetCurrentMethod runs inside
				// the setter).
				if (propertyChangeChecks(this, _Anonymised, value, nameof(Anonymised)))
				{
					_Anonymised = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public DateTime? AnonymisedDate
		{
			get { return _AnonymisedDate; }
			set
			{
				if (propertyChangeChecks(this, _AnonymisedDate, value, nameof(AnonymisedDate)))
				{
					_AnonymisedDate = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Only if true can staff see this contact and content.  Staff can only edit items that belong to them
		/// </summary>
		[DatabaseFieldName("PrivateStaffData")]
		[DataMember]
		public bool PrivateStaffData
		{
			get { return _PrivateStaffData; }
			set
			{
				if (propertyChangeChecks(this, _PrivateStaffData, value, nameof(PrivateStaffData)))
				{
					_PrivateStaffData = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Globally unique identifier, to identify the current resource
		/// Also used with integration scenarios for identifying the corresponding 
		/// external system's resource
		/// </summary>
		[DatabaseFieldName("GUID")]
		[DataMember]
		public string GUID
		{
			get { return _GUID; }

			set
			{
				if (propertyChangeChecks(this, _GUID, value, nameof(GUID)))
				{
					_GUID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DataMember]
		public int ForeignID
		{
			get { return _ForeignID; }
			set
			{
				if (propertyChangeChecks(this, _ForeignID, value, nameof(ForeignID)))
				{
					_ForeignID = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The getter calls Utils.ObjectFromTable on every access with Any_USE_WITH_CARE, so each
		/// read may hit the database again. The setter writes the three foreign fields directly and
		/// skips propertyChangeChecks and afterPropertyChanged; it also dereferences value, so
		/// passing null throws.
		/// </summary>
		public TBase ForeignObject
		{
			get { return Utils.ObjectFromTable(_ForeignTable, _ForeignID, eReadOptions.Any_USE_WITH_CARE); }
			set
			{
				_ForeignGrouping = value.Grouping;
				_ForeignID = value.ID;
				_ForeignTable = value._databaseTableName;
			}
		}

		[DataMember]
		public int ForeignGrouping
		{
			get { return _ForeignGrouping; }
			set
			{
				if (propertyChangeChecks(this, _ForeignGrouping, value, nameof(ForeignGrouping)))
				{
					_ForeignGrouping = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("ForeignTable")]
		[DataMember]
		public string ForeignTable
		{
			get { return _ForeignTable; }
			set
			{
				if (propertyChangeChecks(this, _ForeignTable, value, nameof(ForeignTable)))
				{
					_ForeignTable = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		//Cache contact to increase performance when accessed multiple times
		[GarroraCacheFlag]
		public bool Contact_CACHED = false;
		private TContact _contact;
		/// <summary>
		/// A TContact parent set by GetListSQL is returned without any read. Otherwise the result
		/// is cached in _contact: a non-contact ForeignTable caches null, while a
		/// RecordNotFoundException leaves Contact_CACHED false, so the next access tries the read
		/// again.
		/// </summary>
		public TContact Contact
		{
			get
			{
				if (ParentObject != null && (ParentObject is TContact))
				{
					return (TContact)ParentObject;
				}
				else if (Contact_CACHED == false)
				{
					if (_ForeignTable == TContact.DatabaseTableName)
					{
						try
						{
							_contact = new TContact(_ForeignID, eReadOptions.AnyButDraft);
							Contact_CACHED = true;
						}
						catch (RecordNotFoundException)
						{
							_contact = null;
						}
					}
					else
					{
						_contact = null;
						Contact_CACHED = true;
					}
				}
				return _contact;
			}
		}

		public string ContactParentAddressDescription { get { return Contact == null ? "" : Contact.ParentAddressDescription; } }
		public string ContactParentAddress { get { return Contact == null ? "" : Contact.ParentAddressDescriptionAndAddressOneLine; } }
		public string ContactPosition { get { return Contact != null ? Contact.Position : ""; } }

		/// <summary>
		/// Returns "Yes" when ContactMain is true and an empty string otherwise, for display in
		/// lists.
		/// </summary>
		public string ContactMainText { get { return ContactMain ? "Yes" : ""; } }

		public string ContactInvoiceText { get { return ContactInvoice ? "Yes" : ""; } }

		/// <summary>
		/// True only when a contact is resolved and it is the main contact of either its company or
		/// its address; with no contact this is false.
		/// </summary>
		public bool ContactMain
		{
			get
			{
				return Contact != null && (Contact.MainCompanyContact || Contact.MainAddressContact);
			}
		}

		/// <summary>
		/// Same test as ContactMain, but using the invoice contact flags.
		/// </summary>
		public bool ContactInvoice
		{
			get
			{
				return Contact != null && (Contact.InvoiceCompanyContact || Contact.InvoiceAddressContact);
			}
		}

		/// <summary>
		/// Each access builds a new TAddress. It resolves the grouping to the current version ID,
		/// so it returns the latest non-draft version even if the item was linked while an older
		/// version was current.
		/// </summary>
		public TAddress Address
		{
			get
			{
				//Reading the address directly
				if (_ForeignTable == TAddress.DatabaseTableName)
				{
					return new TAddress(TBase.GetCurrentVersionIDFromGrouping(_ForeignTable, _ForeignGrouping), TBase.eReadOptions.AnyButDraft);
				}
				else
					return null;
			}
		}

		[DataMember]
		public eContactMethod ContactType
		{
			get { return _ContactType; }
			set
			{
				if (propertyChangeChecks(this, _ContactType, value, nameof(ContactType)))
				{
					_ContactType = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DatabaseFieldName("Value")]
		[DataMember]
		public string Value
		{
			get { return _Value; }
			set
			{
				if (propertyChangeChecks(this, _Value, value, nameof(Value)))
				{
					_Value = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        [DatabaseFieldName("Value2")]
        [DataMember]
        public string Value2
        {
			get { return _Value2; }
			set
			{
				if (propertyChangeChecks(this, _Value2, value, nameof(Value2)))
				{
					_Value2 = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
        }

        [DatabaseFieldName("Description")]
		[DataMember(Name = "ContactItemDescription")]
		public string Description
		{
			get { return _Description; }
			set
			{
				if (propertyChangeChecks(this, _Description, value, nameof(Description)))
				{
					_Description = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		[DataMember]
		public bool Default
		{
			get { return _Default; }
			set
			{
				if (propertyChangeChecks(this, _Default, value, nameof(Default)))
				{
					_Default = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		public override TBase Root
		{
			// The root is found by searching for the nearest TCompany or TContact.
			get { return FindRoot(new Type[] { typeof(TCompany), typeof(TContact) }); }
		}

		protected override string GetObjectFriendlyName
		{
			get { return FriendlyName; }
		}

		protected override string GetDatabaseTableName
		{
			get { return DatabaseTableName; }
		}

		#region "Fundamental Methods"
		/// <summary>
		/// Every convenience constructor chains down to the (-1, none) constructor before setting
		/// fields.
		/// </summary>
		public TContactItem(string value, string description, eContactMethod contactType) : this(value, description, contactType, false) { }
		public TContactItem(string value, string description, eContactMethod contactType, int v3id, string v3table) : this(value, description, contactType, false, v3id, v3table) { }
		/// <summary>
		/// An empty description leaves _Description at null, and null is also assigned when null is
		/// passed. SomethingChanged is set so that UpdateSpecific writes the new row even though no
		/// property setter ran.
		/// </summary>
		public TContactItem(string value, string description, eContactMethod contactType, bool defaultMethod) : this(-1, TBase.eReadOptions.none)
		{
			this._Value = value;
			if (description != "") this._Description = description;
			this._ContactType = contactType;
			this._Default = defaultMethod;
			this.SomethingChanged = true;
		}

		/// <summary>
		/// The V3 ID and table are stored only when v3id has a value; otherwise v3table is ignored.
		/// </summary>
		public TContactItem(string value, string description, eContactMethod contactType, bool defaultMethod, Nullable<int> v3id, string v3table) : this(-1, TBase.eReadOptions.none)
		{
			this._Value = value;
			if (description != "") this._Description = description;
			this._ContactType = contactType;
			this._Default = defaultMethod;
			if (v3id.HasValue)
			{
				this._V3ID = v3id.Value;
				this._V3Table = v3table;
			}
			this.SomethingChanged = true;
		}

		public TContactItem() : this(-1, eReadOptions.none) { }
		/// <summary>
		/// _databaseTableName is set before ReadDatabase, and CanRead decides whether the ID is
		/// loaded at all.
		/// </summary>
		public TContactItem(int ItemID, eReadOptions opt) : base(ItemID, opt)
		{
			_databaseTableName = DatabaseTableName;
			if (CanRead(ItemID)) ReadDatabase();
		}

		/// <summary>
		/// With ContactType T, Value v and Description d this returns "T: v (d)". A null or empty
		/// description drops the bracketed part and gives "T: v".
		/// </summary>
		public override string ToString()
		{
			if (Description == null || Description == "")
				return ContactType.ToString() + ": " + Value;
			else return ContactType.ToString() + ": " + Value + " (" + Description + ")";
		}

		/// <summary>
		/// MemberwiseClone makes a shallow copy, so the clone shares ParentObject and the cached
		/// _contact reference with the original.
		/// </summary>
		public TContactItem Clone()
		{
			return (TContactItem)this.MemberwiseClone();
		}

		/// <summary>
		/// Returns the ID of the first contact item with matching parameters
		/// </summary>
		/// <param name="foreignGrouping">The grouping of the ContactItem's holding object</param>
		/// <param name="contactMethod">The method used to contact the holding object</param>
		/// <returns>The ID of an aplicable contact item, 0 if empty</returns>
		public static int GetIDbyGrouping(int foreignGrouping, string foreignTable, eContactMethod contactMethod)
		{
			// The values are formatted straight into the SQL text. GetValueOrDefault turns "no
			// matching row" into 0.
			return Sql.ExecuteGetFirstValue(Sql.Format("select id from [ContactItem] where foreignGrouping = {0} and foreignTable = '{1}' and contactType = '{2}' {!dad} ", foreignGrouping, foreignTable, contactMethod.ToString())).GetValueOrDefault();
		}

		/// <summary>
		/// Returns the ID of the first contact item with matching parameters.
		/// </summary>
		/// <param name="foreignID">The ID of the ContactItem's holding object</param>
		/// <param name="contactMethod">The method used to contact the holding object</param>
		/// <returns>The ID of an aplicable contact item, 0 if empty</returns>
		public static int GetIDbyID(int foreignID, string foreignTable, eContactMethod contactMethod)
		{
			// Same as GetIDbyGrouping, but it matches the owner's ID instead of its grouping; it
			// also returns 0 when no row matches.
			return Sql.ExecuteGetFirstValue(Sql.Format("select id from [ContactItem] where foreignID = {0} and foreignTable = '{1}' and contactType = '{2}' {!dad} ", foreignID, foreignTable, contactMethod.ToString())).GetValueOrDefault();
		}

		public static List<TContactItem> GetList()
		{
			// This delegates to the generic base GetList with the table-wide query and no parent
			// object.
			return GetList<TContactItem>(Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName), null, null, false, false);
		}

		/// <summary>
		/// For an address owner, the passed ID is first turned into the address grouping, so items
		/// saved against any version of that address are found. Other owners are matched on
		/// foreignid as passed.
		/// </summary>
		public static List<TContactItem> GetListOfAvaliable(int foreignIDorGroup, string foreignTable, TBase o)
		{
			string sql;
			// Example: for an address ID whose grouping is 7, the query becomes foreigngrouping=7
			// with the address table name as ForeignTable.
			if (foreignTable == TAddress.DatabaseTableName)
			{
				foreignIDorGroup = TAddress.GetGrouping(foreignIDorGroup);
				sql = "select * from [ContactItem] where foreigngrouping={0} and ForeignTable = '{1}' {!dad}";
			}
			else
			{
				sql = "select * from [ContactItem] where foreignid={0} and ForeignTable = '{1}' {!dad}";
			}
			sql = Sql.Format(sql, foreignIDorGroup, foreignTable);
			return GetListSQL(sql, o);
		}

		/// <summary>
		/// This is only a differently named entry point; the address-ID-to-grouping conversion
		/// happens inside GetListOfAvaliable.
		/// </summary>
		public static List<TContactItem> GetList(int IDorGrouping, string foreignTable, TBase o)
		{
			return GetListOfAvaliable(IDorGrouping, foreignTable, o);
		}

		public static List<TContactItem> GetListSQL(string sql, TBase o)
		{
			TContactItem obj = new TContactItem();
			List<TContactItem> l = new List<TContactItem>();

			TSuperBase.DbContainer dbc = new TSuperBase.DbContainer();

			int max = -1;
			try
			{
				sql = Sql.Format(sql);
				// GetListStart opens the reader. The finally block passes the container to
				// GetListEnd even when LoadData throws partway through the rows.
				dbc = TSuperBase.GetListStart(sql, null, null, false);
				int i = 0;
				while (dbc.dataReader.Read())
				{
					i++;
					obj = new TContactItem();
					obj.LoadData(dbc.dataReader, false);
					// Assigning the parent lets the Contact property return o directly when o is a
					// TContact, which avoids one read per item.
					obj.ParentObject = o;
					l.Add(obj);
					if (i >= max & max >= 0)
					{
						break;
					}
				}
			}
			finally
			{
				TSuperBase.GetListEnd(dbc, null);
			}
			return l;
		}

		#endregion

		#region "Update & Delete & Restore Methods"
		protected override TBase.eDeleteMethod DeleteMethod()
		{
			// Deleting a contact item archives it instead of removing the row.
			return TBase.eDeleteMethod.Archive;
		}

		protected override void UpdateSpecific(bool isDraft, int previousID)
		{
			ArrayList paramList = new ArrayList();
			int newVer = VersionNumber;
			// Nothing is written unless a property changed or a draft is being saved.
			if (SomethingChanged | isDraft)
			{
				if (!isDraft)
				{
					//Don't cascade this rule, so it won't be re-evaluated and defaults changes
					if (!GetOwnerDefaultID().HasValue)
					{
						Default = true;
					}
				}


				// An item saved without a GUID gets a new one here, so every saved row carries a
				// GUID.
				if (GUID == null || GUID == "")
					GUID = Guid.NewGuid().ToString();
				// Address-owned items save ForeignGrouping and other items save ForeignID, each
				// without the other column. This keeps the grouping-versus-ID matching used by the
				// read queries.
				if (ForeignTable == TAddress.DatabaseTableName)
				{
					paramList.Add(new columnInfo("ForeignGrouping", ForeignGrouping));
				}
				else
				{
					paramList.Add(new columnInfo("ForeignID", ForeignID));
				}
				paramList.Add(new columnInfo("ForeignTable", ForeignTable));
				paramList.Add(new columnInfo("ContactType", ContactType.ToString()));
				paramList.Add(new columnInfo("Value", Value));
                paramList.Add(new columnInfo("Value2", Value2));
				paramList.Add(new columnInfo("Description", Description));
				paramList.Add(new columnInfo("Default", Default));
				paramList.Add(new columnInfo("GUID", GUID));
				paramList.Add(new columnInfo("PrivateStaffData", PrivateStaffData));
				paramList.Add(new columnInfo("Anonymised", _Anonymised));
				paramList.Add(new columnInfo("AnonymisedDate", _AnonymisedDate));
				// DoUpdate returns the row ID and updates newVer by reference; both are written
				// back so the object reflects the saved version.
				ID = DoUpdate(paramList, ref newVer, isDraft);
				VersionNumber = newVer;
			}
		}
		#endregion

		#region "Read Methods"
		/// <summary>
		/// If a column is missing, the reader indexer throws IndexOutOfRangeException, which is
		/// passed to MissingColumnError. Fields assigned before the missing column keep their newly
		/// loaded values.
		/// </summary>
		protected override void LoadDataSpecific(DbDataReader dr)
		{
			string dtlContactType = "";
			try
			{
				_ForeignTable = AssignValue(_ForeignTable, dr["ForeignTable"]);
				_ForeignID = AssignValue(_ForeignID, dr["ForeignID"]);
				_ForeignGrouping = AssignValue(_ForeignGrouping, dr["ForeignGrouping"]);
				_Value = AssignValue(_Value, dr["Value"]);
                _Value2 = AssignValue(_Value2, dr["Value2"]);
				_Description = AssignValue(_Description, dr["Description"]);
				_Default = AssignValue(_Default, dr["Default"]);
				_GUID = AssignValue(_GUID, dr["GUID"]);
				// A missing GUID is filled in memory by writing the field directly, which bypasses
				// change tracking, so it is saved only when something else triggers
				// UpdateSpecific.
				if (_GUID == null || _GUID == "")
					_GUID = Guid.NewGuid().ToString();
				_PrivateStaffData = AssignValue(_PrivateStaffData, dr["PrivateStaffData"]);
				dtlContactType = AssignValue(dtlContactType, dr["ContactType"]);
				try
				{
					// Parsing ignores case. An empty or unrecognised name throws ArgumentException
					// and falls back to Unknown, while a numeric string parses to that number even
					// if it is not a named member.
					_ContactType = (eContactMethod)Enum.Parse(typeof(eContactMethod), dtlContactType, true);
				}
				catch (ArgumentException)
				{
					_ContactType = eContactMethod.Unknown;
				}
				_Anonymised = AssignValue(_Anonymised, dr["Anonymised"]);
				_AnonymisedDate = AssignValue(_AnonymisedDate, dr["AnonymisedDate"]);
			}
			catch (IndexOutOfRangeException mce)
			{
				MissingColumnError(DatabaseTableName, mce.Message);
			}
		}

		#endregion

		/// <summary>
		/// Returns the ID of the default contact item for this address and contact type.
		/// If multiple exist, returns the first.
		/// Returns null if none are found
		/// </summary>
		public static int? GetDefaultID(int addressID, eContactMethod contactType)
		{
			// Note the placeholder order: {2} is the contact type and {3} is the address table
			// name. The query matches on ForeignID and returns null when no default row exists.
			return Sql.ExecuteGetFirstValue(
				Sql.Format(
					"select id from {0} where [default]={true} and [ForeignID] = {1} " +
					"and [ForeignTable] = '{3}' and [contactType] = '{2}' {!deleted} {!draft}",
					DatabaseTableName, addressID, contactType.ToString(), TAddress.DatabaseTableName
				)
			);
		}
		public static string GetDefault(int addressID, eContactMethod contactType)
		{
			// Same filter as GetDefaultID, but it returns the value column instead of the ID.
			return Sql.ExecuteSQLGetFirstValueS(
				Sql.Format(
					"select value from {0} where [default]={true} and [ForeignID] = {1} " +
					"and ForeignTable = '{3}' and [contactType] = '{2}' {!deleted} {!draft}",
					DatabaseTableName, addressID, contactType.ToString(), TAddress.DatabaseTableName
				)
			);
		}

		public static string GetDefaultDescription(int addressID, eContactMethod contactType)
		{
			// The description of the owner's default item is read first.
			string description = Sql.ExecuteSQLGetFirstValueS(
				Sql.Format(
					"select description from {0} where [default]={true} and [ForeignID] = {1} " +
					"and ForeignTable = '{3}' and [contactType] = '{2}' {!deleted} {!draft}",
					DatabaseTableName, addressID, contactType.ToString(), TAddress.DatabaseTableName
				)
			);
			// An empty description falls back to the text stored for this contact type's name by
			// TContactItemType.ReadValue.
			if (description == "")
			{
				description = TContactItemType.ReadValue(contactType.ToString());
			}
			return description;
		}

		/// <summary>
		/// Returns the ID of the default item of this contact type for this item's owner,
		/// matching address owners by grouping and other owners by ID. Null if none.
		/// </summary>
		private int? GetOwnerDefaultID()
		{
			// The column name is concatenated into the format string before Sql.Format runs. For
			// example, an address-owned item with grouping 12 filters on [ForeignGrouping] = 12
			// and its own ForeignTable.
			bool byGrouping = ForeignTable == TAddress.DatabaseTableName;
			return Sql.ExecuteGetFirstValue(
				Sql.Format(
					"select id from {0} where [default]={true} and [" + (byGrouping ? "ForeignGrouping" : "ForeignID") + "] = {1} " +
					"and [ForeignTable] = '{3}' and [contactType] = '{2}' {!deleted} {!draft}",
					DatabaseTableName, byGrouping ? ForeignGrouping : ForeignID, ContactType.ToString(), ForeignTable
				)
			);
		}

		#region IRecipient Members

		public string RecipientDisplayName
		{
			get
			{
				// Value is the fallback for owners that are neither an address nor a contact.
				var s = Value;

				//Get the recipient description
				if (ForeignObject.GetType() == typeof(TAddress))
				{
					// For an address owner this gives "company description-and-address (value)";
					// it calls Address twice, and each call constructs a new TAddress.
					s = string.Format("{0} {1} ({2})", Address.CompanyDisplayName, Address.DescriptionAndAddress, Value);
				}
				else if (ForeignObject.GetType() == typeof(TContact))
				{
					// For a contact owner this gives "full name (value)", using the cached Contact
					// property.
					s = string.Format("{0} ({1})", Contact.FullName, Value);
				}
				return s;
			}
		}

		#endregion

		#region "ITEMS PROPERTIES"
		// Description for UI
		public override string DisplayName => ToString();
		// Contact type and value, without the description part
		public string DisplayNameWithoutDescription => ContactType.ToString() + ": " + Value;

		#endregion

		#region "Remote only"

		/// <summary>
		/// These strings name the fields and sections that the remote editor uses to identify new
		/// and existing contact items.
		/// </summary>
		public const string REMOTE_CONTACT_TYPE_DEFAULT = "Select Type...";
		public const string REMOTE_NEW_CONTACT_ITEM = "NEWCONTACTITEM_";
		public const string REMOTE_SECTION_CONTACT = "CONTACT";
		public const string REMOTE_SECTION_INVOICEADDRESS = "INVOICEADDRESS";
		public const string REMOTE_SECTION_MAINADDRESS = "MAINADDRESS";
		public const string REMOTE_SECTION_SITEADDRESS = "SITEADDRESS";

		public const string REMOTE_EXISTING_CONTACTITEM = "EXISTINGCONTACTITEM";
		public const string REMOTE_EXISTING_CONTACTITEM_PREFIX_INVOICEADDRESS = "EXISTINGCONTACTITEM_INVOICEADDRESS_";
		public const string REMOTE_EXISTING_CONTACTITEM_PREFIX_MAINADDRESS = "EXISTINGCONTACTITEM_MAINADDRESS_";
		public const string REMOTE_EXISTING_CONTACTITEM_PREFIX_SITEADDRESS = "EXISTINGCONTACTITEM_SITEADDRESS_";
		public const string REMOTE_EXISTING_CONTACTITEM_PREFIX_CONTACT = "EXISTINGCONTACTITEM_CONTACT_";

		/// <summary>
		/// This context decides which EXISTINGCONTACTITEM prefix EncodeRemoteEditorName uses.
		/// </summary>
		public enum eRemoteContactItemContext
		{
			SiteAddress,
			InvoiceAddress,
			MainAddress,
			Contact,
		}

		/// <summary>
		/// The result is the context prefix followed by the item ID. For example, ID 42 in
		/// MainAddress gives "EXISTINGCONTACTITEM_MAINADDRESS_42", and a context value not listed
		/// in the switch leaves the prefix empty, giving just "42".
		/// </summary>
		public static string EncodeRemoteEditorName(int contactItemID, eRemoteContactItemContext context)
		{
			string prefix = "";
			switch (context)
			{
				case eRemoteContactItemContext.Contact:
					prefix = REMOTE_EXISTING_CONTACTITEM_PREFIX_CONTACT;
					break;
				case eRemoteContactItemContext.MainAddress:
					prefix = REMOTE_EXISTING_CONTACTITEM_PREFIX_MAINADDRESS;
					break;
				case eRemoteContactItemContext.InvoiceAddress:
					prefix = REMOTE_EXISTING_CONTACTITEM_PREFIX_INVOICEADDRESS;
					break;
				case eRemoteContactItemContext.SiteAddress:
					prefix = REMOTE_EXISTING_CONTACTITEM_PREFIX_SITEADDRESS;
					break;
			}
			return prefix + contactItemID.ToString();
		}
		#endregion
	}
}
