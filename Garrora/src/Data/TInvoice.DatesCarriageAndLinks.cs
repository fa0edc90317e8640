/*
 * Handles an invoice's dates, payment state, references, payment terms, carriage and its tax, its
 * company and address links, and the jobs, sales orders, quotes and purchase orders linked to it.
 * Nearly every setter follows one pattern: propertyChangeChecks must return true, then the backing
 * field is written, then afterPropertyChanged reports the change. Changing InvoiceDate, Terms or
 * NettMonthly recomputes the due date through RecalcDueByDate. Changing Carriage or its tax or DRC
 * rate calls RecalcCarriageTax. Linked lists and the carriage tax code load on first read and stay
 * behind *_CACHED flags until a Clear... method or an ID setter resets the flag.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Linq;
using System.ComponentModel;
using Garrora.Attributes;
using Garrora.SpellChecker;
using Garrora.Accounting;
using Garrora.Accounting.Interfaces;
using Garrora.Interfaces;
using System.Reflection;
using Core.Exceptions;

namespace Garrora.Data
{
    public partial class TInvoice : TBase, IAccountingInvoiceObject, IHasItemsWithStockAllocation, IIsLinkable, IHasItems, IHasMaterialItems, IHasCurrency, IHasNotes, IHasCredits,
        IHasCompany, IHasJobSheets, IPrintable, IHasContact,
        IHasUserDeliveryAddress, IHasProjects, IObjectLinkDescription, IHasClassifications, IHasSalesOrders, IHasQuotes, INetworkNotifyOnDelete, IHasPurchaseOrders,
        IIsGenericSearchable, ISalesInvoiceOrCredit, IHasGroupedItems, IHasUserInvoiceAddress, IHasContracts, IHasCalls, IRemoteCustomerIsolation, IRemoteSiteIsolation,
        IHasDocuments, IHasItemNumber, ISupportsPropertyChangeNotificationsV2,
        ISupportsOldPCN, IHasTemplates
    {
        [ObjectTree("Invoice Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Invoice Date", "InvoiceDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Date")]
        [GarroraDemoDate]
        public DateTime InvoiceDate
        {
            get
            {
                return _InvoiceDate;
            }
            set
            {
                // Nothing below runs unless propertyChangeChecks returns true, so a rejected value
                // leaves both the invoice date and the due date untouched.
                if (propertyChangeChecks(this, _InvoiceDate, value, "InvoiceDate"))
                {
                    _InvoiceDate = value;

                    // This must follow the field write because RecalcDueByDate reads InvoiceDate.
                    // It writes _DueByDate directly, so no separate DueByDate check or
                    // notification happens and only the InvoiceDate change is reported.
                    RecalcDueByDate();

                    // MethodBase.GetCurrentMethod().Name inside a setter is the accessor's name
                    // (set_InvoiceDate), not the plain name passed to propertyChangeChecks. Every
                    // setter in this section passes that accessor form to afterPropertyChanged.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        [ObjectTree("Due By", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Due By", "DueByDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Due By")]
        public DateTime DueByDate
        {
            get
            {
                return _DueByDate;
            }
            set
            {
                // A value set here is a manual override. It lasts only until InvoiceDate, Terms or
                // NettMonthly next change, when RecalcDueByDate replaces it.
                if (propertyChangeChecks(this, _DueByDate, value, "DueByDate"))
                {
                    _DueByDate = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TimeSpan? DueIn
        {
            get
            {
                // The result is null whenever PostedAccounts or Paid is true, so nothing counts
                // down on those invoices.
                if (!PostedAccounts && !Paid)
                {
                    // This gives whole days left until the due date: positive before it, negative
                    // after it, and recomputed from the clock on every read. TimeSpan.Days
                    // truncates toward zero. With now at 10 Mar 14:00 and the due date 12 Mar
                    // 00:00, the difference is -1 day 10 h, Days is -1 and the result is 1 day. At
                    // 13 Mar 09:00, Days is 1 and the result is -1 day. Any moment within 24 hours
                    // either side of the due time gives 0.
                    TimeSpan ts = DateTime.Now.Subtract(_DueByDate);

                    return new TimeSpan(-ts.Days, 0, 0, 0);
                }

                return null;
            }
        }

        [GarroraReportOptions(true, false, "Due In")]
        [ObjectTree("Due In", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string DueInFormmated
        {
            get
            {
                // DueIn is evaluated afresh on each access, reading the clock each time. A value
                // of 1 gives "1 day", 0 gives "Today", -3 gives "3 days ago" and 5 gives "5 days".
                // A null DueIn gives an empty string.
                if (DueIn != null)
                {
                    if (DueIn.Value.Days == 1)
                    {
                        return string.Format("{0} day", DueIn.Value.Days);
                    }
                    else if (DueIn.Value.Days == 0)
                    {
                        return "Today";
                    }
                    else if (DueIn.Value.Days < 0)
                    {
                        return string.Format("{0} days ago", -DueIn.Value.Days);
                    }
                    else
                    {
                        return string.Format("{0} days", DueIn.Value.Days);
                    }
                }
                else
                {
                    return "";
                }
            }
        }

        [ObjectTree("Paid", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Paid", "Paid", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [GarroraReportOptions(true, true)]
        [UserVisible("Paid", typeof(Boolean), true, null)]
        public bool Paid
        {
            get
            {
                return _Paid;
            }
            set
            {
                // This setter uses the overload that takes the property name first plus an extra
                // flag, unlike the other setters in this section.
                if (propertyChangeChecks(this, "Paid", _Paid, value, true))
                {
                    _Paid = value;

                    // Marking the invoice paid stamps the paid date with today's date at midnight;
                    // unmarking it clears the date. The field is written directly, so only Paid is
                    // reported as changed. Any PaidDate entered earlier is overwritten whenever
                    // true passes the checks.
                    if (value)
                    {
                        _PaidDate = DateTime.Today;
                    }
                    else
                    {
                        _PaidDate = null;
                    }

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Turns a '|'-separated setting into distinct integer IDs, kept in order of first
        /// appearance: "3||7|x|3" yields [3, 7]. Empty pieces are dropped, pieces that are not
        /// integers are skipped and repeats are ignored. dataToSplit must not be null, because
        /// Split is called on it directly.
        /// </summary>
        private List<int> IDsFromString(string dataToSplit)
        {
            List<int> toReturn = new List<int>();
            foreach (string str in dataToSplit.Split(new char[] { '|' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int i;
                if (Int32.TryParse(str, out i) && !toReturn.Contains(i))
                {
                    toReturn.Add(i);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Applies only in the Garrora company context and never to templates. When this invoice's
        /// category is one of the configured invoice categories, every linked quote in a configured
        /// quote category has its status classification set to the configured paid value.
        /// </summary>
        public void OnCustomProcessQuotes()
        {
            TContext.TContextInfo context = TContext.Current;
            if (context.IsCompanyGarrora() && !this.IsTemplate)
            {
                // Both ID lists are re-read from settings on every call. An empty or unparsable
                // setting yields an empty list, and then no quote can be updated.
                List<int> relevantInvoiceCategories = IDsFromString(Settings.GarroraServiceDesk.ProcessInvoiceCategoryIDs);
                List<int> relevantQuoteCategories = IDsFromString(Settings.GarroraServiceDesk.ProcessQuoteCategoryIDs);

                // The invoice's own category must be in the invoice list before any quote is
                // looked at.
                if (relevantInvoiceCategories.Contains(InvoiceCategoryClassificationID))
                {
                    // Quotes is the cached linked-quote list. Quotes linked after it was first
                    // loaded are not seen until ClearQuotesCachedFlag is called.
                    foreach (TQuote quote in Quotes)
                    {
                        if (relevantQuoteCategories.Contains(quote.QuoteCategoryClassificationID))
                        {
                            // Find returns the first classification link, defaults included, whose
                            // parent is the configured status parent. It returns null when the
                            // quote has no such link, and that quote is then left alone.
                            TClassificationLink statusLinkToUpdate = quote.ClassificationContainer.ClassificationsIncludingDefaults.Find(delegate(TClassificationLink o) { return (o.ParentClassification.ID == Settings.GarroraServiceDesk.QuoteTemplateStatusParentClassificationID); });
                            if (statusLinkToUpdate != null)
                            {
                                statusLinkToUpdate.ClassificationID = Settings.GarroraServiceDesk.QuoteTemplateStatusPaidID;
                                // Each link is written by its own Update call as the loop goes.
                                // Quotes handled before a later exception keep their new status.
                                statusLinkToUpdate.Update();
                            }
                        }
                    }
                }
            }
        }

        [ObjectTree("Paid Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Paid Date", "PaidDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Paid Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraDemoDate]
        public DateTime? PaidDate
        {
            get
            {
                return _PaidDate;
            }
            set
            {
                // Setting the paid date directly does not change Paid; only the Paid setter keeps
                // the two in step.
                if (propertyChangeChecks(this, _PaidDate, value, "PaidDate"))
                {
                    _PaidDate = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Our Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Our Ref", "InvoiceReference")]
        [DatabaseFieldName("InvoiceReference")]
        [GarroraReportOptions(true, true, "Our Ref")]
        [Spellcheck(SpellcheckAttribute.eTextFieldType.Plain, false)]
        public string InvoiceReference
        {
            get
            {
                // A null reference reads as an empty string, but the setter stores null as given.
                // The change check therefore compares against the raw field.
                if (_InvoiceReference == null)
                    return "";
                else
                    return _InvoiceReference;
            }
            set
            {
                if (propertyChangeChecks(this, _InvoiceReference, value, "InvoiceReference"))
                {
                    _InvoiceReference = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Cust Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Cust Ref", "OrderReference")]
        [DatabaseFieldName("OrderReference")]
        [GarroraReportOptions(true, true, "Cust Ref")]
        [Spellcheck(SpellcheckAttribute.eTextFieldType.Plain, false)]
        public string OrderReference
        {
            get
            {
                // Same null-to-empty reading as InvoiceReference.
                if (_OrderReference == null)
                    return "";
                else
                    return _OrderReference;
            }
            set
            {
                if (propertyChangeChecks(this, _OrderReference, value, "OrderReference"))
                {
                    _OrderReference = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public DateTime ExchangeRateDate
        {
            get
            {
                return _ExchangeRateDate;
            }
            set
            {
                // The date is stored and reported only. Nothing in this section recalculates
                // anything when it changes.
                if (propertyChangeChecks(this, _ExchangeRateDate, value, "ExchangeRateDate"))
                {
                    _ExchangeRateDate = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public bool RoundItemTax
        {
            get
            {
                return _RoundItemTax;
            }
            set
            {
                // Stored and reported only. The carriage tax is not recalculated when this flag
                // changes.
                if (propertyChangeChecks(this, _RoundItemTax, value, "RoundItemTax"))
                {
                    _RoundItemTax = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Prefix is the text put in front of the number in FullInvoiceNumber.
        /// </summary>
        [ObjectTree("Prefix", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Prefix", "Prefix")]
        [DatabaseFieldName("Prefix")]
        [GarroraReportOptions(true, false)]
        public string Prefix
        {
            get
            {
                return _Prefix;
            }
            set
            {
                if (propertyChangeChecks(this, _Prefix, value, "Prefix"))
                {
                    _Prefix = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNProperty(typeof(bool), "Commissioned", "Commissioned")]
        [GarroraReportOptions(true, true)]
        [ObjectTree("Commissioned", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public bool Commissioned
        {
            get
            {
                return _Commissioned;
            }
            set
            {
                if (propertyChangeChecks(this, _Commissioned, value, "Commissioned"))
                {
                    _Commissioned = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraDemoDate]
        [ObjectTree("Despatch Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(string), "Despatch Date", "DespatchDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? DespatchDate
        {
            get
            {
                return _DespatchDate;
            }
            set
            {
                if (propertyChangeChecks(this, _DespatchDate, value, "DespatchDate"))
                {
                    _DespatchDate = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Computes _DueByDate from InvoiceDate, Terms and NettMonthly. It writes the field without
        /// going through the DueByDate setter, so no change check or notification runs for the due
        /// date itself.
        /// </summary>
        private void RecalcDueByDate()
        {
            // If a result falls outside the DateTime range, ArgumentOutOfRangeException is thrown.
            // An example is negative Terms on an unset (minimum) InvoiceDate. The exception is
            // swallowed and _DueByDate keeps its previous value.
            try
            {
                // With nett monthly and terms of 30, 60 or 90, the due date is the last day of the
                // month that is one, two or three months after the invoice month.
                if (NettMonthly)
                {
                    if ((Terms == 30) || (Terms == 60) || (Terms == 90))
                    {
                        int addMonths = 1;
                        if (Terms == 60)
                        {
                            addMonths = 2;
                        }
                        else if (Terms == 90)
                        {
                            addMonths = 3;
                        }

                        // Going 1+addMonths months ahead, back to the 1st, then one day back lands
                        // on the last day of the target month. Invoice 15 Jan with Terms 30 gives
                        // 15 Mar, then 1 Mar, then 28 Feb (29 in a leap year). Terms 60 gives 31
                        // Mar.
                        DateTime ddate = InvoiceDate.AddMonths(1 + addMonths);
                        _DueByDate = (new DateTime(ddate.Year, ddate.Month, 1)).AddDays(-1);
                    }
                    else
                    {
                        // Other nett monthly terms add one month and then Terms days: 15 Jan with
                        // Terms 14 gives 15 Feb plus 14 days, which is 1 Mar.
                        _DueByDate = InvoiceDate.AddMonths(1).AddDays(Terms);
                    }
                }
                else
                {
                    // Plain terms are the invoice date plus Terms days: 15 Jan with Terms 30 gives
                    // 14 Feb. Negative Terms move the date backwards.
                    _DueByDate = InvoiceDate.AddDays(Terms);
                }
            }
            catch (ArgumentOutOfRangeException) { } 
        }

        /// <summary>
        /// A nullable view of Terms; here it always has a value.
        /// </summary>
        public int? TermsForInvoiceCreditList { get { return this.Terms; } }

        [ObjectTree("Terms", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(int), "Terms", "Terms")]
        public int Terms
        {
            get
            {
                return _Terms;
            }
            set
            {
                if (propertyChangeChecks(this, _Terms, value, "Terms"))
                {
                    _Terms = value;

                    // This runs after the field write because RecalcDueByDate reads the new Terms
                    // through the property.
                    RecalcDueByDate();

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Nett Monthly", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Nett Monthly", "NettMonthly")]
        public bool NettMonthly
        {
            get
            {
                return _NettMonthly;
            }
            set
            {
                if (propertyChangeChecks(this, _NettMonthly, value, "NettMonthly"))
                {
                    _NettMonthly = value;

                    // This runs after the field write so the recalculation picks the nett monthly
                    // or plain branch by the new flag.
                    RecalcDueByDate();

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Alias of FullInvoiceNumber.
        /// </summary>
        public string FullNumber { get { return FullInvoiceNumber; } }
        [ObjectTree("Invoice No (full)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Invoice No (full)")]
        public string FullInvoiceNumber { get { return _Prefix + _InvoiceNumber.ToString(); } }

        /// <summary>
        /// Copies the company's MarkupDiscount onto every item, deleted ones included. With no
        /// company nothing changes. When Settings.CRM.OnlyOverrideNonZeroMarkup is on, a zero
        /// company markup leaves the existing item markups as they are.
        /// </summary>
        private void UpdateExistingMarkups() 
        {
            foreach (TInvoiceItem invoiceItem in this.Items_IncludingDeleted)
            {
                if (this.Company != null)
                {
                    if (!Settings.CRM.OnlyOverrideNonZeroMarkup || this.Company.MarkupDiscount != Decimal.Zero)
                        invoiceItem.Markup = this.Company.MarkupDiscount;
                }
            }
        }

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

                    // The cached company is dropped before anything reads it. That way
                    // UpdateExistingMarkups and later readers load the company for the new ID, not
                    // the old one.
                    _Company = null;
                    Company_CACHED = false;
                    
                    // Existing item markups are overwritten on a company change only when this CRM
                    // setting is on.
                    if (Settings.CRM.OverrideExistingMarkups)
                        UpdateExistingMarkups();

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Invoice Address", "InvoiceAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int InvoiceAddressGrouping
        {
            get
            {
                // 0 stands for no invoice address.
                return (InvoiceAddress == null) ? 0 : InvoiceAddress.Grouping;
            }
        }

        public int InvoiceAddressID
        {
            get
            {
                return _InvoiceAddressID;
            }
            set
            {
                if (propertyChangeChecks(this, _InvoiceAddressID, value, "InvoiceAddressID"))
                {
                    _InvoiceAddressID = value;

                    // Clears the cached address object and resets v3InvoiceAddress to empty, so
                    // nothing derived from the old ID survives the change.
                    _InvoiceAddress = null;
                    InvoiceAddress_CACHED = false;
                    v3InvoiceAddress = "";

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Delivery Address", "DeliveryAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int DeliveryAddressGrouping
        {
            get
            {
                // 0 stands for no delivery address.
                return (DeliveryAddress == null) ? 0 : DeliveryAddress.Grouping;
            }
        }

        public int DeliveryAddressID
        {
            get
            {
                return _DeliveryAddressID;
            }
            set
            {
                if (propertyChangeChecks(this, _DeliveryAddressID, value, "DeliveryAddressID"))
                {
                    _DeliveryAddressID = value;

                    // As for the invoice address, this clears the cached object, its flag and
                    // v3DeliveryAddress so the next reads follow the new ID.
                    _DeliveryAddress = null;
                    DeliveryAddress_CACHED = false;
                    v3DeliveryAddress = "";

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Carriage (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Carriage (Native)", "CarriageNativeCurrency")]
        [GarroraReportOptions(true, false, "Carriage (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal CarriageNativeCurrency
        {
            get
            {
                // Converts Carriage from this invoice's currency and exchange rate into the
                // default currency on every read. Nothing is stored.
                return Utils.ConvertBetweenExchangeRates(Carriage, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        [GarroraReportOptions(true, false, "Carriage")]
        public decimal Carriage
        {
            get
            {
                return _Carriage;
            }
            set
            {
                if (propertyChangeChecks(this, _Carriage, value, "Carriage"))
                {
                    _Carriage = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                    // The Carriage change is reported before RecalcCarriageTax runs. Listeners see
                    // the new carriage while the tax fields still hold their old values.
                    RecalcCarriageTax();
                }
            }
        }

        public TTaxCode CarriageTaxCode
        {
            get
            {
                // Loaded once and kept until the CarriageTaxCodeID setter clears the flag. An ID
                // of 0 or less gives null, and so does a missing record. The flag is still set in
                // that case, so a failed lookup is not retried on the next read.
                if (!CarriageTaxCode_CACHED)
                {
                    _CarriageTaxCode = null;

                    try
                    {
                        if (CarriageTaxCodeID > 0)
                        {
                            _CarriageTaxCode = new TTaxCode(CarriageTaxCodeID, TBase.eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException) { }

                    CarriageTaxCode_CACHED = true;
                }
                return _CarriageTaxCode;
            }
        }

        public int CarriageTaxCodeID
        {
            get
            {
                return _CarriageTaxCodeID;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxCodeID, value, "CarriageTaxCodeID"))
                {
                    // The rate copy is guarded by a direct comparison. It runs only when the ID
                    // really differs, so re-setting the same ID keeps the rates already on the
                    // invoice.
                    bool codeChanged = (_CarriageTaxCodeID != value);

                    _CarriageTaxCodeID = value;

                    if (codeChanged)
                    {
                        TTaxCode taxCode = new TTaxCode(value, TBase.eReadOptions.Any_USE_WITH_CARE);

                        // The rates are copied through their public setters. Each of those raises
                        // its own notification and calls RecalcCarriageTax, all before this ID
                        // change is reported. A code without DRC sets the DRC rate to 0.
                        this.CarriageTaxRate = taxCode.TaxRate;
                        this.CarriageDRCRate = (taxCode.DRC) ? taxCode.DRCRate : 0;
                    }

                    // Marks the cached tax code stale so the next CarriageTaxCode read loads the
                    // new ID.
                    CarriageTaxCode_CACHED = false;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CarriageTaxRate
        {
            get
            {
                return _CarriageTaxRate;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxRate, value, "CarriageTaxRate"))
                {
                    _CarriageTaxRate = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                    // The tax is recalculated after the rate change is reported, in the same order
                    // as for Carriage.
                    RecalcCarriageTax();
                }
            }
        }

        public decimal CarriageDRCRate
        {
            get
            {
                return _CarriageDRCRate;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageDRCRate, value, "CarriageDRCRate"))
                {
                    _CarriageDRCRate = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);

                    // Same order here: the DRC rate change is reported first, then the carriage
                    // tax is recalculated.
                    RecalcCarriageTax();
                }
            }
        }

        /// <summary>
        /// This amount and the three amount properties after it only store and report their values.
        /// Unlike the rate setters, they trigger no recalculation.
        /// </summary>
        public decimal CarriageTaxAmount
        {
            get
            {
                return _CarriageTaxAmount;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxAmount, value, "CarriageTaxAmount"))
                {
                    _CarriageTaxAmount = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CarriageTaxAmountNotRounded
        {
            get
            {
                return _CarriageTaxAmountNotRounded;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxAmountNotRounded, value, "CarriageTaxAmountNotRounded"))
                {
                    _CarriageTaxAmountNotRounded = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CarriageDRCAmount
        {
            get
            {
                return _CarriageDRCAmount;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageDRCAmount, value, "CarriageDRCAmount"))
                {
                    _CarriageDRCAmount = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CarriageDRCAmountNotRounded
        {
            get
            {
                return _CarriageDRCAmountNotRounded;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageDRCAmountNotRounded, value, "CarriageDRCAmountNotRounded"))
                {
                    _CarriageDRCAmountNotRounded = value;

                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public TLinker.eLinkReason LinkToPOReason
        {
            get { return TLinker.eLinkReason.CreatePOFromInvoice; }
        }

        public void ClearPurchaseOrdersCachedFlag()
        {
            // Only the flag is reset, and the list is rebuilt from TLinker on the next
            // PurchaseOrders read. Call it after purchase-order links change, since the cache is
            // not refreshed otherwise.
            PurchaseOrders_CACHED = false;
        }

        public List<TPurchaseOrder> PurchaseOrders
        {
            get
            {
                if (!PurchaseOrders_CACHED)
                {
                    // Asks TLinker for purchase orders linked in either direction and for any
                    // reason. Only objects that really are TPurchaseOrder are kept.
                    List<TBase> objects = TLinker.GetListOfLinkedObjects(typeof(TPurchaseOrder), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);

                    _PurchaseOrders = new List<TPurchaseOrder>();
                    foreach (TBase obj in objects)
                    {
                        if (obj is TPurchaseOrder)
                            _PurchaseOrders.Add((TPurchaseOrder)obj);
                    }

                    PurchaseOrders_CACHED = true;
                }

                // The cached list instance itself is returned, so a caller that changes it changes
                // what later reads see.
                return _PurchaseOrders;
            }
        }

        public List<TEquipmentLink> AllJobEquipment 
        { 
            get
            {
                // Built fresh on each read from the cached Jobs list, joining each job's equipment
                // links in job order. This list itself is not cached.
                List<TEquipmentLink> returnList = new List<TEquipmentLink>();
                foreach (TJob job in Jobs)
                {
                    returnList.AddRange(job.EquipmentLinks);
                }

                return returnList;
            }
        }

        public void ClearJobsheetsFlag()
        {
            // Besides Jobs, this also refreshes everything here derived from it: AllJobEquipment,
            // the job location properties and JobNumbers.
            Jobs_CACHED = false;
        }

        public List<TJob> Jobs
        {
            get
            {
                if (!Jobs_CACHED)
                {
                    List<TBase> objects = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);

                    _Jobs = new List<TJob>();
                    foreach (TBase obj in objects)
                    {
                        // Each object is cast without a type check, so the list relies on TLinker
                        // returning only the requested type.
                        _Jobs.Add((TJob)obj);
                    }

                    Jobs_CACHED = true;
                }

                return _Jobs;
            }
        }

        public TAddress JobLocationAddress
        {
            get
            {
                // A location address is given only when exactly one job is linked. With no jobs or
                // several, null is returned.
                if (Jobs == null || Jobs.Count == 0)
                {
                    return null;
                }
                else if (Jobs.Count == 1)
                {
                    return Jobs[0].LocationAddress;
                }
                else
                {
                    return null;
                }
            }
        }

        [GarroraReportOptions(true, false, "Job Location Address")]
        public string JobLocationAddressText
        {
            get
            {
                // No jobs give "". One job gives its address on one line without its description,
                // or "" if it has none. Several jobs give a count such as "x3".
                if (Jobs == null || Jobs.Count == 0)
                {
                    return "";
                }
                else if (Jobs.Count == 1)
                {
                    if (JobLocationAddress != null)
                    {
                        return JobLocationAddress.ToString(eAddressFormat.SingleLine, false);
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "x" + Jobs.Count.ToString();
                }
            }
        }

        [GarroraReportOptions(true, false, "Job Location Address (including description)")]
        public string JobLocationAddressAndDesc
        {
            get
            {
                // Same rules as JobLocationAddressText, but the one-line address includes the
                // description.
                if (Jobs == null || Jobs.Count == 0)
                {
                    return "";
                }
                else if (Jobs.Count == 1)
                {
                    if (JobLocationAddress != null)
                    {
                        return JobLocationAddress.ToString(eAddressFormat.SingleLine, true);
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "x" + Jobs.Count.ToString();
                }
            }
        }

        [GarroraReportOptions(true, false, "Job Location Address Description")]
        public string JobLocationAddressDesc
        {
            get
            {
                // One job gives its location's description, or "" if it has no location. Otherwise
                // the result is "" or a count like "x3", as in JobLocationAddressText.
                if (Jobs == null || Jobs.Count == 0)
                {
                    return "";
                }
                else if (Jobs.Count == 1)
                {
                    if (Jobs[0].LocationAddress != null)
                    {
                        return Jobs[0].LocationAddress.Description;
                    }
                    else
                    {
                        return "";
                    }
                }
                else
                {
                    return "x" + Jobs.Count.ToString();
                }
            }
        }

        [ObjectTree("Job Number(s)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Job Number(s)")]
        public string JobNumbers
        {
            get
            {
                // Job numbers are joined with ", " in the order of the Jobs list. Jobs 101 and 102
                // give "101, 102"; no jobs give an empty string.
                string strReturn = string.Empty;

                for (int i = 0; i < Jobs.Count; i++)
                {
                    if (i < (Jobs.Count - 1))
                    {
                        strReturn += Jobs[i].JobNumber.ToString() + ", ";
                    }
                    else
                    {
                        strReturn += Jobs[i].JobNumber.ToString();
                    }
                }

                return strReturn;
            }
        }

        public void ClearSalesOrdersCachedFlag()
        {
            // Resets only the flag; the next SalesOrders read reloads from TLinker.
            SalesOrders_CACHED = false;
        }

        public List<TSalesOrder> SalesOrders
        {
            get
            {
                if (!SalesOrders_CACHED)
                {
                    // Sales orders linked in either direction. Each result is cast without a type
                    // check.
                    List<TBase> objects = TLinker.GetListOfLinkedObjects(typeof(TSalesOrder), TLinker.eLinkDirection.ANY, this);

                    _SalesOrders = new List<TSalesOrder>();

                    foreach (TBase obj in objects)
                    {
                        _SalesOrders.Add((TSalesOrder)obj);
                    }

                    SalesOrders_CACHED = true;
                }

                return _SalesOrders;
            }
        }

        public void ClearQuotesCachedFlag()
        {
            // Resets only the flag; the next Quotes read reloads from TLinker. That also refreshes
            // the quotes that OnCustomProcessQuotes works through.
            Quotes_CACHED = false;
        }

        public List<TQuote> Quotes
        {
            get
            {
                if (!Quotes_CACHED)
                {
                    // Quotes linked in either direction. Each result is cast without a type check.
                    List<TBase> objects = TLinker.GetListOfLinkedObjects(typeof(TQuote), TLinker.eLinkDirection.ANY, this);

                    _Quotes = new List<TQuote>();

                    foreach (TBase obj in objects)
                    {
                        _Quotes.Add((TQuote)obj);
                    }

                    Quotes_CACHED = true;
                }

                return _Quotes;
            }
        }

        public List<TQuote> QuotesIncludingDeleted
        {
            get
            {
                // Returns the same cached list instance as Quotes. No separate query for deleted
                // quotes is made here.
                return Quotes;
            }
        }

        public void ClearProjectsCachedFlag()
        {
            // As with the other Clear... methods in this section, only the flag is reset and the
            // cached list field is left as it is.
            Projects_CACHED = false;
        }
    }
}
