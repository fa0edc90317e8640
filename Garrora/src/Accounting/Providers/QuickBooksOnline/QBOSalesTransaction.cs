using System;
using System.Collections.Generic;
using System.Linq;


using Intuit.Ipp.Data;
using Intuit.Ipp.DataService;
using Intuit.Ipp.Exception;
using Garrora.Accounting.Interfaces;

namespace Garrora.Accounting.Providers.QuickBooksOnline
{
    /// <summary>
    /// This abstract class is used by both invoice and credit memo 
    /// transaction classes, and is posted as the Intuit data 
    /// model Invoice or CreditMemo.
    /// </summary>
    public abstract class QBOSalesTransaction : IInvoice, IStringNumbered
    {
        /// <summary>
        /// Set by the subclass constructors. Any value other than Invoice is posted as a
        /// CreditMemo.
        /// </summary>
        protected eQBOSalesTransactionType salesTransactionType;

        public enum eQBOSalesTransactionType
        {
            Invoice,
            Credit
        }

        public QBOSalesTransaction()
        {
            this.InvoiceAddress = new Address();
            this.DeliveryAddress = new Address();
            this.Items = new List<InvoiceItem>();
        }

        public QBOItemAnalyser.AnalysisContainer Analysis { get;  set; }

        /// <summary>
        /// User defined transaction number
        /// </summary>
        public string InvoiceNumber
        {
            get;
            set;
        }

        //The following properties are almost all interface members.
        // Property names required by sdk are used. 

        public string Prefix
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
        /// Invoice customer name / company sname.
        /// </summary>
        public string Name
        {
            get;
            set;
        }

        public Address InvoiceAddress
        {
            get;
            set;
        }

        public Address DeliveryAddress
        {
            get;
            set;
        }

        public string CustomerTelephone
        {
            get;
            set;
        }

        public string ContactName
        {
            get;
            set;
        }

        public string GlobalTaxCode
        {
            get;
            set;
        }

        public double? ForeignRate
        {
            get;
            set;
        }

        public string ForeignCurrencyCode
        {
            get;
            set;
        }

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

        public string CarriageNominalCode_CC
        {
            get;
            set;
        }

        public string CarriageNominalCode_Dept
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

        public double CarriageForeignNetAmount
        {
            get;
            set;
        }

        public double CarriageForeignTaxAmount
        {
            get;
            set;
        }

        public DateTime InvoiceDate
        {
            get;
            set;
        }

        public string Notes1
        {
            get;
            set;
        }

        public string Notes2
        {
            get;
            set;
        }

        public string Notes3
        {
            get;
            set;
        }

        public string TakenBy
        {
            get;
            set;
        }

        public string OrderNumber
        {
            get;
            set;
        }

        public string CustomerOrderNumber
        {
            get;
            set;
        }

        public string PaymentRef
        {
            get;
            set;
        }

        public string GlobalNominalCode
        {
            get;
            set;
        }

        public string GlobalDetails
        {
            get;
            set;
        }

        public InvoiceType InvoiceType
        {
            get;
            set;
        }

        /// <summary>
        /// If this value is not eNone, transaction will be converted 
        /// into a payment after posting.
        /// </summary>
        public TransactionType PaymentType
        {
            get;
            set;
        }

        /// <summary>
        /// Determines ledger transaction should be posted to.
        /// </summary>
        public LedgerType LedgerType
        {
            get;
            set;
        }

        /// <summary>
        /// Line items to be posted
        /// </summary>
        public List<InvoiceItem> Items
        {
            get;
            set;
        }

        /// <summary>
        /// default transaction number
        /// </summary>
        public string Number
        {
            get;
            set;
        }

        /// <summary>
        /// Always sent. An unset value goes out as DateTime's default.
        /// </summary>
        public DateTime DueDate { get; set; }

        /// <summary>
        /// Optional data field, set this value to have it written
        /// to the associated UDF1 value in QBO Sandbox. 
        /// </summary>
        public string CustomField1Value { get; set; }

        /// <summary>
        /// Optional data field, set this value to have it written
        /// to the associated UDF2 value in QBO Sandbox. 
        /// </summary>
        public string CustomField2Value { get; set; }

        /// <summary>
        /// Optional data field, set this value to have it written
        /// to the associated UDF3 value in QBO Sandbox. 
        /// </summary>
        public string CustomField3Value { get; set; }

        public int CustomerId { get; set; }


