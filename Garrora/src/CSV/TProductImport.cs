/*
 * Maps CSV rows, each given as a column-name-to-value dictionary, onto product records, creating
 * or reusing the categories, locations, location links and supplier links each row names.
 * ProcessImportDictionary handles one row: it fills only the product fields whose columns are
 * present, then calls ProcessSuppliersForDictionaryAndProduct and
 * ProcessLocationsForDictionaryAndProduct. New categories, locations and links are held in
 * in-memory lists, so a name repeated on later rows resolves to the same unsaved object instead of
 * a second new one. The product codes seen and the product-to-location map also build up across
 * every row handled by the same instance. SaveSpecific writes the products first and then the
 * in-memory lists, while CancelSpecific cancels the in-memory lists.
 */
namespace Garrora.CSV
{
	using Garrora.Data;
    using Core.Exceptions;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;

    /// <summary>
    /// Product importer keyed on the "Product Code" column, which is both the default duplicate
    /// field and the value RecordIDForValue resolves against existing products.
    /// </summary>
    public class TProductImport : TImportBase<TProduct>
    {
        #region Fields

        /// <summary>
        /// Categories created during this import and not yet in the database;
        /// ProductCategoryForValue searches here after the database list, so a new name used on
        /// several rows yields one category.
        /// </summary>
        private readonly List<TProductCategory> _productCategoriesInMemory;

        /// <summary>
        /// Locations created during this import, matched by exact Description so that later rows
        /// naming the same new location reuse it.
        /// </summary>
        private readonly List<TProductLocation> _productLocationsInMemory;

        /// <summary>
        /// Only links created by ProcessLocationsForDictionaryAndProduct are added here; links
        /// already on a product are found and edited in place instead.
        /// </summary>
        private readonly List<TProductLocationLink> _productLocationLinksInMemory;

        /// <summary>
        /// Product ID to the location ID named in that product's row; SaveSpecific reads it to
        /// choose where an imported stock level is booked, and a later row for the same product ID
        /// overwrites the entry.
        /// </summary>
        private Dictionary<int, int> _locationNamedInImport;

        /// <summary>
        /// Every non-empty product code seen so far in this import; List.Contains compares strings
        /// case-sensitively, so "AB1" and "ab1" are not treated as duplicates.
        /// </summary>
        private List<string> _importedProductCodes;

        #endregion

        #region Constructors

        /// <summary>
        /// All lists are created up front, including the base-class ones, so TotalRecords,
        /// SaveSpecific and CancelSpecific can enumerate them even when a row never added anything.
        /// </summary>
        public TProductImport()
        {
            _importedProductCodes = new List<string>();
            _productCategoriesInMemory = new List<TProductCategory>();
            _productLocationsInMemory = new List<TProductLocation>();
            _productLocationLinksInMemory = new List<TProductLocationLink>();
            CompaniesInMemory = new List<TCompany>();
            ClassificationsInMemory = new List<TClassification>();
            ClassificationLinksInMemory = new List<TClassificationLink>();
            _locationNamedInImport = new Dictionary<int, int>();
        }

        #endregion


        #region Methods

        /// <summary>
        /// Builds a fresh one-entry list on each read, offering "Product Code" as the default field
        /// for matching duplicates.
        /// </summary>
        public override List<DuplicateFieldInfo> DuplicateFields
        {
            get
            {
                return new List<DuplicateFieldInfo>()
                {
                    new DuplicateFieldInfo() { Description = "Product Code", Default = true }
                };
            }
        }

