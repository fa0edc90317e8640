/*
 * Builds a QuickBooks Online sales invoice from this invoice and checks that the customer, tax
 * codes and linked products it relies on are in place before posting. The file also picks a check
 * routine for each accounts provider and has helpers that copy address lines onto an accounts
 * invoice. AsQBOAccountingInvoice fills the header fields and runs each live item, plus carriage
 * when it is charged, through QBOItemAnalyser to resolve stock IDs. It then adds either one line
 * per item and a carriage line, or a single summary line built by
 * _AsQBOAccountingInvoice_SingleItem. For QuickBooks Online, CheckForAccountsQBO reads the
 * Analysis container that the build step leaves on the invoice, so the invoice must be built
 * before it is checked. Check results go back through a shared AccountingCheckInfo, and its OK
 * flag gates each later stage of the check.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Accounting;
using Garrora.Accounting.Providers.QuickBooksOnline;
using Garrora.Utilities;
using Garrora.Interfaces;

namespace Garrora.Data
{
    public partial class TInvoice : TBase, Accounting.Interfaces.IAccountingInvoiceObject, Accounting.Interfaces.IAccountingObject, Accounting.Interfaces.INumberedAccountingObject,
            Garrora.Interfaces.IHasItemsWithStockAllocation, IIsLinkable,
            Garrora.Interfaces.IHasItems, Garrora.Interfaces.IHasMaterialItems, Garrora.Interfaces.IHasCurrency, IHasNotes, Garrora.Interfaces.IHasCredits,
            Garrora.Interfaces.IHasCompany, Garrora.Interfaces.IHasJobSheets, Garrora.Interfaces.IPrintable, Garrora.Interfaces.IHasContact,
            Garrora.Interfaces.IHasUserDeliveryAddress, Garrora.Interfaces.IHasProjects, Garrora.Interfaces.IObjectLinkDescription, IHasClassifications,
            Garrora.Interfaces.IHasSalesOrders, Garrora.Interfaces.IHasQuotes, INetworkNotifyOnDelete, Garrora.Interfaces.IHasPurchaseOrders,
            Garrora.Interfaces.IIsGenericSearchable, Garrora.Interfaces.ISalesInvoiceOrCredit, Garrora.Interfaces.IHasGroupedItems,
            Garrora.Interfaces.IHasUserInvoiceAddress, Garrora.Interfaces.IHasContracts, Garrora.Interfaces.IHasCalls, Garrora.Interfaces.IRemoteCustomerIsolation,
            Garrora.Interfaces.IRemoteSiteIsolation, IHasDocuments, Garrora.Interfaces.IHasItemNumber, Garrora.Interfaces.ISupportsPropertyChangeNotificationsV2,
            Garrora.Interfaces.IHasTemplates, Garrora.Interfaces.ISupportsOldPCN
    {
        /// <summary>
        /// Returns a provider invoice that the code treats as both QBOSalesInvoice and
        /// QBOSalesTransaction, since it casts the result to each type throughout. The tax code
        /// list is read once at the start and passed on to the single-item builder.
        /// </summary>
        private Garrora.Accounting.Interfaces.IInvoice AsQBOAccountingInvoice(Garrora.Accounting.Interfaces.IAccountsProvider ap)
        {
            Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider provider = ap as Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider;
            System.Collections.Generic.List<TTaxCode> taxCodes = TTaxCode.GetList();
            Garrora.Accounting.Interfaces.IInvoice retVal = provider.CreateSalesServiceInvoice();
            retVal.InvoiceDate = this.InvoiceDate;
            ((QBOSalesInvoice)retVal).DueDate = this.DueByDate;
            // ExchangeRate is a decimal that is converted to double here, so the rate sent carries
            // double precision.
            retVal.ForeignRate = Convert.ToDouble(this.ExchangeRate);
            if (Company!=null)
            {
                // The display name is only a fallback. When ap is a QBOAccountsProvider, the name
                // is replaced by the one from GetCompanyName, and that same name is the key used
                // to look up the customer ID.
                retVal.Name = Company.DisplayName;
                if (provider!=null)
                {
                    string cname = Accounting.Providers.QuickBooksOnline.QBOAccountsProvider.GetCompanyName(Company);
                    retVal.Name = cname;

                    // With the cache enabled, the ID comes from the connection's accounts cache.
                    // Otherwise the provider is asked directly.
                    if (Settings.Accounts.QBO.EnableCache)
                    {
                        ((QBOSalesInvoice)retVal).CustomerId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactIdForContactName(provider, cname);
                    }
                    else
                    {
                        string qboid = provider.GetCustomerID(cname);
                        // A null or empty reply leaves CustomerId as the provider created it. A
                        // reply that is not numeric makes Convert.ToInt32 throw.
                        if (!System.String.IsNullOrEmpty(qboid))
                        {
                            ((QBOSalesInvoice)retVal).CustomerId = System.Convert.ToInt32(qboid);
                        }
                    }
                }
            }
            if (provider!=null)
            {
                // Each of the three custom fields is filled only when its mapping setting is not
                // None. The provider works out the value from this invoice according to that
                // mapping.
                if (Settings.Accounts.QBO.SalesFieldMapping1 !=Settings.Accounts.QBO.eQBOSalesCustomFieldMapping.None)
                {
                    ((QBOSalesTransaction)retVal).CustomField1Value = QBOAccountsProvider.GetInvoiceSalesCustomFieldValue(Settings.Accounts.QBO.SalesFieldMapping1, this);
                }
                if (Settings.Accounts.QBO.SalesFieldMapping2 != Settings.Accounts.QBO.eQBOSalesCustomFieldMapping.None)
                {
                    ((QBOSalesTransaction)retVal).CustomField2Value = QBOAccountsProvider.GetInvoiceSalesCustomFieldValue(Settings.Accounts.QBO.SalesFieldMapping2, this);
                }
                if (Settings.Accounts.QBO.SalesFieldMapping3 != Settings.Accounts.QBO.eQBOSalesCustomFieldMapping.None)
                {
                    ((QBOSalesTransaction)retVal).CustomField3Value = QBOAccountsProvider.GetInvoiceSalesCustomFieldValue(Settings.Accounts.QBO.SalesFieldMapping3, this);
                }
            }

            // Currency is dereferenced without a null test, so an invoice reaching this point
            // needs a currency set.
            retVal.ForeignCurrencyCode = this.Currency.ISOCODEA;
            // The "0" is overwritten on both branches below. Null leaves QuickBooks to assign its
            // own document number. Otherwise the prefix is joined to a zero-padded number.
            retVal.InvoiceNumber = "0";
            if (Settings.Accounts.QBO.UseQuickbooksDocumentNumbers)
            {
                retVal.InvoiceNumber = null;
            }
            else
            {
                string fill = "";
                // Builds a custom numeric format string with one "0" per configured digit. For
                // example, with 5 digits fill is "00000", so prefix "INV" and number 42 give
                // "INV00042". A longer number such as 123456 is not cut short. With 0 digits fill
                // is empty, which formats as the general default.
                for (var i=1;i<=Settings.Accounts.QBO.QBOSIFormatNumDigits;i++)
                {
                    fill += "0";
                }
                retVal.InvoiceNumber = Prefix + InvoiceNumber.ToString(fill);
            }

            // Keeps only items not flagged as deleted in memory and sorts them by ItemOrder. This
            // one list feeds both the analysis entries and the posted lines, so the two follow the
            // same order.
            List<TInvoiceItem> ourtempitems = new List<TInvoiceItem>(this.Items_IncludingDeleted.FindAll((o) => { return o.InMemoryDeleted == false; }));
            ourtempitems.Sort((a, b) => a.ItemOrder.CompareTo(b.ItemOrder));

            ((QBOSalesTransaction)retVal).Analysis = new QBOItemAnalyser.AnalysisContainer();
            // Each item becomes an analysis entry keyed by its item ID. The entry carries the part
            // reference and the trimmed plain-text description, which ProcessItems_SALES resolves.
            foreach (TInvoiceItem item in ourtempitems)
            {
                QBOItemAnalyser.Item analysisitem = new QBOItemAnalyser.Item(item.ID, false)
                {
                    ProductCode = item.PartRef,
                    Description = item.Description_PlainText.Trim()
                };
                ((QBOSalesTransaction)retVal).Analysis.Items.Add(analysisitem);
            }
            // When carriage is above zero it gets its own entry, with ID -1 and the carriage flag
            // set, using the configured carriage product code and description. Later code finds
            // this entry through IsCarriageItem rather than by an item ID.
            if (Carriage>0.0m)
            {
                QBOItemAnalyser.Item analysisitem = new QBOItemAnalyser.Item((-1), true)
                {
                    ProductCode = Settings.Accounts.QBO.CarriageProductOrService_ProductCode,
                    Description = Settings.Accounts.QBO.CarriageProductOrService_Desc
                };
                ((QBOSalesTransaction)retVal).Analysis.Items.Add(analysisitem);
            }
            // Resolves the entries in place. Afterwards each entry's StockID and ProductLinkStatus
            // are read, both below and by CheckForAccountsQBO.
            Garrora.Accounting.Providers.QuickBooksOnline.QBOItemAnalyser.ProcessItems_SALES(ap as Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider, ((QBOSalesTransaction)retVal).Analysis);

            bool inclpartref = Settings.Accounts.QBO.IncludePartRefInDesc;

            // Single-item mode replaces all item lines and the carriage line with one summary
            // line.
            if (Settings.Accounts.QBO.PostSalesInvoiceAsSingleItem == true)
            {
                retVal.Items.Add(this._AsQBOAccountingInvoice_SingleItem(provider, retVal, taxCodes));
            }
            else
            {
                string previousdesc = "";
                int ct = 1;


                foreach (Garrora.Data.TInvoiceItem item in ourtempitems)
                {

                    // Each live item, in ItemOrder, gets its own QBOInvoiceItem line.
                    Accounting.InvoiceItem li = new QBOInvoiceItem();

                    // With IncludePartRefInDesc on and a non-empty part reference, the text reads
                    // "PartRef - description", for example "AB12 - Cable". Otherwise it is the
                    // plain-text description alone. Unlike the analysis entry, this text is not
                    // trimmed.
                    if (inclpartref && (item.PartRef != null) && (item.PartRef != ""))
                    {
                        if (previousdesc != "")
                        {
                            li.Description = previousdesc + "\r\n\r\n" + item.PartRef + " - " + item.Description_PlainText;
                        }
                        else
                        {
                            li.Description = item.PartRef + " - " + item.Description_PlainText;

                        }
                    }
                    else
                    {
                        if (previousdesc != "")
                        {
                            li.Description = previousdesc + "\r\n\r\n" + item.Description_PlainText;
                        }
                        else
                        {
                            li.Description = item.Description_PlainText;
                        }

                    }


                    // Every item in ourtempitems was added to the analysis with its ID above, so
                    // the lookup finds that entry, or the first one if two items share an ID. The
                    // entry's StockID is then converted to an int for the line.
                    QBOItemAnalyser.Item analysisitem = ((QBOSalesTransaction)retVal).Analysis.Items.Find((QBOItemAnalyser.Item o) =>
                    {
                        return o.ItemID == item.ID;
                    });
                    li.StockId = Convert.ToInt32(analysisitem.StockID);
                    // An item without a tax code keeps the line's default tax fields.
                    // CheckForAccountsQBO reports such items as vatCodeMissing.
                    if (item.TaxCode != null)
                    {
                        li.TaxCode = item.TaxCode.QBOSalesTaxCodeID;
                        ((QBOInvoiceItem)li).TaxRateID = item.TaxCode.QBOSalesTaxRateID;
                    }

                    ((QBOInvoiceItem)li).ServiceDate = item.ItemDate;
                    li.OrderQuantity = (double)item.Quantity;


                    li.UnitPrice = System.Convert.ToDouble(item.SellEachPrice);

                    // The net and tax amounts come from the item's own totals, not from quantity
                    // times price. The rescaling below therefore changes neither of them.
                    li.NetAmount = Convert.ToDouble(item.Total);
                    li.TaxAmount = Convert.ToDouble(item.TaxAmount);


                    // When the unit of sale is above 1, one of two values is rescaled. Take
                    // Quantity 10, SellEachPrice 5.00 and UnitOfSale 5. In Quantity mode the line
                    // posts as quantity 2 at 5.00. In the other mode it posts as quantity 10 at
                    // 1.00.
                    if(item.UnitOfSale > 1)
                    {
                        if (Settings.Accounts.QBO.UnitOfSaleMode == Settings.Accounts.QBO.eUnitOfSalePurchaseMode.Quantity)
                        {
                            li.OrderQuantity = ((double)item.Quantity / (double)item.UnitOfSale);
                        }
                        else
                        {
                            li.UnitPrice = Convert.ToDouble(item.SellEachPrice) / (double)item.UnitOfSale;
                        }
                    }


                    // The unit of sale is sent as text, for example "5".
                    li.UnitOfSale = item.UnitOfSale.ToString();


                    // FullNetAmount repeats the item total already set as NetAmount.
                    li.FullNetAmount = Convert.ToDouble(item.Total);

                    li.TaxRate = Convert.ToDouble(item.TaxRate);

                    ct++;
                    retVal.Items.Add(li);
                    previousdesc = "";
                }

                // The carriage line is added only when the analysis holds the carriage entry. That
                // entry was added under the same Carriage > 0 test above.
                if (Carriage > 0.0m)
                {
                    if (((QBOSalesTransaction)retVal).Analysis.Items.Exists((QBOItemAnalyser.Item o) => o.IsCarriageItem == true) == true)
                    {
                        QBOInvoiceItem carriageitem = new QBOInvoiceItem();

                        QBOItemAnalyser.Item analysisitem = ((QBOSalesTransaction)retVal).Analysis.Items.Find((QBOItemAnalyser.Item o) => o.IsCarriageItem == true);
                        // The carriage line takes its stock ID from the carriage analysis entry,
                        // not from any item.
                        carriageitem.StockId = Convert.ToInt32(analysisitem.StockID);
                        // With no carriage tax code, the line keeps default tax fields. The check
                        // step reports this as missingCarriageVatCode.
                        if (CarriageTaxCode != null)
                        {
                            carriageitem.TaxCode = this.CarriageTaxCode.QBOSalesTaxCodeID;
                            carriageitem.TaxRateID = this.CarriageTaxCode.QBOSalesTaxRateID;
                        }
                        // Carriage posts as a single unit priced at the whole carriage amount,
                        // with its own tax amount and rate.
                        carriageitem.OrderQuantity = 1;
                        carriageitem.UnitPrice = Convert.ToDouble(this.Carriage);
                        carriageitem.NetAmount = Convert.ToDouble(this.Carriage);
                        carriageitem.TaxAmount = Convert.ToDouble(this.CarriageTaxAmount);


                        carriageitem.UnitOfSale = "1";

                        carriageitem.FullNetAmount = Convert.ToDouble(this.Carriage);

                        carriageitem.TaxRate = Convert.ToDouble(this.CarriageTaxRate);

                        // The line text comes from CarriageText. This is separate from the
                        // carriage description used for the product lookup.
                        carriageitem.Description = Settings.Accounts.QBO.CarriageText;

                        retVal.Items.Add(carriageitem);
                    }
                }
            }

            return retVal;
        }

        /// <summary>
        /// Builds the one line used in single-item mode: quantity 1 at the invoice's calculated net
        /// total, described with AccountsDescription. The inv argument must already hold the filled
        /// Analysis, because its first entry supplies the stock ID.
        /// </summary>
        private Accounting.InvoiceItem _AsQBOAccountingInvoice_SingleItem(Accounting.Interfaces.IAccountsProvider provider,  Accounting.Interfaces.IInvoice inv, List<Data.TTaxCode> taxCodes)
        {

            Garrora.Accounting.InvoiceItem retVal = new QBOInvoiceItem();
                    retVal.OrderQuantity = 1;
                    retVal.UnitPrice = Convert.ToDouble(TotalNettCalculated);
                    retVal.UnitOfSale = "1";

                    retVal.Description = AccountsDescription;

            // The tax code starts as the general tax code setting and is replaced by the company's
            // general VAT code when there is a company. It is replaced again by the one code in
            // use when items and charged carriage share exactly one. For example, items and
            // carriage all on code 1 give codesToCheck [1], so 1 is used. Items on codes 1 and 2
            // leave the company's code in place.
            int taxCodeToUse = Settings.Tax.GeneralTaxCode;
            if (Company != null)
            {
                taxCodeToUse = Company.GeneralVATCode;
            }

            List<int> codesToCheck = new List<int>();
            // Items without a tax code are skipped here. The check routine reports them as
            // vatCodeMissing before posting.
            foreach (Garrora.Data.TInvoiceItem item in this.Items)
            {
                if (item.TaxCode != null && codesToCheck.Contains(item.TaxCode.Code) == false)
                {
                    codesToCheck.Add(item.TaxCode.Code);
                }
            }


            // The carriage tax code counts only when carriage is actually charged.
            if (this.Carriage > 0.0m && this.CarriageTaxCode != null)
            {
                if (codesToCheck.Contains(this.CarriageTaxCode.Code) == false)
                {
                    codesToCheck.Add(this.CarriageTaxCode.Code);
                }
            }

            // Analysis entries were added items first, in ItemOrder, then carriage. So this is the
            // first item's stock ID, or the carriage stock ID when there are no items. With no
            // entries at all, StockId keeps its default.
            if (((QBOSalesTransaction)inv).Analysis.Items.Count > 0)
            {
                retVal.StockId = Convert.ToInt32(((QBOSalesTransaction)inv).Analysis.Items[0].StockID);
            }

            if (codesToCheck.Count == 1)
            {
                taxCodeToUse = codesToCheck[0];
            }


            // If the chosen code number is not in the tax code list, no tax fields are set on the
            // line.
            TTaxCode taxcodeToUse = taxCodes.Find((o) => o.Code == taxCodeToUse);
            if (taxcodeToUse != null)
            {
                retVal.TaxCode = taxcodeToUse.QBOSalesTaxCodeID;
                ((QBOInvoiceItem)retVal).TaxRateID = taxcodeToUse.QBOSalesTaxRateID;
            }



            // The amounts are the whole invoice's calculated net and tax totals, so they include
            // carriage only as far as those totals do.
            retVal.FullNetAmount = Convert.ToDouble(TotalNettCalculated);
            retVal.NetAmount = Convert.ToDouble(TotalNettCalculated);
            retVal.TaxAmount = Convert.ToDouble(TotalTaxCalculated);

            return retVal;

        }

        /// <summary>
        /// Checks are made in stages: customer, item and carriage tax codes, product links,
        /// QuickBooks tax setup, then description length. Each stage after the customer runs only
        /// while info.OK is true. Items may be TInvoiceItem or TCreditItem; other types are
        /// ignored. Within a stage, each problem overwrites ErrorCode, so the last one found is the
        /// one reported.
        /// </summary>
        internal static void CheckForAccountsQBO(AccountingCheckInfo info, Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider ap, Garrora.Accounting.Interfaces.IInvoice accountsInvoice, List<TBase> items, TCompany company, decimal carriage, TTaxCode carriageTaxCode, bool postAsSingleItem, Garrora.Accounting.CheckStuff checkStuff)
        {

            // Without a company, no other check can run, so the routine returns at once.
            if (company == null)
            {
                info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCustomer;
                info.AdditionalInfo = "Missing customer";
                info.OK = false;
                return;
            }


            {
                bool custexists = false;
                // This is the same name the build step used to look up the customer ID, so the
                // existence check matches that lookup.
                string cname = Accounting.Providers.QuickBooksOnline.QBOAccountsProvider.GetCompanyName(company);

                if (Settings.Accounts.QBO.EnableCache)
                {
                    custexists = TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, cname);
                }
                else
                {
                    custexists = ap.CustomerExists(cname);
                }

                if (custexists == false)
                {
                    // When automatic creation is allowed, the customer is created and the cached
                    // contact list is cleared so the new name can be found. The name is then
                    // looked up again. With the cache on, the new ID is written onto the
                    // already-built invoice.
                    if (Settings.Accounts.QBO.AutomaticallyCreateNewAccounts)
                    {
                        QBOPostFeedback pf = ap.CreateCustomerAndPost(company, false);
                        if (pf.PostStatus == QBOPostFeedback.eQBOPostStatus.Success)
                        {
                            TContext.Current.ConnectionSpecificData.AccountsCache.InvalidateContactCache();
                            if (Settings.Accounts.QBO.EnableCache)
                            {
                                custexists = TContext.Current.ConnectionSpecificData.AccountsCache.ContactNameExists(ap, cname);
                            }
                            else
                            {
                                custexists = ap.CustomerExists(cname);
                            }
                            if (custexists)
                            {
                                if (Settings.Accounts.QBO.EnableCache)
                                {
                                    ((QBOSalesTransaction)accountsInvoice).CustomerId = TContext.Current.ConnectionSpecificData.AccountsCache.GetContactIdForContactName(ap, cname);
                                }
                            }
                            else
                            {
                                info.AdditionalInfo = "'" + cname + "'";
                                info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
                                info.OK = false;
                                return;
                            }
                        }
                        else
                        {
                            // Creation failed, so the provider's message is reported. There is no
                            // return here, but every later stage is gated on OK and is skipped.
                            info.AdditionalInfo = pf.Message;
                            info.ErrorCode = AccountingCheckInfo.eErrorCode.accountCreationFailed;
                            info.OK = false;
                        }
                    }
                    else
                    {
                        // The customer is missing and automatic creation is off. The quoted
                        // customer name is reported.
                        info.OK = false;
                        info.ErrorCode = AccountingCheckInfo.eErrorCode.accountDoesntExist;
                        info.AdditionalInfo = "'" + cname + "'";
                    }
                }
            }

            if (info.OK == true)
            {
                // Collects each distinct tax code used by the items and charged carriage. The
                // count of codes decides the single-item test below, and the list drives the tax
                // setup check.
                List<int> codesToCheck = new List<int>();
                foreach (Data.TBase j in items)
                {
                    if (j is Data.TInvoiceItem)
                    {
                        if ((((Data.TInvoiceItem)j).TaxCode == null))
                        {
                            info.OK = false;
                            info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
                        }
                        else
                        {
                            if (codesToCheck.Contains(((Data.TInvoiceItem)j).TaxCode.Code) == false)
                            {
                                codesToCheck.Add(((Data.TInvoiceItem)j).TaxCode.Code);
                            }
                        }
                    }
                    else if (j is Data.TCreditItem)
                    {
                        if ((((Data.TCreditItem)j).TaxCode == null))
                        {
                            info.OK = false;
                            info.ErrorCode = AccountingCheckInfo.eErrorCode.vatCodeMissing;
                        }
                        else
                        {
                            if (codesToCheck.Contains(((Data.TCreditItem)j).TaxCode.Code) == false)
                            {
                                codesToCheck.Add(((Data.TCreditItem)j).TaxCode.Code);
                            }
                        }
                    }
                }
                // Carriage needs a tax code only when it is above zero.
                if (carriage > 0.0m)
                {
                    if (carriageTaxCode == null)
                    {
                        info.OK = false;
                        info.ErrorCode = AccountingCheckInfo.eErrorCode.missingCarriageVatCode;
                    }
                    else
                    {
                        if (codesToCheck.Contains(carriageTaxCode.Code) == false)
                        {
                            codesToCheck.Add(carriageTaxCode.Code);
                        }
                    }
                }

                // Single-item mode needs exactly one tax code and an
                // EffectiveIdentifierCount_ExcludingCarriage of exactly 1. It also needs every
                // analysis entry to be matched to a product. Only the first unmatched entry is
                // named.
                if (postAsSingleItem == true)
                {
                    if (codesToCheck.Count != 1)
                    {
                        info.OK = false;
                        info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxSingleItem;
                    }
                    else
                    {
                        if (((QBOSalesTransaction)accountsInvoice).Analysis.EffectiveIdentifierCount_ExcludingCarriage != 1)
                        {
                            info.OK = false;
                            info.ErrorCode = AccountingCheckInfo.eErrorCode.qboPartRefDescSingleItem;
                        }
                        else
                        {
                            if (((QBOSalesTransaction)accountsInvoice).Analysis.Items.Exists((o) => o.ProductLinkStatus ==  QBOItemAnalyser.eProductLinkStatus.NotFound))
                            {
                                info.OK = false;
                                info.ErrorCode = AccountingCheckInfo.eErrorCode.qboProductServiceNotFound;
                                var itm = ((QBOSalesTransaction)accountsInvoice).Analysis.Items.Find((o) => o.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.NotFound);
                                info.AdditionalInfo = "Product: '" + itm.ProductCode + "' Desc: '" + itm.Description + "'";
                            }
                        }
                    }
                }
                else
                {
                    // Multi-line mode needs only every analysis entry, carriage included, to be
                    // matched to a product. The first unmatched entry is reported and the loop
                    // stops.
                    foreach (var qboitem in ((QBOSalesTransaction)accountsInvoice).Analysis.Items)
                    {
                        if (qboitem.ProductLinkStatus == QBOItemAnalyser.eProductLinkStatus.NotFound)
                        {
                            info.OK = false;
                            info.ErrorCode = AccountingCheckInfo.eErrorCode.qboProductServiceNotFound;
                            info.AdditionalInfo = "Product: '" + qboitem.ProductCode + "' Desc: '" + qboitem.Description + "'";
                            break;
                        }
                    }
                }


                // Each code number used must exist in the tax code list and have both its QBO
                // sales tax code ID and rate ID filled. That pair must also appear in
                // checkStuff.QBOtaxCodes, matching on both code and rate ID. The loop does not
                // stop, so AdditionalInfo holds the last failing code number.
                if (info.OK == true)
                {
                    //check tax setups.
                    
                    List<QBOAccountsProvider.QBOTaxRate> taxtestcodes = checkStuff.QBOtaxCodes;

                    List<TTaxCode> taxCodes = Garrora.Data.TTaxCode.GetList();
                    foreach (int code in codesToCheck)
                    {
                        if (taxCodes.Exists((o) => o.Code == code) == false)
                        {
                            info.OK = false;
                            info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxCodeMissingFromGarrora;
                            info.AdditionalInfo = code.ToString();
                        }
                        else
                        {
                            TTaxCode cliktaxcode = taxCodes.Find((o) => o.Code == code);
                            string qbtaxcoderef = cliktaxcode.QBOSalesTaxCodeID;
                            string qbtaxrateid = cliktaxcode.QBOSalesTaxRateID;
                            if (string.IsNullOrEmpty(qbtaxcoderef) || string.IsNullOrEmpty(qbtaxrateid))
                            {
                                info.OK = false;
                                info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxCodeSetupBlank;
                                info.AdditionalInfo = code.ToString();
                            }
                            else
                            {
                                
                                if (taxtestcodes.Exists((o) => (o.Code == qbtaxcoderef) && (o.RateID == qbtaxrateid))==false)
                                {
                                    info.OK = false;
                                    info.ErrorCode = AccountingCheckInfo.eErrorCode.qboTaxCodeSetupNotFoundInQBO;
                                    info.AdditionalInfo = code.ToString();
                                    
                                }
                                
                            }
                        }
                    }

                }

                // The descriptions checked are the built lines in accountsInvoice.Items. In
                // multi-line mode they include any part-reference prefix; in single-item mode the
                // line holds AccountsDescription. A line over 4000 characters is reported by its
                // stock code, and the last such line wins.
                if (info.OK)
                {
                    foreach (var item in accountsInvoice.Items)
                    {
                        if (item.Description.Length > 4000)
                        {
                            info.ErrorCode = AccountingCheckInfo.eErrorCode.itemTextLength;
                            info.AdditionalInfo = item.StockCode;
                        }
                    }
                }

            }

        }

        /// <summary>
        /// This overload is for callers that do not need the QuickBooks tax list ID; the value is
        /// discarded.
        /// </summary>
        public AccountingCheckInfo CheckForAccounts(Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice, Garrora.Accounting.CheckStuff checkStuff)
        {
            string QBTaxListID;
            return CheckForAccounts(ap, accountsInvoice, checkStuff, out QBTaxListID);
        }


        /// <summary>
        /// The first three branches go by the Provider setting, while Xero and QuickBooks Online
        /// are recognised by the type of ap. Anything else gets unknownProvider, and a disabled
        /// integration gets integrationNotEnabled. Only the QuickBooks branch passes QBTaxListID
        /// on; the other branches return it empty.
        /// </summary>
        public AccountingCheckInfo CheckForAccounts(Accounting.Interfaces.IAccountsProvider ap, Accounting.Interfaces.IInvoice accountsInvoice, Garrora.Accounting.CheckStuff checkStuff, out string QBTaxListID)
        {
            QBTaxListID = "";
            AccountingCheckInfo info = new AccountingCheckInfo();
            if (Settings.Accounts.EnableAccountsIntegration == false)
            {
                info.ErrorCode = AccountingCheckInfo.eErrorCode.integrationNotEnabled;
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.SageL50)
            {
                this.CheckForAccountsSageL50(info, ap, accountsInvoice, checkStuff);
            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.QuickBooks)
            {
                this.CheckForAccountsQB(info, ap, accountsInvoice, out QBTaxListID);

            }
            else if (Settings.Accounts.Provider == Accounting.AccountsProvider.Sage200)
            {
                this.CheckForAccountsSage200(info, ap, accountsInvoice);

            }
            else if (ap is Accounting.Providers.Xero.IXeroAccountsProvider)
            {
                this.CheckForAccountsXero(info, ap as Accounting.Providers.Xero.IXeroAccountsProvider, accountsInvoice);

            }
            else if (ap is Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)
            {
                // The static routine receives everything as arguments: Items upcast to TBase with
                // ConvertAll, plus this invoice's company, carriage amount, carriage tax code and
                // the single-item setting.
                CheckForAccountsQBO(info, (Garrora.Accounting.Providers.QuickBooksOnline.QBOAccountsProvider)ap, accountsInvoice, Items.ConvertAll((o)=> (Garrora.Data.TBase)o), this.Company, this.Carriage, this.CarriageTaxCode, Settings.Accounts.QBO.PostSalesInvoiceAsSingleItem, checkStuff);

            }
            else
            {
                info.ErrorCode = AccountingCheckInfo.eErrorCode.unknownProvider;
            }
            return info;


        }

        /// <summary>
        /// Writes s to the address line that lineNumber names, then advances lineNumber. Callers
        /// can feed lines in order, and blank ones are skipped without leaving gaps. For example,
        /// "Unit 3", "" and "High St" fill Line1 and Line2, and lineNumber ends at 3. Past the last
        /// slot, text is dropped but lineNumber still increases.
        /// </summary>
        public static void AddIInvoiceAddressLine(Accounting.Interfaces.IInvoice inv, string s, ref int lineNumber, bool deliveryAddress)
        {
            // Null or empty text writes nothing and leaves lineNumber unchanged.
            if ((s != null) && (s != ""))
            {
                if (deliveryAddress)
                {
                    if ((inv is Accounting.Providers.Sage50.SageInvoice) && (Settings.Accounts.SageL50.PostDeliveryAddressDescription))
                    {
                        if (lineNumber == 1)
                        {
                            ((Accounting.Providers.Sage50.SageInvoice)inv).DeliveryName = s;
                        }
                        else
                        {
                            if (lineNumber == 2)
                            {
                                inv.DeliveryAddress.Line1 = s;
                            }
                            else
                            {
                                if (lineNumber == 3)
                                {
                                    inv.DeliveryAddress.Line2 = s;
                                }
                                else
                                {
                                    if (lineNumber == 4)
                                    {
                                        inv.DeliveryAddress.Line3 = s;
                                    }
                                    else
                                    {
                                        if (lineNumber == 5)
                                        {
                                            inv.DeliveryAddress.Line4 = s;
                                        }
                                        else
                                        {
                                            if (lineNumber == 6)
                                            {
                                                inv.DeliveryAddress.Line5 = s;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        if (lineNumber == 1)
                        {
                            inv.DeliveryAddress.Line1 = s;
                        }
                        else
                        {
                            if (lineNumber == 2)
                            {
                                inv.DeliveryAddress.Line2 = s;
                            }
                            else
                            {
                                if (lineNumber == 3)
                                {
                                    inv.DeliveryAddress.Line3 = s;
                                }
                                else
                                {
                                    if (lineNumber == 4)
                                    {
                                        inv.DeliveryAddress.Line4 = s;
                                    }
                                    else
                                    {
                                        if (lineNumber == 5)
                                        {
                                            inv.DeliveryAddress.Line5 = s;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (lineNumber == 1)
                    {
                        inv.InvoiceAddress.Line1 = s;
                    }
                    else
                    {
                        if (lineNumber == 2)
                        {
                            inv.InvoiceAddress.Line2 = s;
                        }
                        else
                        {
                            if (lineNumber == 3)
                            {
                                inv.InvoiceAddress.Line3 = s;
                            }
                            else
                            {
                                if (lineNumber == 4)
                                {
                                    inv.InvoiceAddress.Line4 = s;
                                }
                                else
                                {
                                    if (lineNumber == 5)
                                    {
                                        inv.InvoiceAddress.Line5 = s;
                                    }
                                }
                            }
                        }
                    }
                }
                lineNumber++;
            }
        }


        /// <summary>
        /// Maps a Sage 50 address-field setting to the matching part of this invoice's invoice
        /// address. A value with no case returns an empty string.
        /// </summary>
        private string populateSage50InvoiceAddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
        {
            switch (garroraAddressField)
            {
                case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
                    return this.InvoiceAddress.Line1;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
                    return this.InvoiceAddress.Line2;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
                    return this.InvoiceAddress.Line3;
                case Settings.Accounts.SageL50.eGarroraAddressField.County:
                    return this.InvoiceAddress.County;
                case Settings.Accounts.SageL50.eGarroraAddressField.Town:
                    return this.InvoiceAddress.Town;
                case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
                    return this.InvoiceAddress.Postcode;
                default:
                    return "";
            }
        }

        /// <summary>
        /// Same mapping as the invoice address version, but it reads this invoice's delivery
        /// address. A value with no case returns an empty string.
        /// </summary>
        private string populateSage50DeliveryAddressField(Settings.Accounts.SageL50.eGarroraAddressField garroraAddressField)
        {
            switch (garroraAddressField)
            {
                case Settings.Accounts.SageL50.eGarroraAddressField.Line1:
                    return this.DeliveryAddress.Line1;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line2:
                    return this.DeliveryAddress.Line2;
                case Settings.Accounts.SageL50.eGarroraAddressField.Line3:
                    return this.DeliveryAddress.Line3;
                case Settings.Accounts.SageL50.eGarroraAddressField.County:
                    return this.DeliveryAddress.County;
                case Settings.Accounts.SageL50.eGarroraAddressField.Town:
                    return this.DeliveryAddress.Town;
                case Settings.Accounts.SageL50.eGarroraAddressField.Postcode:
                    return this.DeliveryAddress.Postcode;
                default:
                    return "";
            }
        }
    }
}
