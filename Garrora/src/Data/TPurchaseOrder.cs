/*
 * Models a purchase order: LoadDataSpecific fills private fields from a data reader,
 * change-checked properties edit them, and UpdateSpecific writes the header row before saving
 * items, documents, action lists, classifications and a user delivery address, then re-saving
 * linked jobs and projects. Related records such as the company, addresses, carriage tax code,
 * items and linked jobs or invoices load on first read and sit behind *_CACHED flags that the
 * matching setters reset. AsAccountingPO converts the order for the QBO, SageL50, Xero or
 * QuickBooks providers, and CheckForAccounts validates that result. CreatePI and the AddItems
 * methods copy items into purchase invoices and link both sides.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Text;
using System.Data.Common;

using Garrora.Data;
using Garrora.Attributes;
using Garrora.Accounting.Interfaces;

using Garrora.Utilities;
using Garrora.Printing;
using System.Reflection;

using Garrora.Interfaces;
using Garrora.Accounting;
using Core.Exceptions;

namespace Garrora.Data
{
    public class TPurchaseOrder : TBase, IAccountingPoObject, IAccountingObject, INumberedAccountingObject, IHasNotes, IHasDocuments, IHasClassifications, IIsLinkable, IHasActionLists, Interfaces.IBase, Interfaces.IHasCurrency, Interfaces.IHasCompany, Interfaces.IHasUserDeliveryAddress, INetworkNotifyOnDelete, Interfaces.IHasPurchaseInvoices, Interfaces.IObjectLinkDescription, Interfaces.IHasJobSheets, Interfaces.IIsGenericSearchable, Interfaces.IPrintable, Interfaces.IHasSignatures, Interfaces.ISignatureUseItem, Interfaces.IHasCalls, Interfaces.IRemoteCustomerIsolation, Interfaces.IRemoteSiteIsolation, Interfaces.IHasItemNumber, Interfaces.ISupportsPropertyChangeNotificationsV2, Interfaces.IHasPCNCalculatedFields, Interfaces.ISupportsOldPCN
    {
        #region Public/Private vars
        /// <summary>
        /// Set to true after any change made to item prices or discounts
        /// </summary>
        public bool LastCostPropertiesEdited = false;
        /// <summary>
        /// ID of the delivery address record. Values of zero or less mean none, and the
        /// DeliveryAddress setter stores -1 when given null. UpdateSpecific writes 0 to the column
        /// when no address resolves.
        /// </summary>
        private int _DeliveryAddressID;
        /// <summary>
        /// Written only by the UseUserDeliveryAddress setter and read by the second
        /// delivery-address save block in UpdateSpecific. The UseUserDeliveryAddress getter ignores
        /// it and derives its answer from the address's ForeignTable instead.
        /// </summary>
        private bool _UseUserDeliveryAddress = false;

        /// <summary>
        /// Zero means the order has not been numbered yet; UpdateSpecific assigns GetNextPONumber
        /// before the first write.
        /// </summary>
        private int _PONumber = 0;
        private string _Title;
        private string _Prefix;
        private string _Description;
        private DateTime? _OrderDate;
        private string _OurRef = "";
        private string _SupplierRef = "";
        private int _CurrencyID;
        private decimal _ExchangeRate = 0m;
        private DateTime _ExchangeRateDate;
        /// <summary>
        /// Refreshed as a side effect of every TotalNettCalculated read. UpdateSpecific reads
        /// TotalNettCalculated for the TotalNett column and then copies this value into
        /// _TotalStored, so the stored total matches what was just written.
        /// </summary>
        private decimal _TotalCalculated = 0m;		// using this to calc total whereever items are edited, can't wait for db update
        /// <summary>
        /// Nett total including carriage, as last loaded from or written to the TotalNett column.
        /// TotalStored and the formatted and native-currency totals read it rather than
        /// recalculating from items.
        /// </summary>
        private decimal _TotalStored = 0m;
        /// <summary>
        /// Tax total loaded from the TotalTax column. UpdateSpecific writes TotalTaxCalculated to
        /// that column but does not refresh this field.
        /// </summary>
        private decimal _TotalTaxStored = 0m;
        private decimal _Carriage = 0m;
        /// <summary>
        /// Changing it through CarriageTaxCodeID reloads _CarriageTaxRate from the tax code record.
        /// </summary>
        private int _CarriageTaxCodeID;
        private decimal _CarriageTaxRate = 0m;
        /// <summary>
        /// Carriage tax rounded to two places. RecalcCarriageTax keeps it in step with
        /// _CarriageTaxNotRounded whenever Carriage or CarriageTaxRate changes.
        /// </summary>
        private decimal _CarriageTax = 0m;
        /// <summary>
        /// Carriage tax to six places. TotalTaxCalculated adds this instead of _CarriageTax when
        /// RoundItemTax is false, and Xero carriage lines carry it as TaxAmountNotRounded.
        /// </summary>
        private decimal _CarriageTaxNotRounded = 0m;
        private int _CompanyID;
        /// <summary>
        /// Key for the invoice address. The Address getter loads the most recent TAddress with this
        /// grouping, and UpdateSpecific writes it only when no v3InvoiceAddress override text is
        /// set.
        /// </summary>
        private int _AddressGrouping;

        private int _CategoryClassificationID;
        private string _CarriageNominalCode = "";
        private bool _PostedAccounts;
        private DateTime? _PostedAccountsDate;
        private string _AccountsDescription = "";
        private bool _OrderPlaced = false;
        /// <summary>
        /// Free text. UpdateSpecific also writes a RequiredByDate column whenever this text parses
        /// as a date.
        /// </summary>
        private string _RequiredBy = "";
        /// <summary>
        /// Chooses whether TotalTaxCalculated sums per-item rounded tax or unrounded tax.
        /// SetDefaultValues seeds it from Settings.Tax.RoundVATPerItem.
        /// </summary>
        private bool _RoundItemTax;
        private string _Sage200CarriageCostCentre;
        private string _Sage200CarriageDept;
        /// <summary>
        /// Multi-line override for the invoice address. When non-empty, Address returns an object
        /// parsed from it by v3InvoiceAddressObject instead of the grouping-based record.
        /// </summary>
        private string _v3InvoiceAddress;
        /// <summary>
        /// Same kind of override for the delivery address, consumed by v3DeliveryAddressObject and
        /// DeliveryAddress.
        /// </summary>
        private string _v3DeliveryAddress;

        #region Cachings
        private List<TDocument> _DocumentsNoDataIncludingDeleted;
        /// <summary>
        /// Each public flag marked GarroraCacheFlag pairs with the private field above it. False
        /// makes the next getter reload that field, so setters and save code reset these flags to
        /// force a fresh load.
        /// </summary>
        [GarroraCacheFlag()]
        public bool Documents_No_Data_CACHED = false;
        private int _CreatedByContactID;
        /// <summary>
        /// Set back to false by the CreatedByContactID setter so that CreatedByContact reloads for
        /// the new ID.
        /// </summary>
        public bool CreatedBy_CACHED = false;
        private TContact _CreateByContact;
        /// <summary>
        /// Filled only by LoadDataSpecific and exposed read-only as RequiredByDate. UpdateSpecific
        /// derives the saved column from the RequiredBy text rather than from this field.
        /// </summary>
        private DateTime? _requiredByDate;
        private TUser _CreatedByUser;
        [GarroraCacheFlag()]
        public bool CreatedByUser_CACHED = false;
        private TClassification _CategoryClassification;
        [GarroraCacheFlag()]
        public bool CategoryClassification_CACHED = false;
        private TTaxCode _CarriageTaxCode;
        [GarroraCacheFlag()]
        public bool CarriageTaxCode_CACHED = false;
        private List<TActionList> _ActionLists;
        [GarroraCacheFlag()]
        public bool ActionLists_CACHED = false;
        private TClassificationContainer _ClassificationContainer;
        [GarroraCacheFlag()]
        public bool ClassificationContainer_CACHED = false;
        private string _SupplierAccountCode;
        [GarroraCacheFlag()]
        public bool    SupplierAccountCode_CACHED = false;
        private TCompany _Company;
        [GarroraCacheFlag()]
        public bool Company_CACHED = false;

        private TAddress _v3InvoiceAddressObject;
        [GarroraCacheFlag()]
        public bool  v3InvoiceAddressObject_CACHED = false;
        private TAddress _Address;
        [GarroraCacheFlag()]
        public bool Address_CACHED = false;
        private TCompany _LocationCompany;
        [GarroraCacheFlag()]
        public bool LocationCompany_CACHED = false;

        private TAddress _v3DeliveryAddressObject;
        [GarroraCacheFlag()]
        public bool v3DeliveryAddressObject_CACHED = false;
        private TAddress _DeliveryAddress;
        [GarroraCacheFlag()]
        public bool DeliveryAddress_CACHED = false;
        private List<TDocument> _DocumentsIncludingDeleted;
        [GarroraCacheFlag()]
        public bool Documents_CACHED = false;
        private List<TBase> _LinkedObjects;
        [GarroraCacheFlag()]
        public bool LinkedObjects_CACHED = false;
        private List<TJob> _Jobs;
        [GarroraCacheFlag()]
        public bool Jobs_CACHED = false;
        private List<TPurchaseInvoice> _PurchaseInvoices;
        [GarroraCacheFlag()]
        public bool PurchaseInvoices_CACHED = false;
        /// <summary>
        /// Items including ones marked InMemoryDeleted; most readers filter those out.
        /// GetNextItemOrder and GetNextItemOrderAboveItem scan this field directly, so
        /// Items_IncludingDeleted must have loaded it first, as AddItem does.
        /// </summary>
        private List<TPurchaseOrderItem> _Items_IncludingDeleted;
        [GarroraCacheFlag()]
        public bool Items_IncludingDeleted_CACHED = false;
        /// <summary>
        /// Controls reloading of _Calls; CreateCall and ClearCallCachedFlag reset it.
        /// </summary>
        [GarroraCacheFlag()]
        public bool Calls_CACHED = false;
        private List<TCall> _Calls;
        #endregion
        #endregion

        /// <summary>
        /// Table name and friendly name are looked up once from the shared metadata keyed by this
        /// type; queries, link records and signature instances use them.
        /// </summary>
        public static string DatabaseTableName = TConst.ObjectMetadata[typeof(TPurchaseOrder)].DatabaseTable;
        public static string FriendlyName = TConst.ObjectMetadata[typeof(TPurchaseOrder)].FriendlyName;

        #region QBO


        /// <summary>
        /// Builds a QBO purchase order in three steps. First come the header fields. Then an
        /// analysis pass over all non-deleted items, plus carriage, lets the QBOItemAnalyser
        /// resolve them in one batch. Finally it adds either one summary line or one line per item
        /// plus a carriage line, each account-based or item-based depending on the analysis result.
        /// </summary>
        private Accounting.Interfaces.IPurchaseOrder AsQBOAccountingPO(Accounting.Interfaces.IAccountsProvider ap)
        {
            // Null when the provider is not QBO. AsAccountingPO routes here only after an is-check
            // on QBOAccountsProvider, and the CreatePurchaseOrder call two lines down relies on
            // that.
            Accounting.Providers.QuickBooksOnline.QBOAccountsProvider QBOProvider = ap as Accounting.Providers.QuickBooksOnline.QBOAccountsProvider;
            // Loaded once here and handed to _AsQBOAccountingPO_SingleItem, which matches its
            // chosen tax code against this list.
            List<TTaxCode> taxCodes = Data.TTaxCode.GetList();
            Accounting.Interfaces.IPurchaseOrder accountsPO = QBOProvider.CreatePurchaseOrder();
            if (OrderDate != null) accountsPO.OrderDate = OrderDate.Value;
            // Unlike the generic path, the rate is sent even when the order is in the default
            // currency.
            accountsPO.ForeignRate = Convert.ToDouble(ExchangeRate);
            if (Company != null)
            {
                // The display name is set first and then replaced with the provider's formatted
                // company name when a QBO provider is present.
                accountsPO.Name = Company.DisplayName;
                if (QBOProvider != null)
                {
                    string companyName = Accounting.Providers.QuickBooksOnline.QBOAccountsProvider.GetCompanyName(Company);
                    accountsPO.Name = companyName;
                    // With the QBO cache enabled, the supplier id comes from the connection's
                    // accounts cache by name. Otherwise the provider is asked directly, and
                    // SupplierId is set only when a non-empty id comes back.
                    if (Settings.Accounts.QBO.EnableCache)
                    {
                        ((Garrora.Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).SupplierId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactIdForContactName(QBOProvider, companyName);
                    }
                    else
                    {
                        string SupplierID = QBOProvider.GetSupplierID(companyName);
                        if (!string.IsNullOrEmpty(SupplierID))
                        {
                            ((Garrora.Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).SupplierId = Convert.ToInt32(SupplierID);
                        }
                    }
                }
            }
            if (QBOProvider != null)
            {
                // Three optional custom fields. Any mapping set to None is skipped; otherwise
                // GetPOCustomFieldValue derives the value from this order.
                if (Settings.Accounts.QBO.PurchaseFieldMapping1 != Garrora.Settings.Accounts.QBO.eQBOPurchaseCustomFieldMapping.None) ((Accounting.Providers.QuickBooksOnline.QBOPurchaseOrder)accountsPO).CustomField1Value = Accounting.Providers.QuickBooksOnline.QBOAccountsProvider.GetPOCustomFieldValue(Settings.Accounts.QBO.PurchaseFieldMapping1, this);
                if (Settings.Accounts.QBO.PurchaseFieldMapping2 != Garrora.Settings.Accounts.QBO.eQBOPurchaseCustomFieldMapping.None) ((Accounting.Providers.QuickBooksOnline.QBOPurchaseOrder)accountsPO).CustomField2Value = Accounting.Providers.QuickBooksOnline.QBOAccountsProvider.GetPOCustomFieldValue(Settings.Accounts.QBO.PurchaseFieldMapping2, this);
                if (Settings.Accounts.QBO.PurchaseFieldMapping3 != Garrora.Settings.Accounts.QBO.eQBOPurchaseCustomFieldMapping.None) ((Accounting.Providers.QuickBooksOnline.QBOPurchaseOrder)accountsPO).CustomField3Value = Accounting.Providers.QuickBooksOnline.QBOAccountsProvider.GetPOCustomFieldValue(Settings.Accounts.QBO.PurchaseFieldMapping3, this);
            }

            accountsPO.ForeignCurrencyCode = Currency.ISOCODEA;
            // Starts as "0". With QuickBooks document numbering on it becomes null; otherwise it
            // is Prefix plus the number zero-padded to the configured digit count.
            accountsPO.OrderNumber = "0";
            if (Settings.Accounts.QBO.UseQuickbooksDocumentNumbers)            
                accountsPO.OrderNumber = null;
            else
            {
                string qboFormat = "";
                // Builds a format of N zeros. With 5 digits, prefix "PO" and number 42 the result
                // is "PO00042"; with 0 digits the empty format prints just "42".
                for (int i = 1; i <= Settings.Accounts.QBO.QBOPOFormatNumDigits; i++)
                {
                    qboFormat += "0";
                }
                accountsPO.OrderNumber = Prefix + PONumber.ToString(qboFormat);
            }

            // Non-deleted items sorted by ItemOrder. Both the analysis pass and the line pass walk
            // this same list, so their entries correspond.
            List<TPurchaseOrderItem> items = new List<TPurchaseOrderItem>(Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
              {
                  return !o.InMemoryDeleted;
              }));
            items.Sort(delegate(TPurchaseOrderItem a, TPurchaseOrderItem b)
            { return a.ItemOrder.CompareTo(b.ItemOrder); });

            ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).Analysis = new Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.AnalysisContainer();
            // Adds one analysis entry per item, keyed by the item ID and not marked as carriage.
            // The line pass later finds each item's entry by that ID.
            foreach (TPurchaseOrderItem item in items)
            {
                Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item analysisItem = new Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item(item.ID, false);
                analysisItem.ProductCode = item.PartReference;
                analysisItem.Description = item.Description_PlainText.Trim();
                analysisItem.Nominal = item.SageNominalCode;

                ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).Analysis.Items.Add(analysisItem);
            }

            // Carriage gets its own entry with ID -1 and the carriage flag. It carries either the
            // configured product code and description or the PO's carriage nominal, so the
            // analyser can resolve it together with the items.
            if (Carriage > 0)
            {
                Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item carriageAnalysisItem = new Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item(-1, true);
                if (Settings.Accounts.QBO.ExpenseUseSalesProductCodeForCarriage)
                {
                    carriageAnalysisItem.ProductCode = Settings.Accounts.QBO.CarriageProductOrService_ProductCode;
                    carriageAnalysisItem.Description = Settings.Accounts.QBO.CarriageProductOrService_Desc;
                }
                else
                {
                    carriageAnalysisItem.Nominal = CarriageNominalCode;
                }

                ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).Analysis.Items.Add(carriageAnalysisItem);
            }

            //Perform analysis of all items as this can save a huge number of requests being made late on, especially when auto creating products
            Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.ProcessItems_PURCHASE(ap as Accounting.Providers.QuickBooksOnline.QBOAccountsProvider, ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).Analysis);
            // Read once so that every item line uses the same setting.
            bool prefixDescWithPartRef = Settings.Accounts.QBO.IncludePartRefInDesc;

            // Single-item mode sends one line for the whole order. accountsPO is passed in so the
            // helper can read the analysis results just produced.
            if (Settings.Accounts.QBO.PostPurchaseOrderAsSingleItem)
            {
                accountsPO.Items.Add(_AsQBOAccountingPO_SingleItem(QBOProvider, accountsPO, taxCodes)); //NB. We pass the po object in so the analyser has taken place
            }
            else
            {
                int itemID = 1;
                foreach (TPurchaseOrderItem item in items)
                {
                    // Finds this item's analysis entry by item ID, matching the entry added in the
                    // first pass.
                    Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item analysisItem = ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).Analysis.Items.Find(delegate(Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item o)
                    {
                        return (o.ItemID == item.ID);
                    }
                    );

                    Accounting.InvoiceItem poItem;

                    // FoundByNominal yields an account-based line that posts to the nominal. Any
                    // other status yields an item-based line referencing the resolved StockID.
                    if (analysisItem.ProductLinkStatus == Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.eProductLinkStatus.FoundByNominal)
                    {
                        //Already have a Qbo product to use on a per item nominal basis
                        poItem = new Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem();
                        ((Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem)poItem).Account = analysisItem.Nominal;
                    }
                    else
                    {
                        //We either found the product or we created/updated it
                        poItem = new Accounting.Providers.QuickBooksOnline.QBOItemBasedPurchaseItem();

                        poItem.StockId = Convert.ToInt32(analysisItem.StockID);
                    }
                    // The prefix applies only when the setting is on and PartRef is non-empty,
                    // giving for example "ABC-1 - Bracket".
                    if (prefixDescWithPartRef && !string.IsNullOrEmpty(item.PartRef))
                    {

                        poItem.Description = item.PartRef + " - " + item.Description_PlainText;
                    }
                    else
                    {
                        poItem.Description = item.Description_PlainText;
                    }

                    // Tax fields stay unset when the item has no tax code. DRC codes also set the
                    // line's IsDRC flag.
                    if (item.TaxCode != null)
                    {
                        poItem.TaxCode = item.TaxCode.QBOPurchaseTaxCodeID;
                        ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)poItem).TaxRateID = item.TaxCode.QBOPurchaseTaxRateID;

                        if (item.TaxCode.DRC)
                        {
                            ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)poItem).IsDRC = true;
                        }
                    }

                    poItem.OrderQuantity = Convert.ToDouble(item.Quantity); 
                    poItem.UnitPrice = Convert.ToDouble(item.PriceEach);
                    poItem.NetAmount = Convert.ToDouble(item.TotalNett);
                    poItem.TaxAmount = Convert.ToDouble(item.TaxAmount);
                    // Divides by the unit of purchase in one of two ways. Example: Quantity 12,
                    // UnitOfPurchase 6, PriceEach 3. Quantity mode sends quantity 2 at 3; the
                    // other mode sends quantity 12 at 0.5. NetAmount stays TotalNett either way.
                    if (item.UnitOfPurchase > 1)
                    {
                        if (Settings.Accounts.QBO.UnitOfPurchaseMode == Settings.Accounts.QBO.eUnitOfSalePurchaseMode.Quantity)
                        {
                            poItem.OrderQuantity = Convert.ToDouble(item.Quantity / item.UnitOfPurchase);
                        }
                        else
                        {
                            poItem.UnitPrice = Convert.ToDouble(item.PriceEach / item.UnitOfPurchase);
                        }
                    }
                    poItem.UnitOfSale = item.UnitOfPurchase.ToString();

                    poItem.FullNetAmount = Convert.ToDouble(item.TotalNett);        // used for XERO
                    poItem.TaxRate = Convert.ToDouble(item.TaxRate);
                    itemID++;

                    accountsPO.Items.Add(poItem);
                }

                // The carriage line is added only for positive carriage. It uses the carriage
                // analysis entry found by its carriage flag rather than by ID.
                if (Carriage > 0)
                {
                    Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item carriageAnalysisItem = ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)accountsPO).Analysis.Items.Find(delegate(Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item o)
                    {
                        return o.IsCarriageItem == true;
                    }
                    );

                    Accounting.Providers.QuickBooksOnline.QBOPurchaseItem carrItem;

                    if (carriageAnalysisItem.ProductLinkStatus == Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.eProductLinkStatus.FoundByNominal)
                    {
                        //Already have a Qbo product to use on a per item nominal basis
                        carrItem = new Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem();
                        ((Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem)carrItem).Account = carriageAnalysisItem.Nominal;
                    }
                    else
                    {
                        //We either found the product or we created/updated it
                        carrItem = new Accounting.Providers.QuickBooksOnline.QBOItemBasedPurchaseItem();

                        carrItem.StockId = Convert.ToInt32(carriageAnalysisItem.StockID);
                    }

                    // Same tax handling as the item lines, taken from the carriage tax code and
                    // left unset when there is none.
                    if (CarriageTaxCode != null)
                    {
                        carrItem.TaxCode = CarriageTaxCode.QBOPurchaseTaxCodeID;
                        carrItem.TaxRateID = CarriageTaxCode.QBOPurchaseTaxRateID;

                        if (CarriageTaxCode.DRC)
                        {
                            carrItem.IsDRC = true;
                        }
                    }

                    // Carriage is always one unit priced at the carriage net, with tax from
                    // CarriageTaxAmount and the configured carriage text.
                    carrItem.OrderQuantity = 1;
                    carrItem.UnitPrice = Convert.ToDouble(Carriage);
                    carrItem.NetAmount = Convert.ToDouble(Carriage);
                    carrItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
                    carrItem.UnitOfSale = "1";
                    carrItem.FullNetAmount = Convert.ToDouble(Carriage);        // used for XERO
                    carrItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
                    carrItem.Description = Settings.Accounts.QBO.CarriageText;

                    accountsPO.Items.Add(carrItem);
                }
            }

            return accountsPO;
        }

        #endregion


        /// <summary>
        /// Builds the single summary line for QBO: quantity 1 at the order's calculated nett total,
        /// described by AccountsDescription, with a tax code picked from the order's items and
        /// carriage.
        /// </summary>
        private Accounting.InvoiceItem _AsQBOAccountingPO_SingleItem(Accounting.Interfaces.IAccountsProvider provider, Accounting.Interfaces.IPurchaseOrder po, List<TTaxCode> taxCodes)
        {
            // This first instance is replaced in both branches below; which branch runs depends on
            // the first analysis entry.
            Accounting.InvoiceItem item = new Accounting.Providers.QuickBooksOnline.QBOItemBasedPurchaseItem();

            // Uses the first analysis entry, which is the first sorted item, or the carriage entry
            // when the order has no items. The list must hold at least one entry for this index to
            // succeed.
            Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.Item analysisItem = ((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)po).Analysis.Items[0];
            if (analysisItem.ProductLinkStatus == Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.eProductLinkStatus.FoundByNominal)
            {
                //Already have a Qbo product to use on a per item nominal basis
                item = new Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem();
                ((Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountBasedPurchaseItem)item).Account = analysisItem.Nominal;
            }
            else
            {
                //We either found the product or we created/updated it
                item = new Accounting.Providers.QuickBooksOnline.QBOItemBasedPurchaseItem();

                item.StockId = Convert.ToInt32(analysisItem.StockID);
            }
            // TotalNettCalculated includes carriage, so the single line carries the whole nett
            // amount.
            item.OrderQuantity = 1;
            item.UnitPrice = Convert.ToDouble(TotalNettCalculated);
            item.UnitOfSale = "1";
            item.Description = AccountsDescription;

            // Tax code fallback order: the general code from settings, replaced by the company's
            // general VAT code when there is a company, and replaced again below when every item
            // and the carriage share one code.
            int taxCodeToUse = Settings.Tax.GeneralTaxCode;
            if (Company != null)
            {
                taxCodeToUse = Company.GeneralVATCode;
            }

            List<int> taxCodes2 = new List<int>();
            // Collects distinct item tax code numbers; every item is read through TaxCode.Code
            // here.
            foreach (TPurchaseOrderItem item2 in Items)
            {
                if (!taxCodes2.Contains(item2.TaxCode.Code))
                    taxCodes2.Add(item2.TaxCode.Code);
            }

            // Carriage adds its code only when carriage is positive and has a tax code.
            if (Carriage > 0 && CarriageTaxCode != null && !taxCodes2.Contains(CarriageTaxCode.Code))
                taxCodes2.Add(CarriageTaxCode.Code);

            // StockId is set again from the first analysis entry after the branch above.
            if (((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)po).Analysis.Items.Count > 0)
            {
                item.StockId = Convert.ToInt32(((Accounting.Providers.QuickBooksOnline.QBOPurchaseTransaction)po).Analysis.Items[0].StockID);
            }

            #region Set item tax code
            // Example: item codes 1 and 1 with carriage code 1 give a single code, 1, which is
            // used. Codes 1 and 9 give two codes, so the fallback stays.
            if (taxCodes2.Count == 1)
                taxCodeToUse = taxCodes2[0];            

            // Looks the chosen code number up in the list loaded by the caller. If none matches,
            // the line goes out without tax fields.
            TTaxCode taxCode = taxCodes.Find(delegate(TTaxCode o)
            { return o.Code == taxCodeToUse; });

            if (taxCode != null)
            {
                item.TaxCode = taxCode.QBOPurchaseTaxCodeID;
                ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)item).TaxRateID = taxCode.QBOPurchaseTaxRateID;

                if (taxCode.DRC)
                {
                    ((Accounting.Providers.QuickBooksOnline.QBOPurchaseItem)item).IsDRC = true;
                }
            }
            #endregion

            // Net and full net are both the whole nett total; tax is the order's calculated total
            // tax.
            item.FullNetAmount = Convert.ToDouble(TotalNettCalculated);        // used for XERO
            item.NetAmount = Convert.ToDouble(TotalNettCalculated);
            item.TaxAmount = Convert.ToDouble(TotalTaxCalculated);

            return item;

        }

        /// <summary>
        /// Runs the SageL50 posting checks in sequence: numbering clash, account reference,
        /// supplier existence with optional auto-creation, non-zero total, carriage nominal and tax
        /// code, per-item nominal and tax code, then project ids and cost codes. Each stage runs
        /// only while info.OK holds, so the first stage that leaves info not OK stops the later
        /// ones.
        /// </summary>
        private void CheckForAccountsSageL50(TInvoice.AccountingCheckInfo info, Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IPurchaseOrder accountsPO, Accounting.CheckStuff checkStuff)
        {
            // The provider's tax code list, matched later against "T" followed by the local code.
            List<Accounting.TaxCode> taxCodes = ap.GetTaxCodes();

            if (info.OK)
            {
                // Applies only when numbers come from the accounts side and are synchronised. The
                // provider's next PO reference must not already belong to a different local order.
                if (!Settings.Accounts.SageL50.UseGarroraNumbers && Settings.Accounts.SageL50.SynchroniseNumbers)
                {
                    //reversed
                    string garroraNo = ap.GetNextPORef();
                    // GetID returns 0 when no live order carries that number, so only a different
                    // existing order triggers the error.
                    int cInvoiceID = GetID(Convert.ToInt32(garroraNo));
                    if (cInvoiceID > 0 && cInvoiceID != this.ID)
                    {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.garroraPOAlreadyExists;
                        info.AdditionalInfo = garroraNo;
                    }
                }
            }

            if (info.OK)
            {
                if (accountsPO.AccountRef == null || accountsPO.AccountRef == "")
                {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.blankAccountRef;
                }
            }

            // References longer than eight characters are rejected.
            if (info.OK && accountsPO.AccountRef != null && accountsPO.AccountRef.Length > 8)
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountRefTooLong;
            }

            // When the supplier is missing and auto-creation is on, the company is saved as a new
            // accounts record. If the supplier then exists, the error is reset to unknown and
            // info.OK is set back to true.
            if (info.OK && !ap.SupplierExists(accountsPO.AccountRef))
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
                info.AdditionalInfo = accountsPO.AccountRef;                

                if (Company != null && Settings.Accounts.SageL50.AutoCreateNewAccounts)
                {
                    if (Company.AsAccountingPurchaseRecord(ap).SaveAsNew())
                    {
                        if (ap.SupplierExists(accountsPO.AccountRef))
                        {
                            info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknown;
                            info.OK = true;
                        }
                    }
                }
            }

            #region ZeroValue Items
            if (info.OK)
            {
                // Sums the carriage net and each line's full net amount, and an exact zero total
                // fails. Example: carriage 0 and two lines of 0 give zeroValue, while a single
                // line of 0.01 passes.
                double total = accountsPO.CarriageNet;
                foreach (InvoiceItem item in accountsPO.Items)
                {
                    total += item.FullNetAmount;
                }

                if (total == 0)
                {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.zeroValue;
                }
            }
            #endregion

            // Carriage checks run only for positive carriage. The nominal must be present and must
            // exist, and "T" plus the carriage tax code must be in the provider list, so code 1 is
            // looked up as "T1".
            if (info.OK && accountsPO.CarriageNet > 0)
            {
                if (accountsPO.CarriageNominalCode == null || accountsPO.CarriageNominalCode == "")
                {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCarriageNominal;
                }
                else if (!ap.NominalExists(accountsPO.CarriageNominalCode))
                {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageNominalNotFound;
                    info.AdditionalInfo = accountsPO.CarriageNominalCode;
                }
                else
                {
                    string taxCodeCode = "T" + accountsPO.CarriageTaxCode.ToString();
                    if (taxCodes.Find(delegate(Accounting.TaxCode o) { return o.Code == taxCodeCode; }) == null)
                    {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.carriageVatCodeNotFound;
                        info.AdditionalInfo = taxCodeCode;
                    }
                }
            }

            if (info.OK)
            {
                // Checks every line in order and stops at the first failure: nominal present,
                // nominal exists, tax code present, then "T" plus the code present in the provider
                // list.
                foreach (InvoiceItem item in accountsPO.Items)
                {
                    if (item.NominalCode == null || item.NominalCode == "")
                    {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingItemNominal;
                        break;
                    }

                    if (!ap.NominalExists(item.NominalCode))
                    {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.nominalNotFound;
                        info.AdditionalInfo = item.NominalCode;
                        break;
                    }

                    if (item.TaxCode == null)
                    {
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeMissing;
                        break;
                    }
                    else
                    {
                        string taxCodeCode = "T" + item.TaxCode.ToString();
                        if (taxCodes.Find(delegate(Accounting.TaxCode o) { return o.Code == taxCodeCode; }) == null)
                        {
                            info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.vatCodeNotFound;
                            info.AdditionalInfo = taxCodeCode;
                            break;
                        }
                    }
                }
            }

            if (info.OK)
            {
                // Project checks apply only when the data version is 24 or later, project links
                // are not disabled and the provider supports the module. Even then they run only
                // if some line carries a project id or cost code.
                if (Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && !Settings.Accounts.SageL50.DisableProjectLink && ((Accounting.Providers.Sage50.SageAccountsProvider)ap).ProjectModuleSupported())
                {
                    if (accountsPO.Items.Exists(delegate (InvoiceItem o) { return o.SageProjectId.HasValue || !String.IsNullOrEmpty(o.SageProjectCostCode); }))
                    {
                        // Every project id must be in checkStuff.ProjectIDs; the first unknown one
                        // is reported with its id and reference.
                        foreach (InvoiceItem item in accountsPO.Items)
                        {
                            if (item.SageProjectId.HasValue)
                            {
                                if (!checkStuff.ProjectIDs.Contains(item.SageProjectId.Value))
                                {
                                    info.OK = false;
                                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.invalidProjectID;
                                    info.AdditionalInfo = "projectId=" + item.SageProjectId.Value.ToString() + " ref='" + item.SageProjectRef + "'";
                                    break;
                                }
                            }
                        }

                        // Cost codes are checked against checkStuff.ProjectCostCodes, and only
                        // after all ids have passed.
                        if (info.OK)
                        {
                            foreach (InvoiceItem item in accountsPO.Items)
                            {
                                if (!String.IsNullOrEmpty(item.SageProjectCostCode))
                                {
                                    if (!checkStuff.ProjectCostCodes.Contains(item.SageProjectCostCode))
                                    {
                                        info.OK = false;
                                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.invalidCostCode;
                                        info.AdditionalInfo = "cost code = '" + item.SageProjectCostCode + "'";
                                        break;

                                    }
                                }
                            }
                        }
                    }
                }
            }
        }


        #region Check for accountsXERO
        /// <summary>
        /// Runs the Xero posting checks. They cover tax total consistency when posting per item,
        /// currency presence, base-currency match, supplier presence and account number. Then comes
        /// the contact lookup, either through the live provider or the accounts cache, with
        /// optional contact creation when the contact is missing. Most failures return at once
        /// after recording the error code.
        /// </summary>
        private void CheckForAccountsXero(TInvoice.AccountingCheckInfo info, Garrora.Accounting.Providers.Xero.IXeroAccountsProvider ap, Accounting.Interfaces.IPurchaseOrder accountsPO)
        {
            if (!Settings.Accounts.Xero.PostPOAsSingleItem)
            {
                // Per-item tax plus carriage tax, summed and rounded to two places, must equal the
                // stored order tax. Example: item taxes 1.10 and 2.20 with carriage tax 0.50 give
                // 3.80, so a stored tax of 3.79 is reported with both figures.
                decimal totalTaxFromItemsUnrounded = 0;
                totalTaxFromItemsUnrounded += CarriageTaxAmount;
                foreach (TPurchaseOrderItem item in Items)
                {
                    totalTaxFromItemsUnrounded += item.TaxAmount;
                }
                decimal totalTaxFromItemsUnrounded2 = Rounding.Round(totalTaxFromItemsUnrounded, 2);

                if (totalTaxFromItemsUnrounded2 != this.TotalTaxStored)
                {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroPOTaxTotalDifferentToItems;
                    // The message mentions carriage only when there is carriage tax.
                    if (CarriageTaxAmount > 0)
                    {
                        info.AdditionalInfo = "PO Tax : " + TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item/Carriage Tax " + totalTaxFromItemsUnrounded2.ToString(Currency.DisplayFormat);
                    }
                    else
                    {
                        info.AdditionalInfo = "PO Tax : " + TotalTaxStored.ToString(Currency.DisplayFormat) + ",   Total of Item Tax " + totalTaxFromItemsUnrounded2.ToString(Currency.DisplayFormat);
                    }

                    return;
                }
            }

            // Currencies come from the connection's accounts cache for this provider.
            List<Accounting.Currency> currencies = TContext.Current.ConnectionSpecificData.AccountsCache.GetCurrencies(ap);
            if (Currency == null)
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingCurrency;
                return;
            }

            // When the Xero side marks a base currency, its code must equal the local default
            // currency's ISO code.
            if (currencies.Exists(delegate (Accounting.Currency o) { return o.BaseCurrency == true; }))
            {
                if (currencies.Find(delegate (Accounting.Currency o) { return o.BaseCurrency == true; }).Code != TCurrency.DefaultCurrency.ISOCODEA)
                {
                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.systemBaseCurrenciesMismatch;
                    info.AdditionalInfo = "Garrora and Xero base currencies must match.  Garrora:" + TCurrency.DefaultCurrency.ISOCODEA + "  Xero:" + currencies.Find(delegate (Accounting.Currency o) { return o.BaseCurrency == true; }).Code;
                    return;
                }
            }

            if (Company == null)
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.missingSupplier;
                info.AdditionalInfo = "Purchase order has no supplier.";
                return;
            }

            //Default calue. Will be set later.
            bool validCompanyAccount = false;

            // Matching by account number needs the company's CustomerAccountCode unless new
            // contacts get generated numbers; with neither, the check fails here.
            if (Settings.Accounts.Xero.MatchContactByAccountNumber && string.IsNullOrEmpty(Company.CustomerAccountCode) && !Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts)
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                info.AdditionalInfo = "The account number for '" + Company.DisplayName + "' is missing";
                return;
            }

            // Without contact caching, the contact id is fetched live from whichever provider type
            // is in use, by account reference or by company display name depending on the matching
            // setting.
            if (Settings.Accounts.Xero.ContactCacheMode == Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
            {
                #region Get the XeroContactId to use on the PO
                if (Settings.Accounts.Xero.MatchContactByAccountNumber)
                {
                    if (ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
                    {
                        ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId = ((Accounting.Providers.Xero.XeroAccountsProvider)ap).GetXeroContactIDFromGarroraCompany(accountsPO.AccountRef, Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.AccountNumber);
                    }
                    else if (ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
                    {
                        ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId = ((Accounting.Providers.Xero2.Xero2AccountsProvider)ap).ManagedGetXeroContactIDFromGarroraCompany(accountsPO.AccountRef, Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.AccountNumber);
                    }
                }
                else
                {
                    if (ap is Garrora.Accounting.Providers.Xero.XeroAccountsProvider)
                    {
                        ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId = ((Accounting.Providers.Xero.XeroAccountsProvider)ap).GetXeroContactIDFromGarroraCompany(Company.DisplayName, Accounting.Providers.Xero.Helpers.XeroHelper.eCompanySearchMode.ContactName);
                    }
                    else if (ap is Garrora.Accounting.Providers.Xero2.Xero2AccountsProvider)
                    {
                        ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId = ((Accounting.Providers.Xero2.Xero2AccountsProvider)ap).ManagedGetXeroContactIDFromGarroraCompany(Company.DisplayName, Accounting.Providers.Xero2.Helpers.Xero2Helper.eCompanySearchMode.ContactName);
                    }
                }

                //We need to check if the GetXeroContactIDFromGarroraCompany returned an empty Guid. This indicates the record was missing.
                Guid emptyGuid = new Guid();
                // An empty Guid from the lookup means no contact was found, and ContactId is then
                // cleared to null.
                validCompanyAccount = (((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId != emptyGuid);
                if (!validCompanyAccount)
                {
                    ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId = null;
                }
                #endregion
            }
            else
            {
                // With caching on, existence is answered from the accounts cache by account
                // reference or by display name, following the same matching setting. ContactId is
                // left untouched here.
                if (Settings.Accounts.Xero.MatchContactByAccountNumber && TContext.Current.ConnectionSpecificData.AccountsCache.ContactExists(ap, accountsPO.AccountRef) ||
                    !Settings.Accounts.Xero.MatchContactByAccountNumber && TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, Company.DisplayName))
                {
                    validCompanyAccount = true;
                }
            }

            // A missing contact records accountDoesntExist with the key that was searched, then
            // optionally tries to create the contact.
            if (info.OK && validCompanyAccount == false)
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountDoesntExist;
                if (Settings.Accounts.Xero.MatchContactByAccountNumber)
                {
                    info.AdditionalInfo = accountsPO.AccountRef;
                }
                else
                {
                    info.AdditionalInfo = Company.DisplayName;
                }

                if (Company != null && Settings.Accounts.Xero.AutomaticallyCreateNewAccounts)
                {
                    try
                    {
                        bool delayedContactCreation = false;
                        // Generating an account code may change the company. If it does, the
                        // company is saved and the PO's AccountRef takes the new code.
                        if (Settings.Accounts.Xero.GenerateAccountNumbersForNewContacts)
                        {
                            Company.GenerateCompanyAccountCode(true, false, ref delayedContactCreation, false);
                            if (Company.SomethingChanged)
                            {
                                Company.Update();
                                accountsPO.AccountRef = Company.CustomerAccountCode;
                            }
                        }

                        // When creation is deferred, info.OK is set true. With caching on, the
                        // code xeroDelayedContactExistenceCheck is also recorded so the contact's
                        // existence is checked later.
                        if (delayedContactCreation)
                        {
                            if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                            {
                                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
                            }
                            info.OK = true;
                        }
                        else
                        {
                            #region Create contact in Xero, then try to send the PO

                            // Creates the contact through the provider type in use. A non-null
                            // result counts as success and sets info.OK true, marking delayed
                            // checking when the cache is in use.
                            if ((ap is Accounting.Providers.Xero.XeroAccountsProvider) && null != ((Accounting.Providers.Xero.XeroAccountsProvider)ap).CreateCompanyAndPost(Company,
                                    Settings.Accounts.Xero.MatchContactByAccountNumber ? Accounting.Providers.Xero.Enums.ContactLookupMode.ByAccountRef : Accounting.Providers.Xero.Enums.ContactLookupMode.ByName))
                            { 
                                //We don't update the cache here as this is a bulk operation, updating the cache per contact will be very slow.
                                if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                                {
                                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
                                }
                                info.OK = true;
                            }
                            else if ((ap is Accounting.Providers.Xero2.Xero2AccountsProvider) && null != ((Accounting.Providers.Xero2.Xero2AccountsProvider)ap).CreateCompanyAndPost(Company,
                                    Settings.Accounts.Xero.MatchContactByAccountNumber ? Accounting.Providers.Xero2.Enums.ContactLookupMode.ByAccountRef : Accounting.Providers.Xero2.Enums.ContactLookupMode.ByName))
                            {
                                //We don't update the cache here as this is a bulk operation, updating the cache per contact will be very slow.
                                if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                                {
                                    info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.xeroDelayedContactExistenceCheck;
                                }
                                info.OK = true;
                            }
                            else
                            {
                                //Account generation/creation failed.
                                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                                info.OK = true;
                            }
                            #endregion
                        }
                    }
                    catch (Accounting.Providers.Xero.Exceptions.XPValidationException validation)
                    {
                        // Validation errors from the provider are joined one per line into
                        // AdditionalInfo. Unlike the general handler below, this one does not set
                        // info.OK.
                        StringBuilder stringBuilder = new StringBuilder();
                        foreach (string error in validation.ValidationErrors)
                        {
                            stringBuilder.AppendLine(error);
                        }
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                        info.AdditionalInfo = stringBuilder.ToString();
                    }
                    catch (Exception ex)
                    {
                        // Any other failure records accountCreationFailed, appends the message
                        // after a blank line and sets info.OK true.
                        info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.accountCreationFailed;
                        info.AdditionalInfo += "\n\n" + ex.Message;
                        info.OK = true;
                    }
                }
            }
        }
        #endregion


        /// <summary>
        /// Chooses the checks by the configured provider setting, not by the runtime type of ap, so
        /// the casts below assume the two agree. Returns a fresh info object carrying the outcome.
        /// </summary>
        public TInvoice.AccountingCheckInfo CheckForAccounts(Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IPurchaseOrder accountsPO, Accounting.CheckStuff checkStuff)
        {
            TInvoice.AccountingCheckInfo info = new TInvoice.AccountingCheckInfo();

            #region Check General
            if (!Settings.Accounts.EnableAccountsIntegration)
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.integrationNotEnabled;
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50)
            {
                CheckForAccountsSageL50(info, ap, accountsPO, checkStuff);
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
            {
                CheckForAccountsXero(info, ap as Accounting.Providers.Xero.IXeroAccountsProvider, accountsPO);
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.QBO)
            {
                // The QBO checks live on TPurchaseInvoice. The order passes its items as TBase,
                // its company, carriage amount, carriage tax code and the single-item setting.
                Data.TPurchaseInvoice.CheckForAccountsQBO(info, (Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)ap, (Accounting.Providers.QuickBooksOnline.QBOPurchaseOrder)accountsPO, this.Items.ConvertAll(delegate (TPurchaseOrderItem o) { return (TBase)o; }), Company, Carriage, CarriageTaxCode, Settings.Accounts.QBO.PostPurchaseOrderAsSingleItem, checkStuff);
            }
            else
            {
                info.ErrorCode = TInvoice.AccountingCheckInfo.eErrorCode.unknownProvider;
            }
            #endregion

            return info;
        }

        /// <summary>
        /// Convenience overload with no shared stock list; the stock list is then fetched at most
        /// once within this call.
        /// </summary>
        public Accounting.Interfaces.IPurchaseOrder AsAccountingPO(Accounting.Interfaces.IAccountsProvider provider)
        {
            List<StockRecord> stockRecords = null;
            return AsAccountingPO(provider, ref stockRecords);
        }
        /// <summary>
        /// Builds the accounts purchase order for any provider. stockRecords is passed by reference
        /// so a caller converting several orders can reuse the SageL50 stock list. It is filled the
        /// first time a positive line with a part reference needs it.
        /// </summary>
        public Accounting.Interfaces.IPurchaseOrder AsAccountingPO(Accounting.Interfaces.IAccountsProvider provider, ref List<StockRecord> stockRecords)
        {
            // QBO has its own builder, and none of the code below applies to it.
            if (provider is Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)
            {
                return this.AsQBOAccountingPO(provider);
            }

            List<TTaxCode> taxCodes = Data.TTaxCode.GetList();
            Accounting.Interfaces.IPurchaseOrder accountsPO = provider.CreatePurchaseOrder();
            if (OrderDate != null) accountsPO.OrderDate = OrderDate.Value;
            // The required-by date is sent only to the two Xero provider types.
            if (RequiredByDate != null)
            {
                if (provider is Accounting.Providers.Xero.XeroAccountsProvider || provider is Accounting.Providers.Xero2.Xero2AccountsProvider)
                {
                    ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).DeliveryDate = RequiredByDate.Value;
                }
            }

            if (Company != null)
            {
                accountsPO.Name = Company.DisplayName;

                // Xero needs either an account reference or a contact name. With contact caching
                // on, the contact GUID is also looked up from the cache.
                if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                {
                    if (Settings.Accounts.Xero.MatchContactByAccountNumber)
                    {
                        //Need to set the accountref and the xerocontactid
                        if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                        {
                            ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForAccountRef(provider, Company.CustomerAccountCode);
                        }
                        // For Xero the account reference is the company's CustomerAccountCode, the
                        // same code SupplierAccountCode reports under Xero.
                        accountsPO.AccountRef = Company.CustomerAccountCode;
                    }
                    else
                    {
                        if (Settings.Accounts.Xero.ContactCacheMode != Settings.Accounts.Xero.eContactCacheMode.DoNotCache)
                        {
                            ((Accounting.Providers.XeroShared.IXeroPurchaseOrder)accountsPO).ContactId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactGuidForContactName(provider, Company.DisplayName);
                        }
                        accountsPO.ContactName = Company.DisplayName;
                    }
                }
                else if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                {
                    // SageL50 uses the supplier account code.
                    accountsPO.AccountRef = Company.SupplierAccountCode;
                }
                else if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider)
                {
                    // QuickBooks uses the supplier list id. It is replaced by the delivery
                    // address's own supplier list id when that setting is on and the address has
                    // one.
                    accountsPO.AccountRef = Company.QBSupplierListID;
                    if (Settings.Accounts.QuickBooks.UseDeliveryAddressListID && DeliveryAddress != null)
                    {
                        if (DeliveryAddress.QBSupplierListID != null && DeliveryAddress.QBSupplierListID != "")
                        {
                            accountsPO.AccountRef = DeliveryAddress.QBSupplierListID;
                        }
                    }
                }
            }

            // Normalised so that later checks can compare against empty text.
            if (accountsPO.AccountRef == null)
            {
                accountsPO.AccountRef = "";
            }

            #region v4 address
            #region Invoice to
            if (Address != null)
            {
                // SageL50 maps each of its five address lines to a chosen local field through the
                // settings. Other providers get Line1, Line2, Line3, Town and Postcode in that
                // order. Blank values are skipped, so the filled lines close up.
                if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                {
                    int lineNumber = 1;
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50AddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref lineNumber, false);
                    
                }
                else
                {
                    int lineNumber = 1;
                    AddIPurchaseOrderAddressLine(accountsPO, Address.Line1, ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, Address.Line2, ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, Address.Line3, ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, Address.Town, ref lineNumber, false);
                    AddIPurchaseOrderAddressLine(accountsPO, Address.Postcode, ref lineNumber, false);
                }
            }
            #endregion

            #region Deliver to
            // Delivery lines follow the same rules but are written to the delivery address slots.
            if (DeliveryAddress != null)
            {
                if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                {
                    int lineNumber = 1;
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine1), ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine2), ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine3), ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine4), ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, this.populateSage50DeliveryAddressField(Settings.Accounts.SageL50.AddressMapping_SageLine5), ref lineNumber, true);
                }
                else
                {
                    int lineNumber = 1;
                    AddIPurchaseOrderAddressLine(accountsPO, DeliveryAddress.Line1, ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, DeliveryAddress.Line2, ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, DeliveryAddress.Line3, ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, DeliveryAddress.Town, ref lineNumber, true);
                    AddIPurchaseOrderAddressLine(accountsPO, DeliveryAddress.Postcode, ref lineNumber, true);
                }
            }
            #endregion
            #endregion

            if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
            {
                // SageL50 always gets its currency id, even for the default currency.
                accountsPO.ForeignCurrencyCode = Currency.SageID.ToString();
            }

            // The foreign currency code and rate are set only when the order's currency differs
            // from the default.
            if (this.CurrencyID != TCurrency.DefaultCurrency.ID) //Only if foreign
            {
                if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider)
                {
                    accountsPO.ForeignCurrencyCode = Currency.QBListID.ToString();
                }
                else if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                {
                    accountsPO.ForeignCurrencyCode = Currency.ISOCODEA;
                }

                // Under the Xero provider setting, the local rate is sent only when Xero's own
                // rates are not in use. Every other provider receives the local rate.
                if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                {
                    //Only for Xero if the setting to use Xero exchange rates isn't enabled
                    if (!Settings.Accounts.Xero.UseXeroExchangeRates)
                    {
                        accountsPO.ForeignRate = Convert.ToDouble(ExchangeRate);
                    }
                }
                else
                {
                    //Includes SageL50 and QB for now
                    accountsPO.ForeignRate = Convert.ToDouble(ExchangeRate);
                }
            }

            // Carriage travels on the header only for SageL50. Xero and QuickBooks get carriage as
            // a separate line further down.
            if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
            {
                accountsPO.CarriageNet = Convert.ToDouble(Carriage);

                // With UseCompanyNominal on and a company present, carriage posts to the company's
                // supplier nominal instead of the PO's carriage nominal.
                if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyNominal == true && Company != null)
                {
                    accountsPO.CarriageNominalCode = Company.SupplierNominalCode;
                }
                else
                {
                    accountsPO.CarriageNominalCode = CarriageNominalCode;
                }
                
                accountsPO.CarriageTax = Convert.ToDouble(CarriageTaxAmount);
                if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                {
                    // Empty text when there is no carriage tax code; otherwise the code number as
                    // text.
                    accountsPO.CarriageTaxCode = CarriageTaxCode == null ? string.Empty : CarriageTaxCode.Code.ToString();
                }
                else if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider)
                {
                    accountsPO.CarriageTaxCode = CarriageTaxCode.QBListID;
                }
            }

            // The order number defaults to "0". SageL50 and QuickBooks send the local number only
            // when their use-local-numbers setting is on.
            accountsPO.OrderNumber = "0";
            if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50)
            {
                if (Settings.Accounts.SageL50.UseGarroraNumbers)
                    accountsPO.OrderNumber = PONumber.ToString();
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.QuickBooks)
            {
                if (Settings.Accounts.QuickBooks.UseGarroraNumbers)
                    accountsPO.OrderNumber = PONumber.ToString();
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
            {
                // Xero works like QBO: null lets Xero number the order; otherwise the number is
                // zero-padded to the configured digits, with the prefix optional. Example: 4
                // digits and number 7 give "0007", or "PO0007" with prefix "PO".
                if (Settings.Accounts.Xero.UseXeroDocumentNumbers)
                    accountsPO.OrderNumber = null;
                else
                {
                    string xeroFormat = "";
                    for (int i = 1; i <= Settings.Accounts.Xero.XeroPOFormatNumDigits; i++)
                    {
                        xeroFormat += "0";
                    }
                    if (Settings.Accounts.Xero.XeroPOFormatIncludePrefix)
                        accountsPO.OrderNumber = Prefix + PONumber.ToString(xeroFormat);
                    else
                        accountsPO.OrderNumber = PONumber.ToString(xeroFormat);
                }
            }

            accountsPO.InvoiceRef = OurRef;
            accountsPO.SupplierOrderNumber = SupplierRef;

            if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.SendPONotes)
            {
                // Notes are split into lines after dropping carriage returns. Up to three lines
                // are sent, each cut to 60 characters.
                string[] notes = this.Notes_PlainText.Replace("\r", "").Split('\n');
                if (notes.Length > 0)
                    accountsPO.Notes1 = Accounting.Utils.LimitChars(notes[0], 60);

                if (notes.Length > 1)
                    accountsPO.Notes2 = Accounting.Utils.LimitChars(notes[1], 60);

                if (notes.Length > 2)
                    accountsPO.Notes3 = Accounting.Utils.LimitChars(notes[2], 60);
            }

            // Single-item mode for SageL50 or Xero replaces all item lines with one summary line.
            if ((Settings.Accounts.SageL50.PostPOAsSingleItem && provider is Accounting.Providers.Sage50.SageAccountsProvider)
                || (Settings.Accounts.Xero.PostPOAsSingleItem && provider is Accounting.Providers.Xero.IXeroAccountsProvider))
            {
                Accounting.InvoiceItem item = new Accounting.InvoiceItem();

                item.OrderQuantity = 1;

                // Xero's single line includes carriage. SageL50's excludes it, because SageL50
                // carriage already goes in the header. Example: items of 100 and carriage of 10
                // make TotalNettCalculated 110, so Xero gets 110 and SageL50 gets 100, with tax
                // reduced by CarriageTaxAmount likewise.
                if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                {
                    item.UnitPrice = Convert.ToDouble(TotalNettCalculated);
                    item.FullNetAmount = Convert.ToDouble(TotalNettCalculated);
                    item.NetAmount = Convert.ToDouble(TotalNettCalculated);
                    item.TaxAmount = Convert.ToDouble(TotalTaxCalculated);
                }
                else
                {
                    item.UnitPrice = Convert.ToDouble(TotalNettCalculated - this.Carriage); //Remove carraige..
                    item.FullNetAmount = Convert.ToDouble(TotalNettCalculated - this.Carriage);
                    item.NetAmount = Convert.ToDouble(TotalNettCalculated - this.Carriage);
                    item.TaxAmount = Convert.ToDouble(TotalTaxCalculated - this.CarriageTaxAmount);
                }

                item.UnitOfSale = "1";

                // Foreign amounts mirror the local figures when the order is in a foreign
                // currency.
                if (CurrencyID != TCurrency.DefaultCurrency.ID) //Only if foreign
                {
                    item.ForeignNetAmount = item.FullNetAmount;
                    item.ForeignTaxAmount = item.TaxAmount;
                }


                item.Description = AccountsDescription;
                item.Text = item.Description;

                // Company defaults fill the department, nominal, Sage200 cost centre and
                // department, and the tax code taken from the company's general VAT code in each
                // provider's own form.
                if (Company != null)
                {
                    item.Department = Company.AccountsDepartment.ToString();

                    if (provider is Accounting.Providers.Xero.XeroAccountsProvider)
                    {
                        Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, Company.AccountsDepartment, item);
                    }
                    else if (provider is Accounting.Providers.Xero2.Xero2AccountsProvider)
                    {
                        Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Accounting.Providers.Xero2.Xero2AccountsProvider, Company.AccountsDepartment, item);
                    }

                    item.NominalCode = Company.SupplierNominalCode;
                    item.NominalCode_CC = Company.Sage200PurchaseCostCentre;
                    item.NominalCode_Dept = Company.Sage200PurchaseDept;

                    if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                    {
                        // SageL50 takes the code number as text and, when the code exists locally,
                        // its rate, which decides S1 or S2 below.
                        item.TaxCode = Company.GeneralVATCode.ToString();

                        TTaxCode taxCode = taxCodes.Find(delegate (TTaxCode o)
                        { return o.Code == Company.GeneralVATCode; });

                        if (taxCode != null)
                        {
                            item.TaxRate = Convert.ToDouble(taxCode.TaxRate);
                        }
                    }
                    else if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider)
                    {
                        TTaxCode taxCode = taxCodes.Find(delegate (TTaxCode o)
                        { return o.Code == Company.GeneralVATCode; });

                        if (taxCode != null)
                        {
                            item.TaxCode = taxCode.QBListID;
                        }
                    }
                    else if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                    {
                        TTaxCode taxCode = taxCodes.Find(delegate (TTaxCode o)
                        { return o.Code == Company.GeneralVATCode; });

                        if (taxCode != null)
                        {
                            item.TaxCode = taxCode.XeroTaxTypePurchases;
                        }
                    }
                }
                // && binds tighter than ||, so this reads as SageL50 without company nominal, or
                // Xero without company nominal. In that case, if every item that has a nominal
                // shares one nominal, it overrides the company default; mixed nominals leave the
                // default.
                if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyNominal == false || Settings.Accounts.Provider == Accounting.AccountsProvider.Xero && Settings.Accounts.Xero.UseCompanyNominal == false)
                {
                    List<string> nominalCodes = new List<string>();
                    foreach (TPurchaseOrderItem i in Items)
                    {
                        if (i.SageNominalCode != null && i.SageNominalCode != "" && !nominalCodes.Contains(i.SageNominalCode))
                        {
                            nominalCodes.Add(i.SageNominalCode);
                        }
                    }
                    if (nominalCodes.Count == 1)
                    {
                        item.NominalCode = nominalCodes[0];
                    }
                }

                // Departments work the same way, except that under Xero this block always applies.
                // With exactly one department across the items, it replaces the company's.
                // Example: items in departments 3 and 3 give 3; departments 3 and 4 leave the
                // company value.
                if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50 && Settings.Accounts.SageL50.UseCompanyDept == false || Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                {
                    List<int> accountDepts = new List<int>();
                    foreach (TPurchaseOrderItem i in Items)
                    {
                        if (!accountDepts.Contains(i.AccountsDepartment))
                        {
                            accountDepts.Add(i.AccountsDepartment);
                        }
                    }
                    if (accountDepts.Count == 1)
                    {
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                        {
                            item.Department = accountDepts[0].ToString();
                        }
                        else if (provider is Accounting.Providers.Xero.XeroAccountsProvider)
                        {
                            Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, accountDepts[0], item);
                        }
                        else if (provider is Accounting.Providers.Xero2.Xero2AccountsProvider)
                        {
                            Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Accounting.Providers.Xero2.Xero2AccountsProvider, accountDepts[0], item);
                        }
                    }
                }

                // The SageL50 summary line uses stock code S1 when it has a positive tax rate and
                // S2 otherwise.
                if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50)
                {
                    if (item.TaxRate > 0)
                        item.StockCode = "S1";
                    else
                        item.StockCode = "S2";
                }

                if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50)
                {
                    if (Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && !Settings.Accounts.SageL50.DisableProjectLink && ((Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported())
                    {
                        // Collects distinct pairs of project id and cost code from items that have
                        // a project id or reference. A project is copied to the summary line only
                        // when exactly one pair exists.
                        List<Tuple<int, string, string>> poProjects = new List<Tuple<int, string, string>>();
                        foreach (TPurchaseOrderItem poi in this.Items)
                        {
                            if (poi.Sage50ProjectId > 0 || !String.IsNullOrEmpty(poi.Sage50ProjectRef))
                            {
                                if (!poProjects.Exists(delegate (Tuple<int, string, string> o) { return o.Item1 == poi.Sage50ProjectId && o.Item2 == poi.Sage50ProjectCostCode; }))
                                {
                                    poProjects.Add(new Tuple<int, string, string>(poi.Sage50ProjectId, poi.Sage50ProjectCostCode, poi.Sage50ProjectRef));
                                }
                            }
                        }
                        if (poProjects.Count == 1)
                        {
                            item.SageProjectId = poProjects[0].Item1;
                            item.SageProjectRef = poProjects[0].Item3;
                            item.SageProjectCostCode = poProjects[0].Item2;
                        }
                    }
                }

                accountsPO.Items.Add(item);
            }
            else
            {

                // Per-line mode: non-deleted items in ItemOrder order.
                List<TPurchaseOrderItem> items = new List<TPurchaseOrderItem>(Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
                  {
                      return !o.InMemoryDeleted;
                  }));
                items.Sort(delegate(TPurchaseOrderItem a, TPurchaseOrderItem b)
                { return a.ItemOrder.CompareTo(b.ItemOrder); });

                // Zero-value lines are dropped unless the SageL50 setting allows them and the data
                // version parses as 26 or more.
                bool includeZeroValueCheck = true;

                Accounting.Providers.Sage50.SageAccountsProvider sageProvider = provider as Accounting.Providers.Sage50.SageAccountsProvider;
                int dataVersion;
                if(sageProvider != null && Settings.Accounts.SageL50.AllowZeroValueItemsForPO && Int32.TryParse(sageProvider.DataVersion.ToString(), out dataVersion) && dataVersion >= 26)
                {
                    //If the user chooses to restrict
                    includeZeroValueCheck = false;
                }

                foreach (TPurchaseOrderItem item in items)
                {
                    //Remove 0% values here
                    if (!includeZeroValueCheck || item.TotalNett > 0 || (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero) )//Allow for xero services with $0.00 value i.e. collection/delivery charge
                    {
                        Accounting.InvoiceItem poItem = new Accounting.InvoiceItem();

                        // SageL50 can put the part reference in front of the description.
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.IncludePartRefInPOItemDescription && item.PartReference != null && item.PartReference != "")
                        {
                            poItem.Description = item.PartReference + " - " + item.Description_PlainText;
                        }
                        else
                        {
                            poItem.Description = item.Description_PlainText;
                        }

                        poItem.Text = poItem.Description;

                        // The SageL50 nominal is the company's supplier nominal when
                        // UseCompanyNominal is on and a company exists, otherwise the item's. Null
                        // becomes empty, so the item check reports it as missing.
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                        {
                            if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyNominal == true && Company != null)
                            {
                                poItem.NominalCode = Company.SupplierNominalCode;
                            }
                            else
                            {
                                poItem.NominalCode = item.SageNominalCode;
                            }

                            if (poItem.NominalCode == null) poItem.NominalCode = "";
                        }

                        if (provider is Accounting.Providers.Xero.XeroAccountsProvider)
                        {
                            Accounting.Providers.Xero.Helpers.XeroHelper.SetDeptTracking(provider, item.AccountsDepartment, poItem);
                        }
                        else if (provider is Accounting.Providers.Xero2.Xero2AccountsProvider)
                        {
                            Accounting.Providers.Xero2.Helpers.Xero2Helper.SetDeptTracking(provider as Accounting.Providers.Xero2.Xero2AccountsProvider, item.AccountsDepartment, poItem);
                        }

                        if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider && item.Product != null)
                        {
                            poItem.StockCode = item.Product.QBListID;
                        }

                        // For Xero, a part reference becomes the stock code only when the accounts
                        // cache knows it as inventory. Otherwise it may be put in front of the
                        // description.
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider && !String.IsNullOrEmpty(item.PartReference))
                        {
                            if (TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, item.PartReference))
                            {
                                poItem.StockCode = item.PartReference;
                            }
                            else if (Settings.Accounts.Xero.IncludeUnknownPartRefInDescription)
                            {
                                poItem.Description = item.PartReference + " " + poItem.Description;
                            }
                        }

                        // Xero nominal precedence: the inventory item's purchase nominal when that
                        // setting is on and one exists, then the company nominal when chosen,
                        // otherwise the item's own nominal.
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                        {
                            bool nominalCodeSet = false;


                            if (Settings.Accounts.Xero.UseInventoryNominalCode)
                            {
                                string nominal = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventoryPurchaseNominalCode(provider, item.PartReference);
                                if (!String.IsNullOrEmpty(nominal))
                                {
                                    nominalCodeSet = true;
                                    poItem.NominalCode = nominal;
                                }
                            }

                            if (!nominalCodeSet)
                            {
                                if (Settings.Accounts.Xero.UseCompanyNominal == true && Company != null)
                                {
                                    poItem.NominalCode = Company.SupplierNominalCode;
                                }
                                else
                                {
                                    poItem.NominalCode = item.SageNominalCode;
                                }
                            }
                        }

                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider && item.TaxCode != null)
                        {
                            poItem.TaxCode = item.TaxCode.Code.ToString();
                        }
                        else if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider && item.TaxCode != null)
                        {
                            poItem.TaxCode = item.TaxCode.QBListID;
                        }

                        // Xero tax precedence: the inventory item's purchase tax type when enabled
                        // and found, otherwise the Xero purchase type of the item's tax code.
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                        {
                            bool taxCodeSet = false;
                            if (Settings.Accounts.Xero.UseInventoryTaxCode)
                            {
                                string taxType = TContext.Current.ConnectionSpecificData.AccountsCache.GetInventoryPurchaseTaxType(provider, item.PartReference);
                                if (!String.IsNullOrEmpty(taxType))
                                {
                                    taxCodeSet = true;
                                    poItem.TaxCode = taxType;
                                }
                            }
                            if (!taxCodeSet && item.TaxCode != null)
                            {
                                poItem.TaxCode = item.TaxCode.XeroTaxTypePurchases;
                            }

                        }

                        poItem.OrderQuantity = Convert.ToDouble(item.Quantity);
                        poItem.UnitPrice = Convert.ToDouble(item.PriceEach);
                        poItem.NetAmount = Convert.ToDouble(item.TotalNett);
                        poItem.TaxAmount = Convert.ToDouble(item.TaxAmount);

                        // Xero applies the same unit-of-purchase split as QBO, dividing either the
                        // quantity or the unit price.
                        if (provider is Accounting.Providers.Xero.IXeroAccountsProvider && item.UnitOfPurchase > 1)
                        {
                            if (Settings.Accounts.Xero.UnitOfPurchaseMode == Settings.Accounts.Xero.eUnitOfSalePurchaseMode.Quantity)
                            {
                                poItem.OrderQuantity = Convert.ToDouble(item.Quantity / item.UnitOfPurchase);
                            }
                            else
                            {
                                poItem.UnitPrice = Convert.ToDouble(poItem.UnitPrice / item.UnitOfPurchase);
                            }
                        }

                        poItem.UnitOfSale = item.UnitOfPurchase.ToString();

                        // Full net adds the discount back to give the amount before discount: a
                        // TotalNett of 45 with a DiscountAmount of 5 gives 50.
                        poItem.FullNetAmount = Convert.ToDouble(item.TotalNett + item.DiscountAmount);        // used for XERO
                        poItem.TaxRate = Convert.ToDouble(item.TaxRate);

                        poItem.DiscountAmount = Convert.ToDouble(item.DiscountAmount);
                        poItem.DiscountRate = Convert.ToDouble(item.Discount);

                        // The department comes from the company when SageL50 is set to use the
                        // company department and a company exists, otherwise from the item.
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider && Settings.Accounts.SageL50.UseCompanyDept == true && Company != null)
                        {
                            poItem.Department = Company.AccountsDepartment.ToString();
                        }
                        else
                        {
                            poItem.Department = item.AccountsDepartment.ToString();
                        }

                        if (this.CurrencyID != TCurrency.DefaultCurrency.ID) //Only if foreign
                        {
                            poItem.ForeignNetAmount = poItem.FullNetAmount;
                            poItem.ForeignTaxAmount = poItem.TaxAmount;
                        }

                        // SageL50 stock code: the part reference, or the product's code when that
                        // setting prefers it, is used only if the line is positive and the code
                        // exists among the provider's stock records. Otherwise the code is S1 for
                        // a positive tax rate and S2 for zero.
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                        {
                            bool isStockItem = false;

                            string effectivePartRef = item.PartRef;
                            if(Settings.Accounts.SageL50.UsePOItemProductCodeOverPartRef && item.Product != null && !string.IsNullOrEmpty(item.Product.ProductCode))
                            {
                                effectivePartRef = item.Product.ProductCode;
                            }

                            if (item.TotalNett > 0 && !String.IsNullOrEmpty(effectivePartRef))
                            {
                                // The stock list is fetched once and left in the ref parameter for
                                // later lines and later calls.
                                if (stockRecords == null)
                                {
                                    stockRecords = provider.GetStockRecords();
                                }
                                if (stockRecords.Exists(delegate (Accounting.StockRecord o) { return o.ProductCode == effectivePartRef; }))
                                {
                                    isStockItem = true;
                                }
                            }

                            if (isStockItem)
                            {
                                poItem.StockCode = effectivePartRef;
                            }
                            else if (item.TaxCode.TaxRate > 0) //Changed ot > from >= 01/2018 this would set any non 0% tax code to S1
                                poItem.StockCode = "S1";
                            else
                                poItem.StockCode = "S2";
                        }

                        // Project id and reference are copied only for a positive id; the cost
                        // code is copied whenever project links are active.
                        if (provider is Accounting.Providers.Sage50.SageAccountsProvider)
                        {
                            if (Accounting.Providers.Sage50.SageAccountsProvider.GetDataVersion(Settings.Accounts.SageL50.Path) >= 24 && !Settings.Accounts.SageL50.DisableProjectLink && ((Accounting.Providers.Sage50.SageAccountsProvider)provider).ProjectModuleSupported())
                            {
                                if (item.Sage50ProjectId > 0)
                                {
                                    poItem.SageProjectId = item.Sage50ProjectId;
                                    poItem.SageProjectRef = item.Sage50ProjectRef;
                                }
                                poItem.SageProjectCostCode = item.Sage50ProjectCostCode;
                            }
                        }

                        accountsPO.Items.Add(poItem);
                    }

                    
                }

                // Xero carriage becomes a line with the PO's carriage nominal and tax type. It
                // uses the configured inventory stock code only when the cache knows that code.
                if (provider is Accounting.Providers.Xero.IXeroAccountsProvider)
                {
                    if (Carriage > 0)
                    {
                        Accounting.InvoiceItem carrItem = new Accounting.InvoiceItem();

                        if (CarriageTaxCode != null)
                        {
                            carrItem.TaxCode = CarriageTaxCode.XeroTaxTypePurchases;
                        }

                        carrItem.NominalCode = CarriageNominalCode;

                        if(!String.IsNullOrEmpty(Settings.Accounts.Xero.CarriageInventoryStockCode) && TContext.Current.ConnectionSpecificData.AccountsCache.InventoryStockCodeExists(provider, Settings.Accounts.Xero.CarriageInventoryStockCode))
                        {
                            carrItem.StockCode = Settings.Accounts.Xero.CarriageInventoryStockCode;
                        }

                        carrItem.OrderQuantity = 1;
                        carrItem.UnitPrice = Convert.ToDouble(Carriage);
                        carrItem.NetAmount = Convert.ToDouble(Carriage);
                        carrItem.TaxAmountNotRounded = Convert.ToDouble(CarriageTaxAmountNotRounded);
                        carrItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
                        carrItem.UnitOfSale = "1";
                        carrItem.FullNetAmount = Convert.ToDouble(Carriage);        // used for XERO
                        carrItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
                        carrItem.Text = Settings.Accounts.Xero.CarriageDescription;
                        carrItem.Description = carrItem.Text;

                        if (this.CurrencyID != TCurrency.DefaultCurrency.ID) //Only if foreign
                        {
                            carrItem.ForeignNetAmount = carrItem.FullNetAmount;
                            carrItem.ForeignTaxAmount = carrItem.TaxAmount;
                        }

                        accountsPO.Items.Add(carrItem);
                    }
                }

                // QuickBooks carriage needs a configured carriage product with a list id. Load
                // failures are swallowed, and the carriage is then not sent.
                if (provider is Accounting.Providers.QuickBooks.QBAccountsProvider)
                {
                    if (Carriage > 0)
                    {
                        TProduct carriageProduct = null;
                        try
                        {
                            if (Settings.Accounts.QuickBooks.CarriageProduct > 0)
                                carriageProduct = new TProduct(Settings.Accounts.QuickBooks.CarriageProduct, eReadOptions.AnyButDraft);
                        }
                        catch { }
                        if (carriageProduct != null)
                        {
                            if (carriageProduct.QBListID != null && carriageProduct.QBListID != "")
                            {
                                Accounting.InvoiceItem carrItem = new Accounting.InvoiceItem();
                                carrItem.StockCode = carriageProduct.QBListID;
                                if (CarriageTaxCode != null)
                                {
                                    carrItem.TaxCode = CarriageTaxCode.QBListID;
                                }
                                carrItem.OrderQuantity = 1;
                                carrItem.UnitPrice = Convert.ToDouble(Carriage);
                                carrItem.NetAmount = Convert.ToDouble(Carriage);
                                carrItem.TaxAmount = Convert.ToDouble(CarriageTaxAmount);
                                carrItem.UnitOfSale = "1";
                                carrItem.FullNetAmount = Convert.ToDouble(Carriage);        // used for XERO
                                carrItem.TaxRate = Convert.ToDouble(CarriageTaxRate);
                                carrItem.Text = "CARRIAGE";
                                carrItem.Description = "CARRIAGE";

                                if (this.CurrencyID != TCurrency.DefaultCurrency.ID) //Only if foreign
                                {
                                    carrItem.ForeignNetAmount = carrItem.FullNetAmount;
                                    carrItem.ForeignTaxAmount = carrItem.TaxAmount;
                                }

                                accountsPO.Items.Add(carrItem);
                            }
                        }
                    }
                }
            }

            return accountsPO;
        }


        /// <summary>
        /// Writes s into the address slot numbered lineNumber and advances the counter only for
        /// non-empty text, so blanks leave no gaps. Example: Line1 "A", Line2 "" and Line3 "C" fill
        /// slots 1 and 2 with "A" and "C". Past slot five the counter still moves but nothing is
        /// written.
        /// </summary>
        public static void AddIPurchaseOrderAddressLine(Accounting.Interfaces.IPurchaseOrder po, string s, ref int lineNumber, bool deliveryAddress)
        {
            if (s != null)
                if (s != "")
                {
                    if (deliveryAddress)
                    {
                        if (lineNumber == 1)
                        {
                            po.DeliveryAddress.Line1 = s;
                        }
                        else if (lineNumber == 2)
                        {
                            po.DeliveryAddress.Line2 = s;
                        }
                        else if (lineNumber == 3)
                        {
                            po.DeliveryAddress.Line3 = s;
                        }
                        else if (lineNumber == 4)
                        {
                            po.DeliveryAddress.Line4 = s;
                        }
                        else if (lineNumber == 5)
                        {
                            po.DeliveryAddress.Line5 = s;
                        }
                    }
                    else
                    {
                        if (lineNumber == 1)
                        {
                            po.Address.Line1 = s;
                        }
                        else if (lineNumber == 2)
                        {
                            po.Address.Line2 = s;
                        }
                        else if (lineNumber == 3)
                        {
                            po.Address.Line3 = s;
                        }
                        else if (lineNumber == 4)
                        {
                            po.Address.Line4 = s;
                        }
                        else if (lineNumber == 5)
                        {
                            po.Address.Line5 = s;
                        }
                    }

                    lineNumber++;
                }
        }

        #region SageAddress
        /// <summary>
        /// Returns the invoice address field chosen by a SageL50 mapping setting. Unmapped choices
        /// give empty text, which AddIPurchaseOrderAddressLine skips. Callers check Address for
        /// null first.
        /// </summary>
        private string populateSage50AddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
        {
            switch (garroraAddressField)
            {
                case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
                    return Address.Line1;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
                    return Address.Line2;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
                    return Address.Line3;
                case Settings.Accounts.SageL50.eGarroraAddressField.County:
                    return Address.County;
                case Settings.Accounts.SageL50.eGarroraAddressField.Town:
                    return Address.Town;
                case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
                    return Address.Postcode;
                default:
                    return "";
            }

        }

        /// <summary>
        /// Delivery-address twin of populateSage50AddressField, reading DeliveryAddress instead of
        /// Address.
        /// </summary>
        private string populateSage50DeliveryAddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
        {
            switch (garroraAddressField)
            {
                case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
                    return DeliveryAddress.Line1;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
                    return DeliveryAddress.Line2;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
                    return DeliveryAddress.Line3;
                case Settings.Accounts.SageL50.eGarroraAddressField.County:
                    return DeliveryAddress.County;
                case Settings.Accounts.SageL50.eGarroraAddressField.Town:
                    return DeliveryAddress.Town;
                case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
                    return DeliveryAddress.Postcode;
                default:
                    return "";
            }
        }
        #endregion



        #region IObjectLinkItem Members
        /// <summary>
        /// Both overrides hand the static metadata values to the base class.
        /// </summary>
        protected override string GetObjectFriendlyName
        {
            get { return FriendlyName; }
        }
        protected override string GetDatabaseTableName
        {
            get { return DatabaseTableName; }
        }
        #endregion

        #region ItemNumberAsInt32 Members
        /// <summary>
        /// Exposes the PO number as the generic item number.
        /// </summary>
        public int ItemNumber { get { return PONumber; } }
        #endregion

        #region Properties


        /// <summary>
        /// The Cost Centre value to use instead of the PIs Nominal one if Sage200 integration is used
        /// </summary>
        [DatabaseFieldName("Sage200CarriageCostCentre")]
        public string Sage200CarriageCostCentre
        {
            get
            {
                return _Sage200CarriageCostCentre;
            }
            set
            {
                // Setter pattern used throughout: propertyChangeChecks decides whether the new
                // value is accepted. Only then is the field written and afterPropertyChanged
                // raised with the setter's name, for example set_Sage200CarriageCostCentre.
                if (propertyChangeChecks(this, _Sage200CarriageCostCentre, value))
                {
                    _Sage200CarriageCostCentre = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// The Dept value to use instead of the PIs Nominal one if Sage200 integration is used
        /// </summary>
        [DatabaseFieldName("Sage200CarriageDept")]
        public string Sage200CarriageDept
        {
            get
            {
                return _Sage200CarriageDept;
            }
            set
            {
                if (propertyChangeChecks(this, _Sage200CarriageDept, value))
                {
                    _Sage200CarriageDept = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public string v3InvoiceAddress
        {
            get
            {
                return _v3InvoiceAddress;
            }
            set
            {
                if (propertyChangeChecks(this, _v3InvoiceAddress, value))
                {
                    _v3InvoiceAddress = value;
                    // Clearing the flag makes v3InvoiceAddressObject re-parse the new text on its
                    // next read.
                    v3InvoiceAddressObject_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        public string v3DeliveryAddress
        {
            get
            {
                return _v3DeliveryAddress;
            }
            set
            {
                if (propertyChangeChecks(this, _v3DeliveryAddress, value))
                {
                    _v3DeliveryAddress = value;
                    v3DeliveryAddressObject_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        public List<TDocument> DocumentsNoData
        {
            // Excludes both in-memory deletions and documents flagged ArchivedOrDeleted.
            get { return DocumentsNoDataIncludingDeleted.FindAll(delegate (TDocument o) { return !o.InMemoryDeleted && !o.ArchivedOrDeleted; }); }
        }
        public List<TDocument> DocumentsNoDataIncludingDeleted
        {
            get
            {
                if (Documents_No_Data_CACHED == false)
                {
                    // Loaded once per cache cycle. UpdateSpecific saves changes made to this list.
                    _DocumentsNoDataIncludingDeleted = TDocument.GetList(ID, _databaseTableName, this, false);
                    Documents_No_Data_CACHED = true;
                }

                return _DocumentsNoDataIncludingDeleted;
            }
            set { _DocumentsNoDataIncludingDeleted = value; }
        }
        

        #region IHasDocuments Members

        public string CloudStorageFolderPath
        {
            get
            {
                // Reference is "PO " plus OurRef, so OurRef "ABC" and ID 45 give
                // PurchaseOrder\PurchaseOrder PO ABC (45)\ as the folder path.
                return string.Format("PurchaseOrder\\PurchaseOrder {0} ({1})\\", this.Reference, this.ID);                
            }
        }
        #endregion


        public int CreatedByContactID
        {
            get { return _CreatedByContactID; }
            set
            {
                // A changed contact id clears CreatedBy_CACHED so that CreatedByContact reloads.
                if (propertyChangeChecks(this, _CreatedByContactID, value))
                {
                    _CreatedByContactID = value;
                    CreatedBy_CACHED = false;
                }

                afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
            }
        }
        public TContact CreatedByContact
        {
            get
            {
                if (CreatedBy_CACHED == false)
                {
                    _CreateByContact = new TContact(_CreatedByContactID, eReadOptions.Any_USE_WITH_CARE);
                    CreatedBy_CACHED = true;
                }

                return _CreateByContact;
            }
        }

        #region IHasReportFields Members


        public string CreatedByString
        {
            get
            {
                // Prefers the stored creating contact; when none is set, falls back to the user
                // who added the record.
                if (_CreatedByContactID > 0)
                {
                    return CreatedByContact.DisplayName;
                }
                else
                    return CreatedByUser.DisplayName;
            }
        }

        [Attributes.ObjectTree("Posted To Accounts", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Attributes.PCNProperty(typeof(Boolean), "Posted To Accounts", "PostedAccounts")]
        public bool PostedAccounts
        {
            get { return _PostedAccounts; }
            set
            {
                if (propertyChangeChecks(this, _PostedAccounts, value))
                {
                    _PostedAccounts = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [Attributes.ObjectTree("Posted Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Attributes.PCNProperty(typeof(DateTime), "Posted Date", "PostedAccountsDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime? PostedAccountsDate
        {
            get { return _PostedAccountsDate; }
            set
            {
                if (propertyChangeChecks(this, _PostedAccountsDate, value))
                {
                    _PostedAccountsDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [Attributes.ObjectTree("Accounts Description", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Attributes.PCNProperty(typeof(string), "Accounts Description", "AccountsDescription")]
        public string AccountsDescription
        {
            get { return _AccountsDescription; }
            set
            {
                if (propertyChangeChecks(this, _AccountsDescription, value))
                {
                    _AccountsDescription = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [Attributes.ObjectTree("Order Placed", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Attributes.PCNProperty(typeof(bool), "Order Placed", "OrderPlaced")]
        [UserVisible("Order Placed", typeof(bool), false)]
        public bool OrderPlaced
        {
            get { return _OrderPlaced; }
            set
            {
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _OrderPlaced, value, true))
                {
                    _OrderPlaced = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [GarroraReportOptions(true, false, "Required By")]
        public string RequiredBy
        {
            get { return _RequiredBy; }
            set
            {
                if (propertyChangeChecks(this, _RequiredBy, value))
                {
                    _RequiredBy = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        [Attributes.ObjectTree("Required By (Date)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Attributes.PCNProperty(typeof(DateTime), "Required By (Date)", "RequiredByDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Required By (Date)")]
        public DateTime? RequiredByDate
        {
            // No setter: the value comes only from the RequiredByDate column on load.
            get { return _requiredByDate; }
        }
        #endregion

        #region Class methods

        #region GetID
        public int GetID(int poNo)
        {
            // Ignores deleted and archived orders; 0 means no match.
            int? result = Sql.ExecuteGetFirstValue(Sql.Format("select ID from [PurchaseOrder] where [PONumber] = {0} {!deleted} {!archived}", poNo));
            if (result == null) return 0; else return result.Value;
        }
        #endregion


        /// <summary>
        /// True if all the PIs are posted
        /// </summary>
        public bool PIPosted
        {
            get
            {
                // False when no purchase invoices are linked. Otherwise it is true only if every
                // linked invoice is posted, stopping at the first unposted one.
                bool result = false;

                if (PurchaseInvoices.Count > 0)
                {
                    result = true;
                    foreach (TPurchaseInvoice pi in PurchaseInvoices)
                    {
                        if (!pi.PostedAccounts)
                        {
                            result = false;
                            break;
                        }
                    }
                }

                return result;
            }
        }

        public TUser CreatedByUser
        {
            get
            {
                if (CreatedByUser_CACHED == false)
                {
                    // Loaded from AddedUserID, the user stamped on the record when it was added.
                    _CreatedByUser = new TUser(AddedUserID, eReadOptions.Any_USE_WITH_CARE);
                    CreatedByUser_CACHED = true;

                }
                return _CreatedByUser;
            }
        }

        #region CreateCopy
        /// <summary>
        /// Create a new PO object using this as template
        /// </summary>
        /// <returns></returns>
        public TPurchaseOrder CreateCopy(bool asTemplate)
        {
            // Add runs the create-privilege check and SetDefaultValues; the copied fields below
            // then overwrite those defaults.
            TPurchaseOrder newPO = new TPurchaseOrder();
            newPO.Add();

            newPO.SomethingChanged = true;

            // The copy is dated today and attributed to the current user's contact rather than the
            // original creator.
            newPO.OrderDate = DateTime.Today;
            newPO.CompanyID = CompanyID;
            newPO.DeliveryAddressID = DeliveryAddressID;

            newPO.AddressGrouping = AddressGrouping;

            newPO.CreatedByContactID = Utils.GetContactIDFromUser(GetUserInfo().User);

            newPO.Carriage = Carriage;
            newPO.CarriageTaxCodeID = CarriageTaxCodeID;
            newPO.CarriageNominalCode = CarriageNominalCode;
            newPO.Prefix = Prefix;
            
            // Setting Currency copies the currency's current exchange rate and date, not the rate
            // stored on this order.
            newPO.Currency = Currency;

            newPO.AccountsDescription = AccountsDescription;

            newPO.Notes = Notes;

            newPO.OurRef = OurRef;
            newPO.SupplierRef = SupplierRef;

            newPO.CategoryClassificationID = CategoryClassificationID;

            // Non-deleted items are copied field by field, and AddItem gives each one a new item
            // order at the end.
            List<TPurchaseOrderItem> items = Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
              {
                  return !o.InMemoryDeleted;
              });
            foreach (TPurchaseOrderItem item in items)
            {
                TPurchaseOrderItem newItem = new TPurchaseOrderItem();
                newPO.AddItem(newItem);
                newItem.ProductID = item.ProductID;
                newItem.Description = item.Description;
                newItem.TaxCodeID = item.TaxCodeID;
                newItem.PartReference = item.PartReference;
                newItem.PriceEach = item.PriceEach;
                newItem.UnitOfPurchase = item.UnitOfPurchase;
                newItem.Quantity = item.Quantity;
                newItem.Discount = item.Discount;

                // CopyLatestFromProductOrCopyFromItem takes the product's purchase nominal when
                // present, otherwise the item's. CopyFromItem always takes the item's. Other modes
                // leave the new item's default.
                if (Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem && item.Product != null && !String.IsNullOrEmpty(item.Product.PurchaseNominalCode))
                {
                    newItem.SageNominalCode = item.Product.PurchaseNominalCode;
                }
                else if(Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyLatestFromProductOrCopyFromItem || Settings.Products.CopyNominalMode == Settings.Products.eCopyNominalMode.CopyFromItem)
                {
                    newItem.SageNominalCode = item.SageNominalCode;
                }
            }

            // Saves the new order and, through UpdateSpecific, its items.
            newPO.Update();

            return newPO;
        }
        #endregion

        #region Category and Classification
        
        [GarroraReportOptions(true, false, "Category")]
        public Garrora.Data.TClassification CategoryClassification
        {
            get
            {
                // Ids of zero or less, and ids with no record, give null; the result is cached
                // until the flag is reset.
                if (CategoryClassification_CACHED == false)
                {
                    _CategoryClassification = null;

                    try
                    {
                        if ((_CategoryClassificationID > 0))
                        {
                            _CategoryClassification = new TClassification(_CategoryClassificationID, eReadOptions.Archived);
                        }
                    }
                    catch (RecordNotFoundException)
                    {
                    }

                    CategoryClassification_CACHED = true;
                }

                return _CategoryClassification;
            }
            set
            {
                // Writes the field, the id and the cache flag directly, without
                // propertyChangeChecks or afterPropertyChanged.
                _CategoryClassification = value;
                _CategoryClassificationID = value.ID;
                CategoryClassification_CACHED = true;
            }
        }

        [Attributes.ObjectTree("Category", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public string Category
        {
            // Empty text when no category is set.
            get => CategoryClassification?.Description ?? "";
        }

        [Attributes.PCNProperty(typeof(int), "Category", "CategoryClassificationID", DropDownSpec="PURCHASEORDER_CATEGORY_DROPDOWN")]
        [Attributes.PCNLookUpValue(typeof(Data.TClassification), "Description")]
        [UserVisible("PO Category", typeof(Data.TClassification), true)]
        public int CategoryClassificationID
        {
            get { return _CategoryClassificationID; }
            set
            {
                if (propertyChangeChecks(this, MethodBase.GetCurrentMethod().Name, _CategoryClassificationID, value, true))
                {
                    _CategoryClassificationID = value;
                    // Resetting the cache makes CategoryClassification reload for the new id.
                    CategoryClassification_CACHED = false;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Carriage / CarriageTax


        void RecalcCarriageTax()
        {
            // Tax is computed to six places and then rounded to two. Example: carriage 10.33 at
            // 17.5% gives 1.80775, stored unrounded as 1.807750 and rounded as 1.81.
            _CarriageTaxNotRounded = Rounding.Round(Carriage * CarriageTaxRate / 100M, 6);
            // Goes through the CarriageTaxAmount setter so that its change checks and notification
            // run.
            CarriageTaxAmount = Rounding.Round(_CarriageTaxNotRounded, 2);
        }


        [GarroraReportOptions(true, true, "Carriage", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [Attributes.PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Carriage (Native)", "CarriageNativeCurrency")]
        [Attributes.ObjectTree("Carriage (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public Decimal CarriageNativeCurrency
        {
            // Converts carriage from the order's currency and rate into the default currency,
            // using the default currency's rate.
            get => Utils.ConvertBetweenExchangeRates(Carriage, _CurrencyID, ExchangeRate, Data.TCurrency.DefaultCurrency.ID, Data.TCurrency.DefaultCurrency.ExchangeRate);
        }

        public decimal Carriage
        {
            get { return _Carriage; }
            set
            {
                if (propertyChangeChecks(this, _Carriage, value))
                {
                    _Carriage = value;

                    // Carriage tax is recalculated before the change notification, so listeners
                    // see the new tax.
                    RecalcCarriageTax();
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [GarroraReportOptions(true, true, "Carriage Tax Rate")]
        public decimal CarriageTaxRate
        {
            get { return _CarriageTaxRate; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxRate, value))
                {
                    _CarriageTaxRate = value;

                    RecalcCarriageTax();
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Address, Address Grouping

        [Attributes.PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Address", "AddressGrouping_ActualGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(Data.TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int AddressGrouping_ActualGrouping
        {
            // 0 when there is no address.
            get => Address?.Grouping ?? 0;
        }

        public int AddressGrouping
        {
            get { return _AddressGrouping; }
            set
            {
                if (propertyChangeChecks(this, _AddressGrouping, value))
                {
                    // A new grouping drops the cached address and clears any v3 invoice override,
                    // so the grouping takes effect.
                    _AddressGrouping = value;
                    _Address = null;
                    Address_CACHED = false;
                    // null v3 address overrides
                    v3InvoiceAddress = "";
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #endregion

        #region Company, CompanyID

        [Attributes.PCNProperty(typeof(int), "Company", "CompanyID", DropDownSpec = "CUSTOMER_SELECT_BUTTON")]
        [Attributes.PCNLookUpValue(typeof(Data.TCompany), "DisplayName")]
        public int CompanyID
        {
            get { return _CompanyID; }
            set
            {
                if (propertyChangeChecks(this, _CompanyID, value))
                {
                    // Clearing the cached company forces a reload from the new id.
                    _CompanyID = value;
                    _Company = null;
                    Company_CACHED = false;

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region CarriageTax


        public int CarriageTaxCodeID
        {
            get { return _CarriageTaxCodeID; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxCodeID, value))
                {
                    // The rate is reloaded from the tax code record, and setting CarriageTaxRate
                    // in turn recalculates the carriage tax.
                    bool recalcRate = (_CarriageTaxCodeID != value);
                    _CarriageTaxCodeID = value;
                    if (recalcRate)
                        CarriageTaxRate = new TTaxCode(value, eReadOptions.Any_USE_WITH_CARE).TaxRate;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents the DB field CarriageNominalCode2
        /// </summary>
        [DatabaseFieldName("CarriageNominalCode2")]
        public string CarriageNominalCode
        {
            get { return _CarriageNominalCode; }
            set
            {
                if (propertyChangeChecks(this, _CarriageNominalCode, value))
                {
                    _CarriageNominalCode = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Returns the CarriageTaxCode object - note this will return a null if missing or not defined.
        /// </summary>
        public TTaxCode CarriageTaxCode
        {
            get
            {
                // Null for ids of zero or less and for ids with no record. The result is cached
                // until CarriageTaxCode_CACHED is reset.
                if (CarriageTaxCode_CACHED == false)
                {
                    _CarriageTaxCode = null;
                    if (CarriageTaxCodeID > 0)
                    {
                        try
                        {
                            _CarriageTaxCode = new TTaxCode(CarriageTaxCodeID, eReadOptions.Any_USE_WITH_CARE);
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    CarriageTaxCode_CACHED = true;
                }

                return _CarriageTaxCode;
            }
        }
        /// <summary>
        /// Rounded carriage tax; RecalcCarriageTax writes it through this setter.
        /// </summary>
        public decimal CarriageTaxAmount
        {
            get { return _CarriageTax; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTax, value))
                {
                    _CarriageTax = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        /// <summary>
        /// Settable directly; RecalcCarriageTax normally keeps it in step with Carriage and
        /// CarriageTaxRate.
        /// </summary>
        public decimal CarriageTaxAmountNotRounded
        {
            get { return _CarriageTaxNotRounded; }
            set
            {
                if (propertyChangeChecks(this, _CarriageTaxNotRounded, value))
                {
                    _CarriageTaxNotRounded = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region Receipt Methods
        [Attributes.PCNCalculatedProperty(typeof(bool), GarroraReportOptions.eDisplayFormat.None, "All Goods Received", "AllGoodsReceived", DropDownSpec = "FORCE_TRUE_BOOLEAN_FORCE")]
        [Attributes.ObjectTree("All Goods Received", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, false, "All Goods Received")]
        public bool AllGoodsReceived
        {
            get
            {
                // True only when at least one item record exists and no non-deleted item still has
                // quantity outstanding. The count includes in-memory deleted items, while the loop
                // skips them.
                bool found = false;
                List<TPurchaseOrderItem> items = Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
                    {
                        return !o.InMemoryDeleted;
                    }
                  );
                foreach (TPurchaseOrderItem item in items)
                {
                    if (item.QtyNotReceived > 0)
                    {
                        found = true;
                        break;
                    }
                }
                return !found && Items_IncludingDeleted.Count > 0;
            }
            set
            {
                // allow databinding
            }
        }
        #endregion
        public List<TActionList> ActionLists
        {
            get
            {
                if (ActionLists_CACHED == false)
                {
                    // Loaded once per cache cycle. UpdateSpecific re-points and saves these lists.
                    _ActionLists = TActionList.GetList(DatabaseTableName, ID, this, false);
                    ActionLists_CACHED = true;
                }

                return _ActionLists;
            }
        }
        public int? ActionListsCompletePercent
        {
            // Percentage from the shared calculator; it may be null.
            get { return TActionList.CalcCompletePercent(ActionLists); }
        }



        #region Widely Used Fields
        /// <summary>
        /// Represents the DB field PONumber
        /// </summary>
        [Attributes.ObjectTree("Purchase Order No", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraObjectNumber]
        [GarroraReportOptions(true, false, "Purchase Order No")]
        public int PONumber
        {
            get { return _PONumber; }
            set
            {
                if (propertyChangeChecks(this, _PONumber, value))
                {
                    _PONumber = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents the DB field Title
        /// </summary>
        [Attributes.ObjectTree("Title", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [DatabaseFieldName("Title")]
        [GarroraReportOptions(true, true, "Title")]
        public string Title
        {
            // A null title is reported as empty text.
            get { return _Title == null ? "" : _Title; }
            set
            {
                if (propertyChangeChecks(this, _Title, value))
                {
                    _Title = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents the DB field Prefix
        /// </summary>
        [Attributes.ObjectTree("Prefix", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Attributes.PCNProperty(typeof(string), "Prefix", "Prefix")]
        [DatabaseFieldName("Prefix")]
        [GarroraReportOptions(true, false, "Prefix")]
        public string Prefix
        {
            get { return _Prefix; }
            set
            {
                if (propertyChangeChecks(this, _Prefix, value))
                {
                    _Prefix = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents the DB field OrderDate
        /// </summary>
        [Attributes.ObjectTree("Order Date", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [Attributes.PCNProperty(typeof(DateTime), "Order Date", "OrderDate", DisplayFormat = GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraReportOptions(true, true, "Order Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [GarroraDemoDate]
        public DateTime? OrderDate
        {
            get { return _OrderDate; }
            set
            {
                if (propertyChangeChecks(this, _OrderDate, value))
                {
                    // Marks the order so that the next save re-sends last-cost data for products
                    // that auto-update it, since that data includes the order date.
                    LastCostPropertiesEdited = true;
                    _OrderDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents the DB field OurRef
        /// </summary>
        [Attributes.ObjectTree("Our Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Attributes.PCNProperty(typeof(string), "Our Ref", "OurRef")]
        [DatabaseFieldName("OurRef")]
        [GarroraReportOptions(true, true, "Our Ref")]
        public string OurRef
        {
            get { return _OurRef; }
            set
            {
                if (propertyChangeChecks(this, _OurRef, value))
                {
                    _OurRef = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        /// <summary>
        /// Represents the DB field SupplierRef
        /// </summary>
        [Attributes.ObjectTree("Supplier Ref", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Attributes.PCNProperty(typeof(string), "Supplier Ref", "SupplierRef")]
        [DatabaseFieldName("SupplierRef")]
        [GarroraReportOptions(true, true, "Supplier Ref")]
        public string SupplierRef
        {
            get { return _SupplierRef; }
            set
            {
                if (propertyChangeChecks(this, _SupplierRef, value))
                {
                    _SupplierRef = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Exchance Rate

        /// <summary>
        /// Represents the DB field ExchangeRateDate
        /// </summary>
        [GarroraReportOptions(true, false, "Exchange Rate Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        public DateTime ExchangeRateDate
        {
            get { return _ExchangeRateDate; }
            set
            {
                if (propertyChangeChecks(this, _ExchangeRateDate, value))
                {
                    _ExchangeRateDate = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion

        #region Classification

        public TClassificationContainer ClassificationContainer
        {
            get
            {
                // Built once per cache cycle around this order's id. UpdateSpecific saves its
                // classifications only if it was created.
                Utils.DebugGetter(ClassificationContainer_CACHED, _ID, "TPurchaseOrder.ClassificationContainer");
                if (ClassificationContainer_CACHED)
                {
                    return _ClassificationContainer;
                }

                _ClassificationContainer = new TClassificationContainer(
                  this, eClassificationTableName.PurchaseOrder, _ID);
                ClassificationContainer_CACHED = true;
                return _ClassificationContainer;
            }
        }

        #region IHasClassifications Members

        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.PurchaseOrder; } }
        /// <summary>
        /// No extra tables: a fresh empty list on each call.
        /// </summary>
        public List<eClassificationTableName> ExtraClassificationTables { get { return new List<eClassificationTableName>(); } }
        #endregion
        #endregion

        #region Exchange Rate

        [GarroraReportOptions(true, false, "Exchange Rate")]
        public decimal ExchangeRate
        {
            get { return _ExchangeRate; }
            set
            {
                if (propertyChangeChecks(this, _ExchangeRate, value))
                {
                    // A new rate also marks last-cost data for re-sending and stamps today's date
                    // as the rate date.
                    LastCostPropertiesEdited = true;
                    _ExchangeRate = value;
                    ExchangeRateDate = DateTime.Today;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }
        #endregion
        #region Total

        /// <summary>
        /// Stored nett total of the PO including carriage, formatted, does not include tax.
        /// </summary>
        public string TotalStoredFormatted
        {
            get
            {
                // Formatted with the currency's display format from the stored total, not
                // recalculated from the items.
                return TotalStored.ToString(Currency.DisplayFormat);
            }
        }

        /// <summary>
        /// Stored gross total of the PO including tax, formatted.
        /// </summary>
        public string TotalGrossFormatted
        {
            get
            {
                return (TotalStored + TotalTaxStored).ToString(Currency.DisplayFormat);
            }
        }

        /// <summary>
        /// Stored tax total of the PO, formatted
        /// </summary>
        public string TotalTaxFormatted
        {
            get
            {
                return TotalTaxStored.ToString(Currency.DisplayFormat);
            }
        }

        public decimal TotalStored
        {
            get { return _TotalStored; }
        }

        [GarroraReportOptions(true, true, "Total (Gross)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [Attributes.PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Gross (Native)", "TotalGrossStoredNativeCurrency")]
        [Attributes.ObjectTree("Total Gross (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalGrossStoredNativeCurrency
        {
            get
            {
                // Sum of the stored nett and tax totals, each converted to the default currency.
                return this.TotalStoredNativeCurrency + this.TotalTaxStoredNativeCurrency;
            }
        }

        [GarroraReportOptions(true, true, "Total Tax", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [Attributes.PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Tax (Native)", "TotalTaxStoredNativeCurrency")]
        [Attributes.ObjectTree("Total Tax (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalTaxStoredNativeCurrency
        {
            get => Utils.ConvertBetweenExchangeRates(_TotalTaxStored, _CurrencyID, ExchangeRate, Data.TCurrency.DefaultCurrency.ID, Data.TCurrency.DefaultCurrency.ExchangeRate);
        }

        [GarroraReportOptions(true, true, "Total (Nett)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [Attributes.PCNCalculatedProperty(typeof(Decimal), GarroraReportOptions.eDisplayFormat.Money, "Total Nett (Native)", "TotalStoredNativeCurrency")]
        [Attributes.ObjectTree("Total Nett (Native)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
        public decimal TotalStoredNativeCurrency
        {
            get => Utils.ConvertBetweenExchangeRates(_TotalStored, _CurrencyID, ExchangeRate, Data.TCurrency.DefaultCurrency.ID, Data.TCurrency.DefaultCurrency.ExchangeRate);
        }

        public decimal TotalNettCalculated
        {
            get
            {
                // Sums TotalNett over non-deleted items and adds carriage, caching the result in
                // _TotalCalculated. Example: items of 40 and 60 with carriage of 5 return 105.
                List<TPurchaseOrderItem> items = Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
                                    {
                                        return !o.InMemoryDeleted;
                                    }
                          );

                decimal result = 0;
                foreach (TPurchaseOrderItem item in items)
                {
                    result += item.TotalNett;
                }
                _TotalCalculated = result + Carriage;
                return _TotalCalculated;
            }
        }

        public bool RoundItemTax
        {
            get { return _RoundItemTax; }
            set
            {
                if (propertyChangeChecks(this, _RoundItemTax, value))
                {
                    _RoundItemTax = value;
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }


        public decimal TotalGrossCalculated
        {
            get
            {
                return TotalNettCalculated + TotalTaxCalculated;
            }
        }

        public decimal TotalTaxStored
        {
            get { return _TotalTaxStored; }
        }

        public decimal TotalTaxCalculated
        {
            get
            {
                // RoundItemTax selects per-item rounded amounts or unrounded ones, and the sum is
                // rounded to two places at the end. Example: three unrounded amounts of 0.333333
                // sum to 0.999999 and give 1.00, while rounded amounts of 0.33 each give 0.99.
                List<TPurchaseOrderItem> items = Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
                  {
                      return !o.InMemoryDeleted;
                  }
                );

                decimal result = 0;
                if (RoundItemTax)
                    result += CarriageTaxAmount;
                else
                    result += CarriageTaxAmountNotRounded;

                foreach (TPurchaseOrderItem item in items)
                {
                    if(RoundItemTax)
                        result += item.TaxAmount;
                    else
                        result += item.TaxAmountNotRounded;
                }

                return Rounding.Round(result, 2);
            }
        }


        #endregion

        public string FullNumber
        {
            get
            {
                return FullPONumber;
            }
        }
        [Attributes.ObjectTree("Purchase Order No (full)", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [GarroraReportOptions(true, true, "Purchase Order No (full)")]
        public string FullPONumber
        {
            // No padding: prefix "PO" and number 7 give "PO7", and a null prefix adds nothing.
            get { return Prefix + PONumber.ToString(); }
        }

        public int CurrencyID
        {
            get { return _CurrencyID; }
            // Raw setter with no change checks, no notification and no exchange rate update; the
            // Currency setter does those things.
            set { _CurrencyID = value; }
        }


        /// <summary>
        /// Represents the DB field Currency
        /// </summary>
        [GarroraReportOptions(true, false, "Currency")]
        public TCurrency Currency
        {
            // Falls back to a default currency when the id does not resolve.
            get { return TCurrency.GetCurrencyOrDefault(_CurrencyID); }
            set
            {
                // Copies the currency's id, exchange rate and rate date, and flags last-cost data
                // for re-sending.
                if (propertyChangeChecks(this, _CurrencyID, -999))
                {
                    LastCostPropertiesEdited = true;
                    _CurrencyID = value.ID;
                    _ExchangeRate = value.ExchangeRate;
                    _ExchangeRateDate = value.RateDate;

                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #region  Supplier

        /// <summary>
        /// Represents the DB field SupplierAccountCode
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier Account Code")]
        public string SupplierAccountCode
        {
            get
            {
                // Cached after the first read. Under Xero it reports the company's customer
                // account code, which AsAccountingPO also sends as the Xero account reference;
                // otherwise it reports the supplier account code.
                if (SupplierAccountCode_CACHED == false)
                {
                    _SupplierAccountCode = string.Empty;
                    if (this.Company != null)
                    {                        
                        if (Settings.Accounts.Provider == Accounting.AccountsProvider.Xero)
                        {
                            _SupplierAccountCode = this.Company.CustomerAccountCode;
                        }
                        else
                        {
                            _SupplierAccountCode = this.Company.SupplierAccountCode;
                        }
                    }
                    SupplierAccountCode_CACHED = true;
                }
                return _SupplierAccountCode;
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

        [GarroraReportOptions(true, true, "Supplier Nominal Code")]
        public string CompanyNominalCode
        {
            get
            {
                if (Company == null)
                    return "";
                else
                    return Company.SupplierNominalCode;
            }
        }

        /// <summary>
        /// Account dept of suppler
        /// </summary>
        [GarroraReportOptions(true, true, "Supplier Account Dept")]
        public string CompanyAccountDept
        {
            get
            {
                if (Company == null)
                    return "";
                else return Company.AccountsDepartment.ToString();
            }
        }


        /// <summary>
        /// Represents the DB field Company
        /// </summary>
        [ActionRecipient("Company (Main Contact)")]
        [Attributes.ObjectTree("Company", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany Company
        {
            get
            {
                // Null when CompanyID is zero or less or the record is missing. Cached until
                // CompanyID changes or the flag is reset.
                if (Company_CACHED == false)
                {
                    _Company = null;
                    try
                    {
                        if (CompanyID > 0)
                            _Company = new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE);
                    }
                    catch (RecordNotFoundException)
                    {
                    }
                    Company_CACHED = true;
                }

                return _Company;
            }
            set
            {
                // Sets the cached company and its id directly, without change checks.
                _Company = value;
                Company_CACHED = true;
                _CompanyID = value.ID;
            }
        }
        #endregion

        #region Invoice Address v3
        public TAddress v3InvoiceAddressObject
        {
            get
            {
                // Parses the v3InvoiceAddress text into an unsaved TAddress tagged with the
                // company table name, so callers treat it like a company address.
                if (v3InvoiceAddressObject_CACHED == false)
                {
                    _v3InvoiceAddressObject = new TAddress();
                    _v3InvoiceAddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3InvoiceAddressObject.Description = "";
                    // Takes the description from the grouping address only if that address was
                    // already loaded.
                    if (_Address != null)
                    {
                        _v3InvoiceAddressObject.Description = _Address.Description;
                    }
                    // Carriage returns are dropped, so both line-ending styles split the same way.
                    string[] lines = v3InvoiceAddress.Replace("\r", "").Split('\n');

                    int postcodeIndex = AddressValidation.ValidUkPostCodeIndex(lines);
                    string postCode = "";
                    try
                    {
                        // Index 0 is never taken as the postcode; the try guards the array read.
                        if (postcodeIndex > 0)
                        {
                            postCode = lines[postcodeIndex];
                        }
                    }
                    catch { }
                    _v3InvoiceAddressObject.Postcode = postCode;

                    int lineCounter = 0;
                    // Lines other than the postcode text fill Line1, Line2, Line3, Town and County
                    // in order. A sixth such line becomes the postcode only when none was found,
                    // and later lines are dropped. Example: four lines with the postcode at index
                    // 3 fill Line1 to Line3 from the first three. Any other line identical to the
                    // postcode text is skipped too.
                    foreach (string line in lines)
                    {
                        if (postCode == "" || line != postCode)
                        {
                            if (lineCounter == 0)
                            {
                                _v3InvoiceAddressObject.Line1 = line;
                            }
                            else if (lineCounter == 1)
                            {
                                _v3InvoiceAddressObject.Line2 = line;
                            }
                            else if (lineCounter == 2)
                            {
                                _v3InvoiceAddressObject.Line3 = line;
                            }
                            else if (lineCounter == 3)
                            {
                                _v3InvoiceAddressObject.Town = line;
                            }
                            else if (lineCounter == 4)
                            {
                                _v3InvoiceAddressObject.County = line;
                            }
                            else if (lineCounter == 5)
                            {
                                if (postCode == null || postCode == "")
                                {
                                    _v3InvoiceAddressObject.Postcode = line;
                                }
                            }
                            lineCounter++;
                        }
                    }

                    v3InvoiceAddressObject_CACHED = true;
                }

                return _v3InvoiceAddressObject;
            }
        }

        [GarroraReportOptions(true, true, "Address")]
        public string AddressAsString
        {
            get
            {
                if (Address != null)
                {
                    return Address.DescriptionAndAddressOneLine;
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// Represents the Invoice Address
        /// </summary>
        [Attributes.ObjectTree("Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress Address
        {
            get
            {
                if (Address_CACHED == false)
                {
                    _Address = null;
                    // The grouping record is loaded and cached even when an override exists, but a
                    // non-empty v3InvoiceAddress wins when the value is returned.
                    if (_AddressGrouping > 0)
                    {
                        try
                        {
                            _Address = new TAddress(_AddressGrouping, eReadOptions.MostRecent);
                        }
                        catch { } // invalid customer 0 (Internal) will throw
                    }

                    Address_CACHED = true;
                }
                if (v3InvoiceAddress != null && v3InvoiceAddress != "")
                    return v3InvoiceAddressObject;
                else
                    return _Address;
            }
            set
            {
                // Sets the record and grouping directly and clears the v3 override through its
                // setter.
                _Address = value;
                Address_CACHED = true;
                _AddressGrouping = value.Grouping;
                v3InvoiceAddress = "";
            }
        }

        [GarroraReportOptions(true, true, "Company (location)")]
        [Attributes.ObjectTree("Location Company", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TCompany LocationCompany
        {
            get
            {
                // The company that owns the delivery address, or null when there is no delivery
                // address.
                if (DeliveryAddress != null)
                {
                    return DeliveryAddress.Company;
                }
                else
                    return null;
            }
        }
        
        #endregion

        #region Delivery Address
        public bool UseUserDeliveryAddress
        {
            get
            {
                // True when the delivery address has no foreign table, so it is not owned by a
                // company record. A v3 delivery override is tagged with the company table name, so
                // it reads false.
                bool result = false;
                if (DeliveryAddress != null)
                {
                    if (DeliveryAddress.ForeignTable == null || DeliveryAddress.ForeignTable == "")
                    {
                        result = true;
                    }
                }
                return result;
            }
            set
            {
                // Switching on creates a new address record with placeholder text and points
                // _DeliveryAddressID at it directly, bypassing the DeliveryAddressID setter. In
                // both directions the cache and the v3 override are cleared.
                if (propertyChangeChecks(this, UseUserDeliveryAddress, value))
                {
                    _UseUserDeliveryAddress = value;
                    if (value == true)
                    {
                        TAddress objAddress = new TAddress();
                        objAddress.Add_WithoutSiteRef(true);
                        objAddress.AddressText = "NEW ADDRESS";
                        _DeliveryAddressID = objAddress.ID;
                    }
                    DeliveryAddress_CACHED = false;
                    //Null any overrides the PO might have
                    v3DeliveryAddress = "";
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        [Attributes.PCNCalculatedProperty(typeof(int), GarroraReportOptions.eDisplayFormat.None, "Delivery Address", "DeliveryAddressGrouping", DropDownSpec = "COMPANY_ADDRESS_SELECT_BUTTON")]
        [Attributes.PCNLookUpValue(ValueLookUpPropertyType = typeof(Data.TAddress), ValueLookUpPropertyName = "DescriptionAndAddressOneLine")]
        public int DeliveryAddressGrouping
        {
            // 0 when there is no delivery address.
            get => DeliveryAddress?.Grouping ?? 0;
        }

        public int DeliveryAddressID
        {
            get { return _DeliveryAddressID; }
            set
            {
                if (propertyChangeChecks(this, _DeliveryAddressID, value))
                {
                    // Dropping the cached address and the v3 override makes the new id take effect
                    // on the next read.
                    _DeliveryAddressID = value;
                    _DeliveryAddress = null;
                    DeliveryAddress_CACHED = false;
                    // null v3 address overrides
                    v3DeliveryAddress = "";
                    afterPropertyChanged(MethodInfo.GetCurrentMethod().Name);
                }
            }
        }

        #region v3 DeliveryAddress
        public TAddress v3DeliveryAddressObject
        {
            get
            {
                // Same parsing as v3InvoiceAddressObject, applied to v3DeliveryAddress, with the
                // description taken from the loaded delivery record if there is one.
                if (v3DeliveryAddressObject_CACHED == false)
                {
                    _v3DeliveryAddressObject = new TAddress();
                    _v3DeliveryAddressObject.ForeignTable = TCompany.DatabaseTableName;
                    _v3DeliveryAddressObject.Description = "";
                    if (_DeliveryAddress != null)
                    {
                        _v3DeliveryAddressObject.Description = _DeliveryAddress.Description;
                    }
                    string[] lines = v3DeliveryAddress.Replace("\r", "").Split('\n');

                    int postcodeIndex = AddressValidation.ValidUkPostCodeIndex(lines);
                    string postCode = "";
                    try
                    {
                        if (postcodeIndex > 0)
                        {
                            postCode = lines[postcodeIndex];
                        }
                    }
                    catch { }
                    _v3DeliveryAddressObject.Postcode = postCode;

                    int lineCounter = 0;
                    foreach (string line in lines)
                    {
                        if (postCode == "" || line != postCode)
                        {
                            if (lineCounter == 0)
                            {
                                _v3DeliveryAddressObject.Line1 = line;
                            }
                            else if (lineCounter == 1)
                            {
                                _v3DeliveryAddressObject.Line2 = line;
                            }
                            else if (lineCounter == 2)
                            {
                                _v3DeliveryAddressObject.Line3 = line;
                            }
                            else if (lineCounter == 3)
                            {
                                _v3DeliveryAddressObject.Town = line;
                            }
                            else if (lineCounter == 4)
                            {
                                _v3DeliveryAddressObject.County = line;
                            }
                            else if (lineCounter == 5)
                            {
                                if (postCode == null || postCode == "")
                                {
                                    _v3DeliveryAddressObject.Postcode = line;
                                }
                            }
                            lineCounter++;
                        }
                    }

                    v3DeliveryAddressObject_CACHED = true;
                }

                return _v3DeliveryAddressObject;
            }
        }

        #endregion

        [GarroraReportOptions(true, true, "Address (delivery)")]
        public string DeliveryAddressAsString
        {
            get
            {
                if (DeliveryAddress != null)
                {
                    return DeliveryAddress.DescriptionAndAddressOneLine;
                }
                else
                    return "";
            }
        }
        /// <summary>
        /// Represents the DB field DeliveryAddress
        /// </summary>
        [ActionRecipient("Delivery Address Contact")]
        [Attributes.ObjectTree("Delivery Address", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public TAddress DeliveryAddress
        {
            get
            {
                if (DeliveryAddress_CACHED == false)
                {
                    // Loads by id and sets this order as the address's parent. A missing record
                    // leaves _DeliveryAddress as it was, and an id of zero or less sets it to
                    // null.
                    if (_DeliveryAddressID > 0)
                    {
                        try
                        {
                            _DeliveryAddress = new TAddress(_DeliveryAddressID, eReadOptions.Any_USE_WITH_CARE);
                            _DeliveryAddress.ParentObject = this;
                        }
                        catch (RecordNotFoundException)
                        {
                        }
                    }
                    else
                        _DeliveryAddress = null;

                    DeliveryAddress_CACHED = true;
                }

                // A non-empty v3DeliveryAddress overrides the record, as with Address.
                if (v3DeliveryAddress != null && v3DeliveryAddress != "")
                    return v3DeliveryAddressObject;
                else
                    return _DeliveryAddress;
            }
            set
            {
                DeliveryAddress_CACHED = true;
                _DeliveryAddress = value;

                // Null is stored as id -1; either way the v3 override is cleared.
                if (value == null)
                {
                    _DeliveryAddressID = -1;
                }
                else
                {
                    _DeliveryAddressID = value.ID;
                }
                v3DeliveryAddress = "";
            }
        }
        #endregion

        #region Documents

        /// <summary>
        /// Represents the DB field Documents
        /// </summary>
        [GarroraReportOptions(true, false, "Documents")]
        public string DocumentsAsString
        {
            get
            {
                // One document shows its file name; several show "x" plus the count, such as "x3";
                // none gives empty text.
                if (Documents.Count > 0)
                {
                    if (Documents.Count == 1)
                    {
                        return Documents[0].Filename;
                    }
                    else
                        return "x" + Documents.Count.ToString();
                }
                else
                    return "";
            }
        }

        public List<TDocument> Documents
        {
            get
            {
                // Filters out in-memory deletions only.
                return DocumentsIncludingDeleted.FindAll(delegate(TDocument o) { return !o.InMemoryDeleted; });
            }

        }
        public List<TDocument> DocumentsIncludingDeleted
        {
            get
            {
                Utils.DebugGetter(Documents_CACHED, _ID, "TPurchaseOrder.DocumentsIncludingDeleted");
                if (Documents_CACHED)
                    return _DocumentsIncludingDeleted;

                // Loaded once per cache cycle. UpdateSpecific saves edits made to this list.
                _DocumentsIncludingDeleted = TDocument.GetList(_ID, _databaseTableName, this);
                Documents_CACHED = true;
                return _DocumentsIncludingDeleted;
            }
            set { _DocumentsIncludingDeleted = value; }
        }
        #endregion
        #region Linked Objects
        /// <summary>
        /// Clear the jobsheets caching flag
        /// </summary>
        public void ClearJobsheetsFlag()
        {
            Jobs_CACHED = false;
        }

        /// <summary>
        /// Clear the purchase invoices caching flag
        /// </summary>
        public void ClearPurchaseInvoicesCachedFlag()
        {
            PurchaseInvoices_CACHED = false;
        }

        #region LinkedObjects
        public List<TBase> LinkedObjects
        {
            get
            {
                if (LinkedObjects_CACHED == false)
                {
                    // All linked objects, in any direction and for any reason.
                    _LinkedObjects = TLinker.GetListOfLinkedObjects(TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                    LinkedObjects_CACHED = true;
                }

                return _LinkedObjects;
            }
        }
        [Attributes.ObjectTree("Linked Objects", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<string> LinkedObjects_FriendlyList
        {
            get
            {
                List<string> objects = new List<string>();
                // Only jobs, sales orders and invoices are listed, matched by exact type; anything
                // else is left out.
                LinkedObjects.ForEach(delegate(TBase o)
                {
                    if (o.GetType() == typeof(TJob))
                    {
                        objects.Add("Job: " + ((TJob)o).FullJobNumber);
                    }
                    else if (o.GetType() == typeof(TSalesOrder))
                    {
                        objects.Add("Sales Order: " + ((TSalesOrder)o).FullSONumber);
                    }
                    else if (o.GetType() == typeof(TInvoice))
                    {
                        objects.Add("Invoice: " + ((TInvoice)o).FullInvoiceNumber);
                    }
                });
                return objects;
            }
        }

        public List<TJob> Jobs
        {
            get
            {
                if (Jobs_CACHED == false)
                {
                    // Linked jobs in either direction, cast to TJob. UpdateSpecific resets the
                    // flag before re-saving them.
                    List<TBase> objects = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this);
                    _Jobs = new List<TJob>();
                    foreach (TBase item in objects)
                    {
                        _Jobs.Add((TJob)item);
                    }
                    Jobs_CACHED = true;
                }

                return _Jobs;
            }
        }

        /// <summary>
        /// Location address of the linked job, only when exactly one job is linked
        /// </summary>
        public TAddress JobLocationAddress
        {
            get
            {
                // Only a single linked job gives an address; none or several give null.
                if (Jobs == null || Jobs.Count == 0)
                    return null;

                if (Jobs.Count == 1)
                    return Jobs[0].LocationAddress;

                return null;
            }
        }

        [GarroraReportOptions(true, false, "Job Numbers")]
        public string JobNumber
        {
            get
            {
                // Several job numbers are joined with commas and no spaces, such as "101,102".
                if (Jobs.Count > 1)
                {
                    string jobs = "";
                    for (int i = 0; i < Jobs.Count; i++)
                    {
                        if (i < Jobs.Count - 1)
                        {
                            jobs += Jobs[i].JobNumber.ToString() + ",";
                        }
                        else
                            jobs += Jobs[i].JobNumber.ToString();
                    }
                    return jobs;
                }
                else if (Jobs.Count == 1)
                {
                    return Jobs[0].JobNumber.ToString();
                }
                else
                    return "";
            }
        }

        #region PurchaseInvoiceNumber
        [GarroraReportOptions(true, false, "Purchase Invoice Ref")]
        public string PurchaseInvoiceNumber
        {
            get
            {
                string _found = "";

                // Invoice references are joined by a comma and a space, in link order.
                for (int i = 0; i < PurchaseInvoices.Count; i++)
                {
                    if (i < PurchaseInvoices.Count - 1)
                    {
                        _found += PurchaseInvoices[i].InvoiceRef + ", ";
                    }
                    else
                        _found += PurchaseInvoices[i].InvoiceRef;
                }

                return _found;
            }
        }
        #endregion
        #region PurchaseInvoiceDate
        [GarroraReportOptions(true, false, "Purchase Invoice Date")]
        public string PurchaseInvoiceDate
        {
            get
            {
                string _found = "";

                // Invoices without a date are skipped, and dates use the current culture's short
                // date format.
                for (int i = 0; i < PurchaseInvoices.Count; i++)
                {
                    if (PurchaseInvoices[i].InvoiceDate != null)
                    {
                        if (_found == "")
                        {
                            _found += PurchaseInvoices[i].InvoiceDate.Value.ToString("d");
                        }
                        else
                            _found += ", " + PurchaseInvoices[i].InvoiceDate.Value.ToString("d");
                    }
                }

                return _found;
            }
        }
        #endregion

        /// <summary>
        /// Represents the Linked Purchase Invoices
        /// </summary>
        public List<TPurchaseInvoice> PurchaseInvoices
        {
            get
            {
                Utils.DebugGetter(PurchaseInvoices_CACHED, _ID, "TPurchaseOrder.PurchaseInvoices");
                if (PurchaseInvoices_CACHED)
                    return _PurchaseInvoices;

                if (PurchaseInvoices_CACHED == false)
                {
                    // Only links running from this order are read, and repeats of the same invoice
                    // id are kept once.
                    List<TBase> objects = TLinker.GetListOfLinkedObjects(typeof(TPurchaseInvoice), TLinker.eLinkDirection.From, this);
                    _PurchaseInvoices = new List<TPurchaseInvoice>();
                    foreach (TBase item in objects)
                    {
                        //avoid duplicates
                        if (_PurchaseInvoices.Find(delegate(TPurchaseInvoice o)
                        {
                            return o.ID == ((TPurchaseInvoice)item).ID;
                        }) == null)
                        {
                            _PurchaseInvoices.Add((TPurchaseInvoice)item);
                        }
                    }

                    PurchaseInvoices_CACHED = true;
                }

                return _PurchaseInvoices;
            }
        }
        #endregion
        #endregion



        #region Privileges
        /// <summary>
        /// Test here to see if user has required Privs, to edit, Locked.
        /// You should always call HasPrivs().
        /// </summary>
        /// <returns>True/False</returns>
        public override bool CheckPrivilgesOnPropertyChange(object sender, string propertyName, object newValue)
        {
            try
            {
                // Drafts can be edited without the privilege. Otherwise the NoRights raised here
                // goes to HandlePrivilgeError, and the method returns false.
                if (!IsDraft && !HasPrivs(TConst.ePriv.CanEditPurchaseOrder))
                {
                    throw new NoRights("Cannot edit this Purchase Order, you do not have the correct privileges");
                }

                return true;
            }
            catch (NoRights nex)
            {
                HandlePrivilgeError(nex);
            }

            return false;

        }

        public override void Add()
        {
            // The privilege is checked before the base record is created; defaults are applied
            // afterwards.
            if (!HasPrivs(TConst.ePriv.CanCreatePurchaseOrder))
            {
                throw new NoRights("Cannot create Purchase Order, you do not have the correct privileges");
            }
            base.Add();
            SetDefaultValues();
        }
        public override void Add(bool CreateDraft)
        {
            Add(CreateDraft, true);
        }

        /// <summary>
        /// Passing false for setDefaultValues skips SetDefaultValues after the privilege check and
        /// base add.
        /// </summary>
        public void Add(bool CreateDraft, bool setDefaultValues)
        {
            if (!HasPrivs(TConst.ePriv.CanCreatePurchaseOrder))
            {
                throw new NoRights("Cannot create Purchase Order, you do not have the correct privileges");
            }

            base.Add(CreateDraft);            

            if (setDefaultValues == true)
                SetDefaultValues();
        }

        public void SetDefaultValues()
        {
            // Defaults for new orders. Each is assigned through its property, so change
            // notifications fire.
            RoundItemTax = Settings.Tax.RoundVATPerItem;
            OrderDate = DateTime.Today;

            AccountsDescription = Settings.Accounts.SageL50.POText;

            // The carriage nominal comes from Sage200 settings only when integration is enabled
            // and Sage200 is the provider, from Xero settings when Xero is the provider, and from
            // SageL50 settings otherwise.
            if (Settings.Accounts.EnableAccountsIntegration == true && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
            {
                CarriageNominalCode = Settings.Accounts.Sage200.CarriagePurchaseNominal;
                Sage200CarriageCostCentre = Settings.Accounts.Sage200.CarriagePurchaseNominalCC;
                Sage200CarriageDept = Settings.Accounts.Sage200.CarriagePurchaseNominalDept;
            }
            else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
            {
                CarriageNominalCode = Settings.Accounts.Xero.CarriagePurchaseNominal;
            }
            else
            {
                CarriageNominalCode = Settings.Accounts.SageL50.CarriagePurchaseNominal;
            }

            CategoryClassificationID = Settings.PurchaseOrders.Defaults.DefaultCategoryID;

            #region Attempt to set the default address of the PO
            Data.TOwnerCompany ownerCompany = new TOwnerCompany();
            // A new TOwnerCompany is never null. What matters is whether it has a main address,
            // which becomes the default delivery address.
            if(ownerCompany != null && ownerCompany.MainAddress != null)
            {
                //Set the delivery address of the PO.
                DeliveryAddressID = ownerCompany.MainAddress.ID;
            }
                
            #endregion
        }


        #endregion

        #region Add

        public bool AddItem(TPurchaseOrderItem item)
        {
            return AddItem(item, null, null);
        }

        public bool AddItem(TPurchaseOrderItem item, TPurchaseOrderItem insertAboveItem, List<TPurchaseOrderItem> items)
        {
            // Returns false, changing nothing, when privileges fail or the order cannot be locked.
            if (!(CheckPrivilgesOnPropertyChange(this, MethodBase.GetCurrentMethod().Name, item)))
            {
                return false;
            }

            bool _added = false;
            if (Lock(false))
            {
                // The item is parented and added before it joins the list. The order-number
                // helpers then find it there and skip it by reference.
                item.ParentObject = this;
                item.Add();
                item.SomethingChanged = true;
                Items_IncludingDeleted.Add(item);

                if (insertAboveItem != null)
                {
                    // Inserting above an item picks the midpoint between that item's order and the
                    // largest lower one. Example: with orders 1, 2 and 3, inserting above 3 gives
                    // 2.5, and inserting above 1 gives 0.5.
                    item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
                }
                else
                {
                    // Appending takes the ceiling of the highest existing order plus one: with
                    // orders 1 and 2.5, the new item gets 4.
                    item.ItemOrder = GetNextItemOrder(item);
                }
                _added = true;
                NormaliseItemOrder();
            }

            return _added;
        }
        #endregion

        #region PI
        /// <summary>
        /// Chooses how CreatePI copies items; unknown and noItems add no item lines.
        /// </summary>
        public enum eCreatePIGrouping
        {
            unknown,
            seperately,
            singleItem,
            noItems
        }
        

        /// <summary>
        /// Create a PI from this PO using all PO items
        /// </summary>
        /// <returns>TPurchaseInvoice</returns>
        public TPurchaseInvoice CreatePI(eCreatePIGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage)
        {
            // Uses all non-deleted items.
            return CreatePI(Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
                    { return !o.InMemoryDeleted; }
                    ), grouping, onlySelected, includeCarriage, mergeCarriage);
        }

        /// <summary>
        /// Create a PI from this PO using only specified items
        /// </summary>
        /// <param name="qItems">Array of PO items</param>
        /// <returns>TPurchaseInvoice</returns>
        public TPurchaseInvoice CreatePI(List<TPurchaseOrderItem> qItems, eCreatePIGrouping grouping, bool onlySelected, bool includeCarriage, bool mergeCarriage)
        {
            TPurchaseInvoice tPurchaseInvoice = new TPurchaseInvoice();
            // Add creates the invoice record before the header fields are copied; the invoice is
            // saved near the end.
            tPurchaseInvoice.Add();
            tPurchaseInvoice.SomethingChanged = true;

            tPurchaseInvoice.InvoiceDate = DateTime.Today;

            tPurchaseInvoice.OurRef = OurRef;

            TCompany company = Company;
            if (company != null)
            {
                tPurchaseInvoice.CompanyID = company.ID;
            }

            tPurchaseInvoice.AddressGrouping = AddressGrouping;

            tPurchaseInvoice.DeliveryAddressID = DeliveryAddressID;

            tPurchaseInvoice.Currency = Currency;

            tPurchaseInvoice.ExchangeRate = ExchangeRate;
            tPurchaseInvoice.ExchangeRateDate = ExchangeRateDate;

            // Carriage lands on the invoice header only when both merging and including are
            // requested. When it is included but not merged, it becomes a line instead; when it is
            // not included, it is dropped. The carriage tax code, rate and nominals are copied
            // regardless.
            if (mergeCarriage == true & includeCarriage == true)
                tPurchaseInvoice.Carriage = Carriage;
            tPurchaseInvoice.CarriageTaxCodeID = CarriageTaxCodeID;
            tPurchaseInvoice.CarriageTaxRate = CarriageTaxRate;
            tPurchaseInvoice.CarriageNominalCode = CarriageNominalCode;
            tPurchaseInvoice.Sage200CarriageCostCentre = Sage200CarriageCostCentre;
            tPurchaseInvoice.Sage200CarriageDept = Sage200CarriageDept;

            // Sorts a copy by GroupAndItemOrder, so the caller's list keeps its own order.
            qItems = new List<TPurchaseOrderItem>(qItems);
            qItems.Sort(delegate(TPurchaseOrderItem a, TPurchaseOrderItem b)
            {
                return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
            });

            if (grouping == eCreatePIGrouping.singleItem)
            {
                // In single-item mode the invoice is saved inside the helper as well as below.
                AddItemsAsSingleItemToExistingPI(qItems, tPurchaseInvoice, Settings.PurchaseOrders.PICreation.SingleItemText, true, mergeCarriage == false && includeCarriage == true);
            }
            else if (grouping == eCreatePIGrouping.seperately)
            {
                foreach (TPurchaseOrderItem item in qItems)
                {
                    AddPOItemToPI(item, tPurchaseInvoice);
                }
                if (mergeCarriage == false && includeCarriage == true && Carriage > 0)
                {
                    AddCarriageItemToExistingPI(tPurchaseInvoice);
                }
            }

            tPurchaseInvoice.Update();

            // Links the order to the invoice, then carries over project and job links. Projects
            // linked for ProjectPO get a ProjectPI link, and jobs linked for CreatePOFromJob get a
            // CreatePIFromJob link.
            new TLinker(this, tPurchaseInvoice, TLinker.eLinkReason.CreatePIFromPO);

            #region Copy Project link
            List<TBase> projects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ProjectPO);
            foreach (TBase po in projects)
            {
                new TLinker(po, tPurchaseInvoice, TLinker.eLinkReason.ProjectPI);
            }
            #endregion

            #region Copy possible Job links
            List<TBase> jobs = TLinker.GetListOfLinkedObjects(typeof(TJob), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.CreatePOFromJob);
            foreach (TBase job in jobs)
            {
                new TLinker(job, tPurchaseInvoice, TLinker.eLinkReason.CreatePIFromJob);
            }
            #endregion

            return tPurchaseInvoice;
        }

        /// <summary>
        /// Add the items of this PO to an exiting PI but display all items as one item using specified description
        /// </summary>
        /// <param name="poItems">Array of items to add into PI as one item</param>
        /// <param name="PI">PI to add one item into</param>
        /// <param name="itemText">Text to use for new item Description</param>
        public void AddItemsAsSingleItemToExistingPI(List<TPurchaseOrderItem> poItems, TPurchaseInvoice PI, string itemText)
        {
            AddItemsAsSingleItemToExistingPI(poItems, PI, itemText, true, false);
        }
        /// <summary>
        /// Add the items of this PO to an exiting PI but display all items as one item using specified description
        /// </summary>
        /// <param name="poItems">Array of items to add into PI as one item</param>
        /// <param name="PI">PI to add one item into</param>
        /// <param name="itemText">Text to use for new item Description</param>
        public void AddItemsAsSingleItemToExistingPI(List<TPurchaseOrderItem> poItems, TPurchaseInvoice PI, string itemText, bool updatePI, bool includeCarriage)
        {
            // Sums TotalNett of the given items, plus carriage when asked, into one line of
            // quantity 1 referenced as "PO " plus the full number. Example: items of 30 and 70
            // with carriage of 10 give one line priced 110.
            PI.Lock(true);
            PI.SomethingChanged = true;

            decimal totalCost = 0;
            foreach (TPurchaseOrderItem item in poItems)
            {
                totalCost += item.TotalNett;
            }
            if (includeCarriage)
                totalCost += Carriage;

            TPurchaseInvoiceItem newItem = new TPurchaseInvoiceItem();
            PI.AddItem(newItem);

            newItem.Quantity = 1;
            newItem.PriceEach = totalCost;
            newItem.Description = itemText;
            newItem.PartReference = "PO " + FullPONumber;


            //Loop through and find suitable tax code, if no one fits the requirements, use the invoices Company General VAT Code.
            List<int> taxIDs = new List<int>();
            // A single shared tax code id is used as is. Mixed codes fall back to the invoice
            // company's materials VAT code, and without a company or a matching code the line
            // keeps its default.
            foreach (TPurchaseOrderItem item in poItems)
            {
                if (!taxIDs.Contains(item.TaxCodeID))
                    taxIDs.Add(item.TaxCodeID);
            }

            if (taxIDs.Count == 1)
            {
                newItem.TaxCodeID = taxIDs[0];
            }
            else if (PI.Company != null)
            {
                List<TTaxCode> taxCodes = Data.TTaxCode.GetList();
                TTaxCode taxCode = taxCodes.Find(delegate (TTaxCode o)
                { return o.Code == PI.Company.MaterialsVATCode; });

                if (taxCode != null)
                {
                    newItem.TaxCodeID = taxCode.ID;
                }
            }

            // Totals are refreshed after the tax code is set; the save is optional.
            PI.RefreshTotalTax();
            if (updatePI)
            {
                PI.Update();
            }

            // Each order item links to the new line, and the order links to the invoice.
            foreach (TPurchaseOrderItem item in poItems)
            {
                new TLinker(item, newItem, TLinker.eLinkReason.CreatePIFromPO);
            }

            new TLinker(this, PI, TLinker.eLinkReason.CreatePIFromPO);
        }

        /// <summary>
        /// Add the items of this PO to an exiting PI
        /// </summary>
        /// <param name="poItems">Array of items to add into PI</param>
        /// <param name="PI">PI to add items into</param>
        public void AddItemsToExistingPI(List<TPurchaseOrderItem> poitems, TPurchaseInvoice PI)
        {
            AddItemsToExistingPI(poitems, PI, true);
        }
        /// <summary>
        /// Add the items of this PO to an exiting PI
        /// </summary>
        /// <param name="poItems">Array of items to add into PI</param>
        /// <param name="PI">PI to add items into</param>
        public void AddItemsToExistingPI(List<TPurchaseOrderItem> poitems, TPurchaseInvoice PI, bool updatePI)
        {
            if (updatePI)
            {
                //need to do this because PIs may be cached with a slightly different number of items in the PI
                PI.Reload();
            }

            PI.Lock(true);
            PI.SomethingChanged = true;

            // A copy sorted in group and item order; each entry becomes its own line.
            poitems = new List<TPurchaseOrderItem>(poitems);
            poitems.Sort(delegate(TPurchaseOrderItem a, TPurchaseOrderItem b)
            {
                return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
            });

            foreach (TPurchaseOrderItem item in poitems)
            {
                AddPOItemToPI(item, PI);
            }

            PI.RefreshTotalTax();
            if (updatePI)
                PI.Update();

            new TLinker(this, PI, TLinker.eLinkReason.CreatePIFromPO);
        }

        private void AddPOItemToPI(TPurchaseOrderItem poItem, TPurchaseInvoice inv)
        {
            // Copies every pricing, tax, nominal, department, product and project field of the
            // order item into a new invoice line.
            TPurchaseInvoiceItem newItem = new TPurchaseInvoiceItem();
            inv.AddItem(newItem);

            newItem.TaxCodeID = poItem.TaxCodeID;
            newItem.SageNominalCode = poItem.SageNominalCode;
            newItem.Sage200CostCentre = poItem.Sage200CostCentre;
            newItem.Sage200Dept = poItem.Sage200Dept;
            newItem.AccountsDepartment = poItem.AccountsDepartment;
            newItem.Description = poItem.Description;
            newItem.Description_Formatted = poItem.Description_Formatted;
            newItem.PartReference = poItem.PartReference;
            newItem.PriceEach = poItem.PriceEach;
            newItem.Discount = poItem.Discount;
            newItem.UnitOfPurchase = poItem.UnitOfPurchase;
            newItem.ProductID = poItem.ProductID;
            newItem.Quantity = poItem.Quantity;
            newItem.Sage50ProjectId = poItem.Sage50ProjectId;
            newItem.Sage50ProjectRef = poItem.Sage50ProjectRef;
            newItem.Sage50ProjectCostCode = poItem.Sage50ProjectCostCode;

            // Job items linked to the order item for CreatePOFromJob get linked to the new line
            // for CreatePIFromJob, and the order item then links to the line.
            List<TBase> objs = TLinker.GetListOfLinkedObjects(poItem, TLinker.eLinkReason.CreatePOFromJob);
            foreach (TBase obj in objs)
            {
                if (obj is TJobItem)
                {
                    new TLinker(newItem, obj, TLinker.eLinkReason.CreatePIFromJob);
                }
            }

            new TLinker(poItem, newItem, TLinker.eLinkReason.CreatePIFromPO);
        }

        /// <summary>
        /// Add the carriage of this PO to an exiting PI
        /// </summary>
        /// <param name="PI">PI to add carriage into</param>
        public void AddCarriageItemToExistingPI(TPurchaseInvoice PI)
        {
            AddCarriageItemToExistingPI(PI, true);
        }
        /// <summary>
        /// Add the carriage of this PO to an exiting PI
        /// </summary>
        /// <param name="PI">PI to add carriage into</param>
        /// <param name="updateInvoice">weather to save the pi at this time of runtime, or not.</param>
        public void AddCarriageItemToExistingPI(TPurchaseInvoice PI, bool updateInvoice)
        {
            PI.Lock(false);
            PI.SomethingChanged = true;

            TPurchaseInvoiceItem newItem = new TPurchaseInvoiceItem();
            PI.AddItem(newItem);

            // One line of quantity 1 priced at the order's carriage. The nominal comes from the
            // current settings, not from the order's CarriageNominalCode, while the tax code is
            // the order's carriage tax code.
            newItem.Quantity = 1;
            newItem.PriceEach = Carriage;
            newItem.Description = "Carriage";
            newItem.PartReference = "PO " + FullPONumber;

            if (Settings.Accounts.EnableAccountsIntegration == true && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
            {
                newItem.SageNominalCode = Settings.Accounts.Sage200.CarriagePurchaseNominal;
                newItem.Sage200CostCentre = Settings.Accounts.Sage200.CarriagePurchaseNominalCC;
                newItem.Sage200Dept = Settings.Accounts.Sage200.CarriagePurchaseNominalDept;
            }
            else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
            {
                newItem.SageNominalCode = Settings.Accounts.Xero.CarriagePurchaseNominal;
            }
            else
            {
                newItem.SageNominalCode = Settings.Accounts.SageL50.CarriagePurchaseNominal;
            }

            newItem.TaxCodeID = CarriageTaxCodeID;

            if (updateInvoice)
            {
                PI.Update();
            }

            new TLinker(this, PI, TLinker.eLinkReason.CreatePIFromPO);
        }

        #endregion

        #region Item Order
        private decimal GetNextItemOrderAboveItem(TPurchaseOrderItem item, TPurchaseOrderItem ignoreItem, List<TPurchaseOrderItem> items)
        {
            // ensure new item number is unique.
            decimal next = 0;
            // Scans all items, deleted ones included, for the highest order below the target,
            // ignoring the item being placed.
            foreach (TPurchaseOrderItem taskItem in _Items_IncludingDeleted)
            {
                if (taskItem.ItemOrder < item.ItemOrder)
                {
                    if (ignoreItem == null || (object)ignoreItem != (object)taskItem)
                    {
                            if (taskItem.ItemOrder > next)
                            {
                                next = taskItem.ItemOrder;
                            }
                    }
                }
            }
            return next + (item.ItemOrder - next) / 2;
        }

        private int GetNextItemOrder(TPurchaseOrderItem ignoreItem)
        {
            decimal next = 0;
            // The item being appended is excluded by reference.
            foreach (TPurchaseOrderItem taskItem in _Items_IncludingDeleted)
            {
                if (ignoreItem == null || (object)taskItem != (object)ignoreItem)
                {
                    if (taskItem.ItemOrder > next)
                    {
                        next = taskItem.ItemOrder;
                    }
                }

            }
            // The ceiling keeps appended orders whole even after midpoint inserts.
            return System.Convert.ToInt32(Math.Ceiling(next)) + 1;
        }
        #endregion
        /// <summary>
        /// Returns the Total Discount Amount for the Order.
        /// </summary>
        public decimal DiscountAmount
        {
            get
            {
                // Sum of DiscountAmount over non-deleted items.
                decimal discount = 0;
                foreach(TPurchaseOrderItem item in Items)
                {
                    discount += item.DiscountAmount;
                }
                return discount;
            }
        }

        [Attributes.ObjectTree("Stock Items Recieved", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        [Attributes.PCNCalculatedProperty(typeof(Boolean), GarroraReportOptions.eDisplayFormat.Boolean, "Stock Items Recieved", "StockItemsRecieved")]
        public decimal StockItemsRecieved
        {
            get
            {
                // Total received quantity across non-deleted items.
                List<TPurchaseOrderItem> items = Items;
                if (items == null) return 0;
                else return items.Sum(i => i.QuantityReceived);
            }
        }
        #region Items

        [Attributes.PCNProperty(typeof(List<int>), "Products", "ProductIDs", DropDownSpec = "PRODUCT_SELECT_BUTTON", IsTriggerProperty = false)]
        public List<int> ProductIDs
        {
            // Product ids of the items that have one, in list order, with duplicates kept.
            get { return Items.Select(i => i.ProductID).Where(id => id > 0).Cast<int>().ToList(); }
        }

        /// <summary>
        /// Represents the DB field RequisitionItems
        /// </summary>
        [Attributes.ObjectTree("Items", "", ObjectTreeAttribute.ePurpose.Office365Event | ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
        public List<Data.TPurchaseOrderItem> Items
        {
            get
            {
                // A fresh filtered list on each call. Adding to or removing from it does not touch
                // the cache, but edits to the items themselves do.
                return Items_IncludingDeleted.FindAll(delegate(TPurchaseOrderItem o)
                {
                    return !o.InMemoryDeleted;
                }
                  );
            }
        }

        public List<TPurchaseOrderItem> Items_OrderedByItemOrder
        {
            get
            {
                // Copy of Items sorted by ItemOrder.
                List<TPurchaseOrderItem> sortedItems = new List<TPurchaseOrderItem>(Items);
                sortedItems.Sort(delegate(TPurchaseOrderItem a, TPurchaseOrderItem b)
                {
                    return a.ItemOrder.CompareTo(b.ItemOrder);
                });
                return sortedItems;
            }
        }

        /// <summary>
        /// Represents the DB field Items_IncludingDeleted
        /// </summary>
        public List<TPurchaseOrderItem> Items_IncludingDeleted
        {
            get
            {
                // Loaded once per cache cycle and shared by Items, the totals and the accounting
                // builders.
                Utils.DebugGetter(Items_IncludingDeleted_CACHED, _ID, "TPurchaseOrder.Items_IncludingDeleted");
                if (Items_IncludingDeleted_CACHED)
                    return _Items_IncludingDeleted;

                _Items_IncludingDeleted = TPurchaseOrderItem.GetList(this);
                Items_IncludingDeleted_CACHED = true;
                return _Items_IncludingDeleted;
            }
            set
            {
                // Runs the change checks before replacing the list; the cache flag is left as it
                // is.
                propertyChangeChecks();
                _Items_IncludingDeleted = value;
            }
        }
        #endregion

        #endregion

        #endregion

        #region Constructor
        public TPurchaseOrder()
            : this(-1, eReadOptions.none)
        {
            // New orders default their creating contact to the current user's contact.
            _CreatedByContactID = Utils.GetContactIDFromUser(GetUserInfo().User);
        }
        public TPurchaseOrder(int ItemID, eReadOptions opt)
            : base(ItemID, opt)
        {
            // Only positive ids are read from the database; the -1 from the default constructor
            // leaves a blank object.
            _databaseTableName = DatabaseTableName;
            if (ItemID > 0)
            {
                ReadDatabase();
            }
        }
        #endregion

        #region Public Methods
        public int GetNextPONumber()
        {
            int result;
            try
            {
                // Highest number among live orders; a null result or any query failure counts as
                // 0.
                int? tempresult = Garrora.Data.Sql.ExecuteGetFirstValue(Garrora.Data.Sql.Format("select max(PONumber) from PurchaseOrder where 1=1 {!deleted} {!archived} "));
                if (tempresult.HasValue)
                {
                    result = tempresult.Value;
                }
                else
                {
                    result = 0;
                }
            }
            catch
            {
                result = 0;
            }

            // StartingNumber wins while it exceeds the next number. With a maximum of 150 and a
            // starting number of 1000 the result is 1000; with a maximum of 1200 it is 1201.
            if (Settings.PurchaseOrders.Numbering.StartingNumber > (result + 1))
                return Settings.PurchaseOrders.Numbering.StartingNumber;
            else
                return ++result;
        }

        /// <summary>
        /// Method used for searching tools which require Classification values.
        /// </summary>
        /// <param name="SQL"></param>
        /// <returns></returns>
        public static List<TSuperBase> GetSearchListSQL(string SQL)
        {
            List<TSuperBase> items = new List<TSuperBase>();

            // Wraps the orders as TSuperBase for search tools.
            List<TPurchaseOrder> ourList = GetListSQL(SQL);

            foreach (TPurchaseOrder T in ourList)
            {
                items.Add(T);
            }

            return items;
        }

        #region GetList
        public static List<TPurchaseOrder> GetList()
        {
            // Active orders only.
            return GetList(null, null, eReadOptions.Active);
        }

        public static List<TPurchaseOrder> GetList(eReadOptions readOptions)
        {
            return GetList(null, null, readOptions);
        }

        public static List<TPurchaseOrder> GetArchivedAndDeleted()
        {
            // Orders that are archived or deleted.
            return GetListSQL(Sql.Format("select {0}.* FROM {0} WHERE [archived]={true} OR [deleted]={true}", DatabaseTableName));
        }

        #region Used by dashboard and Day Book 
        
        public static List<TPurchaseOrder> GetListWithOutstandingDeliveries()
        {
            // Joins order items that still have quantity to receive, treating a null received
            // quantity as nothing received when the quantity is positive. An order matches once
            // per such item, and GetListSQL keeps one copy per id.
            var query = Sql.Format(@"SELECT {0}.* from {0} INNER JOIN {1} ON {1}.[PurchaseOrderID]={0}.[ID] WHERE (({1}.[QuantityReceived] < {1}.[Quantity]) OR ([PurchaseOrderItem].[QuantityReceived] IS NULL AND [PurchaseOrderItem].[Quantity] > 0)) ", true, DatabaseTableName, DatabaseTableName, TConst.ObjectMetadata[typeof(TPurchaseOrderItem)].DatabaseTable);
            var deletedFilter = Sql.Format("{!dad}", true, DatabaseTableName);
            var deletedFilter2 = Sql.Format("{!dad}", true, TPurchaseOrderItem.DatabaseTableName);
            return GetListSQL(query + " " + deletedFilter + " " + deletedFilter2);
        }
        #endregion


        public static List<TPurchaseOrder> GetList(System.DateTime startDate, System.DateTime endDate)
        {
            // Both ends are inclusive and formatted for the current database.
            string startsql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endsql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);
            return GetListSQL
              (Sql.Format
                (@"select * FROM {0} WHERE [OrderDate]>=" + startsql + @" AND [OrderDate]<=" + endsql + "{!dad} ",
                  DatabaseTableName		// {0}
                )
              );
        }

        public static List<TPurchaseOrder> GetList(bool onlyUnposted)
        {
            string sql;
            // A null PostedAccounts counts as unposted.
            if (onlyUnposted)
            {
                sql = Sql.Format(
                  "select * from {0} where ([PostedAccounts] IS NULL OR [PostedAccounts]={false}) {!dad} ",

                    DatabaseTableName		// {0}
                );

            }
            else
            {
                sql = Sql.Format("select * from {0} where 1=1 {!dad} ", DatabaseTableName);
            }

            return GetListSQL(sql);
        }

        public static List<TPurchaseOrder> GetList(System.DateTime startDate, System.DateTime endDate, bool onlyUnposted)
        {
            string startsql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(startDate);
            string endsql = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(endDate);

            string sql;
            if (onlyUnposted)
            {
                sql = Garrora.Data.Sql.Format
                (
                  "select * from {0} where " +
                  "([PostedAccounts] IS NULL OR [PostedAccounts]={false}) " +
                  "AND [OrderDate]>=" + startsql + " AND [OrderDate]<=" + endsql + " {!dad}", 
                    DatabaseTableName 		// {0}
                );
            }
            else
            {
                sql = Garrora.Data.Sql.Format("select * from {0} where [OrderDate]>=" + startsql + " AND [OrderDate]<=" + endsql + " {!dad}", DatabaseTableName);
            }
            return GetListSQL(sql);
        }

        public static List<TPurchaseOrder> GetList(int? companyID, int? addressID)
        {
            return GetList(companyID, addressID, eReadOptions.Active);
        }
        public static List<TPurchaseOrder> GetList(int? companyID, int? addressGrouping, eReadOptions readOptions)
        {
            string SQL = "";
            // The company and address filters are optional and combine with AND. Only the Active
            // read option adds the {!dad} filter, so other options return everything that matches.
            if (companyID != null || addressGrouping != null)
            {
                SQL = "select PurchaseOrder.* from PurchaseOrder ";
                SQL += "where 1=1 ";
                if (companyID != null)
                {
                    SQL += "and CompanyID = " + companyID.ToString() + " ";
                }

                if (addressGrouping != null)
                {
                    SQL += "and AddressGrouping = " + addressGrouping.ToString() + " ";
                }

                if (readOptions == eReadOptions.Active)
                {
                    SQL += " {!dad} ";
                }

                SQL = Sql.Format(SQL, true, "[PurchaseOrder]");
            }
            else
            {
                SQL = "select * FROM PurchaseOrder WHERE 1=1 ";
                if (readOptions == eReadOptions.Active)
                {
                    SQL += "{!dad} ";
                }

                SQL = Sql.Format(SQL, true, "[PurchaseOrder]");

            }

            return GetListSQL(SQL);

        }


        /// <summary>
        /// Return a list of all Purchase Orders linked via the address browse window
        /// </summary>
        /// <param name="addressID"></param>
        /// <returns>List of purchase orders objects</returns>
        public static List<TPurchaseOrder> GetListByLocation(int addressID)
        {
            // Finds orders through AddressLink rows tagged with the PurchaseOrder table, excluding
            // deleted, archived and draft orders.
            return GetListSQL(Garrora.Data.Sql.Format(
              "select PurchaseOrder.* from AddressLink, PurchaseOrder " +
              "where AddressLink.ForeignTable = '[PurchaseOrder]' " +
              "and AddressLink.AddressID = " + addressID.ToString() + " " +
              "and PurchaseOrder.ID = AddressLink.ForeignID " +
              " {!deleted} {!archived} {!draft} "
            , true, "[PurchaseOrder]"));
        }

        /// <summary>
        /// Return a list of the Purchase Orders linked to a specific product.
        /// </summary>
        /// <param name="productID"></param>
        /// <returns>List of purchase order</returns>
        public static List<TPurchaseOrder> GetListByProduct(int productID)
        {
            string SQL = "";

            // An order appears once even if several of its items use the product, because
            // GetListSQL drops repeated ids.
            SQL = "select PurchaseOrder.* FROM PurchaseOrder INNER JOIN PurchaseOrderItem ON PurchaseOrder.ID = PurchaseOrderItem.PurchaseOrderID";
            SQL += " WHERE PurchaseOrderItem.ProductID = {0} ";

            string deletedFilter = Sql.Format("{!dad}", true, DatabaseTableName);
            string deletedFilter2 = Sql.Format("{!dad}", true, TPurchaseOrderItem.DatabaseTableName);

            SQL = Sql.Format(SQL, true, DatabaseTableName, productID) + " " + deletedFilter + " " + deletedFilter2;

            return GetListSQL(SQL);
        }

        public static int GetIDForCSVImport(string value, string linkBy)
        {
            // Empty input gives 0. linkBy "PO OurRef" matches OurRef, with single quotes doubled
            // for the quoted literal. "PO Number" parses an integer and returns 0 when it does not
            // parse. Any other linkBy gives 0.
            if (string.IsNullOrEmpty(value)) { return 0; }
            value = value.Replace("'", "''");
            string SQL = "";

            if (linkBy.Equals("PO OurRef"))
            {
                SQL = Sql.Format("select ID from PurchaseOrder where [OurRef] = '{0}' {!dad}", value);
            }
            else if (linkBy.Equals("PO Number"))
            {
                try
                {
                    Int32 poNumber = Int32.Parse(value);
                    SQL = Sql.Format("select ID from PurchaseOrder where [PONumber] = {0} {!dad}", poNumber);
                }
                catch (FormatException)
                {
                    return 0;
                }
            }
            else
            {
                return 0;
            }

            if (SQL != "")
            {
                int? result = Garrora.Data.Sql.ExecuteGetFirstValue(SQL);
                if (result == null) return 0; else return result.Value;
            }
            else return 0;
        }

        #endregion

        #region GetListSQL
        private static List<TPurchaseOrder> GetListSQL(string SQL)
        {
            // Reads rows into orders, skipping any ID already seen, which removes repeats produced
            // by joins; a maxRows of -1 means no limit. GetListEnd runs in finally, so the reader
            // is released even on error.
            List<int> foundIDs = new List<int>();
            TPurchaseOrder tempOrder = new TPurchaseOrder();
            List<TPurchaseOrder> foundOrders = new List<TPurchaseOrder>();

            TSuperBase.DbContainer container = null;
            int maxRows = -1;

            try
            {
                container = TSuperBase.GetListStart(SQL);
                int foundCounter = 0;

                while (container.dataReader.Read())
                {
                    if (!foundIDs.Contains((int)container.dataReader["ID"]))
                    {
                        foundCounter++;
                        tempOrder = new TPurchaseOrder();
                        tempOrder.LoadData(container.dataReader);
                        foundOrders.Add(tempOrder);
                        if (foundCounter >= maxRows && maxRows >= 0)
                        {
                            break;
                        }
                        else
                        {
                            foundIDs.Add((int)container.dataReader["ID"]);
                        }
                    }
                }
            }
            finally
            {
                TSuperBase.GetListEnd(container);
            }

            return foundOrders;
        }
        #endregion

        #region Cancel
        public override void Cancel()
        {
            // Cancels changed live items and deletes items still in draft. For an existing record
            // it then drops the cached items so they reload from the database.
            if (_Items_IncludingDeleted != null)
            {
                foreach (TPurchaseOrderItem item in _Items_IncludingDeleted)
                {
                    if (item.SomethingChanged && !item.InMemoryDeleted)
                    {
                        item.Cancel();
                    }

                    if (item.IsDraft)
                    {
                        item.Delete(true, "Garrora.Data.TPurchaseOrder.Cancel");
                    }
                }
            }

            if (_newRecord == false)
            {
                Items_IncludingDeleted_CACHED = false;
            }

            base.Cancel();
        }
        #endregion

        #region Delete
        /// <summary>
        /// Delete current object
        /// </summary>
        public override void Delete()
        {
            // Deletion needs its own privilege, and DeleteMethod makes the deletion an archive.
            if (!HasPrivs(TConst.ePriv.CanDeletePurchaseOrder))
            {
                throw new NoRights("Cannot edit this Purchase Order, you do not have the correct privileges");
            }
            base.Delete();
        }

        protected override eDeleteMethod DeleteMethod()
        {
            return eDeleteMethod.Archive;
        }
        #endregion
        #region ToString
        public override string ToString()
        {
            // Example: "PO 42", without the prefix.
            return "PO " + PONumber.ToString();
        }
        #endregion
        #endregion
        #region Update Specific
        /// <summary>
        /// Saves the order in stages: the delivery address first, then the header row, retrying on
        /// number clashes for drafts, then the delivery address again. After that come the items
        /// with their last-cost updates, refreshes of linked jobs and projects, documents, action
        /// lists and classifications.
        /// </summary>
        protected override void UpdateSpecific(bool isDraft, int previousID)
        {
            int versionNumber = VersionNumber;
            var ar = new ArrayList();
            int res = 0;
            // save delivery address.
            if (_DeliveryAddress != null && UseUserDeliveryAddress)
            {
                // Gated by the derived UseUserDeliveryAddress. A changed user address is added if
                // it is new and then saved, and a deleted one that has an id is removed.
                if (_DeliveryAddress.SomethingChanged || _DeliveryAddress.InMemoryDeleted)
                {
                    if (_DeliveryAddress.SomethingChanged && !_DeliveryAddress.InMemoryDeleted)
                    {
                        if (_DeliveryAddress.ID <= 0)
                        {
                            _DeliveryAddress.Add_WithoutSiteRef(false);
                        }
                        _DeliveryAddress.Update();
                    }

                    if (_DeliveryAddress.ID > 0 && _DeliveryAddress.InMemoryDeleted)
                    {
                        _DeliveryAddress.Delete();
                    }
                }

            }

            // The header row is written only when something changed or the save is a draft.
            if (SomethingChanged || isDraft == true)
            {
                if (PONumber == 0)
                    PONumber = GetNextPONumber();

                // Repeats until DoUpdate returns a non-zero id. A key violation on a draft takes
                // the next free number and retries; for a non-draft the exception is rethrown.
                do
                {
                    ar.Clear();
                    //Always save Company ID
                    ar.Add(new columnInfo("CompanyID", this._CompanyID));

                    // The address keys are left out of the row when the matching v3 override text
                    // is set.
                    if (String.IsNullOrEmpty(v3InvoiceAddress))
                    {
                        ar.Add(new columnInfo("AddressGrouping", this._AddressGrouping));
                    }
                    if (String.IsNullOrEmpty(v3DeliveryAddress))
                    {
                        // Reading DeliveryAddress here may load it; with no address the column is
                        // written as 0.
                        if (this.DeliveryAddress == null)
                        {
                            ar.Add(new columnInfo("DeliveryAddressID", 0));
                        }
                        else
                        {
                            ar.Add(new columnInfo("DeliveryAddressID", this.DeliveryAddress.ID));
                        }
                    }

                    //Not sure if needed as it doesnt change.. but can still be updated...
                    ar.Add(new columnInfo("PONumber", PONumber));
                    ar.Add(new columnInfo("Title", this.Title));
                    ar.Add(new columnInfo("Prefix", this.Prefix));
                    ar.Add(new columnInfo("OrderDate", this.OrderDate));
                    ar.Add(new columnInfo("OurRef", this.OurRef));
                    ar.Add(new columnInfo("SupplierRef", this.SupplierRef));
                    ar.Add(new columnInfo("ExchangeRate", this.ExchangeRate));
                    ar.Add(new columnInfo("ExchangeRateDate", this.ExchangeRateDate));
                    ar.Add(new columnInfo("CurrencyID", this.Currency.ID));
                    // TotalNettCalculated refreshes _TotalCalculated, which is copied into
                    // _TotalStored once the columns are listed.
                    ar.Add(new columnInfo("TotalNett", TotalNettCalculated));
                    ar.Add(new columnInfo("TotalTax", TotalTaxCalculated));
                    ar.Add(new columnInfo("Carriage", this.Carriage));
                    ar.Add(new columnInfo("CarriageTaxCodeID", this.CarriageTaxCodeID));
                    ar.Add(new columnInfo("CarriageTaxRate", this.CarriageTaxRate));
                    ar.Add(new columnInfo("CarriageTaxAmount", CarriageTaxAmount));
                    ar.Add(new columnInfo("CarriageTaxAmountNotRounded", CarriageTaxAmountNotRounded));
                    ar.Add(new columnInfo("RoundItemTax", RoundItemTax));
                    ar.Add(new columnInfo("CategoryClassificationID", CategoryClassificationID));
                    ar.Add(new columnInfo("CarriageNominalCode2", CarriageNominalCode));
                    ar.Add(new columnInfo("PostedAccounts", PostedAccounts));
                    ar.Add(new columnInfo("PostedAccountsDate", PostedAccountsDate));
                    ar.Add(new columnInfo("AccountsDescription", AccountsDescription));
                    ar.Add(new columnInfo("OrderPlaced", OrderPlaced));
                    ar.Add(new columnInfo("RequiredBy", RequiredBy));
                    
                    
                    ar.Add(new columnInfo("CreatedByContactID", CreatedByContactID));

                    ar.Add(new columnInfo("v3InvoiceAddress", this.v3InvoiceAddress));
                    ar.Add(new columnInfo("v3DeliveryAddress", this.v3DeliveryAddress));
                    ar.Add(new columnInfo("Sage200CarriageCostCentre", this._Sage200CarriageCostCentre));
                    ar.Add(new columnInfo("Sage200CarriageDept", this._Sage200CarriageDept));

                    _TotalStored = _TotalCalculated;

                    DateTime requiredByDate;
                    // RequiredByDate is added only when the RequiredBy text parses as a date under
                    // the current culture.
                    if (DateTime.TryParse(_RequiredBy, out requiredByDate))
                    {
                        ar.Add(new columnInfo("RequiredByDate", requiredByDate));
                    }
                    try
                    {
                        res = DoUpdate(ar, ref versionNumber, isDraft);                        
                        VersionNumber = versionNumber;
                        ID = res;
                    }
                    catch (GarroraKeyViolation cex)
                    {
                        if (isDraft == false)
                        {
                            throw cex;
                        }
                        //sane error checking for unique PONumber's
                        string PONumberStr = PONumber.ToString();
                        PONumber = GetNextPONumber();
                        TDebug.Write("Non-unique PONumber Exception");
                        TDebug.Write("   PONumber was: [" + PONumberStr + "], trying [" + PONumber.ToString() + "].");
                    }
                } while (res == 0);		// non-zero indicates success

            }
            // save delivery address.
            if (_DeliveryAddress != null && _UseUserDeliveryAddress)
            {
                // Second pass over the delivery address, this time gated by the
                // _UseUserDeliveryAddress field set through the setter.
                if (_DeliveryAddress.SomethingChanged || _DeliveryAddress.InMemoryDeleted)
                {
                    if (_DeliveryAddress.SomethingChanged && !_DeliveryAddress.InMemoryDeleted)
                    {
                        if (_DeliveryAddress.ID <= 0)
                        {
                            _DeliveryAddress.Add_WithoutSiteRef(false);
                        }
                        _DeliveryAddress.Update();
                    }

                    if (_DeliveryAddress.ID > 0 && _DeliveryAddress.InMemoryDeleted)
                    {
                        _DeliveryAddress.Delete();
                    }
                }

            }

            NormaliseItemOrder();

            // When the order date, rate or currency changed, items whose product auto-updates its
            // last cost are marked changed so the loop below writes their last cost.
            if (LastCostPropertiesEdited)
            {
                List<TPurchaseOrderItem> itemsForUpdating = Items;
                foreach (TPurchaseOrderItem tempItem in itemsForUpdating)
                {
                    if (tempItem.Product != null)
                    {
                        if (tempItem.Product.AutoUpdateLastCost == true)
                        {
                            tempItem.SetSomethingChanged();
                        }
                    }
                }
            }


            if (_Items_IncludingDeleted != null)
            {
                // New changed items are added, and every changed live item is stamped with this
                // order's id, which the header save may just have assigned. In-memory deleted
                // items that have ids are deleted.
                foreach (TPurchaseOrderItem item in _Items_IncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }

                        item.PurchaseOrderID = ID;

                        //Update the LastCost, Currency etc values in real-time so that if were updating a PO any items invoiced can be found.
                        if (item.IsDraft == true || LastCostPropertiesEdited == true || item.LastCostPropertiesEdited == true)
                        {
                            // Last cost goes straight into the product row only for products set
                            // to auto-update it. This happens for draft items, or when cost fields
                            // changed on the order or the item.
                            if (item.Product != null)
                            {
                                if (item.Product.AutoUpdateLastCost)
                                {
                                    string newDate = "";
                                    if (OrderDate.HasValue)
                                    {
                                        newDate = TContext.Current.DbConfig.CurrDb.FormatDate(OrderDate.Value);
                                    }

                                    // The cost is the unit price less its percentage discount: a
                                    // price of 20 at 15% gives 20 - 3 = 17, rounded by
                                    // Rounding.Round.
                                    decimal cost = Garrora.Utilities.Rounding.Round(item.PriceEach - ((item.Discount / 100) * item.PriceEach));
                                    // The display format sits inside a quoted SQL literal, so its
                                    // single quotes are doubled.
                                    string currencyFormat = (Currency.DisplayFormat ?? "").Replace("'", "''");

                                    string sql;
                                    // LastCostPODate is set only when the order has a date.
                                    if (OrderDate.HasValue)
                                    {
                                        sql = Garrora.Data.Sql.Format("update product set [LastCost]=" + cost.ToString() + ", [LastCostCurrencyID] = " + CurrencyID +
                                          ", [LastCostCurrencyFormat]='" + currencyFormat + "', [LastCostExchangeRate]=" + ExchangeRate
                                          + ", [LastCostPOID]=" + ID + ", [LastCostPODate]=" + newDate +
                                          ", [LastCostUnitOfPurchase]=" + item.UnitOfPurchase + " where ID = {0} {!dad}", item.Product.ID);
                                    }
                                    else
                                    {
                                        sql = Garrora.Data.Sql.Format("update product set [LastCost]=" + cost.ToString() + ", [LastCostCurrencyID] = " + CurrencyID +
                                          ", [LastCostCurrencyFormat]='" + currencyFormat + "', [LastCostExchangeRate]=" + ExchangeRate
                                          + ", [LastCostPOID]=" + ID + ", [LastCostUnitOfPurchase]=" + item.UnitOfPurchase + " where ID = {0} {!dad}", item.Product.ID);
                                    }
                                    Garrora.Data.Sql.Execute(sql);
                                }
                            }

                        }

                        item.Update();
                    }

                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            //Mark values have been updated
            LastCostPropertiesEdited = false;

            #region Refresh any linked job costings
            // The cache is reset so the loop sees current links. Each job that locks is re-saved,
            // and a job locked elsewhere is flagged Cost_Invalidated instead.
            Jobs_CACHED = false;
            foreach (TJob job in Jobs)
            {
                try
                {
                    if (job.Lock() == true)
                    {
                        job.SomethingChanged = true;
                        job.Update();
                    }
                }
                catch (GarroraLockException)
                {
                    //State the job needs updating manually
                    string sql = "update Job set [Cost_Invalidated] = {true} where ID=";
                    Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format(sql + job.ID.ToString()));
                }
            }
            #endregion

            #region Refresh any linked projects
            // Projects get the same treatment and are flagged EstimatedTotalCost_INVALIDATED when
            // they cannot be locked.
            List<TBase> objs = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this);
            List<TProject> Projects = new List<TProject>();
            foreach (TBase obj in objs)
            {
                Projects.Add((TProject)obj);
            }

            foreach (TProject Project in Projects)
            {
                try
                {
                    if (Project.Lock() == true)
                    {
                        Project.SomethingChanged = true;
                        Project.Update();
                    }
                }
                catch (GarroraLockException)
                {
                    //State the project needs updating manually
                    string sql = "update Project set [EstimatedTotalCost_INVALIDATED] = {true} where ID=";
                    Garrora.Data.Sql.Execute(Garrora.Data.Sql.Format(sql + Project.ID.ToString()));
                }
            }
            #endregion

            // Only document lists that were loaded get saved. New changed documents are added,
            // tied to this order and updated; in-memory deleted ones that have ids are removed.
            if (_DocumentsIncludingDeleted != null)
            {
                foreach (TDocument item in _DocumentsIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }

                        item.ForeignObject = this;

                        item.Update();
                    }

                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }
            if (_DocumentsNoDataIncludingDeleted != null)
            {
                foreach (TDocument item in _DocumentsNoDataIncludingDeleted)
                {
                    if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                    {
                        if (item.ID <= 0)
                        {
                            item.Add(false);
                        }

                        item.ForeignObject = this;

                        item.Update();
                    }

                    if (item.ID > 0 && item.InMemoryDeleted)
                    {
                        item.Delete();
                    }
                }
            }

            #region Update ActionLists
            // Reading ActionLists loads them if needed. Live lists are re-pointed at this table
            // and id, which a new order has only just received, before they are saved or deleted.
            foreach (TActionList item in ActionLists)
            {
                #region Update ActionList linkage to ensure changes made to the PO are reflected in the actionlists under it.
                //Forieng table
                if (item.InMemoryDeleted == false && item.ForeignTable != TPurchaseOrder.DatabaseTableName)
                {
                    item.ForeignTable = TPurchaseOrder.DatabaseTableName;
                }
                //Forieng ID
                if (item.InMemoryDeleted == false && item.ForeignID != this.ID)
                {
                    item.ForeignID = this.ID;
                }                
                #endregion
                
                #region Handle the updating/deletion
                if (item.SomethingChangedDeep && !item.InMemoryDeleted)
                {
                    if (item.ID <= 0)
                    {
                        item.Add(false);
                    }

                    item.Update();
                }

                if (item.ID > 0 && item.InMemoryDeleted)
                {
                    item.Delete();
                }
                #endregion
            }
            #endregion

            // Classifications are saved only if the container was built while this object was in
            // use.
            if (_ClassificationContainer != null)
            {
                TClassificationLink.SaveMethod(ClassificationContainer.Classifications);
                TClassificationLink.SaveMethod(ClassificationContainer.ClassificationsIncludingDefaults);
            }
        }

        private void NormaliseItemOrder()
        {
        }

        private decimal GetNextItemOrderAboveItem(TJobItem item, TJobItem ignoreItem, List<TJobItem> items)
        {
            decimal next = 0;

            return next + (item.ItemOrder - next) / 2;
        }

        private int GetNextItemOrder(TJobItem ignoreItem)
        {
            decimal next = 0;

            return System.Convert.ToInt32(Math.Ceiling(next)) + 1;
        }
        #endregion


        #region Database methods
        /// <summary>
        /// Loads Database Data for this object only - doesn't load any objects owned by this object, or overloaded
        /// </summary>
        /// <param name="dr"></param>
        protected override void LoadDataSpecific(DbDataReader dr)
        {
            // Copies each column through AssignValue. A column absent from the reader raises
            // IndexOutOfRangeException, which is reported through MissingColumnError.
            try
            {
                _CompanyID = AssignValue(_CompanyID, dr["CompanyID"]);
                _AddressGrouping = AssignValue(_AddressGrouping, dr["AddressGrouping"]);
                _DeliveryAddressID = AssignValue(_DeliveryAddressID, dr["DeliveryAddressID"]);
                _PONumber = AssignValue(_PONumber, dr["PONumber"]);
                _Title = AssignValue(_Title, dr["Title"]);
                _Prefix = AssignValue(_Prefix, dr["Prefix"]);
                _OrderDate = AssignValue(_OrderDate, dr["OrderDate"]);
                _OurRef = AssignValue(_OurRef, dr["OurRef"]);
                _SupplierRef = AssignValue(_SupplierRef, dr["SupplierRef"]);
                _CurrencyID = AssignValue(_CurrencyID, dr["CurrencyID"]);
                _ExchangeRate = AssignValue(_ExchangeRate, dr["ExchangeRate"]);
                _ExchangeRateDate = AssignValue(_ExchangeRateDate, dr["ExchangeRateDate"]);
                _TotalStored = AssignValue(_TotalStored, dr["TotalNett"]);
                _TotalTaxStored = AssignValue(_TotalStored, dr["TotalTax"]);
                _Carriage = AssignValue(_Carriage, dr["Carriage"]);
                _CarriageTaxCodeID = AssignValue(_CarriageTaxCodeID, dr["CarriageTaxCodeID"]);
                _CarriageTaxRate = AssignValue(_CarriageTaxRate, dr["CarriageTaxRate"]);
                _CarriageTax = AssignValue(_CarriageTax, dr["CarriageTaxAmount"]);
                _CarriageTaxNotRounded = AssignValue(_CarriageTaxNotRounded, dr["CarriageTaxAmountNotRounded"]);
                _RoundItemTax = AssignValue(_RoundItemTax, dr["RoundItemTax"]);
                _CategoryClassificationID = AssignValue(_CategoryClassificationID, dr["CategoryClassificationID"]);
                _CarriageNominalCode = AssignValue(_CarriageNominalCode, dr["CarriageNominalCode2"]);
                _PostedAccounts = AssignValue(_PostedAccounts, dr["PostedAccounts"]);
                _PostedAccountsDate = AssignValue(_PostedAccountsDate, dr["PostedAccountsDate"]);
                _AccountsDescription = AssignValue(_AccountsDescription, dr["AccountsDescription"]);
                _OrderPlaced = AssignValue(_OrderPlaced, dr["OrderPlaced"]);
                _RequiredBy = AssignValue(_RequiredBy, dr["RequiredBy"]);
                _CreatedByContactID = AssignValue(_CreatedByContactID, dr["CreatedByContactID"]);
                _v3InvoiceAddress = AssignValue(_v3InvoiceAddress, dr["v3InvoiceAddress"]);
                _v3DeliveryAddress = AssignValue(_v3DeliveryAddress, dr["v3DeliveryAddress"]);
                _Sage200CarriageCostCentre = AssignValue(_Sage200CarriageCostCentre, dr["Sage200CarriageCostCentre"]);
                _Sage200CarriageDept = AssignValue(_Sage200CarriageDept, dr["Sage200CarriageDept"]);
                _requiredByDate = AssignValue(_requiredByDate, dr["RequiredByDate"]);

                // Loaded values are not edits, so the last-cost flag is cleared.
                LastCostPropertiesEdited = false;
            }
            catch (IndexOutOfRangeException E)
            {
                MissingColumnError(DatabaseTableName, E.Message);
            }
        }
        #endregion

        #region IObjectLinkDescription members
        public TBase ObjectLinkItem
        {
            get { return this; }
        }
        public string LinkTitle
        {
            // Example: "PO PO42" when the prefix is "PO" and the number is 42.
            get { return "PO " + FullPONumber; }
        }
        public DateTime? StartDate
        {
            get { return OrderDate; }
        }
        /// <summary>
        /// "PO " plus OurRef; CloudStorageFolderPath also uses it.
        /// </summary>
        public string Reference
        {
            get { return "PO " + OurRef; }
        }
        public DateTime LinkDate
        {
            get { return DateAdded; }
        }
        public string ObjectType
        { get { return _objectFriendlyName; } }
        public string ObjectTotal
        {
            // The nett total including carriage, recalculated on each read.
            get { return TotalNettCalculated.ToString(); }
        }
        #endregion

        #region IIsGenericSearchable

        public string SearchTitle
        {
            get
            { return this.AccountsDescription; }
        }


        public DateTime? SearchDateCreated
        {
            get
            { return this.OrderDate; }
        }

        public string SearchRef
        {
            // The prefix and number separated by a space, such as "PO 42"; a null prefix leaves a
            // leading space.
            get
            { return String.Format("{0} {1}", Prefix, PONumber); }
        }
        #endregion

        #region IHasSignatures

        #region GetSignatures
        public List<TSignatureInstance> GetSignatures()
        {
            // Queried on every call; Signatures is not cached.
            return TSignatureInstance.GetList(_databaseTableName, _ID);
        }
        #endregion

        public List<TSignatureInstance> Signatures
        {
            get { return GetSignatures(); }
        }

        #region AddSignature
        public void AddSignature(TSignature SignatureToAdd)
        {
            // Saves a signature instance for this order. It then notifies the signature's owning
            // contact, provided that contact is not the current user and has notification turned
            // on.
            TSignatureInstance instance = new TSignatureInstance();
            instance.Add();
            instance.SignatureID = SignatureToAdd.ID;
            instance.OwnerID = SignatureToAdd.ForeignID;
            instance.ForeignID = ID;
            instance.ForeignTable = DatabaseTableName;
            instance.InstanceDate = DateTime.Now;

            instance.Update();

            try
            {
                TContact signatureContact = new TContact(SignatureToAdd.ForeignID, TBase.eReadOptions.Active);
                if (signatureContact.ID > 0 && TContext.Current.UserInfo.User.ContactID != signatureContact.ID)
                {
                    if (signatureContact.NotifyOnSignautreUse)
                    {
                        eMessageTransport tmp = eMessageTransport.Unknown;
                        Enum.TryParse<eMessageTransport>(signatureContact.NotifyOnSignatureUseTrasportation, out tmp);

                        // The transport text selects the channel. Email goes via MSGraph or SMTP
                        // depending on settings, SMS goes to the mobile number, and an internal
                        // message is sent only when the contact has a user. Any other value sends
                        // nothing.
                        switch (tmp)
                        {
                            case eMessageTransport.Unknown:
                                break;

                            case eMessageTransport.SMTP: //"Email":
                                if (Settings.MSGraph.SendAutomatedEmailsViaMSGraph)
                                {
                                    new TMessageQueue(eMessageTransport.MSGraph, signatureContact.EmailAddress, string.Empty, "Your signature has just been applied to PO " + FullPONumber + " by " + TContext.Current.UserInfo.User.DisplayName);
                                }
                                else
                                {
                                    new TMessageQueue(tmp, signatureContact.EmailAddress, Settings.SMTP.FromAddress, "Your signature has just been applied to PO " + FullPONumber + " by " + TContext.Current.UserInfo.User.DisplayName);
                                }
                                break;

                            case eMessageTransport.SMS: //"Text":
                                new TMessageQueue(eMessageTransport.SMS, signatureContact.Mobile, Settings.TextMessage.FromNumber, "Your signature has just been applied to PO " + FullPONumber + " by " + TContext.Current.UserInfo.User.DisplayName);
                                break;

                            case eMessageTransport.Internal: //"Internal":
                                if (signatureContact.User != null)
                                {
                                    new TMessageQueue(eInternalMessageType.Message, "", signatureContact.User.ID, "Your signature has just been applied to PO " + FullPONumber + " by " + TContext.Current.UserInfo.User.DisplayName);
                                }
                                break;
                        }                        
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
        }
        #endregion

        #region GetListForSignatures
        
        /// <summary>
        /// Orders on which the contact's signature was used, found through signature instances
        /// whose OwnerID is that contact.
        /// </summary>
        public static List<Interfaces.ISignatureUseItem> GetListForSignatures(int ContactID, DateTime? Start, DateTime? End)
        {
            List<Interfaces.ISignatureUseItem> result = new List<Interfaces.ISignatureUseItem>();

            bool useDate = false;

            string sStartDate = "";
            string sEndDate = "";

            string SQL = "select PurchaseOrder.* from ({0} ";
            SQL += "left join PurchaseOrder on PurchaseOrder.ID = {0}.ForeignID) ";

            // The OrderDate range applies only when both ends are given; otherwise there is no
            // date filter.
            if (Start != null & End != null)
            {
                sStartDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(Start.Value);
                sEndDate = TContext.Current.DbConfig.CurrDb.FormatDateAndTime(End.Value);

                SQL += " WHERE (";
                SQL += "(([OrderDate] >= " + sStartDate + ") AND ([OrderDate] <= " + sEndDate + ")) )";

                useDate = true;
            }
            if (useDate == false)
            {
                SQL += " where 1=1 ";
            }

            SQL += "and {0}.ForeignTable='{1}' and {0}.OwnerID={2} ";

            SQL += Sql.Format(" {!dad} ", true, DatabaseTableName);
            SQL += Sql.Format(" {!dad} ", true, TSignatureInstance.DatabaseTableName);

            // Placeholders: {0} is the signature instance table, {1} this table, and {2} the
            // contact id.
            List<TPurchaseOrder> ourList = TPurchaseOrder.GetListSQL(Sql.Format(SQL, TSignatureInstance.DatabaseTableName, DatabaseTableName, ContactID));

            foreach (TPurchaseOrder T in ourList)
            {
                result.Add(T);
            }

            return result;

        }
        #endregion
        #endregion

        #region ISignatureUseItem
        public int Number
        {
            get { return PONumber; }
            // Setting Number sets PONumber, with its change checks.
            set { PONumber = value; }
        }
        string Interfaces.ISignatureUseItem.DatabaseTableName { get { return DatabaseTableName; } }
        public string ItemType { get { return "Purchase Order"; } }
        #endregion
        #region IHasCalls

        #region Calls
        public List<TCall> Calls
        {
            get
            {
                if (Calls_CACHED == false)
                {
                    // Calls tied to this table and id, cached until ClearCallCachedFlag or
                    // CreateCall resets the flag.
                    _Calls = TCall.GetList(DatabaseTableName, ID);
                    Calls_CACHED = true;
                }

                return _Calls;
            }
        }
        public void ClearCallCachedFlag()
        {
            Calls_CACHED = false;
        }

        /// <summary>Creates a call of this kind stamped now, for this record and its company, and adds it.</summary>
        public TCall CreateCall(TCall.eCallType callType)
        {
            // The cache is cleared first, so the next Calls read includes the new call.
            Calls_CACHED = false;
            var call = new TCall(callType);
            call.CallDateAndTime = DateTime.Now;
            call.CompanyID = CompanyID;
            call.ForeignID = ID;
            call.ForeignTable = DatabaseTableName;
            call.Add();
            return call;
        }
        #endregion

        #region RemoteCustomerIsolationAllow
        public bool RemoteCustomerIsolationAllow(int companyID)
        {
            // Allowed only for the order's own company.
            return companyID == CompanyID;
        }
        #endregion

        #region RemoteSiteIsolationAllow
        public bool RemoteSiteIsolationAllow(IEnumerable<int> siteGroupings)
        {
            // False for a null list or when there is no address; otherwise the address grouping
            // must be in the list.
            return siteGroupings != null && Address != null && siteGroupings.Contains(Address.Grouping);
        }
        #endregion
        /// <summary>
        /// Without the prefix, such as "Purchase Order 42".
        /// </summary>
        public string FriendlyDescription { get { return "Purchase Order " + PONumber.ToString(); } }
        #endregion
    }
}