        /// <summary>
        /// Null or empty codes are skipped, so rows without a code never trip the check; for codes
        /// "A1", "B2", "A1" the third call throws CSVImportException and stops processing that row.
        /// </summary>
        private void AddProductCode(string productCode)
        {
            if (string.IsNullOrEmpty(productCode) == false)
            {

                if (_importedProductCodes.Contains(productCode))
                {
                    throw new CSVImportException($"This CSV file contains duplicate a Product Code ({productCode}), please ammend and try again");
                }

                _importedProductCodes.Add(productCode);
            }
        }
        /// <summary>
        /// Handles one CSV row; a null from ItemForImportOptions means the row yields no product
        /// and null is returned at once. After that, each field is assigned only when its column
        /// key exists in the dictionary, so absent columns leave the product's current values
        /// untouched.
        /// </summary>
        public override TProduct ProcessImportDictionary(Dictionary<string, string> dictionary)
        {
            TProduct product = ItemForImportOptions<TProduct>(ImportOptions, dictionary, "Product Code");

            if (product == null)
            {
                return null;
            }

            product.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            
            CurrentRecord = product;

            if (dictionary.ContainsKey("Description"))
            {
                product.Description = ValueForKey(dictionary, "Description", true);
            }
            if (dictionary.ContainsKey("Product Code"))
            {
                product.ProductCode = ValueForKey(dictionary, "Product Code", true);
            }

            // Runs even when the column is absent, so the product's existing code still counts
            // towards the duplicate check; it comes after the code assignment so the file's value
            // is the one checked.
            AddProductCode(product.ProductCode);

            if (dictionary.ContainsKey("Type"))
            {
                // Unrecognised type text becomes NonStock through ProductTypeForValue. A non-draft
                // product that is currently NonStock may only move to another type when it has no
                // stock allocations; with, say, three allocations the Type column is ignored.
                // Drafts and products of other types always take the imported type.
                TProduct.eProductType returnedProductType = ProductTypeForValue(ValueForKey(dictionary, "Type", true));

                if (product.IsDraft == false && product.ProductType == TProduct.eProductType.NonStock && returnedProductType != TProduct.eProductType.NonStock)
                {
                    if(product.StockAllocations.Count == 0)
                    {
                        product.ProductType = returnedProductType;
                    }
                }
                else
                {
                    product.ProductType = returnedProductType;
                }
            }

            // Emptiness of all three price columns is tested together to choose the pricing mode.
            // Base 10 with markup and sell empty sets FixedSellingPrice; base 10 with markup 25
            // and sell empty sets CalculatedSellingPrice; other combinations leave both flags as
            // they were, and neither flag is ever cleared here.
            bool basePriceHasValue = !string.IsNullOrEmpty(ValueForKey(dictionary, "Base Price", true));
            bool markupHasValue = !string.IsNullOrEmpty(ValueForKey(dictionary, "Markup", true));
            bool sellPriceHasValue = !string.IsNullOrEmpty(ValueForKey(dictionary, "Sell Price", true));

            //override the base values if these are present
            if ((basePriceHasValue || sellPriceHasValue) && !markupHasValue)
            {
                //force fixed sell price based on imported data
                product.FixedSellingPrice = true;
            }
            if (basePriceHasValue && markupHasValue && !sellPriceHasValue)
            {
                //force calculate sell price based on imported data
                product.CalculatedSellingPrice = true;
            }

            // Prices are assigned after the mode flags, and each one only when its column key
            // exists.
            if (dictionary.ContainsKey("Markup"))
            {
                product.Markup = SetSafeDecimalForValue(ValueForKey(dictionary, "Markup", true));
            }
            if (dictionary.ContainsKey("Base Price"))
            {
                product.BasePrice = SetSafeDecimalForValue(ValueForKey(dictionary, "Base Price", true));
            }
            if (dictionary.ContainsKey("Sell Price"))
            {
                product.SellPrice = SetSafeDecimalForValue(ValueForKey(dictionary, "Sell Price", true));
            }
            if (dictionary.ContainsKey("Unit of Sale"))
            {
                product.UnitOfSale = SetSafeIntForValue(ValueForKey(dictionary, "Unit of Sale", true));
            }
            if (dictionary.ContainsKey("Currency (ISO 4217)"))
            {
                product.Currency = CurrencyForValue(ValueForKey(dictionary, "Currency (ISO 4217)", true));
            }
            if (dictionary.ContainsKey("Category"))
            {
                // The category is looked up or created by exact description, and only its ID is
                // kept on the product; for a category first seen on this row, the ID is the one on
                // the new in-memory object.
                product.ProductCategoryID = this.ProductCategoryForValue(ValueForKey(dictionary, "Category", true)).ID;
            }
            if (dictionary.ContainsKey("Tax Code"))
            {
                product.TaxCodeID = TaxCodeForValue(ValueForKey(dictionary, "Tax Code", true));
            }
            if (dictionary.ContainsKey("Manufacturers Ref"))
            {
                product.ManufacturersRef = ValueForKey(dictionary, "Manufacturers Ref", true);
            }
            if (dictionary.ContainsKey("Sales Nominal Code"))
            {
                product.SalesNominalCode = ValueForKey(dictionary, "Sales Nominal Code", true);
            }
            if (dictionary.ContainsKey("Purchase Nominal Code"))
            {
                product.PurchaseNominalCode = ValueForKey(dictionary, "Purchase Nominal Code", true);
            }
            if (dictionary.ContainsKey("Notes"))
            {
                product.Notes = ValueForKey(dictionary, "Notes", true);
            }
            // Tested against the type as it stands after the Type column is applied;
            // ImportStockLevel only becomes stock when SaveSpecific creates a batch for it.
            if(dictionary.ContainsKey("Stock Level") && product.ProductType == TProduct.eProductType.NonStock)
            {
                product.ImportStockLevel = SetSafeIntForValue(ValueForKey(dictionary, "Stock Level", true));
            }
            if(dictionary.ContainsKey("Weight Unit"))
            {
                string productWeightUnitString = ValueForKey(dictionary, "Weight Unit", true);
                // The kg initialiser is only the out-parameter default. Enum.TryParse ignores case
                // here and also accepts numeric text; on failure WeightUnit keeps its current
                // value.
                TProduct.eProductWeightUnit productWeightUnit = TProduct.eProductWeightUnit.kg;
                if(Enum.TryParse(productWeightUnitString, true, out productWeightUnit))
                {
                    product.WeightUnit = productWeightUnit;
                }
            }
            if(dictionary.ContainsKey("Weight"))
            {
                product.WeightValue = SetSafeDecimalForValue(ValueForKey(dictionary, "Weight", true));
            }
            if(dictionary.ContainsKey("Package Description"))
            {
                product.PackageDescription = ValueForKey(dictionary, "Package Description", true);
            }

            // Suppliers are processed before locations, and both run for every row whatever
            // columns it has.
            ProcessSuppliersForDictionaryAndProduct(dictionary, product);
            ProcessLocationsForDictionaryAndProduct(dictionary, product);

            return product;
        }