        /// <summary>
        /// Builds an Invoice or CreditMemo from this instance and posts it. Failures come back in
        /// the feedback instead of as IdsExceptions.
        /// </summary>
        public QBOPostFeedback Post(QBOAccountsProvider ap)
        {
            QBOPostFeedback.eQBOPostStatus postStatus = QBOPostFeedback.eQBOPostStatus.None;
            string postMessage = "";
            List<string> validationErrors = new List<string>();

            // Start by defining the service fetching method appropriate for the account type
            DataService ds = new DataService(ap.GetServiceContext());

            SalesTransaction si;
            if (salesTransactionType == eQBOSalesTransactionType.Invoice)
            {
                si = new Intuit.Ipp.Data.Invoice();
            }else{
                si = new Intuit.Ipp.Data.CreditMemo();
            }

            // With no number supplied, the service numbers the document, and the number is read
            // back after posting. A supplied number turns automatic numbering off.
            if (String.IsNullOrEmpty(InvoiceNumber))
            {
                si.AutoDocNumber = true;
                si.AutoDocNumberSpecified = true;
            }
            else
            {
                si.DocNumber = InvoiceNumber;
                si.AutoDocNumber = false;
                si.AutoDocNumberSpecified = true;
            }

            si.TxnDate = this.InvoiceDate;
            si.TxnDateSpecified = true; //txn date is mandatory

            si.DueDate = this.DueDate;
            si.DueDateSpecified = true;

            List<CustomField> customFields = new List<CustomField>();

            // A custom field slot is sent only when it has a value and its sales field mapping is
            // not None. DefinitionId follows the slot number.
            if (!String.IsNullOrEmpty(this.CustomField1Value))
            {
                if(Garrora.Settings.Accounts.QBO.SalesFieldMapping1 != Garrora.Settings.Accounts.QBO.eQBOSalesCustomFieldMapping.None)
                {
                    CustomField cf = new CustomField();
                    cf.DefinitionId = "1";
                    cf.AnyIntuitObject = this.CustomField1Value;
                    customFields.Add(cf);
                }
            }

            if (!String.IsNullOrEmpty(this.CustomField2Value))
            {
                if(Garrora.Settings.Accounts.QBO.SalesFieldMapping2 != Garrora.Settings.Accounts.QBO.eQBOSalesCustomFieldMapping.None)
                {
                    CustomField cf = new CustomField();
                    cf.DefinitionId = "2";
                    cf.AnyIntuitObject = this.CustomField2Value;
                    customFields.Add(cf);
                }
            }

            if (!String.IsNullOrEmpty(this.CustomField3Value))
            {
                if(Garrora.Settings.Accounts.QBO.SalesFieldMapping3 != Garrora.Settings.Accounts.QBO.eQBOSalesCustomFieldMapping.None)
                {
                    CustomField cf = new CustomField();
                    cf.DefinitionId = "3";
                    cf.AnyIntuitObject = this.CustomField3Value;
                    customFields.Add(cf);
                }
            }

            // The cast reaches CustomField on the base entity type. When no slot qualifies, the
            // array is left unset.
            if (customFields.Count > 0)
                si.CustomField = customFields.ToArray();

            /**
             * Sales Customer:
             */
            if (CustomerId > 0)
                si.CustomerRef = new ReferenceType() { Value = CustomerId.ToString() };


            //set the currency fields of the SI
            si.CurrencyRef = new ReferenceType()
            {
                Value = this.ForeignCurrencyCode
            };

            //The exchange rate value must be a rational number. Multiplication or division by zero is not allowed.
            si.ExchangeRate = ForeignRate == null || ForeignRate == 0 ? 1 : System.Convert.ToDecimal(1d / ForeignRate.Value);
            // The same inversion as for purchases applies. A ForeignRate of 1.25 is sent as 0.8,
            // and null or zero is sent as 1.
            si.ExchangeRateSpecified = true;

            List<Intuit.Ipp.Data.Line> lines = new List<Intuit.Ipp.Data.Line>();


            // Declare a container to organise tax amounts
            Dictionary<string, TaxBreakdown> taxBreakdown = new Dictionary<string, TaxBreakdown>();


            // Sort LineItems
            foreach (var li in Items.ConvertAll<QBOInvoiceItem>(o => o as QBOInvoiceItem))
            {
                Intuit.Ipp.Data.Line sli = new Intuit.Ipp.Data.Line();

                lines.Add(sli);

                sli.Description = li.Description;
                sli.AmountSpecified = true;

                // Tax is the amount to be charge to DISBURSE the client

                sli.Amount = System.Convert.ToDecimal(li.FullNetAmount);

                sli.DetailTypeSpecified = true;
                sli.DetailType = LineDetailTypeEnum.SalesItemLineDetail;

                SalesItemLineDetail ld = new SalesItemLineDetail();

                // An item reference is sent only for a positive stock id.
                if(li.StockId > 0 )
                    ld.ItemRef = new ReferenceType() {Value = li.StockId.ToString() };

                ld.AnyIntuitObject = System.Convert.ToDecimal(li.UnitPrice);
                ld.ItemElementName = ItemChoiceType.UnitPrice;

                ld.Qty = System.Convert.ToDecimal(li.OrderQuantity);
                ld.QtySpecified = true;

                ld.TaxCodeRef = new ReferenceType()
                {
                    Value = li.TaxCode
                };

                // Sales lines have no reverse-charge handling. Each line adds once to its rate's
                // entry.
                decimal taxRate = System.Convert.ToDecimal(li.TaxRate);
                decimal taxAmount = System.Convert.ToDecimal(li.TaxAmount);
                decimal taxableNetAmount = System.Convert.ToDecimal(li.NetAmount);

                // Consolidate unique tax rates
                if (taxBreakdown.ContainsKey(li.TaxRateID))
                {
                    taxBreakdown[li.TaxRateID].TaxAmount += taxAmount;
                    taxBreakdown[li.TaxRateID].TaxableNettAmount += taxableNetAmount;
                }
                else
                {
                    taxBreakdown.Add(li.TaxRateID, new TaxBreakdown(li.TaxRateID, taxRate, li.TaxCode) { TaxAmount = taxAmount, TaxableNettAmount = taxableNetAmount });
                }

                if (li.ServiceDate.HasValue)
                {
                    ld.ServiceDate = li.ServiceDate.Value;
                }
                else
                {
                    ld.ServiceDate = DateTime.Now.Date;
                }

                ld.ServiceDateSpecified = true;



                sli.AnyIntuitObject = ld;
            }

            // Collate tax rates in to a TaxDetail object attached to the transaction
            // https://developer.intuit.com/docs/0025_quickbooksapi/0020_explore_the_quickbooks_api/track_online_taxes/04_read/01_tax_codes


            var taxDetail = new Intuit.Ipp.Data.TxnTaxDetail();

            // The total tax is the sum over all rate entries, and each entry becomes one tax line.
            taxDetail.TotalTax = taxBreakdown.Values.Sum(o => o.TaxAmount);
            taxDetail.TotalTaxSpecified = true;

            taxDetail.TaxLine = new Intuit.Ipp.Data.Line[taxBreakdown.Count];
            int i = 0;
            foreach (var tax in taxBreakdown)
            {
                taxDetail.TaxLine[i] = new Intuit.Ipp.Data.Line();

                Intuit.Ipp.Data.TaxLineDetail tld = new Intuit.Ipp.Data.TaxLineDetail();

                tld.NetAmountTaxable = tax.Value.TaxableNettAmount;
                tld.NetAmountTaxableSpecified = true;

                tld.TaxPercent = tax.Value.TaxRate;
                tld.TaxPercentSpecified = true;

                tld.TaxRateRef = new ReferenceType() { Value = tax.Value.TaxRateID };


                taxDetail.TaxLine[i].AnyIntuitObject = tld;
                taxDetail.TaxLine[i].DetailType = LineDetailTypeEnum.TaxLineDetail;
                taxDetail.TaxLine[i].DetailTypeSpecified = true;

                taxDetail.TaxLine[i].Amount = tax.Value.TaxAmount;
                taxDetail.TaxLine[i].AmountSpecified = true;

                i += 1;
            }


            si.TxnTaxDetail = taxDetail;


            si.Line = lines.ToArray();

            try
            {
                SalesTransaction si2 = ds.Add(si);

                postStatus = QBOPostFeedback.eQBOPostStatus.Success;

                // Number receives the service-assigned document number only when automatic
                // numbering was used.
                if(si2 != null)
                {
                    if (String.IsNullOrEmpty(InvoiceNumber))
                        Number = si2.DocNumber;
                }
            }
            // Exception caught with business rule validation failures
            catch (IdsException idsex)
            {
                IdsExceptionHandler.HandleIdsException(idsex, ref postMessage, ref postStatus, validationErrors);
            }

            QBOPostFeedback feedback = new QBOPostFeedback(postStatus, postMessage, validationErrors);
            return(feedback);
        }
    }
}
