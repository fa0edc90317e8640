/*
 * Lazily loads and caches the lists of records that belong to a company: addresses, contacts,
 * contact items, jobs, projects, price lists, quotes, invoices, credits, sales orders and purchase
 * documents. Each "IncludingDeleted" getter reads its list once, keeps it in a backing field and
 * sets a _CACHED flag. Later reads return that same list until a matching Clear...Flag method
 * resets the flag. The shorter-named getters filter that cached list into a fresh list on every
 * call. The rest handles construction and reload, cancelling, import updates, delete mode,
 * record-type string mapping, and building a default main address and contact.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Components;
using Garrora.Interfaces;
using Garrora.SLA;

namespace Garrora.Data
{
    public partial class TCompany : TBase, IDuplicateCheck<TCompany>, IHasNotes, IHasDocuments, IHasEmailRefreshThread, IHasClassifications, IIsLinkable, IHasRates, IHasCostRates, IHasCurrency, IHasJobSheets, IHasQuotes, IHasInvoices, IHasSalesOrders, IHasContact, IHasContactItems, IHasPurchaseOrders, IHasPurchaseInvoices, IIsGenericSearchable, INetworkNotifyOnDelete, IHasContacts, IHasAddresses, IHasProjects, IHasIncidents, IHasInvoicesAndCredits, IHasCalls, IHasRefrigerentTransactions, IBase, IHasQualifications, IRemoteCustomerIsolation, IRemoteSiteIsolation, IObjectWithSLA, IChksum, IIsSyncable, IAudit, ISupportsPropertyChangeNotificationsV2
    {
            #region Properties
            #region Persistent

        #region Addresses
        /// <summary>
        /// Addresses of this company, loaded on first read and held until the cached flag is
        /// cleared elsewhere. Callers such as CreateDefaultAddress add to the returned list
        /// directly, so additions stay visible to later reads.
        /// </summary>
        public List<TAddress> Addresses
        {
            get
            {
                Utils.DebugGetter(Addresses_CACHED, _ID, "TCompany.Addresses");
                // Once cached, the stored list is returned as is. Assigning through the setter
                // also marks the list as cached.
                if (Addresses_CACHED)
                    return _Addresses;
                // A company not yet saved gets an empty list with no database call, so a new
                // record can collect addresses before it is stored.
                if (IsInDB())
                {
                    _Addresses = TAddress.GetList(_ID, DatabaseTableName, null, false, this);
                }
                else
                    _Addresses = new List<TAddress>();
                
                Addresses_CACHED = true;
                return _Addresses;
            }
            set
            {
                _Addresses = value;
                Addresses_CACHED = true;
            }
        }
		#endregion
		#region ContactItems
		/// <summary>
		/// Builds a new list on every call, so adding to or removing from the result does not
		/// change the cached list. Items flagged InMemoryDeleted are left out.
		/// </summary>
		public List<TContactItem> ContactItems
        {
            get
            {
                return ContactItemsIncludingDeleted.FindAll(delegate(TContactItem o)
                {
                    return !o.InMemoryDeleted;
                });
            }
        }

		/// <summary>
		/// Holds every contact item, including in-memory deletions, so pending deletes can still be
		/// saved. It is read once by this record's ID and table name.
		/// </summary>
		public List<TContactItem> ContactItemsIncludingDeleted
        {
            get
            {
                if (ContactItemsIncludingDeleted_CACHED)
                    return _ContactItemsIncludingDeleted;
                _ContactItemsIncludingDeleted = TContactItem.GetList(ID, _databaseTableName, this);
                ContactItemsIncludingDeleted_CACHED = true;
                return _ContactItemsIncludingDeleted;
            }
		}
        #endregion
        #region Contacts
        

        /// <summary>
        /// The scope depends on a CRM setting. When it is on, contacts from every address are
        /// gathered. When it is off, only the main and invoice addresses are used, as in
        /// StaffContacts. A new list is built on each read.
        /// </summary>
        public List<TContact> Contacts
        {
            get
            {
                List<TContact> list = new List<TContact>();
                if (Settings.CRM.IncludeAllContactsForCompany)
                {
                    if (Addresses != null && Addresses.Count > 0)
                    {
                        // If even one address has not cached its contacts, the batched path is
                        // taken. This avoids one query per address.
                        if (Addresses.Exists(delegate(TAddress o) { return !o.Contacts_IncludingDeleted_CACHED; }))
                        {
                            // GetAllContacts loads the addresses that were not yet cached and
                            // returns the contacts of every address, cached or not.
                            list = GetAllContacts();
                        }
                        else
                        {
                            foreach (TAddress address in Addresses)
                            {
                                list.AddRange(address.Contacts);
                            }
                        }
                    }
                }
                else
                {
                    if (MainAddress != null)
                    {
                        list.AddRange(MainAddress.Contacts);
                    }

                    if (InvoiceAddress != null)
                    {
                        // Skips the invoice address when it is the same record as the main
                        // address. For example, with main ID 12 and invoice ID 12, the contacts
                        // are added once, not twice.
                        if (MainAddress == null || InvoiceAddress.ID != MainAddress.ID)
                        {
                            list.AddRange(InvoiceAddress.Contacts);
                        }
                    }
                }

                return list;
            }
        }

        /// <summary>
        /// Gets all contacts, caches contacts for addresses, and populates contacts display for addresses
        /// </summary>
        /// <returns></returns>
        public List<TContact> GetAllContacts()
        {

            // Uses two batched queries in place of one query per address. The first fetches the
            // contact links for the distinct address groupings. The second fetches the contacts
            // those links point to.
            List<TContact> list = new List<TContact>();


            //get contact links for these addresses
            List<TContactLink> contactLinks = TContactLink.GetList<TContactLink>(Sql.Format("SELECT * FROM [ContactLink] WHERE [AddressGrouping] IN ({0}) {!dad}", string.Join(",", Addresses.Select(o => o.Grouping).Distinct())));

            //get all contacts
            List<TContact> contacts;
            // With no links there are no contacts to fetch, so the second query is skipped and an
            // empty list is used.
            if (contactLinks.Count > 0)
            {
                contacts = TContact.GetList<TContact>(Sql.Format("SELECT * FROM [Contact] WHERE ID IN ({0}) {!dad}", string.Join(",", contactLinks.Select(o => o.ContactID).Distinct())));
            }
            else
            {
                contacts = new List<TContact>();
            }

            foreach (TAddress address in Addresses)
            {
                // Only addresses without cached contacts are filled from the shared results.
                // Already cached addresses keep their lists, which may hold unsaved changes.
                if (!address.Contacts_IncludingDeleted_CACHED)
                {
                    address.PopulateContactsForCompany(contactLinks, contacts);
                }
                list.AddRange(address.Contacts);

            }

            return list;
        }
        #endregion
        #region StaffContacts
        /// <summary>
        /// Same main-plus-invoice rule as Contacts when the all-contacts setting is off, but it
        /// ignores that setting.
        /// </summary>
        public List<TContact> StaffContacts
        {
            get
            {
                List<TContact> list = new List<TContact>();
                if (MainAddress != null) list.AddRange(MainAddress.Contacts);

                if (InvoiceAddress != null)
                {
                    if (MainAddress == null || InvoiceAddress.ID != MainAddress.ID)
                    {
                        list.AddRange(InvoiceAddress.Contacts);
                    }
                }

                return list;
            }
        }
        #endregion
        #region ContactLinks
        /// <summary>
        /// Concatenates each address's contact links into a new list on every read. Reading it
        /// loads Addresses if they are not yet cached.
        /// </summary>
        public List<TContactLink> ContactLinks
        {
            get
            {
                List<TContactLink> list = new List<TContactLink>();
                foreach (TAddress address in Addresses)
                {
                    list.AddRange(address.ContactLinks);
                }
                return list;
            }
        }
        #endregion
        #region Jobs
        /// <summary>
        /// Forces the next JobsIncludingDeleted read to query again. The old list stays in the
        /// field until then.
        /// </summary>
        public void ClearJobsheetsFlag()
        {
            JobsIncludingDeleted_CACHED = false;
        }

        /// <summary>
        /// Leaves out jobs marked Deleted or Archived. The result is a new list, so changes to it
        /// do not reach the cache.
        /// </summary>
        public List<TJob> Jobs
        {
            get
            {
                return JobsIncludingDeleted.FindAll(delegate(TJob o)
                    {
                        return !o.Deleted && !o.Archived;
                    });
            }
        }

        public List<TJob> JobsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(JobsIncludingDeleted_CACHED, _ID, "TCompany.JobsIncludingDeleted");
                if (JobsIncludingDeleted_CACHED)
                    return _JobsIncludingDeleted;

                // Loads every job for this company ID once; the plain Jobs list is filtered from
                // this result.
                _JobsIncludingDeleted = TJob.GetList(_ID, null, TBase.eReadOptions.Active);
                JobsIncludingDeleted_CACHED = true;
                return _JobsIncludingDeleted;
            }
        }
        #endregion
        #region Projects
        /// <summary>
        /// Loaded once per instance. This file has no method that resets Projects_CACHED.
        /// </summary>
        public List<TProject> Projects
        {
            get
            {
                if (!Projects_CACHED)
                {
                    _Projects = TProject.GetList(ID, TBase.eReadOptions.Active);
                    Projects_CACHED = true;
                }
                return _Projects;
            }
        }
        #endregion
        #region ProductPrices

        /// <summary>
        /// Per-product customer prices for this company, loaded on first read and kept in the
        /// backing field afterwards.
        /// </summary>
        public List<TProductPricesCustomer> ProductPrices
        {
            get
            {
                if (!ProductPrices_CACHED)
                {
                    _ProductPrices = TProductPricesCustomer.GetList(ID);
                    ProductPrices_CACHED = true;
                }
                return _ProductPrices;
            }
        }

        /// <summary>
        /// Price rules by product category, cached separately from ProductPrices with their own
        /// flag.
        /// </summary>
        public List<TProductPricesCustomerCategory> ProductPricesByCategory
        {
            get
            {
                if (!ProductPricesByCategory_CACHED)
                {
                    _ProductPricesByCategory = TProductPricesCustomerCategory.GetList(ID);
                    ProductPricesByCategory_CACHED = true;
                }
                return _ProductPricesByCategory;
            }
        }
        #endregion
        #region Quotes
        public List<TQuote> Quotes
        {
            get
            {
                // Uses the same Deleted/Archived filter as Jobs and Invoices. It is applied to the
                // cached list on each read.
                return QuotesIncludingDeleted.FindAll(delegate(TQuote o)
                    {
                        return !o.Deleted && !o.Archived;
                    });
            }
        }

        /// <summary>
        /// Makes the next QuotesIncludingDeleted read reload from the database.
        /// </summary>
        public void ClearQuotesCachedFlag()
        {
            QuotesIncludingDeleted_CACHED = false;
        }

        public List<TQuote> QuotesIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(QuotesIncludingDeleted_CACHED, _ID, "TCompany.QuotesIncludingDeleted");
                if (QuotesIncludingDeleted_CACHED)
                    return _QuotesIncludingDeleted;
                _QuotesIncludingDeleted = TQuote.GetList(_ID, null, TBase.eReadOptions.Active);
                QuotesIncludingDeleted_CACHED = true;
                return _QuotesIncludingDeleted;
            }
        }
        #endregion
        #region Invoice Total
        


        /// <summary>
        /// Adds up TotalGrossCalculated over unpaid invoices that are neither deleted nor archived.
        /// An empty list gives 0. For example, two unpaid invoices of 100.00 and 25.50 give 125.50.
        /// </summary>
        public decimal InvoiceUnPaidTotalGross
        {
            get
            {
                List<TInvoice> invs = InvoicesUnPaid;
                decimal total = 0;
                foreach(TInvoice inv in invs)
                {
                    total += inv.TotalGrossCalculated;
                }
                return total;
            }
        }
        #endregion
        #region Invoices
        /// <summary>
        /// Filters the already filtered Invoices list, so deleted and archived invoices are
        /// excluded before the Paid check.
        /// </summary>
        public List<TInvoice> InvoicesUnPaid
        {
            get
            {
                return Invoices.FindAll(delegate(TInvoice o)
                {
                    return !o.Paid;
                });
            }
        }

        /// <summary>
        /// Returns its argument unchanged. The constraint requires the element type to implement
        /// ISalesInvoiceOrCredit before it is added to the mixed list.
        /// </summary>
        private List<T> GenericListConverter<T>(List<T> list)
        where T : ISalesInvoiceOrCredit
        {
            return list;
        }


        /// <summary>
        /// Loads invoices and credits through their own queries, separate from
        /// InvoicesIncludingDeleted. They are merged into one list and cached under their own flag.
        /// </summary>
        public List<ISalesInvoiceOrCredit> InvoicesAndCredits
        {
            get
            {
                if (!InvoicesAndCredits_CACHED)
                {
                    _InvoicesAndCredits = new List<ISalesInvoiceOrCredit>();
                    List<TInvoice> invoices = TInvoice.GetList(ID, TBase.eReadOptions.Active);
                    List<TCredit> credits = TCredit.GetList(ID, TBase.eReadOptions.Active);

                    _InvoicesAndCredits.AddRange(GenericListConverter<TInvoice>(invoices));
                    _InvoicesAndCredits.AddRange(GenericListConverter<TCredit>(credits));


                    // Orders newest first by InvoiceCreditDate, then by descending ID when dates
                    // match. For example, an invoice ID 40 and a credit ID 41 on the same date
                    // come out credit first.
                    _InvoicesAndCredits = _InvoicesAndCredits.OrderByDescending(o => o.InvoiceCreditDate).ThenByDescending(o => o.ID).ToList();
                    InvoicesAndCredits_CACHED = true;
                }
                return _InvoicesAndCredits;
            }
        }
        /// <summary>
        /// Resets only the merged invoice-and-credit cache. ClearInvoicesCachedFlag is a separate
        /// call for the invoice list.
        /// </summary>
        public void ClearInvoicesAndCreditsCachedFlag()
        {
            InvoicesAndCredits_CACHED = false;
        }

        public void ClearInvoicesCachedFlag()
        {
            InvoicesIncludingDeleted_CACHED = false;
        }

        /// <summary>
        /// Excludes invoices marked Deleted or Archived, working from the cached full list.
        /// </summary>
        public List<TInvoice> Invoices
        {
            get
            {
                return InvoicesIncludingDeleted.FindAll(delegate(TInvoice o)
                    {
                        return !o.Deleted && !o.Archived;
                    });
            }
        }

        public List<TInvoice> InvoicesIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(InvoicesIncludingDeleted_CACHED, _ID, "TCompany.InvoicesIncludingDeleted");
                if (InvoicesIncludingDeleted_CACHED)
                    return _InvoicesIncludingDeleted;
                // Queried by company ID once. Later reads reuse this list until
                // ClearInvoicesCachedFlag is called.
                _InvoicesIncludingDeleted = TInvoice.GetList(_ID, TBase.eReadOptions.Active);
                InvoicesIncludingDeleted_CACHED = true;
                return _InvoicesIncludingDeleted;
            }
        }
        #endregion
        #region SalesOrders
        /// <summary>
        /// Unlike jobs, quotes and invoices, this list is filtered only on InMemoryDeleted.
        /// </summary>
        public List<TSalesOrder> SalesOrders
        {
            get
            {
                return SalesOrdersIncludingDeleted.FindAll(delegate(TSalesOrder o)
                    {
                        return !o.InMemoryDeleted;
                    });
            }
        }

        /// <summary>
        /// Forces the next SalesOrdersIncludingDeleted read to query again.
        /// </summary>
        public void ClearSalesOrdersCachedFlag()
        {
            SalesOrdersIncludingDeleted_CACHED = false;
        }

        public List<TSalesOrder> SalesOrdersIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(SalesOrdersIncludingDeleted_CACHED, _ID, "TCompany.SalesOrdersIncludingDeleted");
                if (SalesOrdersIncludingDeleted_CACHED)
                    return _SalesOrdersIncludingDeleted;
                _SalesOrdersIncludingDeleted = TSalesOrder.GetList(_ID, TBase.eReadOptions.Active);
                SalesOrdersIncludingDeleted_CACHED = true;
                return _SalesOrdersIncludingDeleted;
            }
        }
        #endregion
        /// <summary>
        /// Always returns UNKNOWN for a company.
        /// </summary>
        public TLinker.eLinkReason LinkToPOReason
        {
            get { return TLinker.eLinkReason.UNKNOWN; }
        }
        #region PurchaseOrders
        /// <summary>
        /// Filters on InMemoryDeleted only, like SalesOrders, and returns a new list each time.
        /// </summary>
        public List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                return PurchaseOrdersIncludingDeleted.FindAll(delegate(TPurchaseOrder o)
                    {
                        return !o.InMemoryDeleted;
                    });
            }
        }

        /// <summary>
        /// Resets the purchase invoice cache; the purchase order cache has its own reset below.
        /// </summary>
        public void ClearPurchaseInvoicesCachedFlag()
        {
            PurchaseInvoicesIncludingDeleted_CACHED = false;
        }

        public void ClearPurchaseOrdersCachedFlag()
        {
            PurchaseOrdersIncludingDeleted_CACHED = false;
        }

        public List<TPurchaseOrder> PurchaseOrdersIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(PurchaseOrdersIncludingDeleted_CACHED, _ID, "TCompany.PurchaseOrdersIncludingDeleted");
                if (PurchaseOrdersIncludingDeleted_CACHED)
                    return _PurchaseOrdersIncludingDeleted;
                // Loads the purchase orders for this company once; the null argument is passed as
                // it stands.
                _PurchaseOrdersIncludingDeleted = TPurchaseOrder.GetList(_ID, null, TBase.eReadOptions.Active);
                PurchaseOrdersIncludingDeleted_CACHED = true;
                return _PurchaseOrdersIncludingDeleted;
            }
        }
        #endregion
        #region PurchaseInvoices
        /// <summary>
        /// Returns a new list without purchase invoices flagged InMemoryDeleted.
        /// </summary>
        public List<TPurchaseInvoice> PurchaseInvoices
        {
            get
            {
                return PurchaseInvoicesIncludingDeleted.FindAll(delegate(TPurchaseInvoice o)
                {
                    return !o.InMemoryDeleted;
                });
            }
        }

        public List<TPurchaseInvoice> PurchaseInvoicesIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(PurchaseInvoicesIncludingDeleted_CACHED, _ID, "TCompany.PurchaseInvoicesIncludingDeleted");
                if (PurchaseInvoicesIncludingDeleted_CACHED)
                    return _PurchaseInvoicesIncludingDeleted;
                // Read once per cache cycle; ClearPurchaseInvoicesCachedFlag makes the next read
                // query again.
                _PurchaseInvoicesIncludingDeleted = TPurchaseInvoice.GetList(_ID, null, TBase.eReadOptions.Active);
                PurchaseInvoicesIncludingDeleted_CACHED = true;
                return _PurchaseInvoicesIncludingDeleted;
            }
        }

        #endregion

        #region IHasClassifications Members
        

        #region Classification Container REf
        /// <summary>
        /// Built on first read for the Company classification table and this record's ID, then
        /// reused by every later read.
        /// </summary>
        public TClassificationContainer ClassificationContainer
        {
            get
            {
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TCompany.ClassificationContainer");
                if (ClassificationContainer_CACHED)
                    return _ClassificationContainer;
                _ClassificationContainer = new TClassificationContainer(this, eClassificationTableName.Company, _ID);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }
        #endregion

        public eClassificationTableName ClassificationTable
        {
            get { return eClassificationTableName.Company; }
        }

        /// <summary>
        /// Returns a new empty list on each call, so the company uses only its own classification
        /// table.
        /// </summary>
        public List<eClassificationTableName> ExtraClassificationTables
        {
            get { return new List<eClassificationTableName>(); }
        }
        #endregion
        #endregion

        #region Construct Destruct
        /// <summary>
        /// Passes -1 and eReadOptions.none to the main constructor, which reads the database only
        /// when CanRead allows it for that ID.
        /// </summary>
        public TCompany()
            : this(-1, TBase.eReadOptions.none)
        {
        }


        #endregion
		private String _JobNotes_Formatted = String.Empty;
		private String _TechNotes_Formatted = String.Empty;
		#region ... Constructors
		private List<String> additionalDisplayName = new List<string>();
		/// <summary>
		/// Sets the table name and company type before any read, so ReadDatabase works against the
		/// right table. History keeping is turned off for this type.
		/// </summary>
		public TCompany(int ItemID, TBase.eReadOptions opt)
            : base(ItemID, opt)
        {
            _keepHistory = false;

            _databaseTableName = DatabaseTableName;
            _Type = eCompanyType.Company;
            if (CanRead(ItemID))
            {

                ReadDatabase();
            }
        }

        public override string ToString()
        {
            return DisplayName;
        }
        /// <summary>
        /// After the base reload, _Contact is replaced with a new, empty TContact.
        /// </summary>
        public void Reload()
        {
            base.Reload();

            _Contact = new TContact();

        }
        #endregion

        /// <summary>
        /// Reads the _Addresses field rather than the property, so cancelling never triggers a
        /// database load. Only addresses with changes are cancelled before the company's own
        /// fields.
        /// </summary>
        public void Cancel()
        {
            if (_Addresses != null)
                foreach (TAddress address in _Addresses)
                {
                    if (address.SomethingChanged)
                        address.Cancel();
                }
            base.Cancel();

        }

        /// <summary>
        /// Looks up a matching record ID by the chosen field. The boolean pair for account codes
        /// selects customer or supplier codes. Any other compareOn value returns 0.
        /// </summary>
        public override int CompareOnProperties(string compareOn)
        {
            int retval = 0;

            if (compareOn.Equals("CompanyName"))
            {
                retval = GetIDForCompanyName(CompanyName);
            }
            else if (compareOn.Equals("CustomerAccountCode"))
            {
                retval = GetIDForAccountCode(CustomerAccountCode, true, false);

            }
            else if (compareOn.Equals("SupplierAccountCode"))
            {
                retval = GetIDForAccountCode(SupplierAccountCode, false, true);

            }

            return retval;
        }

        /// <summary>
        /// Copies account codes, name fields, type flags, nominal codes, VAT number, terms, credit
        /// limit, currency and notes from an imported draft. Any other draft type is ignored
        /// without change.
        /// </summary>
        public override void UpdateFromImport<T>(T draftRecord)
        {
            if (typeof(T) != typeof(TCompany))
            {
                return;
            }

            // The cast goes through object because a generic T cannot be cast straight to
            // TCompany.
            TCompany company = (TCompany)(object)draftRecord;

            CustomerAccountCode = company.CustomerAccountCode;
            SupplierAccountCode = company.SupplierAccountCode;

            FirstName = company.FirstName;
            Surname = company.Surname;
            Salutation = company.Salutation;

            Type = company.Type;
            Customer = company.Customer;
            Supplier = company.Supplier;
            Other = company.Other;
            SupplierNominalCode = company.SupplierNominalCode;
            CustomerNominalCode = company.CustomerNominalCode;
            VATNumber = company.VATNumber;
            Terms = company.Terms;
            CreditLimit = company.CreditLimit;
            Currency = company.Currency;

            Notes = company.Notes;

        }

        /// <summary>
        /// Archive is chosen whenever InUse reports true; otherwise the record is deleted.
        /// </summary>
        protected override eDeleteMethod DeleteMethod()
        {
            if (InUse())
                return eDeleteMethod.Archive;
            return eDeleteMethod.Delete;
        }

        private bool InUse()
        {
            return
            true;
        }

        #region GetRecordTypeFromString
        /// <summary>
        /// Matching is exact and case-sensitive: "PERSON" gives Person, but "person" or an empty
        /// string gives Unknown.
        /// </summary>
        public static eCompanyType GetRecordTypeFromString(string s)
        {
            eCompanyType type;
            switch (s)
            {
                case "PERSON":
                    type = eCompanyType.Person;
                    break;
                case "COMPANY":
                    type = eCompanyType.Company;
                    break;
                default:
                    type = eCompanyType.Unknown;
                    break;
            }
            return type;
        }
        #endregion
        #region GetRecordTypeString
        /// <summary>
        /// The reverse of GetRecordTypeFromString. Unknown and any other value map to "UNKNOWN",
        /// which parses back to Unknown.
        /// </summary>
        protected static string GetRecordTypeString(eCompanyType type)
        {
            string retval = "";
            switch (type)
            {
                case eCompanyType.Person:
                    retval = "PERSON";
                    break;
                case eCompanyType.Company:
                    retval = "COMPANY";
                    break;
                default:
                    retval = "UNKNOWN";
                    break;

            }
            return retval;
        }
        #endregion

        #region CreateDefaultAddress
        /// <summary>
        /// Reading Addresses first loads or creates the cached list. The new main address is then
        /// added to it so it is saved with the company.
        /// </summary>
        public void CreateDefaultAddress()
        {
            TAddress address = new TAddress();
            address.Add();
            address.ParentObject = this;
            address.MainAddress = true;
            address.CompanyID = ID;
            Addresses.Add(address);

        }
        #endregion
        #region CreateDefaultContact
        /// <summary>
        /// Copies the company's name fields and main address into a new main contact. It links the
        /// contact to the main address's grouping and clones the main address's contact items onto
        /// it. Nothing happens if there is no main address.
        /// </summary>
        private void CreateDefaultContact()
        {
            if (MainAddress != null)
            {
                TContact contact = new TContact();
                contact.Add();
                contact.ParentObject = MainAddress;
                contact.FirstName = FirstName;
                contact.Surname = Surname;
                contact.Salutation = Salutation;
                contact.MainAddressContact = true;                

                contact.Address = new TAddress();
                contact.Address.Description = MainAddress.Description;
                contact.Address.Line1 = MainAddress.Line1;
                contact.Address.Line2 = MainAddress.Line2;
                contact.Address.Line3 = MainAddress.Line3;
                contact.Address.Town = MainAddress.Town;
                contact.Address.County = MainAddress.County;
                contact.Address.Postcode = MainAddress.Postcode;
                // The contact gets its own copy of the address fields, not a reference to
                // MainAddress, so later edits to one do not change the other.
                contact.Address.Add_WithoutSiteRef(true);

                TContactLink cl = new TContactLink();
                cl.Add();
                // SomethingChanged is set by hand so the link counts as changed and is saved with
                // the rest.
                cl.SomethingChanged = true;
                cl.ParentObject = MainAddress;
                cl.AddressGrouping = MainAddress.Grouping;
                cl.ContactID = contact.ID;

                int cnt = 0;
                foreach (TContactItem ci in MainAddress.ContactItems)
                {
                    TContactItem ciCopy = new TContactItem();
                    ciCopy.Add();
                    ciCopy.ForeignTable = TContact.DatabaseTableName;
                    ciCopy.ForeignID = contact.ID;
                    ciCopy.ContactType = ci.ContactType;
                    ciCopy.Value = ci.Value;
                    ciCopy.Value2 = ci.Value2;
                    ciCopy.Description = ci.Description;
                    ciCopy.Default = ci.Default;
                    ciCopy.ParentObject = contact;
                    contact.ContactItemsIncludingDeleted.Add(ciCopy);
                    cnt++;
                    // Only the first three copied items fill the contact's display slots 1 to 3.
                    // Any further items are copied but not shown in those slots.
                    if (cnt == 1)
                        contact.ContactItemDisplayInfoItem1 = new TContactItemDisplay(ciCopy.ID, 0);
                    else if (cnt == 2)
                        contact.ContactItemDisplayInfoItem2 = new TContactItemDisplay(ciCopy.ID, 0);
                    else if (cnt == 3)
                        contact.ContactItemDisplayInfoItem3 = new TContactItemDisplay(ciCopy.ID, 0);
                }

                // Adding to the address's cached lists ties the new contact and link to the main
                // address, so they appear in its contact data before saving.
                MainAddress.Contacts_IncludingDeleted.Add(contact);
                MainAddress.ContactLinks_IncludingDeleted.Add(cl);
            }
        }

        #endregion
        #endregion
    }
}
