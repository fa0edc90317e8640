/*
 * Builds purchase invoices from imported CSV rows, each row arriving as a column-name-to-value
 * dictionary. ProcessImportDictionary finds or creates the invoice for the row through
 * PurchaseInvoiceForDictionary. It then adds one item built from the row and links the invoice to
 * a purchase order and a job when those columns resolve. Invoices are kept in a private list so
 * later rows with the same reference extend the same invoice, and linkers are kept in
 * LinkersInMemory with duplicate pairs skipped. SaveSpecific updates the invoice and item lists
 * and CancelSpecific cancels them, while problems such as an unknown supplier, order or date
 * become warnings rather than stopping the row.
 */
using Garrora.Data;
using System;
using System.Collections.Generic;

namespace Garrora.CSV
{
    public class TPurchaseInvoiceImport : TImportBase<TPurchaseInvoice>
    {
        private readonly List<TPurchaseInvoice> _purchaseInvoicesInMemory;
        private readonly List<TPurchaseInvoiceItem> _purchaseInvoiceItemsInMemory;

        /// <summary>
        /// Root classification beneath which PICategory values are looked up by its ID; it is
        /// created once in the constructor and shared by every row.
        /// </summary>
        private TClassification piCategoryRoot;

        public TPurchaseInvoiceImport()
        {
            LinkersInMemory = new List<TLinker>();
            _purchaseInvoicesInMemory = new List<TPurchaseInvoice>();
            _purchaseInvoiceItemsInMemory = new List<TPurchaseInvoiceItem>();
            ClassificationsInMemory = new List<TClassification>();
            piCategoryRoot = new TClassification(0, "PI Category", false);
        }

        public override List<LinkFieldInfo> LinkFields
        {
            // Builds a new list on each read, offering "PO OurRef" as the default choice and "PO
            // Number" as the other.
            get { return new List<LinkFieldInfo>() { new LinkFieldInfo() { Description = "PO OurRef", Default = true }, new LinkFieldInfo()
            {Description = "PO Number" } }; }
        }

        /// <summary>
        /// Each call handles one row and adds exactly one new item to that row's invoice; an absent
        /// optional column leaves the matching item field untouched, and numeric columns go through
        /// SetSafeDecimalForValue. The same invoice object is returned for every row that shares
        /// its reference, so a caller may receive it more than once.
        /// </summary>
        override public TPurchaseInvoice ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            TPurchaseInvoice purchaseInvoice = PurchaseInvoiceForDictionary(dictionary);

            TPurchaseInvoiceItem pii = new TPurchaseInvoiceItem();
            pii.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            pii.Add();
            pii.PurchaseInvoiceID = purchaseInvoice.ID;
            pii.ParentObject = purchaseInvoice;

            if (dictionary.ContainsKey("PartRef"))
            {
                pii.PartReference = ValueForKey(dictionary, "PartRef");
            }
            if (dictionary.ContainsKey("Description"))
            {
                pii.Description = ValueForKey(dictionary, "Description");
            }
            if (dictionary.ContainsKey("Price"))
            {
                pii.PriceEach = SetSafeDecimalForValue(ValueForKey(dictionary, "Price"));
            }
            if (dictionary.ContainsKey("Quantity"))
            {
                pii.Quantity = SetSafeDecimalForValue(ValueForKey(dictionary, "Quantity"));
            }
            if (dictionary.ContainsKey("TaxCode"))
            {
                string taxCodeValue = ValueForKey(dictionary, "TaxCode");
                // The tax code text is mapped to an ID by TaxCodeForValue, and only that ID is
                // stored on the item.
                int taxCodeID = TaxCodeForValue(taxCodeValue);
                pii.TaxCodeID = taxCodeID;
            }
            if (dictionary.ContainsKey("TaxRate"))
            {
                pii.TaxRate = SetSafeDecimalForValue(ValueForKey(dictionary, "TaxRate"));
            }
            if (dictionary.ContainsKey("TaxAmount"))
            {
                pii.TaxAmount = SetSafeDecimalForValue(ValueForKey(dictionary, "TaxAmount"));
            }
            if(dictionary.ContainsKey("NominalCode"))
            {
                pii.SageNominalCode = ValueForKey(dictionary, "NominalCode");
            }


                // The item joins the invoice's item collection before RefreshTotalTax is called,
                // so the refresh can take the new line into account.
                purchaseInvoice.Items_IncludingDeleted.Add(pii);
            purchaseInvoice.RefreshTotalTax();

            // A null order, from a blank value, no LinkBy option or a failed lookup, makes the
            // link step return without doing anything.
            TPurchaseOrder purchase = PurchaseOrder(dictionary);

            LinkPurchaseInvoiceToPurchaseOrder(purchaseInvoice, purchase);