        /// <summary>
        /// Resolves the row's Location by description in the database, then in the in-memory list,
        /// and creates it only when both miss. It then finds or creates the product's link to it.
        /// An empty Location does nothing, leaving no entry in the location map for this row.
        /// </summary>
        private void ProcessLocationsForDictionaryAndProduct(Dictionary<string, string> dictionary, TProduct product)
        {
            string productLocationName = ValueForKey(dictionary, "Location", true);

            if (String.IsNullOrEmpty(productLocationName))
            {
                return;
            }

            // These values are read before the location is resolved and are later written to the
            // link even when their cells are empty.
            var locationReOrderQty = SetSafeDecimalForValue(ValueForKey(dictionary, "Location ReOrder Qty", true));
            var locationReOrderLevel = SetSafeDecimalForValue(ValueForKey(dictionary, "Location ReOrder Level", true));
            var locationBINRef = ValueForKey(dictionary, "Location BINRef", true);

            // A result of 0 is treated as no location with that description in the database.
            int productLocationID = TProductLocation.GetIDForDescription(productLocationName);

            if (productLocationID == 0)
            {
                //check if new product location is already in memory but not in db yet
                TProductLocation productLocation = _productLocationsInMemory.Find(o => o.Description.Equals(productLocationName));
                productLocationID = productLocation != null ? productLocation.ID : 0;

                if (productLocationID == 0)
                {
                    // The ID is read after Add, and the object goes into the in-memory list so
                    // later rows with the same name find it.
                    productLocation = new TProductLocation();
                    productLocation.Add();
                    productLocation.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    productLocation.Description = productLocationName;
                    productLocationID = productLocation.ID;
                    _productLocationsInMemory.Add(productLocation);
                }
            }

            // Records the location for SaveSpecific to use when booking this product's imported
            // stock level.
            _locationNamedInImport[product.ID] = productLocationID;

            // Reusing an existing link stops a re-import creating a second link between the same
            // product and location.
            TProductLocationLink link = product.ProductLocationLinks.Find(o => o.ProductLocationID == productLocationID);

            if (link == null)
            {
                link = new TProductLocationLink();
                link.Add();
                link.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                link.ProductLocationID = productLocationID;
                link.ProductID = product.ID;
                _productLocationLinksInMemory.Add(link);
            }

            // Reorder quantity, reorder level and BIN reference are overwritten on both reused and
            // new links.
            UpdateProductLocationLinkReOrder(link, locationReOrderQty, locationReOrderLevel, locationBINRef);
        }

