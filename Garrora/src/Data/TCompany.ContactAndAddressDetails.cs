/*
 * Exposes a company's contract expiry dates, account settings, linked user, contact and address
 * fields, notes and related record lists, mostly as read-only properties that read from
 * MainAddress, InvoiceAddress, InvoiceContact, Contact and the contract lists. Related records
 * such as incidents, the user, calls, documents and notes are loaded from the data layer on first
 * read and kept in backing fields guarded by *_CACHED flags, so later reads return the same
 * objects until a flag is cleared, as ClearRateLinksCacheFlag does for rate links. Setters go
 * through propertyChangeChecks and afterPropertyChanged, and some numeric values are clamped
 * first. Many flat string properties carry CSV import, mail-merge and report attributes and return
 * an empty string when the address or contact they read is missing.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Reflection;
using System.Runtime.Serialization;

using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.FGas;

namespace Garrora.Data
{
	public partial class TCompany : TBase, IDuplicateCheck<TCompany>,IHasNotes,IHasDocuments, IHasEmailRefreshThread, IHasClassifications, IHasRates, IHasCostRates, IHasCurrency, IIsLinkable, IHasJobSheets, IHasQuotes, IHasInvoices, IHasSalesOrders,IHasContact,IHasContactItems,IHasPurchaseOrders, IHasPurchaseInvoices,IIsGenericSearchable,INetworkNotifyOnDelete, IHasContacts, IHasAddresses, IHasProjects, IHasIncidents, IHasInvoicesAndCredits, IHasCalls, IHasRefrigerentTransactions, IHasQualifications
	{
		#region Contract Overrides

		/// <summary>
		/// Returns the most recent expiry date for All VIPContracts.
		/// If there are no VIPContracts it will return null.
		/// </summary>
		public DateTime? VIPExpiryDate
		{
			// Sorts VIPContracts in place, latest EndDate first, then reads index 0, so the shared
			// list keeps the new order for every other reader. Contracts ending in months five,
			// two and nine are reordered nine, five, two and month nine's date is returned. An
			// empty list gives null without sorting.
			get
			{
				DateTime? result = null;
				if (VIPContracts.Count>0)
				{
					VIPContracts.Sort(new Comparison<TContract>((a, b) => b.EndDate.Value.CompareTo(a.EndDate.Value)));
					result = VIPContracts[0].EndDate;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the most recent expiry date for All GarroraCover TContracts.
		/// If there are no GarroraCover contracts it will return null.
		/// </summary>
		public DateTime? GarroraCoverExpiryDate
		{
			// Same in-place descending sort on GarroraCoverContracts; each contract needs a
			// non-null EndDate because the comparison reads EndDate.Value on both sides.
			get
			{
				DateTime? result = null;
				if (GarroraCoverContracts.Count > 0)
				{
					GarroraCoverContracts.Sort(new Comparison<TContract>((a, b) => b.EndDate.Value.CompareTo(a.EndDate.Value)));
					result = GarroraCoverContracts[0].EndDate;
				}
				return result;
			}
		}

		/// <summary>
		/// Returns the most recent expiry date for All ELLATRACover TContracts.
		/// If there are no ELLATRACoverContracts it will return null.
		/// </summary>
		public DateTime? ELLATRACoverExpiryDate
		{
			get
			{
				DateTime? result = null;
				if (ELLATRACoverContracts.Count > 0)
				{
					// Same in-place descending sort: after any read, ELLATRACoverContracts[0] is
					// the latest ending contract, and a null EndDate throws.
					ELLATRACoverContracts.Sort(new Comparison<TContract>((a, b) => b.EndDate.Value.CompareTo(a.EndDate.Value)));
					result = ELLATRACoverContracts[0].EndDate;
				}
				return result;
			}
		}
		#endregion

		/// <summary>
		/// Holds the AccountsDepartment. Mainly used for Sage Accounts Export
		/// </summary>
		[DataMember]
		public int AccountsDepartment
		{
			get { return _AccountsDepartment; }
			set
			{
				// propertyChangeChecks compares the unclamped value, so the range rule is applied
				// only after the change has been accepted.
				if (propertyChangeChecks(this, _AccountsDepartment, value))
				{
					// The stored value is kept in the range 0 to 999: -5 is stored as 0 and 1500
					// as 999.
					if (value < 0)
						value = 0;
					else if (value > 999)
						value = 999;
					_AccountsDepartment = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		#region UserObject

		/// <summary>
		/// Returns all Active Sales Incidents
		/// </summary>
		public List<TIncidentItem> SalesIncidents
		{
			get
			{
				// Loaded once for this company's ID; later reads return the same list object until
				// SalesIncidents_CACHED is cleared, so records added in the database meanwhile are
				// not seen.
				if (!SalesIncidents_CACHED)
				{
					_SalesIncidents = TIncidentItem.GetList(TIncidentItem.eIncidentType.Sales, ID);
					SalesIncidents_CACHED = true;
				}
				return _SalesIncidents;
			}
		}

		/// <summary>
		/// Returns all Active Tech Incidents
		/// </summary>
		public List<TIncidentItem> TechIncidents
		{
			get
			{
				// Same lazy load as SalesIncidents for the Tech incident type, with its own cache
				// flag.
				if (!TechIncidents_CACHED)
				{
					_TechIncidents = TIncidentItem.GetList(TIncidentItem.eIncidentType.Tech, ID);
					TechIncidents_CACHED = true;
				}
				return _TechIncidents;
			}
		}

		/// <summary>
		/// Returns all Active Service Incidents
		/// </summary>
		public List<TServiceIncident> ServiceIncidents
		{
			get
			{
				if (!ServiceIncidents_CACHED)
				{
					// Passes null for the two middle arguments and requests only
					// eReadOptions.Active records for this company.
					_ServiceIncidents = TServiceIncident.GetList(ID, null, null, eReadOptions.Active);
					ServiceIncidents_CACHED = true;
				}
				return _ServiceIncidents;
			}
		}

		/// <summary>
		/// When the user is true to false, and then back to true, still save the original user
		/// </summary>
		public TUser backupUser { get; set; }

		/// <summary>
		/// Indicates whether this TCompany should have a User associated with it.
		/// </summary>
		public bool HasUser
		{
			get
			{
				// Reading HasUser goes through the User getter, so the first read can trigger the
				// database lookup there.
				return (User != null);
			}
			set
			{
				// The comparison is against the current HasUser result, so setting the value it
				// already has changes nothing and sets no flags.
				if (propertyChangeChecks(this, HasUser, value))
				{
					SomethingChanged = true;
					if (value)
					{
						// No user remembered from earlier: reuse a user already stored for this
						// company before creating a new record.
						if (backupUser == null)
						{
							// see if there are are any left over User objects that where added in error
							List<TUser> existingUsers = TUser.GetListForCompany(ID, true);
							// Unlike the User getter, GetListForCompany is called with true here;
							// when several users come back, the highest ID is taken and
							// unarchived, so an earlier user is brought back rather than a second
							// one created.
							if (existingUsers.Count > 0)
							{
								existingUsers.Sort(new Comparison<TUser>((a, b) => b.ID.CompareTo(a.ID))); // New ID=Higher one
								_User = existingUsers[0];
								_User.UseLockingForThisObject = false;
								_User.Archived = false;
							}
							else
							{
								// No stored user exists: create one, call Add, then link it to
								// this company through ForeignID and ForeignTable, the latter
								// being this record's table name.
								_User = new TUser();
								_User.UseLockingForThisObject = false;
								_User.Add();
								_User.ForeignID = ID;
								_User.ForeignTable = DatabaseTableName;
							}
							// Mark the user changed and parented to this company, keep it in
							// backupUser, and set User_CACHED so the User getter returns this
							// object instead of querying again.
							_User.SomethingChanged = true;
							_User.ParentObject = this;
							backupUser = _User;
							User_CACHED = true;
						}
						else // If the User was removed, but then re-added: reassign
						{
							// Restore the same TUser object held from before it was unlinked, so
							// clearing and then setting HasUser again reuses it instead of
							// creating a second user.
							_User = backupUser;
							User_CACHED = true;
							_User.UseLockingForThisObject = false; 
							_User.SomethingChanged = true;
						}
					}
					else // Remove the Ref to this user
					{
						// Only the reference is dropped; backupUser still holds the user, and
						// User_CACHED stays true so User returns null rather than reloading the
						// stored user.
						_User = null;
						User_CACHED = true;
					}
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Reference to the User
		/// </summary>
		public TUser User
		{
			get
			{
				// The first read takes the first user returned for this ID, parents it to this
				// company, turns off its locking and keeps it in backupUser for HasUser to restore
				// later; with no users, null is cached.
				if (!User_CACHED)
				{
					_User = null;
					List<TUser> tempUserList = TUser.GetListForCompany(ID);
					if (tempUserList.Count > 0)
					{
						_User = tempUserList[0];
						_User.ParentObject = this;
						_User.UseLockingForThisObject = false;
						backupUser = _User;
					}
					User_CACHED = true;
				}
				return _User;
			}
		}

		#endregion

		/// <summary>
		/// Prefixes the customer account code when it is non-empty: code C100 with display name N
		/// gives "C100 N"; a null or empty code gives the display name alone.
		/// </summary>
		public string CustomerAccountCodeAndDisplayName
		{
			get
			{
				if (CustomerAccountCode == null || CustomerAccountCode == "")
				{
					return DisplayName;
				}
				else
				{
					return CustomerAccountCode + " " + DisplayName;
				}

			}
		}

		/// <summary>
		/// Same rule as CustomerAccountCodeAndDisplayName, using the supplier account code.
		/// </summary>
		public string SupplierAccountCodeAndDisplayName
		{
			get
			{
				if (SupplierAccountCode == null || SupplierAccountCode == "")
				{
					return DisplayName;
				}
				else
				{
					return SupplierAccountCode + " " + DisplayName;
				}
			}
		}

		[CsvImportField("Credit Limit")]
		[DataMember]
		[ObjectTree("Credit Limit", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
		[PCNProperty(typeof(decimal), "Credit Limit", "CreditLimit", DisplayFormat = GarroraReportOptions.eDisplayFormat.Decimal2)]

		public Decimal CreditLimit
		{
			get { return _CreditLimit; }
			set
			{
				if (propertyChangeChecks(this, _CreditLimit, value))
				{
					// Negative limits are stored as 0 and there is no upper bound; the change
					// check has already run on the raw value.
					if (value < 0)
						value = 0;
					_CreditLimit = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}

		}

		[CsvImportField("(Main Contact)Email")]
		[GarroraMailMerge("MainContactEmailAddress", "Contact Email")]
		[GarroraReportOptions(true, false, "Contact Email")]
		public string MainContactEmailAddress
		{
			// Returns an empty string when there is no main address or it has no main contact,
			// otherwise the contact's own value, which can itself be null; the MainContact getters
			// in this file use the same guard.
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null)
					return "";
				else
					return MainAddress.MainContact.EmailAddress;
			}
		}

		[CsvImportField("(Main Contact)Tel")]
		[GarroraMailMerge("MainContactTelNo", "Contact Tel No")]
		[GarroraReportOptions(true, false, "Contact Tel No")]
		public String MainContactTelNo
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.Telephone;
			}
		}

		[GarroraMailMerge("MainContactFaxNo", "Contact Fax No")]
		[GarroraReportOptions(true, false, "Contact Fax No")]
		public String MainContactFaxNo
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.Fax;
			}
		}

		[CsvImportField("(Main Contact)Website")]
		[GarroraMailMerge("MainContactWebsite", "Contact Website")]
		[GarroraReportOptions(true, false, "Contact Website")]
		public string MainContactWebsite
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.URL;
			}
		}

		[CsvImportField("(Invoice Contact)Email")]
		[GarroraReportOptions(true, false, "Invoice Contact Email")]
		public string InvoiceContactEmailAddress
		{
			get
			{
				// These four invoice contact getters read the InvoiceContact property, while the
				// invoice salutation, name, position and mobile getters further down read
				// InvoiceAddress.MainContact instead.
				if (InvoiceContact == null)
					return "";
				else
					return InvoiceContact.EmailAddress;
			}
		}

		[CsvImportField("(Invoice Contact)Tel")]
		[GarroraReportOptions(true, false, "Invoice Contact Tel No")]
		public String InvoiceContactTelNo
		{
			get
			{
				if (InvoiceContact == null) return "";
				return InvoiceContact.Telephone;
			}
		}

		[CsvImportField("(Invoice Contact)Fax")]
		[GarroraReportOptions(true, false, "Invoice Contact Fax No")]
		public String InvoiceContactFaxNo
		{
			get
			{
				if (InvoiceContact == null) return "";
				return InvoiceContact.Fax;
			}
		}

		[CsvImportField("(Invoice Contact)Website")]
		[GarroraReportOptions(true, false, "Invoice Contact Website")]
		public String InvoiceContactWebsite
		{
			get
			{
				if (InvoiceContact == null) return "";
				return InvoiceContact.URL;
			}
		}

		[GarroraReportOptions(true, true, "Invoice Company Email")]
		public string MainEmailAddress
		{
			get
			{
				// Returns the same value as MainEmail and MainAddressEmail, under a different
				// report label.
				if (MainAddress != null) return MainAddress.EmailAddress;
				return "";
			}

		}

		[GarroraMailMerge("ContractList", "(Contract) List", true)]
		public String ContractList
		{
			// The getter returns an empty string, like EquipmentList; both mail-merge attributes
			// pass true as their third argument.
			get { return ""; }
		}

		[GarroraMailMerge("EquipmentList", "(Equipment) List", true)]
		public String EquipmentList
		{
			get { return ""; }
		}

		[GarroraMailMerge("Date", "Date")]
		public String Date
		{
			// Current local date in the long date format of the current culture, computed on every
			// read.
			get { return DateTime.Now.ToLongDateString(); }
		}

		[GarroraMailMerge("MainTelNo", "Main Tel No")]
		[GarroraReportOptions(true, false, "Main Tel No")]
		public String MainTelNo
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.Telephone;
			}
		}

		[GarroraMailMerge("MainFax", "Main Fax No")]
		[GarroraReportOptions(true, false, "Main Fax No")]
		public String MainFax
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.Fax;
			}
		}

		[GarroraMailMerge("MainEmail", "Main Email")]
		[GarroraReportOptions(true, false, "Main Email")]
		public string MainEmail
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.EmailAddress;
			}
		}

		[GarroraMailMerge("MainWebsite", "Main Website")]
		[GarroraReportOptions(true, false, "Main Website")]
		public String MainWebsite
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.URL;
			}
		}


		[CsvImportField("(Main Address)Line1")]
		[GarroraMailMerge("MainAddressLine1", "(Main Address) Line 1")]
		public String MainAddressLine1
		{
			get
			{
				// Main address lines come from the address's CompactAddressLine properties, while
				// the invoice address lines further down read the plain Line1 to Line3.
				if (MainAddress != null) return MainAddress.CompactAddressLine1;
				return "";
			}
		}

		[CsvImportField("(Main Address)Line2")]
		[GarroraMailMerge("MainAddressLine2", "(Main Address) Line 2")]
		public String MainAddressLine2
		{
			get
			{
				if (MainAddress != null) return MainAddress.CompactAddressLine2;
				return "";
			}
		}

		[CsvImportField("(Main Address)Line3")]
		[GarroraMailMerge("MainAddressLine3", "(Main Address) Line 3")]
		public String MainAddressLine3
		{
			get
			{
				if (MainAddress != null) return MainAddress.CompactAddressLine3;
				return "";
			}
		}

		[GarroraMailMerge("MainAddressLine4", "(Main Address) Line 4")]
		public String MainAddressLine4
		{
			get
			{
				if (MainAddress != null) return MainAddress.CompactAddressLine4;
				return "";
			}
		}

		[CsvImportField("(Main Address)Town")]
		[GarroraReportOptions(true, false, "Main Address Town/City")]
		public String MainAddressTownCity
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.Town;
			}
		}

		[CsvImportField("(Main Address)Description")]
		public String MainAddressDescription
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.Description;
			}
		}

		[CsvImportField("(Main Address)Reference")]
		public String MainAddressReference
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.Reference;
			}
		}

		[CsvImportField("(Main Address)Postcode")]
		public String MainAddressPostCode
		{
			get
			{
				if (MainAddress != null) return MainAddress.Postcode;
				return "";
			}
		}

		[CsvImportField("(Main Address)County")]
		public String MainAddressCounty
		{
			get
			{
				if (MainAddress != null) return MainAddress.County;
				return "";
			}
		}

		[CsvImportField("(Main Address)Country")]
		public String MainAddressCountry
		{
			get
			{
				// The country is turned into text with ToString, whereas InvoiceAddressCountry
				// returns CountryDescription.
				if (MainAddress != null && MainAddress.Country != null) return MainAddress.Country.ToString();
				return "";
			}
		}

		[CsvImportField("(Main Address)Tel")]
		public String MainAddressTelephone
		{
			get
			{
				if (MainAddress != null) return MainAddress.Telephone;
				return "";
			}
		}

		[CsvImportField("(Main Address)Mobile")]
		public String MainAddressMobile
		{
			get
			{
				if (MainAddress != null) return MainAddress.Mobile;
				return "";
			}
		}

		[CsvImportField("(Main Address)Fax")]
		public String MainAddressFax
		{
			get
			{
				if (MainAddress != null) return MainAddress.Fax;
				return "";
			}
		}

		[CsvImportField("(Main Address)Email")]
		public String MainAddressEmail
		{
			get
			{
				if (MainAddress != null) return MainAddress.EmailAddress;
				return "";
			}
		}

		[CsvImportField("(Main Address)Website")]
		public String MainAddressWebsite
		{
			get
			{
				if (MainAddress != null) return MainAddress.URL;
				return "";
			}
		}

		[CsvImportField("(Invoice Address)Description")]
		public String InvoiceAddressDescription
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.Description;
			}
		}

		[CsvImportField("(Invoice Address)Reference")]
		public String InvoiceAddressReference
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.Reference;
			}
		}

		[CsvImportField("(Invoice Address)County")]
		public String InvoiceAddressCounty
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.County;
			}
		}

		[CsvImportField("(Invoice Address)Tel")]
		public String InvoiceAddressTelephone
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.Telephone;
			}
		}

		[CsvImportField("(Invoice Address)Mobile")]
		public String InvoiceAddressMobile
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.Mobile;
			}
		}

		[CsvImportField("(Invoice Address)Fax")]
		public String InvoiceAddressFax
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.Fax;
			}
		}

		[CsvImportField("Currency (ISO 4217)")]
		public String CurrencyISO
		{
			// Looks up the currency for the stored _CurrencyID on every read and returns its
			// ISOCODEA.
			get { return TCurrency.GetCurrencyOrDefault(_CurrencyID).ISOCODEA; }
		}

		[CsvImportField("(Main Contact)Salutation")]
		public String MainContactSalutation
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.Salutation;
			}
		}

		[CsvImportField("(Main Contact)First Name")]
		public String MainContactFirstName
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.FirstName;
			}
		}

		[CsvImportField("(Main Contact)Surname")]
		public String MainContactSurname
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.Surname;
			}
		}

		[CsvImportField("(Main Contact)Position")]
		public String MainContactPosition
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.Position;
			}
		}

		[CsvImportField("(Main Contact)Mobile")]
		public String MainContactMobile
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.Mobile;
			}
		}

		[CsvImportField("(Main Contact)Fax")]
		public String MainContactFax
		{
			get
			{
				if (MainAddress == null || MainAddress.MainContact == null) return "";
				return MainAddress.MainContact.Fax;
			}
		}

		[CsvImportField("(Invoice Contact)Salutation")]
		public String InvoiceContactSalutation
		{
			get
			{
				// Invoice name fields read InvoiceAddress.MainContact and return an empty string
				// when either the address or its main contact is null.
				if (InvoiceAddress == null || InvoiceAddress.MainContact == null) return "";
				return InvoiceAddress.MainContact.Salutation;
			}
		}

		[CsvImportField("(Invoice Contact)First Name")]
		public String InvoiceContactFirstName
		{
			get
			{
				if (InvoiceAddress == null || InvoiceAddress.MainContact == null) return "";
				return InvoiceAddress.MainContact.FirstName;
			}
		}

		[CsvImportField("(Invoice Contact)Surname")]
		public String InvoiceContactSurname
		{
			get
			{
				if (InvoiceAddress == null || InvoiceAddress.MainContact == null) return "";
				return InvoiceAddress.MainContact.Surname;
			}
		}

		[CsvImportField("(Invoice Contact)Position")]
		public String InvoiceContactPosition
		{
			get
			{
				if (InvoiceAddress == null || InvoiceAddress.MainContact == null) return "";
				return InvoiceAddress.MainContact.Position;
			}
		}

		[CsvImportField("(Invoice Contact)Mobile")]
		public String InvoiceContactMobile
		{
			get
			{
				if (InvoiceAddress == null || InvoiceAddress.MainContact == null) return "";
				return InvoiceAddress.MainContact.Mobile;
			}
		}

		[GarroraMailMerge("AccountManagerOrLastContact", "Account Manager Or Last Contact")]
		public string AccountManagerOrLastContact
		{
			get
			{
				string retStrVal = string.Empty;
				// The account manager's name is used only when AccountManagerID is positive, the
				// manager loads, and it is neither archived, deleted nor marked as no longer
				// employed.
				if (AccountManagerID > 0 && AccountManager != null && !AccountManager.ArchivedOrDeleted && !AccountManager.NoLongerEmployed)
				{
					retStrVal = string.Format("{0} {1}", AccountManager.FirstName, AccountManager.Surname);
				}
				else
				{
					// Otherwise the calls are loaded with false as the second argument, sorted
					// ascending by CallDateAndTime and reversed, so index 0 is the newest call;
					// only that call is checked, and older calls are not tried if it has no
					// AssignedContact.
					var callHistory = TCall.GetList(ID, false);
					if (callHistory != null && callHistory.Count > 0)
					{
						callHistory.Sort(new Comparison<TCall>((TCall a, TCall b) => a.CallDateAndTime.CompareTo(b.CallDateAndTime)));
						callHistory.Reverse();
						var call = callHistory[0];
						if (call != null && call.AssignedContact != null)
						{
							retStrVal = string.Format("{0} {1}", call.AssignedContact.FirstName, call.AssignedContact.Surname);
						}
					}
				}

				// Falls back to the owner company's name. The test is for an exact empty string,
				// so a name built from an empty first name and surname, a single space, does not
				// fall back.
				if (retStrVal == string.Empty)
				{
					TOwnerCompany ocData = new TOwnerCompany();
					if (ocData !=null)
					{
						retStrVal = ocData.CompanyName;
					}
				}

				return retStrVal;
			}
		}

		[GarroraMailMerge("MainAddressContactFull", "(Main Address) Contact Full")]
		public string MainAddressContactFull
		{
			get
			{
				// Reads the Contact property rather than MainAddress.MainContact.
				if (Contact != null) return Contact.FullName;
				return string.Empty;
			}
		}

		[GarroraMailMerge("MainAddressContact", "(Main Address) Contact")]
		public string MainAddressContact
		{
			get
			{
				// With no contact the greeting becomes the fixed text Sir/Madame; otherwise only
				// the first name is used.
				if (Contact != null)
				{
					return Contact.FirstName;
				}

				return "Sir/Madame";
			}
		}

		[GarroraMailMerge("MainAddressLine5", "(Main Address) Line 5")]
		public String MainAddressLine5
		{
			get
			{
				if (MainAddress != null) return MainAddress.CompactAddressLine5;
				return "";
			}
		}

		public string MainAddressFaxNo
		{
			get
			{
				if (MainAddress == null) return "";
				return MainAddress.Fax;
			}
		}

		[GarroraMailMerge("MainAddressLine6", "(Main Address) Line 6")]
		public String MainAddressLine6
		{
			get
			{
				if (MainAddress != null) return MainAddress.CompactAddressLine6;
				return "";
			}
		}

		[GarroraMailMerge("MainAddressLine7", "(Main Address) Line 7")]
		public String MainAddressLine7
		{
			get
			{
				if (MainAddress != null) return MainAddress.CompactAddressLine7;
				return "";
			}
		}

		[GarroraMailMerge("MainAddressShort", "(Main Address) Short")]
		public String MainAddressShort
		{
			get
			{
				// Town and postcode joined by one space: town T and postcode P give "T P"; a null
				// part leaves the other with a leading or trailing space.
				if (MainAddress != null) return MainAddress.Town + " " + MainAddress.Postcode;
				return "";
			}
		}

		[GarroraReportOptions(true, false, "Invoice Tel No")]
		public String InvoiceTelNo
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.Telephone;
			}
		}

		[GarroraReportOptions(true, false, "Invoice Fax No")]
		public String InvoiceFax
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.Fax;
			}
		}

		[CsvImportField("(Invoice Address)Email")]
		[GarroraReportOptions(true, false, "Invoice Email")]
		public string InvoiceEmail
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.EmailAddress;
			}
		}

		[CsvImportField("(Invoice Address)Website")]
		[GarroraReportOptions(true, false, "Invoice Website")]
		public String InvoiceWebsite
		{
			get
			{
				if (InvoiceAddress == null) return "";
				return InvoiceAddress.URL;
			}
		}
		
		[CsvImportField("(Invoice Address)Line1")]
		[GarroraMailMerge("InvoiceAddressLine1", "(Invoice Address) Line 1")]
		public String InvoiceAddressLine1
		{
			get
			{
				if (InvoiceAddress != null) return InvoiceAddress.Line1;
				return "";
			}
		}

		[CsvImportField("(Invoice Address)Line2")]
		[GarroraMailMerge("InvoiceAddressLine2", "(Invoice Address) Line 2")]
		public String InvoiceAddressLine2
		{
			get
			{
				if (InvoiceAddress != null) return InvoiceAddress.Line2;
				return "";
			}
		}

		[CsvImportField("(Invoice Address)Line3")]
		[GarroraMailMerge("InvoiceAddressLine3", "(Invoice Address) Line 3")]
		public String InvoiceAddressLine3
		{
			get
			{
				if (InvoiceAddress != null) return InvoiceAddress.Line3;
				return "";
			}
		}

		[CsvImportField("(Invoice Address)Town")]
		[GarroraMailMerge("InvoiceAddressTown", "(Invoice Address) Town")]
		public String InvoiceAddressTown
		{
			get
			{
				if (InvoiceAddress != null) return InvoiceAddress.Town;
				return "";
			}
		}

		[CsvImportField("(Invoice Address)Postcode")]
		[GarroraMailMerge("InvoiceAddressPostCode", "(Invoice Address) PostCode")]
		public String InvoiceAddressPostCode
		{
			get
			{
				if (InvoiceAddress != null) return InvoiceAddress.Postcode;
				return "";
			}
		}

		[CsvImportField("(Invoice Address)Country")]
		[GarroraMailMerge("InvoiceAddressCountry", "(Invoice Address) Country")]
		public String InvoiceAddressCountry
		{
			get
			{
				// The null test is on Country, but the value returned is CountryDescription.
				if (InvoiceAddress != null && InvoiceAddress.Country != null) return InvoiceAddress.CountryDescription;
				return "";
			}
		}

		[GarroraMailMerge("InvoiceAddressContact", "(Invoice Address) Contact")]
		public string InvoiceAddressContact
		{
			get
			{
				// Picks the first non-null entry in Contacts flagged InvoiceAddressContact and
				// returns its full name; when none is flagged the result is an empty string.
				TContact c = Contacts.Find(o => o != null && o.InvoiceAddressContact);
				if (c != null)
					return c.FullName;
				return "";
			}
		}

		public List<TCall> CallHistory
		{
			get
			{
				if (!CallHistory_CACHED)
				{
					// Loaded with true as the second argument and sorted oldest first, the
					// opposite order to the newest-first list AccountManagerOrLastContact builds.
					_CallHistory = TCall.GetList(this.ID, true);
					// If the sort throws, the exception is swallowed and the list is cached in
					// whatever order it was left in.
					try // fix to stop crash on build
					{
						_CallHistory.Sort(new Comparison<TCall>((TCall a, TCall b) => a.CallDateAndTime.CompareTo(b.CallDateAndTime)));
					}
					catch
					{
						// ignore rest of code
					}
					CallHistory_CACHED = true;
				}
				return _CallHistory;
			}
		}

		public List<TCompany> CompanyHistory
		{
			get
			{
				Utils.DebugGetter(CompanyHistory_CACHED, _ID, "TAddress.CompanyHistory");
				// Loaded once from GetListOfCompanyHistory using this company's _Grouping value,
				// then served from the cache.
				if (CompanyHistory_CACHED) return _CompanyHistory;
				_CompanyHistory = GetListOfCompanyHistory(_Grouping);
				CompanyHistory_CACHED = true;
				return _CompanyHistory;
			}
		}

		public List<TDocument> Documents
		{
			get 
			{ 
				// Filters on every read and returns a new list without entries marked
				// InMemoryDeleted; adding to or removing from the result leaves the cached list
				// unchanged.
				return DocumentsIncludingDeleted.FindAll(o => !o.InMemoryDeleted); 
			}
		}

		public List<TDocument> DocumentsIncludingDeleted
		{
			get
			{
				Utils.DebugGetter(Documents_CACHED, _ID, "TCompany.DocumentsIncludingDeleted");
				if (Documents_CACHED) return _DocumentsIncludingDeleted;
				// Loads the documents linked by this ID and table name, passing this instance as
				// the third argument.
				_DocumentsIncludingDeleted = TDocument.GetList(this._ID, _databaseTableName, this);
				Documents_CACHED = true;
				return _DocumentsIncludingDeleted;
			}
			set
			{
				// Assigning does not set Documents_CACHED: while that flag is false, the next read
				// reloads from the database and replaces the assigned list.
				_DocumentsIncludingDeleted = value;
			}
		}

		[GarroraReportOptions(true, false, "FGas")]
		public List<TEquipment> Equipment 
		{ 
			get
			{
				// Builds a fresh list on every read by appending each address's Equipment in
				// Addresses order; with no addresses the result is an empty list, never null.
				List<TEquipment> equipment = new List<TEquipment>();
				if (Addresses != null)
				{ 
					foreach( TAddress address in Addresses)
					{
						equipment.AddRange(address.Equipment);
					}
				}
				return equipment;
			}
		}

		#region Big Menu Spec

		/// <summary>
		/// Because I need to use custom Get patterns so I skip Notes, Diary and ClassificationLinks
		/// </summary>
		public string JobNotes
		{
			get
			{
				// Loaded through TNote.GetNotes for the CustomerJobNotes type on first read; the
				// setter changes only the in-memory value and calls afterPropertyChanged.
				if (!JobNotes_CACHED)
				{
					_JobNotes = TNote.GetNotes(this, TNote.eNoteType.CustomerJobNotes);
					JobNotes_CACHED = true;
				}
				return _JobNotes;
			}
			set
			{
				// Setting JobNotes does not clear JobNotes_Formatted_CACHED or
				// JobNotes_PlaintText_CACHED, so those derived properties keep their earlier
				// values once they have been read.
				if (propertyChangeChecks(this, _JobNotes, value, JOB_NOTES_DESCRIPTIOR))
				{
					_JobNotes = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Because I need to use custom Get patterns so I skip Notes, Diary and ClassificationLinks
		/// </summary>
		public string JobNotes_Formatted
		{
			get
			{
				if (!JobNotes_Formatted_CACHED)
				{
					// Formatted job notes come from a separate GetFormattedNotes call and are
					// cached independently of JobNotes.
					_JobNotes_Formatted = TNote.GetFormattedNotes(this, TNote.eNoteType.CustomerJobNotes);
					JobNotes_Formatted_CACHED = true;
				}
				return _JobNotes_Formatted;
			}
			set
			{
				if (propertyChangeChecks(this, _JobNotes_Formatted, value, "JobNotes_Formatted"))
				{
					_JobNotes_Formatted = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Because I need to use custom Get patterns so I skip Notes, Diary and ClassificationLinks
		/// </summary>
		public string TechNotes_Formatted
		{
			get
			{
				if (!TechNotes_Formatted_CACHED)
				{
					// Formatted tech notes have their own flag and are not refreshed when
					// TechNotes is set.
					_TechNotes_Formatted = TNote.GetFormattedNotes(this, TNote.eNoteType.CustomerTechNotes);
					TechNotes_Formatted_CACHED = true;
				}
				return _TechNotes_Formatted;
			}
			set
			{
				if (propertyChangeChecks(this, _TechNotes_Formatted, value, "TechNotes_Formatted"))
				{
					_TechNotes_Formatted = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// Because I need to use custom Get patterns so I skip Notes, Diary and ClassificationLinks
		/// </summary>
		public string JobNotes_PlainText
		{
			get
			{
				if (!JobNotes_PlaintText_CACHED)
				{
					// Derived from the JobNotes property, so the first read can also load
					// JobNotes; the HTML is converted to plain text with its formatting preserved.
					_JobNotes_PlainText = Garrora.HTMLParser.TParseFunctions.GetPlainText(this.JobNotes, Garrora.HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
					JobNotes_PlaintText_CACHED = true;
				}
				return _JobNotes_PlainText;
			}
		}

		/// <summary>
		/// Because I need to use custom Get patterns so I skip Notes, Diary and ClassificationLinks
		/// </summary>
		public string TechNotes
		{
			get
			{
				// Uses its own flag, TechNotes_Cached, which is separate from
				// TechNotes_Formatted_CACHED.
				if (!TechNotes_Cached)
				{
					_TechNotes = TNote.GetNotes(this, TNote.eNoteType.CustomerTechNotes);
					TechNotes_Cached = true;
				}
				return _TechNotes;
			}
			set
			{
				if (propertyChangeChecks(this, _TechNotes, value, "TechNotes"))
				{
					_TechNotes = value;
					afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		#endregion

		/// <summary>
		/// Clears the cache parameters associated with rates.
		/// </summary>
		/// <remarks>
		/// Safe to call when clearing cache from IGarroraNetwork after client command from handheld.
		/// </remarks>
		public void ClearRateLinksCacheFlag()
		{
			// Only the flag is reset; no cached rate data is cleared by this method.
			RateLinks_CACHED = false;
		}
	}
}
