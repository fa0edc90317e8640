/*
 * Computes read-only, mostly cached report values for a job: linked invoice, project and
 * service-incident numbers, a currency-converted purchase-invoice total, cloud sync status, print
 * state, document names and classification colours. It also loads the job's related objects. Most
 * getters follow one pattern. They test a _CACHED flag, build the value from loaded child lists or
 * the Effective* linker lists, store it in a backing field and set the flag, so later reads return
 * the first result. The Effective* lists merge three parallel linker collections, which the
 * dependency attributes tie to one SQL Server and two Access sources. BuildResultSpecific reads
 * the related singletons and lists that these getters draw on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Garrora.ReportClasses;
using System.Drawing;
using Garrora.Data.X.Interfaces;

namespace Garrora.Data.X {
    #region Handwritten Parts

    public partial class XJob : XBase, IXClassifications, Garrora.Interfaces.IHasCloudStatus, IXPreloadNotes, Garrora.Interfaces.IPrintable, Garrora.Interfaces.INumberedDocument {

        /// <summary>
        /// Sums purchase-invoice item totals reached by walking job items, then their PO item
        /// linkers, then each PO item's PI item linkers. An item counts only when its purchase
        /// order is linked to this job and its purchase invoice is linked to that order. Each total
        /// is converted into the job's default currency before it is added. The result stays null
        /// rather than zero when nothing qualifies.
        /// </summary>
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.AVG, PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX, PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "PI Linked Items Total (via PO Items)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Custom, GarroraReportOptions.eUsage.ListsAndReports)]
        [XPropertyDependency("this", "DefaultCurrency")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "POLinkers", "POID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "POLinkers1", "POID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "POLinkers2", "POID")]
        public decimal? LinkedPIFromPOItemsTotalNativeCurrency {
            get {
                // The whole traversal runs only once per instance. Later reads return the stored
                // value, even a null one.
                if (!(LinkedPIFromPOItemsTotalNativeCurrency_CACHED)) {
                    // Starting at null rather than 0 lets reports tell "no linked purchase
                    // invoices" apart from a real zero total.
                    decimal? _ret = null;
                    if (JobItems != null) {
                        foreach (XJobItem ji in JobItems) {
                            if (ji.EffectivePOItemLinkers != null) {
                                foreach (XVPOItemLinker iu in ji.EffectivePOItemLinkers) {
                                    // The PO-level filter drops PO items whose purchase order is
                                    // not itself among this job's merged PO linkers, even when the
                                    // item is linked to a job item.
                                    if (EffectivePOLinkers != null && EffectivePOLinkers.Exists(o => o.POID == iu.PurchaseOrderItem.PurchaseOrderID) && iu.PurchaseOrderItem != null && iu.PurchaseOrderItem.EffectivePIItemLinkers != null && iu.PurchaseOrderItem.PurchaseOrder != null) {
                                        foreach (XVPIItemLinker pii in iu.PurchaseOrderItem.EffectivePIItemLinkers) {
                                            // The PI-level filter keeps an invoice item only when
                                            // its invoice is linked to the PO header as well as to
                                            // the PO item.
                                            if (pii.PurchaseInvoiceItem != null && pii.PurchaseInvoiceItem.PurchaseInvoice != null && iu.PurchaseOrderItem.PurchaseOrder.EffectivePILinkers.Exists(o => o.PIID == pii.PurchaseInvoiceItem.PurchaseInvoiceID)) {
                                                // Skips an item already registered under this column
                                                // name and PIItemID. The registration further down
                                                // records each item after its first count, so the
                                                // same item met again through another job item is
                                                // not re-added.
                                                if (!CustomValueRegistered("LinkedPIFromPOItemsTotalNativeCurrency", typeof(XPurchaseInvoiceItem), pii.PIItemID)) {

                                                    decimal val;
                                                    // A stored exchange rate of 0 is replaced by 1
                                                    // before conversion. For example, an invoice with
                                                    // rate 0 is converted as though its rate were 1.
                                                    decimal convertedExchangeRate = 1;
                                                    if (pii.PurchaseInvoiceItem.PurchaseInvoice.ExchangeRate != 0) {
                                                        convertedExchangeRate = pii.PurchaseInvoiceItem.PurchaseInvoice.ExchangeRate;
                                                    }

                                                    // Conversion needs both the invoice currency and the
                                                    // job's default currency. If either is missing, the
                                                    // raw invoice total is added in its own currency.
                                                    if (pii.PurchaseInvoiceItem.PurchaseInvoice.Currency != null && DefaultCurrency != null) {
                                                        val = Garrora.Utils.ConvertBetweenExchangeRates(pii.PurchaseInvoiceItem.Total, pii.PurchaseInvoiceItem.PurchaseInvoice.Currency.ID, convertedExchangeRate, DefaultCurrency.ID, DefaultCurrency.ExchangeRate);
                                                    } else {
                                                        val = pii.PurchaseInvoiceItem.Total;
                                                    }
                                                    // The first value replaces null and later values
                                                    // accumulate. For example, items worth 10 and 5.5
                                                    // give 15.5.
                                                    if (_ret.HasValue) {
                                                        _ret += val;
                                                    } else {
                                                        _ret = val;
                                                    }
                                                    const string columnName = "LinkedPIFromPOItemsTotalNativeCurrency";
                                                    // Records this item's converted value against the
                                                    // job and purchase-invoice-item types under the same
                                                    // column name that the lookup above checks.
                                                    RegisterCustomTotalValue(columnName, pii.PIItemID, val, typeof(XJob), typeof(XPurchaseInvoiceItem));
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    // The result is stored and flagged together, so a null total is also treated
                    // as computed.
                    _LinkedPIFromPOItemsTotalNativeCurrency = _ret;
                    LinkedPIFromPOItemsTotalNativeCurrency_CACHED = true;
                }
                return _LinkedPIFromPOItemsTotalNativeCurrency;
            }
        }

        /// <summary>
        /// Joins every project number that has a value, in linker order, using MULTIPLE_SEPARATOR.
        /// Linkers 12, (none) and 15 give "12", the separator, then "15". No projects give an empty
        /// string.
        /// </summary>
        [XGroupable]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, false, "Project(s)")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "ProjectLinkers", "ProjectNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "ProjectLinkers1", "ProjectNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "ProjectLinkers2", "ProjectNumber")]
        public string ProjectNumber {
            get {
                if (!(ProjectNumber_CACHED)) {
                    StringBuilder _ret = new StringBuilder();
                    if (EffectiveProjectLinkers != null) {
                        foreach (XVProjectLinker pl in EffectiveProjectLinkers) {
                            // The separator is added only once the builder already holds text, so
                            // the result never starts with one.
                            if (pl.ProjectNumber.HasValue)
                                _ret.Append(_ret.Length == 0 ? pl.ProjectNumber.ToString() : MULTIPLE_SEPARATOR + pl.ProjectNumber.ToString());
                        }
                    }
                    _ProjectNumber = _ret.ToString();
                    ProjectNumber_CACHED = true;
                }
                return _ProjectNumber;
            }
        }

        /// <summary>
        /// Collects the InvoiceID of every merged invoice linker in order, keeping duplicates.
        /// After the first read it is never null; it is an empty list when there are no linkers.
        /// </summary>
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", "InvoiceID")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", "InvoiceID")]
        public List<int> InvoiceIDs {
            get {
                if (!(InvoiceIDs_CACHED)) {
                    // The same list instance is cached and returned, so a caller that changes the
                    // returned list changes what later reads see.
                    _InvoiceIDs = new List<int>();
                    if (EffectiveInvoiceLinkers != null) {
                        for (Int32 i = 0; i < EffectiveInvoiceLinkers.Count; i++) {
                            _InvoiceIDs.Add(EffectiveInvoiceLinkers[i].InvoiceID);
                        }
                    }
                    InvoiceIDs_CACHED = true;
                }
                return _InvoiceIDs;
            }
        }

        /// <summary>
        /// Builds a comma-separated list with no spaces from every merged invoice linker. Invoice
        /// numbers 101 and 102 give "101,102". This differs from InvoiceNumber further down, which
        /// uses MULTIPLE_SEPARATOR.
        /// </summary>
        [GarroraReportOptions(true, false, "Invoice number(s)")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", "InvoiceNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", "InvoiceNumber")]
        public string InvoiceNumbers {
            get {
                if (!(InvoiceNumbers_CACHED)) {
                    StringBuilder _ret = new StringBuilder();
                    if (EffectiveInvoiceLinkers != null) {
                        for (Int32 i = 0; i < EffectiveInvoiceLinkers.Count; i++) {
                            // A comma follows every element except the last, so there is no
                            // trailing comma.
                            if (i < EffectiveInvoiceLinkers.Count - 1) {
                                _ret.Append(EffectiveInvoiceLinkers[i].InvoiceNumber.ToString() + ",");
                            } else {
                                _ret.Append(EffectiveInvoiceLinkers[i].InvoiceNumber.ToString());
                            }
                        }
                    }
                    _InvoiceNumbers = _ret.ToString();
                    InvoiceNumbers_CACHED = true;
                }
                return _InvoiceNumbers;
            }
        }

        /// <summary>
        /// This value is not cached; it is recomputed on each read. It is true when at least one
        /// merged invoice linker carries an invoice number.
        /// </summary>
        [GarroraReportOptions(true, false, "Invoiced")]
        [XGroupable()]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", "InvoiceNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", "InvoiceNumber")]
        public bool Invoiced {
            get {

                if (EffectiveInvoiceLinkers != null) {
                    return EffectiveInvoiceLinkers.FindAll(o => o.InvoiceNumber.HasValue).Count > 0;
                }
                return false;
            }
        }

        /// <summary>
        /// Joins only the linkers that have an invoice number, using MULTIPLE_SEPARATOR. Linkers
        /// without a number are skipped rather than printed.
        /// </summary>
        [XGroupable]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "InvoiceLinkers", "InvoiceNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers1", "InvoiceNumber")]
        [XPropertyDependency(Core.eDatabaseType.Access, "InvoiceLinkers2", "InvoiceNumber")]
        [GarroraReportOptions(true, false, "Inv No")]
        public string InvoiceNumber {
            get {
                if (!InvoiceNumber_CACHED) {
                    StringBuilder _ret = new StringBuilder();
                    if (EffectiveInvoiceLinkers != null) {
                        foreach (XVInvoiceLinker iL in EffectiveInvoiceLinkers) {
                            if (iL.InvoiceNumber.HasValue)
                                _ret.Append(_ret.Length == 0 ? iL.InvoiceNumber.ToString() : MULTIPLE_SEPARATOR + iL.InvoiceNumber.ToString());
                        }
                    }
                    _InvoiceNumber = _ret.ToString();
                    InvoiceNumber_CACHED = true;
                }
                return _InvoiceNumber;
            }
        }

        /// <summary>
        /// Returns a date only when every numbered invoice linker that has a date shares exactly
        /// one distinct date. Two invoices both dated the same day give that day. Two different
        /// dates, or no dates, give null.
        /// </summary>
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [GarroraReportOptions(true, false, "Invoice Date")]
        public DateTime? InvoiceDate {
            get {
                if (!InvoiceDate_CACHED) {
                    _InvoiceDate = null;
                    // The dictionary is used as a set of distinct dates. Key and value are the
                    // same date, and the ContainsKey check avoids a duplicate-key exception.
                    Dictionary<DateTime, DateTime> ds = new Dictionary<DateTime, DateTime>();
                    if (EffectiveInvoiceLinkers != null) {
                        foreach (XVInvoiceLinker iL in EffectiveInvoiceLinkers.FindAll(o => o.InvoiceNumber.HasValue)) {
                            if (iL.InvoiceDate.HasValue) {
                                if (!ds.ContainsKey(iL.InvoiceDate.Value)) {
                                    ds.Add(iL.InvoiceDate.Value, iL.InvoiceDate.Value);
                                }
                            }
                        }
                    }
                    if (ds.Count == 1) {
                        _InvoiceDate = ds.Values.ToList()[0];
                    }
                    InvoiceDate_CACHED = true;
                }
                return _InvoiceDate;
            }
        }

        /// <summary>
        /// The latest audit record is filled by precaching keyed on this job's SyncGUID. Its
        /// private setter means only the loading code assigns it.
        /// </summary>
        [XPrecachedObjectProperty("SyncGUID", "")]
        [XPropertyDependency("this", "SyncGUID")]
        public XSkynetAudit LatestSkynetAudit { get; private set; }

        [XPropertyDependency("this", "LatestSkynetAudit")]
        public TSkynetAudit.eActions LastSkyNetAuditAction {
            get {
                // With no audit record, the action reports Unknown instead of failing.
                if (LatestSkynetAudit != null)
                    return LatestSkynetAudit.Action;
                else
                    return TSkynetAudit.eActions.Unknown;
            }
        }

        [XPropertyDependency("this", "LatestSkynetAudit")]
        public string LastSkyNetAuditObjectVersionGuid {
            get {
                // With no audit record, the version GUID reads as an empty string.
                if (LatestSkynetAudit != null)
                    return LatestSkynetAudit.ObjectVersionGuid;
                else
                    return "";
            }
        }

        /// <summary>
        /// A left join on SyncGUID, so a job with no queue row leaves this property null.
        /// </summary>
        [XForeignKey("VJobHasQueued", "SyncGUID", "SyncGUID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public XVJobHasQueued JobHasQueued { get; private set; }

        [XPropertyDependency("JobHasQueued", "ID", "SyncGuid", "Count_ID")]
        public bool HasQueued {
            get {
                // True only when a queue row exists and its count is above zero. A row with a
                // count of 0 reads as not queued.
                return ((this.JobHasQueued != null) && (this.JobHasQueued.Count_ID > 0));
            }
        }

        /// <summary>
        /// Derives the cloud status on every read without caching. The attribute restricts it to
        /// SQL Server. The order of checks sets precedence: Queued first, then Sending, Deleted,
        /// Available or NeedsUpdating from the latest audit, and NotAvailable when there is no
        /// audit at all.
        /// </summary>
        [XLimitDatabaseTypes(Core.eDatabaseType.SQLServer)]
        [XPropertyDependency("this", "SyncVersionGUID", "HasQueued", "LastSkyNetAuditAction", "LastSkyNetAuditObjectVersionGuid")]
        public eSkynetStatus SkynetStatus {
            get {
                eSkynetStatus _ret = eSkynetStatus.Unknown;

                // Checking the queue first means a pending queue entry hides whatever the latest
                // audit says.
                if (this.HasQueued) {
                    _ret = eSkynetStatus.Queued;
                } else if (LatestSkynetAudit != null) {
                    if (LastSkyNetAuditAction == TSkynetAudit.eActions.InProgress) {
                        _ret = eSkynetStatus.Sending;
                    } else if (LastSkyNetAuditAction == TSkynetAudit.eActions.DeleteObject) {
                        _ret = eSkynetStatus.Deleted;
                    } else if (LastSkyNetAuditObjectVersionGuid == this.SyncVersionGUID) {
                        _ret = eSkynetStatus.Available;
                    } else {
                        _ret = eSkynetStatus.NeedsUpdating;
                    }
                } else {
                    _ret = eSkynetStatus.NotAvailable;
                }
                return _ret;
            }
        }

        [XGroupable()]
        [GarroraReportOptions(true, false, "Cloud Status")]
        [XPropertyDependency("this", "SkynetStatus")]
        public string SkynetStatusFriendly {
            get {
                // The mapping from status to display text is delegated to TJob, so the grouping
                // label matches whatever that method returns.
                return TJob.GetSkynetStatusFriendly(SkynetStatus);
            }
        }

        public string LastSkynetEngineer { get; set; }

        /// <summary>
        /// Zero or missing documents give an empty string, and one document gives its filename
        /// unchanged. Several give a count prefix followed by the joined filenames. Three
        /// documents, one without a filename, give "(x3) a", the separator, then "b".
        /// </summary>
        [XPropertyDependency("Documents", "ID", "Filename")]
        [GarroraReportOptions(true, false, "Documents")]
        public string DocumentsAsString {
            get {
                if (!DocumentsAsString_CACHED) {
                    if (Documents == null || Documents.Count == 0) {
                        _DocumentsAsString = "";
                    } else if (Documents.Count == 1) {
                        _DocumentsAsString = Documents[0].Filename;
                    } else {
                        StringBuilder _ret = new StringBuilder();
                        // The count in the prefix includes documents with empty filenames, even
                        // though those names are left out of the list.
                        _ret.Append("(x" + Documents.Count.ToString() + ") ");
                        // The first flag tracks whether a name has been written yet, so that
                        // skipped empty filenames cannot leave a leading separator.
                        bool first = true;
                        foreach (XDocument doc in Documents) {
                            if (!string.IsNullOrEmpty(doc.Filename)) {
                                _ret.Append(first ? doc.Filename : (MULTIPLE_SEPARATOR + doc.Filename));
                                first = false;
                            }
                        }
                        _DocumentsAsString = _ret.ToString();
                    }
                    DocumentsAsString_CACHED = true;
                }
                return _DocumentsAsString;
            }
        }

        #endregion

        /// <summary>
        /// True when any print record has the Printed type. If PrintRecords is null, the backing
        /// field keeps its current value and is still marked cached.
        /// </summary>
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Printed")]
        public bool IsPrinted {
            get {
                if (!IsPrinted_CACHED) {
                    if (PrintRecords != null) {
                        _IsPrinted = PrintRecords.Find(o => o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Printed) != null;
                    }
                    IsPrinted_CACHED = true;
                }
                return _IsPrinted;
            }
        }

        /// <summary>
        /// Only PdfAndEmailed records count as emailed. Plain PDF records do not set this flag.
        /// </summary>
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "Emailed")]
        public bool IsEmailed {
            get {
                if (!IsEmailed_CACHED) {
                    if (PrintRecords != null) {
                        _IsEmailed = PrintRecords.Find(o => o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.PdfAndEmailed) != null;
                    }
                    IsEmailed_CACHED = true;
                }
                return _IsEmailed;
            }
        }

        /// <summary>
        /// True when any print record has the Pdf type. It is cached in the same way as IsPrinted,
        /// including when the record list is null.
        /// </summary>
        [XPropertyDependency("PrintRecords", "PrintRecordType")]
        [GarroraReportOptions(true, false, "PDF")]
        public bool IsPDF {
            get {

                if (!IsPDF_CACHED) {
                    if (PrintRecords != null) {
                        _IsPDF = PrintRecords.Find(o => o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Pdf || o.PrintRecordType == Garrora.Printing.PrintEngine.TPrintRecordType.Pdf) != null;
                    }
                    IsPDF_CACHED = true;
                }
                return _IsPDF;
            }
        }

        /// <summary>
        /// Each classification object is precached from its matching ID property and read through
        /// the description and colour properties below.
        /// </summary>
        [XPrecachedObjectProperty("StatusClassificationID", "")]
        public XClassification StatusClassification { get; private set; }

        [XPrecachedObjectProperty("FaultCodeClassificationID", "")]
        public XClassification FaultCodeClassification { get; private set; }

        [XPrecachedObjectProperty("CategoryClassificationID", "")]
        public XClassification CategoryClassification { get; private set; }

        /// <summary>
        /// Returns the status classification's description, or an empty string when none is loaded.
        /// The widget-link attribute pairs a path prefix with StatusClassificationID.
        /// </summary>
        [XGroupable()]
        [Garrora.Attributes.RemoteWidgetLink("/Jobsheet/Index/Status-", "StatusClassificationID")]
        [GarroraReportOptions(true, false, "Status")]
        [XPropertyDependency("this", "StatusClassificationID", "StatusClassification")]
        public string StatusDescription {
            get {
                if (StatusClassification != null) {
                    return StatusClassification.Description;
                } else {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when no fault code classification is loaded.
        /// </summary>
        [XGroupable()]
        [Garrora.Attributes.RemoteWidgetLink("/Jobsheet/Index/FaultCode-", "FaultCodeClassificationID")]
        [GarroraReportOptions(true, false, "Fault Code")]
        [XPropertyDependency("this", "FaultCodeClassificationID", "FaultCodeClassification")]
        public string FaultCodeClassificationDescription {
            get {
                if (FaultCodeClassification != null) {
                    return FaultCodeClassification.Description;
                } else {
                    return "";
                }
            }
        }

        /// <summary>
        /// Returns an empty string rather than null when no category classification is loaded.
        /// </summary>
        [XGroupable()]
        [Garrora.Attributes.RemoteWidgetLink("/Jobsheet/Index/Category-", "CategoryClassificationID")]
        [GarroraReportOptions(true, false, "Category")]
        [XPropertyDependency("this", "CategoryClassificationID", "CategoryClassification")]
        public string CategoryString {
            get {
                if (CategoryClassification != null) {
                    return CategoryClassification.Description;
                } else {
                    return "";
                }
            }
        }

        /// <summary>
        /// Color.FromArgb(int) reads the stored integer as packed ARGB, so a stored value whose top
        /// byte is zero gives a fully transparent colour. With no category, the fallback is White.
        /// </summary>
        [XPropertyDependency("this", "CategoryClassificationID", "CategoryClassification")]
        public System.Drawing.Color CategoryColour {
            get {
                if (CategoryClassification != null) {
                    return Color.FromArgb(CategoryClassification.Colour);
                } else {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// Converts the fault code classification's stored colour in the same packed-ARGB way as
        /// the category colour, falling back to White.
        /// </summary>
        [XPropertyDependency("this", "FaultCodeClassificationID", "FaultCodeClassification")]
        public System.Drawing.Color FaultCodeColour {
            get {
                if (FaultCodeClassification != null) {
                    return Color.FromArgb(FaultCodeClassification.Colour);
                } else {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// Converts the status classification's stored colour in the same packed-ARGB way as the
        /// category colour, falling back to White.
        /// </summary>
        [XPropertyDependency("this", "StatusClassificationID", "StatusClassification")]
        public System.Drawing.Color StatusColour {
            get {
                if (StatusClassification != null) {
                    return Color.FromArgb(StatusClassification.Colour);
                } else {
                    return Color.White;
                }
            }
        }

        /// <summary>
        /// Comma-joins the service incident numbers of the merged SI linkers, skipping null
        /// numbers. When there are no linkers, the result is an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Service Incident Number(s)")]
        public string SINumbers {
            get {
                if (!SINumbers_CACHED) {
                    _SINumbers = string.Empty;
                    if (EffectiveSILinkers != null) {
                        StringBuilder _ret = new StringBuilder();
                        for (int i = 0; i < EffectiveSILinkers.Count; i++) {
                            if (EffectiveSILinkers[i].ServiceIncidentNumber != null) {
                                if (i < EffectiveSILinkers.Count - 1) {
                                    _ret.Append(EffectiveSILinkers[i].ServiceIncidentNumber.ToString() + ",");
                                } else {
                                    _ret.Append(EffectiveSILinkers[i].ServiceIncidentNumber.ToString());
                                }
                            }
                        }
                        _SINumbers = _ret.ToString();
                    }
                }
                return _SINumbers;
            }
        }

        /// <summary>
        /// Merges the three SI linker lists in a fixed order: SILinkers, then SILinkers1, then
        /// SILinkers2. The result is null only when all three are null. It is an empty list when
        /// they are loaded but empty.
        /// </summary>
        public List<XVSILinker> EffectiveSILinkers {
            get {
                if (!EffectiveSILinkers_CACHED) {
                    _EffectiveSILinkers = null;
                    // Creating the list only when at least one source exists keeps the
                    // null-versus-empty distinction that SINumbers tests.
                    if (SILinkers != null || SILinkers1 != null || SILinkers2 != null) {
                        _EffectiveSILinkers = new List<XVSILinker>();

                        if (SILinkers != null)
                            _EffectiveSILinkers.AddRange(SILinkers);
                        if (SILinkers1 != null)
                            _EffectiveSILinkers.AddRange(SILinkers1);
                        if (SILinkers2 != null)
                            _EffectiveSILinkers.AddRange(SILinkers2);
                    }
                    EffectiveSILinkers_CACHED = true;
                }
                return _EffectiveSILinkers;
            }
        }

        /// <summary>
        /// A left join that matches the linker view's ForeignTable and ForeignID columns, paired by
        /// the pipe, against a literal table marker and this job's ID.
        /// </summary>
        [XForeignKey("VSILinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVSILinker> SILinkers { get; private set; }

        [XForeignKey("VSILinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVSILinker> SILinkers1 { get; private set; }

        [XForeignKey("VSILinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[Job]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT)]
        public List<XVSILinker> SILinkers2 { get; private set; }


        /// <summary>
        /// Reads each named related singleton or list into this job. The names match the properties
        /// used above, such as JobHasQueued, the three InvoiceLinkers, POLinkers and PILinkers
        /// lists, Documents, PrintRecords and the SI linkers. The cached getters build their values
        /// from whatever these calls have loaded.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff) {

            ReadSingleton<XJob, XCompany>(path, stuff, "Company", true);
            ReadSingleton<XJob, XCompany>(path, stuff, "LocationCompany", true);
            ReadSingleton<XJob, XCompany>(path, stuff, "InvoiceCompany", true);
            ReadSingleton<XJob, XContact>(path, stuff, "ResponsibleContact", true);
            ReadSingleton<XJob, XContact>(path, stuff, "CreatedByContact", true);
            ReadSingleton<XJob, XUser>(path, stuff, "CreatedByUser", true);
            ReadSingleton<XJob, XAddress>(path, stuff, "LocationAddress", true);
            ReadSingleton<XJob, XVJobHasQueued>(path, stuff, "JobHasQueued", true);
            ReadSingleton<XJob, XServiceLevelAgreementInstance>(path, stuff, "ServiceLevelAgreementInstance", true);
            ReadList<XJob, XJobItem>(path, stuff, "JobItems", true);
            ReadList<XJob, XItemGroup>(path, stuff, "ItemGroups", true);
            ReadList<XJob, XEngineerPlanning>(path, stuff, "EngineerPlanning", true);
            ReadList<XJob, XClassificationLink>(path, stuff, "ClassificationLinks", true);
            // The three invoice linker lists are read separately, and EffectiveInvoiceLinkers
            // combines them for the invoice properties.
            ReadList<XJob, XVInvoiceLinker>(path, stuff, "InvoiceLinkers", true);
            ReadList<XJob, XVInvoiceLinker>(path, stuff, "InvoiceLinkers1", true);
            ReadList<XJob, XVInvoiceLinker>(path, stuff, "InvoiceLinkers2", true);
            ReadList<XJob, XVProjectLinker>(path, stuff, "ProjectLinkers", true);
            ReadList<XJob, XVProjectLinker>(path, stuff, "ProjectLinkers1", true);
            ReadList<XJob, XVProjectLinker>(path, stuff, "ProjectLinkers2", true);
            ReadList<XJob, XVQuoteLinker>(path, stuff, "QuoteLinkers", true);
            ReadList<XJob, XVQuoteLinker>(path, stuff, "QuoteLinkers1", true);
            ReadList<XJob, XVQuoteLinker>(path, stuff, "QuoteLinkers2", true);
            ReadList<XJob, XVPOLinker>(path, stuff, "POLinkers", true);
            ReadList<XJob, XVPOLinker>(path, stuff, "POLinkers1", true);
            ReadList<XJob, XVPOLinker>(path, stuff, "POLinkers2", true);
            ReadList<XJob, XVPILinker>(path, stuff, "PILinkers", true);
            ReadList<XJob, XVPILinker>(path, stuff, "PILinkers1", true);
            ReadList<XJob, XVPILinker>(path, stuff, "PILinkers2", true);
            ReadList<XJob, XVContractVisitLinker>(path, stuff, "ContractVisitLinkers", true);
            ReadList<XJob, XVContractVisitLinker>(path, stuff, "ContractVisitLinkers1", true);
            ReadList<XJob, XVContractVisitLinker>(path, stuff, "ContractVisitLinkers2", true);
            ReadList<XJob, XDocument>(path, stuff, "Documents", true);
            ReadList<XJob, XPrintRecord>(path, stuff, "PrintRecords", true);
            ReadList<XJob, XVSLAByCompanyAddressGrouping>(path, stuff, "ApplicableSLAs_EngPlanning", true);
            ReadList<XJob, XEquipmentLink>(path, stuff, "EquipmentLinks", true);
            ReadList<XJob, XNote>(path, stuff, "Notes_FORPRELOAD", true);
            // These three reads supply the sources that EffectiveSILinkers merges in this same
            // order.
            ReadList<XJob, XVSILinker>(path, stuff, "SILinkers", true);
            ReadList<XJob, XVSILinker>(path, stuff, "SILinkers1", true);
            ReadList<XJob, XVSILinker>(path, stuff, "SILinkers2", true);
        }

    }



}