            if (dictionary.ContainsKey("JobNumber"))
            {
                TJob job = JobForPurchaseInvoice(ValueForKey(dictionary, "JobNumber"));
                LinkPurchaseInvoiceToJob(purchaseInvoice, job);
            }

            return purchaseInvoice;
        }

        /// <summary>
        /// Text that is not a whole number, such as "J100", fails TryParse and also yields null; no
        /// warning is recorded in either case.
        /// </summary>
        private TJob JobForPurchaseInvoice(string jobNumber)
        {
            int tmp = -1;
            if (int.TryParse(jobNumber, out tmp))
            {
                // A job number that is numeric but unknown gives a null job and no link.
                int? jobID = TJob.GetJobIDForJobNumber(tmp, false);
                if (jobID.HasValue)
                {
                    return new TJob(jobID.Value);
                }
            }
            return null;
        }

        private void LinkPurchaseInvoiceToJob(TPurchaseInvoice pi, TJob job)
        {
            if (pi == null || job == null) return;

            // Rows that share one invoice and job find the linker made by the first such row, so
            // only one invoice-to-job linker exists per pair; for example two rows of one invoice,
            // both with job number 42, leave a single linker.
            if(LinkersInMemory.Find(o=>o.Table1.Equals(TPurchaseInvoice.DatabaseTableName) && 
            o.ID1 == pi.ID && 
            o.Table2.Equals(TJob.DatabaseTableName) &&
            o.ID2 == job.ID) != null)
            {
                return;
            }

            TLinker newLinker = new TLinker(pi, job, TLinker.eLinkReason.CreatePIFromJob);

            LinkersInMemory.Add(newLinker);
        }

        private void LinkPurchaseInvoiceToPurchaseOrder(TPurchaseInvoice pi, TPurchaseOrder po)
        {
            if (pi == null || po == null) return;

            if (LinkersInMemory.Find(o => o.Table1.Equals(TPurchaseInvoice.DatabaseTableName) &&
            o.ID1 == pi.ID &&
            o.Table2.Equals(TPurchaseOrder.DatabaseTableName) &&
            o.ID2 == po.ID) != null)
            {
                return;
            }
            TLinker purchaseInvoiceToPO = new TLinker(pi, po, TLinker.eLinkReason.CreatePIFromPO);

            LinkersInMemory.Add(purchaseInvoiceToPO);

            // The address grouping and delivery address are copied from the order only when a new
            // linker is made, so a repeat row naming the same order leaves them alone, while a row
            // naming a different order overwrites them.
            pi.AddressGrouping = po.AddressGrouping;
            pi.DeliveryAddressID = po.DeliveryAddressID;
        }

        private TPurchaseOrder PurchaseOrder(Dictionary<string, string> dictionary)
        {
            string purchaseOrderValue = ValueForKey(dictionary, "PurchaseOrder");

            // A blank PurchaseOrder value or an empty LinkBy option returns null quietly; a
            // warning is added only when the lookup itself finds nothing, which it signals with an
            // ID of 0.
            if (string.IsNullOrEmpty(purchaseOrderValue) || string.IsNullOrEmpty(ImportOptions.LinkBy))
                return null;

            int purchaseOrderID = TPurchaseOrder.GetIDForCSVImport(purchaseOrderValue, ImportOptions.LinkBy);

            if (purchaseOrderID == 0)
            {
                AddWarning(String.Format("Could not find Purchase Order for {0} of '{1}'", ImportOptions.LinkBy, purchaseOrderValue), "No action taken");
                return null;
            }

            return new TPurchaseOrder(purchaseOrderID, TBase.eReadOptions.Archived);
        }