        /// <summary>
        /// Copies the three reorder values onto the link with no checks, so zero or empty input
        /// replaces whatever the link held.
        /// </summary>
        private static void UpdateProductLocationLinkReOrder(TProductLocationLink link, decimal reOrderQty, decimal reOrderLevel, string BINRef)
        {
            link.ReOrderQty = reOrderQty;
            link.ReOrderLevel = reOrderLevel;           
            link.BINRef = BINRef;
        }

        /// <summary>
        /// Works in three passes: the "Default Supplier" columns, then numbered supplier name
        /// columns, then numbered detail columns. A key counts as a name column when it contains
        /// "Supplier #" and none of "Base Price", "Discount", "Part Ref" or "Currency". The number
        /// is the first run of digits in the key, so "Supplier #3 Base Price" maps to supplier 3.
        /// </summary>
        private void ProcessSuppliersForDictionaryAndProduct(Dictionary<string, string> dictionary, TProduct product)
        {
            // If the default supplier text does not resolve to a company, the early return also
            // skips both numbered-supplier passes for this row.
            if(!string.IsNullOrEmpty(ValueForKey(dictionary, "Default Supplier", true)))
            {
                var defaultProductSupplier = ProductSupplierForValueAndProduct(ValueForKey(dictionary, "Default Supplier", true), product);
                if(defaultProductSupplier == null)
                {
                    return;
                }

                // Marks the resolved link default; when no current default exists or its
                // DisplayName differs from the column text, every other default on the product is
                // cleared so only this one stays default.
                defaultProductSupplier.IsDefault = true;
                var currentDefaultSupplier = product.ProductSuppliers.Find(p => p.IsDefault);
                if (currentDefaultSupplier == null || ValueForKey(dictionary, "Default Supplier", true) != currentDefaultSupplier.DisplayName)
                {
                    foreach (var supp in product.ProductSuppliers.FindAll(o => o != defaultProductSupplier && o.IsDefault))
                    {
                        supp.IsDefault = false;
                    }
                    currentDefaultSupplier = defaultProductSupplier;
                }
                else
                {
                    currentDefaultSupplier = defaultProductSupplier;
                }

                // Each detail column is applied only when its key exists, and an empty Part Ref
                // cell still overwrites the stored value.
                if (dictionary.ContainsKey("Default Supplier Base Price"))
                {
                    decimal defaultBasePrice = SetSafeDecimalForValue(ValueForKey(dictionary, "Default Supplier Base Price", true));
                    currentDefaultSupplier.BasePrice = defaultBasePrice;
                }
                if (dictionary.ContainsKey("Default Supplier Discount"))
                {
                    decimal defaultDiscount = SetSafeDecimalForValue(ValueForKey(dictionary, "Default Supplier Discount", true));
                    currentDefaultSupplier.Discount = defaultDiscount;
                }
                if (dictionary.ContainsKey("Default Supplier Part Ref"))
                {
                    var partRef = ValueForKey(dictionary, "Default Supplier Part Ref", true);
                    currentDefaultSupplier.PartRef = partRef;
                }
                // When the column text differs from the link's DisplayName and the link has a
                // company, the company is flagged as a supplier and renamed to the column text;
                // "Default Supplier Currency" is applied only when it is non-empty and resolves.
                if (!string.IsNullOrEmpty(ValueForKey(dictionary, "Default Supplier", true)) &&
                    currentDefaultSupplier.Supplier != null && 
                    ValueForKey(dictionary, "Default Supplier", true) != currentDefaultSupplier.DisplayName)
                {
                    currentDefaultSupplier.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    currentDefaultSupplier.Supplier.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    currentDefaultSupplier.Supplier.Supplier = true;
                    currentDefaultSupplier.Supplier.CompanyName = ValueForKey(dictionary, "Default Supplier", true);

                    if(!string.IsNullOrEmpty(ValueForKey(dictionary, "Default Supplier Currency", true)))
                    {
                        var defaultSupplierCurrency = CurrencyForValue(ValueForKey(dictionary, "Default Supplier Currency", true));
                        if(defaultSupplierCurrency != null)
                        {
                            currentDefaultSupplier.Supplier.Currency = defaultSupplierCurrency;
                        }
                        
                    }
                }

                // Adds the link to the product's supplier list unless it is already there.
                AddProductSupplier(product, currentDefaultSupplier);
            }
            var suppliers = dictionary.Keys.ToList().FindAll(o => o.Contains("Supplier #") && !o.Contains("Base Price") && !o.Contains("Discount") && !o.Contains("Part Ref") && !o.Contains("Currency"));
            // Column number to the link resolved from that column, used by the detail pass; if two
            // name keys share a number, the later one in key order wins.
            var suppliersDict = new Dictionary<int, TProductSupplier>();
            foreach(var supKey in suppliers)
            {
                var supplierValue = dictionary[supKey];
                if(!string.IsNullOrEmpty(supplierValue))
                {
                    var productSupplier = ProductSupplierForValueAndProduct(supplierValue, product);
                    
                    if(productSupplier != null)
                    {
                        MatchCollection matches = Regex.Matches(supKey, @"(\d+)");
                        int extractedNumber;
                        // A name key with no digits still gets its link added to the product, but
                        // no detail column can ever reach that link.
                        if (matches.Count > 0 && int.TryParse(matches[0].Value, out extractedNumber))
                        {
                            suppliersDict[extractedNumber] = productSupplier;
                        }
                        productSupplier.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                        productSupplier.Supplier.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                        productSupplier.Supplier.Supplier = true;
                        AddProductSupplier(product, productSupplier);
                    }
                }
            }

            // Detail columns whose number has no entry in suppliersDict, for example because the
            // matching name cell was empty or unresolved, are ignored.
            var supplierLinesForDetails = dictionary.Keys.ToList().FindAll(o => o.Contains("Supplier #") && (o.Contains("Base Price") || o.Contains("Discount") || o.Contains("Part Ref") || o.Contains("Currency")));
            foreach(var supKeyLine in supplierLinesForDetails)
            {
                MatchCollection matches = Regex.Matches(supKeyLine, @"(\d+)");
                int extractedNumber;
                if (matches.Count > 0 && int.TryParse(matches[0].Value, out extractedNumber))
                {
                    if(suppliersDict.ContainsKey(extractedNumber))
                    {
                        var supplier = suppliersDict[extractedNumber];
                        supplier.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                        // Checks run in the order Discount, Base Price, Part Ref, Currency, and
                        // only the first match is applied to a key.
                        if (supKeyLine.Contains("Discount"))
                        {
                            decimal newDiscount = SetSafeDecimalForValue(ValueForKey(dictionary, supKeyLine, true));
                            supplier.Discount = newDiscount;
                        }
                        else if (supKeyLine.Contains("Base Price"))
                        {
                            decimal newBasePrice = SetSafeDecimalForValue(ValueForKey(dictionary, supKeyLine, true));
                            supplier.BasePrice = newBasePrice;
                        }
                        else if (supKeyLine.Contains("Part Ref"))
                        {
                            var partRef = ValueForKey(dictionary, supKeyLine, true);
                            supplier.PartRef = partRef;
                        }
                        else if (supKeyLine.Contains("Currency"))
                        {
                            // A currency that does not resolve, or a link with no company, leaves
                            // the company's currency unchanged.
                            var currency = CurrencyForValue(ValueForKey(dictionary, supKeyLine, true));
                            if(currency != null && supplier.Supplier != null)
                            {
                                supplier.Supplier.Currency = currency;
                            }
                        }
                    }
                    
                }

            }

        }

