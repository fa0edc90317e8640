/*
 * Builds a QuickBooks Online purchase entity from a purchase order, bill or vendor credit held in
 * a subclass, and posts it through the SDK DataService. The purchaseTransactionType flag picks the
 * Intuit entity type and decides which subclass this is cast to when reading document number and
 * dates. Post then fills custom fields, vendor, currency and exchange rate, turns each item into
 * an expense line, consolidates line tax by tax rate id into TaxBreakdown entries, and attaches
 * them as the transaction tax detail. SDK failures are turned into a QBOPostFeedback by
 * IdsExceptionHandler rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Exception;
using Intuit.Ipp.QueryFilter;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /*
     *  Model for the PURCHASE ORDER entity.
     *  Other child classes that inherit from this class:
     * 
     *      QBOPurchaseOrder
     *      QBOPurchaseInvoice
     *      QBOPurchaseCredit
     */

    public abstract class QBOPurchaseTransaction
    {
        /// <summary>
        /// Post reads this to choose both the Intuit entity and the downcast, so it must match the
        /// concrete class; if never assigned it holds PurchaseOrder, the first enum value.
        /// </summary>
        protected eQBOPurchaseTransactionType purchaseTransactionType;

        /// <summary>
        /// Each value maps to one Intuit entity in Post: PurchaseOrder, Bill or VendorCredit.
        /// </summary>
        public enum eQBOPurchaseTransactionType
        {
            PurchaseOrder,
            PurhaseInvoice,
            PurchaseCredit
        }

        /// <summary>
        /// Initialises an instance of a quickbooks purchase transaction.
        /// </summary>
        public QBOPurchaseTransaction()
        {
            // Both start empty rather than null; Post enumerates Items without a null check.
            this.DeliveryAddress = new Address();

            this.Items = new List<InvoiceItem>();
        }

        /// <summary>
        /// User defined purchase transaction number
        /// </summary>
        public string Number
        {
            get;
            set;
        }


        public string AccountRef
        {
            get;
            set;
        }

        /// <summary>
        /// Supplier Name
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// Address which goods will be delivered to
        /// </summary>
        public Address DeliveryAddress
        {
            get;
            set;
        }

        /// <summary>
        /// Rate of exchange used for foreign currency transaction.
        /// Set this to null if transaction is in home currency (GBP). 
        /// </summary>
        public double? ForeignRate
        {
            get;
            set;
        }

        /// <summary>
        /// Foreign currency code.
        /// Set this to null if transaction is in home currency (GBP).
        /// </summary>
        public string ForeignCurrencyCode
        {
            get;
            set;
        }

        /// <summary>
        /// Net amount of carriage.
        /// </summary>
        public double CarriageNet
        {
            get;
            set;
        }

        /// <summary>
        /// Receiving nominal account code for carriage charges.
        /// </summary>
        public string CarriageNominalCode
        {
            get;
            set;
        }

        /// <summary>
        /// Tax amount of carriage.
        /// </summary>
        public double CarriageTax
        {
            get;
            set;
        }

        /// <summary>
        /// Carriage tax rate code.
        /// </summary>
        public string CarriageTaxCode
        {
            get;
            set;
        }

        /// <summary>
        /// General notes.
        /// </summary>
        public string Notes1
        {
            get;
            set;
        }

        /// <summary>
        /// General notes.
        /// </summary>
        public string Notes2
        {
            get;
            set;
        }

        /// <summary>
        /// General notes.
        /// </summary>
        public string Notes3
        {
            get;
            set;
        }

        /// <summary>
        /// Who created the transaction.
        /// </summary>
        public string TakenBy
        {
            get;
            set;
        }

        /// <summary>
        /// Items to be included on transaction.
        /// </summary>
        public List<InvoiceItem> Items
        {
            get;
            set;
        }

        /// <summary>
        /// Garrora supplier record id
        /// </summary>
        public Int32 SupplierId
        {
            get;
            set;
        }

        public QBOItemAnalyser.AnalysisContainer Analysis { get; set; }


        /// <summary>
        /// Post a purchase transaction entity (Order Credit, Order, or Invoice) to a QBO data store
        /// </summary>
        public QBOPostFeedback Post(QBOAccountsProvider ap)
        {
            // Starts as None and becomes Success after the add, or the handler's status when an
            // IdsException is caught; postMessage stays empty on success.
            QBOPostFeedback.eQBOPostStatus postStatus = QBOPostFeedback.eQBOPostStatus.None;
            string postMessage = "";
            List<string> validationErrors = new List<string>();

            // Start by defining the service fetching method appropriate for the account type
            DataService ds = new DataService(ap.GetServiceContext());

            // The base type PurchaseByVendor lets the shared header, line and tax code below fill
            // whichever of the three concrete entities is chosen.
            PurchaseByVendor po = null;
            if (purchaseTransactionType == eQBOPurchaseTransactionType.PurchaseOrder)
            {
                po = new PurchaseOrder();
            }else if (purchaseTransactionType == eQBOPurchaseTransactionType.PurhaseInvoice)
            {
                po = new Bill();
            }else if(purchaseTransactionType == eQBOPurchaseTransactionType.PurchaseCredit)
            {
                po = new VendorCredit();
            }
          


            // All three entity types are posted with tax-inclusive global tax calculation. The
            // Intuit model follows the XmlSerializer pattern where a value-type member is written
            // only when its matching Specified flag is true, so each such assignment below is
            // paired with one.
            po.GlobalTaxCalculation = GlobalTaxCalculationEnum.TaxInclusive;
            po.GlobalTaxCalculationSpecified = true;

            if (purchaseTransactionType == eQBOPurchaseTransactionType.PurchaseOrder)
            {
                // An empty Number leaves DocNumber unset for orders; after a successful add Post
                // copies the number QuickBooks returns back into Number.
                if (!String.IsNullOrEmpty(Number))
                    po.DocNumber = Number;

                // The cast depends on the type flag matching the concrete class; a mismatch throws
                // InvalidCastException before anything is posted.
                po.TxnDate = ((QBOPurchaseOrder)this).OrderDate;

                po.TxnDateSpecified = true; //txn date is mandatory
            }
            else if (purchaseTransactionType == eQBOPurchaseTransactionType.PurhaseInvoice)
            {
                // Bills take their document number from OrderNumber rather than Number, and the
                // invoice date as the transaction date.
                po.DocNumber = ((QBOPurchaseInvoice)this).OrderNumber;

                po.TxnDate = ((QBOPurchaseInvoice)this).InvoiceDate;
                po.TxnDateSpecified = true; //txn date is mandatory

                // Due date is sent only when the bill has one; otherwise its Specified flag stays
                // false and the field is omitted.
                if (((QBOPurchaseInvoice)this).DueDate.HasValue)
                {
                    ((Bill)po).DueDate = ((QBOPurchaseInvoice)this).DueDate.Value;
                    ((Bill)po).DueDateSpecified = true;
                }
            }
            else if (purchaseTransactionType == eQBOPurchaseTransactionType.PurchaseCredit)
            {
                ((VendorCredit)po).DocNumber = ((QBOPurchaseCredit)this).OrderNumber;

                // Vendor credits reuse the OrderNumber and InvoiceDate members and get no due
                // date.
                po.TxnDate = ((QBOPurchaseCredit)this).InvoiceDate;
                po.TxnDateSpecified = true; //txn date is mandatory

            }

            // Custom fields are sent only for purchase orders.
            if (purchaseTransactionType == eQBOPurchaseTransactionType.PurchaseOrder)
            {
                List<CustomField> customFields = new List<CustomField>();

                // A field is added only when its value is non-empty and its mapping setting is not
                // None; DefinitionId 1, 2 or 3 ties it to the matching slot. Example: values 1, 2
                // and 3 all set but mapping 2 set to None gives a two-element array with ids 1 and
                // 3.
                if (!String.IsNullOrEmpty(((QBOPurchaseOrder)this).CustomField1Value))
                {
                    if(Garrora.Settings.Accounts.QBO.PurchaseFieldMapping1 != Garrora.Settings.Accounts.QBO.eQBOPurchaseCustomFieldMapping.None)
                    {
                        CustomField cf = new CustomField();
                        cf.DefinitionId = "1";
                        cf.AnyIntuitObject = ((QBOPurchaseOrder)this).CustomField1Value;
                        customFields.Add(cf);
                    }
                }

                if (!String.IsNullOrEmpty(((QBOPurchaseOrder)this).CustomField2Value))
                {
                    if(Garrora.Settings.Accounts.QBO.PurchaseFieldMapping2 != Garrora.Settings.Accounts.QBO.eQBOPurchaseCustomFieldMapping.None)
                    {
                        CustomField cf = new CustomField();
                        cf.DefinitionId = "2";
                        cf.AnyIntuitObject = ((QBOPurchaseOrder)this).CustomField2Value;
                        customFields.Add(cf);
                    }
                }

                if (!String.IsNullOrEmpty(((QBOPurchaseOrder)this).CustomField3Value))
                {
                    if(Garrora.Settings.Accounts.QBO.PurchaseFieldMapping3 != Garrora.Settings.Accounts.QBO.eQBOPurchaseCustomFieldMapping.None)
                    {
                        CustomField cf = new CustomField();
                        cf.DefinitionId = "3";
                        cf.AnyIntuitObject = ((QBOPurchaseOrder)this).CustomField3Value;
                        customFields.Add(cf);
                    }
                }

                // With no qualifying values the CustomField array stays unset instead of being
                // sent empty.
                if (customFields.Count > 0)
                    po.CustomField = customFields.ToArray();
            }

            /**
             * Supplier:
             */
            if (SupplierId > 0)
                po.VendorRef = new ReferenceType() { Value = SupplierId.ToString() };

            //set the currency fields of the transaction
            po.CurrencyRef = new ReferenceType()
            {
                Value = this.ForeignCurrencyCode
            };

            //The exchange rate value must be a rational number. Multiplication or division by zero is not allowed.
            po.ExchangeRate = ForeignRate == null || ForeignRate == 0 ? 1 : System.Convert.ToDecimal(1d / ForeignRate.Value);
            // The rate above is the reciprocal of ForeignRate: 1.25 gives 0.8, while null or 0
            // gives 1.
            po.ExchangeRateSpecified = true;

            List<Line> lines = new List<Line>();


            // Declare a container to organise tax amounts


            Dictionary<string, TaxBreakdown> txnTax = new Dictionary<string, TaxBreakdown>();

            // Sort LineItems
            foreach (var li in Items.ConvertAll<QBOPurchaseItem>(o => o as QBOPurchaseItem))
            {
                // Each item yields exactly one line, read through an as cast to QBOPurchaseItem;
                // an item that is neither item-based nor account-based still gets a line with
                // description and amount but no detail object.
                Line sli = new Line();
                lines.Add(sli);

                // Item-based lines carry quantity, unit price, the line tax code and an item
                // reference only when StockId is positive.
                if (li is QBOItemBasedPurchaseItem)
                {

                    ItemBasedExpenseLineDetail ld = new ItemBasedExpenseLineDetail();
                    ld.Qty = System.Convert.ToDecimal(li.OrderQuantity);
                    ld.QtySpecified = true;

                    ld.AnyIntuitObject = System.Convert.ToDecimal(li.UnitPrice);

                    if (li.StockId > 0 )
                        ld.ItemRef = new ReferenceType() {Value = li.StockId.ToString() };

                    ld.TaxCodeRef = new ReferenceType()
                    {
                        Value = li.TaxCode
                    };

                    ld.AnyIntuitObject = System.Convert.ToDecimal(li.UnitPrice);
                    // ItemElementName tells the serializer that the decimal in AnyIntuitObject is
                    // the unit price.
                    ld.ItemElementName = ItemChoiceType.UnitPrice;

                    sli.DetailType = LineDetailTypeEnum.ItemBasedExpenseLineDetail;
                    sli.DetailTypeSpecified = true;
                    sli.AnyIntuitObject = ld;
                }
                else if (li is QBOAccountBasedPurchaseItem)
                {
                    // Account-based lines carry only a tax code and the expense account from the
                    // item's Account; no quantity or price is sent.
                    AccountBasedExpenseLineDetail ld2 = new AccountBasedExpenseLineDetail();

                    ld2.TaxCodeRef = new ReferenceType()
                    {
                        Value = li.TaxCode
                    };

                    ld2.AccountRef = new ReferenceType()
                    {
                        Value = ((QBOAccountBasedPurchaseItem)li).Account
                    };

                    sli.DetailType = LineDetailTypeEnum.AccountBasedExpenseLineDetail;
                    sli.DetailTypeSpecified = true;
                    sli.AnyIntuitObject = ld2;
                }

                sli.Description = li.Description;

                // Read with great care! There is a tax inversion in here somewhere.
                // Tax is the amount to be charge to DISBURSE the client

                sli.Amount = System.Convert.ToDecimal(li.FullNetAmount);
                // Line Amount is the item's FullNetAmount, while the tax entries below accumulate
                // NetAmount as the taxable base.
                sli.AmountSpecified = true;

                // A DRC item adds two tax entries with the same taxable net: its DRC rate and
                // amount under TaxRateID, and the negated rate and amount under
                // DRCNegativeTaxRateID. Example: net 100 with DRC amount 20 gives +20 under one id
                // and -20 under the other, netting to zero in TotalTax.
                if (li.IsDRC)
                {
                    decimal taxRate = li.DRCTaxRate;
                    decimal taxAmount = li.DRCTaxAmount;
                    decimal taxableNetAmount = System.Convert.ToDecimal(li.NetAmount);

                    // Consolidate unique tax rates
                    if (txnTax.ContainsKey(li.TaxRateID))
                    {
                        // A repeated rate id adds to the existing entry; the rate and tax code of
                        // the first line seen for that id are kept.
                        txnTax[li.TaxRateID].TaxAmount += taxAmount;
                        txnTax[li.TaxRateID].TaxableNettAmount += taxableNetAmount;
                    }
                    else
                    {
                        // Dictionary keys cannot be null, so every item needs a TaxRateID, and DRC
                        // items also a DRCNegativeTaxRateID, or the lookup throws
                        // ArgumentNullException.
                        txnTax.Add(li.TaxRateID, new TaxBreakdown(li.TaxRateID, taxRate, li.TaxCode) { TaxAmount = taxAmount, TaxableNettAmount = taxableNetAmount });
                    }



                    taxRate = -li.DRCTaxRate;
                    taxAmount = -li.DRCTaxAmount;


                    // Consolidate unique tax rates
                    if (txnTax.ContainsKey(li.DRCNegativeTaxRateID))
                    {
                        txnTax[li.DRCNegativeTaxRateID].TaxAmount += taxAmount;
                        txnTax[li.DRCNegativeTaxRateID].TaxableNettAmount += taxableNetAmount;
                    }
                    else
                    {
                        txnTax.Add(li.DRCNegativeTaxRateID, new TaxBreakdown(li.DRCNegativeTaxRateID, taxRate, li.TaxCode) { TaxAmount = taxAmount, TaxableNettAmount = taxableNetAmount });
                    }
                }
                else
                {
                    // Non-DRC items use TaxRate and TaxAmount directly. Example: two lines with
                    // the same TaxRateID, tax 2 and 3 on nets 10 and 15, end as one entry with tax
                    // 5 on a taxable net of 25.
                    decimal taxRate = System.Convert.ToDecimal(li.TaxRate);
                    decimal taxAmount = System.Convert.ToDecimal(li.TaxAmount);
                    decimal taxableNetAmount = System.Convert.ToDecimal(li.NetAmount);

                    // Consolidate unique tax rates
                    if (txnTax.ContainsKey(li.TaxRateID))
                    {
                        txnTax[li.TaxRateID].TaxAmount += taxAmount;
                        txnTax[li.TaxRateID].TaxableNettAmount += taxableNetAmount;
                    }
                    else
                    {
                        txnTax.Add(li.TaxRateID, new TaxBreakdown(li.TaxRateID, taxRate, li.TaxCode) { TaxAmount = taxAmount, TaxableNettAmount = taxableNetAmount });
                    }
                }
            }

            // Collate tax rates in to a TaxDetail object attached to the PurchaseOrder
            //

            TxnTaxDetail txtd = new TxnTaxDetail();

            // TotalTax is the sum over all consolidated entries, so DRC positive and negative
            // pairs cancel in it.
            txtd.TotalTax = txnTax.Values.Sum(o => o.TaxAmount);
            txtd.TotalTaxSpecified = true;

            // One tax line per distinct rate id, in the dictionary's enumeration order; with no
            // items the array is empty and TotalTax is 0.
            txtd.TaxLine = new Line[txnTax.Count];
            int i = 0;
            foreach (var tax in txnTax)
            {
                txtd.TaxLine[i] = new Line();

                TaxLineDetail tld = new TaxLineDetail();

                

                // Each tax line reports the accumulated taxable net, the rate as a percentage and
                // the rate id as its TaxRateRef.
                tld.NetAmountTaxable = tax.Value.TaxableNettAmount;
                tld.NetAmountTaxableSpecified = true;

                tld.TaxPercent = tax.Value.TaxRate;
                tld.TaxPercentSpecified = true;

                tld.TaxRateRef = new ReferenceType() { Value = tax.Value.TaxRateID };


                txtd.TaxLine[i].AnyIntuitObject = tld;
                txtd.TaxLine[i].DetailType = LineDetailTypeEnum.TaxLineDetail;
                txtd.TaxLine[i].DetailTypeSpecified = true;

                txtd.TaxLine[i].Amount = tax.Value.TaxAmount;
                txtd.TaxLine[i].AmountSpecified = true;

                i += 1;
            }


            po.TxnTaxDetail = txtd;

 
            po.Line = lines.ToArray();

            try
            {
                // Add sends the entity to QuickBooks and returns the created entity; exceptions
                // other than IdsException are not caught here and reach the caller.
                PurchaseByVendor po2 = ds.Add(po);



                postStatus = QBOPostFeedback.eQBOPostStatus.Success;



                // Only orders receive the returned number, and only when the caller left Number
                // empty; bills and credits keep theirs unchanged.
                if (po2 != null && purchaseTransactionType == eQBOPurchaseTransactionType.PurchaseOrder)
                {
                    if (String.IsNullOrEmpty(Number))
                        Number = po2.DocNumber;
                }
            }
            // Exception caught with business rule validation failures
            catch (IdsException idsex)
            {
                // The handler sets message, status and validation errors by reference; Number is
                // not filled in on failure.
                IdsExceptionHandler.HandleIdsException(idsex, ref postMessage, ref postStatus, validationErrors);
            }

            return new QBOPostFeedback(postStatus, postMessage, validationErrors);
        }
    }
}
