/*
 * Turns import rows, each a dictionary of column name to value, into quotes with one line item per
 * row. ProcessImportDictionary first asks QuoteForDictionary for the row's quote. That method
 * resolves the customer by the chosen link field and rejects rows that clash with an active quote
 * already in the database. It reuses a quote created earlier in the same run when the duplicate
 * field value and customer match. The row's item columns are then parsed into a TQuoteItem by item
 * type and attached to that quote. Quotes are collected in _quotesInMemory for SaveSpecific,
 * CancelSpecific and TotalRecords, and problems are reported through AddWarning against
 * CurrentRecord rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Garrora.Data;
using Garrora.Search;
using Garrora.Data.X;
using Garrora.Utilities;

namespace Garrora.CSV
{
    /// <summary>
    /// Importer whose record type is TQuote; one quote can collect many rows, so the number of
    /// records and the number of rows can differ.
    /// </summary>
    public class TQuoteImport : TImportBase<TQuote>
    {
        /// <summary>
        /// Every quote created during this import, in creation order; it drives same-run duplicate
        /// matching, saving, cancelling and the record count.
        /// </summary>
        private readonly List<TQuote> _quotesInMemory;
        private readonly List<TQuoteItem> _quoteItemsInMemory;
        /// <summary>
        /// Engineer contacts, filled lazily the first time a Time row is seen; an empty list
        /// triggers another load, so with no engineers in the database every Time row queries
        /// again.
        /// </summary>
        private readonly List<XContact> _engineersInMemory;
        /// <summary>
        /// Shared across the whole import rather than per quote, and bumped for every row that
        /// reaches item creation, including rows whose item type is rejected; rows for quotes A, B,
        /// A give A's items the orders 1 and 3.
        /// </summary>
        private int _itemOrderCounter;

        /// <summary>
        /// Field initialisers run once when the importer is built, so statuses or categories added
        /// while an import is running are not seen; the warnings in StatusForValue and
        /// CategoryForValue tell the user to restart for that reason.
        /// </summary>
        private List<TClassification> categories = TClassification.GetChildList("Quote Category");
        private List<TClassification> statuses = TClassification.GetChildList("Quote Status");

        public TQuoteImport() : base()
        {
            // LinkersInMemory and ClassificationsInMemory are inherited; they are given fresh
            // lists here alongside this class's own collections.
            LinkersInMemory = new List<TLinker>();
            _quotesInMemory = new List<TQuote>();
            _quoteItemsInMemory = new List<TQuoteItem>();
            _engineersInMemory = new List<XContact>();
            ClassificationsInMemory = new List<TClassification>();
            _itemOrderCounter = 0;
        }

        /// <summary>
        /// Each get builds a new list; QuoteForDictionary compares ImportOptions.LinkBy to these
        /// descriptions by exact string equality, so renaming one breaks the match.
        /// </summary>
        public override List<LinkFieldInfo> LinkFields => new List<LinkFieldInfo>()
        {
            new LinkFieldInfo() { Description = "Customer" },
            new LinkFieldInfo() { Description = "Account Code", Default = true },
        };

        /// <summary>
        /// The descriptions must match the strings compared against ImportOptions.DuplicateField in
        /// QuoteForDictionary, where they decide which reference groups rows into one quote.
        /// </summary>
        public override List<DuplicateFieldInfo> DuplicateFields => new List<DuplicateFieldInfo>()
        {
            new DuplicateFieldInfo() { Description = "Our Ref", Default = true },
            new DuplicateFieldInfo() { Description = "Customer Ref" },
        };

        /// <summary>
        /// Returns null when no quote could be resolved, and the row is then skipped. Otherwise it
        /// returns the row's quote, which may be the same instance returned for an earlier row.
        /// Every row that gets a quote produces exactly one item, including rows with an invalid
        /// item type.
        /// </summary>
        public override TQuote ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            TQuote quote = QuoteForDictionary(dictionary);
            if (quote == null) { return null; }

            // Quote Items, this is only done for Quotes at the moment!
            var item = new TQuoteItem();
            // The item is prepared and added before its parent and quote ID are assigned, and it
            // is updated only after all type-specific columns are applied.
            item.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            item.Add();
            item.ParentObject = quote;
            item.QuoteID = quote.ID;
            _itemOrderCounter++;
            item.ItemOrder = _itemOrderCounter;

            //Description
            if (CheckDictionaryForNotNullKey(dictionary, "Description"))
            {
                item.Description = ValueForKey(dictionary, "Description");
            }
            
            //Date
            item.ItemDate = quote.QuoteDate;
            // The item date starts as the quote date and is replaced only when the column parses
            // to a date, so an unreadable value silently keeps the quote date.
            if (CheckDictionaryForNotNullKey(dictionary, "Item Date"))
            {
                string itemDate = ValueForKey(dictionary, "Item Date");
                DateTime? itemDateTime = SetSafeDateForValue(itemDate);
                if (itemDateTime != null)
                    item.ItemDate = itemDateTime.Value;
            }

            //GroupID
            if (CheckDictionaryForNotNullKey(dictionary, "Group"))
            {
                string groupDesc = ValueForKey(dictionary, "Group");
                // Groups are matched by exact, case-sensitive Description among the quote's
                // existing groups; rows naming "Labour" share one group, while "labour" creates a
                // second one.
                var group = quote.ItemGroups.FirstOrDefault(o => o.Description == groupDesc);
                if (group == null)
                {
                    group = quote.AddItemGroup();
                    group.Description = groupDesc;
                }
                item.GroupID = group.ID;
            }

            // Stays empty when the column is missing or blank, which then fails the enum check
            // below and rejects the item.
            var itemType = "";
            if (CheckDictionaryForNotNullKey(dictionary, "Item Type"))
                itemType = ValueForKey(dictionary, "Item Type");

            //Item Type
            if (Enum.IsDefined(typeof(eItemType), itemType))
            {
                itemType = itemType.ToUpper();
                switch (itemType)
                {
                    case "TIME":
                        item.ItemType = eItemType.Time;
                        
                        // An explicit Tax Code column wins; otherwise the labour tax code from
                        // Settings is converted to text and resolved through the same
                        // TaxCodeForValue lookup.
                        if (CheckDictionaryForNotNullKey(dictionary, "Tax Code"))
                        {
                            var taxID = TaxCodeForValue(ValueForKey(dictionary, "Tax Code"));
                            item.TaxCodeID = taxID;
                        }
                        else
                        {
                            //Set taxID to Labour Tax Code in Settings
                            item.TaxCodeID = TaxCodeForValue(Settings.Tax.LabourTaxCode.ToString());
                        }

                        //Get Engineers into memory
                        if (_engineersInMemory.Count() == 0)
                            LoadEngineersIntoMemory();

                        // A blank or missing Engineer column leaves ContactID untouched without a
                        // warning; only a name that matches no one produces a warning.
                        if (CheckDictionaryForNotNullKey(dictionary, "Engineer"))
                        {
                            var engineerName = ValueForKey(dictionary, "Engineer");
                            // Matches on FirstName, one space and Surname, compared exactly; when
                            // several engineers share that name the first one returned by the
                            // search is used.
                            var xEngineer = _engineersInMemory.FindAll(x => (x.FirstName + " " + x.Surname) == engineerName);
                            if (xEngineer.Count() > 0)
                            {
                                item.ContactID = xEngineer[0].ID;
                            }
                            else
                            {
                                AddWarning(string.Format("Couldn't find Engineer '{0}' in the database", engineerName), "No engineer set for time item");
                            }
                        }
                        // Date/Time
                        item.StartTime = item.ItemDate;
                        // Start and end are both set to the item date, so they are equal; any time
                        // of day comes only from the parsed Item Date or the quote date.
                        item.EndTime = item.ItemDate;

                        // Each of the following columns is optional and leaves the item's existing
                        // value when absent. Durations and mileage go through
                        // SetSafeDecimalForValue, while rates go through
                        // SetSafeRateDecimalForValue.
                        if (CheckDictionaryForNotNullKey(dictionary, "Hours Duration Decimal"))
                            item.HoursDurationDecimal = SetSafeDecimalForValue(ValueForKey(dictionary, "Hours Duration Decimal"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Cost Rate Decimal"))
                            item.CostRate_Rate = SetSafeRateDecimalForValue(ValueForKey(dictionary, "Cost Rate Decimal"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Charge Rate Decimal"))
                            item.ChargeOutRate_Rate = SetSafeRateDecimalForValue(ValueForKey(dictionary, "Charge Rate Decimal"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Travel Duration Decimal"))
                            item.TravelTimeDecimal = SetSafeDecimalForValue(ValueForKey(dictionary, "Travel Duration Decimal"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Travel Cost Rate Decimal"))
                            item.TravelCostRate_Rate = SetSafeRateDecimalForValue(ValueForKey(dictionary, "Travel Cost Rate Decimal"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Travel Charge Rate Decimal"))
                            item.TravelChargeOutRate_Rate = SetSafeRateDecimalForValue(ValueForKey(dictionary, "Travel Charge Rate Decimal"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Mileage"))
                            item.Mileage = SetSafeDecimalForValue(ValueForKey(dictionary, "Mileage"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Mileage Cost Rate Decimal"))
                            item.MileageCostRate_Rate = SetSafeRateDecimalForValue(ValueForKey(dictionary, "Mileage Cost Rate Decimal"));

                        //Bad Garrora spelling need to add both options (Charge not Charg)
                        if (CheckDictionaryForNotNullKey(dictionary, "Mileage Charg Rate Decimal"))
                            item.MileageChargeOutRate_Rate = SetSafeRateDecimalForValue(ValueForKey(dictionary, "Mileage Charg Rate Decimal"));
                        // Both spellings are checked in this order, so when a row carries both,
                        // the correctly spelled column is applied last and wins.
                        if (CheckDictionaryForNotNullKey(dictionary, "Mileage Charge Rate Decimal"))
                            item.MileageChargeOutRate_Rate = SetSafeRateDecimalForValue(ValueForKey(dictionary, "Mileage Charge Rate Decimal"));

                        break;
                    case "MATERIAL":
                        item.ItemType = eItemType.Material;
                        // Material items carry no hours; quantity, price and cost describe them
                        // instead.
                        item.HoursDurationDecimal = 0;

                        // Without PartRef, price, cost, markup and tax are read from the row. With
                        // PartRef, those columns are ignored and the product record is used when
                        // one exists.
                        if (!CheckDictionaryForNotNullKey(dictionary, "PartRef"))
                        {
                            if (CheckDictionaryForNotNullKey(dictionary, "Price Each"))
                            {
                                var itemPrice = SetSafeDecimalForValue(ValueForKey(dictionary, "Price Each"));
                                // The price is rounded to the sell-price decimal places from
                                // Settings, and a warning reports both values when rounding
                                // changed it, for example 12.345 with two places. Price is set
                                // before Markup Discount is read because the markup rules below
                                // depend on it.
                                item.Price = Utilities.Rounding.Round(itemPrice, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);

                                if (item.Price != itemPrice)
                                {
                                    AddWarning($"{item.PartRef} 'Price Each' uses different number of decimal places to Settings", $"Price rounded from {itemPrice} to {item.Price}");
                                }
                            }

                            if (CheckDictionaryForNotNullKey(dictionary, "Cost Each"))
                            {
                                var itemCost = SetSafeDecimalForValue(ValueForKey(dictionary, "Cost Each"));
                                // Cost is rounded with the same sell-price decimal places setting
                                // as the price.
                                item.CostEach = Utilities.Rounding.Round(itemCost, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);

                                if (item.CostEach != itemCost)
                                {
                                    AddWarning($"{item.PartRef} 'Cost Each' uses different number of decimal places to Settings", $"Cost rounded from {itemCost} to {item.CostEach}");
                                }
                            }

                            if (CheckDictionaryForNotNullKey(dictionary, "Markup Discount"))
                            {
                                var markupDiscount = SetSafeDecimalForValue(ValueForKey(dictionary, "Markup Discount"));
                                // With a cost of 80, no price and a markup of 25, the price
                                // becomes 80 + 80 × 25 / 100 = 100, then rounded. A zero or
                                // missing cost, or a non-positive markup, means the column is
                                // ignored without a warning.
                                if (item.CostEach > 0 && item.Price == 0 && markupDiscount > 0)
                                {
                                    item.Markup = markupDiscount;
                                    item.Price = Utilities.Rounding.Round(item.CostEach + (item.CostEach * item.Markup / 100),
                                        Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                                }
                                else if (item.CostEach > 0 && item.Price > 0 && markupDiscount > 0)
                                {
                                    // When both cost and price are given, the markup is accepted
                                    // only if it equals the rounded implied percentage; cost 80
                                    // and price 100 imply (100 − 80) / 80 × 100 = 25, so 25 is
                                    // kept and 30 triggers the warning.
                                    if (markupDiscount == Utilities.Rounding.Round((item.Price - item.CostEach) / item.CostEach * 100,
                                        Settings.Products.RoundingCalculatedSellPriceDecimalPlaces))
                                    {
                                        item.Markup = markupDiscount;
                                    }
                                    else
                                    {
                                        AddWarning($"Cannot import 'Markup Discount' for {item.PartRef}, value is not correct for given cost and price", $"Cost and Price imported, 'Markup Discount' will be calculated on saving");
                                    }
                                }
                            }

                            // Same tax rule as Time items, but the fallback is the materials tax
                            // code from Settings.
                            if (CheckDictionaryForNotNullKey(dictionary, "Tax Code"))
                            {
                                var taxID = TaxCodeForValue(ValueForKey(dictionary, "Tax Code"));
                                item.TaxCodeID = taxID;
                            }
                            else
                            {
                                //Set taxID to Materials Tax Code in Settings
                                item.TaxCodeID = TaxCodeForValue(Settings.Tax.MaterialsTaxCode.ToString());
                            }
                        }
                        else
                        {
                            //Product Code attempt to find Product in Database
                            var value = ValueForKey(dictionary, "PartRef", true);
                            // A result above zero counts as found; the product is read with
                            // archived records allowed and applied to the item through
                            // TProduct.SelectProduct, and a warning notes that database values
                            // were used.
                            int productID = TProduct.GetIDForProductCode(value);
                            if (productID > 0)
                            {
                                AddWarning($"Product with Product Code '{ value }' found in database!", "Using Product information from database.");
                                TProduct product = new TProduct(productID, TBase.eReadOptions.Archived);
                                TProduct.SelectProduct(item, product, null);
                            }
                            else
                            {
                                // Only the part reference is recorded here, so price, cost and
                                // markup keep the item's defaults.
                                AddWarning($"Product with Product Code '{ value }' NOT found in database!", "Price, Cost and Markup/Discount will be blank for this item.");
                                item.PartRef = ValueForKey(dictionary, "PartRef", true);
                            }
                        }
                        // Commission and quantity are read for both material paths, after any
                        // product values have been applied.
                        if (CheckDictionaryForNotNullKey(dictionary, "Commission Rate"))
                            item.CommissionRate = SetSafeDecimalForValue(ValueForKey(dictionary, "Commission Rate"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Quantity"))
                            item.Quantity = SetSafeDecimalForValue(ValueForKey(dictionary, "Quantity"));

                        break;
                    case "MISC":
                        // Misc items take quantity, price, cost and tax from the row only; there
                        // is no product lookup and no markup handling.
                        item.ItemType = eItemType.Misc;

                        if (CheckDictionaryForNotNullKey(dictionary, "Quantity"))
                            item.Quantity = SetSafeDecimalForValue(ValueForKey(dictionary, "Quantity"));

                        if (CheckDictionaryForNotNullKey(dictionary, "Price Each"))
                        {
                            var itemPrice = SetSafeDecimalForValue(ValueForKey(dictionary, "Price Each"));
                            // Rounded with the same sell-price decimal places rule as material
                            // prices, warning when the value changes.
                            item.Price = Utilities.Rounding.Round(itemPrice, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                            if (item.Price != itemPrice)
                            {
                                AddWarning($"'Price Each' uses different number of decimal places to Settings", $"Price rounded from {itemPrice} to {item.Price}");
                            }
                        }

                        if (CheckDictionaryForNotNullKey(dictionary, "Cost Each"))
                        {
                            var itemCost = SetSafeDecimalForValue(ValueForKey(dictionary, "Cost Each"));
                            item.CostEach = Utilities.Rounding.Round(itemCost, Settings.Products.RoundingCalculatedSellPriceDecimalPlaces);
                            if (item.CostEach != itemCost)
                            {
                                AddWarning($"'Cost Each' uses different number of decimal places to Settings", $"Cost rounded from {itemCost} to {item.CostEach}");
                            }
                        }

                        // Same tax rule again, falling back to the misc tax code from Settings.
                        if (CheckDictionaryForNotNullKey(dictionary, "Tax Code"))
                        {
                            var taxID = TaxCodeForValue(ValueForKey(dictionary, "Tax Code"));
                            item.TaxCodeID = taxID;
                        }
                        else
                        {
                            //Set taxID to Misc Tax Code in Settings
                            item.TaxCodeID = TaxCodeForValue(Settings.Tax.MiscTaxCode.ToString());
                        }

                        // Misc items carry no hours, as with materials.
                        item.HoursDurationDecimal = 0;
                        break;
                    // Reached by an eItemType member whose name passes the check but is not one of
                    // the three handled here; such an item keeps only its description, date and
                    // group.
                    default:
                        break;
                }
            } else
            {
                // Execution continues after the warning, so the update and the attach to the quote
                // below still run for this cancelled item.
                item.Cancel();
                AddWarning($"'{itemType}' is not a valid Item Type", "Item not imported");
            }

            // Runs for every item, valid or cancelled, after all of its columns have been applied.
            item.Update();
            // HACK so we can linker->delete and deleted items should not show.
            quote.Items_IncludingDeleted.Add(item);

            // The same quote instance is handed back for every row that joins it.
            return quote;
        }

        /// <summary>
        /// Only ID, FullName, FirstName and Surname are requested, for contacts with the Engineer flag set.
        /// </summary>
        private void LoadEngineersIntoMemory()
        { 
            // A single criterion is sent to the contact search, and only the listed properties are
            // requested. Results are appended with AddRange, so the caller only invokes this while
            // the list is empty to avoid duplicates.
            var xc = new XContact();
            var propertyNames = new List<string>() { "ID", "FullName", "FirstName", "Surname" };
            TSearchCriteriaGroup isEngineer = new TSearchCriteriaGroup();
            isEngineer.Items.Add(new TSearchCriteriaItem("Engineer|(bool)|Contact|Engineer", eSearchOperator.EQUALS, true ));
            var theList = xc.GetList<XContact>(propertyNames, isEngineer, "", null);
            _engineersInMemory.AddRange(theList);
        }

        /// <summary>
        /// True only when the key exists and its value is not null, empty or whitespace. The
        /// ContainsKey test runs first, so ValueForKey is only consulted for present keys; any
        /// exception is rethrown unchanged.
        /// </summary>
        private bool CheckDictionaryForNotNullKey(Dictionary<string, string> d, string key_string)
        {
            try
            {
                if (d.ContainsKey(key_string) && !String.IsNullOrWhiteSpace(ValueForKey(d, key_string)))
                    return true;

                return false;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Steps run in a fixed order: resolve the company from the link field, look for a matching
        /// quote built earlier in this run, check the database for an active duplicate, and only
        /// then create and fill a new quote. On each rejection, CurrentRecord is pointed at a new
        /// TQuote that is never added, so AddWarning has a record to report against, and null is
        /// returned.
        /// </summary>
        private TQuote QuoteForDictionary(Dictionary<string, string> dictionary)
        {
            TQuote quote = null;

            // All four values are read up front, even when their columns are absent, because the
            // later branches and searches use them directly.
            var customer = ValueForKey(dictionary, "Customer");
            var accountCode = ValueForKey(dictionary, "Account Code");
            var ourRef = ValueForKey(dictionary, "Our Ref");
            var custRef = ValueForKey(dictionary, "Customer Ref");

            int companyID = 0;
            // Only "Account Code" and "Customer" are handled; any other LinkBy value leaves
            // companyID at zero, and the method then returns null without a warning.
            if (this.ImportOptions.LinkBy.Equals("Account Code") && !String.IsNullOrWhiteSpace(accountCode))
            {
                // A result of zero or less is treated as no customer found.
                companyID = TCompany.GetIDForAccountCode(accountCode, true, false);
                if (companyID <= 0)
                {
                    quote = new TQuote();
                    this.CurrentRecord = quote;
                    AddWarning($"Could not find Customer with account code: '{ accountCode }'", $"Quote not imported");
                    quote = null;
                    return quote;
                }
            }
            else if (this.ImportOptions.LinkBy.Equals("Account Code") && String.IsNullOrWhiteSpace(accountCode))
            {
                quote = new TQuote();
                this.CurrentRecord = quote;
                AddWarning($"No Account Code given on this line", $"Quote/Line not imported");
                quote = null;
                return quote;
            }
            else if (this.ImportOptions.LinkBy.Equals("Customer") && !String.IsNullOrWhiteSpace(customer))
            {
                companyID = TCompany.GetIDForCompanyName(customer);
                if (companyID <= 0)
                {
                    quote = new TQuote();
                    this.CurrentRecord = quote;
                    AddWarning($"Could not find Customer with name: '{ customer }'", $"Quote not imported");
                    quote = null;
                    return quote;
                }
            }
            else if (this.ImportOptions.LinkBy.Equals("Customer") && String.IsNullOrWhiteSpace(customer))
            {
                quote = new TQuote();
                this.CurrentRecord = quote;
                AddWarning($"No Customer given on this line", $"Quote/Line not imported");
                quote = null;
                return quote;
            }

            //Gets Company from Duplicate Fields which can overwrite above import line stuff which would be wrong for a duplicate Quote Except the Our Ref or Cust Ref        
            if (companyID <= 0)
            {
                // Quote is still null here, so the row is skipped.
                return quote;
            }

            // A match needs the same reference and the same customer, so equal Our Ref values
            // under two customers become two quotes. A matched quote is returned as is, so header
            // columns on later rows are not re-read. A blank reference skips this lookup, so each
            // such row creates its own quote.
            if (this.ImportOptions.DuplicateField.Equals("Our Ref") && CheckDictionaryForNotNullKey(dictionary, "Our Ref"))
            {
                quote = _quotesInMemory.Find(o => o.OurRef.Equals(ourRef) && o.CompanyID.Equals(companyID));
            }
            else if (this.ImportOptions.DuplicateField.Equals("Customer Ref") && CheckDictionaryForNotNullKey(dictionary, "Customer Ref"))
            {
                quote = _quotesInMemory.Find(o => o.CustRef.Equals(custRef) && o.CompanyID.Equals(companyID));
            }

            if (quote != null)
                return quote;

            // Searches active quotes of this customer with the same reference, requesting only
            // IDs. A hit rejects the row unless ImportDuplicates is set, in which case a new quote
            // is created anyway.
            if (this.ImportOptions.DuplicateField.Equals("Our Ref"))
            {
                TSearchCriteriaGroup mySearchCritrera = new TSearchCriteriaGroup();
                mySearchCritrera.Items.Add(new TSearchCriteriaItem("Active|(bool)|Quote|Active|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, true));
                mySearchCritrera.Items.Add(new TSearchCriteriaItem("Customer|(int)|Quote|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID));
                mySearchCritrera.Items.Add(new TSearchCriteriaItem("Our Ref|(string)|Quote|OurRef", eSearchOperator.EQUALS, ourRef));
                var myRecords = new XQuote().GetList<XQuote>(new List<string>() { "ID" }, mySearchCritrera, "", null);
                if (myRecords.Count > 0 && !this.ImportOptions.ImportDuplicates)
                {
                    quote = new TQuote();
                    this.CurrentRecord = quote;
                    AddWarning($"Customer already has quote with Our Ref: '{ ourRef }'", $"Quote not imported");
                    quote = null;
                    return quote;
                }
            }
            else if(this.ImportOptions.DuplicateField.Equals("Customer Ref"))
            {
                TSearchCriteriaGroup mySearchCritrera = new TSearchCriteriaGroup();
                mySearchCritrera.Items.Add(new TSearchCriteriaItem("Active|(bool)|Quote|Active|BOOLEAN_YESNO_DROPDOWN", eSearchOperator.EQUALS, true));
                mySearchCritrera.Items.Add(new TSearchCriteriaItem("Customer|(int)|Quote|CompanyID|CUSTOMER_SELECT_BUTTON", eSearchOperator.EQUALS, companyID));
                mySearchCritrera.Items.Add(new TSearchCriteriaItem("Customer Ref|(string)|Quote|CustRef", eSearchOperator.EQUALS, custRef));
                var myRecords = new XQuote().GetList<XQuote>(new List<string>() { "ID" }, mySearchCritrera, "", null);
                if (myRecords.Count > 0 && !this.ImportOptions.ImportDuplicates)
                {
                    quote = new TQuote();
                    this.CurrentRecord = quote;
                    AddWarning($"Customer already has quote with Cust Ref: '{ custRef }'", $"Quote not imported");
                    quote = null;
                    return quote;
                }
            } 


            // The quote joins _quotesInMemory before its header fields are read, so later rows can
            // find it, and CurrentRecord makes header and item warnings attach to it.
            quote = new TQuote();
            quote.CompanyID = companyID;
            _quotesInMemory.Add(quote);

            this.CurrentRecord = quote;

            // A missing or unreadable Quote Date falls back to the current time; items without
            // their own date inherit this value.
            string quoteDate = ValueForKey(dictionary, "Quote Date");
            DateTime? quoteDateTime = SetSafeDateForValue(quoteDate);
            if (quoteDateTime == null)
                quoteDateTime = DateTime.Now;
            quote.QuoteDate = quoteDateTime.Value;

            if (CheckDictionaryForNotNullKey(dictionary, "Title"))
                quote.Title = ValueForKey(dictionary, "Title");

            if (CheckDictionaryForNotNullKey(dictionary, "Prefix"))
                quote.Prefix = ValueForKey(dictionary, "Prefix");

            // Due By follows the same rule, defaulting to the current time when absent or
            // unreadable.
            string quoteRequired = ValueForKey(dictionary, "Due By");
            DateTime? quoteRequiredTime = SetSafeDateForValue(quoteRequired);
            if (quoteRequiredTime == null)
                quoteRequiredTime = DateTime.Now;
            quote.RequiredDate = quoteRequiredTime;

            // References are copied even when blank; the duplicate lookups compare against these
            // stored values.
            quote.OurRef = ourRef;
            quote.CustRef = custRef;

            if (CheckDictionaryForNotNullKey(dictionary, "Category"))
            {
                // CategoryForValue issues its own warning on a miss, and the category is then left
                // unset.
                var cat = CategoryForValue(ValueForKey(dictionary, "Category"));
                if (cat != null)
                    quote.QuoteCategoryClassificationID = cat.ID;
            }

            // On a miss the && stops after the first lookup, so only one warning is raised; on a
            // hit the lookup runs a second time to take the ID.
            if (CheckDictionaryForNotNullKey(dictionary, "Status") && StatusForValue(ValueForKey(dictionary, "Status")) != null)
                quote.QuoteStatusClassificationID = StatusForValue(ValueForKey(dictionary, "Status")).ID;

            if (CheckDictionaryForNotNullKey(dictionary, "Revision"))
                quote.Revision = ValueForKey(dictionary, "Revision");

            if (CheckDictionaryForNotNullKey(dictionary, "Responsible User"))
            {
                // A person that cannot be found leaves the responsible user unset, with no
                // warning.
                var responsibleUser = TStaff.FindPerson(ValueForKey(dictionary, "Responsible User"));
                if (responsibleUser != null)
                    quote.ResponsibleUserID = responsibleUser.ID;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Quote Address Site Ref"))
            {
                var bill = TAddress.GetIDForReference(ValueForKey(dictionary, "Quote Address Site Ref"));
                // A reference that resolves to zero falls back to the company's main address;
                // quote.Company is reached through the CompanyID set above, so that assignment
                // must come first.
                quote.QuoteAddressID = bill == 0 ? quote.Company.MainAddress.ID : bill;
            }
            else
            {
                quote.QuoteAddressID = quote.Company.MainAddress.ID;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Location Address Site Ref"))
            {
                var deliv = TAddress.GetIDForReference(ValueForKey(dictionary, "Location Address Site Ref"));
                // Same fallback for the location address; with neither column present, both
                // addresses end up as the company's main address.
                quote.LocationAddressID = deliv == 0 ? quote.Company.MainAddress.ID : deliv;
            }
            else
            {
                quote.LocationAddressID = quote.Company.MainAddress.ID;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Carriage"))
            {
                var carriage = SetSafeDecimalForValue(ValueForKey(dictionary, "Carriage"));
                quote.Carriage = carriage;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Carriage Tax Code"))
            {
                var taxID = TaxCodeForValue(ValueForKey(dictionary, "Carriage Tax Code"));
                quote.CarriageTaxCodeID = taxID;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Callout Charge"))
            {
                var callout = SetSafeDecimalForValue(ValueForKey(dictionary, "Callout Charge"));
                quote.Callout = callout;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Callout Tax Code"))
            {
                var taxID = TaxCodeForValue(ValueForKey(dictionary, "Callout Tax Code"));
                quote.CalloutTaxCodeID = taxID;
            }

            if (CheckDictionaryForNotNullKey(dictionary, "Prospect Percent"))
            {
                // Only values from 0 to 100 are kept; 150 or −5 is dropped silently and the quote
                // keeps its default.
                var prospect = SetSafeIntForValue(ValueForKey(dictionary, "Prospect Percent"));
                if (prospect >= 0 && prospect <= 100)
                    quote.Prospect = prospect;
            }

            // Add the quote to the database so it can be linkered to.
            quote.Add();
            return quote;
        }

        /// <summary>
        /// Chooses a lookup by description or by reference from LinkBy; for any other LinkBy value
        /// the ID stays zero and is passed to ItemForID unchanged.
        /// </summary>
        private TAddress SiteForValue(string value)
        {
            int id = 0;
            if (this.ImportOptions.LinkBy.Equals("Site Description"))
            {
                id = TAddress.GetIDForDescription(value);
            }
            else if(this.ImportOptions.LinkBy.Equals("Site Reference"))
            {
                id = TAddress.GetIDForReference(value);
            }

            return ItemForID<TAddress>(id, false);
        }

        private TClassification StatusForValue(string value)
        {
            TClassification ret = null;
            // Matches by exact, case-sensitive Description and takes the first match; a miss warns
            // and returns null, which callers treat as leaving the status unset.
            if (statuses.Any(o => o.Description.Equals(value)))
                ret = statuses.First(o => o.Description.Equals(value));
            else
                AddWarning($"Could not find '{value}' in Quote Statuses, to import Quote using this status, cancel import, add status then import again", "No status set for Quote");
            return ret;
        }

        private TClassification CategoryForValue(string value)
        {
            TClassification ret = null;
            // Same exact-match rule as statuses, applied to the categories loaded when the
            // importer was built.
            if (categories.Any(o => o.Description.Equals(value)))
                ret = categories.First(o => o.Description.Equals(value));
            else
                AddWarning($"Could not find '{value}' in Quote Categories, to import Quote using this category, cancel import, add category then import again", "No category set for Quote");
            return ret;
        }

        /// <summary>
        /// For each quote built in this run, its items and item groups are deleted before the quote
        /// itself is cancelled, and listeners are notified quote by quote.
        /// </summary>
        public override void CancelSpecific()
        {
            foreach (var quote in _quotesInMemory)
            {
                foreach (var o in quote.Items)
                    o.Delete(true, "TQuoteImport.CancelSpecific");
                foreach (var ig in quote.ItemGroups)
                    ig.Delete(true, "TQuoteImport.CancelSpecific");
                quote.Cancel();
                FireItemCanceledHandler(quote);
            }
        }

        /// <summary>
        /// Only the quotes are updated here; each item was already updated as its row was
        /// processed.
        /// </summary>
        public override void SaveSpecific()
        {
            foreach (var quote in _quotesInMemory)
            {
                quote.Update();
                FireItemSavedHandler(quote);
            }
        }
        /// <summary>
        /// Counts quotes, not rows: ten rows spread over three quotes give 3.
        /// </summary>
        public override int TotalRecords()
        {
            return _quotesInMemory.Count;
        }
    }
}
