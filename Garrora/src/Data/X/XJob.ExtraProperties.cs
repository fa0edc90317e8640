/*
 * Exposes a job's stored fields, its linked records and values derived from them as read-only
 * properties, many of them tagged for lists, grouping, aggregation and reports. Stored values and
 * linked objects are assigned through setters, most of them private. Derived getters read those
 * values and return "", null or 0 when a link is absent, and many derived getters store their
 * first answer behind a cache flag. Totals start from the stored net total and the tax parts:
 * TotalTax adds up the tax parts, TotalGross adds TotalTax to the net total, and the formatted
 * strings and the home-currency tax are built from these. Every contract and invoice getter reads
 * one of two merged linker lists instead of the raw lists, so the links must be in place before
 * the first read of any cached value.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garrora.ReportClasses;
using Garrora.Interfaces;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X
{
    public partial class XJob : XBase, IXClassifications, IHasCloudStatus, IXPreloadNotes, IPrintable, INumberedDocument
    {
        #region Extra Properties

        #region EndDate_Time
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [XPropertyDependency("this", "EndDate", "AllDay")]
        [GarroraReportOptions(true, false, "End Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        public DateTime? EndDate_Time
        {
            // Computed on every read, not cached, so it follows AllDay and EndDate if either
            // changes between reads.
            get
            {
                // All-day jobs have no meaningful end time, so they give null rather than
                // midnight.
                if (this.AllDay) return null;
                // EndDate is nullable. This check guards the casts below, because converting a
                // null DateTime? to DateTime throws InvalidOperationException.
                if (EndDate == null) return null;
                // The date part is fixed at 1 Jan year 1 and seconds are dropped, so only hour and
                // minute are compared when grouping or when taking MIN and MAX. For example,
                // 14:37:52 on any day becomes 0001-01-01 14:37.
                return new DateTime(1, 1, 1, ((DateTime)EndDate).Hour, ((DateTime)EndDate).Minute, 0);
            }
        }
        #endregion

        #region OrderRef
        /// <summary>
        /// The setter is private here and on most of the plain stored properties below, so only
        /// members of XJob can assign these values.
        /// </summary>
        [XField("OrderRef")]
        [XGroupable]
        [GarroraReportOptions(true, true, "Order Ref")]
        public string OrderRef
        {
            get;
            private set;
        }
        #endregion

        #region JobRef
        /// <summary>
        /// Neither JobRef nor OrderRef is read by any getter here, so each reads back exactly what
        /// was assigned.
        /// </summary>
        [XField("JobRef")]
        [XGroupable]
        [GarroraReportOptions(true, true, "Job Ref")]
        public string JobRef
        {
            get;
            private set;
        }
        #endregion

        #region CreatedFromDocumentID
        /// <summary>
        /// A plain int, so an unassigned value reads as 0 rather than null.
        /// </summary>
        [XField("CreatedFromDocumentID")]
        public int CreatedFromDocumentID
        {
            get;
            private set;
        }
        #endregion

        #region Currency Handling

        #region CurrencyID
        /// <summary>
        /// The job's currency held as a plain int. The conversion in TotalTaxNativeCurrency takes
        /// the ID from the Currency object below, not from this field.
        /// </summary>
        [XField("CurrencyID")]
        public int CurrencyID
        {
            get;
            private set;
        }
        #endregion

        #region ExchangeRate
        /// <summary>
        /// The job's own stored rate. TotalTaxNativeCurrency passes it, together with Currency.ID,
        /// as the source side of the conversion, so changing it changes the home-currency tax on
        /// the next uncached read.
        /// </summary>
        [XField("ExchangeRate")]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.AVG,
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Exchange Rate")]
        public decimal ExchangeRate
        {
            get;
            private set;
        }
        #endregion

        #region ExchangeRateDate
        /// <summary>
        /// Not nullable, so an unassigned value reads as DateTime.MinValue (1 Jan year 1) rather
        /// than null.
        /// </summary>
        [XField("ExchangeRateDate")]
        [GarroraReportOptions(true, false, "Exchange Rate Date")]
        public DateTime ExchangeRateDate
        {
            get;
            private set;
        }
        #endregion

        #region Currency
        /// <summary>
        /// Read for its DisplayFormat by the three formatted total getters and for its ID by
        /// TotalTaxNativeCurrency. When it is null, the formatted getters fall back to plain
        /// ToString and the tax stays unconverted.
        /// </summary>
        [XPrecachedObjectProperty("CurrencyID", "")]
        public XCurrency Currency
        {
            get;
            private set;
        }
        #endregion

        #region DefaultCurrency
        /// <summary>
        /// Typed TCurrency, not XCurrency like Currency. Only its ID and ExchangeRate are read
        /// here, as the target side of the tax conversion, and a null value skips the conversion
        /// altogether.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DefaultCurrency)]
        public TCurrency DefaultCurrency
        {
            get;
            private set;
        }
        #endregion

        #endregion

        #region Title
        [XField("Title")]
        [XGroupable]
        [GarroraReportOptions(true, true, "Title")]
        public string Title
        {
            get;
            private set;
        }
        #endregion

        #region Complete
        /// <summary>
        /// Stored separately from CompleteDate. No getter here derives one from the other.
        /// </summary>
        [XField("Complete")]
        [XGroupable]
        [GarroraReportOptions(true, true, "Complete")]
        public bool Complete
        {
            get;
            private set;
        }
        #endregion

        #region CompleteDate
        /// <summary>
        /// Nullable, unlike ExchangeRateDate, so a missing completion date reads as null.
        /// </summary>
        [XField("CompleteDate")]
        [GarroraReportOptions(true, true, "Complete Date")]
        [XGroupable]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        public DateTime? CompleteDate
        {
            get;
            private set;
        }
        #endregion

        #region CreatedByContactID
        /// <summary>
        /// The contact side of who created the job. The name getter reads the linked
        /// CreatedByContact object, not this ID.
        /// </summary>
        [XField("CreatedByContactID")]
        public int CreatedByContactID
        {
            get;
            private set;
        }
        #endregion

        #region CreatedByContact
        /// <summary>
        /// Its FullName is the first choice in CreatedByUserOrContactName, ahead of the user's
        /// DisplayName.
        /// </summary>
        [XForeignKey("Contact", "ID", "CreatedByContactID")]
        public XContact CreatedByContact
        {
            get;
            private set;
        }
        #endregion

        #region CreatedByUser
        /// <summary>
        /// Archived users are read as well, so jobs added by a user who is no longer active still
        /// show a name.
        /// </summary>
        [XForeignKey("User", "ID", "AddedUserID", eXReadOption.ActiveAndArchived)]
        public XUser CreatedByUser
        {
            get;
            private set;
        }
        #endregion

        #region CreatedByUserOrContactName
        [GarroraReportOptions(true, false, "Created by")]
        [XPropertyDependency("CreatedByContact", "FullName")]
        [XPropertyDependency("CreatedByUser", "DisplayName")]
        [XGroupable]
        public string CreatedByUserOrContactName
        {
            get
            {
                // The contact's name is preferred. An empty FullName falls through to the user, so
                // a contact row with no name does not hide the user who added the job.
                if (CreatedByContact != null && !string.IsNullOrEmpty(CreatedByContact.FullName))
                {
                    return CreatedByContact.FullName;
                }
                else if (CreatedByUser != null)
                {
                    // Reached when there is no contact or when its FullName is null or empty.
                    // DisplayName is returned unchanged, so it can itself be null or empty.
                    return CreatedByUser.DisplayName;
                }
                else
                {
                    // Neither link is present, so the result is "" rather than null.
                    return "";
                }
            }
        }
        #endregion

        #region TotalGrossStoredFormatted
        /// <summary>
        /// As the label says, this is TotalGross in the job's own currency, only formatted and
        /// never converted, unlike TotalTaxNativeCurrency.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Gross (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", "Currency", "TotalGross")]
        public string TotalGrossStoredFormatted
        {
            get
            {
                // Cached after the first read. With no Currency loaded, the default decimal
                // ToString is used, which follows the current culture and does not apply the
                // currency symbol.
                if (!TotalGrossStoredFormatted_CACHED)
                {
                    if (this.Currency == null)
                    {
                        // Reading TotalGross also reads TotalTax, which computes and caches the
                        // tax total if that has not happened yet.
                        _TotalGrossStoredFormatted = this.TotalGross.ToString();
                    }
                    else
                    {
                        // DisplayFormat is passed to decimal.ToString as a .NET numeric format
                        // string. For example, a format of "0.00" turns 1234.5 into 1234.50, using
                        // the current culture's decimal separator.
                        _TotalGrossStoredFormatted = this.TotalGross.ToString(this.Currency.DisplayFormat);
                    }
                    // The flag is set only after the string is stored. From then on this string is
                    // returned unchanged, even if Currency is assigned later, so the first read
                    // decides whether the value is formatted.
                    TotalGrossStoredFormatted_CACHED = true;
                }
                return _TotalGrossStoredFormatted;
            }
        }
        #endregion

        #region TotalTaxFormatted
        [GarroraReportOptions(true, false, "Total Tax (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", "Currency", "TotalTax")]
        public string TotalTaxFormatted
        {
            get
            {
                // Same caching and fallback to plain ToString as TotalGrossStoredFormatted.
                if (!TotalTaxFormatted_CACHED)
                {
                    if (this.Currency == null)
                    {
                        _TotalTaxFormatted = this.TotalTax.ToString();
                    }
                    else
                    {
                        _TotalTaxFormatted = this.TotalTax.ToString(this.Currency.DisplayFormat);
                    }
                    TotalTaxFormatted_CACHED = true;
                }
                return _TotalTaxFormatted;
            }
        }
        #endregion

        #region TotalGross
        /// <summary>
        /// Not cached, but TotalTax is, so TotalGross follows the TotalTax value from its first
        /// read. For example, 100.00 net plus 20.00 tax gives 120.00.
        /// </summary>
        [XPropertyDependency("this", "TotalStored", "TotalTax")]
        public decimal TotalGross
        {
            get
            {
                // TotalTax is already rounded to 2 places, and TotalStored is added as stored. No
                // further rounding happens here.
                return TotalStored + TotalTax;
            }
        }
        #endregion

        #region TotalTaxNativeCurrency
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.AVG,
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX,
        PropertyContainer.eAggregateFunctionType.SUM
        )]
        [XPropertyDependency("this", "ExchangeRate", "TotalTax", "DefaultCurrency", "Currency")]
        [GarroraReportOptions(true, false, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalTaxNativeCurrency
        {
            get
            {
                // Cached like TotalTax, so the converted figure is worked out once, from the rates
                // and currencies present at the first read.
                if (!TotalTaxNativeCurrency_CACHED)
                {
                    // Conversion needs both the job currency and the home currency. If either is
                    // missing, the tax in the job currency is returned unconverted.
                    if (this.Currency != null && this.DefaultCurrency != null)
                    {
                        // Converts from the job's stored rate to the home currency's current rate.
                        // The job's own rate is used rather than today's, so the figure stays as
                        // it was when the job was rated.
                        _TotalTaxNativeCurrency = Utils.ConvertBetweenExchangeRates(
                                                    this.TotalTax,
                                                    this.Currency.ID, this.ExchangeRate,
                                                    this.DefaultCurrency.ID, this.DefaultCurrency.ExchangeRate);
                    }
                    else
                    {
                        // Here the result is in the job's own currency and equals TotalTax, not a
                        // home-currency figure.
                        _TotalTaxNativeCurrency = this.TotalTax;
                    }
                    TotalTaxNativeCurrency_CACHED = true;
                }
                return _TotalTaxNativeCurrency;
            }
        }

        #endregion

        #region TotalTax
        [XPropertyDependency("JobItems", "TaxAmount", "TaxAmountNotRounded")]
        [XPropertyDependency("this", "RoundItemTax", "CarriageTaxAmount", "CalloutTaxAmount", "CarriageTaxAmountNotRounded", "CalloutTaxAmountNotRounded")]
        public decimal TotalTax
        {
            get
            {
                // The total is cached after the first read. The RoundItemTax branch picks either
                // the rounded or the unrounded amounts for carriage, callout and every item, and
                // the two kinds are never mixed. Only the final sum is rounded to 2 places. For
                // example, unrounded amounts 0.334 + 0.333 + 0.333 sum to 1.000 and give 1.00.
                if (!TotalTax_CACHED)
                {
                    // Starts at zero, so a job with no carriage, callout or item tax sums to 0
                    // before rounding.
                    decimal totalTax = 0;
                    if (RoundItemTax)
                    {
                        // Rounded carriage and callout amounts, matching the rounded TaxAmount
                        // that each item adds in the loop. For example, 1.50 + 0.75 starts the
                        // total at 2.25.
                        totalTax += CarriageTaxAmount + CalloutTaxAmount;
                    }
                    else
                    {
                        // Unrounded carriage and callout amounts, matching TaxAmountNotRounded in
                        // the loop.
                        totalTax += CarriageTaxAmountNotRounded + CalloutTaxAmountNotRounded;
                    }
                    // JobItems can be null when that relation has not been loaded; carriage and
                    // callout tax are still counted in that case.
                    if (JobItems != null)
                    {
                        // An empty list adds nothing, so the total is then carriage plus callout
                        // tax alone.
                        foreach (XJobItem xji in JobItems)
                        {
                            if (RoundItemTax)
                            {
                                totalTax += xji.TaxAmount;
                            }
                            else
                            {
                                totalTax += xji.TaxAmountNotRounded;
                            }
                        }
                    }
                    // This is the only rounding step, done through
                    // Garrora.Utilities.Rounding.Round, so that helper's rounding mode decides the
                    // last digit of every job's tax total.
                    _TotalTax = Garrora.Utilities.Rounding.Round(totalTax, 2);
                    // The flag is set after _TotalTax is stored. TotalGross, TotalTaxFormatted,
                    // TotalGrossStoredFormatted and TotalTaxNativeCurrency all read this value
                    // through the property, so all of them see the first-read total.
                    TotalTax_CACHED = true;
                }
                return _TotalTax;
            }
        }
        #endregion

        #region TotalStoredFormatted
        /// <summary>
        /// Formats TotalStored, the net figure, in the job currency. Unlike
        /// TotalGrossStoredFormatted, it never touches TotalTax.
        /// </summary>
        [GarroraReportOptions(true, false, "Total Nett (Job Currency)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.None, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Right)]
        [XPropertyDependency("this", "Currency", "TotalStored")]
        public string TotalStoredFormatted
        {
            get
            {
                // Same caching and fallback to plain ToString as TotalGrossStoredFormatted.
                if (!TotalStoredFormatted_CACHED)
                {
                    if (this.Currency == null)
                    {
                        _TotalStoredFormatted = this.TotalStored.ToString();
                    }
                    else
                    {
                        _TotalStoredFormatted = this.TotalStored.ToString(this.Currency.DisplayFormat);
                    }
                    TotalStoredFormatted_CACHED = true;
                }
                return _TotalStoredFormatted;
            }
        }
        #endregion

        #region TotalStored
        /// <summary>
        /// The attribute uses the name "Total", not the property name. TotalGross adds TotalTax to
        /// this value, so it is the net figure, as the "Total Nett" label on TotalStoredFormatted
        /// says.
        /// </summary>
        [XField("Total")]
        public decimal TotalStored
        {
            get;
            private set;
        }
        #endregion

        #region CarriageTaxAmount
        /// <summary>
        /// Read by TotalTax only when RoundItemTax is true. The NotRounded amount is used
        /// otherwise.
        /// </summary>
        [XField("CarriageTaxAmount")]
        public decimal CarriageTaxAmount
        {
            get;
            private set;
        }
        #endregion

        #region CalloutTaxAmount
        /// <summary>
        /// Like CarriageTaxAmount, counted by TotalTax only when RoundItemTax is true.
        /// </summary>
        [XField("CalloutTaxAmount")]
        public decimal CalloutTaxAmount
        {
            get;
            private set;
        }
        #endregion

        #region CarriageTaxAmountNotRounded
        /// <summary>
        /// Read by TotalTax only when RoundItemTax is false, along with each item's
        /// TaxAmountNotRounded.
        /// </summary>
        [XField("CarriageTaxAmountNotRounded")]
        public decimal CarriageTaxAmountNotRounded
        {
            get;
            private set;
        }
        #endregion

        #region CalloutTaxAmountNotRounded
        /// <summary>
        /// Counted by TotalTax only when RoundItemTax is false.
        /// </summary>
        [XField("CalloutTaxAmountNotRounded")]
        public decimal CalloutTaxAmountNotRounded
        {
            get;
            private set;
        }
        #endregion

        #region AccountManager
        [GarroraReportOptions(true, false, "Account Manager")]
        [XPropertyDependency("Company", "AccountManagerShortName")]
        [XGroupable]
        public string AccountManager
        {
            get
            {
                // AccountManagerShortName is returned as it stands, so a company without one can
                // give null, while a missing company gives "".
                if (this.Company != null) return this.Company.AccountManagerShortName;
                return "";
            }
        }
        #endregion

        #region LocationCompanyID
        /// <summary>
        /// A separate ID from CompanyID and InvoiceCompanyID, so a job can point at three different
        /// companies, each loaded into its own XCompany property.
        /// </summary>
        [XField("LocationCompanyID")]
        public int LocationCompanyID
        {
            get;
            private set;
        }
        #endregion

        #region InvoiceCompanyID
        [XField("InvoiceCompanyID")]
        public int InvoiceCompanyID
        {
            get;
            private set;
        }
        #endregion

        #region CompanyID
        [XField("CompanyID")]
        public int CompanyID
        {
            get;
            private set;
        }
        #endregion

        #region Company
        /// <summary>
        /// The source for AccountManager and CompanyClassificationContainer. Both return a fallback
        /// when it is null.
        /// </summary>
        [XForeignKey("Company", "ID", "CompanyID")]
        public XCompany Company
        {
            get;
            private set;
        }
        #endregion

        #region LocationCompany
        /// <summary>
        /// Unlike Company and InvoiceCompany, it has a public setter, so code outside XJob can
        /// replace it.
        /// </summary>
        [XForeignKey("Company", "ID", "LocationCompanyID")]
        public XCompany LocationCompany
        {
            get; set;
        }
        #endregion

        #region HasUnpaidInvoice
        /// <summary>
        /// The dependencies name InvoiceLinkers for SQL Server, and InvoiceLinkers1 and
        /// InvoiceLinkers2 for Access. The getter reads EffectiveInvoiceLinkers, which merges all
        /// three, so the same loop serves both database types.
        /// </summary>
        [GarroraReportOptions(true, false, "Unpaid Invoice/s")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", "InvoicePaid")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", "InvoicePaid")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", "InvoicePaid")]
        [XGroupable]
        public bool UnpaidInvoices
        {
            // True when at least one linked invoice is explicitly marked unpaid. A null
            // InvoicePaid is treated as unknown and does not count. No linkers, or an empty list,
            // gives false.
            get
            {
                if (this.EffectiveInvoiceLinkers != null)
                {
                    foreach (XVInvoiceLinker xvil in this.EffectiveInvoiceLinkers)
                    {
                        if (xvil.InvoicePaid != null)
                        {
                            // The cast cannot fail, because InvoicePaid was tested for null just
                            // before.
                            if (((bool)xvil.InvoicePaid) == false)
                            {
                                // Returns at the first unpaid linker without checking the rest.
                                // For example, linkers marked paid, null and unpaid give true on
                                // the third.
                                return true;
                            }
                        }
                    }
                }
                return false;
            }
        }
        #endregion

        #region InvoiceCompany
        /// <summary>
        /// Its InvoiceAddressOneLine is the only value that InvoiceAddressAddressOneLine reads from
        /// it.
        /// </summary>
        [XForeignKey("Company", "ID", "InvoiceCompanyID")]
        public XCompany InvoiceCompany
        {
            get;
            private set;
        }
        #endregion

        #region InvoiceAddressAddressOneLine
        [XGroupable]
        [GarroraReportOptions(true, false, "Invoice Address")]
        [XPropertyDependency("InvoiceCompany", "InvoiceAddressOneLine")]
        public string InvoiceAddressAddressOneLine
        {
            get
            {
                // Stays null, not "", when InvoiceCompany is missing, unlike the location getters,
                // which return "". The result is cached either way.
                if (!InvoiceAddressAddressOneLine_CACHED)
                {
                    if (this.InvoiceCompany != null)
                    {
                        _InvoiceAddressAddressOneLine = this.InvoiceCompany.InvoiceAddressOneLine;
                    }
                    InvoiceAddressAddressOneLine_CACHED = true;
                }
                return _InvoiceAddressAddressOneLine;
            }
        }
        #endregion

        #region LocationAddress
        /// <summary>
        /// Every LocationAddress getter below reads this object and returns "", 0 or null when it
        /// is absent.
        /// </summary>
        [XForeignKey("Address", "ID", "LocationAddressID")]
        public XAddress LocationAddress
        {
            get;
            private set;
        }
        #endregion

        #region ActionListsCompleteStored
        /// <summary>
        /// Nullable, so an unset value reads as null rather than 0.
        /// </summary>
        [XField("ActionListsCompleteStored")]
        public int? ActionListsCompleteStored
        {
            get;
            private set;
        }
        #endregion

        #region StatusClassificationID
        /// <summary>
        /// This and the other two classification IDs are plain ints, so an unassigned one reads as
        /// 0.
        /// </summary>
        [XField("StatusClassificationID")]
        public int StatusClassificationID
        {
            get;
            private set;
        }
        #endregion

        #region FaultCodeClassificationID
        [XField("FaultCodeClassificationID")]
        public int FaultCodeClassificationID
        {
            get;
            private set;
        }
        #endregion

        #region CategoryClassificationID
        [XField("CategoryClassificationID")]
        public int CategoryClassificationID
        {
            get;
            private set;
        }
        #endregion

        #region ClassificationContainer
        /// <summary>
        /// Has a public setter, unlike most stored properties. The dependency list names fields of
        /// ClassificationLinks and its ClassificationThing.
        /// </summary>
        [XFoxyClassificationContainer(eClassificationTableName.JobSheet)]
        [XPropertyDependency("ClassificationLinks", "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText")]
        public TClassificationContainer ClassificationContainer
        {
            get;
            set;
        }
        #endregion

        #region ClassificationLinks
        /// <summary>
        /// The keys pair up by position: ForeignID with this job's ID, and ForeignTable with the
        /// literal JobSheet. JobSheet is also the table named in the attribute on
        /// ClassificationContainer.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#JobSheet", eXReadOption.Active)]
        public List<XClassificationLink> ClassificationLinks
        {
            get;
            set;
        }
        #endregion

        #region CompanyClassificationContainer
        [XFoxyClassificationContainer(eClassificationTableName.Company, "Customer")]
        [XPropertyDependency("Company", "ClassificationContainer")]
        public TClassificationContainer CompanyClassificationContainer
        {
            get
            {
                // Passes the company's container straight through. The result is null, not an
                // empty container, when Company is missing.
                if (this.Company != null) return this.Company.ClassificationContainer;
                return null;
            }
        }
        #endregion

        #region LocationAddressClassificationContainer
        [XFoxyClassificationContainer(eClassificationTableName.Address, "Location")]
        [XPropertyDependency("LocationAddress", "ClassificationContainer")]
        public TClassificationContainer LocationAddressClassificationContainer
        {
            get
            {
                // Same pass-through as CompanyClassificationContainer, giving null when
                // LocationAddress is missing.
                if (this.LocationAddress != null) return this.LocationAddress.ClassificationContainer;
                return null;
            }
        }
        #endregion

        #region LocationAddressDescription
        [GarroraReportOptions(true, false, "Location Address Description")]
        [XPropertyDependency("LocationAddress", "Description")]
        [XGroupable]
        public string LocationAddressDescription
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    // Description is returned unchanged, so it can be null even though a missing
                    // address gives "". The other location text getters below behave the same way.
                    return this.LocationAddress.Description;
                }
                return "";
            }
        }
        #endregion

        #region LocationAddressGrouping
        [XPropertyDependency("LocationAddress", "Grouping")]
        public int LocationAddressGrouping
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    // A null Grouping is reported as 0, the same as having no location address at
                    // all.
                    if (this.LocationAddress.Grouping != null)
                    {
                        // The cast is reached only after the null test above, so it cannot throw.
                        return (int)this.LocationAddress.Grouping;
                    }
                }
                return 0;
            }
        }
        #endregion

        #region LocationAddressReference
        [XGroupable]
        [GarroraReportOptions(true, false, "Location Address Reference")]
        [XPropertyDependency("LocationAddress", "Reference")]
        public string LocationAddressReference
        {
            get
            {
                if (this.LocationAddress != null) return this.LocationAddress.Reference;
                return "";
            }
        }
        #endregion

        #region LocationAddressDescriptionAndAddressOneLine
        [XGroupable]
        [GarroraReportOptions(true, false, "Location Address and Description")]
        [XPropertyDependency("LocationAddress", "DescriptionAndAddressOneLine")]
        public string LocationAddressDescriptionAndAddressOneLine
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.DescriptionAndAddressOneLine;
                }
                return "";
            }
        }
        #endregion

        #region LocationAddressDescriptionAndAddressHtmlMultiLine
        /// <summary>
        /// Carries no report options attribute, unlike the other location text getters. The HTML
        /// text comes from XAddress unchanged.
        /// </summary>
        [XGroupable]
        [XPropertyDependency("LocationAddress", "DescriptionAndAddressHtmlMultiLine")]
        public string LocationAddressDescriptionAndAddressHtmlMultiLine
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.DescriptionAndAddressHtmlMultiLine;
                }
                return "";
            }
        }
        #endregion

        #region LocationAddressOneLine
        [GarroraReportOptions(true, false, "Location Address")]
        [XPropertyDependency("LocationAddress", "Line1", "Line2", "Line3", "Town", "County", "Postcode")]
        public string LocationAddressOneLine
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    // Single-line format; the meaning of the two flags depends on
                    // XAddress.ToString.
                    return this.LocationAddress.ToString(eAddressFormat.SingleLine, false, true);
                }
                return "";
            }
        }
        #endregion

        #region LocationAddressPostcode
        [XGroupable]
        [GarroraReportOptions(true, false, "Location Postcode")]
        [XPropertyDependency("LocationAddress", "Postcode")]
        public string LocationAddressPostcode
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.Postcode;
                }
                return "";
            }
        }
        #endregion

        #region LocationAddressCounty
        [XGroupable]
        [GarroraReportOptions(true, false, "Location County")]
        [XPropertyDependency("LocationAddress", "County")]
        public string LocationAddressCounty
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.County;
                }
                return "";
            }
        }
        #endregion

        #region LocationAddressTown
        [GarroraReportOptions(true, false, "Location Town/City")]
        [XGroupable]
        [XPropertyDependency("LocationAddress", "Town")]
        public string LocationAddressTown
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.Town;
                }
                return "";
            }
        }
        #endregion

        #region LocationAddressMainContact
        [XGroupable]
        [GarroraReportOptions(true, false, "Location Main Contact")]
        [XPropertyDependency("LocationAddress", "MainContactName")]
        public string LocationAddressMainContact
        {
            get
            {
                if (this.LocationAddress != null)
                {
                    return this.LocationAddress.MainContactName;
                }
                return "";
            }
        }
        #endregion

        #region EngineerPlanning
        /// <summary>
        /// EngineerPlanning, EquipmentLinks, ItemGroups and Documents share one key shape:
        /// ForeignID is matched to this job's ID and ForeignTable to the literal "[Job]".
        /// </summary>
        [XForeignKey("EngineerPlanning", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Job]", eXReadOption.Active)]
        public List<XEngineerPlanning> EngineerPlanning
        {
            get;
            private set;
        }
        #endregion

        #region EquipmentLinks
        [XForeignKey("EquipmentLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Job]", eXReadOption.Active)]
        public List<XEquipmentLink> EquipmentLinks
        {
            get;
            private set;
        }
        #endregion

        #region JobItems
        /// <summary>
        /// Keyed the other way round: JobItem's JobID is matched to this job's ID. TotalTax walks
        /// this list and treats null as having no items.
        /// </summary>
        [XForeignKey("JobItem", "JobID", "ID", eXReadOption.Active)]
        public List<XJobItem> JobItems
        {
            get;
            private set;
        }
        #endregion

        #region ItemGroups_Qty - DUMMY
        /// <summary>
        /// Always returns 0. It exists only so that its dependency attribute makes ItemGroups.Qty
        /// load.
        /// </summary>
        [XPropertyDependency("ItemGroups", "Qty")]
        public int ItemGroups_Qty
        {
            get
            {
                // The getter ignores ItemGroups entirely, so its value never depends on what was
                // loaded.
                return 0;
            }
        }
        #endregion

        #region ItemGroups_Description - DUMMY
        /// <summary>
        /// Always returns empty. It exists only so that its dependency attribute makes
        /// ItemGroups.Description load.
        /// </summary>
        [XPropertyDependency("ItemGroups", "Description")]
        public string ItemGroups_Description
        {
            get
            {
                return string.Empty;
            }
        }
        #endregion

        #region ItemGroups
        /// <summary>
        /// Referred to by the two placeholder properties above only through their dependency
        /// attributes. No getter here reads its contents.
        /// </summary>
        [XForeignKey("ItemGroup", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Job]", eXReadOption.Active)]
        public List<XItemGroup> ItemGroups
        {
            get;
            private set;
        }
        #endregion

        #region Documents
        [XForeignKey("Document", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[Job]", eXReadOption.Active)]
        public List<XDocument> Documents
        {
            get;
            private set;
        }
        #endregion

        #region ContractNumber
        [XGroupable]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Contract No")]
        public string ContractNumber
        {
            get
            {
                if (!ContractNumber_CACHED)
                {
                    // Built from scratch on the first read. The builder's length serves as the
                    // first-value test in the join below.
                    StringBuilder sb = new StringBuilder();
                    if (EffectiveContractVisitLinkers != null)
                    {
                        foreach (XVContractVisitLinker xvcvl in EffectiveContractVisitLinkers)
                        {
                            if (xvcvl.ContractNumber != null)
                            {
                                // Values are joined with MULTIPLE_SEPARATOR, and no separator
                                // comes before the first value. Null contract numbers are skipped,
                                // so they leave no empty slot. For example, 12 and 15 give "12" +
                                // MULTIPLE_SEPARATOR + "15".
                                sb.Append(sb.Length == 0 ? xvcvl.ContractNumber.ToString() : MULTIPLE_SEPARATOR + xvcvl.ContractNumber.ToString());
                            }
                        }
                    }
                    // An empty builder gives "", so the result is "" rather than null, both when
                    // no linker list exists and when no linker has a number.
                    _ContractNumber = sb.ToString();
                    ContractNumber_CACHED = true;
                }
                return _ContractNumber;
            }
        }
        #endregion

        #region ContractCustomerReference
        [XGroupable]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Contract Cust Ref")]
        public string ContractCustomerReference
        {
            get
            {
                if (!ContractCustomerReference_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.EffectiveContractVisitLinkers != null)
                    {
                        foreach (XVContractVisitLinker xvcvl in this.EffectiveContractVisitLinkers)
                        {
                            // Empty references are skipped, so the joined text never holds two
                            // separators side by side.
                            if (!string.IsNullOrEmpty(xvcvl.ContractCustomerReference))
                            {
                                // For example, references "A1", "" and "B2" give "A1" +
                                // MULTIPLE_SEPARATOR + "B2", with the empty one dropped.
                                sb.Append(sb.Length == 0 ? xvcvl.ContractCustomerReference : MULTIPLE_SEPARATOR + xvcvl.ContractCustomerReference);
                            }
                        }
                    }
                    // Like ContractNumber, the result is "" when no linker supplied a reference.
                    _ContractCustomerReference = sb.ToString();
                    ContractCustomerReference_CACHED = true;
                }
                return _ContractCustomerReference;
            }
        }
        #endregion

        #region ContractLevelClassificationDescription
        [XGroupable]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Contract Level")]
        public string ContractLevelClassificationDescription
        {
            get
            {
                if (!ContractLevelClassificationDescription_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.EffectiveContractVisitLinkers != null)
                    {
                        foreach (XVContractVisitLinker xvcvl in this.EffectiveContractVisitLinkers)
                        {
                            if (!string.IsNullOrEmpty(xvcvl.ContractLevelClassificationDescription))
                            {
                                // Joined the same way as ContractNumber, in merged-list order,
                                // with empty descriptions skipped.
                                sb.Append(sb.Length == 0 ? xvcvl.ContractLevelClassificationDescription.ToString() : MULTIPLE_SEPARATOR + xvcvl.ContractLevelClassificationDescription);
                            }
                        }
                    }
                    _ContractLevelClassificationDescription = sb.ToString();
                    ContractLevelClassificationDescription_CACHED = true;
                }
                return _ContractLevelClassificationDescription;
            }
        }
        #endregion

        #region ContractTypeClassificationDescription
        [XGroupable]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Contract Type")]
        public string ContractTypeClassificationDescription
        {
            get
            {
                if (!ContractTypeClassificationDescription_CACHED)
                {
                    StringBuilder sb = new StringBuilder();
                    if (this.EffectiveContractVisitLinkers != null)
                    {
                        foreach (XVContractVisitLinker xvcvl in this.EffectiveContractVisitLinkers)
                        {
                            if (!string.IsNullOrEmpty(xvcvl.ContractTypeClassificationDescription))
                            {
                                // Joined the same way as ContractNumber, in merged-list order,
                                // with empty descriptions skipped.
                                sb.Append(sb.Length == 0 ? xvcvl.ContractTypeClassificationDescription.ToString() : MULTIPLE_SEPARATOR + xvcvl.ContractTypeClassificationDescription);
                            }
                        }
                    }
                    _ContractTypeClassificationDescription = sb.ToString();
                    ContractTypeClassificationDescription_CACHED = true;
                }
                return _ContractTypeClassificationDescription;
            }
        }
        #endregion

        #region ContractSuspended
        [XGroupable]
        [GarroraReportOptions(true, false, "Contract Suspended")]
        public bool? ContractSuspended
        {
            get
            {
                if (!ContractSuspended_CACHED)
                {
                    // Stays null when no linker list is loaded. It becomes false once at least one
                    // linker exists, and true as soon as any linker is flagged suspended. An empty
                    // merged list also leaves it null, because the loop body never runs.
                    _ContractSuspended = null;
                    if (this.EffectiveContractVisitLinkers != null)
                    {
                        foreach (XVContractVisitLinker xvcvl in this.EffectiveContractVisitLinkers)
                        {
                            // Set inside the loop so that at least one linker has to be present
                            // before the answer moves from null to false.
                            _ContractSuspended = false;
                            if (xvcvl.ContractSuspended != null)
                            {
                                if ((bool)xvcvl.ContractSuspended)
                                {
                                    _ContractSuspended = true;
                                    // One suspended linker is enough, so the remaining linkers
                                    // need not be checked.
                                    break;
                                }
                            }
                        }
                    }
                    // The flag is set even when the result is null, so a missing linker list is
                    // not looked up again on later reads.
                    ContractSuspended_CACHED = true;
                }
                return _ContractSuspended;
            }
        }
        #endregion

        #region ContractVisitStartDate
        [XGroupable]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Contract Visit Start Date")]
        public DateTime? ContractVisitStartDate
        {
            get
            {
                if (!this.ContractVisitStartDate_CACHED)
                {
                    // Cleared first, so the property is null when no linker has a start date.
                    this._ContractVisitStartDate = null;
                    if (this.EffectiveContractVisitLinkers != null)
                    {
                        // Linkers with no start date are left out, so the cast in the sort below
                        // cannot hit a null.
                        List<XVContractVisitLinker> xvs = this.EffectiveContractVisitLinkers.FindAll(o => o.ContractVisitStartDate != null);
                        // Sorts newest first (b compared with a), so element 0 holds the latest
                        // start date. For example, 3 Jan and 9 Mar give 9 Mar.
                        xvs.Sort(delegate (XVContractVisitLinker a, XVContractVisitLinker b) { return ((DateTime)b.ContractVisitStartDate).CompareTo((DateTime)a.ContractVisitStartDate); });
                        // FindAll returns a new list, so the sort reorders only that copy. The
                        // cached merged list keeps the order that the string joins above depend
                        // on. If the filter left nothing, the null set earlier stands.
                        if (xvs.Count > 0)
                        {
                            this._ContractVisitStartDate = xvs[0].ContractVisitStartDate;
                        }
                    }
                    this.ContractVisitStartDate_CACHED = true;
                }
                return this._ContractVisitStartDate;
            }
        }
        #endregion

        #region ContractVisitEndDate
        [XGroupable]
        [XAggregateFuntion(
        PropertyContainer.eAggregateFunctionType.MIN,
        PropertyContainer.eAggregateFunctionType.MAX
        )]
        [GarroraReportOptions(true, false, "Contract Visit End Date")]
        public DateTime? ContractVisitEndDate
        {
            get
            {
                if (!this.ContractVisitEndDate_CACHED)
                {
                    // Cleared first, so the property is null when no linker has an end date.
                    this._ContractVisitEndDate = null;
                    if (this.EffectiveContractVisitLinkers != null)
                    {
                        // Linkers with no end date are left out, so the cast in the sort below
                        // cannot hit a null.
                        List<XVContractVisitLinker> xvs = this.EffectiveContractVisitLinkers.FindAll(o => o.ContractVisitEndDate != null);
                        // Sorts descending, so element 0 holds the latest end date among the
                        // linkers.
                        xvs.Sort(delegate (XVContractVisitLinker a, XVContractVisitLinker b) { return ((DateTime)b.ContractVisitEndDate).CompareTo((DateTime)a.ContractVisitEndDate); });
                        // For example, end dates of 30 Jun and 31 Dec give 31 Dec. A linker with
                        // no end date cannot win, because the filter removed it.
                        if (xvs.Count > 0)
                        {
                            this._ContractVisitEndDate = xvs[0].ContractVisitEndDate;
                        }
                    }
                    this.ContractVisitEndDate_CACHED = true;
                }
                return this._ContractVisitEndDate;
            }
        }
        #endregion

        #region EffectiveContractVisitLinkers
        /// <summary>
        /// Builds one list from ContractVisitLinkers, ContractVisitLinkers1 and
        /// ContractVisitLinkers2 in that order. The result is null only when all three are null, so
        /// readers that test for null treat "no linker list loaded" differently from "loaded but
        /// empty". Duplicates across the three lists are kept, so a visit present in two of them is
        /// counted twice. The result is cached after the first read, so changes to the source lists
        /// afterwards are not seen until the cache flag is cleared.
        /// </summary>
        public List<XVContractVisitLinker> EffectiveContractVisitLinkers
        {
            get
            {
                if (!EffectiveContractVisitLinkers_CACHED)
                {
                    // Reset before rebuilding, so a rebuild after the cache flag is cleared cannot
                    // return the old list when all three sources are now null.
                    _EffectiveContractVisitLinkers = null;
                    // A source that is non-null but empty still produces an empty merged list, so
                    // readers see "loaded but empty" rather than null.
                    if (this.ContractVisitLinkers != null || this.ContractVisitLinkers1 != null || this.ContractVisitLinkers2 != null)
                    {
                        // AddRange copies references, so the merged list is a new list, but the
                        // linker objects are the same ones held by the source lists.
                        _EffectiveContractVisitLinkers = new List<XVContractVisitLinker>();
                        if (this.ContractVisitLinkers != null)
                        {
                            _EffectiveContractVisitLinkers.AddRange(this.ContractVisitLinkers);
                        }
                        if (this.ContractVisitLinkers1 != null)
                        {
                            _EffectiveContractVisitLinkers.AddRange(this.ContractVisitLinkers1);
                        }
                        if (this.ContractVisitLinkers2 != null)
                        {
                            _EffectiveContractVisitLinkers.AddRange(this.ContractVisitLinkers2);
                        }
                    }
                    // Set even when the result stays null, so sources that are all null are not
                    // examined again on later reads.
                    EffectiveContractVisitLinkers_CACHED = true;
                }
                return _EffectiveContractVisitLinkers;
            }
        }
        #endregion

        #region ContractVisitLinkers
        /// <summary>
        /// The key lists ForeignTable before ForeignID, matched against the literal "[Job]" and
        /// this ID, and no active or archived filter is applied.
        /// </summary>
        [XForeignKey("VContractVisitLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVContractVisitLinker> ContractVisitLinkers
        {
            get;
            private set;
        }
        #endregion

        #region ContractVisitLinkers1
        /// <summary>
        /// Same key shape as ContractVisitLinkers, read from a second source. Its entries follow
        /// those of ContractVisitLinkers in the merged list, which decides their place in the
        /// joined contract strings.
        /// </summary>
        [XForeignKey("VContractVisitLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVContractVisitLinker> ContractVisitLinkers1
        {
            get;
            private set;
        }
        #endregion

        #region ContractVisitLinkers2
        /// <summary>
        /// The third source. Its entries come last in EffectiveContractVisitLinkers, so their
        /// values are appended last in the joined strings.
        /// </summary>
        [XForeignKey("VContractVisitLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVContractVisitLinker> ContractVisitLinkers2
        {
            get;
            private set;
        }
        #endregion

        #region EffectiveInvoiceLinkers
        /// <summary>
        /// Same merge as EffectiveContractVisitLinkers, over InvoiceLinkers, InvoiceLinkers1 and
        /// InvoiceLinkers2. It is null only when all three are null, and it is cached after the
        /// first read.
        /// </summary>
        public List<XVInvoiceLinker> EffectiveInvoiceLinkers
        {
            get
            {
                if (!EffectiveInvoiceLinkers_CACHED)
                {
                    // Reset before rebuilding, so a rebuild cannot return a stale list when every
                    // source is null.
                    _EffectiveInvoiceLinkers = null;
                    // As with the contract visit merge, a non-null but empty source yields an
                    // empty list, which UnpaidInvoices reads as false.
                    if (this.InvoiceLinkers != null || this.InvoiceLinkers1 != null || this.InvoiceLinkers2 != null)
                    {
                        _EffectiveInvoiceLinkers = new List<XVInvoiceLinker>();
                        if (this.InvoiceLinkers != null)
                        {
                            _EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers);
                        }
                        if (this.InvoiceLinkers1 != null)
                        {
                            _EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers1);
                        }
                        if (this.InvoiceLinkers2 != null)
                        {
                            _EffectiveInvoiceLinkers.AddRange(this.InvoiceLinkers2);
                        }
                    }
                    // Set even when the merged list stays null, so the three sources are checked
                    // only once until the flag is cleared.
                    EffectiveInvoiceLinkers_CACHED = true;
                }
                return _EffectiveInvoiceLinkers;
            }
        }
        #endregion

        #region InvoiceLinkers
        /// <summary>
        /// The list named for SQL Server in the dependencies of UnpaidInvoices. Its entries come
        /// first in EffectiveInvoiceLinkers.
        /// </summary>
        [XForeignKey("VInvoiceLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare)]
        public List<XVInvoiceLinker> InvoiceLinkers
        {
            get;
            private set;
        }
        #endregion

        #endregion

    }
}
