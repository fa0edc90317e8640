

/*
 * Moves v3 invoices, their line items and their job links into v4. ImportInvoices reads invmain,
 * optionally capped, and builds each v4 Invoice with totals pre-aggregated from invDetails. It
 * then adds print records, project and sales-order links and audit notes against the new ID.
 * ImportJobToInvoiceLinks makes a second pass over invmain to link each invoice to its converted
 * job. ImportInvoiceItems converts invDetails rows into InvoiceItem rows, reduces quantities by
 * recorded returns and reads each item's date from the converted v4 invoice, so ImportInvoices
 * should run before it. All three read through the v3 spec and write through the v4 spec.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;
using System.Drawing.Imaging;
using System.Drawing.Printing;
using System.Linq;
using System.Web;
using System.Windows.Forms;
using System.Xml.Serialization;






using File = System.IO.File;

namespace Garrora.Data
{
    public partial class Conversion
    {
        public void ImportInvoices()
        {
            // Passing 0 means no row limit in the overload below.
            ImportInvoices(0);
        }
        /// <summary>
        /// A maxToImport above 0 caps how many invmain rows are read; 0 or less reads all of them.
        /// </summary>
        public void ImportInvoices(int maxToImport)
        {
            //Get Item V4 Values
            Int32 xDeliveryAddressID;
            Int32 xInvoiceAddressID;

            // prefetch all v4 tax codes
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            var xTaxCodes = TTaxCode.GetList();
            var xCurrencies = TCurrency.GetList();
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            //Get Total Number to Import
            int TotalNum = Sql.ExecuteGetFirstValue("select count(*) from invmain").Value;
            Int32 TicksCounter = 0;
            if (_callback != null)
            {
                _callback(TicksCounter, TotalNum, "Invoices");
            }
            string sql;
            if (maxToImport > 0)
            {
                // For example, a cap of 500 produces select top 500 * from invmain.
                sql = $"select top {maxToImport} * from invmain ";
            }
            else
            {
                sql = "select * from invmain ";
            }
            DbConnection conn = null;
            
            // These statements change the v3 data in place before any reads. Null quantities
            // become 0 and a zero or null unitOfSale becomes 1, so the totals query below does not
            // divide by a zero or null unit of sale.
            Sql.Execute("update invDetails Set qty=0 where (qty is Null)");
            Sql.Execute("update invDetails Set unitOfSale=1 where (unitOfSale=0 or unitOfSale is Null)");

            DbDataReader xdbr = Sql.ExecuteSQLGetDR(ref conn, sql);

            try
            {
                //Get the the total invoice values for each invoice
                List<v3TotalInvoiceValues> TotalInvoiceValues = new List<v3TotalInvoiceValues>();
                // This works like the template totals, but each quantity is first divided by
                // UnitOfSale. For example, Qty 12, UnitOfSale 6, NettPriceEa 10, Markup 0 and
                // TaxRate 20 give TotalNett 20 and VATAmount 4.00. VAT is rounded per line before
                // summing.
                string TotalQuery = "SELECT InvID, SUM(ROUND(((Qty /UnitOfSale * (InvDetails.NettPriceEa + InvDetails.NettPriceEa * InvDetails.Markup / 100) * InvDetails.TaxRate / 100)), 2)) AS VATAmount, ";
                TotalQuery += "SUM (InvDetails.Qty/InvDetails.unitOfSale*(InvDetails.NettPriceEa+(InvDetails.NettPriceEa*InvDetails.Markup/100))) AS TotalNett FROM InvDetails GROUP BY InvID";
                DbDataReader InvTotals = Sql.ExecuteSQLGetDR(ref conn, TotalQuery);

                while (InvTotals.Read())
                {
                    int xInvID = GetValueI(InvTotals, "InvID");
                    decimal xTotalNett = GetValueDec(InvTotals, "TotalNett");
                    decimal xTotalVatAmount = GetValueDec(InvTotals, "VATAmount");
                    // Each entry pairs a v3 InvID with its VAT and nett sums; the loop finds them
                    // by the v3 invoice ID.
                    TotalInvoiceValues.Add(new v3TotalInvoiceValues(xInvID, xTotalVatAmount, xTotalNett));
                }

                //Revert to V4 DB
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                //loop through all existing invoices
                while (xdbr.Read())
                {
                    //hack to display feedback every n adds
                    if ((++TicksCounter % ModCounter) == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(TicksCounter, TotalNum, "Invoice: " + GetValue(xdbr, "invno"));
                        }
                    }
                    Int32 xID = GetValueI(xdbr, "ID");
                    Int32 xJCID = GetValueI(xdbr, "JCID");
                    Int32 xProjectID = 0;
                    // A JCID of 0 or less leaves xProjectID at 0, which skips the project link
                    // after the save.
                    if (xJCID > 0)
                    {
                        xProjectID = GetV4ProjectIDFromV3JobCostID(xJCID);
                    }
                    Builder xBuilder = new Builder(xdbr, "Invoice");
                    int xv4JobAddressID = 0;
                    string xCustomAddress = GetValue(xdbr, "InvAddress");
                    string xDelStr = GetValue(xdbr, "DeliveryAddress");



                    Int32 xv3CustID = GetValueI(xdbr, "CustID");
                    Int32 xv3Category = GetValueI(xdbr, "Category");
                    Int32 xSalesOrder = GetValueI(xdbr, "SalesOrder");
                    bool xPrinted = GetValueB(xdbr, "Printed");
                    int terms = Convert.ToInt32(GetValueI(xdbr, "Terms"));

                    xDeliveryAddressID = GetV4AddressIDFromV3CustID(xv3CustID);

                    xInvoiceAddressID = GetV4InvoiceAddressIDFromV3CustID(xv3CustID);

                    int v4CompanyId = GetV4CompanyIDFromV3CustID(xv3CustID);
                    // The exchange rate date is the moment of import, not a v3 value; ExchangeRate
                    // itself is copied from the v3 column below.
                    DateTime ExchDate = DateTime.Now;
                    int v4Classification = GetV4Classification(xv3Category, "InvTypes");

                    int v3TaxCode = GetValueI(xdbr, "CarriageVATCode");
                    // The carriage VAT code and the currency are mapped through the preloaded v4
                    // lists; a missing match writes 0.
                    var xnew = xTaxCodes.Find((TTaxCode v4TaxCode) => v4TaxCode.Code == v3TaxCode);
                    int v4TaxCode = 0;
                    if (xnew != null)
                        v4TaxCode = xnew.ID;

                    int v3CurrencyID = GetValueI(xdbr, "CurrencyID");
                    var xNewCurrency = xCurrencies.Find(cValues => cValues.V3ID == v3CurrencyID);
                    int xV4CurrencyID = 0;
                    if (xNewCurrency != null)
                        xV4CurrencyID = xNewCurrency.ID;

                    int xDelAddressID = 0;


                    // Both address IDs are written as 0. The v3 invoice and delivery address text
                    // is kept in the v3InvoiceAddress and v3DeliveryAddress columns.
                    xBuilder.AddColumn("v3InvoiceAddress", "InvAddress");
                    xBuilder.AddColumn("v3DeliveryAddress", "DeliveryAddress");
                    xBuilder.AddValue("DeliveryAddressID", xDelAddressID);
                    xBuilder.AddValue("InvoiceAddressID", xv4JobAddressID);
                    xBuilder.AddValue("CompanyID", v4CompanyId);
                    xBuilder.AddValue("ExchangeRateDate", ExchDate);
                    xBuilder.AddValue("IsTemplate", false);
                    xBuilder.AddValue("TemplateGUID", "");
                    xBuilder.AddValue("CurrencyID", xV4CurrencyID);
                    xBuilder.AddValue("CarriageTaxCodeID", v4TaxCode);
                    xBuilder.AddColumn("CarriageTaxRate", "CarriageVATRate");

                    decimal xCarriageValueNotRounded = GetValueDec(xdbr, "Carriage");
                    decimal xCarriageTaxRate = GetValueDec(xdbr, "CarriageVATRate");
                    // Rounded carriage tax: Carriage 15 at a rate of 20 gives 3. It feeds TotalTax
                    // and both carriage tax columns.
                    decimal xCarriageTaxAmount = Garrora.Utilities.Rounding.Round((xCarriageValueNotRounded * xCarriageTaxRate) / 100);

                    v3TotalInvoiceValues xTotals = TotalInvoiceValues.Find((v3TotalInvoiceValues v3InvTotals) => v3InvTotals.ID == xID);
                    {
                        // Invoices with no invDetails rows get no TotalNett or TotalTax. Otherwise
                        // carriage is added to the item sums, so items nett 20 plus carriage 15
                        // gives TotalNett 35.
                        if (xTotals != null)
                        {
                            xBuilder.AddValue("TotalNett", xTotals.TotalItemsNett + xCarriageValueNotRounded);
                            xBuilder.AddValue("TotalTax", xTotals.TotalItemsVATAmount + xCarriageTaxAmount);
                        }
                    }

                    xBuilder.AddValue("RoundItemtax", true);
                    xBuilder.AddValue("CarriageTaxAmount", xCarriageTaxAmount);
                    xBuilder.AddValue("CarriageTaxAmountNotRounded", xCarriageTaxAmount);
                    xBuilder.AddValue("Terms", terms);
                    xBuilder.AddValue("InvoiceCategoryClassificationID", v4Classification);
                    xBuilder.AddColumn("InvoiceNumber", "InvNo");
                    xBuilder.AddColumn("InvoiceDate", "InvDate");
                    xBuilder.AddColumn("NettMonthly", "NettMonthly");
                    xBuilder.AddColumn("DespatchDate", "DespatchDate");
                    xBuilder.AddColumn("Commissioned", "Commissioned");
                    xBuilder.AddColumn("DueByDate", "DueBy");
                    xBuilder.AddColumn("Paid", "Paid");
                    xBuilder.AddColumn("PaidDate", "PaidDate");
                    xBuilder.AddColumn("InvoiceReference", "InvRef");
                    xBuilder.AddColumn("OrderReference", "OrderRef");
                    xBuilder.AddColumn("ExchangeRate", "ExchangeRate");
                    xBuilder.AddColumn("Prefix", "Prefix");
                    xBuilder.AddColumn("PostedAccounts", "PostedSage");
                    xBuilder.AddColumn("PostedAccountsDate", "PostedSageDate");
                    xBuilder.AddColumn("Carriage", "Carriage");
                    xBuilder.AddColumn("Printed", "Printed");
                    xBuilder.AddColumn("SageDescription", "sageDesc");

                    int xScheduleID = GetValueI( xdbr,"ScheduleID");
                    // Invoices created from a v3 schedule point at the mapped v4 recurring item
                    // and reuse their invoice date as the occurrence date.
                    if (xScheduleID > 0)
                    {
                        xBuilder.AddValue("CreatedFromRecurringItemID", GetV4RecurringItemIDFromV3ScheduleID(xScheduleID));
                        xBuilder.AddColumn("RecurringOccurrenceDate",  "InvDate");
                    }

                    //finally save
                    int id = xBuilder.RunConversion("invmain", xID); //save item
                    //add create document print history so that it shows as printed.
                    if (xPrinted)
                    {
                        // The print record is tied to the new invoice by table name and ID, with
                        // locking turned off for this object. Add and then Update run after the
                        // fields are set.
                        TPrintRecord xTPrintRecord = new TPrintRecord();
                        xTPrintRecord.UseLockingForThisObject = false;
                        xTPrintRecord.ForignTable = TInvoice.DatabaseTableName;
                        xTPrintRecord.ForignID = id;
                        xTPrintRecord.RecordType = Garrora.Printing.PrintEngine.TPrintRecordType.Other;
                        xTPrintRecord.Add();
                        xTPrintRecord.Update();
                    }





                    if (xProjectID > 0)
                    {
                        // The TLinker instance is not kept, so any link it makes happens during
                        // construction. The project is passed as the first party and the invoice
                        // as the second.
                        new TLinker(TProject.DatabaseTableName, xProjectID, TInvoice.DatabaseTableName, id, TLinker.eLinkReason.ProjectINV);
                    }

                    //Link to sales order
                    if (xSalesOrder > 0)
                    {
                        // The v3 sales order is mapped first; a v3 ID with no positive v4 match
                        // gets no link.
                        Int32 xV4SalesOrder = GetV4SOIDFromV3SOID(xSalesOrder);
                        if (xV4SalesOrder > 0)
                        {
                            new TLinker(TSalesOrder.DatabaseTableName, xV4SalesOrder, TInvoice.DatabaseTableName, id, TLinker.eLinkReason.CreateInvFromSO);
                        }
                    }
                    string xNotes = GetValue(xdbr, "Notes");
                    // Notes are added only when the column is not the empty string, against the
                    // new v4 invoice ID.
                    if (xNotes != "")
                    {
                        //Add comments to audit
                        AddNotes(id, TInvoice.DatabaseTableName, xNotes, "invmain", xID);
                    }
                }

                // Called once after all invoices are saved, inside the try, so it is skipped when
                // a row throws.
                UpdateAddressGrouping();
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

            }
        }

        /// <summary>
        /// A second pass over every invmain row that only creates job links; it computes no totals
        /// and saves no invoice fields. The invoice and job IDs come from v3-to-v4 lookups, so both
        /// must already exist in v4 for the link to point at them.
        /// </summary>
        public void ImportJobToInvoiceLinks()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int TicksCounter = 0;

            //Get Total Number to Import
            int TotalNum = Sql.ExecuteGetFirstValue("select count(*) from invmain").Value;
            if (_callback != null)
            {
                // The opening report uses the Invoices label; later reports say Linking Jobs.
                _callback(TicksCounter, TotalNum, "Invoices");
            }

            string sql = "select * from invmain ";
            DbConnection conn = null;
            DbDataReader xdbr = Sql.ExecuteSQLGetDR(ref conn, sql);

            try
            {
                //Revert to V4 DB
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                //loop through all existing invoices
                while (xdbr.Read())
                {
                    //hack to display feedback every n adds
                    if ((++TicksCounter % ModCounter) == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(TicksCounter, TotalNum, "Linking Jobs ");
                        }
                    }
                    Int32 xID = GetValueI(xdbr, "ID");

                    //LINKER
                    //v3 link
                    Int32 xv3JobId = GetValueI(xdbr, "JobID");
                    Int32 id = GetV4InvoiceIDFromV3InvoiceID(xID);
                    //Get v4 Job ID from v3 ID
                    Int32 xV4JobID = GetV4JobIDFromV3JobID(xv3JobId);
                    // The guard tests the v3 JobID, while the v4 lookup above runs for every row,
                    // including rows without a job.
                    if (xv3JobId > 0)
                    {
                        new TLinker(TJob.DatabaseTableName, xV4JobID, TInvoice.DatabaseTableName, id, TLinker.eLinkReason.CreateInvFromJob);
                    }

                }


            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

            }
        }
        /// <summary>  
        /// Imports invoice items (invdetails) to Invoice Items  
        /// </summary>  
        public void ImportInvoiceItems()
        {
            Int32 v3id;

            // prefetch all v4 tax codes
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            // Only tax codes are preloaded here; the spec then switches back to v3 for counting
            // and reading.
            var xTaxCodes = TTaxCode.GetList();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            //Get Total Number to Import
            int TotalNum = Sql.ExecuteGetFirstValue("select count(*) from invDetails").Value;
            Int32 TicksCounter = 0;
            if (_callback != null)
            {
                _callback(TicksCounter, TotalNum, "Invoice Items");
            }

            string sql = "select * from invDetails ";

            int InvID;

            DbConnection tmpconn = null;
            List<InvReturn> Returns = new List<InvReturn>();
            // Returns are loaded into memory through their own connection. It is closed before
            // invDetails is opened, so only one of these v3 readers is open at a time.
            DbDataReader xreturns = Sql.ExecuteSQLGetDR(ref tmpconn, @"select * from returns where InvID > 0");
            try
            {
                while (xreturns.Read())
                {
                    Int32 xinvID = GetValueI(xreturns, "InvID");
                    Int32 xinvItemID = GetValueI(xreturns, "ItemID");
                    double xReturnQty = GetValueD(xreturns, "Qty");
                    // Each return keeps its invoice ID, item ID and quantity; only the item ID is
                    // matched later.
                    Returns.Add(new InvReturn(xinvID, xinvItemID, xReturnQty));
                }
            }
            finally
            {
                if (tmpconn != null)
                {
                    tmpconn.Close();
                }
            }

            DbConnection conn = null;
            DbDataReader xdbr = Sql.ExecuteSQLGetDR(ref conn, sql);

            try
            {
                //Revert to V4 DB
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                //loop through all existing 
                while (xdbr.Read())
                {
                    //hack to display feedback every n adds
                    if ((++TicksCounter % ModCounter) == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(TicksCounter, TotalNum, "Invoiceitem: " + GetValue(xdbr, "ID"));
                        }
                    }

                    v3id = GetValueI(xdbr, "ID");

                    InvID = GetValueI(xdbr, "invid");
                    int xv4InvoiceId = GetV4InvoiceIDFromV3InvoiceID(InvID);

                    // Reads the date of the v4 invoice this item belongs to, under the v4 spec
                    // that is current inside the loop. ItemDate takes this value.
                    DateTime xEffectiveDate = Sql.ExecuteSQLGetFirstValueDateTime("SELECT InvoiceDate FROM Invoice WHERE ID = " + xv4InvoiceId.ToString());

                    Builder xBuilder = new Builder(xdbr, "InvoiceItem");



                    // A null price, tax rate or quantity becomes 0 through GetValueOrDefault,
                    // which zeroes the tax and total below.
                    float xNettPriceEa = GetValueF(xdbr, "NettPriceEa").GetValueOrDefault();
                    float xTaxRate = GetValueF(xdbr, "taxrate").GetValueOrDefault();
                    float xQty = GetValueF(xdbr, "qty").GetValueOrDefault();

                    // All returns for this v3 item are subtracted: quantity 10 with returns of 3
                    // and 2 gives 5. That net figure goes to the allocation and to the Quantity
                    // column.
                    foreach (InvReturn xInvReturn in Returns.FindAll((InvReturn ReturnCheck) => ReturnCheck.InvItemID == v3id))
                    {
                        xQty = xQty - Convert.ToSingle(xInvReturn.ReturnQty);
                    }

                    float xTaxValue = 0;
                    float xTotal = 0;

                    int v3TaxCode = GetValueI(xdbr, "VATCode");
                    var xnew = xTaxCodes.Find((TTaxCode v4TaxCode) => v4TaxCode.Code == v3TaxCode);
                    int v4TaxCode = 0;
                    if (xnew != null)
                        v4TaxCode = xnew.ID;

                    TProductAllocation xProductAllocation = null;
                    Int32 xv3ProductID = GetValueI(xdbr, "ProductID");
                    // An allocation is created only when ProductID is positive and maps to a
                    // positive v4 product; other items get no ProductAllocationID.
                    if (xv3ProductID > 0)
                    {

                        int v4ProductId = GetV4ProductDIDFromV3ProductID(xv3ProductID);

                        if (v4ProductId > 0)
                        {

                            xProductAllocation = new TProductAllocation();
                            // Add is called before the fields are set and Update afterwards.
                            // ControlsStock is false, and V3ID and V3Table record the source row.
                            xProductAllocation.Add(false);
                            xProductAllocation.ProductID = v4ProductId;
                            xProductAllocation.ControlsStock = false;

                            xProductAllocation.V3ID = v3id;
                            xProductAllocation.V3Table = "invDetails";
                            xProductAllocation.Quantity = Convert.ToDecimal(xQty);
                            xProductAllocation.Update();
                            xBuilder.AddValue("ProductAllocationID", xProductAllocation.ID);

                        }
                    }

                    xBuilder.AddValue("TaxCodeID", v4TaxCode);

                    float xMarkUp = GetValueF(xdbr, "markup").GetValueOrDefault();
                    // Tax is worked out only for a positive rate. Markup is added to the price
                    // only when the price is positive and markup is non-zero. For example, price
                    // 10, markup 20, rate 20 and quantity 3 give a markup addition of 2 and tax of
                    // (10 + 2) × 0.2 × 3 = 7.2.
                    if (xTaxRate > 0)
                    {
                        float xMarkUpAddition = 0;
                        if (xNettPriceEa > 0 && xMarkUp != 0)
                        {
                            xMarkUpAddition = (xNettPriceEa * xMarkUp) / 100;
                        }
                        xTaxValue = ((xNettPriceEa + xMarkUpAddition) * (xTaxRate / 100)) * xQty;
                    }
                    // Total is quantity times the price without markup, plus tax: with the figures
                    // above, 3 × 10 + 7.2 = 37.2. These figures use float arithmetic and, unlike
                    // the invoice totals query, do not divide by UnitOfSale.
                    xTotal = xQty * xNettPriceEa;
                    xBuilder.AddValue("Total", xTotal + xTaxValue);
                    xBuilder.AddValue("TaxAmount", Garrora.Utilities.Rounding.Round((decimal)xTaxValue,2));
                    // TaxAmount is rounded to 2 places, and the field named NotRounded receives the
                    // unrounded value.
                    xBuilder.AddValue("TaxAmountNotRounded", xTaxValue);

                    xBuilder.AddValue("CostFromPOItem", false);
                    xBuilder.AddValue("InvoiceID", xv4InvoiceId);
                    xBuilder.AddValue("ItemDate", xEffectiveDate);
                    xBuilder.AddColumn("ItemOrder", "ord");
                    xBuilder.AddColumn("PartReference", "partref");
                    xBuilder.AddColumn("Description_PlainText", "description");
                    // Both description columns are filled from the same v3 description.
                    xBuilder.AddColumn("Description_HTML", "description");
                    xBuilder.AddValue("Quantity", xQty);
                    xBuilder.AddColumn("UnitOfSale", "UnitOfSale");
                    xBuilder.AddColumn("Markup", "Markup");
                    xBuilder.AddColumn("TaxRate", "taxrate");
                    xBuilder.AddColumn("CostEach", "CostEach");
                    xBuilder.AddColumn("Price", "NettPriceEa");
                    xBuilder.AddColumn("CommissionRate", "CommissionRate");
                    xBuilder.AddColumn("SageNominalCode2", "SageNominalCode");
                    xBuilder.AddColumn("AccountsDepartment", "SageDept");

                    int id = xBuilder.RunConversion("invdetails", v3id); //save item
                }
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }

            }

        }

    }
}