        /// <summary>
        /// The Contains check stops the same link being listed twice when one row reaches it from
        /// both the default and a numbered column.
        /// </summary>
        private void AddProductSupplier(TProduct product, TProductSupplier supplier)
        {
            if(product.ProductSuppliersIncludingDeleted.Contains(supplier) == false)
            {
                product.ProductSuppliersIncludingDeleted.Add(supplier);
            }
        }

        /// <summary>
        /// Strips every non-alphanumeric character and then parses ignoring case, so "non-stock"
        /// becomes "nonstock" and matches NonStock. Any parse failure, including empty or null
        /// text, falls back to NonStock, while numeric text is parsed as the enum's underlying
        /// value.
        /// </summary>
        private static TProduct.eProductType ProductTypeForValue(string value)
        {
            try
            {
                System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex("[^a-zA-Z0-9]");
                string cleanedValue = rgx.Replace(value, "");


                return (TProduct.eProductType)Enum.Parse(typeof(TProduct.eProductType), cleanedValue, true);               
            }
            catch
            {
                return TProduct.eProductType.NonStock;
            }
        }

        /// <summary>
        /// Returns null when the company cannot be resolved. Otherwise it reuses the product's link
        /// to that company, searching deleted links too so one is not duplicated. If there is none
        /// it creates a link with unit of purchase 1, the product ID and the product's current
        /// BasePrice, which by now includes any Base Price imported on this row.
        /// </summary>
        private TProductSupplier ProductSupplierForValueAndProduct(string value, TProduct product)
        {
            var supplier = CompanyForValue(value);

            if (supplier == null)
            {
                return null;
            }

            supplier.SomethingChanged = true; //forcing this makes it so it wont miss out the savespecifc method with all the other companies held in memory
            supplier.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            TProductSupplier productSupplier = null;
            
            if(product.ProductSuppliersIncludingDeleted.Any(o => o.SupplierID == supplier.ID))
            {
                productSupplier = product.ProductSuppliersIncludingDeleted.Find(o => o.SupplierID == supplier.ID);
            }
            else
            {
                productSupplier = new TProductSupplier() 
                {
                    Supplier = supplier,
                    UnitOfPurchase = 1,
                    ProductID = product.ID,
                    CostPriceStored = product.BasePrice
                };
                productSupplier.Add();
            }
            productSupplier.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
            return productSupplier;
        }