        /// <summary>
        /// When the supplier code is blank or resolves, an existing invoice must match on both
        /// reference and company ID; when a code was given but not found, the reference alone
        /// decides. A blank PIRef never matches, so each such row starts its own invoice. For
        /// example two rows with PIRef "INV1" and the same known supplier share one invoice, while
        /// that reference under two different known suppliers gives two invoices.
        /// </summary>
        private TPurchaseInvoice PurchaseInvoiceForDictionary(Dictionary<string, string> dictionary)
        {
            string piRef = ValueForKey(dictionary, "PIRef");

            string supplierCode = ValueForKey(dictionary, "SupplierCode");

            int supplierID = TCompany.GetIDForAccountCode(supplierCode, false, true);

            // Only a non-empty code that resolves to ID 0 counts as not found; a blank code is not
            // treated as a lookup failure.
            bool supplierNotFound = supplierID == 0 && string.IsNullOrEmpty(supplierCode) == false;

            if (supplierNotFound)
            {
                AddWarning(string.Format("Could not find Supplier for SupplierCode: '{0}'", supplierCode),
                    "No action taken");
            }

            TPurchaseInvoice purchaseInvoice = null;

            if (string.IsNullOrEmpty(piRef) == false && supplierNotFound == false)
            {
                purchaseInvoice = _purchaseInvoicesInMemory.Find(p => p.InvoiceRef.Equals(piRef) && p.CompanyID == supplierID);
            }
            else if (string.IsNullOrEmpty(piRef) == false)
            {
                purchaseInvoice = _purchaseInvoicesInMemory.Find(p => p.InvoiceRef.Equals(piRef));
            }

            // CurrentRecord moves only when a new invoice is made, not when a row extends an
            // existing one.
            if (purchaseInvoice == null)
            {
                purchaseInvoice = NewItem<TPurchaseInvoice>();
                if (supplierID > 0)
                {
                    purchaseInvoice.CompanyID = supplierID;
                }

                _purchaseInvoicesInMemory.Add(purchaseInvoice);

                CurrentRecord = purchaseInvoice;
            }

            // Header values are written on every row, so for an invoice spread over several rows
            // the last row's references and description win.
            purchaseInvoice.InvoiceRef = piRef;
            purchaseInvoice.OurRef = ValueForKey(dictionary, "PIOurRef");
            purchaseInvoice.AccountsDescription = ValueForKey(dictionary, "AccountsDescription");

            string categoryValue = ValueForKey(dictionary, "PICategory");

            if (string.IsNullOrWhiteSpace(categoryValue)==false && piCategoryRoot != null)
            {
                TClassification category = new TClassification(piCategoryRoot.ID, categoryValue, false);
                // An ID of 0 or below, or an archived match, is taken as no usable category, so a
                // new default classification with the row's text is created under the root.
                if (category.ID <= 0 || category.Archived)
                {
                    category = NewDefaultClassification(piCategoryRoot.ID, categoryValue);
                }

                purchaseInvoice.CategoryClassification = category;
            }

            string piDateValue = ValueForKey(dictionary, "PIDate");
            DateTime? piDate = SetSafeDateForValue(piDateValue);

            // A blank or unreadable PIDate falls back to the current date and time, and a warning
            // names the rejected value.
            if (piDate == null)
            {
                string warning = string.Format("Could not find Set Invoice Date for Value: '{0}'", piDateValue);
                const string actionTaken = "Todays date has been used";

                AddWarning(warning, actionTaken);

                piDate = DateTime.Now;
            }

            purchaseInvoice.InvoiceDate = piDate;

            //Currency
            purchaseInvoice.Currency = CurrencyForValue(ValueForKey(dictionary, "Currency"));

            decimal exchangeRate = SetSafeDecimalForValue(ValueForKey(dictionary, "ExchangeRate"));

            // A rate that comes back as 0 is replaced by 1 with a warning, so the invoice never
            // stores a rate of 0.
            if (exchangeRate == 0)
            {
                AddWarning(string.Format("Exchange rate was set to blank or 0"), "Exchange Rate has been set to 1");
                exchangeRate = 1;
            }

            purchaseInvoice.ExchangeRate = exchangeRate;

            // Whenever a code was supplied, CompanyID takes supplierID even when that lookup gave
            // 0, replacing any supplier set earlier for this invoice.
            if (string.IsNullOrEmpty(supplierCode) == false)
            {
                purchaseInvoice.CompanyID = supplierID;
            }

            return purchaseInvoice;
        }
        #region overides

        public override int RecordIDForValue(string value)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Cancels every invoice, then every entry in the item list, raising the cancel event for
        /// each one.
        /// </summary>
        public override void CancelSpecific()
        {
            foreach (TPurchaseInvoice pi in _purchaseInvoicesInMemory)
            {
                pi.Cancel();
                FireItemCanceledHandler(pi);
            }
               
            foreach (TPurchaseInvoiceItem pii in _purchaseInvoiceItemsInMemory)
            {
                pii.Cancel();
                FireItemCanceledHandler(pii);
            }
        }

        /// <summary>
        /// Invoices are updated before items, and the saved event fires after each individual
        /// update.
        /// </summary>
        public override void SaveSpecific()
        {
            foreach (TPurchaseInvoice pi in _purchaseInvoicesInMemory)
                   {
                       pi.Update();
                FireItemSavedHandler(pi);
            }
               
            foreach (TPurchaseInvoiceItem pii in _purchaseInvoiceItemsInMemory)
            {
                pii.Update();
                FireItemSavedHandler(pii);
            }
               
        }

        /// <summary>
        /// Counts the invoices, items and classifications held in memory; linkers are not included.
        /// </summary>
        public override int TotalRecords()
        {
            return _purchaseInvoiceItemsInMemory.Count + _purchaseInvoicesInMemory.Count + ClassificationsInMemory.Count;
        }

        #endregion
    }
}
