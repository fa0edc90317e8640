/*
 * Imports credit items, currencies, FGas actions, payment banks, payments, payment links, payment
 * types and three product-price tables from tables read over _v3Connection into tables written
 * over _v4Connection, and post-processes project and quote totals on the target side. Most import
 * methods follow one pattern: count the source rows and open a reader while the shared
 * TContext.Current.DbConfig.CurrentConnectionSpec points at _v3Connection, switch that setting to
 * _v4Connection, then for each row fill a Builder with mapped columns and values and call
 * RunConversion with the source table and row ID. Progress goes to _callback every ModCounter
 * rows, and the reader's connection is closed in a finally block. Related rows such as product
 * allocations, addresses, contact items, notes and classifications are written around the main
 * RunConversion call, some of them using the ID it returns.
 */
using Garrora.Printing;
using Garrora.Utilities;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Garrora.Data
{
    public partial class Conversion
    {
        /// <summary>
        /// Converts each CreditDetails row into a CreditItem. When the source product maps to a
        /// target product, a non-stock product allocation is created first. Total and the tax
        /// columns are derived from Qty, TaxRate and NettPriceEa.
        /// </summary>
        public void ImportCreditItems()
        {

            string v3Table = "CreditDetails";
            string v4Table = "CreditItem";
            string objectTypeForProgress = "Credit Item";

            string sqlSource = "from " + v3Table;
            string sql = "select * " + sqlSource;

            // The count query and the reader below run on the source connection, and this setting
            // is shared, so it must be set before either call.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;
            DbDataReader dr;
            int i = 0;
            // The count is used only for progress reporting.
            int totalrecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + sqlSource);

            // Reports position 0 with the table name before the first row, so a listener sees the
            // total before any row is processed.
            if (_callback != null)
                _callback(i, totalrecords, v3Table);

            DbConnection cn = null;
            // cn receives the connection the reader runs on, and the finally block closes it.
            dr = Sql.ExecuteSQLGetDR(ref cn, sql);
            try
            {
                // This is switched only after the reader is open, so dr keeps reading from the
                // connection it was opened on, while the lookups and writes inside the loop use
                // the target connection.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                new ClassificationBuilder(dr, v4Table, v3Table);
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");

                    // i counts rows read, and the callback fires only when i is a multiple of
                    // ModCounter. With a ModCounter of 50 it would fire at rows 50, 100, 150 and
                    // so on.
                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalrecords, objectTypeForProgress + ": " + v3ID.ToString());

                    // A fresh Builder per row collects target values. AddValue sets a computed
                    // value, and AddColumn copies a source column, with the target name first and
                    // the source name second.
                    Builder j = new Builder(dr, v4Table);
                    decimal taxamount = 0;
                    // Qty, TaxRate and NettPriceEa are read once here because they feed the
                    // allocation quantity, the tax amount, Total, Quantity and Price below.
                    decimal unit_qty = (decimal)GetValueFNN(dr, "Qty");
                    decimal taxRate = (decimal)GetValueFNN(dr, "TaxRate");
                    decimal unitNetPrice = (decimal)GetValueFNN(dr, "NettPriceEa");





                    // Credits should not touch the stock - the allocation only holds the data.

                    TProductAllocation prodAlloc = null;
                    // The allocation is created only when the source ProductID is positive and
                    // maps to a positive target product ID. Otherwise the item gets no
                    // ProductAllocationID.
                    int v3ProductID = GetValueI(dr, "ProductID");
                    if (v3ProductID > 0)
                    {
                        int v4ProductID = GetV4ProductDIDFromV3ProductID(v3ProductID);
                        if (v4ProductID > 0)
                        {
                            // Add(false) is called before the properties are set and Update()
                            // after them, and prodAlloc.ID is read only after Update() for the
                            // ProductAllocationID column.
                            prodAlloc = new TProductAllocation();
                            prodAlloc.Add(false);
                            prodAlloc.ProductID = v4ProductID;
                            prodAlloc.ControlsStock = false;
                            // V3ID and V3Table record which source row the allocation came from.
                            prodAlloc.V3ID = v3ID;
                            prodAlloc.V3Table = "CreditDetails";
                            prodAlloc.Quantity = Convert.ToDecimal(unit_qty);
                            prodAlloc.Update();
                            j.AddValue("ProductAllocationID", prodAlloc.ID);
                        }
                    }



                    // Credit and tax code references are looked up by their source IDs. When a
                    // lookup returns null, the column is left unset rather than written.
                    TCredit credit = (TCredit)GenericV4ObjectLookup(typeof(TCredit), GetValueI(dr, "CreditID"));
                    if (credit != null)
                        j.AddValue("CreditID", credit.ID);

                    TTaxCode taxCode = (TTaxCode)GenericV4ObjectLookup(typeof(TTaxCode), GetValueI(dr, "VATCode"));
                    if (taxCode != null)
                        j.AddValue("TaxCodeID", taxCode.ID);

                    // TaxRate is a percentage. NettPriceEa 10, TaxRate 20 and Qty 3 give 10 × 0.20
                    // × 3 = 6. A rate of zero or below leaves taxamount at 0.
                    if (taxRate > 0) { taxamount = (unitNetPrice * (taxRate / 100)) * unit_qty; }

                    // Total is the net line value before tax; the same example gives 3 × 10 = 30.
                    decimal total = unit_qty * unitNetPrice;


                    j.AddValue("Total", total);
                    j.AddValue("TaxAmount", Garrora.Utilities.Rounding.Round(taxamount, 2));
                    // TaxAmount takes the value rounded to two places, while the unrounded column
                    // keeps full precision. Example: 1.005 is stored as 1.005 here and as the
                    // rounded value in TaxAmount.
                    j.AddValue("TaxAmountNotRounded", taxamount);
                    j.AddValue("CostFromPOItem", false);
                    j.AddColumn("PartReference", "PartRef");
                    // Both the plain-text and the HTML description columns are filled from the
                    // same Description source column.
                    j.AddColumn("Description_PlainText", "Description");
                    j.AddColumn("Description_HTML", "Description");
                    j.AddValue("Quantity", unit_qty);
                    // QuantityDispatched is set to the full line quantity.
                    j.AddValue("QuantityDispatched", unit_qty);
                    j.AddColumn("UnitOfSale", "UnitOfSale");
                    j.AddColumn("CostEach", "CostEach");
                    j.AddValue("TaxRate", taxRate);
                    j.AddValue("Price", unitNetPrice);

                    j.AddColumn("ItemOrder", "Ord");
                    j.AddColumn("SageNominalCode2", "SageNominalCode");
                    j.AddColumn("AccountsDepartment", "SageDept");


                    // The ID returned by RunConversion is not kept, because nothing else is
                    // written for a credit item after it.
                    j.RunConversion(v3Table,v3ID);
                }
            }
            finally
            {
                // The null check covers the case where ExecuteSQLGetDR returned without setting
                // cn.
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Copies each Currencies row into Currency, renaming Format to DisplayFormat and ERateDate
        /// to RateDate. The other seven columns keep their names, apart from letter case.
        /// </summary>
        public void ImportCurrency()
        {
            string v3Table = "Currencies";
            string v4Table = "Currency";
            string objectTypeForProgress = "Currency";

            string sqlSource = "from " + v3Table;
            string sql = "select * " + sqlSource;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;
            DbDataReader dr;
            int i = 0;
            int totalrecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + sqlSource);

            if (_callback != null)
                _callback(i, totalrecords, v3Table);

            DbConnection cn = null;
            dr = Sql.ExecuteSQLGetDR(ref cn, sql);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                new ClassificationBuilder(dr, v4Table, v3Table);
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");

                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalrecords, objectTypeForProgress + ": " + v3ID.ToString());

                    Builder j = new Builder(dr, v4Table);


                    string isocode = GetValue(dr, "ISOCodeA");
                    // Single quotes in the code are doubled, and a null code becomes an empty
                    // string, before it is placed inside the SQL literal.
                    Sql.ExecuteSQLGetFirstValueS(Sql.Format("select ISOCODEA from [{0}] where ISOCODEA = '{1}'", v4Table, (isocode ?? "").Replace("'", "''")));

                    j.AddColumn("ISOCODEN", "ISOCodeN");
                    j.AddColumn("ISOName", "ISOName");
                    j.AddColumn("ISOCODEA", "ISOCodeA");
                    j.AddColumn("Country", "Country");
                    j.AddColumn("DisplayFormat", "Format");
                    j.AddColumn("Symbol", "Symbol");
                    j.AddColumn("ExchangeRate", "ExchangeRate");
                    j.AddColumn("SageID", "SageID");
                    j.AddColumn("RateDate", "ERateDate");

                    j.RunConversion(v3Table,v3ID);
                }
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Converts each FGasActions row into an FGas record, resolving equipment, job, site
        /// address, action-type classification and engineer to target IDs. It then attaches the
        /// notes and the action-type classification to the new record.
        /// </summary>
        public void ImportFGas()
        {
            string v3Table = "FGasActions";
            string v4Table = "FGas";
            string objectTypeForProgress = "FGas";

            string sqlSource = "from " + v3Table;
            string sql = "select * " + sqlSource;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;
            DbDataReader dr;
            int i = 0;
            int totalrecords = Sql.ExecuteGetFirstValue("select count(*) " + sqlSource) ?? 0;

            if (_callback != null)
                _callback(i, totalrecords, v3Table);

            DbConnection cn = null;
            dr = Sql.ExecuteSQLGetDR(ref cn, sql);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                // This builder is kept in a variable because its v4ID is set per row below, before
                // the classification value is added.
                ClassificationBuilder fgasClassBuilder = new ClassificationBuilder(dr, v4Table, v3Table);
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");

                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalrecords, objectTypeForProgress + ": " + v3ID.ToString());

                    Builder j = new Builder(dr, v4Table);

                    // Each of the three references is added only when its lookup finds an object.
                    // The source SiteID goes into the AddressID target column.
                    TEquipment equipment = (TEquipment)GenericV4ObjectLookup(typeof(TEquipment), GetValueI(dr, "EquipID"));
                    if (equipment != null)
                        j.AddValue("EquipID", equipment.ID);

                    TJob job = (TJob)GenericV4ObjectLookup(typeof(TJob), GetValueI(dr, "JobID"));
                    if (job != null)
                        j.AddValue("JobID", job.ID);

                    TAddress address = (TAddress)GenericV4ObjectLookup(typeof(TAddress), GetValueI(dr, "SiteID"));
                    if (address != null)
                        j.AddValue("AddressID", address.ID);

                    // Zero means no classification matched, and the column is then left unset
                    // below.
                    int fgasActionTypeClassificationID = GetV4ClassificationID(GetV4FGasParentID, GetValue(dr, "ActionType"));


                    // The engineer's name is split on spaces, and only the first two parts are
                    // used. 'Sam Lee' gives Sam and Lee, and 'Sam Lee Jones' also gives Sam and
                    // Lee. A single word or a null name leaves both names empty.
                    string[] engineerName = (GetValue(dr, "Engineer") ?? "").Split(' ');
                    string firstName = "";
                    string surName = "";
                    if (engineerName.Length > 1)
                    {
                        firstName = engineerName[0];
                        surName = engineerName[1];
                    }



                    // The lookup runs even with empty names. An ID of 0 means no match, and
                    // EngineerID is then left unset.
                    int engineerID = GetV4ContactIDFromContactName(firstName, surName);

                    if (fgasActionTypeClassificationID != 0)
                        j.AddValue("ActionTypeClassificationID", fgasActionTypeClassificationID);

                    if (engineerID != 0)
                        j.AddValue("EngineerID", engineerID);

                    j.AddColumn("RefrigerantAdded", "RefrigerantAdded");
                    j.AddColumn("RefrigerantRemoved", "RefrigerantRemoved");
                    j.AddColumn("FirstTimeInstallation", "FirstTimeInstallation");
                    j.AddColumn("Disposal", "Disposal");
                    j.AddColumn("TransferNoteRef", "TransferNoteRef");
                    j.AddColumn("UseJobWorkDoneNotes", "UseJobWorkDoneNotes");
                    j.AddColumn("LastSystemCharge", "LastSystemCharge");
                    j.AddColumn("Date", "Date");
                    j.AddColumn("LeakageAmount", "LeakageAmount");

                    // RunConversion returns the new record's ID, which the notes and
                    // classification steps below need, so they must come after it.
                    int prodID = j.RunConversion(v3Table,v3ID);

                    string notes = GetValue(dr, "Notes");

                    // Notes are stored against the TFGas table and the new ID, together with the
                    // source table and ID.
                    AddNotes(prodID, TFGas.DatabaseTableName, notes, v3Table, v3ID);

                    // v4ID must be set before AddClassificationValueFromColumn, so that the
                    // ActionType value belongs to this row's new record.
                    fgasClassBuilder.v4ID = prodID;
                    fgasClassBuilder.AddClassificationValueFromColumn("ActionType");


                }
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Converts each BankDetails row into a PaymentBank, a linked Address and contact items on
        /// that address. The bank is written first because the address needs its ID as foreignID.
        /// The address is written before the contact items because they are attached to the address
        /// ID.
        /// </summary>
        public void ImportPaymentBanks()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            Builder j;

            string source = "select * from BankDetails";
            // Unlike the table-driven importers, there is no initial callback, so the first
            // progress report comes at the first multiple of ModCounter.
            int totalCount = (int)Sql.ExecuteGetFirstValue("select count(*) from BankDetails");
            int i = 0;

            DbConnection sqlconnection = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref sqlconnection, source);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalCount, "Payment Type: ");

                    int v3ID = GetValueI(dr, "ID");


                    // The contact fields are read before any builder is created. The telephone
                    // field is later turned into a list by SortTelephones.
                    string CSV_TelNos = GetValue(dr, "TelNos", true);
                    string CSV_FaxNo = GetValue(dr, "FaxNo", true);
                    string CSV_Email = GetValue(dr, "Email", true);
                    string CSV_Url = GetValue(dr, "www", true);

                    j = new Builder(dr, "PaymentBank");

                    j.AddColumn("BankName", "BankName");
                    j.AddColumn("AccountNo", "AccountNo");
                    j.AddColumn("SortCode", "SortCode");
                    j.AddColumn("SageCode", "SageCode");
                    j.AddColumn("AccountName", "AccountName");

                    // CurrencyID is nullable and is passed to AddValue whether or not the source
                    // currency mapped.
                    int? CurrencyID = GetV4CurrencyIDFromV3CurrencyID(GetValueI(dr, "CurrencyID"));
                    j.AddValue("CurrencyID", CurrencyID);


                    // The new bank ID is kept for the address's foreignID and for the
                    // AddressGrouping update.
                    int v4PaymentBankID = j.RunConversion("BankDetails", v3ID);


                    // !!!! ADD ADDRESS !!!!
                    j = new Conversion.Builder(dr, "Address");
                    j.AddValue("description", "Main address");
                    j.AddColumn("line1", "add1");
                    j.AddColumn("line2", "add2");
                    j.AddColumn("line3", "add3");
                    j.AddColumn("town", "town");
                    j.AddColumn("county", "county");
                    // The country is matched by name, and a null name skips the lookup. Any
                    // exception from TCountry is caught, so the address is then written without a
                    // countrycode.
                    string country = GetValue(dr, "Country");
                    TCountry v4Country = null;
                    try { if (country != null) v4Country = new TCountry(country, TCountry.eCountryQueryType.countryName); }
                    catch { }
                    if (v4Country != null)
                        j.AddValue("countrycode", v4Country.Code);

                    j.AddColumn("postcode", "pcode");

                    // foreignID and foreignTable link the address to the bank just written. The
                    // table name is stored with its brackets.
                    j.AddValue("foreignID", v4PaymentBankID);
                    j.AddValue("foreignTable", "[PaymentBank]");
                    // The address is converted under the same source table and ID as the bank, so
                    // one BankDetails row yields two converted records.
                    int v4BankAddressID = j.RunConversion("BankDetails", v3ID);

                    // Fix the grouping id, so that every contact item corresponds to the correct address
                    Sql.Execute(Sql.Format("update [PaymentBank] set [AddressGrouping]={0} where [ID]={1}", v4BankAddressID, v4PaymentBankID));



                    // !!!! ADD CONTACT ITEMS !!!!
                    List<TContactItem> telephones = SortTelephones(CSV_TelNos, v3ID, "bankdetails");
                    // Each telephone becomes a Telephone contact item on the address ID under the
                    // address table name, not on the bank.
                    foreach (TContactItem telephone in telephones)
                    {
                        AddContactItem(dr, v4BankAddressID, TAddress.DatabaseTableName, eContactMethod.Telephone, telephone.Value, v3ID, "bankdetails");
                    }

                    // Fax, email and web address are each added only when the source field is not
                    // null. These calls pass an extra true argument that the telephone calls do
                    // not.
                    if (CSV_FaxNo != null) AddContactItem(dr, v4BankAddressID, TAddress.DatabaseTableName, eContactMethod.Fax, CSV_FaxNo, v3ID, "bankdetails", true);
                    if (CSV_Email != null) AddContactItem(dr, v4BankAddressID, TAddress.DatabaseTableName, eContactMethod.Email, CSV_Email, v3ID, "bankdetails", true);
                    if (CSV_Url != null) AddContactItem(dr, v4BankAddressID, TAddress.DatabaseTableName, eContactMethod.URL, CSV_Url, v3ID, "bankdetails", true);


                    // UpdateAddressGrouping runs once per bank row, after that row's address and
                    // contact items exist.
                    UpdateAddressGrouping();

                }
            }
            finally
            {
                if (sqlconnection != null)
                    sqlconnection.Close();
            }

        }

        /// <summary>
        /// Copies each Payments row into Payment, taking all eight columns by their source names
        /// with no lookups or derived values.
        /// </summary>
        public void ImportPayments()
        {

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;
            Builder j;

            string source = "select * from Payments";
            int totalCount = (int)Sql.ExecuteGetFirstValue("select count(*) from Payments");
            int i = 0;

            DbConnection sqlconnection = null;
            dr = Sql.ExecuteSQLGetDR(ref sqlconnection, source);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalCount, "Payment Type: ");

                    int v3ID = GetValueI(dr, "ID");

                    j = new Conversion.Builder(dr, "Payment");

                    j.AddColumn("PaymentDate", "PaymentDate");
                    j.AddColumn("ProcessDate", "ProcessDate");
                    j.AddColumn("PaymentType", "PaymentType");
                    j.AddColumn("Amount", "Amount");
                    j.AddColumn("BankID", "BankID");
                    j.AddColumn("PaymentCancelled", "PaymentCancelled");
                    j.AddColumn("PaymentCancelledDate", "PaymentCancelledDate");
                    j.AddColumn("Reference", "Reference");

                    j.RunConversion("Payments", v3ID);
                }
            }
            finally
            {
                if (sqlconnection != null)
                    sqlconnection.Close();
            }
        }

        /// <summary>
        /// Rebuilds each PaymentLink row by mapping its payment, invoice item, invoice, credit item
        /// and credit IDs through the lookup helpers.
        /// </summary>
        public void ImportPaymentLinks()
        {

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;
            Builder j;

            string source = "select * from PaymentLink";
            int totalCount = (int)Sql.ExecuteGetFirstValue("select count(*) from PaymentLink");
            int i = 0;

            DbConnection sqlconnection = null;
            dr = Sql.ExecuteSQLGetDR(ref sqlconnection, source);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalCount, "Payment Links: ");

                    int v3ID = GetValueI(dr, "ID");
                    int v3PaymentID = GetValueI(dr, "PaymentID");
                    int v4PaymentID = GetV4PaymentIDFromV3PaymentID(v3PaymentID);

                    int v4InvoiceItemID = GetV4InvoiceItemIDFromV3InvoiceItemID(GetValueI(dr, "InvItemID"));
                    int v4InvoiceID = GetV4InvoiceIDFromV3InvoiceID(GetValueI(dr, "InvMainID"));
                    int v4CreditItemID = GetV4CreditItemIDFromV3CreditItemID(GetValueI(dr, "CreditItemID"));
                    int v4CreditID = GetV4CreditIDFromV3CreditID(GetValueI(dr, "CreditMainID"));

                    // All five mapped IDs are added without the null or zero checks used by the
                    // other importers. CarriagePayment is the only column copied directly.
                    j = new Conversion.Builder(dr, "PaymentLink");
                    j.AddValue("PaymentID", v4PaymentID);
                    j.AddValue("InvoiceItemID", v4InvoiceItemID);
                    j.AddValue("InvoiceID", v4InvoiceID);
                    j.AddValue("CreditID", v4CreditID);
                    j.AddValue("CreditItemID", v4CreditItemID);
                    j.AddColumn("CarriagePayment", "CarriagePayment");

                    j.RunConversion("PaymentLink", v3ID);
                }
            }
            finally
            {
                if (sqlconnection != null)
                    sqlconnection.Close();
            }
        }

        /// <summary>
        /// Converts each PaymentTypes row into PaymentType, storing NominalCode in the NominalCode2
        /// column. Any exception from counting, opening or converting is caught by the outer
        /// handler, which ends the import at that point without reporting it.
        /// </summary>
        public void ImportPaymentTypes()
        {

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            // Payment Types Import
            DbDataReader dr;
            Builder j;


            string source = "select * from PaymentTypes";

            try
            {
                int totalCount = (int)Sql.ExecuteGetFirstValue("select count(*) from PaymentTypes");
                int i = 0;

                DbConnection sqlconnection = null;
                dr = Sql.ExecuteSQLGetDR(ref sqlconnection, source);
                try
                {
                    TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                    while (dr.Read())
                    {
                        if (((++i % ModCounter) == 0) && _callback != null)
                            _callback(i, totalCount, "Payment Type: ");

                        int v3ID = GetValueI(dr, "ID");

                        j = new Builder(dr, "PaymentType");

                        string description = GetValue(dr, "Description");
                        bool paidInAdvance = GetValueB(dr, "PaidInAdvance");
                        string nominalCode = GetValue(dr, "NominalCode");

                        j.AddValue("Description", description);
                        j.AddValue("PaidInAdvance", paidInAdvance);
                        j.AddValue("NominalCode2", nominalCode);



                        j.RunConversion("PaymentTypes", v3ID);

                    }
                }
                finally
                {
                    // The inner finally closes the connection before the outer catch discards the
                    // exception.
                    if (sqlconnection != null)
                        sqlconnection.Close();
                }
            }
            catch(Exception)
            {
                
            }


        }

        /// <summary>
        /// Converts ProductPricesCustomer rows, mapping CustID and ProductID through in-memory
        /// lists and folding Markup and Discount into one signed Markup value. Rows whose customer
        /// or product has no target match are skipped without being written.
        /// </summary>
        public void ImportProductPricesCustomer()
        {
            string v3Table = "ProductPricesCustomer";
            string v4Table = "ProductPricesCustomer";
            string objectTypeForProgress = "ProductPricesCustomer";

            string sqlSource = "from " + v3Table;
            string sql = "select * " + sqlSource;

            // The target company and product lists are loaded once, on the target connection,
            // before switching to the source connection for the count and the reader. Each row
            // then searches these lists by V3ID instead of querying.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

            List<TCompany> v4Comps = TCompany.GetList();
            List<TProduct> v4Prods = TProduct.GetList(false);

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;
            DbDataReader dr;
            int i = 0;
            int totalrecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + sqlSource);

            if (_callback != null)
                _callback(i, totalrecords, v3Table);

            DbConnection cn = null;
            dr = Sql.ExecuteSQLGetDR(ref cn, sql);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                new ClassificationBuilder(dr, v4Table, v3Table);
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");

                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalrecords, objectTypeForProgress + ": " + v3ID.ToString());

                    Builder j = new Builder(dr, v4Table);

                    int v3CompID = GetValueI(dr, "CustID");

                    // A null Markup or Discount is treated as 0.
                    float markup = GetValueF(dr, "Markup") ?? 0;
                    float discount = GetValueF(dr, "Discount") ?? 0;

                    // Find returns the first company whose V3ID matches, or null, and each call
                    // walks the list.
                    TCompany v4Comp = v4Comps.Find(dComp => dComp.V3ID == v3CompID);
                    if (v4Comp != null)
                    {
                        j.AddValue("CustomerID", v4Comp.ID);

                        int v3ProdID = GetValueI(dr, "ProductID");
                        TProduct v4Prod = v4Prods.Find(dProd => dProd.V3ID == v3ProdID);

                        if (v4Prod != null)
                        {
                            j.AddValue("ProductID", v4Prod.ID);

                            j.AddColumn("FixedSellingPrice", "FixedSellingPrice");
                            j.AddColumn("UseBasePrice", "UseBasePrice");
                            j.AddColumn("SellPrice", "SellPrice");

                            // A positive markup is stored as it is and the discount is ignored;
                            // otherwise the discount is stored negated. Markup 10 with Discount 5
                            // gives 10, Markup 0 with Discount 15 gives -15, and both 0 give 0.
                            if(markup > 0)
                            {
                                j.AddValue("Markup", markup);

                            }
                            else
                            {
                                j.AddValue("Markup", -discount);

                            }

                            // An exception from RunConversion is caught for this row only, so the
                            // loop moves on to the next row.
                            try { j.RunConversion(v3Table,v3ID); } catch { }
                        }
                    }

                }
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Copies each ProductPricesTradeDescription row into the table of the same name, carrying
        /// only its Description column.
        /// </summary>
        public void ImportProductPricesTradeDescription()
        {
            string v3Table = "ProductPricesTradeDescription";
            string v4Table = "ProductPricesTradeDescription";
            string objectTypeForProgress = "ProductPricesTradeDescription";

            string sqlSource = "from " + v3Table;
            string sql = "select * " + sqlSource;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;
            DbDataReader dr;
            int i = 0;
            int totalrecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + sqlSource);

            if (_callback != null)
                _callback(i, totalrecords, v3Table);

            DbConnection cn = null;
            dr = Sql.ExecuteSQLGetDR(ref cn, sql);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                new ClassificationBuilder(dr, v4Table, v3Table);
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");

                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalrecords, objectTypeForProgress + ": " + v3ID.ToString());

                    Builder j = new Builder(dr, v4Table);

                    j.AddColumn("Description", "Description");
                    j.RunConversion(v3Table,v3ID);
                }
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Copies ProductPricesTrade rows, mapping DescriptionID to the converted description and
        /// copying Markup and Discount as separate columns, unlike the customer price import.
        /// </summary>
        public void ImportProductPricesTrade()
        {
            string v3Table = "ProductPricesTrade";
            string v4Table = "ProductPricesTrade";
            string objectTypeForProgress = "ProductPricesTrade";

            string sqlSource = "from " + v3Table;
            string sql = "select * " + sqlSource;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;
            DbDataReader dr;
            int i = 0;
            int totalrecords = (int)Sql.ExecuteGetFirstValue("select count(*) " + sqlSource);

            if (_callback != null)
                _callback(i, totalrecords, v3Table);

            DbConnection cn = null;
            dr = Sql.ExecuteSQLGetDR(ref cn, sql);
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                new ClassificationBuilder(dr, v4Table, v3Table);
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");

                    if (((++i % ModCounter) == 0) && _callback != null)
                        _callback(i, totalrecords, objectTypeForProgress + ": " + v3ID.ToString());

                    Builder j = new Builder(dr, v4Table);

                    // DescriptionID is left unset when no converted description matches the source
                    // ID.
                    TProductPricesTradeDescription v4PPTD = (TProductPricesTradeDescription)GenericV4ObjectLookup(typeof(TProductPricesTradeDescription), GetValueI(dr, "DescriptionID"));
                    if (v4PPTD != null)
                        j.AddValue("DescriptionID", v4PPTD.ID);

                    j.AddColumn("FixedSellingPrice", "FixedSellingPrice");
                    j.AddColumn("UseBasePrice", "UseBasePrice");
                    j.AddColumn("SellPrice", "SellPrice");
                    j.AddColumn("Markup", "Markup");
                    j.AddColumn("Discount", "Discount");

                    j.RunConversion(v3Table,v3ID);
                }
            }
            finally
            {
                if (cn != null)
                    cn.Close();
            }
        }

        /// <summary>
        /// Recomputes each project's TotalEstimatedCharge and TotalEstimatedCost as sums of Total
        /// and CostTotal over its JobCostingItem rows, using two UPDATE statements per project.
        /// </summary>
        public void PostProcessProjectJCTotals()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            foreach (TProject project in TProject.GetList())
            {

                // SUM over no matching rows yields NULL, so a project with no job costing items
                // gets NULL totals, not 0.
                Sql.Execute(Sql.Format("update [Project] Set TotalEstimatedCharge = (select SUM([JobCostingItem].Total) from JobCostingItem where ProjectID = {0}) where id={0};",
    project.ID));

                Sql.Execute(Sql.Format("update [Project] Set TotalEstimatedCost = (select SUM([JobCostingItem].CostTotal) from JobCostingItem where ProjectID = {0}) where id={0};",
    project.ID));

            }
        }

        /// <summary>
        /// Recomputes each quote's Total as its item totals plus Callout and Carriage, choosing the
        /// SQL dialect by database type.
        /// </summary>
        public void PostProcessQuotes()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            foreach (TQuote quote in TQuote.GetList())
            {
                // On SQL Server, IsNull turns an empty item sum into 0, so the quote total is
                // callout plus carriage. On Access, IIF does the same.
                if (TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer)
                {

                // Example: items totalling 100, Callout 20 and Carriage 5 give a Total of 125. If
                // Callout or Carriage is NULL, the whole sum is NULL.
                Sql.Execute(Sql.Format("update [Quote] Set Total = ((select IsNull(SUM([QuoteItem].[Total]), 0) from QuoteItem where QuoteID = {0}) + Quote.Callout + Quote.Carriage) where id={0};",
       quote.ID
                 ));

                }
                else
                {
                    // SUM appears twice because IIF needs it both for the test and for the result.
                    Sql.Execute(Sql.Format("update [Quote] Set Total = ((select IIF(SUM([QuoteItem].Total) IS NULL, 0, SUM([QuoteItem].Total)) from QuoteItem where QuoteID = {0}) + [Quote].Callout + [Quote].Carriage) where id={0};",
            quote.ID
                      ));

                }
            }
        }

        /// <summary>
        /// Reads every remaining row of rdrGroupV3 into V3Groups as a JCGroup built from JCID,
        /// Title, Qty and ID. A row whose read or construction throws is skipped silently. The
        /// reader is not closed here, so the caller keeps ownership of it and its connection.
        /// </summary>
        private void BuildGroupsForJCAndQuote(DbDataReader rdrGroupV3)
        {

            while (rdrGroupV3.Read())
            {
                try
                {

                    V3Groups.Add(new JCGroup(GetValueI(rdrGroupV3, "JCID")
                                    , GetValue(rdrGroupV3, "Title")
                                    , GetValueFNN(rdrGroupV3,"Qty")
                                    , GetValueI(rdrGroupV3, "ID")));

                }
                catch { }
            }
        }

    }
}
