/*
 * Holds a company record's naming, type and status flags, its account manager, its contacts and
 * addresses, and the generation of its customer or supplier account code. The name setters steer
 * the record type: a non-blank first name or surname makes it a person and a non-null company name
 * makes it a company. DisplayName and the title and sort strings then read from that type. Most
 * setters run propertyChangeChecks and, when it passes, store the value and raise
 * afterPropertyChanged, sometimes for dependent computed names as well. GenerateCompanyAccountCode
 * builds a code from four characters of the name plus a counter and raises the counter until the
 * configured accounts system, or the local Company table, reports the code free. Address members
 * share the Addresses list, where the MainAddress and InvoiceAddress flags and in-memory deletion
 * decide what each lookup returns.
 */
using Garrora.Accounting;
using Garrora.Accounting.Providers.QuickBooks;
using Garrora.Accounting.Providers.Sage200;
using Garrora.Accounting.Providers.Sage50;
using Garrora.Accounting.Providers.Xero;
using Garrora.Accounting.Providers.Xero.Helpers;
using Garrora.Accounting.Providers.Xero2;
using Garrora.Accounting.Providers.Xero2.Helpers;
using System.Linq;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Windows.Forms;
using System.Runtime.Serialization;
using Garrora.Interfaces;
using Garrora.SLA;
using System.Data.SqlClient;
using Garrora.Attributes;
using Core.Exceptions;

