/*
 * Copies product, stock and contact data from the old database reached through _v3Connection into
 * the new schema reached through _v4Connection, and seeds a fixed sales-process action list. Most
 * import methods point TContext's current connection at the old database to count rows and open a
 * reader. They then switch to the new database before writing, so the open reader, which holds its
 * own connection, keeps streaming old rows while Builder objects insert new ones. Old IDs become
 * new ones through the GetV4... helpers or direct DataConversionLookup queries, so rows being
 * referenced must already be mapped. Progress goes to _callback when one is set.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Windows.Forms;
using System.Data.OleDb;
using Garrora.Utilities;
using System.IO;

namespace Garrora.Data
{
    public partial class Conversion
    {
        #region actionlist
        /// <summary>
        /// Writes one ActionList header and eight items on the new database, and joins each item to
        /// the list with an ActionListItemLink. It returns the header's ID from RunConversion. None
        /// of these rows has a source record, so RunConversion gets an empty old table name and 0.
        /// </summary>
        public int CreateSalesProcess(bool IsTemplate, int ActionListTemplateID)
        {
            //list would be:
            //Call prospect and run through
            //If interested, add to database & fact find
            //Send a demo CD or if they prefer an email with info
            //Call back in a week or a timescale they’re happy with
            //Offer an online demo if the lead is still live
            //Create a quotation
            //Call back for a decision
            //Call back for a timescale on when they maybe purchasing
            List<string> ActionItems = new List<string>();
            ActionItems.Add("Call prospect and run through");
            ActionItems.Add("If interested, add to database & fact find");
            ActionItems.Add("Send a demo CD or if they prefer an email with info");
            ActionItems.Add("Call back in a week or a timescale they’re happy with");
            ActionItems.Add("Offer an online demo if the lead is still live");
            ActionItems.Add("Create a quotation");
            ActionItems.Add("Call back for a decision");
            ActionItems.Add("Call back for a timescale on when they maybe purchasing");
            // Set before the first Builder so the header, items and links all go to the new
            // database.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

            Builder b = new Builder("ActionList");
            b.AddValue("IsTemplate", IsTemplate);
            b.AddValue("ShortCode", "GARRORA4");
            b.AddValue("Description", "Garrora 4 sales process");
            b.AddValue("Category", "Sales");
            b.AddValue("ForeignID", 0);
            b.AddValue("TemplateID", ActionListTemplateID);
            b.AddValue("IsSalesProcess", true);
            // actionListID is the new header's ID, and every link row below reuses it.
            int actionListID = b.RunConversion("", 0);

            // i is 1-based so it can serve as the link's Order and, for non-template lists, as
            // TemplateID. ActionItems[i - 1] turns it back into a 0-based index.
            for (int i = 1; i <= ActionItems.Count; i++)
            {
                //Add ActionListItem

                b = new Builder("ActionListItem");
                b.AddValue("Description", ActionItems[i - 1]);
                b.AddValue("CompletePercent", 0);
                b.AddValue("Complete", false);

                // Template items carry TemplateID 0. An instance item gets its position instead,
                // whatever ActionListTemplateID was passed: the third item, 'Send a demo CD...',
                // gets TemplateID 3 and Order 3.
                if (IsTemplate)
                {
                    b.AddValue("TemplateID", 0);
                }
                else
                {
                    b.AddValue("TemplateID", i);
                }
                b.AddValue("IsQuestion", false);
                b.AddValue("LinkItemID", 0);
                b.AddValue("QuestionActionListTemplateID", 0);
                // The item's new ID is needed at once by the link row that attaches it to the
                // list.
                int actionListItemID = b.RunConversion("", 0);

                //add ActionListItemLink

                b = new Builder("ActionListItemLink");
                // Each link repeats actionListID and the new item ID, so the item lands in the
                // list created above at position i.
                b.AddValue("ActionListID", actionListID);
                b.AddValue("ActionListItemID", actionListItemID);
                b.AddValue("Order", i);
                b.AddValue("ParentID", 0);
                b.AddValue("LinkType", "ActionListItem");
                b.AddValue("LinkedActionListID", 0);
                b.AddValue("QuestionText", "");
                b.RunConversion("", 0);
            }

            return actionListID;
        }
        #endregion

        #region Product
        /// <summary>
        /// Copies every ProductCats row into ProductCategory. Description comes from the Type
        /// column and ParentID is set to 0, so every imported category has no parent.
        /// </summary>
        public void ImportProductCategorys()
        {
            string v3Table = "ProductCats";
            string datatype = "ProductCategory";
            string descriptiveType = "Product Category";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;


            string relevantData = "from " + v3Table;
            int counter = 0;
            // The count runs on the old connection before the reader opens, and it only feeds the
            // progress totals. If the query yields no value, reccount.Value throws
            // InvalidOperationException before any row is read.
            int? reccount = Sql.ExecuteGetFirstValue("select count(*) " + relevantData);
            int totalRecords = reccount.Value;
            if (_callback != null)
            {
                _callback(counter, totalRecords, v3Table);
            }

            int origCategoryID;

            string sqlString = "select * " + relevantData;


            DbDataReader dr = null;
            DbConnection dbc = null;
            // dbc comes back by ref so the finally block can close the reader's connection even
            // when converting a row throws.
            dr = Sql.ExecuteSQLGetDR(ref dbc, sqlString);

            try
            {
                // Switched only after the reader is open. The reader keeps its old-database
                // connection, while Builder writes and lookups now go to the new database.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                ClassificationBuilder cb = new ClassificationBuilder(dr, datatype, v3Table);
                while (dr.Read())
                {
                    origCategoryID = GetValueI(dr, "ID");
                    counter++;
                    // Progress is reported every ModCounter rows; with ModCounter 100 that is rows
                    // 100, 200 and so on. The first call above already reported 0 of totalRecords.
                    if (counter % ModCounter == 0 && _callback != null)
                        _callback(counter, totalRecords, descriptiveType + ": " + origCategoryID.ToString());

                    Builder b = new Builder(dr, datatype);

                    b.AddColumn("Description", "Type");
                    b.AddValue("ParentID", 0);

                    b.RunConversion(v3Table, origCategoryID);    //no beneficial lookups to perform
                }
            }
            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// Turns each productSuppliers row into a ProductSupplier linking a converted product to a
        /// converted company. The supplier is resolved through the lookup for old customer IDs, so
        /// both products and customers need mappings. No progress callback is made here.
        /// </summary>
        public void ImportProductSuppliers()
        {
            string v3Table = "productSuppliers";
            string datatype = "ProductSupplier";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            string relevantData = "from " + v3Table;

            string sqlString = "select * " + relevantData;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            int origID;

            DbDataReader dr = null;
            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, sqlString);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    origID = GetValueI(dr, "ID");

                    int origProdID = GetValueI(dr, "ProdID");
                    // The row is written with whatever the two lookup helpers return; nothing here
                    // checks for an unmapped ID.
                    int v4ProductID = GetV4ProductDIDFromV3ProductID(origProdID);

                    int origSuppID = GetValueI(dr, "SuppID");
                    int v4SupplierId = GetV4CompanyIDFromV3CustID(origSuppID);

                    Builder b = new Builder(dr, datatype);
                    b.AddValue("SupplierID", v4SupplierId);
                    b.AddValue("ProductID", v4ProductID);
                    // UnitOfPurchase is fixed at 1. BasePrice and CostPrice are both filled from
                    // the single old CostPrice column, and IsDefault comes from Preferred.
                    b.AddValue("UnitOfPurchase", 1);
                    b.AddColumn("PartRef", "SupplierRef");
                    b.AddColumn("BasePrice", "CostPrice");
                    b.AddColumn("CostPrice", "CostPrice");
                    b.AddColumn("IsDefault", "Preferred");
                    b.RunConversion(v3Table, origID);    //no beneficial lookups to perform
                }
            }
            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// Copies ProductLink rows into ProductComponent. Both ParentID and ChildID go through the
        /// product lookup, so each row needs both products mapped; Quantity comes from Qty.
        /// </summary>
        public void ImportProductComponents()
        {
            string v3Table = "ProductLink";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            string relevantData = "from " + v3Table;

            string sqlString = "select * " + relevantData;


            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            int origID;

            DbDataReader dr = null;
            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, sqlString);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    origID = GetValueI(dr, "ID");

                    int origParentID = GetValueI(dr, "ParentID");
                    int v4ParentProductID = GetV4ProductDIDFromV3ProductID(origParentID);

                    int origChildID = GetValueI(dr, "ChildID");
                    int v4ChildProductID = GetV4ProductDIDFromV3ProductID(origChildID);

                    Builder b = new Builder(dr, "ProductComponent");
                    b.AddValue("ParentProductID", v4ParentProductID);
                    b.AddValue("ChildProductID", v4ChildProductID);
                    b.AddColumn("Quantity", "Qty");
                    b.RunConversion(v3Table, origID);    //no beneficial lookups to perform
                }
            }
            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// Converts each old products row into Product. It resolves category, currency and tax
        /// code, and translates ItemType and Weight, before the Builder maps the remaining columns
        /// by name.
        /// </summary>
        public void ImportProducts()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            // Tax codes and currencies are loaded once from the new database, before switching to
            // the old one, so each row's match is an in-memory Find rather than a query.
            List<TTaxCode> Tax = TTaxCode.GetList();
            List<TCurrency> Currencys = TCurrency.GetList();

            string v3Table = "products";
            string datatype = "Product";
            string descriptiveType = "Products";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;


            string relevantData = "from " + v3Table;
            int counter = 0;
            int? reccount = Sql.ExecuteGetFirstValue("select count(*) " + relevantData);
            int totalRecords = reccount.Value;
            if (_callback != null)
            {
                _callback(counter, totalRecords, v3Table);
            }

            int origProductID;

            string sqlString = "select * " + relevantData;


            DbDataReader dr = null;
            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, sqlString);

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                ClassificationBuilder cb = new ClassificationBuilder(dr, datatype, v3Table);
                while (dr.Read())
                {
                    origProductID = GetValueI(dr, "ID");

                    decimal weight = (decimal)0;
                    string weightTemp = GetValue(dr, "Weight");
                    // Weight is text and may be empty. An empty value, or one Convert.ToDecimal
                    // cannot parse under the current culture, leaves weight at 0 instead of
                    // stopping the import.
                    if (weightTemp != "")
                    {
                        try
                        {
                            weight = Convert.ToDecimal(weightTemp);
                        }
                        catch
                        {
                        }
                    }

                    int v3productType = GetValueI(dr, "ItemType");
                    string v4productType = "";

                    // ItemType 1, 2 and 3 become NonStock, Service and Stock. Any other value
                    // leaves ProductType as an empty string.
                    if (v3productType == 1)
                    {
                        v4productType = TProduct.eProductType.NonStock.ToString();
                    }
                    else if (v3productType == 2)
                    {
                        v4productType = TProduct.eProductType.Service.ToString();
                    }
                    else if (v3productType == 3)
                    {
                        v4productType = TProduct.eProductType.Stock.ToString();
                    }

                    counter++;
                    if (counter % ModCounter == 0 && _callback != null)
                        _callback(counter, totalRecords, descriptiveType + ": " + origProductID.ToString());

                    int origCategoryID = GetValueI(dr, "category");
                    int v4CategoryID = GetV4ProductCategoryIDFromV3Category(origCategoryID);

                    int origCurrencyID = GetValueI(dr, "CurrencyID");

                    // Currencies match on the old ID they record in V3ID. With no match,
                    // CurrencyID is written as 0 and LastCostExchangeRate is not added.
                    TCurrency crr = Currencys.Find(
                      delegate(TCurrency cValues)
                      {
                          return cValues.V3ID == origCurrencyID;
                      }
                      );

                    int v4CurrencyID = 0;
                    if (crr != null)
                    {
                        v4CurrencyID = crr.ID;
                    }

                    int v3TaxCode = GetValueI(dr, "VATCode");

                    // A tax code matches when its Code equals the old VATCode number, so VATCode 1
                    // finds the TTaxCode whose Code is 1. No match writes TaxCodeID 0.
                    TTaxCode taxCode = Tax.Find(
                       delegate(TTaxCode o)
                       {
                           return o.Code == v3TaxCode;
                       }
                       );

                    int v4TaxCode = 0;
                    if (taxCode != null)
                    {
                        v4TaxCode = taxCode.ID;
                    }

                    Builder b = new Builder(dr, datatype);
                    b.AddValue("ProductCategoryID", v4CategoryID);
                    b.AddValue("CurrencyID", v4CurrencyID);
                    b.AddValue("TaxCodeID", v4TaxCode);
                    b.AddValue("WeightValue", weight);
                    b.AddValue("ProductType", v4productType);
                    // Quantities start at 0; ImportProductsLocationsLink creates stock batches
                    // separately.
                    b.AddValue("AvailableQuantity", 0);
                    b.AddValue("DispatchedQuantity", 0);
                    b.AddColumn("Description", "Description");
                    b.AddColumn("ProductCode", "ProductCode");
                    b.AddColumn("PackageDescription", "PackageDescription");
                    b.AddColumn("ManufacturersRef", "ManufacturerRef");
                    b.AddColumn("SupplierRef", "SupplierRef");
                    b.AddColumn("SageDepartment", "SageDept");
                    b.AddColumn("BasePrice", "BasePrice");
                    b.AddColumn("Markup", "StandardMarkup");
                    b.AddColumn("FixedSellingPrice", "FixedSellingPrice");
                    b.AddColumn("UnitOfSale", "UnitOfSale");
                    b.AddColumn("SellPrice", "SellPrice");
                    b.AddColumn("Discount", "StandardDiscount");
                    b.AddColumn("CommissionRate", "CommissionRate");
                    b.AddColumn("Barcode", "Barcode");
                    // Old NominalCode1 fills SalesNominalCode2, and NominalCode2 fills
                    // PurchaseNominalCode2.
                    b.AddColumn("SalesNominalCode2", "NominalCode1");
                    b.AddColumn("PurchaseNominalCode2", "NominalCode2");
                    if (crr != null)
                    {
                        // Added only when a currency matched, so unmatched products get no
                        // exchange rate from this row.
                        b.AddValue("LastCostExchangeRate", crr.ExchangeRate);
                    }
                    b.RunConversion(v3Table, origProductID);    //no beneficial lookups to perform
                }
            }
            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// Turns each productimages row whose file exists on disk into a Document attached to the
        /// converted product. Rows whose file is missing are only recorded in errorMessages.
        /// </summary>
        public void ImportProductImages()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            DbDataReader dr = null;


            int counter = 0;
            int? reccount = Sql.ExecuteGetFirstValue("select count(*) from productimages");
            int totalRecords = reccount.Value;
            if (_callback != null)
            {
                _callback(counter, totalRecords, "productimages");
            }

            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, "select * from productimages");
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    int v3ProdID = GetValueI(dr, "ProductID");
                    int v4ProdID = GetV4ProductDIDFromV3ProductID(v3ProdID);

                    int origDocumentListID = GetValueI(dr, "ID");

                    string filename = GetValue(dr, "Filename");

                    bool isDefault = GetValueB(dr, "Default");

                    string filepath = "";
                    string filetitle = "";
                    // File.Exists checks the stored path as it is, so a relative path resolves
                    // against the process's current directory. The path is then split:
                    // C:\Images\a.jpg stores FileLocation C:\Images and Filename a.jpg.
                    if (System.IO.File.Exists(filename))
                    {
                        filepath = System.IO.Path.GetDirectoryName(filename);
                        filetitle = System.IO.Path.GetFileName(filename);
                    }

                    if (System.IO.File.Exists(filename))
                    {
                        Builder b = new Builder("Document");
                        b.AddValue("ForeignID", v4ProdID);
                        b.AddValue("ForeignTable", TProduct.DatabaseTableName);
                        b.AddValue("Filename", filetitle);
                        b.AddValue("FileLocation", filepath);
                        b.AddValue("IsDefault", isDefault);
                        b.RunConversion("ProductImages", origDocumentListID);
                    }
                    else
                    {
                        // The message names only the table, not the row or file, so several misses
                        // add identical entries.
                        errorMessages.Add("Could not find file to convert [ProductImages]");
                    }
                }
            }

            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// Converts stocklocations rows into ProductLocation. Each location points at a converted
        /// site address, vehicle or customer address; failing that, it points at an address built
        /// from the row's own address columns.
        /// </summary>
        public void ImportProductsLocations()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            DbDataReader dr = null;

            int counter = 0;
            int? reccount = Sql.ExecuteGetFirstValue("select count(*) from stocklocations");
            int totalRecords = reccount.Value;
            if (_callback != null)
            {
                _callback(counter, totalRecords, "stockproduct");
            }

            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, "select * from stocklocations");

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    // The builder is created up front so LocationType can be added inside
                    // whichever branch finds a link.
                    Builder b = new Builder(dr, "ProductLocation");

                    int origID = GetValueI(dr, "ID");

                    int productLocID = 0;

                    int v4ForeignTableID = 0;
                    string v4ForeignTable = "";

                    string Description = GetValue(dr, "Description");
                    GetValueI(dr, "empID");
                    int siteID = GetValueI(dr, "SiteID");
                    int custID = GetValueI(dr, "CustID");
                    int vehicleID = GetValueI(dr, "VehicleID");
                    GetValueI(dr, "AddressType");

                    // ?? "" keeps the later Replace calls and SQL concatenation from meeting null.
                    string add1 = GetValue(dr, "Add1") ?? "";
                    string add2 = GetValue(dr, "Add2") ?? "";
                    string add3 = GetValue(dr, "Add3") ?? "";
                    string town = GetValue(dr, "Town") ?? "";
                    string county = GetValue(dr, "County") ?? "";
                    GetValue(dr, "Country");
                    string postcode = GetValue(dr, "PostCode") ?? "";

                    // Only the first positive ID, in the order site, vehicle, customer, is tried.
                    // A row with SiteID 5 and CustID 9 looks up only the site. If that lookup
                    // finds nothing, the row falls to the custom-address path rather than trying
                    // the customer.
                    if (siteID > 0)
                    {
                        // These lookups run on the new database, where DataConversionLookup maps
                        // an old table and ID to a new ID. A missing mapping leaves
                        // v4ForeignTableID at 0.
                        int? siteLocID = Sql.ExecuteGetFirstValue("select v4ID from DataConversionLookup where OldID = " + siteID.ToString() + " and OldTable = 'CustBranches'  and v4Table = '" + TAddress.DatabaseTableName + "'");
                        if (siteLocID.HasValue)
                        {
                            v4ForeignTableID = siteLocID.GetValueOrDefault();
                            v4ForeignTable = TAddress.DatabaseTableName;
                            b.AddValue("LocationType", TProductLocation.eProductLocationType.ExistingAddress.ToString());
                        }
                    }
                    else if (vehicleID > 0)
                    {
                        int? vehicleLocID = Sql.ExecuteGetFirstValue("select v4ID from DataConversionLookup where OldID = " + vehicleID.ToString() + " and OldTable = 'Vehicles'  and v4Table = '" + TVehicle.DatabaseTableName + "'");
                        if (vehicleLocID.HasValue)
                        {
                            v4ForeignTableID = vehicleLocID.GetValueOrDefault();
                            v4ForeignTable = TVehicle.DatabaseTableName;
                            b.AddValue("LocationType", TProductLocation.eProductLocationType.Vehicle.ToString());
                        }
                    }
                    else if (custID > 0)
                    {
                        int? custLocID = Sql.ExecuteGetFirstValue("select v4ID from DataConversionLookup where OldID = " + custID.ToString() + " and OldTable = 'cust'  and v4Table = '" + TAddress.DatabaseTableName + "'");
                        if (custLocID.HasValue)
                        {
                            v4ForeignTableID = custLocID.GetValueOrDefault();
                            v4ForeignTable = TAddress.DatabaseTableName;
                            b.AddValue("LocationType", TProductLocation.eProductLocationType.ExistingAddress.ToString());
                        }
                    }
                    // ForeignID and ForeignTable are written now only when a link was found.
                    // Otherwise the update below fills them once an address exists.
                    if (v4ForeignTableID > 0)
                    {
                        b.AddValue("ForeignID", v4ForeignTableID);
                        b.AddValue("ForeignTable", v4ForeignTable);
                    }
                    b.AddValue("Description", Description);
                    // The location is inserted before any custom address, because a newly built
                    // address is owned by this location's new ID.
                    productLocID = b.RunConversion("stocklocations", origID);

                    if (v4ForeignTableID == 0)
                    {
                        // An address already held by a contact with the same Line1 and Postcode is
                        // reused before a new one is built. Single quotes are doubled so text like
                        // St John's Road stays a valid SQL literal.
                        int customAddressID = Sql.ExecuteGetFirstValue("select ID from Address where Line1 = '" + add1.Replace("'", "''") + "' and Postcode = '" + postcode.Replace("'", "''") + "' and ForeignTable = '[Contact]'").GetValueOrDefault();
                        if (customAddressID == 0)
                        {
                            // The new Address belongs to the ProductLocation just created and is
                            // neither a main nor an invoice address.
                            Builder c = new Builder(dr, "Address");
                            c.AddValue("description", "Home");
                            c.AddValue("line1", add1);
                            c.AddValue("line2", add2);
                            c.AddValue("line3", add3);
                            c.AddValue("town", town);
                            c.AddValue("county", county);
                            c.AddValue("postcode", postcode);
                            c.AddValue("foreignID", productLocID);
                            c.AddValue("foreignTable", TProductLocation.DatabaseTableName);
                            c.AddValue("MainAddress", false);
                            c.AddValue("InvoiceAddress", false);
                            customAddressID = c.RunConversion("stocklocations", origID);
                        }

                        // Whether it was found or created, the address becomes the location's
                        // foreign record with LocationType CustomAddress. This happens even when
                        // the address came from a contact.
                        Sql.ExecuteGetFirstValue("update " + TProductLocation.DatabaseTableName + " set [ForeignID] = " + customAddressID.ToString() + ", [ForeignTable] = '" + TAddress.DatabaseTableName + "', LocationType = '" + TProductLocation.eProductLocationType.CustomAddress.ToString() + "' where ID = " + productLocID.ToString());
                    }
                }
            }
            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// For each stockproduct row, records the product's bin and reorder settings at a location.
        /// When stock is on hand, it also creates an opening batch at that location.
        /// </summary>
        public void ImportProductsLocationsLink()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            DbDataReader dr = null;

            int counter = 0;
            int? reccount = Sql.ExecuteGetFirstValue("select count(*) from stockproduct");
            int totalRecords = reccount.Value;
            if (_callback != null)
            {
                _callback(counter, totalRecords, "stockproduct");
            }

            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, "select * from stockproduct");
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    Builder b = new Builder(dr, "BatchLocationLink");
                    Builder b1 = new Builder(dr, "Batch");
                    Builder b2 = new Builder(dr, "StockAllocation");

                    Builder b3 = new Builder(dr, "Linker");

                    int origLocationID = GetValueI(dr, "LocationID");
                    int origProductID = GetValueI(dr, "ProductID");

                    int origID = GetValueI(dr, "ID");


                    // A null StockQty becomes 0, which skips the batch step below.
                    decimal currentQty = ((decimal?)GetValueF(dr, "StockQty")).GetValueOrDefault();

                    // The location lookup is limited to the ProductLocation mapping, while the
                    // product lookup filters only on OldTable. A missing mapping gives 0.
                    int v4Locationid = Sql.ExecuteGetFirstValue("select v4ID from DataConversionLookup where OldID = " + origLocationID.ToString() + " and OldTable = 'stocklocations' AND v4Table = '[ProductLocation]'").GetValueOrDefault();
                    int v4ProductID = Sql.ExecuteGetFirstValue("select v4ID from DataConversionLookup where OldID = " + origProductID.ToString() + " and OldTable = 'products'").GetValueOrDefault();

                    string BINRef = GetValue(dr, "BINRef");
                    decimal reOrderLevel = Convert.ToDecimal(GetValueD(dr, "ReOrderLevel"));
                    decimal reOrderQty = Convert.ToDecimal(GetValueD(dr, "ReOrderQty"));


                    // A ProductLocationLink is written for every row, even when the quantity is 0
                    // or either lookup returned 0.
                    Builder linker = new Builder("ProductLocationLink");
                    linker.AddValue("ProductID", v4ProductID);
                    linker.AddValue("ProductLocationID", v4Locationid);
                    linker.AddValue("BINRef", BINRef);
                    linker.AddValue("ReOrderLevel", reOrderLevel);
                    linker.AddValue("ReOrderQty", reOrderQty);
                    linker.RunConversion("stockproduct", origID);

                    // Stock on hand becomes three rows, each needing the previous one's ID: a
                    // Batch, a BatchLocationLink for that batch at the location, and a
                    // StockAllocation against that link. StockQty 12 gives OriginalQuantity and
                    // AvailableQuantity 12 and an allocation Quantity of -12.
                    if (currentQty > 0)
                    {
                        b1.AddValue("BatchRef", "v3 Import");
                        // ReceivedDate is the day the import runs, not a date taken from the old
                        // data.
                        b1.AddValue("ReceivedDate", DateTime.Today);

                        int batchID = b1.RunConversion("stockproduct", origID);

                        b.AddValue("ProductID", v4ProductID);
                        b.AddValue("ProductLocationID", v4Locationid);
                        b.AddValue("OriginalQuantity", currentQty);
                        b.AddValue("AvailableQuantity", currentQty);
                        b.AddValue("DispatchedQuantity", 0);
                        b.AddValue("BatchID", batchID);

                        int batchLocationID = b.RunConversion("stockproduct", origID);

                        b2.AddValue("BatchLocationLinkID", batchLocationID);
                        b2.AddValue("Quantity", (currentQty * -1));
                        b2.AddValue("DispatchedQuantity", 0);
                        b2.AddValue("Reason", "v3 Import");
                        b2.RunConversion("stockproduct", origID);

                        // Any product holding stock is set to Stock, replacing the NonStock or
                        // Service type ImportProducts may have given it.
                        Sql.Execute("update product set ProductType = '" + TProduct.eProductType.Stock.ToString() + "' where id = " + v4ProductID.ToString());
                    }
                }
            }
            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        /// <summary>
        /// Runs entirely on the new database. It first refreshes each product's stock level through
        /// TBatchLocationLink.ProductStockLevelDirtywrite. It then sets each product's last-cost
        /// fields from its most recent dated purchase order.
        /// </summary>
        public void SetProductStockTotals()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            DbDataReader dr = null;
            int counter = 0;
            int? reccount = Sql.ExecuteGetFirstValue("select count(*) from product");
            int totalRecords = reccount.Value;
            if (_callback != null)
            {
                _callback(counter, totalRecords, "stockproduct");
            }

            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, "select * from product");
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    int productid = GetValueI(dr, "ID");
                    TBatchLocationLink.ProductStockLevelDirtywrite(productid);
                }
            }
            finally
            {
                // The reader's connection is closed here only when the current database is SQL
                // Server.
                if (TContext.Current.DbConfig.CurrDb.DatabaseType == Core.eDatabaseType.SQLServer)
                {
                    dbc.Close();
                }
            }
            //Get price of last pruchase order for products
            foreach (TProduct prod in TProduct.GetList(false))
            {
                List<TPurchaseOrder> tpos = TPurchaseOrder.GetListByProduct(prod.ID);
                // Orders without an OrderDate are dropped so the comparison below can read .Value
                // without throwing.
                tpos = tpos.FindAll(o => o.OrderDate.HasValue);
                //Sort by date
                tpos.Sort(delegate(TPurchaseOrder a, TPurchaseOrder b)
                {
                    // b is compared against a so the newest order sorts first. List.Sort is not
                    // stable, so the order of two same-day orders is not fixed.
                    return b.OrderDate.Value.CompareTo(a.OrderDate.Value);
                });
                if (tpos.Count > 0)
                {
                    // Deleted lines are included. When the product appears on several lines of
                    // that order, only the first line is used.
                    List<TPurchaseOrderItem> tpois = tpos[0].Items_IncludingDeleted.FindAll(o => o.ProductID == prod.ID);
                    if (tpois.Count > 0)
                    {
                        prod.UseLockingForThisObject = false;
                        prod.SomethingChanged = true;
                        // Discount is a percentage off PriceEach: PriceEach 50 and Discount 10
                        // give 50 - 0.10 * 50 = 45 before Rounding.Round.
                        prod.LastCost = Rounding.Round(tpois[0].PriceEach - (tpois[0].Discount / 100m) * tpois[0].PriceEach);
                        prod.LastCostCurrencyID = tpos[0].Currency.ID;
                        prod.LastCostCurrencyFormat = tpos[0].Currency.DisplayFormat;
                        prod.LastCostExchangeRate = tpos[0].ExchangeRate;
                        prod.LastCostPOID = tpos[0].ID;
                        prod.LastCostPODate = tpos[0].OrderDate.Value;
                        // Fixed at 1 whatever the purchase order line used.
                        prod.LastCostUnitOfPurchase = 1;
                        prod.Update();
                    }
                }
            }
        }

        #endregion

        #region Contacts

        /// <summary>
        /// Imports every contact; the overload below treats 0 as no row limit.
        /// </summary>
        public void ImportContacts()
        {
            ImportContacts(0);
        }

        //Add max retrieved for testing
        public void ImportContacts(int maxToImport)
        {
            // Imports contacts joined to their old customer. Only contacts whose customer maps to
            // a converted company are written. Each gets its phone, fax, mobile and email items, a
            // ContactLink to the customer's address grouping, and classification values from extra
            // columns.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            TOwnerCompany ownerCompany = new TOwnerCompany();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            string relevantData = "";
            // The join keeps only contacts whose custid matches a cust row. The same from/where
            // text serves both the count and the select.
            relevantData += "from contacts, cust ";
            relevantData += "where contacts.custid = cust.id ";

            string datatype = "Contact";
            string descriptiveType = "Contacts";

            int counter = 0;
            int? reccount = Sql.ExecuteGetFirstValue("select count(*) " + relevantData);
            int totalRecords = reccount.Value;
            if (_callback != null)
            {
                _callback(counter, totalRecords, descriptiveType);
            }

            int origContactID;

            string sqlString;

            // A positive maxToImport adds TOP N, so 50 gives 'select top 50 contacts.* from
            // contacts, cust ...'. The count above ignores the limit, so progress totals still
            // cover every joined contact.
            if (maxToImport > 0)
            {
                sqlString = string.Format("select top {0} contacts.* " + relevantData, maxToImport);
            }
            else
            {
                sqlString = "select contacts.* " + relevantData;
            }

            DbDataReader dr = null;
            DbConnection dbc = null;
            dr = Sql.ExecuteSQLGetDR(ref dbc, sqlString);

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                ClassificationBuilder cb = new ClassificationBuilder(dr, datatype, "contacts");
                while (dr.Read())
                {
                    origContactID = GetValueI(dr, "ID");

                    counter++;
                    if (counter % ModCounter == 0 && _callback != null)
                        _callback(counter, totalRecords, descriptiveType + ": " + origContactID.ToString());

                    int v4ContactID = 0;

                    int origCustomerID = GetValueI(dr, "CustID");

                    int v4CompanyID;

                    v4CompanyID = GetV4CompanyIDFromV3CustID(origCustomerID);


                    // Contacts whose customer has no converted company are skipped without any
                    // error message.
                    if (v4CompanyID > 0)
                    {
                        int v4AddressGroupingID = 0;

                        v4AddressGroupingID = GetV4AddressIDFromV3CustID(origCustomerID);
                        string mobileno = GetValue(dr, "mobileno");
                        string telno = GetValue(dr, "telno");
                        string faxno = GetValue(dr, "faxno");
                        string email = GetValue(dr, "email");
                        GetValue(dr, "default");
                        bool acccontact = GetValueB(dr, "AccountsContact");

                        Builder b = new Builder(dr, datatype);
                        string firstname = GetValue(dr, "firstname");
                        string surname = GetValue(dr, "surname");
                        b.AddColumn("salutation", "salutation");
                        // Names are trimmed only when present; a null firstname or surname is
                        // passed on as null.
                        if (surname != null)
                        {
                            surname = surname.Trim();
                        }
                        if (firstname != null)
                        {
                            firstname = firstname.Trim();
                        }
                        b.AddValue("firstname", firstname);
                        b.AddValue("surname", surname);
                        b.AddColumn("position", "position");
                        // The contact is written first because its new ID is needed by the contact
                        // items, the ContactLink and the classification values.
                        v4ContactID = b.RunConversion("contacts", origContactID);

                        List<TContactItem> ContactItems = new List<TContactItem>();

                        // Each channel is added through AddContactItem only when the old value is
                        // non-empty, tied to the new contact and the old contacts row.
                        if (telno != "" && telno != null)
                        {
                            if (ContactItems.Find(o => o.Value == telno && o.ContactType == eContactMethod.Telephone) == null)
                                AddContactItem(dr, v4ContactID, TContact.DatabaseTableName, eContactMethod.Telephone, telno, origContactID, "contacts");
                        }
                        if (faxno != "" && faxno != null)
                        {
                            if (ContactItems.Find(o => o.Value == faxno && o.ContactType == eContactMethod.Fax) == null)
                                AddContactItem(dr, v4ContactID, TContact.DatabaseTableName, eContactMethod.Fax, faxno, origContactID, "contacts");
                        }
                        if (mobileno != "" && mobileno != null)
                        {
                            if (ContactItems.Find(o => o.Value == mobileno && o.ContactType == eContactMethod.Mobile) == null)
                                AddContactItem(dr, v4ContactID, TContact.DatabaseTableName, eContactMethod.Mobile, mobileno, origContactID, "contacts");
                        }
                        if (email != "" && email != null )
                        {
                            if (ContactItems.Find(o => o.Value == email && o.ContactType == eContactMethod.Email) == null)
                                AddContactItem(dr, v4ContactID, TContact.DatabaseTableName, eContactMethod.Email, email, origContactID, "contacts");
                        }

                        b = new Builder(dr, "ContactLink");
                        b.AddValue("AddressGrouping", v4AddressGroupingID);
                        b.AddValue("ContactID", v4ContactID);
                        // MainContact comes from the old default column and InvoiceContact from
                        // AccountsContact.
                        b.AddColumn("MainContact", "default");
                        b.AddValue("InvoiceContact", acccontact);
                        b.RunConversion("contacts", origContactID);

                        // cb is shared across all rows, so v4ID is reset to the current contact
                        // before this row's column values are added.
                        cb.v4ID = v4ContactID;

                        cb.AddClassificationValueFromColumn("middlename");
                        cb.AddClassificationValueFromColumn("location");
                        cb.AddClassificationValueFromColumn("user1");
                        cb.AddClassificationValueFromColumn("user2");
                        cb.AddClassificationValueFromColumn("user3");
                        cb.AddClassificationValueFromColumn("user4");
                        cb.AddClassificationValueFromColumn("user5");
                    }
                }

                // Runs once after all rows, inside the try, so it is skipped if any row throws.
                UpdateAddressGrouping();
            }
            finally
            {
                if (dbc != null)
                {
                    dbc.Close();
                }
            }
        }

        #endregion

        #region Customers
        /// <summary>
        /// Passes 0 to the ImportCustBranches overload that takes an int.
        /// </summary>
        public void ImportCustBranches()
        {
            ImportCustBranches(0);
        }
        #endregion
    }
}