        /// <summary>
        /// Builds a new list on every read, fetching the database categories each time and then
        /// appending the ones created in this import.
        /// </summary>
        public List<TProductCategory> CategoriesExistingAndImported
        {
            get
            {
                var listToReturn = new List<TProductCategory>();
                listToReturn.AddRange(TProductCategory.GetList());
                listToReturn.AddRange(_productCategoriesInMemory);
                return listToReturn;
            }
        }

        /// <summary>
        /// Matching is exact and case-sensitive, first against the database list and then against
        /// the in-memory list. Only when both miss is a new category created and kept in memory for
        /// later rows.
        /// </summary>
        private TProductCategory ProductCategoryForValue(string value)
        {
            TProductCategory productCategory = TProductCategory.GetList().Find(o => o.Description.Equals(value));

            if (productCategory == null)
            {
                //need to check in memory incase this is a new product category that has not been created yet in the db, but is being added on multiple rows of the import table
                productCategory = _productCategoriesInMemory.Find(o => o.Description.Equals(value));

                if(productCategory == null)
                {
                    productCategory = new TProductCategory();
                    productCategory.TurnOffAllSlowingDownStuffForImportingCSVFilesIntoGarrora();
                    productCategory.Add();
                    productCategory.Description = value;
                    _productCategoriesInMemory.Add(productCategory);
                }
            }

            return productCategory;
        }

        /// <summary>
        /// Existing records are matched on product code.
        /// </summary>
        public override int RecordIDForValue(string value)
        {
            return TProduct.GetIDForProductCode(value);
        }

