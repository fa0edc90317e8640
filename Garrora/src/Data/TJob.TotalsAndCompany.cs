/*
 * Works out the money totals of a job from its item lines and holds the job's tax, currency and
 * company links. Each total reads an item list that includes deleted lines, keeps only lines whose
 * InMemoryDeleted flag is false, and sums one value per line. The nett total adds carriage and
 * callout on top. The tax total picks rounded or unrounded amounts according to RoundItemTax, and
 * gross is nett plus tax. Setting a tax code ID looks up the code and copies its rate into the
 * rate property, whose setter recalculates that charge's tax. Related objects (companies, tax
 * codes, currency, contact) are loaded on first read and kept behind _CACHED flags, which the ID
 * setters clear so the next read reloads them. Setting CompanyID also updates the invoice and
 * location company, material markups, currency and rates.
 */
using Garrora.Attributes;
using Garrora.Interfaces;
using Garrora.MSGraph;
using Garrora.Utilities;
using Core;
using Core.Exceptions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Windows.Forms;

namespace Garrora.Data
{
    public partial class TJob : Garrora.Data.TBase, Garrora.IHasNotes, Garrora.IHasDocuments, Garrora.Interfaces.IHasClassifications, Garrora.Interfaces.IIsLinkable, Garrora.Interfaces.IHasCompulsoryActionLists, Garrora.IHasActionLists, Garrora.Interfaces.IBase, Garrora.Interfaces.IHasItemsWithStockAllocation, Garrora.Interfaces.IHasRates, Garrora.Interfaces.IHasCostRates, Garrora.Interfaces.IHasItems, Garrora.Interfaces.IHasMaterialItems, Garrora.Interfaces.IHasTimeItems, Garrora.Interfaces.IHasMiscItems, Garrora.Interfaces.IHasCurrency, Garrora.Interfaces.IHasEngineerPlanning, Garrora.Interfaces.IHasSignatures, Garrora.Interfaces.IHasProjects, Garrora.Interfaces.IHasCompany, Garrora.Interfaces.IHasInvoices, Garrora.Interfaces.IPrintable, Garrora.Interfaces.IHasEquipmentLinks, Garrora.Interfaces.IHasEquipment, Garrora.Interfaces.IHasSLA, Garrora.Interfaces.IHasLocationAddress, Garrora.Interfaces.IHasUserLocationAddress, Garrora.Interfaces.IObjectLinkDescription, Garrora.Interfaces.IHasHistory, Garrora.Interfaces.IHasSalesOrders, Garrora.Interfaces.IHasPurchaseOrders, Garrora.Interfaces.IHasQuotes, INetworkNotifyOnChange, INetworkNotifyOnCreate, INetworkNotifyOnDelete, Garrora.Interfaces.IHasCalloutCharge, Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.IHasOutlookEntries, Garrora.Interfaces.IHasDefaultDate, Garrora.Interfaces.IHasServiceIncidents, Garrora.Interfaces.IHasJobSheets, Garrora.Interfaces.IHasGroupedItems, Garrora.Interfaces.ISiteHistoryItem, Garrora.Interfaces.ISignatureUseItem, Garrora.Interfaces.IHasPurchaseInvoices, Garrora.Interfaces.IHasCalls, Garrora.Interfaces.IGenericReferenceNumber, Garrora.Interfaces.ILinkedContractVisit, Garrora.Interfaces.IHasRefrigerantSystems, Garrora.Interfaces.IRemoteCustomerIsolation, Garrora.SLA.IObjectWithSLA, Garrora.SLA.IObjectWithSLAInstance, Garrora.Interfaces.IQueuedJobList, IChksum, Garrora.Interfaces.IHasItemNumber, IIsSyncable, Garrora.Interfaces.IHasEquipmentActionLists, Garrora.Interfaces.IHasEquipmentActionListTemplateLinks, Garrora.MSGraph.IMSGraphExportable, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2, Garrora.Interfaces.IHasPCNCalculatedFields, Garrora.Interfaces.IAudit, Garrora.Interfaces.IHasTemplates, Garrora.Interfaces.IHasCertificates, Garrora.Interfaces.IHasPrintTemplateFromTemplate, Garrora.Interfaces.ISupportsOldPCN, Garrora.Interfaces.IMergeableParentObject
    {

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <remarks></remarks>
        [DataMember(Name = "Cost")]
        public decimal TotalCostCalculated
        {
            // Adds up CostTotal of every line not flagged InMemoryDeleted. Carriage and callout
            // are not included here, unlike the nett total. Each read also stores the sum in
            // _TotalCostCalculated. For example, lines costing 10 and 5 plus a flagged line
            // costing 7 give 15.
            get
            {
                List<TJobItem> jobItems = this.JobItems_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                decimal answer = 0;
                foreach (var item in jobItems)
                {
                    answer += item.CostTotal;
                }
                this._TotalCostCalculated = answer;
                return answer;
            }
            // An assigned value is discarded; every read recomputes the figure from the lines.
            set
            {
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <remarks></remarks>
        [DataMember(Name = "Total")]
        [GarroraReportOptions(true, false, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalNettCalculated
        {
            // Sums Total over lines not flagged InMemoryDeleted, then adds the job-level Carriage
            // and Callout once, not per line. The result is stored in _TotalCalculated and
            // returned. For example, lines of 100 and 50 with carriage 10 and callout 25 give 185.
            get
            {
                List<TJobItem> jobItems = this.JobItems_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                decimal answer = 0;
                foreach (var item in jobItems)
                {
                    answer += item.Total;
                }
                this._TotalCalculated = answer + this.Carriage + this.Callout;
                return this._TotalCalculated;
            }
            // Like the cost total's setter, this ignores the value, so the nett figure can only
            // change through the lines, Carriage or Callout.
            set
            {
            }
        }

        /// <summary>
        /// If target tax is UK VAT, then round the tax amount of each item line to the nearest penny (tax code amounts on invoices).
        /// This won't work at TJobItem level because its invoicing requirement, not job requirement.
        /// Obviously it doesn't work for the Vat return because the TJobItem is used.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember]
        public bool RoundItemTax
        {
            get
            {
                return this._RoundItemTax;
            }

            set
            {
                // Changing the flag stores no recomputed amount. TotalTaxCalculated reads the flag
                // on every call, so the next tax or gross read reflects the new choice.
                if (propertyChangeChecks(this, this._RoundItemTax, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._RoundItemTax = value;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [GarroraReportOptions(true, false, "Total Gross", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [CalculatedProperty()]
        public decimal TotalGrossCalculated
        {
            // Recomputes both parts on each read, so the item list is walked twice per call. With
            // a nett of 185 and tax of 37, gross is 222.
            get
            {
                return this.TotalNettCalculated + this.TotalTaxCalculated;
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [GarroraReportOptions(true, false, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [CalculatedProperty()]
        public decimal TotalTaxCalculated
        {
            get
            {
                // The same flag chooses between rounded and unrounded amounts for carriage,
                // callout and every line, so the two kinds are never mixed in one sum.
                List<TJobItem> jobItems = this.JobItems_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                decimal answer = 0;

                if (this.RoundItemTax)
                    answer += this.CarriageTaxAmount + this.CalloutTaxAmount;
                else
                    answer += this.CarriageTaxAmountNotRounded + this.CalloutTaxAmountNotRounded;

                foreach (var item in jobItems)
                {
                    if (this.RoundItemTax)
                        answer += item.TaxAmount;
                    else
                        answer += item.TaxAmountNotRounded;
                }
                // Only the final sum is rounded to two places. For example, if each of three lines
                // had a TaxAmountNotRounded of 0.333 and a TaxAmount of 0.33, the unrounded path
                // gives 0.999, which rounds to 1.00, while the rounded path gives 0.99.
                return Rounding.Round(answer, 2);
            }
        }

        /// <summary>
        /// SAGE 200 ID of the callout fee tax code.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public int CalloutTaxCodeID
        {
            get
            {
                return this._CalloutTaxCodeID;
            }

            set
            {
                // The changed flag is taken before the field is overwritten, so the tax code is
                // looked up only when the ID really differs. If no code has that ID,
                // RecordNotFoundException is swallowed and CalloutTaxRate keeps its old value. Any
                // other exception from the lookup propagates. Assigning the rate runs its own
                // setter, which recalculates the callout tax and sends its own notification before
                // this property's notification.
                if (propertyChangeChecks(this, this._CalloutTaxCodeID, value, MethodBase.GetCurrentMethod().Name))
                {
                    bool changed = (this._CalloutTaxCodeID != value);
                    this._CalloutTaxCodeID = value;
                    if (changed)
                    {
                        try
                        {
                            TTaxCode theTaxCode = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE);
                            this.CalloutTaxRate = theTaxCode.TaxRate;
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public TTaxCode CalloutTaxCode
        {
            get
            {
                // After the first read, the cached result stays until CalloutTaxCode_CACHED is
                // cleared. A lookup that failed is cached as null too, so it is not retried on
                // later reads.
                if (this.CalloutTaxCode_CACHED == false)
                {
                    // The code is read with Any_USE_WITH_CARE. As with CarriageTaxCode, a
                    // CalloutTaxCodeID that does not resolve, or is 0 or less, gives null.
                    this._CalloutTaxCode = null;
                    try
                    {
                        if (this.CalloutTaxCodeID > 0)
                        {
                            this._CalloutTaxCode = new TTaxCode(this.CalloutTaxCodeID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    this.CalloutTaxCode_CACHED = true;
                }
                return this._CalloutTaxCode;
            }
        }

        /// <summary>
        /// The tax rate for the CalloutTaxCodeID. When set, we adjust the CalloutTaxAmount. It's a backup for when the object can't be found.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public decimal CalloutTaxRate
        {
            get
            {
                return this._CalloutTaxRate;
            }

            set
            {
                // The new rate is stored before RecalcCalloutTax runs, so the recalculation sees
                // it, and the recalculated amount is in place before listeners are told of the
                // rate change.
                if (propertyChangeChecks(this, this._CalloutTaxRate, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CalloutTaxRate = value;
                    this.RecalcCalloutTax();
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Amount of Tax payable for callout fee.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public decimal CalloutTaxAmount
        {
            get
            {
                return this._CalloutTaxAmount;
            }

            set
            {
                // A plain store with notification. It does not touch CalloutTaxAmountNotRounded,
                // and TotalTaxCalculated reads one or the other depending on RoundItemTax, so
                // setting only one of them affects the total under one flag value only.
                if (propertyChangeChecks(this, this._CalloutTaxAmount, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CalloutTaxAmount = value;

                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public decimal CalloutTaxAmountNotRounded
        {
            get
            {
                return this._CalloutTaxAmountNotRounded;
            }

            set
            {
                // Read by TotalTaxCalculated only when RoundItemTax is false.
                if (propertyChangeChecks(this, this._CalloutTaxAmountNotRounded, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CalloutTaxAmountNotRounded = value;

                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// SAGE 200 ID of the carriage tax code.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public int CarriageTaxCodeID
        {
            get
            {
                return this._CarriageTaxCodeID;
            }

            set
            {
                // Same pattern as CalloutTaxCodeID. The lookup runs only when the ID actually
                // changes. A missing code leaves CarriageTaxRate unchanged. Otherwise the rate
                // setter recalculates the carriage tax before this property's notification is
                // raised.
                if (propertyChangeChecks(this, this._CarriageTaxCodeID, value, MethodBase.GetCurrentMethod().Name))
                {
                    bool changed = (this._CarriageTaxCodeID != value);
                    this._CarriageTaxCodeID = value;
                    if (changed)
                    {
                        try
                        {
                            TTaxCode theTaxCode = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE);
                            this.CarriageTaxRate = theTaxCode.TaxRate;
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Internal use only. Either a tax code for Sage 200, Sage 50 or below.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public TTaxCode CarriageTaxCode
        {
            get
            {
                // Loaded on first read and then cached. An ID of 0 or less, or one with no record,
                // caches null. The lookup uses the Archived read option, whereas the callout code
                // is read with Any_USE_WITH_CARE.
                if (this.CarriageTaxCode_CACHED == false)
                {
                    this._CarriageTaxCode = null;
                    try
                    {
                        if (this.CarriageTaxCodeID > 0)
                        {
                            this._CarriageTaxCode = new TTaxCode(this.CarriageTaxCodeID, TBase.eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    this.CarriageTaxCode_CACHED = true;
                }
                return this._CarriageTaxCode;
            }
        }

        /// <summary>
        /// Amount of VAT on Carriage.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public decimal CarriageTaxAmount
        {
            get
            {
                return this._CarriageTaxAmount;
            }

            set
            {
                // Used by TotalTaxCalculated when RoundItemTax is true. Its unrounded companion is
                // set separately.
                if (propertyChangeChecks(this, this._CarriageTaxAmount, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CarriageTaxAmount = value;

                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public decimal CarriageTaxAmountNotRounded
        {
            get
            {
                return this._CarriageTaxAmountNotRounded;
            }

            set
            {
                // Used by TotalTaxCalculated when RoundItemTax is false.
                if (propertyChangeChecks(this, this._CarriageTaxAmountNotRounded, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CarriageTaxAmountNotRounded = value;

                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The tax rate for the CarriageTaxCodeID. When set, we adjust the CarriageTaxAmount. 
        /// It's a backup for when the object can't be found.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public decimal CarriageTaxRate
        {
            get
            {
                return this._CarriageTaxRate;
            }

            set
            {
                // Stores the rate, then calls RecalcCarriageTax so the carriage tax follows the
                // new rate, and only then raises the change notification.
                if (propertyChangeChecks(this, this._CarriageTaxRate, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CarriageTaxRate = value;
                    this.RecalcCarriageTax();
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Total cost of all time items, includes deleted.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal TotalTimes
        {
            get
            {
                // Only lines of the time list whose InMemoryDeleted flag is false are summed, even
                // though the list read includes deleted lines. Each line contributes its Total,
                // the charged amount rather than the cost.
                List<TJobItem> todo = this.Times_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                decimal answer = 0;
                foreach (var item in todo)
                {
                    answer += item.Total;
                }
                return answer;
            }
        }

        /// <summary>
        /// Total hours of all time items, includes deleted.
        /// </summary>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.ObjectTree("Total Hours Duration", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2))]
        [GarroraReportOptions(true, false, "Total Hours Duration")]
        public decimal TotalHours
        {
            get
            {
                // Filters on ItemType being Time as well as on the deleted flag, so any other item
                // type in this list adds no hours. For example, time lines of 1.5 and 2.25 hours
                // give 3.75.
                List<TJobItem> todo = this.Times_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false && o.ItemType == eItemType.Time);
                decimal answer = 0;
                foreach (var item in todo)
                {
                    answer += item.HoursDurationDecimal;
                }
                return answer;
            }
        }

        /// <summary>
        /// Total Cost of all time items, includes deleted.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal TotalCostTimes
        {
            get
            {
                // Same filter as TotalTimes, but sums CostTotal, so the difference between the two
                // is the margin on time lines.
                List<TJobItem> todo = this.Times_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                decimal answer = 0;
                foreach (var item in todo)
                {
                    answer += item.CostTotal;
                }
                return answer;
            }
        }

        /// <summary>
        /// Total cost of all time items in native currency, includes deleted.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Times (Native)", "TotalTimesNativeCurrency")]
        [Garrora.Attributes.ObjectTree("Total Times (Native)", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2), DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, false, "Total Times (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalTimesNativeCurrency
        {
            get
            {
                // Converts TotalTimes from the job's currency and stored ExchangeRate to the
                // default currency's ID and rate. It reads the backing _CurrencyID, so the
                // Currency object is not loaded.
                return Garrora.Utils.ConvertBetweenExchangeRates(this.TotalTimes, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        /// <summary>
        /// Total cost of all material items, includes deleted.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal TotalMaterials
        {
            get
            {
                // Sums the charged Total of material lines not flagged InMemoryDeleted.
                List<TJobItem> todo = this.Materials_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                decimal answer = 0;
                foreach (var item in todo)
                {
                    answer += item.Total;
                }
                return answer;
            }
        }

        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Materials (Native)", "TotalMaterialsNativeCurrency")]
        [Garrora.Attributes.ObjectTree("Total Materials (Native)", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2), DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, false, "Total Materials (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalMaterialsNativeCurrency
        {
            get
            {
                // Same conversion as the time figure, from the job's currency and ExchangeRate to
                // the default currency.
                return Garrora.Utils.ConvertBetweenExchangeRates(this.TotalMaterials, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        /// <summary>
        /// Total cost of all misc items, includes deleted.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal TotalExpenses
        {
            get
            {
                // Sums the charged Total of misc lines not flagged InMemoryDeleted. The name says
                // expenses, but the figure comes from the misc list.
                List<TJobItem> todo = this.Misc_IncludingDeleted.FindAll(o => o.InMemoryDeleted == false);
                decimal answer = 0;
                foreach (var item in todo)
                {
                    answer += item.Total;
                }
                return answer;
            }
        }

        [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Misc (Native)", "TotalMiscNativeCurrency")]
        [Garrora.Attributes.ObjectTree("Total Misc (Native)", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2), DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [GarroraReportOptions(true, false, "Total Misc (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        public decimal TotalMiscNativeCurrency
        {
            get
            {
                // Converts TotalExpenses, the misc total, to the default currency in the same way
                // as the time and material figures.
                return Garrora.Utils.ConvertBetweenExchangeRates(this.TotalExpenses, this._CurrencyID, this.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
            }
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal? SiteHistory_TotalMiscNativeCurrency
        {
            get
            {
                // Exposes the non-nullable native figure as a nullable decimal. This getter never
                // returns null, as the value always comes from TotalMiscNativeCurrency.
                return this.TotalMiscNativeCurrency;
            }
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal? SiteHistory_TotalTimesNativeCurrency
        {
            get
            {
                // Same widening as the misc figure, passing through TotalTimesNativeCurrency.
                return this.TotalTimesNativeCurrency;
            }
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public decimal? SiteHistory_TotalMaterialsNativeCurrency
        {
            get
            {
                // Same widening again, passing through TotalMaterialsNativeCurrency.
                return this.TotalMaterialsNativeCurrency;
            }
        }

        public string GenericReferenceNumber
        {
            // The generic reference is the full job number, so it changes whenever the prefix or
            // the number does.
            get
            {
                return this.FullJobNumber;
            }
        }

        /// <summary>
        /// Job number and Prefix combined. 
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.ObjectTree("Job No (full)", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2))]
        [GarroraReportOptions(true, true, "Job No (full)")]
        public string FullJobNumber
        {
            get
            {
                // Concatenates the prefix and the number with no separator. A prefix of "J" and
                // number 1042 give "J1042". A null prefix is treated as empty by string
                // concatenation, giving "1042".
                return this._Prefix + this._JobNumber.ToString();
            }
        }

        public string AllDayEnglish
        {
            get
            {
                return cUtils.BoolToEnglish(this.AllDay);
            }
        }

        public string CompleteEnglish
        {
            get
            {
                return cUtils.BoolToEnglish(this.Complete);
            }
        }

        /// <summary>
        /// SAGE 200 ID of the currency for this object.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [DataMember()]
        public int CurrencyID
        {
            get
            {
                return this._CurrencyID;
            }

            // Unlike most setters here, this one skips propertyChangeChecks and sends no change
            // notification. It also leaves ExchangeRate untouched, while the Currency setter
            // updates it. Only the cached Currency is cleared, so the next read loads it for the
            // new ID.
            set
            {
                this._CurrencyID = value;
                this.Currency_CACHED = false;
            }
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string CurrencyISOCodeA
        {
            get
            {
                // Returns an empty string rather than null when no currency object is available.
                string answer = "";
                if (this.Currency != null)
                {
                    answer = this.Currency.ISOCODEA;
                }
                return answer;
            }
        }

        /// <summary>
        /// The currency this customer will be invoiced in.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [GarroraReportOptions(true, false, "Currency")]
        public TCurrency Currency
        {
            get
            {
                // Loaded once through TCurrency.GetCurrencyOrDefault for the stored ID, then
                // reused until CurrencyID or this setter clears the cache.
                if ((this.Currency_CACHED == false))
                {
                    this._Currency = TCurrency.GetCurrencyOrDefault(this._CurrencyID);
                    this.Currency_CACHED = true;
                }
                return this._Currency;
            }

            set
            {
                // The ID, exchange rate and rate date are written together from the passed
                // currency, straight into the backing fields, so only one notification is raised.
                // The check is given -999 as the incoming value rather than value.ID. The passed
                // instance is not kept: the cache is cleared and the next read loads the currency
                // by ID.
                if (propertyChangeChecks(this, this._CurrencyID, -999, MethodBase.GetCurrentMethod().Name))
                {
                    this._CurrencyID = value.ID;
                    this.Currency_CACHED = false;
                    this._ExchangeRate = value.ExchangeRate;
                    this._ExchangeRateDate = value.RateDate;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        // Walks every line, including those flagged InMemoryDeleted, and sets the markup of
        // material lines only to the company's MarkupDiscount. Nothing changes when Company is
        // null. When OnlyOverrideNonZeroMarkup is on, a company markup of 0 changes nothing, while
        // a markup of 15 sets every material line to 15. When the setting is off, even 0 is
        // applied.
        private void UpdateAllMarkUps()
        {
            List<TJobItem> JobItems = this.JobItems_IncludingDeleted;

            foreach (var JobItem in JobItems)
            {
                //updates the markup of existing items to the companies default, in the situation were the jobspec Markups was changed
                //if company markup doesnt equal job markup   
                if (this.Company != null)
                {
                    if (!Settings.CRM.OnlyOverrideNonZeroMarkup || this.Company.MarkupDiscount != 0)
                    {
                        if (JobItem.ItemType == eItemType.Material)
                        {
                            JobItem.Markup = this.Company.MarkupDiscount;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// SAGE 200 object ID.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        [Garrora.Attributes.PCNProperty(typeof(int), "Customer", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [DataMember()]
        public int CompanyID
        {
            get
            {
                return this._CompanyID;
            }

            set
            {
                // Order matters here. The company and SLA caches are cleared first, so the later
                // reads of this.Company, in UpdateAllMarkUps and in the rate condition, load the
                // new company. The invoice company is written through its backing field, so no
                // InvoiceCompanyID notification is raised. The location company goes through its
                // property, so its checks and notification run.
                if (propertyChangeChecks(this, this._CompanyID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._CompanyID = value;
                    this._Company = null;
                    this.Company_CACHED = false;
                    this.ApplicableSLA_CACHED = false;
                    // The backing field is written directly, and the cached InvoiceCompany is
                    // cleared so that it is reloaded for the new ID.
                    this._InvoiceCompanyID = this._CompanyID;
                    this._InvoiceCompany = null;
                    this.InvoiceCompany_CACHED = false;
                    this.Invoices_CACHED = false;
                    this.LocationCompanyID = this._CompanyID;

                    if (Settings.CRM.OverrideExistingMarkups)
                    {
                        this.UpdateAllMarkUps();
                    }
                    this.ContractVisitLinks_CACHED = false;
                    // Currency and company rates are copied only when rate application is enabled,
                    // the job is linked to neither a contract visit nor a project, and the new ID
                    // resolves to a company. Assigning Currency runs its setter, which also copies
                    // the exchange rate and rate date.
                    if (this.disableCompanyRatesApplication == false && this.IsLinkedToContractVisit == false && this.IsLinkedToProject == false && this.Company != null)
                    {
                        this.Currency = this.Company.Currency;
                        TRate.ApplyCompanyRates(this, this.Company);
                    }

                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string CustomerAccountCode
        {
            get
            {
                // Empty string when CompanyID does not resolve to a company.
                string answer = "";
                if (this.Company != null)
                {
                    answer = this.Company.CustomerAccountCode;
                }
                return answer;
            }
        }

        // Runs only when the copy-notes setting is FromSite and a location address exists. The
        // passed notes are deleted only when clearExistingNotesFirst is true and a list is given.
        // That deletion happens even if the address has nothing to copy.
        public void ApplyLocationAddressJobNotes(bool clearExistingNotesFirst = false, List<TNote> notes = null)
        {
            if (Settings.JobSheets.CopyJobNotesToNewJobs == Settings.JobSheets.eCopyNotesOption.FromSite)
            {
                if (this.LocationAddress != null)
                {
                    if (clearExistingNotesFirst && notes != null)
                    {
                        foreach (var note in notes)
                        {
                            note.Delete();
                        }
                    }

                    var jobNotesPlain = Garrora.HTMLParser.TParseFunctions.GetPlainText(this.LocationAddress.Notes, Garrora.HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    var jobNotesFormatted = this.LocationAddress.Notes_Formatted;

                    if (jobNotesPlain != null)
                    {
                        // Line breaks are removed and the text trimmed only to test for content.
                        // For example, plain text made only of "\r\n  " becomes empty, and if the
                        // formatted text is empty too, no note is added.
                        jobNotesPlain = jobNotesPlain.Replace("\r", "");
                        jobNotesPlain = jobNotesPlain.Replace("\n", "");
                        jobNotesPlain = jobNotesPlain.Trim();
                    }

                    if (!string.IsNullOrEmpty(jobNotesPlain) || !string.IsNullOrEmpty(jobNotesFormatted))
                    {
                        // The note is built from the address's original notes and formatted notes,
                        // not from the stripped text used in the test.
                        this.AddNote_Note(this.LocationAddress.Notes, this.LocationAddress.Notes_Formatted);
                    }
                }
            }
        }

        // Mirrors the site version, but runs only when the copy-notes setting is FromCustomer, and
        // copies the company's JobNotes. The optional deletion of the passed notes works the same
        // way.
        public void ApplyCompanyJobNotes(bool clearExistingNotesFirst = false, List<TNote> notes = null)
        {
            if (Settings.JobSheets.CopyJobNotesToNewJobs == Settings.JobSheets.eCopyNotesOption.FromCustomer)
            {
                if (this.Company != null)
                {
                    if (clearExistingNotesFirst && notes != null)
                    {
                        foreach (var note in notes)
                        {
                            note.Delete();
                        }
                    }

                    var jobNotesPlain = Garrora.HTMLParser.TParseFunctions.GetPlainText(this.Company.JobNotes, Garrora.HTMLParser.TParseFunctions.ePlainTextFormatting.PreserveFormatting);
                    var jobNotesFormatted = this.Company.JobNotes_Formatted;

                    if (jobNotesPlain != null)
                    {
                        jobNotesPlain = jobNotesPlain.Replace("\r", "");
                        jobNotesPlain = jobNotesPlain.Replace("\n", "");
                        jobNotesPlain = jobNotesPlain.Trim();
                    }

                    if (!string.IsNullOrEmpty(jobNotesPlain) || !string.IsNullOrEmpty(jobNotesFormatted))
                    {
                        this.AddNote_Note(this.Company.JobNotes, this.Company.JobNotes_Formatted);
                    }
                }
            }
        }

        // Expects CompanyID to be set already, as every step reads this.Company. Notes are copied
        // without deleting any, and only under the FromCustomer setting. CurrencyID is set through
        // its plain setter, so the exchange rate is not refreshed. The two tax code IDs are
        // resolved from the company's codes, and their setters look up rates and recalculate the
        // callout and carriage tax.
        public void ApplyCompanyDefaults()
        {
            if (this.Company != null)
            {
                this.ApplyCompanyJobNotes();
                this.CurrencyID = this.Company.CurrencyID;
#pragma warning disable CS0612 // Type or member is obsolete
                this.CalloutTaxCodeID = TTaxCode.GetIDFromCode(this.Company.CalloutVATCode);
                this.CarriageTaxCodeID = TTaxCode.GetIDFromCode(this.Company.CarriageVATCode);
#pragma warning restore CS0612 // Type or member is obsolete
                this.ResponsibleContactID = this.Company.AccountManagerID;
            }
            this.ContractVisitLinks_CACHED = false;
            // Same guard as in the CompanyID setter. Here only the rates are applied; the currency
            // has already been set through CurrencyID.
            if (this.disableCompanyRatesApplication == false && this.IsLinkedToContractVisit == false && this.IsLinkedToProject == false)
            {
                if (this.Company != null)
                {
                    TRate.ApplyCompanyRates(this, this.Company);
                }
            }

            if (this.Company != null)
            {

                this.LocationCompanyID = this.Company.ID;

                // InvoiceCompanyID is set to the company's own ID only when the company's invoice
                // address belongs to a different company. Otherwise the invoice company keeps its
                // current value.
                if (this.Company.InvoiceAddress.CompanyID != this.Company.ID)
                {
                    // maintain link if going to physically different address
                    this.InvoiceCompanyID = this.Company.ID;
                }
            }
        }

        /// <summary>
        /// SAGE 200 object.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.PCNRecipientContactType("Company")]
        [Garrora.ActionRecipient("Company (Main Contact)")]
        [Garrora.Attributes.ObjectTree("Company", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2), Purpose = Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Company
        {
            get
            {
                // An ID of 0 or less caches null. On RecordNotFoundException, _Company is not
                // reset, but the CompanyID setter nulls it before clearing the flag, so a missing
                // company reads as null after an ID change. Either way, the flag is set and the
                // lookup is not retried.
                if (this.Company_CACHED == false)
                {
                    try
                    {
                        if (this.CompanyID > 0)
                        {
                            this._Company = new TCompany(this.CompanyID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                        else
                        {
                            this._Company = null;
                        }
                    }
                    catch (RecordNotFoundException)
                    {

                    }
                    this.Company_CACHED = true;
                }
                return this._Company;
            }
            // Assigning Company does nothing; the company is changed only through CompanyID.
            set
            {
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <remarks></remarks>
        [GarroraReportOptions(true, true, "Company (owner)")]
        public string CompanyName
        {
            get
            {
                // Empty string when there is no company, so report columns never see null.
                if (this.Company != null)
                {
                    return this.Company.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// SAGE 200 object.
        /// </summary>
        /// <remarks></remarks>
        [Garrora.ActionRecipient("Location Company (Main Contact)")]
        [Garrora.Attributes.ObjectTree("Location Company", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2))]
        public TCompany LocationCompany
        {
            get
            {
                // Reads the backing ID, so the ID getter is not involved. The same caching applies
                // as for Company: LocationCompanyID's setter nulls the field and clears the flag,
                // so a failed lookup after a change reads as null.
                if (this.LocationCompany_CACHED == false)
                {
                    try
                    {
                        if (this._LocationCompanyID > 0)
                        {
                            this._LocationCompany = new TCompany(this._LocationCompanyID, TBase.eReadOptions.Any_USE_WITH_CARE);
                        }
                        else
                        {
                            this._LocationCompany = null;
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    this.LocationCompany_CACHED = true;
                }
                return this._LocationCompany;
            }
            // Assignment is ignored; set LocationCompanyID instead.
            set
            {
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <remarks></remarks>
        [GarroraReportOptions(true, true, "Company (invoice)")]
        public string InvoiceCompanyName
        {
            get
            {
                // Empty string when InvoiceCompanyID is 0 or less or has no record.
                if (this.InvoiceCompany != null)
                {
                    return this.InvoiceCompany.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <remarks></remarks>
        [GarroraReportOptions(true, true, "Company (location)")]
        public string LocationCompanyName
        {
            get
            {
                // Empty string when there is no location company.
                if (this.LocationCompany != null)
                {
                    return this.LocationCompany.DisplayName;
                }
                return "";
            }
        }

        public bool UseUserLocationAddress
        {
            get
            {
                // True only when a location address exists and its ForeignTable is null or empty.
                // With no location address at all, the answer is false.
                bool answer = false;
                if (this.LocationAddress != null)
                {
                    if (this.LocationAddress.ForeignTable == null || this.LocationAddress.ForeignTable == "")
                    {
                        answer = true;
                    }
                }
                return answer;
            }

            set
            {
                // The check compares against the current derived value. Setting true creates and
                // adds a fresh address, then reads its ID after Add_WithoutSiteRef and points the
                // job at it. Setting false creates nothing and leaves _LocationAddressID as it
                // was. Both paths blank v3Address and clear the address cache, so the next read
                // reloads from _LocationAddressID.
                if (propertyChangeChecks(this, this.UseUserLocationAddress, value, MethodBase.GetCurrentMethod().Name))
                {
                    if (value == true)
                    {
                        TAddress ta1 = new TAddress();
                        ta1.Add_WithoutSiteRef(true);
                        ta1.AddressText = "NEW ADDRESS";
                        ta1.ParentObject = this;
                        this._LocationAddressID = ta1.ID;
                    }
                    this.v3Address = "";
                    this.LocationAddress_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// SAGE 200 object ID.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        [Garrora.Attributes.PCNProperty(typeof(int), "Location Company", "LocationCompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [DataMember()]
        public int LocationCompanyID
        {
            get
            {
                return this._LocationCompanyID;
            }

            set
            {
                // Clears the cached location company so the next LocationCompany read loads the
                // new ID. This setter is also called from the CompanyID setter.
                if (propertyChangeChecks(this, this._LocationCompanyID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._LocationCompanyID = value;
                    this._LocationCompany = null;
                    this.LocationCompany_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// SAGE 200 object ID.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(TCompany), ValueLookUpPropertyName = "DisplayName")]
        [Garrora.Attributes.PCNProperty(typeof(int), "Company (Invoice)", "InvoiceCompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [DataMember()]
        public int InvoiceCompanyID
        {
            get
            {
                return this._InvoiceCompanyID;
            }

            set
            {
                // Clears the cached invoice company. The CompanyID setter bypasses this by writing
                // the backing field directly.
                if (propertyChangeChecks(this, this._InvoiceCompanyID, value, MethodBase.GetCurrentMethod().Name))
                {
                    this._InvoiceCompanyID = value;
                    this._InvoiceCompany = null;
                    this.InvoiceCompany_CACHED = false;
                    this.afterPropertyChanged(MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// SAGE 200 object.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.ActionRecipient("Invoice Company (Main Contact)")]
        [Garrora.Attributes.ObjectTree("Invoice Company", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2))]
        public TCompany InvoiceCompany
        {
            get
            {
                // The field is nulled before the lookup, so an ID of 0 or less, or a missing
                // record, caches null. The Archived read option is used. The result is reused
                // until InvoiceCompanyID or CompanyID clears the flag.
                if (this.InvoiceCompany_CACHED == false)
                {
                    this._InvoiceCompany = null;
                    try
                    {
                        if (this.InvoiceCompanyID > 0)
                        {
                            this._InvoiceCompany = new TCompany(this.InvoiceCompanyID, TBase.eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    this.InvoiceCompany_CACHED = true;
                }
                return this._InvoiceCompany;
            }
            // Assignment is ignored; change InvoiceCompanyID instead.
            set
            {

            }
        }

        /// <summary>
        /// Internal Use Only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.Attributes.ObjectTree("Invoice Address", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2))]
        public TAddress InvoiceAddress
        {
            get
            {
                // Gives the invoice company's own invoice address, not the job's location address,
                // and null when there is no invoice company.
                if (this.InvoiceCompany == null)
                {
                    return null;
                }
                return this.InvoiceCompany.InvoiceAddress;
            }
        }

        /// <summary>
        /// SAGE 200 object.
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        [Garrora.ActionRecipient("Job Contact (Access/ Other)")]
        [Garrora.Attributes.ObjectTree("Job Contact (Access/ Other)", "", (Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Garrora.Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2))]
        public TContact AddressContact
        {
            get
            {
                // Unlike the other cached getters, the flag is set inside the try. A missing
                // contact leaves the cache unset, so every later read tries the lookup again. An
                // ID of 0 or less caches null. The contact is read with the Active option.
                if (this.AddressContact_CACHED == false)
                {
                    this._AddressContact = null;
                    try
                    {
                        if (this._AddressContactID > 0)
                        {
                            this._AddressContact = new TContact(this._AddressContactID, TBase.eReadOptions.Active);
                        }
                        this.AddressContact_CACHED = true;
                    }
                    catch (RecordNotFoundException)
                    {

                    }
                }
                return this._AddressContact;
            }
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string AddressContactName
        {
            get
            {
                // Empty string when there is no contact or it cannot be read.
                if (this.AddressContact != null)
                {
                    return this.AddressContact.DisplayName;
                }
                return "";
            }
        }

        /// <summary>
        /// Internal use only
        /// </summary>
        /// <value></value>
        /// <returns></returns>
        /// <remarks></remarks>
        public string AddressContactMobile
        {
            get
            {
                // Empty string when there is no contact. Otherwise the contact's Mobile is
                // returned as stored.
                if (this.AddressContact != null)
                {
                    return this.AddressContact.Mobile;
                }
                return "";
            }
        }
    }
}
