/*
 * Gives the company record its accounting fields, its list of charge-out rates and its export to
 * an accounts package. Every setter here goes through propertyChangeChecks and then
 * afterPropertyChanged, so a value is stored and announced only when that check passes. RateLinks
 * loads the persisted rate links once, pads them with unsaved links for each missing rate
 * classification and caches the result. Rates and the four typed rate lists are rebuilt from that
 * cached list on every read. AsAccountingPurchaseRecord and AsAccountingSalesRecord copy these
 * fields into a record made by the given provider, and Add runs the base Add before filling
 * defaults from settings once per instance.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using Garrora.Accounting;
using Garrora.Accounting.Interfaces;
using Core;
using Garrora.Interfaces;
using Garrora.Attributes;

namespace Garrora.Data
{
    public partial class TCompany : TBase, IDuplicateCheck<TCompany>, IHasNotes, IHasDocuments, IHasEmailRefreshThread, IHasClassifications, IIsLinkable, IHasRates, IHasCostRates, IHasCurrency, IHasJobSheets, IHasQuotes, IHasInvoices, IHasSalesOrders, IHasContact, IHasContactItems, IHasPurchaseOrders, IHasPurchaseInvoices, IIsGenericSearchable, INetworkNotifyOnDelete, IHasContacts, IHasAddresses, IHasProjects, IHasIncidents, IHasInvoicesAndCredits, IHasCalls, IHasRefrigerentTransactions, Garrora.Interfaces.IBase, IHasQualifications , IRemoteCustomerIsolation, IRemoteSiteIsolation, SLA.IObjectWithSLA, IChksum, IIsSyncable, IAudit, ISupportsPropertyChangeNotificationsV2
	{
        /// <summary>
        /// Every rate link this company has, one per rate classification under the four parent
        /// classifications, whether or not a link for it was ever saved. The list is built on first
        /// read and the same instance is returned afterwards, so a caller that adds to or removes
        /// from it changes the cached list.
        /// </summary>
        public List<TRateLink> RateLinks
        {
            get
            {
                // The whole build runs only while RateLinks_CACHED is false; this getter never
                // clears the flag itself.
                if (RateLinks_CACHED == false)
                {
                    //The next lines create rate links for all missing rate classifications,
                    //these are not persistent.
                    List<TClassification> temp = TClassification.GetChildList("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                    temp.AddRange(TClassification.GetChildList("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57"));
                    temp.AddRange(TClassification.GetChildList("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410"));
                    temp.AddRange(TClassification.GetChildList("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690"));


                    // Gathers the classification of each persisted link, so the loop below can
                    // tell which rate types are already covered.
                    List<TClassification> rlClassifications = new List<TClassification>();

                    // Loads the saved links whose foreign key is this company's table name and ID,
                    // passing this company along to the loader.
                    _RateLinks = TRateLink.GetListByForeignID(TCompany.DatabaseTableName, this.ID, this);

                    foreach (TRateLink rl in _RateLinks)
                    {
                        // A persisted link with no classification stays in the result but covers
                        // no rate type, so it cannot stop a new link from being added.
                        if (rl.Classification != null)
                        {
                            rlClassifications.Add(rl.Classification);
                        }
                    }

                    foreach (TClassification t in temp)
                    {
                        // Matching is by ID, not by object identity. Example: saved links hold
                        // classifications 5 and 7, and the child lists give 5, 7 and 9; only 9
                        // finds no match, so one new link is appended and the list ends with three
                        // entries.
                        if (rlClassifications.Find(delegate(TClassification o) { return o.ID == t.ID; }) == null) //Only add missing rate types
                        {
                            // The new link gets only its classification and this company as its
                            // parent. It is not saved here, which is why it is rebuilt on each
                            // fresh load.
                            TRateLink newRl = new TRateLink();
                            newRl.Classification = t;
                            newRl.ParentObject = this;
                            _RateLinks.Add(newRl);
                        }
                    }

                    // Set only after padding is done, so later reads return the complete list
                    // without querying again.
                    RateLinks_CACHED = true;
                }
                return _RateLinks;
            }
        }

        #region Fields subject to change notification
        /// <summary>
        /// The attributes tie this property to a CSV import column, a database column and the
        /// object tree purposes listed.
        /// </summary>
        [CsvImportField("VAT Number")]
        [DatabaseFieldName("VATNumber")]
        [ObjectTree("VAT Number", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DataMember] public string VATNumber
        {
            get { return _VATNumber; }
            set 
            { 
                // The pattern used by every setter in this region: propertyChangeChecks receives
                // the old value, the new value and the property name, and only a true result lets
                // the field change and the notification fire.
                if(propertyChangeChecks(this, _VATNumber, value, nameof(VATNumber)))
                {
                    _VATNumber = value; 
                    // Inside a setter, GetCurrentMethod returns the accessor, so the name passed
                    // is set_VATNumber rather than the nameof value used in the check above.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("QBCustomerListID")]
        [DataMember]
        public string QBCustomerListID
        {
            get { return _QBCustomerListID; }
            set
            {
                if (propertyChangeChecks(this, _QBCustomerListID, value, nameof(QBCustomerListID)))
                {
                    _QBCustomerListID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("QBSupplierListID")]
        [DataMember]
        public string QBSupplierListID
        {
            get { return _QBSupplierListID; }
            set
            {
                if (propertyChangeChecks(this, _QBSupplierListID, value, nameof(QBSupplierListID)))
                {
                    _QBSupplierListID = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Shown with a yes/no dropdown. Changing it also restamps OnHoldDate, as the setter shows.
        /// </summary>
        [PCNProperty(typeof(bool), "On Hold", "OnHold", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("On Hold", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "On Hold")] 
        [DataMember] public bool OnHold
        {
            get { return _OnHold; }
            set 
            { 
                if (propertyChangeChecks(this, _OnHold, value, nameof(OnHold)))
                {
                    _OnHold = value; 
                    // Written straight to the backing field, so OnHoldDate gets no change check or
                    // notification of its own. The date is restamped whenever OnHold passes the
                    // check, both when a hold is set and when it is lifted.
                    _OnHoldDate = DateTime.Today;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Can be set directly, which replaces the date that the OnHold setter stamped.
        /// </summary>
        [PCNProperty(typeof(DateTime), "On Hold Date", "OnHoldDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [ObjectTree("On Hold Date", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, false, "On Hold Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [DataMember]
        public DateTime OnHoldDate
        {
            get { return _OnHoldDate; }
            set
            {
                if (propertyChangeChecks(this, _OnHoldDate, value, nameof(OnHoldDate)))
                {
                    _OnHoldDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        [PCNProperty(typeof(bool), "Commissioned", "Commissioned", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("Commissioned", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Commissioned
        {
            get { return _Commissioned; }
            set 
            { 
                if(propertyChangeChecks(this, _Commissioned, value, nameof(Commissioned)))
                {
                    _Commissioned = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DataMember]
        [PCNProperty(typeof(bool), "Cash Only", "CashOnly", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [ObjectTree("Cash Only", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool CashOnly
        {
            get { return _CashOnly; }
            set 
            { 
                if(propertyChangeChecks(this, _CashOnly, value, nameof(CashOnly)))
                {
                    _CashOnly = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The DataMember name and the database column are CustomerNominalCode2, not the property
        /// name, so serialized data uses that key. The sales export sends this value as the default
        /// nominal code.
        /// </summary>
        [CsvImportField("Customer Nominal Code")]
        [DatabaseFieldName("CustomerNominalCode2")]
        [DataMember(Name="CustomerNominalCode2")]
        public string CustomerNominalCode
        {
            get { return _CustomerNominalCode; }
            set
            {
                if (propertyChangeChecks(this, _CustomerNominalCode, value, nameof(CustomerNominalCode)))
                {
                    _CustomerNominalCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Serialized and stored as SupplierNominalCode2. The purchase export sends this value as
        /// the default nominal code.
        /// </summary>
        [CsvImportField("Supplier Nominal Code")]
        [DatabaseFieldName("SupplierNominalCode2")]
        [DataMember(Name = "SupplierNominalCode2")]
        public string SupplierNominalCode
        {
            get { return _SupplierNominalCode; }
            set
            {
                if (propertyChangeChecks(this, _SupplierNominalCode, value, nameof(SupplierNominalCode)))
                {
                    _SupplierNominalCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The sales export sends this value as the account reference.
        /// </summary>
        [CsvImportField("Customer Account Code")]
        [DatabaseFieldName("CustomerAccountCode")]
        [ObjectTree("Customer Account Code", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Customer Account Code")]
        [PCNProperty(typeof(string), "Customer Account Code", "CustomerAccountCode")]
        [DataMember] public string CustomerAccountCode
        {
            get { return _CustomerAccountCode; }
            set 
            { 
                if(propertyChangeChecks(this, _CustomerAccountCode, value, nameof(CustomerAccountCode)))
                {
                    _CustomerAccountCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The purchase export sends this value as the account reference.
        /// </summary>
        [CsvImportField("Supplier Account Code")]
        [DatabaseFieldName("SupplierAccountCode")]
        [ObjectTree("Supplier Account Code", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Supplier Account Code")]
        [PCNProperty(typeof(string), "Supplier Account Code", "SupplierAccountCode")]
        [DataMember]
        public string SupplierAccountCode
        {
            get { return _SupplierAccountCode; }
            set
            {
                if (propertyChangeChecks(this, _SupplierAccountCode, value, nameof(SupplierAccountCode)))
                {
                    _SupplierAccountCode = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// These four cost centre and department values are filled from settings in
        /// SetDefaultValues and are not read by the exports in this file.
        /// </summary>
        [DatabaseFieldName("Sage200SalesCostCentre")]
        [DataMember]
        public string Sage200SalesCostCentre
        {
            get { return _Sage200SalesCostCentre; }
            set 
            { 
                if(propertyChangeChecks(this, _Sage200SalesCostCentre, value, nameof(Sage200SalesCostCentre)))
                {
                    _Sage200SalesCostCentre = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [DatabaseFieldName("Sage200SalesDept")]
        [DataMember]
        public string Sage200SalesDept
        {
            get { return _Sage200SalesDept; }
            set 
            { 
                if(propertyChangeChecks(this, _Sage200SalesDept, value, nameof(Sage200SalesDept)))
                {
                    _Sage200SalesDept = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("Sage200PurchaseCostCentre")]
        [DataMember]
        public string Sage200PurchaseCostCentre
        {
            get { return _Sage200PurchaseCostCentre; }
            set 
            { 
                if(propertyChangeChecks(this, _Sage200PurchaseCostCentre, value, nameof(Sage200PurchaseCostCentre)))
                {
                    _Sage200PurchaseCostCentre = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DatabaseFieldName("Sage200PurchaseDept")]
        [DataMember]
        public string Sage200PurchaseDept
        {
            get { return _Sage200PurchaseDept; }
            set 
            { 
                if(propertyChangeChecks(this, _Sage200PurchaseDept, value, nameof(Sage200PurchaseDept)))
                {
                    _Sage200PurchaseDept = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public bool TravelAtWorkRates
        {
            get { return _TravelAtWorkRates; }
            set 
            { 
                if(propertyChangeChecks(this, _TravelAtWorkRates, value, nameof(TravelAtWorkRates)))
                {
                    _TravelAtWorkRates = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// A number of days. Both exports turn it into text such as "30 days".
        /// </summary>
        [PCNProperty(typeof(int), "Terms", "Terms")]
        [ObjectTree("Terms", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [CsvImportField("Terms")]
        [DataMember] public int Terms
        {
            get { return _Terms; }
            set 
            { 
                if(propertyChangeChecks(this, _Terms, value, nameof(Terms)))
                { 
                    _Terms = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// When true, both exports add " (Nett Monthly)" after the days of Terms.
        /// </summary>
        [PCNProperty(typeof(bool), "Nett Monthly", "NettMonthly")]
        [ObjectTree("Nett Monthly", "", ObjectTreeAttribute.ePurpose.Office365Event |
                           ObjectTreeAttribute.ePurpose.JobDetailsToInvoice |
                           ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DataMember] public bool NettMonthly
         {
             get { return _NettMonthly; }
            set 
             { 
                 if(propertyChangeChecks(this, _NettMonthly, value, nameof(NettMonthly)))
                { 
                    _NettMonthly = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Filled from Settings.CRM.OverrideProductVAT in SetDefaultValues.
        /// </summary>
        [DataMember]
        public bool OverrideProductVATCode
        {
            get { return _OverrideProductVATCode; }
            set 
            { 
                if(propertyChangeChecks(this, _OverrideProductVATCode, value, nameof(OverrideProductVATCode)))
                {
                    _OverrideProductVATCode = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The only VAT code that goes out in the exports here, as its integer written as text in
        /// DefaultTaxCode. The five codes below are set from tax settings in SetDefaultValues.
        /// </summary>
        [DataMember]
        public int GeneralVATCode
        {
            get { return _GeneralVATCode; }
            set 
            { 
                if(propertyChangeChecks(this, _GeneralVATCode, value, nameof(GeneralVATCode)))
                {
                    _GeneralVATCode = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int MaterialsVATCode
        {
            get { return _MaterialsVATCode; }
            set 
            { 
                if(propertyChangeChecks(this, _MaterialsVATCode, value, nameof(MaterialsVATCode)))
                {
                    _MaterialsVATCode = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int LabourVATCode
        {
            get { return _LabourVATCode; }
            set 
            { 
                if(propertyChangeChecks(this, _LabourVATCode, value, nameof(LabourVATCode)))
                {
                    _LabourVATCode = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int MiscVATCode
        {
            get { return _MiscVATCode; }
            set 
            { 
                if(propertyChangeChecks(this, _MiscVATCode, value, nameof(MiscVATCode)))
                {
                    _MiscVATCode = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int CarriageVATCode
        {
            get { return _CarriageVATCode; }
            set 
            { 
                if(propertyChangeChecks(this, _CarriageVATCode, value, nameof(CarriageVATCode)))
                {
                    _CarriageVATCode = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [DataMember]
        public int CalloutVATCode
        {
            get { return _CalloutVATCode; }
            set 
            { 
                if(propertyChangeChecks(this, _CalloutVATCode, value, nameof(CalloutVATCode)))
                {
                    _CalloutVATCode = value; 
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region Accounts

        /// <summary>
        /// This uses custom rates against the rate links, before falling back to the globally set rates
        /// </summary>
        public List<TRate> Rates
        {
            get
            {
                // A new list on every read, though it is built from the cached RateLinks list.
                List<TRate> temp = new List<TRate>();

                foreach (TRateLink rl in RateLinks)
                {
                    // One entry per rate link, in RateLinks order. An entry may be null, which is
                    // why the typed rate lists below filter nulls out.
                    if (rl.IsCustomRate)
                        temp.Add(rl.CustomChargeOutRate);
                    else
                        temp.Add(rl.ChargeOutRate);
                }

                return temp;
            }
        }

        public IPurchaseRecord AsAccountingPurchaseRecord(IAccountsProvider ap)
        {
            // The provider makes the record, so its concrete type is the one that provider
            // expects.
            IPurchaseRecord rtn = ap.CreatePurchaseRecord();

            rtn.AccountReference = SupplierAccountCode;
            rtn.Name = DisplayName;

            // Currency is filled only for SageAccountsProvider, from the currency's SageID. Any
            // other provider keeps whatever currency its new record already had.
            if (ap is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
            {
                rtn.Currency = Currency.SageID.ToString();
            }

            // With no invoice address, the record carries only the account reference, the name and
            // possibly the currency; contact, VAT number, terms, codes and department are all left
            // unset.
            if (InvoiceAddress != null)
            {
                // Sage 50 lines follow the configured mapping, so any Garrora field can land on
                // any Sage line. Other providers always get Line1, Line2, Line3, Town, Postcode in
                // that fixed order, and County is dropped.
                if (ap is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
                {
                    rtn.Address.Line1 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1);
                    rtn.Address.Line2 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2);
                    rtn.Address.Line3 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3);
                    rtn.Address.Line4 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4);
                    rtn.Address.Line5 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5);                    
                }
                else
                {
                    rtn.Address.Line1 = InvoiceAddress.Line1;
                    rtn.Address.Line2 = InvoiceAddress.Line2;
                    rtn.Address.Line3 = InvoiceAddress.Line3;
                    rtn.Address.Line4 = InvoiceAddress.Town;
                    rtn.Address.Line5 = InvoiceAddress.Postcode;
                }
                rtn.CountryCode = InvoiceAddress.CountryCode;

                if (InvoiceContact != null)
                {
                    rtn.ContactName = InvoiceContact.DisplayName;
                }

                // Telephone, fax and email each fall back on their own. Example: a contact with a
                // telephone but an empty email gives the contact's telephone and the address's
                // email.
                if (InvoiceContact != null && !string.IsNullOrEmpty(InvoiceContact.Telephone))
                    rtn.Telephone = InvoiceContact.Telephone;
                else
                    rtn.Telephone = InvoiceAddress.Telephone;

                if (InvoiceContact != null && !string.IsNullOrEmpty(InvoiceContact.Fax))
                    rtn.Fax = InvoiceContact.Fax;
                else
                    rtn.Fax = InvoiceAddress.Fax;

                if (InvoiceContact != null && !string.IsNullOrEmpty(InvoiceContact.EmailAddress))
                    rtn.Email = InvoiceContact.EmailAddress;
                else
                    rtn.Email = InvoiceAddress.EmailAddress;

                rtn.VatRegistrationNumber = VATNumber;

                // Example: Terms 30 with NettMonthly true gives "30 days (Nett Monthly)"; with
                // NettMonthly false it gives "30 days".
                if (NettMonthly)
                    rtn.Terms = Terms.ToString() + " days (Nett Monthly)";
                else
                    rtn.Terms = Terms.ToString() + " days";

                // The purchase side uses the supplier nominal code, while the sales export uses
                // the customer one.
                rtn.DefaultNominalCode = SupplierNominalCode;
                rtn.DefaultTaxCode = GeneralVATCode.ToString();

                // Sent as AccountsDepartment's ToString text.
                rtn.Department = AccountsDepartment.ToString();
            }

            return rtn;
        }

        /// <summary>
        /// Maps one configured Garrora address field to its value on InvoiceAddress. Callers only
        /// use it after checking that InvoiceAddress is not null. An unmapped setting gives an
        /// empty string, so that Sage line is left blank.
        /// </summary>
        private string populateSage50AddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
        {
            // Each enum case reads one field of InvoiceAddress. County can reach a line only
            // through this mapping, because the fixed layout for other providers leaves it out.
            switch (garroraAddressField)
            {
                case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
                    return InvoiceAddress.Line1;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
                    return InvoiceAddress.Line2;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
                    return InvoiceAddress.Line3;
                case Settings.Accounts.SageL50.eGarroraAddressField.County:
                    return InvoiceAddress.County;
                case Settings.Accounts.SageL50.eGarroraAddressField.Town:
                    return InvoiceAddress.Town;
                case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
                    return InvoiceAddress.Postcode;
                default:
                    return "";
            }
        }

        public ISalesRecord AsAccountingSalesRecord(IAccountsProvider ap)
        {
            // Built in the same order as the purchase record, but from the customer account code
            // and the customer nominal code.
            ISalesRecord rtn = ap.CreateSalesRecord();


            rtn.AccountReference = CustomerAccountCode;
            rtn.Name = DisplayName;

            // As on the purchase side, only SageAccountsProvider gets a currency value.
            if (ap is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
            {
                rtn.Currency = Currency.SageID.ToString();
            }


            // Without an invoice address, every field below is left as the provider set it when it
            // made the record.
            if (InvoiceAddress != null)
            {
                if (ap is Garrora.Accounting.Providers.Sage50.SageAccountsProvider)
                {
                    rtn.Address.Line1 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1);
                    rtn.Address.Line2 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2);
                    rtn.Address.Line3 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3);
                    rtn.Address.Line4 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4);
                    rtn.Address.Line5 = populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5);                    
                }
                else
                {
                    rtn.Address.Line1 = InvoiceAddress.Line1;
                    rtn.Address.Line2 = InvoiceAddress.Line2;
                    rtn.Address.Line3 = InvoiceAddress.Line3;
                    rtn.Address.Line4 = InvoiceAddress.Town;
                    rtn.Address.Line5 = InvoiceAddress.Postcode;
                }
                rtn.CountryCode = InvoiceAddress.CountryCode;

                if (InvoiceContact != null) 
                { 
                    rtn.ContactName = InvoiceContact.DisplayName;

                    // Split name parts are filled only when the provider made a
                    // Sage200SalesRecord. Other record types get only the single ContactName
                    // above.
                    if (rtn is Garrora.Accounting.Providers.Sage200.Sage200SalesRecord)
                    {
                        ((Garrora.Accounting.Providers.Sage200.Sage200SalesRecord)rtn).ContactFirstName = InvoiceContact.FirstName;
                        ((Garrora.Accounting.Providers.Sage200.Sage200SalesRecord)rtn).ContactSurname = InvoiceContact.Surname;
                        ((Garrora.Accounting.Providers.Sage200.Sage200SalesRecord)rtn).ContactMiddleName = InvoiceContact.MiddleName;
                        ((Garrora.Accounting.Providers.Sage200.Sage200SalesRecord)rtn).ContactSalutation = InvoiceContact.Salutation;
                    }
                }

                // Each contact detail is taken from the invoice contact when it has a non-empty
                // value there, and otherwise from the invoice address.
                if (InvoiceContact != null && !string.IsNullOrEmpty(InvoiceContact.Telephone))
                    rtn.Telephone = InvoiceContact.Telephone;
                else
                    rtn.Telephone = InvoiceAddress.Telephone;

                if (InvoiceContact != null && !string.IsNullOrEmpty(InvoiceContact.Fax))
                    rtn.Fax = InvoiceContact.Fax;
                else
                    rtn.Fax = InvoiceAddress.Fax;

                if (InvoiceContact != null && !string.IsNullOrEmpty(InvoiceContact.EmailAddress))
                    rtn.Email = InvoiceContact.EmailAddress;
                else
                    rtn.Email = InvoiceAddress.EmailAddress;

                rtn.VatRegistrationNumber = VATNumber;

                // Same terms text as on the purchase side, for example "14 days" when NettMonthly
                // is false and Terms is 14.
                if (NettMonthly)
                    rtn.Terms = Terms.ToString() + " days (Nett Monthly)"; 
                else
                    rtn.Terms = Terms.ToString() + " days";

                // The customer nominal code, set from Settings.CRM.DefaultSalesNominalCode when
                // defaults are applied.
                rtn.DefaultNominalCode = CustomerNominalCode;
                rtn.DefaultTaxCode = GeneralVATCode.ToString();

                rtn.Department = AccountsDepartment.ToString();
            }

            return rtn;
        }

        #endregion

        #region Ratelink Management
        public void AddRateLink(TRateLink rl)
        {
        }

        public void AddRate(TRate r)
        {
        }

        /// <summary>
        /// Each read rebuilds Rates from RateLinks, then keeps the non-null entries of one
        /// RateType. Example: three links that give a work rate, a travel rate and a null yield one
        /// entry here.
        /// </summary>
        public List<TRate> WorkRates { get { return Rates.FindAll(delegate(TRate o) { return o != null && o.RateType == TRate.eRateType.WorkRate; }); } }
        public List<TRate> TravelRates { get { return Rates.FindAll(delegate(TRate o) { return o != null && o.RateType == TRate.eRateType.TravelRate; }); } }
        public List<TRate> MileageRates { get { return Rates.FindAll(delegate(TRate o) { return o != null && o.RateType == TRate.eRateType.MileageRate; }); } }
        /// <summary>
        /// Callout charges come through the same filter, keyed on CalloutCharge.
        /// </summary>
        public List<TRate> CalloutCharges { get { return Rates.FindAll(delegate(TRate o) { return o != null && o.RateType == TRate.eRateType.CalloutCharge; }); } }

        #endregion
        /// <summary>
        /// Copies CRM and tax settings into the company, then hands it to the default rates and
        /// sets up three contact display slots. The setDefaultsCalled guard makes only the first
        /// successful run per instance take effect.
        /// </summary>
        public void SetDefaultValues()
        {
            if (setDefaultsCalled) return;
            // Each assignment below goes through the property setters, so each one is subject to
            // propertyChangeChecks and fires a change notification.
            this.Customer = Settings.CRM.CompanyCustomer;
            this.Supplier = Settings.CRM.CompanySupplier;
            this.Other = Settings.CRM.CompanyOther;
            this.NettMonthly = Settings.CRM.CompanyNettMonthly;
            this.CashOnly = Settings.CRM.CompanyCashOnly;
            this.Terms = Settings.CRM.CompanyPaymentTerms;
            // The credit limit setting is cast to decimal to match CreditLimit.
            this.CreditLimit = (decimal)Settings.CRM.CompanyCreditLimit;
            this.CustomerNominalCode = Settings.CRM.DefaultSalesNominalCode;
            this.SupplierNominalCode = Settings.CRM.DefaultPurchaseNominalCode;
            this.Sage200SalesCostCentre = Settings.CRM.DefaultSage200SalesCC;
            this.Sage200SalesDept = Settings.CRM.DefaultSage200SalesDept;
            this.Sage200PurchaseCostCentre = Settings.CRM.DefaultSage200PurchaseCC;
            this.Sage200PurchaseDept = Settings.CRM.DefaultSage200PurchaseDept;
            this.Commissioned = Settings.CRM.CompanyCommissioned;
            this.GeneralVATCode = Settings.Tax.GeneralTaxCode;
            this.CalloutVATCode = Settings.Tax.CalloutTaxCode;
            this.CarriageVATCode = Settings.Tax.CarriageTaxCode;
            this.LabourVATCode = Settings.Tax.LabourTaxCode;
            this.MaterialsVATCode = Settings.Tax.MaterialsTaxCode;
            this.MiscVATCode = Settings.Tax.MiscTaxCode;
            this.MarkupDiscount = Settings.CRM.DefaultMarkup;
            this.OverrideProductVATCode = Settings.CRM.OverrideProductVAT;

            // Runs after the field defaults are in place, so ApplyDefaults sees this company
            // already filled from settings.
            DefaultRateContainer rates = new DefaultRateContainer();
            rates.ApplyDefaults(this);

            // Contact item type IDs are looked up by the eContactMethod name under the
            // CONTACTITEMTYPE key.
            int intTelephone = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Telephone.ToString());
            TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Mobile.ToString());
            TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Fax.ToString());
            int intURL = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.URL.ToString());
            int intEmail = TGlobalSetting.GetID("CONTACTITEMTYPE", eContactMethod.Email.ToString());

            // Three display slots in a fixed order: telephone, email, then URL, each with 0 as its
            // first argument.
            ContactItemDisplayInfoItem1 = new TContactItemDisplay(0, intTelephone); //telephone
            ContactItemDisplayInfoItem2 = new TContactItemDisplay(0, intEmail); //email
            ContactItemDisplayInfoItem3 = new TContactItemDisplay(0, intURL); //url
            // The serialized display string is built from the same three slots in the same order
            // and written straight to the backing field.
            _ContactItemDisplaySerialization = ContactItem.CalculateContactItemDisplaySerialization(new List<TContactItemDisplay>() { ContactItemDisplayInfoItem1, ContactItemDisplayInfoItem2, ContactItemDisplayInfoItem3 });
            // Set last, so if any step above throws, the next call runs all defaults again instead
            // of skipping them.
            setDefaultsCalled = true;
        }

        /// <summary>
        /// Runs the base Add first and only then applies defaults. Any of these fields set by
        /// base.Add are overwritten, but only on the first call, because of the guard in
        /// SetDefaultValues.
        /// </summary>
        public override void Add()
        {
            base.Add();
            this.SetDefaultValues();
        }

        /// <summary>
        /// Same order as the overload above: the base Add with the draft flag, then the once-only
        /// defaults.
        /// </summary>
        public override void Add(bool CreateDraft)
        {
            base.Add(CreateDraft);
            this.SetDefaultValues();
        }
    }
}
