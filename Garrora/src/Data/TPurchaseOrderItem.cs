/*
 * Models one line of a purchase order: its product, quantity, pricing, tax, accounts coding and
 * delivery progress, plus the records linked to it. Most saved properties sit behind a setter that
 * first asks propertyChangeChecks, then writes the private field and calls afterPropertyChanged.
 * The cost and tax-rate setters also call RecalcTax, so the stored tax follows TotalNett. The
 * order, product, tax code and linked job, invoice and purchase invoice items load on first read
 * and stay behind boolean cache flags. The static GetList variants build SQL and pass every row
 * through GetList(parent, SQL), and UpdateSpecific and LoadDataSpecific map the properties to and
 * from the table's columns.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Interfaces;
using Garrora.Attributes;
using Garrora.Remote;
using System.Collections;
using Garrora.Utilities;
using Core.Exceptions;

namespace Garrora.Data
{
	/// <summary>
	/// A line is created in one of three ways: empty through the parameterless constructor, read by
	/// ID through the two-argument constructor, or filled from a query by GetList. LoadDataSpecific
	/// writes the private fields directly, so loading raises no change notifications and runs no
	/// tax recalculation.
	/// </summary>
	public class TPurchaseOrderItem : TBase, ISortableItem, IIsLinkable, IItem, IHasTaxCode, IHasSage50Project, IAmAListType, ISupportsPropertyChangeNotificationsV2, IHasPCNCalculatedFields
	{
        /// <summary>
        /// Public and not saved to the table. Both a load and a save that writes the row reset it
        /// to false, so while true it marks cost edits made since the line was last read or
        /// written. Changes to Quantity and TaxRate leave it as it is.
        /// </summary>
        public bool LastCostPropertiesEdited = false;

        /// <summary>
        /// Backing fields for the saved columns. Setters write them only after propertyChangeChecks
        /// passes, but LoadDataSpecific, Add, SetItemOrder and RecalcTax also write some of them
        /// directly, which skips those checks.
        /// </summary>
        int _PurchaseOrderID;
        string _PartReference;
        string _Description;
        int _LocationID;
        decimal _Quantity;
        int _UnitOfPurchase;
        /// <summary>
        /// TotalNett and TotalNettBeforeDiscount read this field directly rather than through the
        /// PriceEach getter.
        /// </summary>
        decimal _PriceEach;
        decimal _ItemOrder;
        /// <summary>
        /// Held as a percentage: TotalNett divides it by 100, so 12.5 takes twelve and a half
        /// percent off the nett.
        /// </summary>
        decimal _Discount;
        int _TaxCodeID;
        /// <summary>
        /// Also a percentage, divided by 100 in RecalcTax, so 20 means twenty percent.
        /// </summary>
        decimal _TaxRate;
        decimal _TaxAmount;
        decimal _TaxAmountNotRounded;
        int _ProductID;
        decimal _TotalStored;
        decimal _QuantityReceived;
        int _FYIForeignID;
        string _FYIForeignTable;
        string _SageNominalCode;
        int _AccountsDepartment;
        string _Sage200CostCentre;
        string _Sage200Dept;
        int _Sage50ProjectId;
        string _Sage50ProjectRef;
        string _Sage50ProjectCostCode;


        /// <summary>
        /// Resolved once, when the type is first used, from the metadata entry for this type. Every
        /// SQL builder below and the instance constructor use it.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPurchaseOrderItem)].DatabaseTable;
        /// <summary>
        /// Comes from the same metadata entry and reaches the base class through
        /// GetObjectFriendlyName.
        /// </summary>
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TPurchaseOrderItem)].FriendlyName;

        /// <summary>
        /// Returns the static FriendlyName, so every instance reports the same value.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get
            {
                return FriendlyName;
            }
        }

        /// <summary>
        /// Returns the static DatabaseTableName. The constructor also copies it into
        /// _databaseTableName.
        /// </summary>
        protected override string GetDatabaseTableName 
        {
            get
            {
                return DatabaseTableName;
            }
        }

        public int Sage50ProjectId
        {
            get
            {
                return _Sage50ProjectId;
            }
            set
            {
                // propertyChangeChecks gets the object, the old and new values and the plain
                // property name. Only a true result lets the field change and the notification
                // run, and the setters below repeat this pattern.
                if (propertyChangeChecks(
                           this, 
                           _Sage50ProjectId, 
                           value, 
                           "Sage50ProjectId"))
                {
                    _Sage50ProjectId = value;
                    // Inside a setter, GetCurrentMethod returns the accessor, so the name passed
                    // here is the accessor's name, such as set_Sage50ProjectId.
                    // propertyChangeChecks above gets the plain name instead.
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }   
            }
        }

        public string Sage50ProjectRef
        {
            get
            {
                return _Sage50ProjectRef;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _Sage50ProjectRef, 
                           value, 
                           "Sage50ProjectRef"))
                {
                    _Sage50ProjectRef = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string Sage50ProjectCostCode
        {
            get
            {
                return _Sage50ProjectCostCode;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _Sage50ProjectCostCode, 
                           value, 
                           "Sage50ProjectCostCode"))
                {
                    _Sage50ProjectCostCode = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The attribute ties this property to the column of the same name. UpdateSpecific writes
        /// that column from the backing field rather than from the getter.
        /// </summary>
        [DatabaseFieldName("Sage200CostCentre")]
        public string Sage200CostCentre
        {
            get
            {
                return _Sage200CostCentre;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _Sage200CostCentre, 
                           value, 
                           "Sage200CostCentre"))
                {
                    _Sage200CostCentre = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Saved and loaded through _Sage200Dept directly. Add fills it from settings in only one
        /// of its provider branches.
        /// </summary>
        [DatabaseFieldName("Sage200Dept")]
        public string Sage200Dept
        {
            get
            {
                return _Sage200Dept;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _Sage200Dept, 
                           value, 
                           "Sage200Dept"))
                {
                    _Sage200Dept = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [ObjectTree("Accounts Department", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "Accounts Department")]
        public int AccountsDepartment
        {
            get
            {
                return _AccountsDepartment;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _AccountsDepartment,
                            value,
                            "AccountsDepartment"))
                {
                    // The department is clamped to 0..999, so -5 is stored as 0 and 1500 is stored
                    // as 999. The clamp happens after propertyChangeChecks has seen the raw value.
                    if (value < 0)
                    {
                        value = 0;
                    }
                    else if (value > 999)
                    {
                        value = 999;
                    }
                    _AccountsDepartment = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Stored in the SageNominalCode2 column, the name both UpdateSpecific and LoadDataSpecific
        /// use. Add sets its default from the settings of the active accounts provider.
        /// </summary>
        [DatabaseFieldName("SageNominalCode2")]
        [GarroraReportOptions(true, false, "Nominal Code")]
        public string SageNominalCode
        {
            get
            {
                return _SageNominalCode;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _SageNominalCode, 
                           value, 
                           "SageNominalCode"))
                {
                    _SageNominalCode = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        // JOB ITEM LINK LIST -----------------------
        //
        public string JobItemsText
        {
            // Reading JobItems here may run the link lookup on first use, so this text property
            // can reach the database.
            get
            {
                // One linked job item shows its PO number, several show a count such as "(x3
                // items)", and none gives an empty string.
                if (JobItems.Count == 0) return "";
                else if (JobItems.Count == 1) return JobItems[0].FullPONumber;
                else return "(x" + JobItems.Count.ToString() + " items)";
            }
        }

        // INVOICE ITEMS TEXT -------------------
        //
        public string InvoiceItemsText
        {
            get
            {
                string IIText = "";
                return IIText;
            }
        }

        public string FullJobNumber
        {
            get
            {
                // Each linked job item adds its job's number as text, so duplicates are found by
                // string comparison. Reading JobItems may trigger the first link lookup.
                List<string> jobs = new List<string>();
                foreach (TJobItem ji in JobItems)
                {
                    if (ji.Job != null)
                    {
                        // Job numbers are listed once each, in the order first seen. Job items
                        // with no job are skipped.
                        if (!jobs.Contains(ji.Job.JobNumber.ToString()))
                        {
                            jobs.Add(ji.Job.JobNumber.ToString());
                        }
                    }

                }
                // Example: job items on jobs 101, 102 and 101 give the list 101, 102 and the text
                // "101, 102". A single job gives just its number, with no separator.
                if (jobs.Count == 0) return "";
                else if (jobs.Count == 1) return jobs[0];
                else
                {
                    string Jobs = "";
                    foreach (string j in jobs)
                    {
                        if (Jobs == "")
                        {
                            Jobs = j;
                        }
                        else
                        {
                            Jobs += ", " + j;
                        }
                    }
                    return Jobs;
                }
            }
        }

        // JOB ITEM LINK LIST -----------------------
        //
        [GarroraCacheFlag]
        private bool JobItems_CACHED = false;
        /// <summary>
        /// Holds the linked job items once JobItems has been read. The getter returns this same
        /// list, so a caller that adds to or removes from it changes the cached copy.
        /// </summary>
        private List<TJobItem> _JobItems;
        public List<TJobItem> JobItems
        {
            get
            {
                if (!JobItems_CACHED)
                {
                    _JobItems = new List<TJobItem>();
                    // This is cached after the first read. Links added later do not show until
                    // JobItems_CACHED is reset.
                    foreach (TBase ji in TLinker.GetListOfLinkedObjects(typeof(TJobItem), TLinker.eLinkDirection.ANY, this))
                    {
                        // Only TJobItem results are kept; any other type the linker returns is
                        // skipped.
                        if (ji is TJobItem)
                        {
                            // Links can be found in both directions, so the same job item may come
                            // back twice. The ID check keeps one copy of each.
                            if (_JobItems.Find(o => o.ID == ((TJobItem)ji).ID) == null)
                            {
                                _JobItems.Add((TJobItem)ji);
                            }
                        }
                    }
                    // The flag is set even when no links were found, so an empty result is not
                    // looked up again.
                    JobItems_CACHED = true;
                }
                return _JobItems;
            }
        }

        // INVOICE ITEM LINK LIST -----------------------
        //
        [GarroraCacheFlag]
        private bool InvoiceItems_CACHED = false;
        private List<TInvoiceItem> _InvoiceItems;
        /// <summary>
        /// Follows the JobItems pattern for linked invoice items: it searches every direction,
        /// removes duplicates by ID, caches the list and returns it by reference.
        /// </summary>
        public List<TInvoiceItem> InvoiceItems
        {
            get
            {
                if (!InvoiceItems_CACHED)
                {
                    _InvoiceItems = new List<TInvoiceItem>();
                    foreach (TBase ji in TLinker.GetListOfLinkedObjects(typeof(TInvoiceItem), TLinker.eLinkDirection.ANY, this))
                    {
                        if (ji is TInvoiceItem)
                        {
                            // Find scans the list built so far, so each result costs one pass over
                            // the items already kept.
                            if (_InvoiceItems.Find(o => o.ID == ((TInvoiceItem)ji).ID) == null)
                            {
                                _InvoiceItems.Add((TInvoiceItem)ji);
                            }
                        }
                    }
                    InvoiceItems_CACHED = true;
                }
                return _InvoiceItems;
            }
        }

        // PURCHASE INVOICE ITEM LINK LIST -----------------------
        //
        public string PurchaseInvoiceItemsText
        {
            get
            {
                string PIIText = "";
                // Reading the property fills the PurchaseInvoiceItems cache, which may query links
                // and the order. The value itself is discarded.
                _ = PurchaseInvoiceItems;

                return PIIText;
            }
        }

        public string PILinkInfo
        {
            get
            {
                // PurchaseInvoices is read up to three times here, but after the first read it
                // comes from its cache.
                string PILink = "";

                // One invoice shows its reference, several show a count such as "(x2)", and none
                // gives an empty string.
                if (PurchaseInvoices.Count == 1) PILink = PurchaseInvoices[0].InvoiceRef;
                else if (PurchaseInvoices.Count > 1) PILink = "(x" + PurchaseInvoices.Count.ToString() + ")";

                return PILink;
            }
        }

        [GarroraReportOptions(true, false, "Purchase Invoice Date")]
        public string PurchaseInvoiceDate
        {
            get
            {
                // Example: three linked invoices, one without a date, give the two dates in short
                // date form, joined by a comma and a space. If no invoice has a date, the result
                // is an empty string.
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // The list comes from PurchaseInvoices, so only invoices that passed the
                // PurchaseInvoiceItems filters appear.
                foreach (TPurchaseInvoice pi in PurchaseInvoices)
                {
                    // Invoices with no date are skipped. Dates are written in the short date
                    // format of the current culture.
                    if (pi.InvoiceDate != null)
                    {
                        if (sb.Length == 0)
                            sb.Append(pi.InvoiceDate.Value.ToString("d"));
                        else
                            sb.Append(", " + pi.InvoiceDate.Value.ToString("d"));
                    }
                }

                return sb.ToString();
            }
        }

        // PURCHASE INVOICE LIST -----------------------
        //
        [GarroraCacheFlag]
        public bool PurchaseInvoices_CACHED = false;
        /// <summary>
        /// The flag above is public, unlike the JobItems flag, so other code can clear it. Clearing
        /// it alone rebuilds this list from the already cached PurchaseInvoiceItems; it does not
        /// read the links again.
        /// </summary>
        private List<TPurchaseInvoice> _PurchaseInvoices;
        public List<TPurchaseInvoice> PurchaseInvoices
        {
            get
            {
                if (!PurchaseInvoices_CACHED)
                {
                    _PurchaseInvoices = new List<TPurchaseInvoice>();
                    foreach (TPurchaseInvoiceItem pii in PurchaseInvoiceItems)
                    {
                        // This gives one entry per distinct invoice, even when several invoice
                        // items on that invoice link to this line.
                        if (pii.PurchaseInvoice != null && _PurchaseInvoices.Find(o => o.ID == pii.PurchaseInvoice.ID) == null)
                        {
                            // The invoice object from the first matching item is kept. Later items
                            // on the same invoice match by ID and are skipped.
                            _PurchaseInvoices.Add(pii.PurchaseInvoice);
                        }
                    }
                    PurchaseInvoices_CACHED = true;
                }
                return _PurchaseInvoices;
            }
        }

        // STOCK ALLOCATION LIST ------------------
        //
        
        [GarroraCacheFlag]
        public bool GoodsInwardsTransactions_CACHED = false;
        /// <summary>
        /// Whatever the lookup returns is cached here and handed out by reference. The public flag
        /// above is the only way to force a new lookup.
        /// </summary>
        private List<TStockAllocation> _GoodsInwardsTransactions;
        public List<TStockAllocation> GoodsInwardsTransactions
        {
            get
            {
                if (!GoodsInwardsTransactions_CACHED)
                {
                    // One lookup, keyed by this line's ID. It is not repeated while the flag stays
                    // set.
                    _GoodsInwardsTransactions = TStockAllocation.GetGoodsInwardListForPOItem(ID);
                    GoodsInwardsTransactions_CACHED = true;
                }
                return _GoodsInwardsTransactions;
            }
        }

        // PURCHASE INVOICE ITEM LIST -----------------------
        //
        [GarroraCacheFlag]
        public bool PurchaseInvoiceItems_CACHED = false;
        /// <summary>
        /// Its public flag above is separate from the PurchaseInvoices flag, which is built from
        /// this list. Clearing only this one leaves PurchaseInvoices as it was.
        /// </summary>
        private List<TPurchaseInvoiceItem> _PurchaseInvoiceItems;
        public List<TPurchaseInvoiceItem> PurchaseInvoiceItems
        {
            get
            {
                if (!PurchaseInvoiceItems_CACHED)
                {
                    // Links are kept only when they point to a live invoice (not deleted or
                    // archived) that also belongs to this line's own order. With no order, the
                    // list stays empty.
                    var pis = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoiceItem), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    _PurchaseInvoiceItems = new List<TPurchaseInvoiceItem>();
                    // Reading PurchaseOrder may load the order, and the test below needs one.
                    // Without an order no link is kept, even though the link query above has
                    // already run.
                    if (PurchaseOrder != null)
                    {
                        foreach (TBase b in pis)
                        {
                            if (b is TPurchaseInvoiceItem pii)
                            {
                                // A RecordNotFoundException while reading an invoice, or the
                                // order's invoices, drops just that link. The loop carries on with
                                // the next one.
                                try
                                {
                                    if (pii.PurchaseInvoice != null && !pii.PurchaseInvoice.Deleted && !pii.PurchaseInvoice.Archived)
                                    {
                                        // The invoice must appear, by ID, in the order's own
                                        // PurchaseInvoices, so links to invoices raised against
                                        // other orders are dropped.
                                        if (PurchaseOrder.PurchaseInvoices.Find(z=>z.ID == pii.PurchaseInvoice.ID) != null)
                                        {
                                            _PurchaseInvoiceItems.Add(pii);
                                        }
                                    }
                                }
                                catch (RecordNotFoundException)
                                {

                                }
                            }
                        }
                    }
                    // Cached even when the order was missing, so a later change of order is not
                    // seen until this flag is cleared.
                    PurchaseInvoiceItems_CACHED = true;
                }
                return _PurchaseInvoiceItems;
            }
        }
        [PCNProperty(typeof(int), "Product Location", "LocationID", DropDownSpec = "PRODUCT_LOCATION_SELECT_BUTTON")]
        [PCNLookUpValue(typeof(TProductLocation), "Description")]
        public int LocationID
        {
            get
            {
                return _LocationID;
            }

            set
            {
                if (propertyChangeChecks(
                            this,
                            _LocationID,
                            value,
                            "LocationID"))
                {
                    _LocationID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public int FYIForeignID
        {
            get
            {
                return _FYIForeignID;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _FYIForeignID,
                            value,
                            "FYIForeignID"))
                {
                    _FYIForeignID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        public string FYIForeignTable
        {
            get
            {
                return _FYIForeignTable;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _FYIForeignTable,
                            value,
                            "FYIForeignTable"))
                {
                    _FYIForeignTable = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// A plain stored value: setting it runs no tax recalculation and leaves
        /// LastCostPropertiesEdited as it is. QtyNotReceived and the waiting-for-delivery queries
        /// compare it with Quantity.
        /// </summary>
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.None, "Qty Received", "QuantityReceived")]
        [ObjectTree("Qty Received", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Qty Received", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal QuantityReceived
        {
            get
            {
                return _QuantityReceived;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _QuantityReceived,
                            value,
                            "QuantityReceived"))
                {
                    _QuantityReceived = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Not written by UpdateSpecific or read by LoadDataSpecific, so it lives only on this
        /// instance and is lost when the line is loaded again.
        /// </summary>
        private decimal? _ReceivedToday;
        [ObjectTree("Qty Received Today", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public decimal? ReceivedToday
        {
            get
            {
                return _ReceivedToday;
            }
            // No propertyChangeChecks or notification runs here. Null fails the less-than test,
            // because a lifted comparison with null is false, so null is stored as null; -3 is
            // stored as 0.
            set
            {
                // don't let it go negative
                if (value < 0) _ReceivedToday = 0;
                else _ReceivedToday = value;
            }
        }
        /// <summary>
        /// Example: 10 ordered and 4 received gives 6 still to come.
        /// </summary>
        public decimal QtyNotReceived
        {
            get
            {
                // This can go negative when more has been received than was ordered.
                return (Quantity - QuantityReceived);
            }
        }

        public decimal TotalStored
        {
            get
            {
                return _TotalStored;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _TotalStored,
                            value,
                            "TotalStored"))
                {
                    _TotalStored = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This setter does not clear PurchaseOrder_CACHED. Once PurchaseOrder has been read,
        /// changing the ID keeps the earlier order until that flag is reset; the ProductID setter,
        /// by contrast, clears its own cache.
        /// </summary>
        public int PurchaseOrderID
        {
            get
            {
                return _PurchaseOrderID;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _PurchaseOrderID,
                            value,
                            "PurchaseOrderID"))
                {
                    _PurchaseOrderID = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Shown as Part Ref in lists and reports. PartRef and DisplayName both read it.
        /// </summary>
        [DatabaseFieldName("PartReference")]
        [GarroraReportOptions(true, true, "Part Ref")]
        [RemoteFieldListDefinition("Part Ref", "")]
        [ObjectTree("Part Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string PartReference
        {
            get
            {
                return _PartReference;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _PartReference, 
                           value, 
                           "PartReference"))
                {
                    _PartReference = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// An alias that forwards both ways to PartReference, so its setter goes through the same
        /// checks and notification.
        /// </summary>
        public string PartRef
        {
            get
            {
                return PartReference;
            }
            set
            {
                PartReference = value;
            }
        }

        /// <summary>
        /// Example: part AB-1 with plain description Bracket gives "AB-1 - Bracket". With no part
        /// reference, the result is just "Bracket".
        /// </summary>
        public override string DisplayName
        {
            get
            {
                string dn = "";
                if (!string.IsNullOrEmpty(this.PartRef))
                {
                    dn += this.PartRef + " - ";
                }
                // Description_PlainText may run the plain-text conversion on its first read after
                // Description changes.
                dn += this.Description_PlainText;
                return dn;
            }
        }

        /// <summary>
        /// Holds the HTML form, which is saved to and loaded from the Description_HTML column. The
        /// getter turns a null field into an empty string.
        /// </summary>
        public string Description
        {
            get
            {
                if (_Description == null)
                    return "";
                
                return _Description;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _Description, 
                           value, 
                           "Description"))
                {
                    // Only the HTML field changes here; the formatted copy keeps its old value.
                    _Description = value;
                    // The plain text is derived from Description, so its cache is cleared when
                    // Description changes.
                    Description_PlainText_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Description (Plain Text)")]
        [RemoteFieldListDefinition("Description", "")]
        [ObjectTree("Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Description_PlainText
        {
            get
            {
                // The cache field and its flag both go by ref, so the shared helper can store its
                // result and set the flag. The Description setter clears that flag to force a new
                // pass.
                return GetPlainText(Description, Description_Formatted, ref _Description_PlainText, ref Description_PlainText_CACHED);
            }
            set
            {
                // The check compares the new text with the HTML field, not with the current plain
                // text, and reports the change under the Description_PlainText name.
                if (propertyChangeChecks(
                     this,
                     _Description,
                     value,
                     "Description_PlainText"))
                {
                    // Setting the plain text overwrites the HTML and formatted copies with the
                    // same text and marks the cache as valid, so no conversion runs afterwards.
                    _Description = value;
                    _Description_Formatted = value;
                    _Description_PlainText = value;
                    Description_PlainText_CACHED = true;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The cached plain text. It is valid only while Description_PlainText_CACHED is true.
        /// </summary>
        private string _Description_PlainText;
        [GarroraCacheFlag]
        private bool Description_PlainText_CACHED = false;
        private string _Description_Formatted;
        /// <summary>
        /// Saved and loaded in its own column and passed to GetPlainText. This setter leaves
        /// Description_PlainText_CACHED as it is, so any plain text already cached stays until
        /// Description is set.
        /// </summary>
        public string Description_Formatted
        {
            get
            {
                return _Description_Formatted;
            }
            set
            {
                if (propertyChangeChecks(this, _Description_Formatted, value, "Description_Formatted"))
                {
                    _Description_Formatted = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Setting a product ID copies no product details, such as part reference, description or
        /// price, into the line. It only changes the ID and drops the cached Product.
        /// </summary>
        [PCNProperty(typeof(int), "Product", "ProductID", DropDownSpec = "PRODUCT_SELECT_BUTTON")]
        [PCNLookUpValue(typeof(TProduct), "Description")]
        public int ProductID
        {
            get
            {
                return _ProductID;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _ProductID,
                            value,
                            "ProductID"))
                {
                    _ProductID = value;
                    // This drops the cached product so the next read loads the new ID.
                    Product_CACHED = false;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The cached order: the already loaded parent, an order read by ID, or null.
        /// </summary>
        private TPurchaseOrder _PurchaseOrder;
        /// <summary>
        /// The flag is public, and the PurchaseOrderID setter does not reset it, so clearing it
        /// after changing the ID is up to the caller.
        /// </summary>
        [GarroraCacheFlag]
        public bool PurchaseOrder_CACHED = false;
        [ObjectTree("Purchase Order", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TPurchaseOrder PurchaseOrder
        {
            get
            {
                if (!PurchaseOrder_CACHED)
                {
                    // A parent order that is already loaded is preferred over reading one from the
                    // database. A missing order, or a PurchaseOrderID of 0 or less, gives null and
                    // the result is still cached.
                    if (this.ParentObject != null && ParentObject is TPurchaseOrder)
                    {
                        _PurchaseOrder = (TPurchaseOrder)ParentObject;
                    }
                    else if (this.PurchaseOrderID > 0)
                    {
                        try
                        {
                            // A missing record is caught and cached as null. Any other exception
                            // from the read reaches the caller and leaves the flag unset, so the
                            // next read tries again.
                            _PurchaseOrder = new TPurchaseOrder(this.PurchaseOrderID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                            _PurchaseOrder = null;
                        }
                    }
                    else
                    {
                        _PurchaseOrder = null;
                    }
                    PurchaseOrder_CACHED = true;
                }
                return _PurchaseOrder;
            }
        }

        /// <summary>
        /// Like the other order-based columns below, this reads PurchaseOrder, so the first of them
        /// to run may load the order. Each gives an empty string or null when there is no order.
        /// </summary>
        [GarroraReportOptions(true, false, "Required By")]
        public string RequiredBy
        {
            get
            {
                if (PurchaseOrder != null)
                    return PurchaseOrder.RequiredBy;
                else
                    return "";
            }
        }

        [GarroraReportOptions(true, true, "Supplier")]
        public string CompanyName
        {
            get
            {
                if (Company == null)
                    return "";
                else
                    return Company.DisplayName;
            }
        }

        /// <summary>
        /// Taken from the order, not from the product. It is null when the order is missing or has
        /// no company.
        /// </summary>
        public TCompany Company
        {
            get
            {
                TCompany c = null;

                if (PurchaseOrder != null)
                    c = PurchaseOrder.Company;

                return c;
            }
        }

        [GarroraReportOptions(true, true, "PO No (prefixed)")]
        public string FullPONum
        {
            get
            {
                if (PurchaseOrder == null)
                    return "";
                else
                    return PurchaseOrder.FullPONumber;
            }
        }

        /// <summary>
        /// Returns null, not 0, when there is no order.
        /// </summary>
        [GarroraReportOptions(true, true, "PO No")]
        public int? PONum
        {
            get
            {
                if (PurchaseOrder == null)
                    return null;
                else
                    return PurchaseOrder.PONumber;
            }
        }

        /// <summary>
        /// Reads CompanyName from the order, while the Supplier column above goes through
        /// Company.DisplayName.
        /// </summary>
        [GarroraReportOptions(true, false, "Supplier")]
        public string SupplierName
        {
            get
            {
                if (PurchaseOrder == null)
                    return "";
                else
                    return PurchaseOrder.CompanyName;
            }
        }

        [GarroraReportOptions(true, false, "PO Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? PODate
        {
            get
            {
                if (PurchaseOrder == null)
                    return null;
                else
                    return PurchaseOrder.OrderDate;
            }
        }

        /// <summary>
        /// Empty when ProductID is 0 or less or the product cannot be found.
        /// </summary>
        [GarroraReportOptions(true, false, "Product Code")]
        public string ProductCode
        {
            get
            {
                if (Product == null)
                    return "";
                else
                    return Product.ProductCode;
            }
        }

        private TProduct _Product;
        [GarroraCacheFlag]
        public bool Product_CACHED = false;

        [ObjectTree("Product", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TProduct Product
        {
            get
            {
                if (!Product_CACHED)
                {
                    // The field is cleared first, so a failed or skipped read leaves null rather
                    // than the previous product.
                    _Product = null;
                    if (this.ProductID > 0)
                    {
                        try
                        {
                            // A missing product is swallowed and cached as null. Other exceptions
                            // leave the flag unset and reach the caller.
                            _Product = new TProduct(this.ProductID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {

                        }
                    }
                    Product_CACHED = true;
                }
                return _Product;
            }
        }

        public int TaxCodeID
        {
            get
            {
                return _TaxCodeID;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _TaxCodeID,
                            value,
                            "TaxCodeID"))
                {
                    // propertyChangeChecks may still pass when the value is unchanged, so the tax
                    // code is only re-read when the ID actually differs. This keeps a TaxRate
                    // edited by hand from being overwritten.
                    bool changed = _TaxCodeID != value;
                    _TaxCodeID = value;
                    // The TaxCode cache is cleared whenever the check passes, even for the same
                    // ID, so its next read goes back to the database.
                    TaxCode_CACHED = false;
                    if (changed)
                    {
                        try
                        {
                            // If the code is not found, TaxRate keeps its old value and the new
                            // TaxCodeID is still stored.
                            TTaxCode tc = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE);
                            // Setting TaxRate runs RecalcTax, so a new tax code also refreshes
                            // TaxAmount.
                            TaxRate = tc.TaxRate;
                        }
                        catch (RecordNotFoundException)
                        {

                        }
                    }
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Percent, "Discount", "Discount")]
        [ObjectTree("Discount", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Percent)]
        public decimal Discount
        {
            get
            {
                return _Discount;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _Discount,
                            value,
                            "Discount"))
                {
                    LastCostPropertiesEdited = true;
                    _Discount = value;
                    // Example: a nett before discount of 29.97 with a discount of 12.5 becomes
                    // 26.22, and tax at a rate of 20 falls to 5.24.
                    RecalcTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Setting the rate recomputes both tax fields but leaves TaxCodeID alone, so a rate typed
        /// in by hand can differ from the code's own rate.
        /// </summary>
        public decimal TaxRate
        {
            get
            {
                return _TaxRate;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _TaxRate,
                            value,
                            "TaxRate"))
                {
                    _TaxRate = value;
                    RecalcTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The setter is public, but any later change to quantity, unit, price, discount or rate
        /// runs RecalcTax, which overwrites a value set here.
        /// </summary>
        [PCNProperty(typeof(decimal), "Tax Amount", "TaxAmount", DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [ObjectTree("Tax Amount", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public decimal TaxAmount
        {
            get
            {
                return _TaxAmount;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _TaxAmount,
                            value,
                            "TaxAmount"))
                {
                    _TaxAmount = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// The tax to six decimals, kept beside TaxAmount. RecalcTax writes the field directly, so
        /// this setter's check and notification run only when other code sets it.
        /// </summary>
        public decimal TaxAmountNotRounded
        {
            get
            {
                return _TaxAmountNotRounded;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _TaxAmountNotRounded,
                            value,
                            "TaxAmountNotRounded"))
                {
                    _TaxAmountNotRounded = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Discount Amount", "DiscountAmount")]
        [ObjectTree("Discount Amount", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal DiscountAmount
        {
            get
            {
                if (Discount > 0)
                {
                    // This rounds the rounded base times the percentage on its own, so it can
                    // differ by a penny from TotalNettBeforeDiscount - TotalNett, which rounds
                    // only once at the end. A discount of zero or less returns 0 here, but
                    // TotalNett still applies a negative discount as a surcharge.
                    return Rounding.Round(TotalNettBeforeDiscount * Discount / 100);
                }
                else
                {
                    return 0;
                }
            }
        }
        private TTaxCode _TaxCode;
        [GarroraCacheFlag]
        public bool TaxCode_CACHED = false;
        public TTaxCode TaxCode
        {
            get
            {
                if (!TaxCode_CACHED)
                {
                    _TaxCode = null;
                    try
                    {
                        // A TaxCodeID of 0 or less leaves the result null without a read.
                        if (this.TaxCodeID > 0)
                        {
                            // This reads with Archived, so a line still resolves a tax code that
                            // has since been archived.
                            _TaxCode = new TTaxCode(this.TaxCodeID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {

                    }

                    TaxCode_CACHED = true;
                }
                return _TaxCode;
            }
        }

        /// <summary>
        /// Example: with a unit of 12 and a price of 24.00 per unit, a quantity of 36 gives 36 / 12
        /// * 24.00 = 72.00.
        /// </summary>
        [PCNProperty(typeof(int), "Unit of Purchase", "UnitOfPurchase")]
        [ObjectTree("Unit Of Purchase", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public int UnitOfPurchase
        {
            get
            {
                // Values of zero or less read back as 1, so the division in TotalNett and
                // TotalNettBeforeDiscount can never divide by zero.
                if (_UnitOfPurchase <= 0) return 1;
                else return _UnitOfPurchase;
            }
            set
            {
                // This is clamped before propertyChangeChecks, so setting 0 when the stored value
                // is already 1 is not treated as a change.
                if (value <= 0) value = 1;

                if (propertyChangeChecks(
                            this,
                            _UnitOfPurchase,
                            value,
                            "UnitOfPurchase"))
                {
                    LastCostPropertiesEdited = true;
                    _UnitOfPurchase = value;
                    RecalcTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Changing quantity recalculates tax but does not set LastCostPropertiesEdited, unlike
        /// price, unit and discount.
        /// </summary>
        [PCNProperty(typeof(int), "Quantity", "Quantity")]
        [ObjectTree("Quantity", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Qty", GarroraReportOptions.eDisplayFormat.None, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [RemoteFieldListDefinition("Qty", "")]
        public decimal Quantity
        {
            get
            {
                return _Quantity;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _Quantity,
                            value,
                            "Quantity"))
                {
                    _Quantity = value;
                    RecalcTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// This runs from the Quantity, UnitOfPurchase, PriceEach, Discount and TaxRate setters.
        /// Any new input to TotalNett must also call it, or the stored tax will go stale.
        /// </summary>
        private void RecalcTax()
        {
            // Tax is worked out on the discounted nett. The 6dp value is kept so tax summed over
            // many lines can be rounded once. Example: nett 26.22 at rate 20 gives 5.244000
            // unrounded and 5.24 rounded.
            _TaxAmountNotRounded = Rounding.Round(TotalNett * TaxRate / 100, 6);
            // This goes through the TaxAmount setter, so the rounded tax also raises a change
            // notification. The unrounded field above is written directly and raises none.
            TaxAmount = Rounding.Round(_TaxAmountNotRounded, 2);
        }

        /// <summary>
        /// TotalGross converted to the default currency, using the order's currency ID and
        /// ExchangeRate against the default currency's ID and rate.
        /// </summary>
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Gross (Native)", "TotalGrossNativeCurrency")]
        [ObjectTree("Total Gross (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalGrossNativeCurrency
        {
            get
            {
                if (PurchaseOrder != null && PurchaseOrder.Currency != null)
                {
                    // The rate conversion is only made when the order has a currency. With no
                    // order, or no currency, the line amount is returned as it stands, in the
                    // order's own currency.
                    return Utils.ConvertBetweenExchangeRates(this.TotalGross, PurchaseOrder.CurrencyID, PurchaseOrder.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
                else
                    return TotalGross;
            }
        }
        /// <summary>
        /// Grosss use the rounded tax amounts to 2dp.
        /// </summary>
        public decimal TotalGross
        {
            get
            {
                // The nett is already rounded to 2dp and the tax is the 2dp TaxAmount, so the
                // gross always has 2dp. It is not nett + TaxAmountNotRounded.
                return TotalNett + TaxAmount;
            }
        }

        [ObjectTree("Total Nett (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Nett (Native)", "TotalNettNativeCurrency")]
        [GarroraReportOptions(true, true, "Total Nett", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        public decimal TotalNettNativeCurrency
        {
            get
            {
                // The same test and conversion as the gross version, applied to TotalNett.
                if (PurchaseOrder != null && PurchaseOrder.Currency != null)
                {
                    return Utils.ConvertBetweenExchangeRates(this.TotalNett, PurchaseOrder.CurrencyID, PurchaseOrder.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
                else
                    return TotalNett;
            }
        }

        public string TotalNettFormatted
        {
            get
            {
                // With no order currency, this uses decimal.ToString with the current culture.
                // With one, the currency's DisplayFormat string is passed as the format.
                string formatted = TotalNett.ToString();
                if (PurchaseOrder != null && PurchaseOrder.Currency != null)
                {
                    formatted = TotalNett.ToString(PurchaseOrder.Currency.DisplayFormat);
                }
                return formatted;
            }
        }

        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Nett Before Discount (Native)", "TotalNettBeforeDiscountNativeCurrency")]
        [ObjectTree("Total Nett Before Discount (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalNettBeforeDiscountNativeCurrency
        {
            get
            {
                if (PurchaseOrder != null && PurchaseOrder.Currency != null)
                {
                    return Utils.ConvertBetweenExchangeRates(this.TotalNettBeforeDiscount, PurchaseOrder.CurrencyID, PurchaseOrder.ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
                else
                    return TotalNettBeforeDiscount;
            }
        }

        public decimal TotalNettBeforeDiscount
        {
            get
            {
                // Nett before discount, rounded to 2dp: Quantity is divided by UnitOfPurchase
                // first, so PriceEach is the price of one whole unit of purchase. Example:
                // quantity 5, unit 2, price 10.00 gives 5 / 2 * 10.00 = 25.00.
                return Rounding.Round(Quantity / (decimal)UnitOfPurchase * this._PriceEach, 2);
            }
        }

        public decimal TotalNett
        {
            get
            {
                // Same base as TotalNettBeforeDiscount, but left unrounded so the discount is
                // taken from the exact value and only the result is rounded to 2dp.
                decimal ToNett = Quantity / (decimal)UnitOfPurchase * this._PriceEach;

                //discount
                decimal discount = ToNett / 100 * this._Discount;

                // Example: quantity 3, unit 1, price 9.99 and discount 12.5 give 29.97 less
                // 3.74625 = 26.22375, rounded to 26.22. A discount of -10 gives 29.97 + 2.997 =
                // 32.967, rounded to 32.97.
                return Rounding.Round(ToNett - discount, 2);
            }
        }

        /// <summary>
        /// The price of one whole unit of purchase, as TotalNett uses it. Changing it marks the
        /// line as cost-edited and recomputes tax.
        /// </summary>
        [PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Price Each", "PriceEach")]
        [ObjectTree("Price Each", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal PriceEach
        {
            get
            {
                return _PriceEach;
            }
            set
            {
                if (propertyChangeChecks(
                            this,
                            _PriceEach,
                            value,
                            "PriceEach"))
                {
                    LastCostPropertiesEdited = true;
                    _PriceEach = value;
                    RecalcTax();
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// An alias that forwards both ways to PriceEach, so the same checks, flag and tax
        /// recalculation apply.
        /// </summary>
        public decimal Price
        {
            get
            {
                return PriceEach;
            }
            set
            {
                PriceEach = value;
            }
        }

        /// <summary>
        /// A decimal position. GroupAndItemOrder returns it unchanged.
        /// </summary>
        public decimal ItemOrder
        {
            get
            {
                return _ItemOrder;
            }
            set
            {
                if (propertyChangeChecks(
                           this, 
                           _ItemOrder, 
                           value, 
                           "ItemOrder"))
                {
                    _ItemOrder = value;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }
        }
        public void SetItemOrder(decimal value)
        {
            // This bypasses the change checks and notifications, and does not mark the line as
            // changed.
            _ItemOrder = value;
        }
        /// <summary>
        /// Always empty, and GroupAndItemOrder below adds nothing to ItemOrder.
        /// </summary>
        public string ItemGroupName
        {
            get
            {
                return "";
            }
        }

        public decimal GroupAndItemOrder
        {
            get
            {
                return ItemOrder;
            }
        }

        /// <summary>
        /// -1 with eReadOptions.none gives a blank line with no database read, which GetList then
        /// fills from each row.
        /// </summary>
        public TPurchaseOrderItem()
            : this (-1, eReadOptions.none)
        { }

        public TPurchaseOrderItem(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
		{
            // Copied into the instance before ReadDatabase runs. Only an ID above 0 causes a read.
            this._databaseTableName = DatabaseTableName;
			if (ItemID > 0)
				ReadDatabase();
		}

        public override TBase Root
        {
            get 
            { 
                // Passes TPurchaseOrder to FindRoot, naming the order as the root type for this
                // line.
                return FindRoot(typeof(TPurchaseOrder)); 
            }
        }

        public override void Add()
        {
            // The parameterless form always passes true for CreateDraft.
            Add(true);
        }

        public override void Add(bool CreateDraft)
        {
            // The base Add runs first, and the defaults below are applied after it.
            base.Add(CreateDraft);

            // Quantity is set directly, without a change notification or tax recalc. This is fine
            // while the price is still zero.
            this._Quantity = 1;
            // The nominal defaults depend on the accounts provider. Only Sage 200 is gated on the
            // integration being enabled, and also sets a cost centre and department.
            if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
            {
                // These go through the normal setters, so each one runs propertyChangeChecks and
                // raises its notification, unlike _Quantity above.
                this.SageNominalCode = Settings.Accounts.Sage200.MaterialsPurchaseNominal;
                this.Sage200CostCentre = Settings.Accounts.Sage200.MaterialsPurchaseNominalCC;
                this.Sage200Dept = Settings.Accounts.Sage200.MaterialsPurchaseNominalDept;
            }

            else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
            {
                this.SageNominalCode = Settings.Accounts.Xero.MaterialsPurchaseNominal;
            }
            else
            {
                // Reached for every other provider. It is also reached when integration is off,
                // even if the provider matches the first branch, because the second test does not
                // match that provider.
                this.SageNominalCode = Settings.Accounts.SageL50.MaterialsPurchaseNominal;
            }
        }

        public TPurchaseOrderItem CloneShallow()
        {
            // A memberwise copy shares the cached lists and the parent objects with the original.
            return this.MemberwiseClone() as TPurchaseOrderItem;
        }

        public static List<TPurchaseOrderItem> GetList()
        {
            // 1=1 gives the where clause a condition for the {!dad} fragment to follow, as it
            // follows one in the other queries here.
            string SQL = Sql.Format("select * from {0} where 1=1 {!dad}", DatabaseTableName);
            return GetList(null, SQL);
        }

        /// <summary>
        /// Passing both dates results in finding POI's with a PO date within the start and end dates.
        /// Passing only the first date results in finding POI's with a PO dated after the startPODate.
        /// When no dates are passed, all POI entries are returned.
        /// </summary>
        /// <param name="startPODate"></param>
        /// <param name="endPODate"></param>
        public static List<TPurchaseOrderItem> GetListWaitingForDelivery(DateTime? startPODate = null, DateTime? endPODate = null)
        {
            string orderNotDeleted, sql;

            if (startPODate.HasValue)
            {
                // The current database configuration formats the date, and the result is joined
                // into the SQL text.
                string startPODate_SQL = TContext.Current.DbConfig.CurrDb.FormatDate(startPODate.Value);
                // Both bounds are inclusive (>= and <=), compared against the order's OrderDate.
                string podateFilter = "[PurchaseOrder].[OrderDate] >= " + startPODate_SQL;

                if (endPODate.HasValue)
                {
                    string endPODate_SQL = TContext.Current.DbConfig.CurrDb.FormatDate(endPODate.Value);
                    podateFilter += " AND [PurchaseOrder].[OrderDate] <= " + endPODate_SQL;
                }

                // Both the order and its line must pass the {!dad} filter, so lines on removed
                // orders are left out even when the line itself is still live.
                orderNotDeleted = Sql.Format("{!dad}", true, TPurchaseOrder.DatabaseTableName);
                string notDeleted = Sql.Format("{!dad}", true, DatabaseTableName);

                // Lines count as awaiting delivery when received < ordered, or when nothing has
                // been recorded as received and the quantity is positive. With only an end date,
                // the end date is ignored and all dates are returned.
                sql = Sql.Format("select * from {0} INNER JOIN {1} ON {1}.[ID]={0}.[PurchaseOrderID] where (" + podateFilter + ") AND (([QuantityReceived] < [Quantity]) OR ([QuantityReceived] IS NULL AND ([Quantity] > 0))) " + orderNotDeleted + " " + notDeleted,
                    true, TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable, DatabaseTableName, TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable);
            }
            else
            {
                // Without a start date the date filter is dropped entirely, and only the delivery
                // test and the {!dad} filters on both tables remain.
                orderNotDeleted = Sql.Format("{!dad}", true, TPurchaseOrder.DatabaseTableName);
                string notDeleted = Sql.Format("{!dad}", true, DatabaseTableName);

                sql = Sql.Format("select * from {0} INNER JOIN {1} ON {1}.[ID]={0}.[PurchaseOrderID] where (([QuantityReceived] < [Quantity]) OR ([QuantityReceived] IS NULL AND ([Quantity] > 0))) " + orderNotDeleted + " " + notDeleted, 
                    true, TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable, DatabaseTableName, TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable);
            }

            // GetList gets no parent here, so each line reads its own PurchaseOrder by ID when
            // first asked.
            return GetList(null, sql);
        }

        /// <summary>
        /// Get a list of POItems that are still waiting for delivery, but match a specific product.
        /// Only returns items placed on non-deleted Purchase Orders.
        /// </summary>
        /// <param name="productID"></param>
        /// <returns></returns>
        public static List<TPurchaseOrderItem> GetListWaitingForDeliveryForProductID(int productID)
        {
            // The product filter joins the same delivery test and {!dad} filters on both tables
            // that the date-based query uses.
            string orderNotDeleted = Sql.Format("{!dad}", true, TPurchaseOrder.DatabaseTableName);
            string notDeleted = Sql.Format("{!dad}", true, DatabaseTableName);

            string sql = Sql.Format("select * from {0} INNER JOIN {1} ON {1}.[ID]={0}.[PurchaseOrderID] where {0}.[ProductID]={2} AND (([QuantityReceived] < [Quantity]) OR ([QuantityReceived] IS NULL AND ([Quantity] > 0))) " + orderNotDeleted + " " + notDeleted,
                true, TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable, DatabaseTableName, TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable, productID);

            return GetList(null, sql);
        }

        public static List<TPurchaseOrderItem> GetListWaitingForDelivery(int POID)
        {
            // This uses the same waiting-for-delivery test as above, but for a single order only,
            // with no order-table join.
            string SQL = Sql.Format("select * from {0} where {0}.[PurchaseOrderID]={1} AND (([QuantityReceived] < [Quantity]) OR ([QuantityReceived] IS NULL AND ([Quantity] > 0))) {!dad}", DatabaseTableName, POID);
            // The {!dad} filter here covers only the line table, since no order table is joined.
            return GetList(null, SQL);
        }

        public static List<TPurchaseOrderItem> GetList(int parentObjectID)
        {
            // No parent is attached, so each line later loads its order by PurchaseOrderID, and
            // CheckPrivilgesOnPropertyChange finds no ParentObject to test.
            string SQL = Sql.Format("select * from {0} where [PurchaseOrderID]={1} {!dad}", DatabaseTableName, parentObjectID);
            return GetList(null, SQL);
        }

        public static List<TPurchaseOrderItem> GetList(TBase parentObject)
        {
            // A null parentObject throws when its ID is read. Each line gets this parent, so
            // PurchaseOrder returns it without a read and edits are checked against its
            // privileges.
            string SQL = Sql.Format("select * from {0} where [PurchaseOrderID]={1} {!dad}", DatabaseTableName, parentObject.ID);
            return GetList(parentObject, SQL);
        }        

        public static List<TPurchaseOrderItem> GetListForProduct(int productID)
        {
            string SQL = Sql.Format("select {0}.* from {0} INNER JOIN {2} ON {2}.[ID]={0}.[PurchaseOrderID] WHERE [productID]={1} {!dad}", true, DatabaseTableName, DatabaseTableName, productID, TPurchaseOrder.DatabaseTableName);
            // A second {!dad} filter is added for the order table, so only lines on live orders
            // are returned.
            SQL += Sql.Format(" {!dad}", true, TPurchaseOrder.DatabaseTableName);
            return GetList(null, SQL);
        }

        public static List<TPurchaseOrderItem> GetList(TBase parentObject, string SQL)
        {
            // Results are always sorted by Description, not by ItemOrder. Description never
            // returns null, so the comparison cannot throw on an empty description.
            TPurchaseOrderItem item = new TPurchaseOrderItem();
            List<TPurchaseOrderItem> items = new List<TPurchaseOrderItem>();
            DbContainer container = new DbContainer();

            // -1 means no limit, so every row is read.
            int MaxRecords = -1;

            try
            {
                // GetListStart opens the reader for the SQL. The matching GetListEnd in the
                // finally block releases it.
                container = TSuperBase.GetListStart(SQL);
                int recordCount = 0;
                while (container.dataReader.Read())
                {
                    recordCount += 1;

                    // Each row gets a fresh item, so no field carries over from the row before.
                    item = new TPurchaseOrderItem();

                    //---------------------------------------
                    item.ParentObject = parentObject;
                    // The parent is set before the row is loaded. GetList(TBase) passes the order
                    // here; the other callers pass null.
                    item.LoadData(container.dataReader);
                    //---------------------------------------

                    items.Add(item);

                    if (MaxRecords >= 0 && recordCount >= MaxRecords)
                        break;
                }

                // string.CompareTo compares with the current culture, so the order of descriptions
                // can vary with culture settings.
                items.Sort(delegate (TPurchaseOrderItem a, TPurchaseOrderItem b) { return a.Description.CompareTo(b.Description); });
            }

            finally
            {
                // This always runs, so the reader is released even when loading a row throws.
                TSuperBase.GetListEnd(container);
            }

            return items;
        }

        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> list = new List<TSuperBase>();
            // Reuses GetList with no parent, so the result keeps the Description order but is
            // typed as TSuperBase.
            foreach (TPurchaseOrderItem ji in GetList(null, SQL))
            {
                list.Add(ji);
            }

            return list;
        }

        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                // Drafts, and lines with no loaded parent, can always be edited. Otherwise the
                // parent order's edit privilege is needed.
                if (this.ParentObject != null && !this.ParentObject.IsDraft && !ParentObject.HasPrivs(TConst.ePriv.CanEditPurchaseOrder))
                {
                    // Thrown only after ParentObject was checked for null, so the handler below
                    // can always call into it.
                    throw new NoRights("Cannot edit this Purchase Order, you do not have the correct privileges");
                }
                return true;
            }
            catch (NoRights no)
            {
                // This reports the error through the parent and returns false, which blocks the
                // change without throwing to the caller.
                ParentObject.HandlePrivilgeError(no);
                return false;
            }
        }

        protected override eDeleteMethod DeleteMethod()
        {
            // Deleting only archives the row. The filters in the list queries then hide it.
            return eDeleteMethod.Archive;
        }

        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            ArrayList columnInfo = new ArrayList();

            // The version number is copied to a local so DoUpdate can update it by ref.
            int vn = VersionNumber;
            // Drafts are always written, even when nothing has changed, so the first save creates
            // the row.
            if (SomethingChanged || isDraft)
            {
                columnInfo.Add(new columnInfo("PurchaseOrderID", PurchaseOrderID));
                columnInfo.Add(new columnInfo("ItemOrder", ItemOrder));
                columnInfo.Add(new columnInfo("PartReference", PartReference));
                // The HTML description goes to the Description_HTML column, through a getter that
                // turns null into an empty string.
                columnInfo.Add(new columnInfo("Description_HTML", this.Description));
                // Reading Description_PlainText here may run the conversion, so the saved plain
                // text follows the current HTML and formatted values.
                columnInfo.Add(new columnInfo("Description_PlainText", this.Description_PlainText));
                columnInfo.Add(new columnInfo("Description_Formatted", this.Description_Formatted));
                columnInfo.Add(new columnInfo("Quantity", Quantity));
                // Saved through the getter, so a field value below 1 is written as 1.
                columnInfo.Add(new columnInfo("UnitOfPurchase", UnitOfPurchase));
                columnInfo.Add(new columnInfo("PriceEach", PriceEach));
                columnInfo.Add(new columnInfo("Discount", Discount));
                columnInfo.Add(new columnInfo("ProductID", ProductID));
                // The calculated TotalNett is what gets saved in the Total column. TotalStored
                // only holds what was last read from that column.
                columnInfo.Add(new columnInfo("Total", TotalNett));
                columnInfo.Add(new columnInfo("TaxCodeID", TaxCodeID));
                columnInfo.Add(new columnInfo("TaxRate", TaxRate));
                columnInfo.Add(new columnInfo("TaxAmount", TaxAmount));
                columnInfo.Add(new columnInfo("TaxAmountNotRounded", TaxAmountNotRounded));
                columnInfo.Add(new columnInfo("QuantityReceived", QuantityReceived));
                columnInfo.Add(new columnInfo("SageNominalCode2", SageNominalCode));
                // The setter has already clamped AccountsDepartment to 0..999.
                columnInfo.Add(new columnInfo("AccountsDepartment", AccountsDepartment));
                columnInfo.Add(new columnInfo("FYIForeignID", FYIForeignID));
                columnInfo.Add(new columnInfo("FYIForeignTable", FYIForeignTable));
                columnInfo.Add(new columnInfo("LocationID", LocationID));
                // The two cost-centre fields are written from their backing fields, whose getters
                // return the same values.
                columnInfo.Add(new columnInfo("Sage200CostCentre", _Sage200CostCentre));
                columnInfo.Add(new columnInfo("Sage200Dept", _Sage200Dept));
                columnInfo.Add(new columnInfo("Sage50ProjectId", Sage50ProjectId));
                columnInfo.Add(new columnInfo("Sage50ProjectRef", Sage50ProjectRef));
                columnInfo.Add(new columnInfo("Sage50ProjectCostCode", Sage50ProjectCostCode));

                // DoUpdate may assign the ID and updates the version number by ref, and both are
                // written back onto this line.
                ID = DoUpdate(columnInfo, ref vn, isDraft);
                VersionNumber = vn;

                // After a save, cost edits count as written. The flag is set by the Price,
                // Discount and Unit setters.
                LastCostPropertiesEdited = false;
            }
        }

        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // get the specific values for this object
            //
            try
            {
                // AssignValue gets the current field value and the column value, and its result
                // becomes the field's new value.
                this._PurchaseOrderID = AssignValue(_PurchaseOrderID, dr["PurchaseOrderID"]);
                this._ItemOrder = AssignValue(_ItemOrder, dr["ItemOrder"]);
                this._PartReference = AssignValue(_PartReference, dr["PartReference"]);
                // The Description_PlainText column is not read back. The plain text is left to its
                // getter, whose cache flag is not touched here.
                this._Description = AssignValue(_Description, dr["Description_HTML"]);
                this._Description_Formatted = AssignValue(_Description_Formatted, dr["Description_Formatted"]);
                this._Quantity = AssignValue(_Quantity, dr["Quantity"]);
                this._UnitOfPurchase = AssignValue(_UnitOfPurchase, dr["UnitOfPurchase"]);
                // Rows with a missing, zero or negative unit are normalised on load for the same
                // reason: the divisor in the totals must be at least 1.
                if (this._UnitOfPurchase <= 0) this._UnitOfPurchase = 1;
                this._PriceEach = AssignValue(_PriceEach, dr["PriceEach"]);
                this._Discount = AssignValue(_Discount, dr["Discount"]);
                this._ProductID = AssignValue(_ProductID, dr["ProductID"]);
                this._TaxCodeID = AssignValue(_TaxCodeID, dr["TaxCodeID"]);
                this._TaxRate = AssignValue(_TaxRate, dr["TaxRate"]);
                // The tax fields are taken as saved. RecalcTax does not run on load, so they keep
                // their last-saved values until a cost input or the rate changes.
                this._TaxAmount = AssignValue(_TaxAmount, dr["TaxAmount"]);
                this._TaxAmountNotRounded = AssignValue(_TaxAmountNotRounded, dr["TaxAmountNotRounded"]);
                // The saved Total goes into _TotalStored, not into any calculated property.
                this._TotalStored = AssignValue(_TotalStored, dr["Total"]);
                this._QuantityReceived = AssignValue(_QuantityReceived, dr["QuantityReceived"]);
                this._SageNominalCode = AssignValue(_SageNominalCode, dr["SageNominalCode2"]);
                this._AccountsDepartment = AssignValue(_AccountsDepartment, dr["AccountsDepartment"]);
                this._FYIForeignID = AssignValue(_FYIForeignID, dr["FYIForeignID"]);
                this._FYIForeignTable = AssignValue(_FYIForeignTable, dr["FYIForeignTable"]);
                this._LocationID = AssignValue(_LocationID, dr["LocationID"]);
                this._Sage200CostCentre = AssignValue(_Sage200CostCentre, dr["Sage200CostCentre"]);
                this._Sage200Dept = AssignValue(_Sage200Dept, dr["Sage200Dept"]);
                this._Sage50ProjectId = AssignValue(_Sage50ProjectId, dr["Sage50ProjectId"]);
                this._Sage50ProjectRef = AssignValue(_Sage50ProjectRef, dr["Sage50ProjectRef"]);
                this._Sage50ProjectCostCode = AssignValue(_Sage50ProjectCostCode, dr["Sage50ProjectCostCode"]);

                // Reached only when every column was read. A missing column jumps to the catch and
                // skips this reset.
                LastCostPropertiesEdited = false;
            }
            catch (IndexOutOfRangeException ie)
            {
                // A missing column is reported instead of thrown, so the fields read before it
                // keep their values.
                TBase.MissingColumnError(DatabaseTableName, ie.Message);
            }
        }

        public static void CreateIndexes()
        {
            // This index matches the common query: lines for one order, filtered by the archive,
            // delete, draft and queue flags.
            string[] columns = { "[PurchaseOrderID]", "[Archived]", "[Deleted]", "[__Draft]", "[Queued]" };
            Sql.Execute(TSQLBuild.BuildIndexSQL(DatabaseTableName, "PurchaseOrderIDIndex", columns), false);
        }
    }
}
