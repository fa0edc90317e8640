/*
 * Gives a sales invoice its linked projects and credits, customer company, invoice and delivery
 * addresses, currency, line items and money totals. Linked objects, the company, addresses and the
 * item list are loaded on first access and kept behind *_CACHED flags, so later reads reuse the
 * same objects until a flag is cleared. An address can come from a stored address record or from
 * free text in v3InvoiceAddress or v3DeliveryAddress, and non-empty text wins. New items go
 * through AddItem, which sets their parent, order and nominal codes, then renumbers the live
 * items. Stored totals are read from fields, while calculated totals are summed from the items
 * that are not deleted in memory plus carriage.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Interfaces;
using Garrora.Attributes;

namespace Garrora.Data
{
    public partial class TInvoice : TBase, Garrora.Accounting.Interfaces.IAccountingInvoiceObject, Garrora.Accounting.Interfaces.IAccountingObject, Garrora.Accounting.Interfaces.INumberedAccountingObject, IHasItemsWithStockAllocation, IIsLinkable, IHasItems, IHasCurrency, IHasNotes, IHasCredits, IHasCompany, IHasJobSheets, IPrintable, IHasContact, IHasUserInvoiceAddress, IHasUserDeliveryAddress, IHasProjects, IObjectLinkDescription, IHasClassifications
        ,IHasSalesOrders
        ,ISalesInvoiceOrCredit, IHasQuotes, INetworkNotifyOnDelete, IHasPurchaseOrders, IIsGenericSearchable, IHasGroupedItems, IRemoteCustomerIsolation, IHasContracts, IHasCalls, IRemoteSiteIsolation,
		IHasDocuments, Garrora.Interfaces.IHasItemNumber, IHasMaterialItems,
        ISupportsPropertyChangeNotificationsV2, IHasTemplates, ISupportsOldPCN
    {
        #region Database fields
            /// <summary>
            /// Lazily filled list of projects linked to this invoice in either link direction; it
            /// is fetched once and then reused until Projects_CACHED is reset.
            /// </summary>
            public List<TProject> Projects
            {
                get
                {
                    if (!Projects_CACHED)
                    {
                        // Asks the linker only for TProject links, so each returned object is cast
                        // straight to TProject.
                        List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TProject), TLinker.eLinkDirection.ANY, this);
                        _Projects = new List<TProject>();
                        foreach (TBase credit in linkedObjects)
                        {
                            _Projects.Add((TProject)credit);
                        }
                        // Set after the list is fully built, so a failure part way through leaves
                        // the flag false and the next read tries again.
                        Projects_CACHED = true;
                    }
                    return _Projects;
                }
            }

            /// <summary>
            /// Forces the next Credits read to query the linker again, for example after a credit
            /// has been linked or unlinked elsewhere.
            /// </summary>
            public void ClearCreditsCachedFlag()
            {
                Credits_CACHED = false;
            }

            /// <summary>
            /// Lazily filled list of credits linked to this invoice in any direction and for any
            /// link reason, cached until ClearCreditsCachedFlag is called.
            /// </summary>
            public List<TCredit> Credits
            {
                get
                {
                    if (!Credits_CACHED)
                    {
                        List<TBase> linkedObjects = TLinker.GetListOfLinkedObjects(typeof(TCredit), TLinker.eLinkDirection.ANY, this, TLinker.eLinkReason.ANY);
                        _Credits = new List<TCredit>();
                        foreach (TBase credit in linkedObjects)
                        {
                            // Objects that are not TCredit are dropped instead of cast, so the
                            // list holds only credits whatever the linker returns.
                            if (credit is TCredit)
                            {
                                _Credits.Add((TCredit)credit);
                            }
                        }
                        Credits_CACHED = true;
                    }
                    return _Credits;
                }
            }

            /// <summary>
            /// Display name of the customer for reports, or an empty string when there is no
            /// company; reading it may load the company on first use.
            /// </summary>
            [GarroraReportOptions(true, true, "Customer")]
            public string CompanyName
            {
                get
                {
                    if (Company == null)
                        return "";

                    return Company.DisplayName;
                }
            }

            /// <summary>
            /// Customer account code for reports, with an empty string when no company is set.
            /// </summary>
            [GarroraReportOptions(true, true, "Customer Account Code")]
            public string CompanyAccountCode
            {
                get
                {
                    if (Company == null)
                        return "";

                    return Company.CustomerAccountCode;
                }
            }

            /// <summary>
            /// Customer company, read from CompanyID on first access and cached; the getter returns
            /// null when CompanyID is not positive or the record is not found.
            /// </summary>
            [ActionRecipient("Company (Invoice Contact)")]
            [Garrora.Attributes.ObjectTree("Customer", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
            public TCompany Company
            {
                get
                {                    
                    if (!Company_CACHED)
                    {
                        // Cleared first so a missing or failed read leaves null rather than an
                        // earlier company.
                        _Company = null;
                        try
                        {
                            if (CompanyID > 0)
                            {
                                // The record is read with the Any_USE_WITH_CARE option.
                                _Company = new TCompany(CompanyID, eReadOptions.Any_USE_WITH_CARE);
                            }
                        }
                        catch (Core.Exceptions.RecordNotFoundException)
                        {
                        }
                        // Set even when no company was found, so a missing record is cached as
                        // null and is not looked up again on every read.
                        Company_CACHED = true;
                    } 
                                       
                    return _Company;
                }
                // Assigning a company updates the cache and the backing ID together, so Company
                // and CompanyID stay in step without a database read.
                set
                {
                    _Company = value;
					Company_CACHED = true;
                    _CompanyID = value.ID;
                }
            }

        /// <summary>
        /// Builds an address object from the free-text v3InvoiceAddress, one line per newline. It
        /// is marked as a company address through ForeignTable, and the result is cached.
        /// </summary>
        public TAddress v3InvoiceAddressObject
            {
                get
                {
                    if (!v3InvoiceAddressObject_CACHED)
                    {
                        // A new, unsaved TAddress is created each time the cache is rebuilt, so
                        // edits to the returned object are not written anywhere by this getter.
                        _v3InvoiceAddressObject = new TAddress();
                        _v3InvoiceAddressObject.ForeignTable = TCompany.DatabaseTableName;
                        _v3InvoiceAddressObject.Description = "";

                        // The description is taken from the record-based invoice address when one
                        // is loaded. The InvoiceAddress getter loads that record before it asks
                        // for this object, so on that path the description is there.
                        if (_InvoiceAddress != null)
                        {
                            _v3InvoiceAddressObject.Description = _InvoiceAddress.Description;
                        }

                        // Carriage returns are removed first, so both CRLF and LF text split into
                        // the same lines.
                        string[] addressLines = v3InvoiceAddress.Replace("\r", "").Split('\n');
                        int postcodeIndex = AddressValidation.ValidUkPostCodeIndex(addressLines);
                        string postcode = "";
                        try
                        {
                            // A postcode is taken only when the validator's index is greater than
                            // zero, so a postcode on the first line is never picked out. Any
                            // out-of-range index is swallowed by the catch and leaves the postcode
                            // empty.
                            if (postcodeIndex > 0)
                                postcode = addressLines[postcodeIndex];
                        }
                        catch { }
                        _v3InvoiceAddressObject.Postcode = postcode;
                        int lineNumber = 0;
                        foreach (string line in addressLines)
                        {
                            // When a postcode was found, every line whose text equals it is
                            // skipped and does not use up a slot. The remaining lines fill the
                            // slots in order.
                            if (postcode == "" || line != postcode)
                            {
                                // Lines after the postcode is removed map in order to Line1,
                                // Line2, Line3, Town and County. For example, five lines A,B,C,D,P
                                // with the postcode P at index 4 give Line1=A, Line2=B, Line3=C,
                                // Town=D.
                                if (lineNumber == 0)
                                {
                                    _v3InvoiceAddressObject.Line1 = line;
                                }
                                else if (lineNumber == 1)
                                {
                                    _v3InvoiceAddressObject.Line2 = line;
                                }
                                else if (lineNumber == 2)
                                {
                                    _v3InvoiceAddressObject.Line3 = line;
                                }
                                else if (lineNumber == 3)
                                {
                                    _v3InvoiceAddressObject.Town = line;
                                }
                                else if (lineNumber == 4)
                                {
                                    _v3InvoiceAddressObject.County = line;
                                }
                                else if (lineNumber == 5)
                                {
                                    // A sixth line is used as the postcode only when the validator
                                    // found none, and any lines after the sixth are dropped.
                                    if (postcode == null || postcode == "")
                                    {
                                        _v3InvoiceAddressObject.Postcode = line;
                                    }
                                }
                                lineNumber++;
                            }
                        }
                        // Once cached, this getter does not rebuild the object, even if the
                        // v3InvoiceAddress text changes.
                        v3InvoiceAddressObject_CACHED = true;
                    }

                    return _v3InvoiceAddressObject;
                }
            }                       

        /// <summary>
        /// Invoice or credit address. The record named by InvoiceAddressID is loaded and cached,
        /// but when v3InvoiceAddress holds text, the parsed free-text object is returned instead.
        /// </summary>
        [GarroraReportOptions(true, true, "Invoice Address")]
        [CallListAccessible("Invoice Address")]
        [Garrora.Attributes.ObjectTree("Invoice/ Credit Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
            [ActionRecipient("Invoice/ Credit Address (Invoice Contact)")]
            public TAddress InvoiceAddress
            {
                get
                {
                    if (!InvoiceAddress_CACHED)
                    {
                        // An ID that is not positive means no stored address, so null is cached.
                        if (InvoiceAddressID > 0)
                        {
                            _InvoiceAddress = new TAddress(InvoiceAddressID, eReadOptions.Any_USE_WITH_CARE);
                            // The loaded address gets this invoice as its parent.
                            _InvoiceAddress.ParentObject=this;
                        }
                        else
                        {
                            _InvoiceAddress = null;
                        }
                        InvoiceAddress_CACHED = true;
                    }                    
                    // The free-text check runs on every read after the record load, so the free
                    // text takes precedence even when a stored address ID is also set.
                    if (v3InvoiceAddress != null && v3InvoiceAddress != "")
                    {
                        return v3InvoiceAddressObject;
                    }
                    
                    return _InvoiceAddress;
                }
                // Assigning an address, including null, stores it with its ID (-1 for null). It
                // then clears the free text, so the next read returns this address and not the
                // parsed text.
                set
                {
                    _InvoiceAddress = value;
                    InvoiceAddress_CACHED = true;
                    if (value == null)
                    {
                        _InvoiceAddressID = -1;
                    }
                    else
                    {
                        _InvoiceAddressID = value.ID;
                    }
                    v3InvoiceAddress = "";
                }
            }


            /// <summary>
            /// Single-line text of the invoice address for reports. It goes through InvoiceAddress,
            /// so free text wins here too, and it returns an empty string when there is no address.
            /// </summary>
            [GarroraReportOptions(true, true, "Credit/Invoice Address")]
            public string InvoiceCreditCommonAddress
            {
                get
                {
                    if (this.InvoiceAddress != null)
                        return this.InvoiceAddress.DescriptionAndAddressOneLine;

                    return "";
                }
            }

   
            /// <summary>
            /// True when the delivery address has no ForeignTable. An address parsed from free text
            /// always has ForeignTable set to the company table, so this is false whenever
            /// v3DeliveryAddress holds text.
            /// </summary>
            public bool UseUserDeliveryAddress
            {
                get
                {
                    bool ret = false;
                    if (DeliveryAddress != null)
                    {
                        if (DeliveryAddress.ForeignTable == null || DeliveryAddress.ForeignTable == "")
                        {
                            ret = true;
                        }
                    }
                    return ret;
                }
            }

            /// <summary>
            /// Same test as UseUserDeliveryAddress applied to the invoice address; free-text
            /// invoice addresses never count, because their ForeignTable is always set.
            /// </summary>
            public bool UseUserInvoiceAddress
        {
                get
                {
                    bool ret = false;
                    if (InvoiceAddress != null)
                    {
                        if (InvoiceAddress.ForeignTable == null || InvoiceAddress.ForeignTable == "")
                        {
                            ret = true;
                        }
                    }
                    return ret;
                }
            }

        /// <summary>
        /// Delivery counterpart of v3InvoiceAddressObject. It parses v3DeliveryAddress into Line1
        /// to County and a postcode with the same rules and caches the result.
        /// </summary>
        public TAddress v3DeliveryAddressObject
            {
                get
                {
                    if (!v3DeliveryAddressObject_CACHED)
                    {
                        _v3DeliveryAddressObject = new TAddress();
                        _v3DeliveryAddressObject.ForeignTable = TCompany.DatabaseTableName;
                        _v3DeliveryAddressObject.Description = "";

                        if (_DeliveryAddress != null)
                        {
                            _v3DeliveryAddressObject.Description = _DeliveryAddress.Description;
                        }

                        // Same parsing as the invoice address: strip CR, split on LF, take the
                        // postcode only at a positive index and skip lines equal to it.
                        string[] addressLines = v3DeliveryAddress.Replace("\r", "").Split('\n');
                        int postcodeIndex = AddressValidation.ValidUkPostCodeIndex(addressLines);
                        string postcode = "";
                        try
                        {
                            if (postcodeIndex > 0)
                                postcode = addressLines[postcodeIndex];
                        }
                        catch { }
                        _v3DeliveryAddressObject.Postcode = postcode;
                        int lineNumber = 0;
                        foreach (string line in addressLines)
                        {
                            if (postcode == "" || line != postcode)
                            {
                                if (lineNumber == 0)
                                {
                                    _v3DeliveryAddressObject.Line1 = line;
                                }
                                else if (lineNumber == 1)
                                {
                                    _v3DeliveryAddressObject.Line2 = line;
                                }
                                else if (lineNumber == 2)
                                {
                                    _v3DeliveryAddressObject.Line3 = line;
                                }
                                else if (lineNumber == 3)
                                {
                                    _v3DeliveryAddressObject.Town = line;
                                }
                                else if (lineNumber == 4)
                                {
                                    _v3DeliveryAddressObject.County = line;
                                }
                                else if (lineNumber == 5)
                                {
                                    // As with the invoice address, the sixth remaining line
                                    // becomes the postcode only when none was found.
                                    if (postcode == null || postcode == "")
                                    {
                                        _v3DeliveryAddressObject.Postcode = line;
                                    }
                                }
                                lineNumber++;
                            }
                        }

                        v3DeliveryAddressObject_CACHED = true;
                    }

                    return _v3DeliveryAddressObject;
                }
            }

            /// <summary>
            /// Delivery address in single-line form for reports, or an empty string when there is
            /// none.
            /// </summary>
            [GarroraReportOptions(true, false, "Delivery Address (including description)")]
            public string DeliveryAddressAndDesc
            {
                get
                {
                    if (DeliveryAddress != null)
                        return DeliveryAddress.ToString(eAddressFormat.SingleLine,true);

                    return "";
                }
            }

            /// <summary>
            /// Only the description of the delivery address, so for a free-text address it is the
            /// stored record's description or an empty string.
            /// </summary>
            [GarroraReportOptions(true, false, "Delivery Address Description")]
            public string DeliveryAddressDesc
            {
                get
                {
                    if (DeliveryAddress != null)
                        return DeliveryAddress.Description;

                    return "";
                }
            }

            /// <summary>
            /// Delivery address with the same rules as InvoiceAddress: it is loaded once from
            /// _DeliveryAddressID, and non-empty v3DeliveryAddress text takes precedence over the
            /// record.
            /// </summary>
            [GarroraReportOptions(true, true, "Delivery Address")]
            [CallListAccessible("Delivery Address")]
            [Garrora.Attributes.ObjectTree("Delivery Address", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]

            public TAddress DeliveryAddress
            {
                get
                {                    
                    if (!DeliveryAddress_CACHED)
                    {
                        // This reads the backing field _DeliveryAddressID, whereas the invoice
                        // address reads its ID through the InvoiceAddressID property.
                        if (_DeliveryAddressID > 0)
                        {
                            _DeliveryAddress = new TAddress(_DeliveryAddressID, eReadOptions.Any_USE_WITH_CARE);
                            _DeliveryAddress.ParentObject = this;
                        }
                        else
                        {
                            _DeliveryAddress = null;
                        }
                        DeliveryAddress_CACHED = true;
						
                    }
					// Checked on every read, after the record is cached.
					if (v3DeliveryAddress != null && v3DeliveryAddress != "")
                    {
                        return v3DeliveryAddressObject;
                    }
                    return _DeliveryAddress;
                }
                // Setting null stores -1 as the ID. Any assignment clears v3DeliveryAddress so the
                // assigned record is what later reads return.
                set
                {
                    DeliveryAddress_CACHED = true;
                    _DeliveryAddress = value;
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

            /// <summary>
            /// Rate between the invoice currency and the base used by the native-currency totals
            /// below.
            /// </summary>
            public Decimal ExchangeRate
            {
                get
                {
                    return _ExchangeRate;
                }
                set
                {
                    // The value is stored only if propertyChangeChecks allows the change, so a
                    // refused change leaves both the rate and its date as they were.
                    if (propertyChangeChecks(this, _ExchangeRate, value, "ExchangeRate"))
                    {
                        _ExchangeRate = value;
                        // Each accepted rate change stamps today's date as the rate date.
                        ExchangeRateDate = DateTime.Today;
                        // GetCurrentMethod().Name inside a setter gives the accessor name,
                        // set_ExchangeRate, not the plain property name.
                        afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                    }
                }
            }
            /// <summary>
            /// Read-only here; within this file _CurrencyID is written by the Currency setter.
            /// </summary>
            public Int32 CurrencyID
            {
                get
                {
                    return _CurrencyID;
                }
            }

        /// <summary>
        /// ISO code A of the invoice currency, or an empty string when Currency returns null.
        /// </summary>
        public string CurrencyISOCODEA
            {
                get
                {
                    if (Currency == null)
                        return "";

                    return Currency.ISOCODEA;
                }
            }

            /// <summary>
            /// Invoice currency, resolved from _CurrencyID through TCurrency.GetCurrencyOrDefault
            /// on each read and not cached here.
            /// </summary>
            public TCurrency Currency
            {
                get
                {
                    return TCurrency.GetCurrencyOrDefault(_CurrencyID);
                }
                // Copies the currency's ID, current exchange rate and rate date straight into the
                // fields. The ExchangeRate setter's checks and its today stamp do not run, so the
                // rate date is the currency's own RateDate.
                set
                {
                    _CurrencyID = value.ID;
                    _ExchangeRate = value.ExchangeRate;
                    _ExchangeRateDate = value.RateDate;
                    afterPropertyChanged(System.Reflection.MethodBase.GetCurrentMethod().Name);
                }
            }

        #endregion
            // Private variables
            private decimal GetNextItemOrderAboveItem(TInvoiceItem item, TInvoiceItem ignoreItem, List<TInvoiceItem> items)
            {
                // To get here we have chosen to insert above item.
                decimal currentFurthestItem = 0;
                // Finds the greatest ItemOrder below the target item, excluding ignoreItem. It
                // scans every loaded item, including those deleted in memory, and starts from 0
                // when none is lower.
                foreach (TInvoiceItem eachItem in _Items_IncludingDeleted)				
                {                    
                    // Extra checks - we need to search for the item that is
                    // 1. less than/above the item we are inserting
                    // 2. greater than any other item we have found in our search
                    // 3. if ignoreItem is passed, do not include this one in the search.
                    if (eachItem.ItemOrder < item.ItemOrder && eachItem.ItemOrder > currentFurthestItem && (ignoreItem == null || (ignoreItem != null && ignoreItem != eachItem)))
                    {
                        currentFurthestItem = eachItem.ItemOrder;
                    }
                }

                // The new order is the midpoint of that gap. With orders 1, 2 and 3, inserting
                // above 3 gives 2 + (3-2)/2 = 2.5, and inserting above 1 gives 0 + 1/2 = 0.5.
                decimal findTheGap = item.ItemOrder - currentFurthestItem;
                return currentFurthestItem + (findTheGap / 2);

                
            }

            /// <summary>
            /// Returns one more than the ceiling of the highest ItemOrder among all loaded items
            /// except ignoreItem, deleted ones included. Orders 1 and 2.5 give ceil(2.5)+1 = 4, and
            /// an empty list gives 1. Orders at or below zero never raise the result above 1.
            /// </summary>
            private int GetNextItemOrder(TInvoiceItem ignoreItem)
            {
                decimal next = 0;
                foreach (TInvoiceItem item in _Items_IncludingDeleted)
                {
                    if (ignoreItem == null || (ignoreItem != null && item != ignoreItem))
                    {
                        // We are going to use a decimal for the item order so that it can be half way between two items, and 
                        // recalculated properly is altered.
                        if (item.ItemOrder > next)
                            next = item.ItemOrder;
                    }
                }

                // We just want to round it up now
                return Convert.ToInt32(Math.Ceiling(next)) + 1;
            }
            /// <summary>
            /// Exposes the invoice number as the item number for IHasItemNumber.
            /// </summary>
            public int ItemNumber
            {
                get
                {
                    return InvoiceNumber;
                }
            }

            #region IHasItems Members           

            /// <summary>
            /// The itemType argument is not used; the item is cast with 'as' and passed to the
            /// TInvoiceItem overload with default placement and renumbering.
            /// </summary>
            public bool AddItem(Garrora.Interfaces.IItem item, eItemType itemType)
            {
                TInvoiceItem invoiceItem = item as TInvoiceItem;
                return AddItem(invoiceItem);
            }

            /// <summary>
            /// Same path as AddItem(IItem, eItemType), so the defaults applied there, such as
            /// markup and nominal codes, are applied here as well.
            /// </summary>
            public bool AddItemWithoutDefaults(Garrora.Interfaces.IItem item, eItemType itemType)
            {
                TInvoiceItem invoiceItem = item as TInvoiceItem;
                return AddItem(invoiceItem);
            }

            /// <summary>
            /// Appends at the end of the order and then renumbers.
            /// </summary>
            public bool AddItem(TInvoiceItem item)
            {
                 return AddItem(item, null, null);
            }

            /// <summary>
            /// Inserts above insertAboveItem when it is given, otherwise appends, and then
            /// renumbers.
            /// </summary>
            public bool AddItem(TInvoiceItem item, TInvoiceItem insertAboveItem, List<TInvoiceItem> items)
            {
                return AddItem(item, insertAboveItem, items, true);
            }

            /// <summary>
            /// Full add path: privilege check, lock, attach, default markup, ordering and nominal
            /// codes, then optional renumbering. It returns false without changing anything when
            /// the privilege check fails or the lock is not obtained.
            /// </summary>
            public bool AddItem(TInvoiceItem item, TInvoiceItem insertAboveItem, List<TInvoiceItem> items, bool normaliseItemOrder)
            {
                if (!CheckPrivilgesOnPropertyChange(this, "AddItem", item))
                    return false;

                bool added = false;
                // The item is changed only when Lock succeeds; otherwise the method returns false
                // with the item untouched.
                if (Lock(false))
                {
                    // The parent is set before Add so the item is attached to this invoice when it
                    // is marked as added and changed.
                    item.ParentObject = this;
                    item.Add();
                    item.SomethingChanged = true;
                    // Only material items take the company's markup/discount, and only when a
                    // company is loaded.
                    if (Company != null && item.ItemType == eItemType.Material)
                    {
                        item.Markup = Company.MarkupDiscount;
                    }
                    // The item joins the cached list before its order is computed. The order
                    // helpers therefore see it, so the new item itself is passed as the one to
                    // ignore.
                    Items_IncludingDeleted.Add(item);

                    // With insertAboveItem the order falls halfway below that item, for example
                    // 2.5; otherwise it goes past the current maximum, for example 4 after 1 to 3.
                    if (insertAboveItem != null)
                        item.ItemOrder = GetNextItemOrderAboveItem(insertAboveItem, item, items);
                    else
                        item.ItemOrder = GetNextItemOrder(item);

                    // Sage 200 codes, with cost centre and department, are used only when accounts
                    // integration is enabled and the provider is Sage200. Xero is chosen by
                    // provider alone, and any other case gets the SageL50 general sales nominal.
                    if (Settings.Accounts.EnableAccountsIntegration && Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Sage200)
                    {
                        item.SageNominalCode = Settings.Accounts.Sage200.GeneralSalesNominal;
                        item.Sage200CostCentre = Settings.Accounts.Sage200.GeneralSalesNominalCC;
                        item.Sage200Dept = Settings.Accounts.Sage200.GeneralSalesNominalDept;
                    }
                    else if (Settings.Accounts.Provider == Garrora.Accounting.AccountsProvider.Xero)
                    {
                        item.SageNominalCode = Settings.Accounts.Xero.GeneralSalesNominal;
                    }
                    else
                    {
                        item.SageNominalCode = Settings.Accounts.SageL50.GeneralSalesNominal;
                    }

                    added = true;
                    // Renumbering turns a fractional insert into whole numbers. Orders 1, 2, 2.5
                    // and 3 become 1, 2, 3 and 4.
                    if (normaliseItemOrder)
                        NormaliseItemOrder();
                }
                return added;
            }

            /// <summary>
            /// Renumbers live items 1, 2, 3 and so on in their current ItemOrder sequence. Items
            /// deleted in memory keep their old orders, which GetNextItemOrder still takes into
            /// account.
            /// </summary>
            private void NormaliseItemOrder()
            {
                List<TInvoiceItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                // List.Sort is not stable, so items that share the same ItemOrder may come out in
                // either order.
                items.Sort(delegate(TInvoiceItem a, TInvoiceItem b)
                {
                    return a.ItemOrder.CompareTo(b.ItemOrder);
                }
                );
                decimal itemOrder = 1;
                foreach (TInvoiceItem item in items)
                {
                    item.SetItemOrder(itemOrder);
                    itemOrder++;
                }
            }

            /// <summary>
            /// Stored tax formatted with the invoice currency's display format.
            /// </summary>
            [GarroraReportOptions(true, false, "Tax")]
            public string TotalTaxStoredFormatted
            {
                get
                {
                    return TotalTaxStored.ToString(this.Currency.DisplayFormat);
                }
            }
            /// <summary>
            /// Stored domestic reverse charge amount formatted with the currency's display format.
            /// </summary>
            [GarroraReportOptions(true, false, "Domestic Reverse Charge")]
            public string TotalDRCStoredFormatted
            {
                get
                {
                    return TotalDRCStored.ToString(this.Currency.DisplayFormat);
                }
            }
            /// <summary>
            /// Tax total as held in the field, not recomputed from the items; compare
            /// TotalTaxCalculated.
            /// </summary>
            public decimal TotalTaxStored
            {
                get
                {
                    return _TotalTaxStored;
                }
            }
            /// <summary>
            /// Domestic reverse charge total as held in the field; TotalDRCCalculated recomputes it
            /// from the items.
            /// </summary>
            public decimal TotalDRCStored
            {
                get
                {
                    return _TotalDRCStored;
                }
            }
            /// <summary>
            /// Computes carriage tax and DRC at 6 decimal places, kept unrounded for the calculated
            /// totals, and rounds the public amounts to 2 places. Carriage 10.03 at 20% gives 2.006
            /// unrounded and 2.01 rounded.
            /// </summary>
            private void RecalcCarriageTax()
            {
                _CarriageTaxAmountNotRounded = Garrora.Utilities.Rounding.Round(this.Carriage * this.CarriageTaxRate / 100, 6);
                _CarriageDRCAmountNotRounded = Garrora.Utilities.Rounding.Round(this.Carriage * this.CarriageDRCRate / 100, 6);
                this.CarriageTaxAmount = Garrora.Utilities.Rounding.Round(_CarriageTaxAmountNotRounded, 2);
                this.CarriageDRCAmount = Garrora.Utilities.Rounding.Round(_CarriageDRCAmountNotRounded, 2);
            }
            /// <summary>
            /// DRC over carriage and the live items, rounded once to 2 places at the end.
            /// </summary>
            public decimal TotalDRCCalculated
            {
                get
                {
                    List<TInvoiceItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                    decimal DRCAmount = new decimal();


                    // RoundItemTax chooses between adding each part's 2-place amount and adding
                    // the 6-place amounts, which changes the pennies. For example, three lines of
                    // 0.333333 sum to 0.99 when rounded per line, but 0.999999 rounds to 1.00 when
                    // summed first.
                    if (RoundItemTax)
                        DRCAmount += CarriageDRCAmount;
                    else
                        DRCAmount += CarriageDRCAmountNotRounded;

                    foreach (TInvoiceItem item in items)
                    {
                        if (RoundItemTax)
                            DRCAmount += item.DRCAmount;
                        else
                            DRCAmount += item.DRCAmountNotRounded;
                    }
                    return Garrora.Utilities.Rounding.Round(DRCAmount, 2);
                }
            }
            /// <summary>
            /// Tax over carriage and the live items, using the same RoundItemTax choice as
            /// TotalTaxCalculated, with one final rounding to 2 places.
            /// </summary>
            public decimal TotalTaxCalculated
            {
                get
                {
                    List<TInvoiceItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                    decimal TaxAmount = new decimal();


                    // When RoundItemTax is set, carriage is added at its 2-place amount; otherwise
                    // at the 6-place amount from RecalcCarriageTax.
                    if (RoundItemTax)
                        TaxAmount += CarriageTaxAmount;
                    else
                        TaxAmount += CarriageTaxAmountNotRounded;

                    foreach (TInvoiceItem item in items)
                    {                        
                        if (RoundItemTax)
                            TaxAmount += item.TaxAmount;
                        else
                            TaxAmount += item.TaxAmountNotRounded;
                    }
                    return Garrora.Utilities.Rounding.Round(TaxAmount, 2);
                }
            }

            /// <summary>
            /// Stored nett converted from the invoice currency and rate into the default currency
            /// at its current rate.
            /// </summary>
            [Garrora.Attributes.ObjectTree("Nett (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat=GarroraReportOptions.eDisplayFormat.Money)]
            [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Nett (Native)")]
            [GarroraReportOptions(true, true, "Nett (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
            public decimal TotalNettStoredNativeCurrency
            {
                get
                {
                    return Utils.ConvertBetweenExchangeRates(TotalNettStored, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
            }

            /// <summary>
            /// Calculated item cost converted from the invoice currency into the default currency.
            /// Cost excludes carriage.
            /// </summary>
            [Garrora.Attributes.ObjectTree("Cost (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
            [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Cost (Native)")]
            [GarroraReportOptions(true, true, "Cost (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
            public decimal TotalCostCalculatedNativeCurrency
            {
                get
                {
                    return Utils.ConvertBetweenExchangeRates(TotalCostCalculated, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
            }
            /// <summary>
            /// Pass-through of the native nett for the invoice/credit list.
            /// </summary>
            public decimal TotalNettStoredNativeCurrency_ForInvoiceCreditList
            {
                get
                {
                    return TotalNettStoredNativeCurrency;
                }
            }

            /// <summary>
            /// Stored tax converted into the default currency.
            /// </summary>
            [Garrora.Attributes.ObjectTree("Tax (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
            [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Tax (Native)")]
            [GarroraReportOptions(true, false, "Tax (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
            public decimal TotalTaxStoredNativeCurrency
            {
                get
                {
                    return Utils.ConvertBetweenExchangeRates(TotalTaxStored, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
            }

            /// <summary>
            /// Stored domestic reverse charge converted into the default currency.
            /// </summary>
            [Garrora.Attributes.ObjectTree("Domestic Reverse Charge (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
            [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Domestic Reverse Charge (Native)")]
            [GarroraReportOptions(true, false, "Domestic Reverse Charge (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
            public decimal TotalDRCStoredNativeCurrency
            {
                get
                {
                    return Utils.ConvertBetweenExchangeRates(TotalDRCStored, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
            }

            /// <summary>
            /// Pass-through of the native tax for the invoice/credit list.
            /// </summary>
            public decimal TotalTaxStoredNativeCurrency_ForInvoiceCreditList
            {
                get
                {
                    return TotalTaxStoredNativeCurrency;
                }
            }

            /// <summary>
            /// Stored gross, nett plus tax, converted into the default currency.
            /// </summary>
            [Garrora.Attributes.ObjectTree("Gross (Native)", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
            [Garrora.Attributes.PCNCalculatedProperty(typeof(decimal), GarroraReportOptions.eDisplayFormat.Money, "Gross (Native)")]
            [GarroraReportOptions(true, false, "Gross (Native)", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
            public decimal TotalGrossStoredNativeCurrency
            {
                get
                {
                    return Utils.ConvertBetweenExchangeRates(TotalGrossStored, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
            }

            /// <summary>
            /// Pass-through of the native gross for the invoice/credit list.
            /// </summary>
            public decimal TotalGrossStoredNativeCurrency_ForInvoiceCreditList
            {
                get
                {
                    return TotalGrossStoredNativeCurrency;
                }
            }

            /// <summary>
            /// Stored gross formatted with the invoice currency's display format.
            /// </summary>
            public string TotalGrossStoredFormatted
            {
                get
                {
                    return TotalGrossStored.ToString(this.Currency.DisplayFormat);
                }
            }
            /// <summary>
            /// Gross is stored nett plus stored tax; the domestic reverse charge is not added.
            /// </summary>
            public decimal TotalGrossStored
            {
                get
                {
                    return _TotalNettStored + _TotalTaxStored;
                }
            }

            /// <summary>
            /// Stored nett formatted with the invoice currency's display format.
            /// </summary>
            public string TotalNettStoredFormatted
            {
                get
                {
                    return TotalNettStored.ToString(this.Currency.DisplayFormat);
                }
            }
            public decimal TotalNettStored
            {
                get
                {
                    return _TotalNettStored;
                }
            }

            /// <summary>
            /// Commissionable amount converted into the default currency.
            /// </summary>
            [Garrora.Attributes.ObjectTree("Subject to commission", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2, DisplayFormat = GarroraReportOptions.eDisplayFormat.Money)]
            [GarroraReportOptions(true, false, "Subject to commission", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
            public decimal TotalSubjectToCommissionNativeCurrency
            {
                get
                {
                    return Utils.ConvertBetweenExchangeRates(TotalSubjectToCommission, CurrencyID, ExchangeRate, TCurrency.DefaultCurrency.ID, TCurrency.DefaultCurrency.ExchangeRate);
                }
            }

            /// <summary>
            /// For a commissioned invoice this is the stored nett less carriage, for example 500
            /// nett with 20 carriage gives 480; otherwise it is 0.
            /// </summary>
            public decimal TotalSubjectToCommission
            {
                get
                {
                    if (this.Commissioned)
                    {
                        return this.TotalNettStored - this.Carriage;                        
                    }
                    return 0;
                }
            }

            /// <summary>
            /// Recomputes both nett and tax from the current items, so it can differ from
            /// TotalGrossStored until the stored fields are updated.
            /// </summary>
            public decimal TotalGrossCalculated
            {
                get
                {
                    return TotalNettCalculated + TotalTaxCalculated;
                }
            }

            /// <summary>
            /// Sum of CostTotal over the live items; unlike the nett total, carriage is not added.
            /// </summary>
            public decimal TotalCostCalculated
            {
                get
                {
                    List<TInvoiceItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                    decimal Total = new decimal();

                    foreach (TInvoiceItem item in items)
                    {
                        Total += item.CostTotal;
                    }
                    return Total;
                }
            }

            public decimal TotalNettCalculated
            {
                get
                {
                    List<TInvoiceItem> items = Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
                    decimal Total = new decimal();

                    foreach (TInvoiceItem item in items)
                    {
                        Total += item.Total;
                    }
                    // Reading this property also writes the result into _TotalNettCalculated.
                    _TotalNettCalculated = Total + this.Carriage;
                    return _TotalNettCalculated;
                }
            }

            #endregion


            /// <summary>
            /// Live items copied into a new list sorted by GroupAndItemOrder. Reordering the copy
            /// leaves the cache alone, but the item objects are shared.
            /// </summary>
            public List<TInvoiceItem> Items_OrderedByGroup
            {
                get
                {
                    List<TInvoiceItem> ret = new List<TInvoiceItem>(Items);
                    ret.Sort(delegate(TInvoiceItem a, TInvoiceItem b)
                    {
                        return a.GroupAndItemOrder.CompareTo(b.GroupAndItemOrder);
                    }
                    );
                    return ret;
                }
            }
            /// <summary>
            /// Live items copied and sorted by ItemOrder, without renumbering them.
            /// </summary>
            public List<TInvoiceItem> Items_OrderedByItemOrder
            {
                get
                {
                    List<TInvoiceItem> ret = new List<TInvoiceItem>(Items);
                    ret.Sort(delegate(TInvoiceItem a, TInvoiceItem b)
                    {
                        return a.ItemOrder.CompareTo(b.ItemOrder);
                    }
                    );
                    return ret;
                }
            }

            /// <summary>
            /// Items not deleted in memory. FindAll builds a new list on each read, so adding to or
            /// removing from it does not change the invoice; use AddItem instead.
            /// </summary>
            [Garrora.Attributes.ObjectTree("Items", "", Garrora.Attributes.ObjectTreeAttribute.ePurpose.Office365Event | Garrora.Attributes.ObjectTreeAttribute.ePurpose.JobDetailsToInvoice | Attributes.ObjectTreeAttribute.ePurpose.PropertyChangeNotificationsV2)]
            public List<TInvoiceItem> Items
        {
            get
            {
                    return Items_IncludingDeleted.FindAll(o => !o.InMemoryDeleted);
            }
        }
		
			/// <summary>
			/// Every item row for this invoice, including those flagged InMemoryDeleted, loaded
			/// once through TInvoiceItem.GetList. The other item views and totals here are built
			/// from this cached list.
			/// </summary>
			public List<TInvoiceItem> Items_IncludingDeleted
			{
				get
				{
					// Called on every read, cached or not, with the cache state and the invoice
					// ID.
					Utils.DebugGetter(Items_IncludingDeleted_CACHED, _ID, "TInvoice.Items_IncludingDeleted");
					if (!Items_IncludingDeleted_CACHED)
					{
						_Items_IncludingDeleted = TInvoiceItem.GetList(this);
						Items_IncludingDeleted_CACHED = true;
					}
					return _Items_IncludingDeleted;
				}
			}

            public List<Garrora.Interfaces.IMaterialItem> Materials_As_IMaterialItem
            {
                get
                {
                    return Items.Cast<Garrora.Interfaces.IMaterialItem>().ToList();
                }
            }

            public List<Garrora.Interfaces.IHasProduct> Materials_AS_IHasProduct
            {
                get
                {
                    return Items.Cast<Garrora.Interfaces.IHasProduct>().ToList();
                }
            }

        #region Constructors

        /// <summary>
        /// A new invoice with ID -1 and no read options, so no database read takes place.
        /// </summary>
        public TInvoice()
            : this(-1, eReadOptions.none)
        {
        }
            /// <summary>
            /// A positive ItemID loads the invoice from the database. A zero or negative ID leaves
            /// a blank object with its table name set.
            /// </summary>
            public TInvoice(int ItemID, eReadOptions opt)
                : base(ItemID, opt)
            {
                // The table name is set before ReadDatabase so the read targets the invoice table.
                _databaseTableName = DatabaseTableName;

                if (ItemID > 0)
                {
                    ReadDatabase();
                }
            }

            #endregion

		private string _TaxLabelPrint = string.Empty;			
	}
}
