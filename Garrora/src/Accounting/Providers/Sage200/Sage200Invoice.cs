/*
 * Holds the header, addresses, carriage and line items of one invoice or credit, and posts them to
 * Sage 200 as a sales invoice, sales credit, purchase invoice or purchase credit note. Post
 * accepts only PostType.LedgerOnly and hands off to PostTransaction, which picks a posting method
 * from PaymentType. Each posting method fetches the customer or supplier by AccountRef and builds
 * an instrument of the class that matches the configured Sage 200 Version (16 to 20). It can set
 * exchange rates, then rolls carriage and positive line items up into nominal totals and tax
 * totals and writes them as analysis lines before calling Update. The public sageApp field must be
 * set before posting, because every instrument is built from it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Accounting.Interfaces;


namespace Garrora.Accounting.Providers.Sage200
{
    /// <summary>
    /// Exposes the invoice both as IInvoice and as IStringNumbered, where Number and InvoiceNumber
    /// read and write the same value. Properties are set by the caller, and Post then reads them in
    /// a single pass. Posting also writes back into Items, because null NominalCode_CC and
    /// NominalCode_Dept values on posted lines are replaced with empty strings.
    /// </summary>
    public class Sage200Invoice : IInvoice, IStringNumbered
    {
        #region Properties

        /// <summary>
        /// The current sage 200 app instance that is in use.
        /// it would be nice to hide this but at the moment its used to post transactions
        /// </summary>
        public global::Sage200Core_Common.ISage200CoreApp sageApp;
        
        #region IStringNumbered Implementation
        
        /// <summary>
        /// The invoice number.
        /// </summary>
        public string Number { get { return InvoiceNumber; } set { InvoiceNumber = value; } }
        
        #endregion
        
        /// <summary>
        /// The invoice number.
        /// </summary>
        public string InvoiceNumber { get; set; }

        /// <summary>
        /// A prefix for the invoice.
        /// Not supplied by Sage200.
        /// </summary>
        public string Prefix { get; set; }

        /// <summary>
        /// The sages account reference.
        /// </summary>
        public string AccountRef { get; set; }

        /// <summary>
        /// Name used when the account reference is not assigned.
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Address used when the order is processed.
        /// </summary>
        public Address InvoiceAddress { get; set; }

        /// <summary>
        /// Address to deliver the goods.
        /// </summary>
        public Address DeliveryAddress { get; set; }

        /// <summary>
        /// Contact Phone Number.
        /// </summary>
        public string CustomerTelephone { get; set; }

        /// <summary>
        /// Contact Name.
        /// </summary>
        public string ContactName { get; set; }

        /// <summary>
        /// Global Tax Rate.
        /// </summary>
        public string GlobalTaxCode { get; set; }

        /// <summary>
        /// Exchange Rate (home to foreign).
        /// </summary>
        public double? ForeignRate { get; set; }

        /// <summary>
        /// Special code for home currency is none (Hex $FFFE).
        /// </summary>
        public string ForeignCurrencyCode { get; set; }

        
        // Freight Charge
        
        /// <summary>
        /// Net Charge for Carriage.
        /// </summary>
        public double CarriageNet { get; set; }
        
        /// <summary>
        /// Nominal Code for Carriage.
        /// </summary>
        public string CarriageNominalCode { get; set; }
        
        /// <summary>
        /// Optional companions of CarriageNominalCode. With it they form the key for the carriage
        /// nominal total, and a null value becomes an empty string when that total is built, so
        /// carriage and item lines with the same code and blank parts merge.
        /// </summary>
        public string CarriageNominalCode_CC { get; set; }
        public string CarriageNominalCode_Dept { get; set; }
        
        /// <summary>
        /// Tax for Carriage.
        /// </summary>
        public double CarriageTax { get; set; }
        
        /// <summary>
        /// Tax Code for Carriage.
        /// </summary>
        public string CarriageTaxCode { get; set; }
        
        /// <summary>
        /// Net in foreign currency Charge for Carriage.
        /// </summary>
        public double CarriageForeignNetAmount { get; set; }
        
        /// <summary>
        /// Tax in foreign currency for Carriage.
        /// </summary>
        public double CarriageForeignTaxAmount { get; set; }
        
        /// <summary>
        /// Invoice Date.
        /// </summary>
        public DateTime InvoiceDate { get; set; }
        
        /// <summary>
        /// Order Comment 1.
        /// </summary>
        public string Notes1 { get; set; }

        /// <summary>
        /// Order Comment 2.
        /// </summary>
        public string Notes2 { get; set; }

        /// <summary>
        /// Order Comment 3.
        /// </summary>
        public string Notes3 { get; set; }

        /// <summary>
        /// Order Comment 4.
        /// </summary>
        public string TakenBy { get; set; }

        /// <summary>
        /// The associated orders order number reference.
        /// </summary>
        public string OrderNumber { get; set; }

        /// <summary>
        /// The associated orders order number reference.
        /// </summary>
        public string CustomerOrderNumber { get; set; }

        /// <summary>
        /// Payment Reference.
        /// Should be extracted from the card if it a card that has be used.
        /// </summary>
        public string PaymentRef { get; set; }

        /// <summary>
        /// Global Nominal Code.
        /// </summary>
        public string GlobalNominalCode { get; set; }

        /// <summary>
        /// Global Details.
        /// </summary>
        public string GlobalDetails { get; set; }
        
        // Sage 200 Detailed Flags
        public InvoiceType InvoiceType { get; set; }
        /// <summary>
        /// Chooses the posting path in PostTransaction: SalesInvoice, SalesCredit, PurchaseInvoice
        /// or PurchaseCredit. Any other value makes Post return false without touching Sage.
        /// </summary>
        public TransactionType PaymentType { get; set; }
        /// <summary>
        /// Stored with the other flags but not read by any posting method here; the ledger follows
        /// from PaymentType alone.
        /// </summary>
        public LedgerType LedgerType { get; set; }

        /// <summary>
        /// A List of object reference.
        /// </summary>
        public List<InvoiceItem> Items { get; set; }

        #endregion

        /// <summary>
        /// Constructor for the Sage200Invoice
        /// it will intialise all the Objects which are not intialied by default, within the constructor.
        /// </summary>
        public Sage200Invoice()
        {
            // Creating the addresses and the item list here means a fresh invoice can be filled in
            // without null checks, and the posting loops can enumerate Items even when no lines
            // were added. If a caller later sets Items to null, the foreach throws and the posting
            // method wraps that failure in a SageException.
            InvoiceAddress = new Address();
            DeliveryAddress = new Address();
            Items = new List<InvoiceItem>();
        }


        /// <summary>
        /// Called when something needs to be posted into the Sage200 System.
        /// </summary>
        /// <param name="postType">The postType determines what is posted; only posting to the Ledger is supported.</param>
        /// <returns>True or false said post is success or failure.</returns>
        public bool Post(PostType postType)
        {
            // Starts false so that any PostType other than LedgerOnly reports failure, not
            // success.
            bool success = false;

            // Only one PostType case posts anything. Adding another kind of post means adding a
            // case here, because the default branch deliberately leaves success false.
            switch (postType)
            {
                case PostType.LedgerOnly:
                    // The result passes straight through: false when PaymentType is not handled or
                    // the account is not found, true after Update. Failures inside a posting
                    // method arrive as a SageException rather than as false.
                    success = PostTransaction();
                    break;

                default:
                    break;
            }

            return success;
        }

        /// <summary>
        /// Running total for one tax code. The net and tax sums for every line that shares the code
        /// are kept together so that each code becomes exactly one tax analysis line.
        /// </summary>
        private class TaxContainer
        {
            /// <summary>
            /// Integer tax code that serves as the grouping key. String codes are turned into this
            /// with Convert.ToInt32, so they must be numeric text; a null string gives 0.
            /// </summary>
            public int Code { get; set; }
            public decimal TotalTax { get; set; }
            public decimal TotalNet { get; set; }

            public TaxContainer(int code, decimal net, decimal tax)
            {
                Code = code;
                TotalNet = net;
                TotalTax = tax;
            }
        }

        /// <summary>
        /// Running total of net value for one combination of Nominal, CC and Dept. Each distinct
        /// combination becomes one nominal analysis line.
        /// </summary>
        private class NominalTotalContainer
        {
            public string Nominal { get; set; }
            public string CC { get; set; }
            public string Dept { get; set; }
            public decimal Total { get; set; }

            /// <summary>
            /// Replaces null CC and Dept with empty strings so that later lookups compare like with
            /// like. Nominal is stored as given and may stay null.
            /// </summary>
            public NominalTotalContainer(string code, string cc, string dept, decimal value)
            {
                Nominal = code;
                CC = cc;
                Dept = dept;

                // Without this, a container made from a null CC would never match an item whose CC
                // has been normalised to an empty string, and the same account would be split
                // across two analysis lines.
                if (CC == null)
                {
                    CC = "";
                }

                if (Dept == null)
                {
                    Dept = "";
                }

                Total = value;
            }
        }

        /// <summary>
        /// Posts a sales invoice. It fetches the customer, builds the version-specific invoice
        /// instrument, sets the header and an optional manual exchange rate, aggregates carriage
        /// and items, writes the nominal and tax analysis, then calls Update. It returns false only
        /// when no customer is found, which includes an unrecognised Version; every other failure
        /// is rethrown.
        /// </summary>
        private bool _PostSalesLedgerTransaction()
        {
            bool success = false;

            // Checkpoint counter that is reported in the exception message. It records the last
            // checkpoint passed, not the exact failing line. For example, a failure in the first
            // AddNominalAnalysisItem call reports stage 13 after a loop over items, but stage 10
            // when there were no positive items.
            int stage = 0;
            
            try
            {
                global::Sage200Core_Common.ISage200CoreCustomer customer = null;

                // Each supported Version value selects its own assembly's factory. For any other
                // value the customer stays null and the method falls through to return false.
                if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                {
                    customer = Sage200Core16.Sage200_16_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                {
                    customer = Sage200Core17_r2_sp1.Sage200_17_r2_sp1_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                {
                    customer = Sage200Core18.Sage200_18_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                {
                    customer = Sage200Core19.Sage200_19_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                {
                    customer = Sage200Core20.Sage200_20_CustomerFactory.Fetch(AccountRef);
                }

                stage = 1;
                
                // A missing customer is a quiet failure: no instrument is built, nothing is posted
                // and the method returns false without throwing.
                if (customer != null)
                {
                    var nominalTotals = new List<NominalTotalContainer>();
                    var taxTotals = new List<TaxContainer>();

                    global::Sage200Core_Common.ISage200CoreInvoice invoice = null;

                    if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                    {
                        // The shared sageApp is cast with as to the app type for the chosen
                        // version. The instrument, the currency coordinator and the factories must
                        // all come from the same version branch, because the coordinator below
                        // casts the instrument back to that version's concrete class.
                        invoice = new Sage200Core16.Sage200_16_SalesInvoiceInstrument(sageApp as Sage200Core16.Sage200_16_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                    {
                        invoice = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_SalesInvoiceInstrument(sageApp as Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                    {
                        invoice = new Sage200Core18.Sage200_18_SalesInvoiceInstrument(sageApp as Sage200Core18.Sage200_18_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                    {
                        invoice = new Sage200Core19.Sage200_19_SalesInvoiceInstrument(sageApp as Sage200Core19.Sage200_19_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                    {
                        invoice = new Sage200Core20.Sage200_20_SalesInvoiceInstrument(sageApp as Sage200Core20.Sage200_20_App);
                    }

                    stage = 2;
                    
                    // InstrumentDate takes the invoice's own date, while PostedDate is always the
                    // day the post runs, so a back-dated invoice keeps its date but is recorded as
                    // posted today.
                    invoice.Customer = customer;
                    invoice.InstrumentDate = InvoiceDate;
                    invoice.PostedDate = DateTime.Today;

                    stage = 3;

                    invoice.InstrumentNo = InvoiceNumber;

                    stage = 4;
                    
                    // When Sage's own rates are in use this whole block is skipped and ForeignRate
                    // is never read.
                    if (global::Garrora.Settings.Accounts.Sage200.UseSage200ExchangeRates == false)
                    {
                        global::Sage200Core_Common.ISage200CoreCurrencyCoordinator exchangeRate = null;

                        if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                        {
                            exchangeRate = new Sage200Core16.Sage200_16_CurrencyCoordinator((Sage200Core16.Sage200_16_SalesInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                        {
                            exchangeRate = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_CurrencyCoordinator((Sage200Core17_r2_sp1.Sage200_17_r2_sp1_SalesInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                        {
                            exchangeRate = new Sage200Core18.Sage200_18_CurrencyCoordinator((Sage200Core18.Sage200_18_SalesInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                        {
                            exchangeRate = new Sage200Core19.Sage200_19_CurrencyCoordinator((Sage200Core19.Sage200_19_SalesInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                        {
                            exchangeRate = new Sage200Core20.Sage200_20_CurrencyCoordinator((Sage200Core20.Sage200_20_SalesInvoiceInstrument)invoice);
                        }

                        stage = 5;

                        // Euro accounts take the reciprocal of ForeignRate as a "to" rate. For
                        // example, a ForeignRate of 1.25 gives DefinedCurrencyToRate = 1 / 1.25 =
                        // 0.8. A null ForeignRate converts to 0, so the division throws and the
                        // error is reported as a failure at stage 5.
                        if (customer.ThisIsEuroCurrency)
                        {
                            // Get opposite of defined to rate
                            exchangeRate.DefinedCurrencyToRate = 1 / Convert.ToDecimal(ForeignRate);
                        }
                        else if (!customer.ThisIsBaseCurrency)
                        {
                            // Other foreign-currency accounts take ForeignRate unchanged as the
                            // "from" rate. Base-currency accounts set neither rate, but still pass
                            // through the copy below.
                            exchangeRate.DefinedCurrencyFromRate = Convert.ToDecimal(ForeignRate);
                        }

                        stage = 6;

                        // Copies the rate held by the coordinator onto the instrument. This has to
                        // happen after the rate properties above are set, or the instrument
                        // receives the coordinator's values from before they were set.
                        invoice.DocumentToBaseCurrencyRateCopy(exchangeRate);
                    }

                    // NetValue starts from CarriageNet, whatever its sign, and each positive item
                    // adds to it. With carriage 10, item A net 100 and item B net 50, NetValue
                    // ends at 160.
                    stage = 7;
                    
                    // Freight Line
                    invoice.NetValue = Convert.ToDecimal(CarriageNet);
                    
                    stage = 8;
                    
                    // Carriage becomes an analysis entry only when it is positive. It is added
                    // first, so it heads both total lists, and any item with the same nominal key
                    // or tax code merges into the carriage totals.
                    if (CarriageNet > 0)
                    {
                        nominalTotals.Add(new NominalTotalContainer(CarriageNominalCode, CarriageNominalCode_CC, CarriageNominalCode_Dept, Convert.ToDecimal(CarriageNet)));

                        stage = 9;

                        // CarriageTaxCode is parsed with Convert.ToInt32. A null code becomes 0,
                        // and non-numeric text throws, which is reported as stage 9.
                        taxTotals.Add(new TaxContainer(Convert.ToInt32(CarriageTaxCode), Convert.ToDecimal(CarriageNet), Convert.ToDecimal(CarriageTax)));
                    }
                    
                    stage = 10;
                    
                    // Items are folded into the two total lists. A line with zero or negative
                    // NetAmount is skipped completely, so its tax and nominal parts are left out
                    // as well.
                    foreach (InvoiceItem item in Items)
                    {
                        if (item.NetAmount > 0)
                        {
                            invoice.NetValue += Convert.ToDecimal(item.NetAmount);

                            stage = 11;

                            // Blank parts are normalised on the item itself, so the caller's
                            // InvoiceItem objects are changed by posting. This keeps null and
                            // empty values in the same group.
                            if (item.NominalCode_CC == null)
                            {
                                item.NominalCode_CC = "";
                            }

                            if (item.NominalCode_Dept == null)
                            {
                                item.NominalCode_Dept = "";
                            }

                            // Linear search on the full (NominalCode, CC, Dept) key. Two lines
                            // that differ only in Dept get separate totals. For example, items on
                            // 4000 with Dept "" and "A" produce two analysis lines.
                            var nominal = nominalTotals.Find(o => o.Nominal == item.NominalCode && o.CC == item.NominalCode_CC && o.Dept == item.NominalCode_Dept);

                            if (nominal == null)
                            {
                                nominalTotals.Add(new NominalTotalContainer(item.NominalCode, item.NominalCode_CC, item.NominalCode_Dept, Convert.ToDecimal(item.NetAmount)));
                            }
                            else
                            {
                                nominal.Total += Convert.ToDecimal(item.NetAmount);
                            }

                            stage = 12;
                            
                            // Lines are grouped by integer tax code. For example, carriage code 1
                            // with net 10 and tax 2, plus item A with code 1, net 100 and tax 20,
                            // give one container with TotalNet 110 and TotalTax 22. Item B with
                            // code 0, net 50 and tax 0 gets its own container.
                            var tax = taxTotals.Find(o => o.Code == Convert.ToInt32(item.TaxCode));

                            if (tax == null)
                            {
                                taxTotals.Add(new TaxContainer(Convert.ToInt32(item.TaxCode), Convert.ToDecimal(item.NetAmount), Convert.ToDecimal(item.TaxAmount)));
                            }
                            else
                            {
                                tax.TotalTax += Convert.ToDecimal(item.TaxAmount);
                                tax.TotalNet += Convert.ToDecimal(item.NetAmount);
                            }

                            stage = 13;
                        }
                    }
                            
                    // The analysis is cleared before the aggregated lines are added. Calling it
                    // after the loop would discard them.
                    invoice.ClearNominalAnalysis();

                    // One analysis item per nominal total, in the order each key was first seen.
                    // The specification is set before the amount on each new item.
                    foreach (var key in nominalTotals)
                    {
                        var tmpitem = invoice.AddNominalAnalysisItem();
                        
                        stage = 14;

                        tmpitem.SetNominalSpecification(key.Nominal, key.CC, key.Dept);
                        
                        stage = 15;

                        tmpitem.Amount = key.Total;
                    }

                    stage = 16;
                    
                    // TaxValue is reset and then rebuilt as the sum of the tax containers. In the
                    // example above that is 22 + 0 = 22, consistent with the tax analysis lines
                    // added alongside it.
                    invoice.TaxValue = 0;
                    invoice.ClearTaxAnalysisItems();
                    
                    stage = 17;
                    
                    // Each tax container gives one tax analysis line. The running TaxValue and the
                    // analysis are built from the same list, so they cannot disagree.
                    foreach (var key in taxTotals)
                    {
                        invoice.TaxValue += key.TotalTax;
                        
                        stage = 18;

                        invoice.AddTaxAnalysisItem(key.Code, key.TotalNet, key.TotalTax);
                    }

                    stage = 19;

                    // Everything above only prepares the instrument in memory through the Sage
                    // objects. success becomes true only if Update returns without throwing.
                    invoice.Update();

                    stage = 20;

                    success = true;
                }
            }
            catch (Exception e)
            {
                // Every failure, including a null ForeignRate, a bad tax code or a Sage error,
                // leaves the method as a SageException carrying the last stage reached, with the
                // original exception as the inner exception.
                throw new SageException("Failed to post transaction (stage " + stage + ")", e);
            }

            return success;
        }

        /// <summary>
        /// Posts a sales credit with the same steps and the same aggregation as the sales invoice
        /// path, but through the version's sales credit instrument. It carries no stage counter, so
        /// its error message does not say how far it got.
        /// </summary>
        private bool _PostSalesLedgerCreditTransaction()
        {
            bool success = false;

            try
            {
                global::Sage200Core_Common.ISage200CoreCustomer customer = null;

                if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                {
                    customer = Sage200Core16.Sage200_16_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                {
                    customer = Sage200Core17_r2_sp1.Sage200_17_r2_sp1_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                {
                    customer = Sage200Core18.Sage200_18_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                {
                    customer = Sage200Core19.Sage200_19_CustomerFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                {
                    customer = Sage200Core20.Sage200_20_CustomerFactory.Fetch(AccountRef);
                }

                // As with invoices, an unknown account or unsupported Version makes this return
                // false without posting anything.
                if (customer != null)
                {
                    var nominalTotals = new List<NominalTotalContainer>();
                    var taxTotals = new List<TaxContainer>();

                    global::Sage200Core_Common.ISage200CoreCredit invoice = null;

                    if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                    {
                        // Builds the credit instrument from sageApp for the configured version.
                        // The currency coordinator below casts this instrument back to the
                        // matching credit class.
                        invoice = new Sage200Core16.Sage200_16_SalesCreditInstrument(sageApp as Sage200Core16.Sage200_16_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                    {
                        invoice = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_SalesCreditInstrument(sageApp as Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                    {
                        invoice = new Sage200Core18.Sage200_18_SalesCreditInstrument(sageApp as Sage200Core18.Sage200_18_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                    {
                        invoice = new Sage200Core19.Sage200_19_SalesCreditInstrument(sageApp as Sage200Core19.Sage200_19_App);
                    }
                    else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                    {
                        invoice = new Sage200Core20.Sage200_20_SalesCreditInstrument(sageApp as Sage200Core20.Sage200_20_App);
                    }
                    
                    invoice.Customer = customer;
                    invoice.InstrumentDate = InvoiceDate;
                    invoice.PostedDate = DateTime.Today;
                    // Header is set in the same order as for invoices: account, document date,
                    // today's posted date and the document number.
                    invoice.InstrumentNo = InvoiceNumber;
                    
                    if (global::Garrora.Settings.Accounts.Sage200.UseSage200ExchangeRates == false)
                    {
                        global::Sage200Core_Common.ISage200CoreCurrencyCoordinator exchangeRate = null;

                        if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                        {
                            exchangeRate = new Sage200Core16.Sage200_16_CurrencyCoordinator((Sage200Core16.Sage200_16_SalesCreditInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                        {
                            exchangeRate = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_CurrencyCoordinator((Sage200Core17_r2_sp1.Sage200_17_r2_sp1_SalesCreditInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                        {
                            exchangeRate = new Sage200Core18.Sage200_18_CurrencyCoordinator((Sage200Core18.Sage200_18_SalesCreditInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                        {
                            exchangeRate = new Sage200Core19.Sage200_19_CurrencyCoordinator((Sage200Core19.Sage200_19_SalesCreditInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                        {
                            exchangeRate = new Sage200Core20.Sage200_20_CurrencyCoordinator((Sage200Core20.Sage200_20_SalesCreditInstrument)invoice);
                        }

                        // Rates follow the same rule as invoices: a reciprocal "to" rate for euro
                        // accounts and an unchanged "from" rate for other foreign accounts. A null
                        // ForeignRate on a euro account fails in the division.
                        if (customer.ThisIsEuroCurrency)
                        {
                            // Get opposite of defined to rate
                            exchangeRate.DefinedCurrencyToRate = 1 / Convert.ToDecimal(ForeignRate);
                        }
                        else if (!customer.ThisIsBaseCurrency)
                        {
                            exchangeRate.DefinedCurrencyFromRate = Convert.ToDecimal(ForeignRate);
                        }

                        invoice.DocumentToBaseCurrencyRateCopy(exchangeRate);
                    }

                    // Freight Line
                    invoice.NetValue = Convert.ToDecimal(CarriageNet);

                    // Carriage and items are aggregated exactly as for invoices. Amounts stay
                    // positive here; nothing in this method changes their sign for a credit.
                    if (CarriageNet > 0)
                    {
                        nominalTotals.Add(new NominalTotalContainer(CarriageNominalCode, CarriageNominalCode_CC, CarriageNominalCode_Dept, Convert.ToDecimal(CarriageNet)));
                        taxTotals.Add(new TaxContainer(Convert.ToInt32(CarriageTaxCode), Convert.ToDecimal(CarriageNet), Convert.ToDecimal(CarriageTax)));
                    }

                    foreach (InvoiceItem item in Items)
                    {
                        if (item.NetAmount > 0)
                        {
                            invoice.NetValue += Convert.ToDecimal(item.NetAmount);

                            // Normalises null nominal parts on the caller's item, as in the
                            // invoice path, so that grouping treats null and empty values alike.
                            if (item.NominalCode_CC == null)
                            {
                                item.NominalCode_CC = "";
                            }

                            if (item.NominalCode_Dept == null)
                            {
                                item.NominalCode_Dept = "";
                            }

                            var nominal = nominalTotals.Find(o => o.Nominal == item.NominalCode && o.CC == item.NominalCode_CC && o.Dept == item.NominalCode_Dept);

                            if (nominal == null)
                            {
                                nominalTotals.Add(new NominalTotalContainer(item.NominalCode, item.NominalCode_CC, item.NominalCode_Dept, Convert.ToDecimal(item.NetAmount)));
                            }
                            else
                            {
                                nominal.Total += Convert.ToDecimal(item.NetAmount);
                            }

                            var tax = taxTotals.Find(o => o.Code == Convert.ToInt32(item.TaxCode));

                            if (tax == null)
                            {
                                taxTotals.Add(new TaxContainer(Convert.ToInt32(item.TaxCode), Convert.ToDecimal(item.NetAmount), Convert.ToDecimal(item.TaxAmount)));
                            }
                            else
                            {
                                tax.TotalTax += Convert.ToDecimal(item.TaxAmount);
                                tax.TotalNet += Convert.ToDecimal(item.NetAmount);
                            }
                        }
                    }

                    // The analysis is cleared and refilled from the aggregated totals, and
                    // TaxValue is rebuilt from the same tax list before Update commits.
                    invoice.ClearNominalAnalysis();

                    foreach (var key in nominalTotals)
                    {
                        var tmpitem = invoice.AddNominalAnalysisItem();
                        tmpitem.SetNominalSpecification(key.Nominal, key.CC, key.Dept);
                        tmpitem.Amount = key.Total;
                    }

                    invoice.TaxValue = 0;
                    invoice.ClearTaxAnalysisItems();

                    foreach (var key in taxTotals)
                    {
                        invoice.TaxValue += key.TotalTax;
                        invoice.AddTaxAnalysisItem(key.Code, key.TotalNet, key.TotalTax);
                    }

                    invoice.Update();

                    success = true;
                }
            }
            catch (Exception e)
            {
                // Any failure is wrapped in a SageException without a stage number; the cause is
                // only in the inner exception.
                throw new SageException("Failed to post transaction", e);
            }

            return success;
        }

        /// <summary>
        /// Posts a purchase invoice or a purchase credit note against a supplier. PaymentType picks
        /// the instrument, and the header, rate and aggregation steps repeat the sales path with
        /// Supplier in place of Customer.
        /// </summary>
        private bool _PostPurchaseLedgerTransaction()
        {
            bool success = false;

            try
            {
                global::Sage200Core_Common.ISage200CoreSupplier supplier = null;

                if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                {
                    supplier = Sage200Core16.Sage200_16_SupplierFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                {
                    supplier = Sage200Core17_r2_sp1.Sage200_17_r2_sp1_SupplierFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                {
                    supplier = Sage200Core18.Sage200_18_SupplierFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                {
                    supplier = Sage200Core19.Sage200_19_SupplierFactory.Fetch(AccountRef);
                }
                else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                {
                    supplier = Sage200Core20.Sage200_20_SupplierFactory.Fetch(AccountRef);
                }

                // A supplier that is not found, or an unrecognised Version, returns false with
                // nothing posted.
                if (supplier != null)
                {
                    var nominalTotals = new List<NominalTotalContainer>();
                    var taxTotals = new List<TaxContainer>();

                    global::Sage200Core_Common.ISage200CorePI invoice = null;

                    // PaymentType is checked a second time here because PostTransaction sends both
                    // purchase types to this one method. PurchaseCredit builds a credit note
                    // instrument and PurchaseInvoice builds an invoice instrument for the
                    // configured version.
                    if (PaymentType == TransactionType.PurchaseCredit)
                    {
                        if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                        {
                            invoice = new Sage200Core16.Sage200_16_PurchaseCreditNoteInstrument(sageApp as Sage200Core16.Sage200_16_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                        {
                            invoice = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_PurchaseCreditNoteInstrument(sageApp as Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                        {
                            invoice = new Sage200Core18.Sage200_18_PurchaseCreditNoteInstrument(sageApp as Sage200Core18.Sage200_18_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                        {
                            invoice = new Sage200Core19.Sage200_19_PurchaseCreditNoteInstrument(sageApp as Sage200Core19.Sage200_19_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                        {
                            invoice = new Sage200Core20.Sage200_20_PurchaseCreditNoteInstrument(sageApp as Sage200Core20.Sage200_20_App);
                        }
                    }
                    else if (PaymentType == TransactionType.PurchaseInvoice)
                    {
                        if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                        {
                            invoice = new Sage200Core16.Sage200_16_PurchaseInvoiceInstrument(sageApp as Sage200Core16.Sage200_16_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                        {
                            invoice = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_PurchaseInvoiceInstrument(sageApp as Sage200Core17_r2_sp1.Sage200_17_r2_sp1_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                        {
                            invoice = new Sage200Core18.Sage200_18_PurchaseInvoiceInstrument(sageApp as Sage200Core18.Sage200_18_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                        {
                            invoice = new Sage200Core19.Sage200_19_PurchaseInvoiceInstrument(sageApp as Sage200Core19.Sage200_19_App);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                        {
                            invoice = new Sage200Core20.Sage200_20_PurchaseInvoiceInstrument(sageApp as Sage200Core20.Sage200_20_App);
                        }
                    }

                    // Supplier takes the place of Customer. Dates and number follow the same rules
                    // as the sales paths, with PostedDate always set to today.
                    invoice.Supplier = supplier;
                    invoice.InstrumentDate = InvoiceDate;
                    invoice.PostedDate = DateTime.Today;
                    invoice.InstrumentNo = InvoiceNumber;
                    
                    // The currency coordinator is built by casting the instrument to the version's
                    // purchase invoice class, so the instrument and the coordinator must come from
                    // the same version.
                    if (global::Garrora.Settings.Accounts.Sage200.UseSage200ExchangeRates == false)
                    {
                        global::Sage200Core_Common.ISage200CoreCurrencyCoordinator exchangeRate = null;

                        if (global::Garrora.Settings.Accounts.Sage200.Version == 16)
                        {
                            exchangeRate = new Sage200Core16.Sage200_16_CurrencyCoordinator((Sage200Core16.Sage200_16_PurchaseInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 17)
                        {
                            exchangeRate = new Sage200Core17_r2_sp1.Sage200_17_r2_sp1_CurrencyCoordinator((Sage200Core17_r2_sp1.Sage200_17_r2_sp1_PurchaseInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 18)
                        {
                            exchangeRate = new Sage200Core18.Sage200_18_CurrencyCoordinator((Sage200Core18.Sage200_18_PurchaseInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 19)
                        {
                            exchangeRate = new Sage200Core19.Sage200_19_CurrencyCoordinator((Sage200Core19.Sage200_19_PurchaseInvoiceInstrument)invoice);
                        }
                        else if (global::Garrora.Settings.Accounts.Sage200.Version == 20)
                        {
                            exchangeRate = new Sage200Core20.Sage200_20_CurrencyCoordinator((Sage200Core20.Sage200_20_PurchaseInvoiceInstrument)invoice);
                        }

                        // Supplier currency flags drive the rate in the same way as customer
                        // flags: the reciprocal of ForeignRate for euro and the rate unchanged for
                        // other non-base currencies.
                        if (supplier.ThisIsEuroCurrency)
                        {
                            // Get opposite of defined to rate
                            exchangeRate.DefinedCurrencyToRate = 1 / Convert.ToDecimal(ForeignRate);
                        }
                        else if (!supplier.ThisIsBaseCurrency)
                        {
                            exchangeRate.DefinedCurrencyFromRate = Convert.ToDecimal(ForeignRate);
                        }

                        invoice.DocumentToBaseCurrencyRateCopy(exchangeRate);
                    }

                    // Freight Line
                    invoice.NetValue = Convert.ToDecimal(CarriageNet);

                    // Positive carriage seeds the nominal and tax totals first, so items with the
                    // same key or code accumulate into the carriage entries.
                    if (CarriageNet > 0)
                    {
                        nominalTotals.Add(new NominalTotalContainer(CarriageNominalCode, CarriageNominalCode_CC, CarriageNominalCode_Dept, Convert.ToDecimal(CarriageNet)));
                        taxTotals.Add(new TaxContainer(Convert.ToInt32(CarriageTaxCode), Convert.ToDecimal(CarriageNet), Convert.ToDecimal(CarriageTax)));
                    }

                    // Same rules as the sales loops: only lines with positive NetAmount count,
                    // null CC and Dept are blanked on the item, nominal totals are keyed on all
                    // three parts and tax totals on the integer code.
                    foreach (InvoiceItem item in Items)
                    {
                        if (item.NetAmount > 0)
                        {
                            invoice.NetValue += Convert.ToDecimal(item.NetAmount);

                            if (item.NominalCode_CC == null)
                            {
                                item.NominalCode_CC = "";
                            }

                            if (item.NominalCode_Dept == null)
                            {
                                item.NominalCode_Dept = "";
                            }

                            var nominal = nominalTotals.Find(o => o.Nominal == item.NominalCode && o.CC == item.NominalCode_CC && o.Dept == item.NominalCode_Dept);

                            if (nominal == null)
                            {
                                nominalTotals.Add(new NominalTotalContainer(item.NominalCode, item.NominalCode_CC, item.NominalCode_Dept, Convert.ToDecimal(item.NetAmount)));
                            }
                            else
                            {
                                nominal.Total += Convert.ToDecimal(item.NetAmount);
                            }

                            var tax = taxTotals.Find(o => o.Code == Convert.ToInt32(item.TaxCode));

                            if (tax == null)
                            {
                                taxTotals.Add(new TaxContainer(Convert.ToInt32(item.TaxCode), Convert.ToDecimal(item.NetAmount), Convert.ToDecimal(item.TaxAmount)));
                            }
                            else
                            {
                                tax.TotalTax += Convert.ToDecimal(item.TaxAmount);
                                tax.TotalNet += Convert.ToDecimal(item.NetAmount);
                            }
                        }
                    }

                    // Clears the nominal analysis and refills it one line per key in first-seen
                    // order. The tax analysis and TaxValue are then rebuilt from the tax list.
                    invoice.ClearNominalAnalysis();

                    foreach (var key in nominalTotals)
                    {
                        var tmpitem = invoice.AddNominalAnalysisItem();
                        tmpitem.SetNominalSpecification(key.Nominal, key.CC, key.Dept);
                        tmpitem.Amount = key.Total;
                    }

                    invoice.TaxValue = 0;
                    invoice.ClearTaxAnalysisItems();

                    foreach (var key in taxTotals)
                    {
                        invoice.TaxValue += key.TotalTax;
                        invoice.AddTaxAnalysisItem(key.Code, key.TotalNet, key.TotalTax);
                    }

                    // Commits the purchase document; success is set only after this call returns.
                    invoice.Update();

                    success = true;
                }
            }
            catch (Exception e)
            {
                // Wraps any failure in a SageException with the original exception inside and no
                // stage number.
                throw new SageException("Failed to post transaction", e);
            }

            return success;
        }

        /// <summary>
        /// Dispatches on PaymentType to one of the three posting methods. The result is their
        /// return value, or false for an unhandled type.
        /// </summary>
        private bool PostTransaction()
        {
            switch (PaymentType)
            {
                case TransactionType.SalesInvoice:
                    return _PostSalesLedgerTransaction();

                case TransactionType.PurchaseInvoice:
                    return _PostPurchaseLedgerTransaction();

                case TransactionType.SalesCredit:
                    return _PostSalesLedgerCreditTransaction();

                // Purchase credits share the purchase method, which tells them apart from invoices
                // by reading PaymentType again.
                case TransactionType.PurchaseCredit:
                    return _PostPurchaseLedgerTransaction();
            }

            // Reached for any PaymentType not listed above. Post then reports false and no Sage
            // object is created.
            return false;
        }
    }
}
