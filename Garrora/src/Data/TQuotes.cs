/*
 * Holds the editable and calculated properties of a quote record: the customer, the quote and
 * location addresses, the category and status classifications, carriage and callout charges with
 * their tax, the responsible user, the sales process, and the quote's number, title, dates and
 * prospect. Each settable property follows one pattern: propertyChangeChecks decides whether the
 * assignment goes ahead, then the backing field is written, dependent cache flags are cleared or
 * derived values recomputed, and afterPropertyChanged is called last. Related objects are loaded
 * lazily from their IDs on first read and kept until the matching _CACHED flag is cleared, usually
 * by the ID's setter. Setting a carriage or callout amount or tax rate runs RecalcCarriageTax or
 * RecalcCalloutTax, and setting a tax code ID sets the rate, which in turn recomputes the tax.
 * Setting the customer can also recalculate markups and copies the currency and the rate and cost
 * codes from the new company.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Drawing;
using System.Reflection;
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.Utilities;

namespace Garrora.Data
{
    public partial class TQuote : TBase, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable,
        IHasActionLists, Interfaces.IBase, Interfaces.IHasSalesProcess, Interfaces.IHasRates,
        Interfaces.IHasCostRates, Interfaces.IHasItems, Interfaces.IHasMaterialItems,
        Interfaces.IHasTimeItems, Interfaces.IHasMiscItems, Interfaces.IHasCurrency, Interfaces.IHasCompany,
        Interfaces.IHasUserLocationAddress, Interfaces.IHasSalesOrders, Interfaces.IHasJobSheets,
        Interfaces.IHasInvoices, Interfaces.IObjectLinkDescription, Interfaces.IHasProjects,
        Interfaces.IHasCalloutCharge, Interfaces.IHasDefaultDate, Interfaces.IHasPurchaseOrders,
        Interfaces.IHasGroupedItems, Interfaces.IIsGenericSearchable, Interfaces.IPrintable,
        Interfaces.IHasSalesEnquiries, Interfaces.IHasCalls,
        Interfaces.IRemoteCustomerIsolation,
        Interfaces.IRemoteSiteIsolation,
        Interfaces.IHasItemNumber, Interfaces.IHasEquipmentLinks, Interfaces.IHasEquipment,
        Interfaces.IHasHistory,
        Interfaces.ISupportsPropertyChangeNotificationsV2,
        IHasPCNCalculatedFields,
        IHasTemplates
    {

        #region Custom properties



        /// <summary>
        /// References Company.ID
        /// </summary>
        [PCNLookUpValue(typeof(TCompany), "DisplayName")]
        [PCNProperty(typeof(int), "Customer", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        public int CompanyID
        {
            get { return _CompanyID; }
            set
            {
                if (propertyChangeChecks(this, _CompanyID, value))
                {
                    // The new ID is stored and both the cached company and its flag are cleared
                    // before anything reads Company, so the reads further down load the newly
                    // chosen customer instead of returning the old one.
                    _CompanyID = value;
                    _Company = null;
                    Company_CACHED = false;
                    // UpdateAllMarkups is called only when the CRM override setting is on, and it
                    // runs before the new company's currency and rates are applied below.
                    if (Settings.CRM.OverrideExistingMarkups)
                    {
                        UpdateAllMarkups();
                    }

                    // If the new ID gives no company, the currency and the rate and cost codes
                    // keep their previous values; only the ID and, when enabled, the markups
                    // change.
                    if (Company != null)
                    {
                        // keep the currency the same

                        this.Currency = Company.Currency;

                        #region rate & cost codes

                        // Runs after the currency assignment, so the company's rate and cost codes
                        // are applied to a quote that already carries that company's currency.
                        TRate.ApplyCompanyRates(this, Company);

                        #endregion
                    }

                    // Inside a property setter, MethodBase.GetCurrentMethod().Name yields the
                    // accessor name, here "set_CompanyID", so that is the name
                    // afterPropertyChanged receives; every setter in this file passes its own name
                    // the same way.
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Quote Address", "QuoteAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        public int QuoteAddressGrouping
        {
            get
            {
                // Falls back to 0 when there is no address object, so grouping and the lookup
                // attribute always get an int and never a null.
                return QuoteAddress?.Grouping ?? 0;
            }

        }

        public int QuoteAddressID
        {
            get { return _QuoteAddressID; }
            set
            {
                if (propertyChangeChecks(this, _QuoteAddressID, value))
                {
                    _QuoteAddressID = value;
                    // Clearing the cached address object and its flag makes the next read of
                    // QuoteAddress load the new ID; v3Address is blanked in the same step so it
                    // keeps nothing from the previous address.
                    _QuoteAddress = null;
                    QuoteAddress_CACHED = false;
                    v3Address = "";
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }

            }
        }


        [PCNLookUpValue(ValueLookUpPropertyType = typeof(TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        [PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Location Address", "LocationAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        public int LocationAddressGrouping
        {
            get
            {
                // Same fallback as the quote address: 0 when the location address cannot be read.
                return LocationAddress?.Grouping ?? 0;
            }
        }
        public int LocationAddressID
        {
            get { return _LocationAddressID; }
            set
            {
                if (propertyChangeChecks(this, _LocationAddressID, value))
                {
                    _LocationAddressID = value;
                    // Mirrors QuoteAddressID: the cached location address and its flag are reset
                    // and v3LocationAddress is blanked, so the next read reflects the new ID.
                    _LocationAddress = null;
                    LocationAddress_CACHED = false;
                    v3LocationAddress = "";
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }


            }
        }

        /// <summary>
        /// Represents TQuotes._Active.
        /// </summary>
        [ObjectTree("Active", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Active", "Active", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]
        [UserVisible("Active", typeof(bool), false)]
        [GarroraReportOptions(true, false, "Active")]
        public bool Active
        {
            get { return this._Active; }
            set
            {
                // This setter passes its accessor name to propertyChangeChecks ahead of the old
                // and new values, a different overload from the one most setters here use.
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _Active, value))
                {
                    _Active = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.QuoteCategoryClassificationID.
        /// </summary>
        [PCNLookUpValue(typeof(TClassification), "Description")]
        [UserVisible("Quote Category", typeof(TClassification), true)]
        [PCNProperty(typeof(int), "Category", "QuoteCategoryClassificationID", DropDownSpec = "QUOTE_CATEGORY_DROPDOWN")]
        public int QuoteCategoryClassificationID
        {
            get { return this._QuoteCategoryClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _QuoteCategoryClassificationID, value, MethodBase.GetCurrentMethod().Name))
                {
                    // Only the flag is cleared; the category getter nulls the backing object
                    // itself on its next read, so the old classification is never returned after
                    // the ID changes.
                    _QuoteCategoryClassificationID = value;
                    QuoteCategoryClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.QuoteCategoryAsString.
        /// </summary>
        [ObjectTree("Category", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Category")]
        public string QuoteCategoryAsString
        {
            get
            {
                // Reads QuoteCategoryClassification, which loads and caches on first use; an empty
                // string instead of null is returned when there is no category, so reports and
                // object trees always get text.
                if (QuoteCategoryClassification != null)
                {
                    return QuoteCategoryClassification.Description;

                }

                return "";
            }

        }

        /// <summary>
        /// Represents TQuotes.QuoteCategoryClassification.
        /// </summary>
        public TClassification QuoteCategoryClassification
        {
            get
            {
                // Loaded once and cached until the flag is cleared. An ID of 0 or less, or a
                // record that cannot be found, caches null rather than retrying on every read. The
                // setter for the ID clears this flag.
                if (QuoteCategoryClassification_CACHED == false)
                {
                    // The backing field is nulled before the lookup, so when the ID is 0 or the
                    // record is missing the old classification cannot leak through.
                    _QuoteCategoryClassification = null;
                    try
                    {
                        if (_QuoteCategoryClassificationID > 0)
                        {
                            _QuoteCategoryClassification = new TClassification(_QuoteCategoryClassificationID, TBase.eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        _QuoteCategoryClassification = null;
                    }
                    QuoteCategoryClassification_CACHED = true;
                }

                return _QuoteCategoryClassification;
            }
        }


        /// <summary>
        /// Represents TQuotes.QuoteStatusClassificationID.
        /// </summary>
        [PCNLookUpValue(typeof(TClassification), "Description")]
        [UserVisible("Quote Status", typeof(TClassification), true)]
        [PCNProperty(typeof(int), "Status", "QuoteStatusClassificationID", DropDownSpec = "QUOTE_STATUS_DROPDOWN")]
        public int QuoteStatusClassificationID
        {
            get { return this._QuoteStatusClassificationID; }
            set
            {
                if (propertyChangeChecks(this, _QuoteStatusClassificationID, value, MethodBase.GetCurrentMethod().Name))
                {
                    _QuoteStatusClassificationID = value;
                    // As with the category, clearing the flag is enough: the status getter resets
                    // the backing object before it loads the new ID.
                    QuoteStatusClassification_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.QuoteStatusClassification.
        /// </summary>
        public TClassification QuoteStatusClassification
        {
            get
            {
                // Same caching as the category. The ID setter clears the flag, so the new status
                // is read on next use.
                if (QuoteStatusClassification_CACHED == false)
                {
                    // Nulled first for the same reason as the category: a failed or skipped load
                    // must leave null, not the previous status.
                    _QuoteStatusClassification = null;
                    try
                    {
                        if (QuoteStatusClassificationID > 0)
                        {
                            _QuoteStatusClassification = new TClassification(QuoteStatusClassificationID, TBase.eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        _QuoteStatusClassification = null;
                    }
                    QuoteStatusClassification_CACHED = true;
                }

                return _QuoteStatusClassification;
            }
        }

        /// <summary>
        /// Represents TQuotes.QuoteStatusAsString.
        /// </summary>
        [ObjectTree("Status", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Status")]
        public string QuoteStatusAsString
        {
            get
            {
                // Empty string when there is no status or it cannot be loaded, matching
                // QuoteCategoryAsString.
                if (QuoteStatusClassification != null)
                {
                    return QuoteStatusClassification.Description;
                }

                return "";
            }
        }

        /// <summary>
        /// Represents TQuotes.CategoryColour.
        /// </summary>
        public Color? CategoryColour
        {
            get
            {
                // Null when no category classification can be loaded; otherwise that
                // classification's DisplayColour, which is itself nullable.
                if (QuoteCategoryClassification != null)
                {
                    return QuoteCategoryClassification.DisplayColour;
                }

                return null;
            }

        }

        /// <summary>
        /// Represents TQuotes.StatusColour.
        /// </summary>
        public Color? StatusColour
        {
            get
            {
                // Null when no status classification can be loaded, mirroring CategoryColour.
                if (QuoteStatusClassification != null)
                {
                    return QuoteStatusClassification.DisplayColour;
                }

                return null;
            }
        }


        /// <summary>
        /// Represents TQuotes._Commissioned.
        /// </summary>
        [ObjectTree("Commissioned", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(bool), "Commissioned", "Commissioned", DropDownSpec = "BOOLEAN_YESNO_DROPDOWN")]

        public bool Commissioned
        {
            get { return this._Commissioned; }
            set
            {
                if (propertyChangeChecks(this, _Commissioned, value))
                {
                    _Commissioned = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.CarriageFormatted.
        /// </summary>
        [GarroraReportOptions(true, true, "Carriage")]
        public string CarriageFormatted
        {
            get
            {
                // Formatted with the quote currency's DisplayFormat, so Currency must be set
                // before this is read; the figure is the carriage alone, without its tax.
                return this.Carriage.ToString(this.Currency.DisplayFormat);
            }
        }

        /// <summary>
        /// Represents TQuotes.Carriage.
        /// </summary>
        public decimal Carriage
        {
            get
            {
                return this._Carriage;
            }
            set
            {
                if (propertyChangeChecks(this, _Carriage, value))
                {
                    _Carriage = value;
                    // Recalculation runs after the field is stored, so the tax is worked from the
                    // new carriage at the current rate; CarriageTaxAmount raises its own
                    // notification inside this call, before the one for Carriage below.
                    RecalcCarriageTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Represents TQuotes.CalloutFormatted.
        /// </summary>
        [ObjectTree("Callout", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)] // does not include callout tax
        [GarroraReportOptions(true, true, "Callout")]
        public string CalloutFormatted
        {
            get
            {
                // Formatted with the quote currency's DisplayFormat like the carriage, so Currency
                // must be non-null; the figure excludes callout tax.
                return this.Callout.ToString(this.Currency.DisplayFormat);
            }
        }

        /// <summary>
        /// Represents TQuotes.Callout.
        /// </summary>
        public decimal Callout
        {
            get
            {
                return this._Callout;
            }
            set
            {
                if (propertyChangeChecks(this, _Callout, value))
                {
                    _Callout = value;
                    // Tax is recalculated from the new callout at the current CalloutTaxRate
                    // before this property's notification goes out.
                    RecalcCalloutTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.ResponsibleUserID.
        /// </summary>
        [PCNLookUpValue(typeof(TContact), "DisplayName")]
        [PCNProperty(typeof(int), "Responsible User", "ResponsibleUserID", DropDownSpec = "STAFF_MEMBERS_DROPDOWN")]
        public int ResponsibleUserID
        {
            get { return this._ResponsibleUserID; }
            set
            {
                if (propertyChangeChecks(this, _ResponsibleUserID, value))
                {
                    _ResponsibleUserID = value;
                    // Both caches are cleared: ResponsibleUser rebuilds its name and
                    // ResponsibleUserObject reloads the staff record for the new ID on their next
                    // reads.
                    ResponsibleUser_CACHED = false;
                    ResponsibleUserObject_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.ResponsibleUser.
        /// </summary>
        [GarroraReportOptions(true, false, "Responsible User")]
        public string ResponsibleUser
        {
            get
            {
                if (!ResponsibleUser_CACHED)
                {
                    // The name comes from the staff object; when none can be found, "" is cached
                    // as well and stays until the ID setter clears the flag, even though the
                    // object getter keeps retrying.
                    _responsibleUser = ResponsibleUserObject?.DisplayName ?? "";

                    ResponsibleUser_CACHED = true;
                }
                return _responsibleUser;
            }
        }

        /// <summary>
        /// Represents TQuotes.ResponsibleUserObject.
        /// </summary>
        [ObjectTree("Responsible User", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [ActionRecipient("Responsible User", IsStaff = true)]
        public TStaff ResponsibleUserObject
        {
            get
            {
                // The flag is set only on success, so a missing record is retried on every read.
                // Until one is found, null is returned.
                if (!ResponsibleUserObject_CACHED)
                {
                    try
                    {
                        // Any ID, including 0, goes straight to the TStaff constructor; only
                        // RecordNotFoundException is handled here, so other failures reach the
                        // reader.
                        this.staffObject = new TStaff(_ResponsibleUserID, TBase.eReadOptions.AnyButDraft);
                        ResponsibleUserObject_CACHED = true;
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        //cannot throw this in Get Property, need to handle it in the caller
                        this.staffObject = null;
                    }
                }

                return staffObject;
            }
        }

        /// <summary>
        /// Represents TQuotes.CalloutTaxCodeID.
        /// </summary>
        public int CalloutTaxCodeID
        {
            get { return this._CalloutTaxCodeID; }
            set
            {
                if (propertyChangeChecks(this, _CalloutTaxCodeID, value))
                {
                    // After the change checks pass, the ID is compared again; only a real change
                    // loads the tax code and copies its rate into CalloutTaxRate, whose setter
                    // recomputes the callout tax. Example: moving from a code at 20 to one at 5 on
                    // a callout of 40.00 sets CalloutTaxRate to 5 and CalloutTaxAmount to 2.00.
                    bool isValueChanged = (_CalloutTaxCodeID != value);
                    _CalloutTaxCodeID = value;
                    if (isValueChanged)
                    {
                        // There is no catch around this load, so a code that cannot be read throws
                        // out of the setter after the new ID has already been stored and before
                        // afterPropertyChanged runs.
                        CalloutTaxRate = new TTaxCode(value, TBase.eReadOptions.Any_USE_WITH_CARE).TaxRate;
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.CalloutTaxRate.
        /// </summary>
        public decimal CalloutTaxRate
        {
            get { return this._CalloutTaxRate; }
            set
            {
                // Any rate change, whether set directly or through CalloutTaxCodeID, recomputes
                // both the unrounded and the rounded callout tax.
                if (propertyChangeChecks(this, _CalloutTaxRate, value))
                {
                    _CalloutTaxRate = value;
                    RecalcCalloutTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.CalloutTaxCode.
        /// </summary>
        public TTaxCode CalloutTaxCode
        {
            get
            {
                if (!CalloutTaxCode_CACHED)
                {
                    // Unlike CarriageTaxCode, there is no ID test or catch here: whatever
                    // CalloutTaxCodeID holds goes to TTaxCode, and an exception reaches the reader
                    // without setting the flag, so the next read tries again.
                    _CalloutTaxCode = new TTaxCode(CalloutTaxCodeID, TBase.eReadOptions.Any_USE_WITH_CARE);

                    CalloutTaxCode_CACHED = true;
                }

                return _CalloutTaxCode;
            }
        }

        /// <summary>
        /// Represents TQuotes.CalloutTaxAmount.
        /// </summary>
        public decimal CalloutTaxAmount
        {
            get { return this._CalloutTaxAmount; }
            set
            {
                // RecalcCalloutTax assigns through this property, so this setter and its
                // notification run on every recalculation as well as on outside assignment.
                if (propertyChangeChecks(this, _CalloutTaxAmount, value))
                {
                    _CalloutTaxAmount = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CalloutTaxAmountNotRounded
        {
            get { return this._CalloutTaxAmountNotRounded; }
            set
            {
                // Holds the tax worked to six decimal places before rounding to two;
                // RecalcCalloutTax writes the field directly, so this setter and its notification
                // run only when the value is assigned from outside.
                if (propertyChangeChecks(this, _CalloutTaxAmountNotRounded, value))
                {
                    _CalloutTaxAmountNotRounded = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int CarriageTaxCodeID
        {
            get { return this._CarriageTaxCodeID; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxCodeID, value))
                {
                    // Same pattern as the callout: only a real ID change loads the tax code and
                    // pushes its rate into CarriageTaxRate, which recomputes the carriage tax; a
                    // load failure throws after the ID is stored.
                    bool isValueChanged = (_CarriageTaxCodeID != value);
                    _CarriageTaxCodeID = value;
                    if (isValueChanged)
                    {
                        CarriageTaxRate = new TTaxCode(value, TBase.eReadOptions.Any_USE_WITH_CARE).TaxRate;
                    }
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.CarriageTaxCode.
        /// </summary>
        public TTaxCode CarriageTaxCode
        {
            get
            {
                // Same lazy loading as the classifications: an ID of 0 or less, or a record that
                // cannot be found, caches null until the flag is cleared.
                if (CarriageTaxCode_CACHED == false)
                {
                    _CarriageTaxCode = null;

                    try
                    {
                        if (CarriageTaxCodeID > 0)
                        {
                            _CarriageTaxCode = new TTaxCode(this.CarriageTaxCodeID, TBase.eReadOptions.Archived);
                        }
                    }
                    catch (Core.Exceptions.RecordNotFoundException)
                    {
                        _CarriageTaxCode = null;
                    }

                    CarriageTaxCode_CACHED = true;
                }

                return _CarriageTaxCode;
            }
        }

        /// <summary>
        /// Represents TQuotes.CarriageTaxRate.
        /// </summary>
        [GarroraReportOptions(true, false, "Carriage Tax Rate", GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal CarriageTaxRate
        {
            get
            {
                return this._CarriageTaxRate;
            }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxRate, value))
                {
                    _CarriageTaxRate = value;
                    // Every rate change, including one pushed in by CarriageTaxCodeID, recomputes
                    // the carriage tax from the current Carriage.
                    RecalcCarriageTax();
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }


        /// <summary>
        /// Represents TQuotes.CarriageTaxAmountFormatted.
        /// </summary>
        [GarroraReportOptions(true, false, "Carriage Tax")]
        public string CarriageTaxAmountFormatted
        {
            get
            {
                // Uses the quote currency's DisplayFormat, so Currency must be set; shows the
                // rounded two-place amount, not the unrounded one.
                return CarriageTaxAmount.ToString(Currency.DisplayFormat);
            }
        }

        /// <summary>
        /// Represents TQuotes.CarriageTaxAmount.
        /// </summary>
        public decimal CarriageTaxAmount
        {
            get { return this._CarriageTaxAmount; }
            set
            {
                // Assigned by RecalcCarriageTax through this property, so a change notification is
                // raised whenever the rounded carriage tax changes.
                if (propertyChangeChecks(this, _CarriageTaxAmount, value))
                {
                    _CarriageTaxAmount = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public decimal CarriageTaxAmountNotRounded
        {
            get { return this._CarriageTaxAmountNotRounded; }
            set
            {
                // Keeps the six-place tax from RecalcCarriageTax, which sets the field directly
                // and bypasses this setter, so only outside assignments raise a notification here.
                if (propertyChangeChecks(this, _CarriageTaxAmountNotRounded, value))
                {
                    _CarriageTaxAmountNotRounded = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        [ObjectTree("Carriage Tax (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNProperty(typeof(decimal), "Carriage Tax (Native)", "CarriageTaxAmountNativeCurrency", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, true, "Carriage Tax (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal CarriageTaxAmountNativeCurrency
        {
            get
            {
                // Converts the rounded carriage tax from the quote's currency ID and ExchangeRate
                // to the default currency's ID and exchange rate; when the quote already uses the
                // default currency, both sides name the same currency.
                return Utils.ConvertBetweenExchangeRates(CarriageTaxAmount, _CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        private void RecalcCarriageTax()
        {
            // Tax is worked to six places first and the stored amount is rounded to two from that
            // value. Example: carriage 10.99 at rate 17.5 gives 192.325 / 100 = 1.92325, kept as
            // 1.923250 and stored as 1.92.
            _CarriageTaxAmountNotRounded = Rounding.Round(this.Carriage * this.CarriageTaxRate / 100, 6);
            // The rounded amount goes through its property setter and so raises its own
            // notification; the unrounded value was written straight to the field and raises none.
            this.CarriageTaxAmount = Rounding.Round(this._CarriageTaxAmountNotRounded, 2);
        }

        private void RecalcCalloutTax()
        {
            // Same two-step rounding for the callout: 40.00 at 17.5 gives 7.000000 unrounded and
            // 7.00 stored, the rounded part assigned through CalloutTaxAmount.
            this._CalloutTaxAmountNotRounded = Rounding.Round(this.Callout * this.CalloutTaxRate / 100, 6);
            this.CalloutTaxAmount = Rounding.Round(this._CalloutTaxAmountNotRounded, 2);
        }

        public bool TravelAtWorkRates
        {
            get
            {
                return this._TravelAtWorkRates;
            }
            set
            {
                if (propertyChangeChecks(this, _TravelAtWorkRates, value))
                {
                    _TravelAtWorkRates = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.CreatedByUser.
        /// </summary>
        public TUser CreatedByUser
        {
            get
            {
                if (!CreatedByUser_CACHED)
                {
                    // Loaded once from AddedUserID and kept afterwards, as no member in this file
                    // clears the flag; any exception from the TUser constructor reaches the reader
                    // and leaves the flag unset.
                    _CreatedByUser = new TUser(AddedUserID, TBase.eReadOptions.Any_USE_WITH_CARE);

                    CreatedByUser_CACHED = true;

                }

                return _CreatedByUser;

            }

        }

        /// <summary>
        /// Represents TQuotes.CreatedByUserString.
        /// </summary>
        [GarroraReportOptions(true, false, "Created By")]
        public string CreatedByUserString
        {
            get
            {
                // Returns the creator's display name, or "" when no user object is available.
                if (CreatedByUser != null)
                {
                    return CreatedByUser.DisplayName;
                }

                return "";
            }
        }

        #region IHasActionLists Implementation

        public List<TActionList> ActionLists
        {
            get
            {
                if (!ActionLists_CACHED)
                {
                    // Fetched by this record's table name and ID with this quote passed along,
                    // then kept until ActionLists_CACHED is cleared.
                    _ActionLists = TActionList.GetList(DatabaseTableName, this.ID, this, false);
                    ActionLists_CACHED = true;
                }

                return _ActionLists;
            }
        }

        public int? ActionListsCompletePercent
        {
            get
            {
                // Combined percentage over every loaded action list; the result is nullable, and
                // null passes straight through to the caller.
                return TActionList.CalcCompletePercent(ActionLists);
            }
        }

        #endregion



        public int? SalesProcessCompletePercent
        {
            get
            {
                // Without a sales process there is nothing to measure, so null is returned;
                // otherwise the single process is wrapped in a one-item list so the shared
                // action-list percentage routine can be reused.
                if (SalesProcess == null) return null;
                return TActionList.CalcCompletePercent(new List<TActionList>() { SalesProcess });

            }
        }


        /// <summary>
        /// Represents TQuotes.SalesProcessID.
        /// </summary>
        public int SalesProcessID
        {
            get { return _SalesProcessID; }
            set
            {
                if (propertyChangeChecks(this, _SalesProcessID, value))
                {
                    _SalesProcessID = value;
                    // Both the object and its flag are reset so the SalesProcess getter loads the
                    // process for the new ID.
                    _SalesProcess = null;
                    SalesProcess_CACHED = false;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.SalesProcessStatus.
        /// </summary>

        public TActionListItem SalesProcessStatus
        {
            get
            {

                // Result is the completed step with the highest Order; with no sales process or no
                // completed step it stays null.
                TActionListItem ret = null;

                if (this.SalesProcess != null)
                {


                    // Example: steps with Order 1, 2 and 3 where 1 and 3 are complete leave two
                    // entries, and after the sort step 3 is returned even though step 2 is still
                    // open.
                    List<TActionListItem> sorted = this.SalesProcess.Items.FindAll(o => o.Complete);

                    if (sorted.Count > 0)
                    {
                        // List.Sort is not stable, so when several completed steps share the
                        // highest Order, which one ends up last is not fixed.
                        sorted.Sort(delegate (TActionListItem a, TActionListItem b) { return a.Order.CompareTo(b.Order); });


                        ret = sorted[sorted.Count - 1];


                    }

                }



                return ret;
            }
        }


        /// <summary>
        /// Represents TQuotes.SalesProcess.
        /// </summary>
        public TSalesProcess SalesProcess
        {
            get
            {
                if (SalesProcess_CACHED == false)
                {
                    // An ID of 0 or less caches null; otherwise the process is loaded with this
                    // quote as its parent, and any load failure is not caught here, so it reaches
                    // the reader without setting the flag.
                    if (SalesProcessID <= 0)
                    {
                        _SalesProcess = null;
                    }
                    else
                    {
                        this._SalesProcess = new TSalesProcess(SalesProcessID, TBase.eReadOptions.Any_USE_WITH_CARE, this);
                    }
                    SalesProcess_CACHED = true;
                }


                return this._SalesProcess;
            }
            set
            {
                // The change checks compare the stored ID with the new object's ID, so value must
                // not be null.
                if (propertyChangeChecks(this, _SalesProcessID, value.ID))
                {
                    // The object is taken as given and marked cached, and this quote becomes its
                    // parent, so later reads return it without a reload while the ID field stays
                    // in step with it.
                    this.SalesProcess_CACHED = true;
                    this._SalesProcess = value;
                    this._SalesProcess.ParentObject = this;
                    this._SalesProcessID = value.ID;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.QuoteNumber.
        /// </summary>
        [ObjectTree("Quote No", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraObjectNumber]
        [GarroraReportOptions(true, false, "Quote No")]
        public int QuoteNumber
        {
            get { return this._QuoteNumber; }
            set
            {
                if (propertyChangeChecks(this, _QuoteNumber, value))
                {
                    _QuoteNumber = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.Title.
        /// </summary>
        [ObjectTree("Title", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DatabaseFieldName("Title")]
        [GarroraReportOptions(true, true, "Title")]
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.Plain, false)]
        public string Title
        {
            get
            {
                // A null title reads as "" so callers and reports always get a string.
                if (_Title == null)
                    return "";
                else
                    return this._Title;
            }
            set
            {
                if (propertyChangeChecks(this, _Title, value))
                {
                    _Title = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.Prefix.
        /// </summary>
        [ObjectTree("Prefix", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Prefix", "Prefix")]
        [DatabaseFieldName("Prefix")]
        [GarroraReportOptions(true, false, "Prefix")]
        public string Prefix
        {
            get { return this._Prefix; }
            set
            {
                // Unlike Title, the prefix is stored and returned as given, so a null stays null.
                if (propertyChangeChecks(this, _Prefix, value))
                {
                    _Prefix = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.ProspectForReporting.
        /// </summary>
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Prospect %", "ProspectForReporting")]
        [ObjectTree("Prospect %", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        [GarroraReportOptions(true, true, "Prospect %", GarroraReportOptions.eDisplayFormat.Percent)]

        public decimal ProspectForReporting
        {
            get
            {
                // Cast to decimal before dividing so a Prospect of 75 becomes 0.75 for the Percent
                // display format instead of the integer result 0.
                return (decimal)Prospect / 100;
            }
        }

        /// <summary>
        /// Represents TQuotes.Prospect.
        /// </summary>
        public int Prospect
        {
            get { return this._Prospect; }
            set
            {
                if (propertyChangeChecks(this, _Prospect, value))
                {
                    _Prospect = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int ProspectOneToTen
        {
            // Integer division drops the units: a Prospect of 75 reads as 7.
            get { return _Prospect / 10; }
            set
            {
                if (propertyChangeChecks(this, _Prospect * 10, value))
                {
                    // Stores value times ten, so setting 7 makes Prospect 70; writing back what
                    // the getter returned snaps a stored 75 to 70.
                    _Prospect = value * 10;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }

            }
        }

        /// <summary>
        /// Represents TQuotes.QuoteDate.
        /// </summary>
        [ObjectTree("Quote Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Quote Date", "QuoteDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Quote Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraDemoDate()]
        public DateTime QuoteDate
        {
            get { return this._QuoteDate; }
            set
            {
                if (propertyChangeChecks(this, _QuoteDate, value))
                {
                    _QuoteDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.RequiredDate.
        /// </summary>
        [ObjectTree("Required/Due Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [PCNProperty(typeof(DateTime), "Required/Due Date", "RequiredDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Required/Due Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? RequiredDate
        {
            get { return this._RequiredDate; }
            set
            {
                // Nullable, so a quote can be stored with no required or due date; the change
                // checks receive the nullable value as is.
                if (propertyChangeChecks(this, _RequiredDate, value))
                {
                    _RequiredDate = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents TQuotes.CustRef.
        /// </summary>
        [ObjectTree("Cust Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [PCNProperty(typeof(string), "Cust Ref", "CustRef")]
        [DatabaseFieldName("CustRef")]
        [GarroraReportOptions(true, true, "Cust Ref")]
        [Garrora.SpellChecker.Spellcheck(Garrora.SpellChecker.SpellcheckAttribute.eTextFieldType.Plain, false)]
        public string CustRef
        {
            get { return this._CustRef; }
            set
            {
                // Stored and returned unchanged; unlike Title, a null reference is not turned into
                // an empty string.
                if (propertyChangeChecks(this, _CustRef, value))
                {
                    _CustRef = value;
                    afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

    }
}
