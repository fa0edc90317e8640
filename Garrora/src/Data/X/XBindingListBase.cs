/*
 * Keeps per-property caches for a bound list whose items report custom totals, and computes and
 * describes those totals. GetCustomTotal builds CustomTotals for a property on its first call by
 * merging values that carry a ValueItemID across items. It then sums either the whole list or a
 * filtered subset, counting each shared value once. GetSharedCustomTotalInfo,
 * GetShardCustomTotalCellHint and PropertyHasSharedCustomTotalItems read that merged list to find
 * and describe values that items share. Every result is cached in dictionaries that only Dispose
 * empties, so each result reflects the list as it was when first computed.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data;
using System.ComponentModel;
using System.Reflection;
using System.Text;

namespace Garrora.Data.X
{
    /// <summary>
    /// Derived lists supply Count, List, the non-generic report-options lookup and their own
    /// disposal; this base owns the caches and the shared-total logic.
    /// </summary>
    public abstract class XBindingListBase : IDisposable
    {
        protected const int CLOUD_STATUS_TIMEOUT = 5000;

        protected DateTime? lastCloudStatusTimestamp = null;
        protected bool cloudCheckOkForThisDBType;

        /// <summary>
        /// Reusable Reset notification; -1 is the index conventionally passed with a Reset change.
        /// _Dispose releases it.
        /// </summary>
        protected ListChangedEventArgs resetEvent = new ListChangedEventArgs(ListChangedType.Reset, -1);
        protected List<string> _FieldNames;
        protected HashSet<string> _FieldNameHashes;
        protected ListChangedEventHandler onListChanged;
        protected bool disposed;
        /// <summary>
        /// Created lazily by PropertyReportOptions; it also stores null entries for properties that
        /// have no GarroraReportOptions attribute.
        /// </summary>
        Dictionary<string, GarroraReportOptions> reportOptionsCache;
        public abstract int Count { get; }
        protected abstract void DisposeGeneric();
        public abstract System.Collections.IList List { get; }

        /// <summary>
        /// Abstract lookup that PropertyReportOptions calls to fill its cache on a miss.
        /// </summary>
        protected abstract GarroraReportOptions GetPropertyReportOptionsAttrib(string propertyName);

        /// <summary>
        /// The disposed flag turns repeat calls into no-ops. _Dispose runs before DisposeGeneric,
        /// and afterwards the caches are null, so no other member here may be called once the list
        /// is disposed.
        /// </summary>
        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            _Dispose();
            DisposeGeneric();
        }

        /// <summary>
        /// Only the first GarroraReportOptions attribute is used. Inherited attributes are
        /// included because of the true argument.
        /// </summary>
        protected GarroraReportOptions GetPropertyReportOptionsAttrib<T>(string propertyName)
        {
            // GetProperty with only a name matches public properties and throws
            // AmbiguousMatchException if several public properties share that name; it returns
            // null when none match.
            PropertyInfo property = typeof(T).GetProperty(propertyName);
            if (property == null) return null;
            object[] attributes = property.GetCustomAttributes(typeof(GarroraReportOptions), true);
            if (attributes.Length == 0) return null;
            if (attributes[0] is GarroraReportOptions) return (GarroraReportOptions)attributes[0];
            return null;
        }


        /// <summary>
        /// Each name is resolved at most once: the result, null included, goes into
        /// reportOptionsCache, so later calls for the same name skip reflection.
        /// </summary>
        public GarroraReportOptions PropertyReportOptions(string propertyName)
        {
            if (reportOptionsCache == null)
            {
                reportOptionsCache = new Dictionary<string, GarroraReportOptions>();
            }
            if (!reportOptionsCache.ContainsKey(propertyName))
            {
                reportOptionsCache.Add(propertyName, GetPropertyReportOptionsAttrib(propertyName));
            }
            if (!reportOptionsCache.ContainsKey(propertyName))
            {
                return null;
            }
            return reportOptionsCache[propertyName];
        }

        /// <summary>
        /// Empties and releases every cache. The CustomTotalValue objects held in CustomTotals are
        /// disposed; the lists in CustomValuesByItem hold references to those same objects and are
        /// only cleared.
        /// </summary>
        private void _Dispose()
        {
            if (reportOptionsCache != null)
            {
                reportOptionsCache.Clear();
            }
            reportOptionsCache = null;

            lastFilterIDListBasedCustomTotal.Clear();
            lastFilterIDListBasedCustomTotal = null;
            lastTotalIDListBasedCustomTotal.Clear();
            lastTotalIDListBasedCustomTotal = null;
            cachedTotalEntireListCustomTotal.Clear();
            cachedTotalEntireListCustomTotal = null;
            CustomValuesByItem.Clear();
            CustomValuesByItem = null;
            PropertySharedCustomTotalsDict.Clear();
            PropertySharedCustomTotalsDict = null;
            CustomValuesCellHints.Clear();
            CustomValuesCellHints = null;

            foreach (KeyValuePair<string, List<XBase.CustomTotalValue>> kv in CustomTotals)
            {
                foreach (XBase.CustomTotalValue b in kv.Value)
                {
                    b.Dispose();
                }
                kv.Value.Clear();
            }

            CustomTotals.Clear();
            CustomTotals = null;

            _FieldNames.Clear();
            _FieldNameHashes.Clear();
            _FieldNames = null;
            _FieldNameHashes = null;
            resetEvent = null;
            onListChanged = null;
        }

        /// <summary>
        /// Cache for PropertyHasSharedCustomTotalItems, keyed by property name.
        /// </summary>
        private Dictionary<string, bool> PropertySharedCustomTotalsDict = new Dictionary<string, bool>();
        /// <summary>
        /// Hint text keyed by (property name, item ID); an empty string records that the item
        /// shares nothing.
        /// </summary>
        private Dictionary<Tuple<string, int>, string> CustomValuesCellHints = new Dictionary<Tuple<string, int>, string>();
        /// <summary>
        /// Cache for GetSharedCustomTotalInfo, keyed by (property name, context type, item ID).
        /// </summary>
        private Dictionary<Tuple<string, Type, int>, List<XBase.CustomTotalValue>> CustomValuesByItem = new Dictionary<Tuple<string, Type, int>, List<XBase.CustomTotalValue>>();

        /// <summary>
        /// Merged custom-total values per property, filled by GetCustomTotal on its first call for
        /// that property. A value with a ValueItemID appears once, and its ItemIDs lists every item
        /// that carries it.
        /// </summary>
        public Dictionary<string, List<XBase.CustomTotalValue>> CustomTotals = new Dictionary<string, List<XBase.CustomTotalValue>>();
        /// <summary>
        /// Filter string passed to the most recent filtered GetCustomTotal call, per property.
        /// </summary>
        protected Dictionary<string, string> lastFilterIDListBasedCustomTotal = new Dictionary<string, string>();
        /// <summary>
        /// Result of the most recent filtered GetCustomTotal call, per property.
        /// </summary>
        protected Dictionary<string, decimal> lastTotalIDListBasedCustomTotal = new Dictionary<string, decimal>();
        /// <summary>
        /// Whole-list totals per property, computed once and reused.
        /// </summary>
        protected Dictionary<string, decimal> cachedTotalEntireListCustomTotal = new Dictionary<string, decimal>();

        public XBindingListBase()
        {
        }

        /// <summary>
        /// True when any merged value for the property lists more than one item ID. The answer is
        /// fixed by the first call, so calling this before GetCustomTotal has built CustomTotals
        /// for the property stores false for good.
        /// </summary>
        public bool PropertyHasSharedCustomTotalItems(string propertyName)
        {
            if (PropertySharedCustomTotalsDict.ContainsKey(propertyName))
            {
                return PropertySharedCustomTotalsDict[propertyName];
            }

            bool result = false;

            if (CustomTotals.ContainsKey(propertyName))
            {
                // GroupBy(s => s) groups the values by themselves, so the test reads each distinct
                // value's ItemIDs count. A value shared by items 1 and 2 gives a count of 2, and
                // the result is true.
                result = CustomTotals[propertyName].GroupBy(s => s).Select(t => new { count = t.Key.ItemIDs.Count, val = t.Key }).Where(o => o.count > 1).Count() > 0;
            }
            PropertySharedCustomTotalsDict.Add(propertyName, result);
            return result;
        }

        /// <summary>
        /// Builds hover text for the values an item shares. It writes a heading, then for each
        /// shared value a line with its source label, description and amount. "(this row)" follows,
        /// then the other items. Nothing shared gives an empty string. The cache key ignores
        /// displayFormat and b's type, so later calls for the same property and ID get the first
        /// text.
        /// </summary>
        protected string GetShardCustomTotalCellHint<T>(string propertyName, XBase b, string displayFormat) where T : IXHasCustomTotals, new()
        {
            string result = "";

            Tuple<string, int> fromXBaseCustomValueHintCacheKey = new Tuple<string, int>(propertyName, b.ID);
            if (CustomValuesCellHints.ContainsKey(fromXBaseCustomValueHintCacheKey))
            {
                result = CustomValuesCellHints[fromXBaseCustomValueHintCacheKey];
            }
            else
            {
                // Uses b's runtime type as the context, so only values gathered for that kind of
                // item are considered.
                List<XBase.CustomTotalValue> itemCustomTotals = GetSharedCustomTotalInfo(propertyName, b.GetType(), b.ID);
                if (itemCustomTotals.Exists(o => o.ItemIDs.Count > 1))
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("Shared Items");
                    sb.AppendLine("");
                    bool firstInstance = true;
                    foreach (XBase.CustomTotalValue c in itemCustomTotals)
                    {
                        if (c.ItemIDs.Count > 1)
                        {
                            if (!firstInstance)
                            {
                                sb.AppendLine("");
                            }
                            string valueID = c.ItemType.ToString() + " " + c.ValueItemID;
                            // A throwaway instance, created only to test which type the value came
                            // from. Activator.CreateInstance needs a public parameterless
                            // constructor on c.ItemType.
                            XBase valueTypeObject = (Activator.CreateInstance(c.ItemType) as XBase);
                            if (valueTypeObject != null)
                            {
                                if (valueTypeObject is XPurchaseOrder)
                                {
                                    // Each branch reads just the ID and number fields of the
                                    // source record. If the record is not found, the label stays
                                    // as the type's full name plus the ID. For example, a purchase
                                    // order found with PONumber 1001 gives "PO 1001".
                                    XPurchaseOrder valueItemPurchaseOrder = XBase.GetItem<XPurchaseOrder>(new List<string> { "ID", "PONumber" }, c.ValueItemID.Value);
                                    if (valueItemPurchaseOrder != null)
                                    {
                                        valueID = "PO " + valueItemPurchaseOrder.PONumber;
                                    }
                                }
                                else if (valueTypeObject is XPurchaseInvoice)
                                {
                                    XPurchaseInvoice valueItemPurchaseInvoice = XBase.GetItem<XPurchaseInvoice>(new List<string> { "ID", "InvoiceRef" }, c.ValueItemID.Value);
                                    if (valueItemPurchaseInvoice != null)
                                    {
                                        valueID = "PI " + valueItemPurchaseInvoice.InvoiceRef;
                                    }
                                }
                                else if (valueTypeObject is XPurchaseOrderItem)
                                {
                                    XPurchaseOrderItem valueItemPurchaseOrderItem = XBase.GetItem<XPurchaseOrderItem>(new List<string> { "ID", "PONumber" }, c.ValueItemID.Value);
                                    if (valueItemPurchaseOrderItem != null)
                                    {
                                        valueID = "Item from PO " + valueItemPurchaseOrderItem.PONumber;
                                    }
                                }
                                else if (valueTypeObject is XPurchaseInvoiceItem)
                                {
                                    XPurchaseInvoiceItem valueItemPurchaseInvoiceItem = XBase.GetItem<XPurchaseInvoiceItem>(new List<string> { "ID", "InvoiceRef" }, c.ValueItemID.Value);
                                    if (valueItemPurchaseInvoiceItem != null)
                                    {
                                        valueID = "Item from PI " + valueItemPurchaseInvoiceItem.InvoiceRef;
                                    }
                                }
                                else if (valueTypeObject is XQuote)
                                {
                                    XQuote valueItemQuote = XBase.GetItem<XQuote>(new List<string> { "ID", "QuoteNumber" }, c.ValueItemID.Value);
                                    if (valueItemQuote != null)
                                    {
                                        valueID = "Quote " + valueItemQuote.QuoteNumber;
                                    }
                                }
                                else if (valueTypeObject is XInvoice)
                                {
                                    XInvoice valueItemInvoice = XBase.GetItem<XInvoice>(new List<string> { "ID", "InvoiceNumber" }, c.ValueItemID.Value);
                                    if (valueItemInvoice != null)
                                    {
                                        valueID = "Invoice " + valueItemInvoice.InvoiceNumber;
                                    }
                                }
                                else if (valueTypeObject is XSalesOrder)
                                {
                                    XSalesOrder valueItemSalesOrder = XBase.GetItem<XSalesOrder>(new List<string> { "ID", "SONumber" }, c.ValueItemID.Value);
                                    if (valueItemSalesOrder != null)
                                    {
                                        valueID = "SO " + valueItemSalesOrder.SONumber;
                                    }
                                }
                            }
                            // AltDisplayValue, when set, replaces Value in this text only;
                            // GetCustomTotal still sums Value.
                            sb.AppendLine(valueID + "   " + c.ValueDescription + " " + (c.AltDisplayValue.HasValue ? c.AltDisplayValue.Value : c.Value).ToString(displayFormat));
                            // Two passes put the current item first. Pass 1 writes only b's own ID
                            // and pass 2 the others. For ItemIDs {7, 3} and b.ID 3, the label for
                            // 3 with "(this row)" comes before the label for 7.
                            for (int p = 1; p <= 2; p++)
                            {
                                foreach (int itemID in c.ItemIDs)
                                {
                                    if ((itemID != b.ID && p == 2) ||
                                        (itemID == b.ID && p == 1))
                                    {
                                        string itemBaseID = itemID.ToString();
                                        string itemBaseIDExtra = "";

                                        if (itemID != b.ID)
                                        {
                                            // Other items are looked up as the value's
                                            // XBaseContext type. An unmatched type or a missing
                                            // record leaves the bare numeric ID.
                                            if (c.XBaseContext == typeof(XJob))
                                            {
                                                XJob itemJob = XBase.GetItem<XJob>(new List<string> { "ID", "JobNumber" }, itemID);
                                                if (itemJob != null)
                                                {
                                                    itemBaseID = "Job " + itemJob.JobNumber;
                                                }
                                            }
                                            else if (c.XBaseContext == typeof(XInvoice))
                                            {
                                                XInvoice itemInvoice = XBase.GetItem<XInvoice>(new List<string> { "ID", "InvoiceNumber" }, itemID);
                                                if (itemInvoice != null)
                                                {
                                                    itemBaseID = "Invoice " + itemInvoice.InvoiceNumber;
                                                }
                                            }
                                            else if (c.XBaseContext == typeof(XCredit))
                                            {
                                                XCredit itemCredit = XBase.GetItem<XCredit>(new List<string> { "ID", "CreditNumber" }, itemID);
                                                if (itemCredit != null)
                                                {
                                                    itemBaseID = "Credit " + itemCredit.CreditNumber;
                                                }
                                            }
                                            else if (c.XBaseContext == typeof(XSalesOrder))
                                            {
                                                XSalesOrder itemSalesOrder = XBase.GetItem<XSalesOrder>(new List<string> { "ID", "SONumber" }, itemID);
                                                if (itemSalesOrder != null)
                                                {
                                                    itemBaseID = "SO " + itemSalesOrder.SONumber;
                                                }
                                            }
                                        }
                                        else
                                        {
                                            // The current item is labelled from b itself, without
                                            // a database lookup.
                                            if (b is XJob)
                                            {
                                                itemBaseID = "Job " + (b as XJob).JobNumber;
                                            }
                                            else if (b is XInvoice)
                                            {
                                                itemBaseID = "Invoice " + (b as XInvoice).InvoiceNumber;
                                            }
                                            else if (b is XCredit)
                                            {
                                                itemBaseID = "Credit " + (b as XCredit).CreditNumber;
                                            }
                                            else if (b is XSalesOrder)
                                            {
                                                itemBaseID = "SO " + (b as XSalesOrder).SONumber;
                                            }
                                        }
                                        if (itemID != b.ID && p == 2)
                                        {
                                            sb.AppendLine(itemBaseID + itemBaseIDExtra);
                                        }
                                        else if (itemID == b.ID && p == 1)
                                        {
                                            sb.AppendLine(itemBaseID + " (this row)" + itemBaseIDExtra);
                                        }
                                    }
                                }
                            }
                            // Set after the first shared value, so each later value is preceded by
                            // a blank line.
                            firstInstance = false;
                        }
                    }
                    result = sb.ToString();
                }
                CustomValuesCellHints.Add(fromXBaseCustomValueHintCacheKey, result);
            }
            return result;
        }

        /// <summary>
        /// Returns the merged values for the property that list itemID and were gathered for
        /// objectType. A found list is cached, and later calls return the same list object, so
        /// callers changing it change the cache. With no CustomTotals entry, an empty list is
        /// returned uncached, so a call made after GetCustomTotal still sees the real data.
        /// </summary>
        public List<XBase.CustomTotalValue> GetSharedCustomTotalInfo(string propertyName, Type objectType, int itemID)
        {
            Tuple<string, Type, int> getSharedCustomTotalInfo_cacheKey = new Tuple<string, Type, int>(propertyName, objectType, itemID);
            if (CustomValuesByItem.ContainsKey(getSharedCustomTotalInfo_cacheKey))
            {
                return CustomValuesByItem[getSharedCustomTotalInfo_cacheKey];
            }
            else
            {
                if (CustomTotals.ContainsKey(propertyName))
                {
                    List<XBase.CustomTotalValue> BVorg = CustomTotals[propertyName].FindAll(o => o.ItemIDs.Contains(itemID) && o.XBaseContext == objectType);
                    CustomValuesByItem.Add(getSharedCustomTotalInfo_cacheKey, BVorg);
                    return BVorg;
                }
                else
                {
                    return new List<XBase.CustomTotalValue>();
                }
            }
        }

        /// <summary>
        /// On its first call for a property, merges every item's values into CustomTotals. Values
        /// with a ValueItemID are deduplicated by Key and collect the IDs of all items carrying
        /// them; other values are added once per occurrence. It then returns the whole-list total
        /// when filteredObjects is null, otherwise the total over the items in filteredObjects.
        /// </summary>
        protected decimal GetCustomTotal<T>(List<T> _list, string propertyName, List<object> filteredObjects, string currentFilter) where T : IXHasCustomTotals, new()
        {
            decimal result;
            if (!CustomTotals.ContainsKey(propertyName))
            {
                HashSet<string> uniqueCache = new HashSet<string>();
                List<XBase.CustomTotalValue> uniqueSharedTotalItems = new List<XBase.CustomTotalValue>();
                // Registered before the loop, so the entry exists even when the property is not
                // found, and the merge is never attempted twice.
                CustomTotals.Add(propertyName, uniqueSharedTotalItems);

                T instance = new T();
                PropertyInfo pi = instance.GetType().GetProperty(propertyName);
                if (pi != null)
                {
                    foreach (T applicableObject in _list)
                    {
                        // The returned value is discarded; only the getter's side effects matter
                        // before the item's CustomTotals is inspected.
                        pi.GetValue(applicableObject, null);
                        if (applicableObject.CustomTotals != null && applicableObject.CustomTotals.ContainsKey(propertyName))
                        {
                            foreach (XBase.CustomTotalValue val in applicableObject.CustomTotals[propertyName])
                            {
                                if (val.ValueItemID.HasValue)
                                {
                                    // Once a Key has been seen, this item's ID goes onto the
                                    // stored value with the same ValueItemID and ItemType. The
                                    // first item's own value object is the one kept and shared.
                                    if (uniqueCache.Contains(val.Key))
                                    {
                                        XBase.CustomTotalValue uniqueVal = uniqueSharedTotalItems.Find(o => o.ValueItemID == val.ValueItemID && o.ItemType == val.ItemType);
                                        if (!uniqueVal.ItemIDs.Contains(applicableObject.ID))
                                        {
                                            uniqueVal.ItemIDs.Add(applicableObject.ID);
                                        }
                                    }
                                    else
                                    {
                                        uniqueSharedTotalItems.Add(val);
                                        uniqueCache.Add(val.Key);
                                        if (!val.ItemIDs.Contains(applicableObject.ID))
                                        {
                                            val.ItemIDs.Add(applicableObject.ID);
                                        }
                                    }
                                }
                                else
                                {
                                    // Values without a ValueItemID belong to one item and are
                                    // added each time they occur.
                                    uniqueSharedTotalItems.Add(val);
                                }
                            }
                        }
                    }
                }
            }

            result = 0;
            // Example: items 1 and 2 both carry a value with the same Key worth 100, and item 1
            // also has an unshared 20. CustomTotals then holds 100 (ItemIDs {1,2}) and 20, so the
            // whole-list total is 120.
            if (filteredObjects == null)
            {
                // The whole-list total is computed once per property and reused until Dispose.
                if (cachedTotalEntireListCustomTotal.ContainsKey(propertyName))
                {
                    result = cachedTotalEntireListCustomTotal[propertyName];
                }
                else
                {
                    if (CustomTotals.ContainsKey(propertyName))
                    {
                        foreach (XBase.CustomTotalValue val in CustomTotals[propertyName])
                        {
                            result += val.Value;
                        }
                    }
                    cachedTotalEntireListCustomTotal.Add(propertyName, result);
                }
            }
            else
            {
                if (lastFilterIDListBasedCustomTotal.ContainsKey(propertyName))
                {
                    lastFilterIDListBasedCustomTotal[propertyName] = currentFilter;
                }
                else
                {
                    lastFilterIDListBasedCustomTotal.Add(propertyName, currentFilter);
                }
                // Among the filtered items, each shared value counts once per Key. With the
                // example above, filtering to item 2 alone gives 100, and filtering to both items
                // gives 120.
                HashSet<string> seenSharedValues = new HashSet<string>();
                foreach (T applicableObject in _list)
                {
                    // filteredObjects.Contains scans the list with Equals for each item, so the
                    // cost grows with list size times filter size.
                    if (filteredObjects.Contains(applicableObject) && applicableObject.CustomTotals != null && applicableObject.CustomTotals.ContainsKey(propertyName))
                    {
                        foreach (XBase.CustomTotalValue val in applicableObject.CustomTotals[propertyName])
                        {
                            if (val.ValueItemID.HasValue)
                            {
                                if (!seenSharedValues.Contains(val.Key))
                                {
                                    result += val.Value;
                                    seenSharedValues.Add(val.Key);
                                }
                            }
                            else
                            {
                                result += val.Value;
                            }
                        }
                    }
                }

                if (lastTotalIDListBasedCustomTotal.ContainsKey(propertyName))
                {
                    lastTotalIDListBasedCustomTotal[propertyName] = result;
                }
                else
                {
                    lastTotalIDListBasedCustomTotal.Add(propertyName, result);
                }
            }
            return result;
        }
    }
}