namespace Garrora.Data
{
	public partial class TCompany : TBase, IDuplicateCheck<TCompany>,
		IHasNotes, IHasDocuments, IHasEmailRefreshThread,IHasClassifications, IIsLinkable,
        IHasRates,
        IHasCostRates,
        IHasCurrency,
        IHasJobSheets,
        IHasQuotes,
        IHasInvoices,
        IHasSalesOrders, //Not a typo, Sales Orders is what the company is referred to in the app
        IHasContact, 
        IHasContactItems,
        IHasPurchaseOrders,
        IHasPurchaseInvoices,
        IIsGenericSearchable,
        INetworkNotifyOnDelete,
        IHasContacts,
        IHasAddresses,
        IHasProjects,
        IHasIncidents,
        IHasInvoicesAndCredits,
        IHasCalls,
        IHasRefrigerentTransactions,
        IBase, 
        IHasQualifications,
        IRemoteCustomerIsolation,
        IRemoteSiteIsolation,
        IObjectWithSLA,
        IChksum,
        IIsSyncable,
        IAudit,
        ISupportsPropertyChangeNotificationsV2
	{
		#region Taken from TBase

		/// <summary>
		/// Reports true when this company or any already-populated child record has unsaved
		/// changes. Checks stop at the first change found, in this order: the company itself, then
		/// classification links, addresses, contact items and documents. Each child collection is
		/// inspected only if its backing field is non-null; a null field counts as unchanged.
		/// </summary>
		public override bool SomethingChangedDeep
		{
			get
			{
				bool result = false;

				if (this.SomethingChanged == true)
				{
					result = true;
				}
				else
				{
					/* Do all deep children also */
					if (_ClassificationContainer != null)
					{
						// The null test is on _ClassificationContainer, but iteration goes through
						// the ClassificationContainer property. ClassificationsIncludingDefaults
						// is walked only when Classifications found nothing.
						foreach (TClassificationLink classification in ClassificationContainer.Classifications)
						{
							if (classification.SomethingChangedDeep == true)
							{
								result = true;
								break;
							}
						}
						if (result == false)
						{
							foreach (TClassificationLink classification in ClassificationContainer.ClassificationsIncludingDefaults)
							{
								if (classification.SomethingChangedDeep == true)
								{
									result = true;
									break;
								}
							}
						}
					}

					if (result == false && _Addresses != null)
					{
						foreach (TAddress address in _Addresses)
						{
							if (address.SomethingChangedDeep == true)
							{
								result = true;
								break;
							}
						}
					}

					// The IncludingDeleted backing lists are iterated, so any item held in them
					// can flag a change whatever its deletion state.
					if (result == false && _ContactItemsIncludingDeleted != null)
					{
						foreach (TContactItem child in _ContactItemsIncludingDeleted)
						{
							if (child.SomethingChangedDeep == true)
							{
								result = true;
								break;
							}
						}
					}

					if (result == false && _DocumentsIncludingDeleted != null)
					{
						foreach (TDocument child in _DocumentsIncludingDeleted)
						{
							if (child.SomethingChangedDeep == true)
							{
								result = true;
								break;
							}
						}
					}
				}

				return result;
			}
		}
		#endregion

		#region Properties

		/// <summary>
		/// Raw currency key. Unlike the Currency setter, this setter stores the value with no
		/// change check and no notification.
		/// </summary>
		[DataMember]
		public int CurrencyID{
			get
			{
				return _CurrencyID;
			}
			set
			{
				_CurrencyID = value;
			}
		}

		public TCurrency Currency
		{
			get
			{
				// The currency is resolved through TCurrency.GetCurrencyOrDefault on every read,
				// so only the key is held on the company.
				return TCurrency.GetCurrencyOrDefault(_CurrencyID);
			}
			set
			{
				// The current key and the new TCurrency object go to propertyChangeChecks. A null
				// value leaves _CurrencyID unchanged, but afterPropertyChanged is still raised
				// when the check passes.
				if (propertyChangeChecks(this, _CurrencyID, value, "Currency"))
				{
					if (value != null)
					{
						_CurrencyID = value.ID;
					}
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

		/// <summary>
		/// The Customer, Supplier and Other setters do not touch each other, so more than one flag
		/// can be true at once.
		/// </summary>
		[CsvImportField("Customer")]
		[DataMember]
		public bool Customer
		{
            get
            {
                return _Customer;
            }
            set
            {
                if (propertyChangeChecks(this, _Customer, value, "Customer"))
                {
                    _Customer = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [CsvImportField("Supplier")]
        [DataMember]
        public bool Supplier
		{
			get
			{
				return _Supplier;
			}
			set
			{
				if (propertyChangeChecks(this, _Supplier, value, "Supplier"))
				{
					_Supplier = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
			}
		}

        [CsvImportField("Other")]
        [DataMember]
        public bool Other
		{
			get
			{
				return _Other;
			}
			set
			{
				if (propertyChangeChecks(this, _Other, value, "Other"))
				{
					_Other = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
		}

		/// <summary>
		/// Text form of Type, used by CSV import and serialized under the name RecordType. Reads
		/// map Type through GetRecordTypeString; writes parse the value with
		/// GetRecordTypeFromString.
		/// </summary>
		[CsvImportField("Company Type")]
		[DataMember(Name = "RecordType")]
		public string TypeString
		{
			get
			{
				return GetRecordTypeString(Type);
			}
			set
			{
				eCompanyType newType = GetRecordTypeFromString(value);
				if (propertyChangeChecks(this, this._Type, newType, "TypeString"))
				{
					// Assigning through the Type property raises the Type notification first, then
					// the TypeString one on the next line.
					Type = newType;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}		

		public eCompanyType Type{
			get
			{
				return _Type;
			}
			set
			{
				// This setter raises only its own notification. It does not raise TypeString or
				// DisplayName, although both are computed from Type.
				if (propertyChangeChecks(this, _Type, value, "Type"))
				{
					_Type = value;
					this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
				}
			}
		}

        [PCNProperty(typeof(int), "Account Manager", nameof(AccountManagerID), DropDownSpec = "ACCOUNT_MANAGER_DROPDOWN")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TContact), ValueLookUpPropertyName = "DisplayName")]
        [DataMember]
		public int AccountManagerID
		{
			get
			{
				return _AccountManagerID;
			}
			set
			{
				if (propertyChangeChecks(this, _AccountManagerID, value, "AccountManagerID"))
				{
					_AccountManagerID = value;
					// Clearing the cache flag makes the next AccountManager read reload the
					// contact for the new ID.
					AccountManager_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
			}
		}

        /// <summary>
        /// One-line summary for CRM views: the main contact's DisplayName, a space, then the main
        /// address telephone. With no main contact only the telephone is returned; with neither
        /// value the result is empty. For example, a contact named Sales Desk with telephone T
        /// gives Sales Desk T. A contact without a telephone gives Sales Desk followed by a
        /// trailing space.
        /// </summary>
        public string CRMContactInfo
        {
            get
            {
                string result = "";
                if (MainAddress != null && MainAddress.Telephone != null)
                {
                    result += MainAddress.Telephone;
                }

                string contact = "";
                if (Contact != null)
                {
                    contact = Contact.DisplayName;
                }
                string AddressTel = "";
                if (contact == "")
                {
                    AddressTel = result;
                }
                else
                {
                    AddressTel = contact + " " + result;
                }
                // Line breaks in either value become spaces so the text stays on one line; a CR LF
                // pair turns into two spaces.
                AddressTel = AddressTel.Replace("\n", " ").Replace("\r", " ");

                return AddressTel;
            }
        }

        public string AccountManagerText
		{
			get
			{
                // Returns an empty string rather than null when no account manager resolves.
                if (AccountManager == null)
                {
                    return "";
                }

				return this.AccountManager.DisplayName;
			}
		}

		[GarroraReportOptions(true, true, "Account Manager")]
        [CsvImportField("Account Manager")]
        [ObjectTree("Account Manager", "",  ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TContact AccountManager
		{
			// Loads the contact for _AccountManagerID on the first read and caches the outcome,
			// including a null outcome, until AccountManagerID changes.
			get
			{
				if (AccountManager_CACHED == false)
				{
					_AccountManager = null;
					//IsInDB
					try
					{
						// IsInDB screens out IDs with no TContact row. A RecordNotFoundException
						// raised during the load is swallowed and leaves the manager null.
						// eReadOptions.Archived is passed to the TContact constructor.
						if (this.IsInDB(typeof(TContact), _AccountManagerID))
						{
							_AccountManager = new TContact(_AccountManagerID, eReadOptions.Archived);
						}
					}
					catch (RecordNotFoundException)
					{
						//Do nothing, this is ok
					}
					// The flag is set even when nothing was found, so a missing manager is not
					// looked up again on every read.
					AccountManager_CACHED = true;
				}

				return _AccountManager;
			}
			set
			{
				_AccountManager = value;
				// Order matters here. AccountManagerID's setter clears the cache flag, so the flag
				// is set back to true afterwards. Reversing these two lines would make the next
				// read reload from the ID and discard the assigned object. A null value stores ID
				// 0.
				AccountManagerID = (value != null) ? value.ID : 0;
				AccountManager_CACHED = true;
			}
		}

        /// <summary>
        /// Title text: DisplayName followed, when any status flag is set, by a parenthesised,
        /// comma-separated list of labels. The order is Ceased Trading, On Hold, Cash Only, then
        /// MiscDescription, and every label after Ceased Trading carries colour tags. For example,
        /// an on-hold, cash-only company named Acme reads Acme, a space, then both tagged labels
        /// joined by a comma with no space, inside parentheses.
        /// </summary>
        public string ComapnyTitleDisplayName
        {
            get
            {
                // additionalDisplayName is a field that persists between reads, so it is cleared
                // first. Without the clear, labels from earlier reads would repeat.
                this.additionalDisplayName.Clear();

                string additionalDisplayNameText = "";
                if (this.CeasedTrading)
                {
                    this.additionalDisplayName.Add("Ceased Trading");
                }
                if (this.OnHold)
                {

                    this.additionalDisplayName.Add("<color=red>On Hold</color>");
                }
                if (this.CashOnly)
                {
                    this.additionalDisplayName.Add("<color=green>Cash Only</color>");
                }
                if (this.Misc)
                {
                    this.additionalDisplayName.Add("<color=blue>" + this.MiscDescription + "</color>");
                }

                if (this.additionalDisplayName.Count > 0)
                {
                    additionalDisplayNameText += " (";
                    // A comma goes after every label except the last.
                    for (int i = 0; i < this.additionalDisplayName.Count; i++)
                    {
                        additionalDisplayNameText += this.additionalDisplayName[i];
                        if (i + 1 < this.additionalDisplayName.Count)
                        {
                            additionalDisplayNameText += ",";
                        }
                    }
                    additionalDisplayNameText += ")";
                }

                return this.DisplayName + additionalDisplayNameText;
            }
        }

        public string CompanyTitleInfoHTML
        {
            get
            {
                // Uses the same status flags as ComapnyTitleDisplayName, but as HTML spans. Each
                // entry is prefixed with a slash and space and ends in the line break added by
                // AppendLine. MiscDescription is inserted as is.
                StringBuilder html = new StringBuilder();

                if (this.CeasedTrading)
                {
                    html.AppendLine("/ " + "Ceased Trading");
                }
                if (this.OnHold)
                {
                    html.AppendLine("/ " + @"<span style=""color:#f00"">On Hold</span>");
                }
                if (this.CashOnly)
                {
                    html.AppendLine("/ " + @"<span style=""color:#5CA051"">Cash Only</span>");
                }
                if (this.Misc)
                {
                    html.AppendLine(string.Format("/ " + @"<span style =""color:#00f"">{0}</span>", this.MiscDescription));
                }

                // Returns an empty string when no flag is set.
                if (html.Length > 0)
                {
                    return String.Format("{0}", html.ToString());
                }
                return "";
            }
        }

        [CsvImportField("Company Name")]
        [GarroraReportOptions(true, true, "Company Name")]
        [GarroraMailMerge("DisplayName", "(Company) Display Name")]
        [DataMember]
        [ObjectTree("Company Name", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public override string DisplayName
		{
			get
			{
				// A person shows FullName; every other type shows CompanyName.
				if (Type == eCompanyType.Person)
				{
					return this.FullName;
				}
				else
				{
					return this.CompanyName;
				}
			}
            // The setter discards the value, so assigning DisplayName (for example during
            // deserialization) changes nothing; edit the name fields instead.
            set
            {
                // Do nothing
            }

		}

        #region Name Sorting

        public string OrderName
        {
            get
            {
                // Sort key built by FormatOrderName from the type and the name parts; a null
                // result becomes an empty string.
                return FormatOrderName(Type, CompanyName, FirstName, Surname) ?? string.Empty;
            }
        }

        public string FullNameSurnameFirst
        {
            get
            {
                // Order is surname, first name, salutation. Missing parts become empty strings and
                // only the ends are trimmed, so a gap in the middle keeps both spaces. For
                // example, surname B and salutation A with no first name give B, two spaces, A.
                return ((this._Surname ?? string.Empty) + " " + (this._FirstName ?? string.Empty) + " " + (this._Salutation ?? string.Empty)).Trim();
            }
        }

        public string FirstNameSurname
        {
            get
            {
                // First name and surname, with no salutation, trimmed at the ends.
                return ((this._FirstName ?? string.Empty) + " " + (this._Surname ?? string.Empty)).Trim();
            }
        }
        #endregion

        [GarroraReportOptions(true, false, "Full Name")]
        public string FullName
        {
            get
            {
                // Salutation, first name and surname joined by single spaces and trimmed at the
                // ends; DisplayName uses this for people.
                return ((this._Salutation ?? string.Empty) + " " + (this._FirstName ?? string.Empty) + " " + (this._Surname ?? string.Empty)).Trim();
            }
        }

        [CsvImportField("Salutation")]
        [DatabaseFieldName("Salutation")]
        [DataMember]
        public string Salutation
        {
            get
            {
                return this._Salutation;
            }
            set
            {
                // Besides its own notification, the setter raises FullName and DisplayName because
                // both are computed from this field.
                if (propertyChangeChecks(this, _Salutation, value, nameof(Salutation)))
                {
                    this._Salutation = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.afterPropertyChanged(nameof(FullName));
                    this.afterPropertyChanged(nameof(DisplayName));
                }
            }
        }

        [CsvImportField("FirstName")]
        [DatabaseFieldName("FirstName")]
        [DataMember]
        public string FirstName
        {
            get
            {
                return this._FirstName;
            }
            set
            {
                if (propertyChangeChecks(this, _FirstName, value, nameof(FirstName)))
                {

                    // A non-blank first name switches the record to a person before the value is
                    // stored; blank or whitespace leaves Type alone. Because Type is set through
                    // its property, the Type notification fires ahead of FirstName's.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        Type = eCompanyType.Person;
                    }

                    this._FirstName = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.afterPropertyChanged(nameof(FullName));
                    this.afterPropertyChanged(nameof(DisplayName));
                }
            }
        }

        [CsvImportField("Surname")]
        [DatabaseFieldName("Surname")]
        [DataMember]
        public string Surname
        {
            get
            {
                return this._Surname;
            }
            set
            {
                if (this.propertyChangeChecks(this, _Surname, value, nameof(Surname)))
                {
                    // Same rule as FirstName. Among FirstName, Surname and CompanyName, the last
                    // one given a qualifying value decides Type, so the order in which an import
                    // assigns them matters.
                    if (!string.IsNullOrWhiteSpace(value))
                    {
                        Type = eCompanyType.Person;
                    }

                    this._Surname = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.afterPropertyChanged(nameof(FullName));
                    this.afterPropertyChanged(nameof(DisplayName));
                }
            }
        }

        [DatabaseFieldName("CompanyName")]
        [DataMember]
		[PermanentAuditing]
        public string CompanyName
        {
            get
            {
                // Never returns null; an unset name reads as empty.
                return this._CompanyName ?? string.Empty;
            }
            set
            {
                if (this.propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _CompanyName, value, true))
                {
                    // Any non-null value, including an empty string, switches Type to Company;
                    // only null leaves it alone. This is looser than the FirstName and Surname
                    // rule, which ignores blank text.
                    if (value != null)
                    {
                        Type = eCompanyType.Company;
                    }

                    this._CompanyName = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                    this.afterPropertyChanged(nameof(DisplayName));
                }
            }
        }

        /// <summary>
        /// CRM entry point. fromCRM is true, so the _CRM Xero setting governs generation; the Xero
        /// cache is not invalidated; and the companyCreatedInXero result is discarded in dummy1.
        /// </summary>
        public void GenerateCompanyAccountCode_CRM(bool customer)
        {
            bool dummy1 = false;
            this.GenerateCompanyAccountCode(customer, false, ref dummy1, true);
        }

        /// <summary>
        /// Builds a candidate from the first four characters of the surname (for a person) or the
        /// company name (otherwise), with spaces removed and upper-cased, followed by a counter
        /// that starts at 1. The counter then advances until the code is free. Where that check
        /// happens depends on the settings: Xero, Sage 50 or QuickBooks when integration is on,
        /// Sage 200 numbering itself, or the local Company table when integration is off. customer
        /// selects the customer or supplier code, except in the Xero paths, which always set
        /// CustomerAccountCode.
        /// </summary>
        public void GenerateCompanyAccountCode(bool customer, bool invalidateXeroCache, ref bool companyCreatedInXero, bool fromCRM)
        {
            string workingString = "";
            string nameToWorkOn = "";

            if (this.Type == eCompanyType.Person)
            {
                nameToWorkOn = this._Surname;
            }
            else
            {
                nameToWorkOn = this._CompanyName;
            }

            try
            {
                // A null name returns without assigning any code.
                if (nameToWorkOn != null)
                {
                    // Example: Acme Widgets Ltd loses its spaces to become AcmeWidgetsLtd, whose
                    // first four characters give ACME and a first candidate of ACME001. A name
                    // shorter than four characters gives a shorter prefix, so Oz gives OZ001.
                    nameToWorkOn = nameToWorkOn.Replace(" ", "");
                    //remove the slash from the company name for sage 50
                    if (Settings.Accounts.Provider == AccountsProvider.SageL50)
                    {
                        // Slashes are stripped only for Sage 50, whether or not integration is
                        // enabled. A/B Services becomes ABServices and then the prefix ABSE.
                        nameToWorkOn = nameToWorkOn.Replace("/", "");
                    }

                    for (int i = 0; i < nameToWorkOn.Length; i++)
                    {
                        if (workingString.Length >= 4)
                        {
                            break;
                        }

                        workingString += nameToWorkOn[i].ToString().ToUpper();
                    }

                    int increment = 1;
                    // The 000 format pads the counter to three digits, so 1 gives 001 and 12 gives
                    // 012. From 1000 upward the code simply grows to four digits.
                    string finalString = workingString + string.Format("{0:000}", increment);

                    if (Settings.Accounts.EnableAccountsIntegration)
                    {
                        if (Settings.Accounts.Provider == AccountsProvider.Xero)
                        {
                            if (Settings.Accounts.Xero.UsingOAuth2)
                            {
                                #region Check Account Codes OAuth2

                                // The cached account references are dropped only when caching is
                                // in use and the caller asked for it, so the in-use checks below
                                // see fresh data.
                                if (invalidateXeroCache && Settings.Accounts.Xero.ContactCacheMode != (Settings.Accounts.Xero.eContactCacheMode.DoNotCache))
                                {
                                    TContext.Current.ConnectionSpecificData.AccountsCache.InvalidateContactAccountRefsIncArchivedCache();
                                }

                                // Generation runs only if the setting for the caller's origin is
                                // on: the _CRM setting for CRM calls, the plain one otherwise.
                                // When that setting is off, no code is assigned in this path.
                                if ((fromCRM && Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts_CRM)
                                    || (!fromCRM && Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts))
                                {
                                    finalString = workingString + string.Format("{0:000}", increment);

                                    Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider accProvOAuth2 = new Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider();
                                    // With caching disabled, each candidate is looked up in Xero
                                    // by account number, and a null or empty GUID means the number
                                    // is free. Otherwise the connection's AccountsCache answers
                                    // from its cached references.
                                    if (Settings.Accounts.Xero.ContactCacheMode == (Settings.Accounts.Xero.eContactCacheMode.DoNotCache))
                                    {
                                        while (true)
                                        {
                                            Guid? garroraContactGuid = accProvOAuth2.ManagedGetXeroContactIDFromGarroraCompany(finalString, Xero2Helper.eCompanySearchMode.AccountNumber);
                                            if (garroraContactGuid != null && garroraContactGuid != Guid.Empty)
                                            {
                                                // Each taken code moves to the next number, so if
                                                // ACME001 is taken ACME002 is tried. The loop has no
                                                // upper bound and ends only when a free code turns
                                                // up.
                                                increment++;
                                                finalString = workingString + string.Format("{0:000}", increment);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        while (true)
                                        {
                                            if (TContext.Current.ConnectionSpecificData.AccountsCache.AccountRefInUse(accProvOAuth2, finalString))
                                            {
                                                increment++;
                                                finalString = workingString + string.Format("{0:000}", increment);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    // The previous code is kept so it can be put back. The
                                    // candidate is written to CustomerAccountCode before
                                    // CreateCompanyAndPost, which is called with lookup by account
                                    // reference. If creation throws, the old code is restored and
                                    // the exception goes to the caller; on success
                                    // companyCreatedInXero is set through the ref parameter.
                                    string backupCode = this.CustomerAccountCode;
                                    this.CustomerAccountCode = finalString;
                                    bool created = false;
                                    try
                                    {
                                        accProvOAuth2.CreateCompanyAndPost(this, Accounting.Providers.Xero2.Enums.ContactLookupMode.ByAccountRef);
                                        companyCreatedInXero = true;
                                        created = true;
                                    }
                                    catch (Exception e)
                                    {
                                        this.CustomerAccountCode = backupCode;
                                        throw e;
                                    }
                                    if (!created)
                                    {
                                        //Reset the AC number due to duplicate
                                        this.CustomerAccountCode = backupCode;
                                    }
                                }
                                #endregion
                            }
                            else
                            {
                                #region Check Account Codes

                                // Follows the same sequence as the OAuth2 branch, but uses
                                // XeroAccountsProvider, whose lookup returns a plain Guid that
                                // means free when it equals Guid.Empty.
                                if (invalidateXeroCache && Settings.Accounts.Xero.ContactCacheMode != (Settings.Accounts.Xero.eContactCacheMode.DoNotCache))
                                {
                                    TContext.Current.ConnectionSpecificData.AccountsCache.InvalidateContactAccountRefsIncArchivedCache();
                                }

                                if ((fromCRM && Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts_CRM)
                                    || (!fromCRM && Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts))
                                {
                                    finalString = workingString + string.Format("{0:000}", increment);

                                    Garrora.Accounting.Providers.Xero.XeroAccountsProvider accProv = new Garrora.Accounting.Providers.Xero.XeroAccountsProvider();
                                    if (Settings.Accounts.Xero.ContactCacheMode == (Settings.Accounts.Xero.eContactCacheMode.DoNotCache))
                                    {
                                        while (true)
                                        {
                                            if (accProv.GetXeroContactIDFromGarroraCompany(finalString, XeroHelper.eCompanySearchMode.AccountNumber) != Guid.Empty)
                                            {
                                                increment++;
                                                finalString = workingString + string.Format("{0:000}", increment);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        while (true)
                                        {
                                            if (TContext.Current.ConnectionSpecificData.AccountsCache.AccountRefInUse(accProv, finalString))
                                            {
                                                increment++;
                                                finalString = workingString + string.Format("{0:000}", increment);
                                            }
                                            else
                                            {
                                                break;
                                            }
                                        }
                                    }

                                    string backupCode = this.CustomerAccountCode;
                                    this.CustomerAccountCode = finalString;
                                    bool created = false;
                                    try
                                    {
                                        accProv.CreateCompanyAndPost(this, Accounting.Providers.Xero.Enums.ContactLookupMode.ByAccountRef);
                                        companyCreatedInXero = true;
                                        created = true;
                                    }
                                    catch (Exception e)
                                    {
                                        this.CustomerAccountCode = backupCode;
                                        throw e;
                                    }
                                    if (!created)
                                    {
                                        //Reset the AC number due to duplicate
                                        this.CustomerAccountCode = backupCode;
                                    }
                                }

                                #endregion
                            }
                        }
                        else if (Settings.Accounts.Provider == AccountsProvider.SageL50 && Settings.Accounts.SageL50.CheckSageForAccountCodes)
                        {
                            if (Settings.Accounts.UseSageCodeStyling)
                            {
                                // UseSageCodeStyling drops the zero padding, so the first
                                // candidate is ACME1 rather than ACME001, followed by ACME2 and
                                // later ACME10.
                                finalString = workingString + string.Format("{0:0}", increment);
                            }
                            else
                            {
                                finalString = workingString + string.Format("{0:000}", increment);
                            }

                            // This branch runs only when CheckSageForAccountCodes is on; with it
                            // off, Sage 50 gets no code here. The provider is disposed when the
                            // using block ends.
                            using (Accounting.Providers.Sage50.SageAccountsProvider accProv = new Accounting.Providers.Sage50.SageAccountsProvider())
                            {
                                if (customer == true)
                                {
                                    // CustomerExists is asked for each candidate until Sage
                                    // reports one that does not exist.
                                    while (accProv.CustomerExists(finalString))
                                    {
                                        increment++;
                                        if (Settings.Accounts.UseSageCodeStyling)
                                        {
                                            finalString = workingString + string.Format("{0:0}", increment);
                                        }
                                        else
                                        {
                                            finalString = workingString + string.Format("{0:000}", increment);
                                        }
                                    }

                                    // The candidate is assigned before AsAccountingSalesRecord
                                    // builds the Sage record, so the saved record carries the new
                                    // code. If SaveAsNew returns false or throws, the earlier code
                                    // is put back; a thrown exception is then passed on.
                                    string backupCode = this.CustomerAccountCode;
                                    this.CustomerAccountCode = finalString;
                                    bool created = false;
                                    try
                                    {
                                        created = this.AsAccountingSalesRecord(accProv).SaveAsNew();
                                    }
                                    catch (Exception e)
                                    {
                                        this.CustomerAccountCode = backupCode;
                                        throw e;
                                    }
                                    if (created == false)
                                    {
                                        //Reset the AC number due to duplicate
                                        this.CustomerAccountCode = backupCode;
                                    }
                                }
                                else
                                {
                                    // Mirrors the customer case, but checks suppliers and saves
                                    // through AsAccountingPurchaseRecord on SupplierAccountCode.
                                    while (accProv.SupplierExists(finalString))
                                    {
                                        increment++;
                                        if (Settings.Accounts.UseSageCodeStyling)
                                        {
                                            finalString = workingString + string.Format("{0:0}", increment);
                                        }
                                        else
                                        {
                                            finalString = workingString + string.Format("{0:000}", increment);
                                        }
                                    }

                                    string backupCode = this.SupplierAccountCode;
                                    this.SupplierAccountCode = finalString;
                                    bool created = false;
                                    try
                                    {
                                        created = this.AsAccountingPurchaseRecord(accProv).SaveAsNew();
                                    }
                                    catch (Exception e)
                                    {
                                        this.SupplierAccountCode = backupCode;
                                        throw e;
                                    }
                                    if (created == false)
                                    {
                                        //Reset the AC number due to duplicate
                                        this.SupplierAccountCode = backupCode;
                                    }
                                }
                            }
                        }
                        else if (Settings.Accounts.Provider == AccountsProvider.Sage200 && Settings.Accounts.Sage200.AutoCreateAccountsForBlankAccountNumbers == true)
                        {
                            //Leave this as a blank account number so that sage will automatically generate the number
                            Accounting.Providers.Sage200.Sage200Provider accProv = new Accounting.Providers.Sage200.Sage200Provider(Settings.Accounts.Sage200.Company, Settings.Accounts.Sage200.Username, Settings.Accounts.Sage200.Password);
                            // No candidate code is built for Sage 200. SaveAsNew returns the code
                            // Sage allocated through its out parameter. The save happens only when
                            // IsAutoGenerateAccountNumbersSet_SALES (or _PURCHASE for a supplier)
                            // reports that automatic numbering is on; otherwise nothing is saved
                            // or assigned.
                            using (accProv)
                            {
                                if (customer == true)
                                {
                                    if (accProv.IsAutoGenerateAccountNumbersSet_SALES() == true)
                                    {
                                        bool created = false;
                                        string returnAccountCode;
                                        try
                                        {
                                            created = ((Accounting.Providers.Sage200.Sage200SalesRecord)this.AsAccountingSalesRecord(accProv)).SaveAsNew(out returnAccountCode);
                                        }
                                        catch (Exception e)
                                        {
                                            // An exception whose message contains Reference can
                                            // not be set null is counted as a successful save with
                                            // an empty code, so the account code is set to empty.
                                            // Any other exception propagates.
                                            if (e.Message.Contains("Reference can not be set null"))
                                            {
                                                created = true;
                                                returnAccountCode = "";
                                            }
                                            else
                                            {
                                                throw e;
                                            }
                                        }

                                        if (created == true)
                                        {
                                            // Only a successful save writes the returned code.
                                            CustomerAccountCode = returnAccountCode;
                                        }
                                    }
                                }
                                else
                                {
                                    if (accProv.IsAutoGenerateAccountNumbersSet_PURCHASE() == true)
                                    {
                                        bool created = false;
                                        string returnAccountCode;
                                        try
                                        {
                                            // Mirrors the sales case for the purchase ledger,
                                            // writing SupplierAccountCode.
                                            created = ((Accounting.Providers.Sage200.Sage200PurchaseRecord)this.AsAccountingPurchaseRecord(accProv)).SaveAsNew(out returnAccountCode);
                                        }
                                        catch (Exception e)
                                        {
                                            if (e.Message.Contains("Reference can not be set null"))
                                            {
                                                created = true;
                                                returnAccountCode = "";
                                            }
                                            else
                                            {
                                                throw e;
                                            }
                                        }

                                        if (created == true)
                                        {
                                            SupplierAccountCode = returnAccountCode;
                                        }
                                    }
                                }
                              
                            }
                        }
                        else if (Settings.Accounts.Provider == AccountsProvider.QuickBooks)
                        {
                            // QuickBooks follows the Sage 50 styling choice for the counter and
                            // checks customers or suppliers. Unlike Sage 50, no record is created
                            // in QuickBooks; the free code is only stored on the company.
                            if (Settings.Accounts.UseSageCodeStyling)
                            {
                                finalString = workingString + string.Format("{0:0}", increment);
                            }
                            else
                            {
                                finalString = workingString + string.Format("{0:000}", increment);
                            }

                            using (QBAccountsProvider accProv = new QBAccountsProvider())
                            {
                                if (customer == true)
                                {
                                    while (accProv.CustomerExists(finalString))
                                    {
                                        increment++;
                                        if (Settings.Accounts.UseSageCodeStyling)
                                        {
                                            finalString = workingString + string.Format("{0:0}", increment);
                                        }
                                        else
                                        {
                                            finalString = workingString + string.Format("{0:000}", increment);
                                        }
                                    }
                                }
                                else
                                {
                                    while (accProv.SupplierExists(finalString))
                                    {
                                        increment++;
                                        if (Settings.Accounts.UseSageCodeStyling)
                                        {
                                            finalString = workingString + string.Format("{0:0}", increment);
                                        }
                                        else
                                        {
                                            finalString = workingString + string.Format("{0:000}", increment);
                                        }
                                    }
                                }
                            }

                            // The code is assigned after the provider has been disposed.
                            if (customer == true)
                            {
                                CustomerAccountCode = finalString;
                            }
                            else
                            {
                                SupplierAccountCode = finalString;
                            }
                        }
                    }
                    else
                    {
                        // With integration off, the local Company table is searched unless the
                        // provider is Sage 200, in which case no code is generated at all.
                        if (Settings.Accounts.Provider != AccountsProvider.Sage200)
                        {
                            List<TCompany> dupCheck = new List<TCompany>();
                            while (true)
                            {
                                // Looks for another company with the same code that also has the
                                // matching Customer or Supplier flag set; companies without that
                                // flag do not block the code. The loop ends once the query returns
                                // no rows.
                                string sSQL = "select * from [Company] where {0} = '{1}' and {2}=1";
                                // Single quotes are doubled so the code stays inside the SQL
                                // string literal. For example, Mum's Kitchen gives the prefix MUM'
                                // and the candidate MUM'001, sent in the query as MUM''001.
                                string escapedCode = finalString.Replace("'", "''");
                                if (customer)
                                {
                                    sSQL = string.Format(sSQL, "CustomerAccountCode", escapedCode, "Customer");
                                }
                                else
                                {
                                    sSQL = string.Format(sSQL, "SupplierAccountCode", escapedCode, "Supplier");
                                }
                                dupCheck = GetListSQL(sSQL);
                                if (dupCheck.Count == 0)
                                {
                                    break;
                                }
                                increment++;
                                // This path always pads to three digits and ignores
                                // UseSageCodeStyling.
                                finalString = workingString + string.Format("{0:000}", increment);
                            }

                            // The code is assigned directly; nothing is created elsewhere.
                            if (customer == true)
                            {
                                CustomerAccountCode = finalString;
                            }
                            else
                            {
                                SupplierAccountCode = finalString;
                            }
                        }
                    }
                }
            }
            catch (SageException ex)
            {
                // Both handlers rethrow, so every failure reaches the caller, after any restore of
                // the previous code done above.
                throw ex;
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }

		#endregion

        [GarroraReportOptions(true, true, "Main Contact")]
        public TContact Contact
        {
            get
            {
                // Returns the first contact flagged MainCompanyContact, or null when none is
                // flagged. If several carry the flag, the earliest in Contacts wins.
                return this.Contacts.Find((TContact o) => { return o.MainCompanyContact; });
            }
        }

        [GarroraReportOptions(true, false, "Invoice Contact")]
        public TContact InvoiceContact
        {
            get
            {
                // Returns the first contact flagged InvoiceCompanyContact. There is no fallback to
                // the main contact, so this is null when no contact has the flag.
                return this.Contacts.Find((TContact o) => { return o.InvoiceCompanyContact; });
            }
        }

        /// <summary>
        /// Fills PreloadedMainAddress from the PRELOAD_ADDRESS_ columns of the reader's current
        /// row; a DBNull column leaves that field at its TAddress default. The reader must expose
        /// all seven columns, because DbDataReader's name indexer throws IndexOutOfRangeException
        /// for an unknown name. The address is not added to Addresses.
        /// </summary>
        public void PreloadMainAddress(System.Data.Common.DbDataReader dr)
        {
            TAddress add = new TAddress();
            if (dr["PRELOAD_ADDRESS_Line1"] != DBNull.Value)
            {
                add.Line1 = (string)dr["PRELOAD_ADDRESS_Line1"];
            }

            if (dr["PRELOAD_ADDRESS_Line2"] != DBNull.Value)
            {
                add.Line2 = (string)dr["PRELOAD_ADDRESS_Line2"];
            }

            if (dr["PRELOAD_ADDRESS_Line3"] != DBNull.Value)
            {
                add.Line3 = (string)dr["PRELOAD_ADDRESS_Line3"];
            }

            if (dr["PRELOAD_ADDRESS_Town"] != DBNull.Value)
            {
                add.Town = (string)dr["PRELOAD_ADDRESS_Town"];
            }

            if (dr["PRELOAD_ADDRESS_County"] != DBNull.Value)
            {
                add.County = (string)dr["PRELOAD_ADDRESS_County"];
            }

            if (dr["PRELOAD_ADDRESS_Postcode"] != DBNull.Value)
            {
                add.Postcode = (string)dr["PRELOAD_ADDRESS_Postcode"];
            }

            if (dr["PRELOAD_ADDRESS_CountryCode"] != DBNull.Value)
            {
                add.CountryCode = (string)dr["PRELOAD_ADDRESS_CountryCode"];
            }

            PreloadedMainAddress = add;
        }

        /// <summary>
        ///  !!! THIS PROPERTY SHOULD ONLY BE SET BY THE DATA ACCESS LAYER ON OPTIMISED SELECTS (see InvoiceQuery for an example). !!!
        ///  The intention is this property then gets used by the rest of the system as you normally would MainAddress.
        ///  It is an optimisation to save extra queries when loading in lists of invoice/companies.        
        /// </summary>
        public TAddress PreloadedMainAddress
        {
            get;set;
        }

        [GarroraReportOptions(true, true, "Main Address")]
        [ObjectTree("Main Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, IfRootOnly = true)]        
        public TAddress MainAddress
        {
            get
            {
                // Returns the first address flagged MainAddress that is not deleted in memory, or
                // null when Addresses is null or no address qualifies.
                if (this.Addresses != null)
                {
                    // Each read overwrites PreloadedMainAddress with the result, even when it is
                    // null. A value set by PreloadMainAddress is therefore replaced as soon as
                    // MainAddress is read.
                    var result = this.Addresses.Find((TAddress a) => { return a.MainAddress && !a.InMemoryDeleted; });    

                    //this assignment is only needed by data access layer           
                    this.PreloadedMainAddress = result;

                    return result;
                }
                return null;
            }
        }
        
        public bool DifferentInvoiceAddress
        {
            get
            {
                bool result = false;

                // True only when both addresses exist and their IDs differ. Because InvoiceAddress
                // falls back to MainAddress, a company with no separate invoice address compares
                // the main address with itself and reads false.
                if (InvoiceAddress != null && MainAddress != null)
                {
                    result = !(InvoiceAddress.ID == MainAddress.ID);
                }
              
                return result;
            }
            set
            {

                if (value == true)
                {
                    // Setting true restores the invoice address removed by an earlier false. If
                    // there is none to restore, a new address copied field by field from
                    // MainAddress is added. MainAddress must exist here, because the copy reads
                    // its fields directly and a null main address throws NullReferenceException.
                    if (deletedInvoiceAddress == null)
                    {
                        TAddress address = new TAddress();
                        address.Add();
                        address.Description = "Invoice Address";
                        address.Line1 = MainAddress.Line1;
                        address.Line2 = MainAddress.Line2;
                        address.Line3 = MainAddress.Line3;
                        address.Town = MainAddress.Town;
                        address.County = MainAddress.County;
                        address.CountryCode = MainAddress.CountryCode;
                        address.Postcode = MainAddress.Postcode;

                        // The new address is added as the invoice address only, which clears the
                        // invoice flag on every existing address.
                        AddAddress(address, false, true);
                    }
                    else
                    {
                        // Restoring clears InvoiceAddress on every address, including the main
                        // address that took the flag when this one was removed, then gives the
                        // flag back to the restored address.
                        deletedInvoiceAddress.InMemoryDeleted = false;

                        foreach (TAddress a in Addresses)
                        {
                            a.InvoiceAddress = false;
                        }
                        deletedInvoiceAddress.InvoiceAddress = true;
                    }
                }
                else
                {
                    //Remove invoice address to default to main address
                    TAddress add = Addresses.Find((TAddress o) => { return o.InvoiceAddress && !o.InMemoryDeleted; });
                    // Setting false soft-deletes the current invoice address in memory, remembers
                    // it in deletedInvoiceAddress for a later restore, and flags MainAddress as
                    // the invoice address. With no invoice address nothing changes. MainAddress
                    // must be non-null when an invoice address is found.
                    if (add != null)
                    {
                        deletedInvoiceAddress = add;
                        add.InMemoryDeleted = true;
                        add.InvoiceAddress = false;
                        MainAddress.InvoiceAddress = true;
                    }
                }

                // The notification is raised for either value, even when nothing changed.
                afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
            }
        }

        [GarroraReportOptions(true, true, "Invoice Address")]
        [ObjectTree("Invoice Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, IfRootOnly = true)]
        public TAddress InvoiceAddress
        {
            get
            {
                if (this.Addresses != null)
                {
                    // Falls back to MainAddress when no live address has the invoice flag. Returns
                    // null only when Addresses is null, or when neither an invoice address nor a
                    // main address exists.
                    var result = this.Addresses.Find((TAddress a) => { return a.InvoiceAddress && !a.InMemoryDeleted; });

                    // If result is none then default to mainaddress
                    if (result == null)
                    {
                        return MainAddress;
                    }
                    return result;
                }
                return null;
            }
        }
        public TAddress AddAddress()
        {
            // Creates an empty address, attaches it with neither flag set, and returns it for the
            // caller to fill in.
            TAddress address = new TAddress();
            AddAddress(address);
            return address;
        }
        public void AddAddress(TAddress address)
        {
            // Attaches the address with neither the main nor the invoice flag set.
            AddAddress(address, false, false);
        }
        public void AddAddress(TAddress address, bool mainAddress, bool invoiceAddress)
        {
            // Links the address to this company and marks it changed.
            address.ParentObject = this;
            address.CompanyID = _ID;
            address.SomethingChanged = true;

            // When the new address is to be the main or invoice address, that flag is first
            // cleared on every address already in the list, including those deleted in memory, so
            // the new one becomes its only holder.
            foreach (TAddress item in Addresses)
            {
                if (mainAddress == true)
                {
                    item.MainAddress = false;
                }

                if (invoiceAddress == true)
                {
                    item.InvoiceAddress = false;
                }
            }

            address.MainAddress = mainAddress;
            address.InvoiceAddress = invoiceAddress;

            // The address is appended without checking whether it is already in the list.
            this.Addresses.Add(address);

        }

        public List<TAddress> AddressesNotInMemoryDeleted
        {
            get
            {
                if(this.Addresses != null)
                {
                    // Builds a new filtered list on each read, so adding to or removing from it
                    // leaves Addresses unchanged.
                    return this.Addresses.FindAll((TAddress o) => { return !o.InMemoryDeleted; });
                }

                // Returns an empty list rather than null when Addresses is null.
                return new List<TAddress>();
            }
        }

    }
}