        /// <summary>
        /// Counts the products together with every ancillary list, so the total covers records
        /// beyond the CSV rows themselves.
        /// </summary>
        public override int TotalRecords()
        {
            return ImportItems.Count + _productLocationLinksInMemory.Count + _productLocationsInMemory.Count + _productCategoriesInMemory.Count + CompaniesInMemory.Count + ClassificationsInMemory.Count + ClassificationLinksInMemory.Count; 
        }

        /// <summary>
        /// Saves each product first. Directly after each one it books any imported stock as a
        /// batch, raises the saved event and updates supplier companies marked changed. Categories,
        /// locations, links and companies follow in that order. A key violation on any product is
        /// rethrown as CSVImportException naming the code, and nothing after it in this method
        /// runs.
        /// </summary>
        public override void SaveSpecific()
        {
            foreach (var item in ImportItems)
            {
                try
                {
                    item.Update();

                    // The stock location is the one named in the row when it is above 0, or
                    // otherwise the configured default location if that record can be read. For
                    // example, 12 units with no Location column and a readable default location 4
                    // give a batch of 12 at location 4 labelled "CSV Import". If neither applies,
                    // no batch is created.
                    if(item.ProductType == TProduct.eProductType.NonStock && item.ImportStockLevel > 0)
                    {
                        int? productLocationIDToUse = null;
                        if(_locationNamedInImport.ContainsKey(item.ID) && _locationNamedInImport[item.ID] > 0)
                        {
                            productLocationIDToUse = _locationNamedInImport[item.ID];
                        }
                        if(productLocationIDToUse == null && Settings.Products.Defaults.ProductLocationID > 0)
                        {
                            try
                            {
                                TProductLocation defaultProductLocation = new TProductLocation(Settings.Products.Defaults.ProductLocationID, TBase.eReadOptions.Active);
                                productLocationIDToUse = defaultProductLocation.ID;
                            }
                            catch(RecordNotFoundException) { };                            
                        }

                        if(productLocationIDToUse != null)
                        {
                            if(productLocationIDToUse > 0)
                            {
                                TBatchLocationLink.CreateBatch(item.ID, productLocationIDToUse.Value, item.ImportStockLevel, "CSV Import", DateTime.Now, "");
                            }                            
                        }                        
                    }
                    
                    FireItemSavedHandler(item);

                    // Picks up the companies that ProductSupplierForValueAndProduct marked as
                    // SomethingChanged, along with any renamed default supplier.
                    foreach(var prodSup in item.ProductSuppliers.FindAll(o => o.Supplier != null && o.Supplier.SomethingChanged))
                    {
                        prodSup.Supplier.Update();
                    }
                }
                catch(Core.Exceptions.GarroraKeyViolation)
                {
                    var code = item.ProductCode;
                    throw new CSVImportException($"This import could not be completed successfully, a duplicate Product Code ({code}) already exists in Garrora Service. If there are no exiting products in your Garrora Service database matching any of your import product codes then there may be duplicates in your CSV file.");
                }
            }

            foreach (var item in _productCategoriesInMemory)
            {
                item.Update();
                FireItemSavedHandler(item);
            }

            foreach (var item in _productLocationsInMemory)
            {
                item.Update();
                FireItemSavedHandler(item);
            }

            foreach (var item in _productLocationLinksInMemory)
            {
                item.Update();
                FireItemSavedHandler(item);
            }

            foreach (var item in CompaniesInMemory)
            {
                item.Update();
                FireItemSavedHandler(item);
            }
        }

        /// <summary>
        /// Cancels and raises the cancelled event for each in-memory category, location, link and
        /// company; the imported products themselves are not touched here.
        /// </summary>
        public override void CancelSpecific()
        {
            foreach (var item in _productCategoriesInMemory)
            {
                item.Cancel();
                FireItemCanceledHandler(item);
            }

            foreach (var item in _productLocationsInMemory)
            {
                item.Cancel();
                FireItemCanceledHandler(item);
            }

            foreach (var item in _productLocationLinksInMemory)
            {
                item.Cancel();
                FireItemCanceledHandler(item);
            }

            foreach (var item in CompaniesInMemory)
            {
                item.Cancel();
                FireItemCanceledHandler(item);
            }
        }

        #endregion
    }

}
