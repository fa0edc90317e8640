/*
 * Copies every row of the v3 invDetailsTemplate table into the v4 InvoiceItem table, one row at a
 * time. The v4 tax codes are cached first under the v4 connection. The row count and a data reader
 * are then opened under the v3 connection, and the current connection is switched back to v4, so
 * every lookup and write in the loop goes to the target while the reader keeps streaming v3 rows.
 * For each row it resolves the v4 invoice and its date, the tax code and an optional product
 * allocation, then works out tax and totals. The values and column mappings go to a Builder, whose
 * RunConversion writes the item.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Garrora.Utilities;
using Core;

namespace Garrora.Data
{
    public partial class Conversion
    {
        public void ImportInvoiceTemplateItems()
        {
            // Tax codes are read from v4 once, so the per-row match below is an in-memory search
            // rather than a query.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            List<TTaxCode> TaxCodeCache = TTaxCode.GetList();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int count = 0;
            // The total and a first callback with a count of 0 let the caller show progress before
            // any row is read.
            int totalcount = Sql.ExecuteGetFirstValue("select count(*) from invDetailsTemplate").Value;
            if (_callback != null)
                _callback(count, totalcount, "Invoice Template Items");

            string SQL = "select * from invDetailsTemplate ";
            Conversion.Builder b;
            int Id,invId;

            DbConnection conn = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref conn, SQL);
            try
            {
                // The reader has already been opened on the v3 connection, so this switch only
                // affects later Sql and T* calls, which now go to v4.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    // Progress is reported only on every ModCounter-th row, counting from 1.
                    if (++count % Conversion.ModCounter == 0 && _callback != null)
                        _callback(count, totalcount, "InvoiceTemplateItem: " + Conversion.GetValue(dr, "ID"));

                    Id = Conversion.GetValueI(dr, "ID");
                    invId = Conversion.GetValueI(dr, "invid");
                    // The v3 invid is translated to a v4 invoice ID, and that invoice's
                    // InvoiceDate becomes the item's ItemDate; the query runs against v4 because
                    // of the switch above.
                    int v4InvId = GetV4InvoiceIDFromV3InvoiceTemplateID(invId);
                    DateTime v4InvoiceDate = Sql.ExecuteSQLGetFirstValueDateTime("SELECT InvoiceDate FROM Invoice WHERE ID = " + v4InvId.ToString());

                    
                    b = new Conversion.Builder(dr, "InvoiceItem");
       
                    // Null figures become 0, so a missing price or quantity gives zero tax and a
                    // zero total.
                    float price = Conversion.GetValueF(dr, "NettPriceEa").GetValueOrDefault();
                    float taxrate = Conversion.GetValueF(dr, "taxrate").GetValueOrDefault();
                    float qty = Conversion.GetValueF(dr, "qty").GetValueOrDefault();

                    float taxAmount = 0;
                    float total = 0;

                    //Sort Tax Code & Allocation (product)
                    int v3TaxCode = GetValueI(dr, "VATCode");
                    // When no cached v4 tax code matches the v3 VATCode, TaxCodeID is written as
                    // 0.
                    TTaxCode matchedTaxCode = TaxCodeCache.Find(v4TaxCode => v4TaxCode.Code == v3TaxCode);
                    int v4TaxCodeId = 0;
                    if(matchedTaxCode != null)
                    {
                        v4TaxCodeId = matchedTaxCode.ID;
                    }

                    // Sort Product

                    TProductAllocation a = null;
                    int productId = Conversion.GetValueI(dr, "ProductID");
                    // An allocation is made only when both the v3 product ID and its v4 mapping
                    // are positive; otherwise the item gets no ProductAllocationID.
                    if (productId > 0)
                    {
                        int v4ProductId = Conversion.GetV4ProductDIDFromV3ProductID(productId);
                        if(v4ProductId > 0)
                        {
                            a = new TProductAllocation();
                            // Update must save the allocation before its ID is read for the
                            // builder; the allocation records the v3 row in V3ID and V3Table and
                            // does not control stock.
                            a.Add(false);
                            a.ProductID = v4ProductId;
                            a.ControlsStock = false;                         
                            a.V3ID = Id;
                            a.V3Table = "invDetailsTemplate";
                            a.Quantity = Convert.ToDecimal(qty);
                            a.Update();
                          
                            b.AddValue("ProductAllocationID", a.ID );
                        }
                    }

                    //Append data
                    b.AddValue("TaxCodeID", v4TaxCodeId);
                    if (taxrate > 0)
                    {
                        // Tax is a percentage of unit price times quantity, and a taxrate of 0 or
                        // less leaves it at 0: price 10, taxrate 20 and qty 3 give 10 × 0.2 × 3 =
                        // 6, total 30, and Total is written as 36.
                        taxAmount = ((price * (taxrate / 100)) * qty);
                    }
                    total = (qty * price);
                    b.AddValue("Total", total + taxAmount);
                    // Only TaxAmount is rounded to 2 places; TaxAmountNotRounded and Total keep the
                    // unrounded float.
                    b.AddValue("TaxAmount", Rounding.Round(((decimal)taxAmount), 2));
                    b.AddValue("TaxAmountNotRounded", taxAmount);                    
                    b.AddValue("CostFromPOItem", false);
                    b.AddValue("InvoiceID", v4InvId);
                    b.AddValue("ItemDate", v4InvoiceDate);

                    //Now add columns.
                    b.AddColumn("ItemOrder", "ord");
                    // Each AddColumn pairs a v4 field with a v3 reader column; description fills
                    // both description fields, and Qty fills both Quantity and QuantityDispatched.
                    b.AddColumn("PartReference", "partref");
                    b.AddColumn("Description_PlainText", "description");
                    b.AddColumn("Description_HTML", "description");
                    b.AddColumn("Quantity", "Qty");
                    b.AddColumn("QuantityDispatched", "Qty");
                    b.AddColumn("UnitOfSale", "UnitOfSale");
                    b.AddColumn("Markup", "Markup");
                    b.AddColumn("TaxRate", "taxrate");
                    b.AddColumn("CostEach", "CostEach");
                    b.AddColumn("Price", "NettPriceEa");
                    b.AddColumn("CommissionRate", "CommissionRate");
                    b.AddColumn("SageNominalCode2", "SageNominalCode");
                    b.AddColumn("AccountsDepartment", "SageDept");
                    // RunConversion receives the v3 table name and row ID together with everything
                    // added above.
                    b.RunConversion("invdetailstemplate", Id);

                }
            }
            finally
            {
                // Only the connection handed back by ExecuteSQLGetDR is closed here, and this also
                // happens when a row throws part way through.
                if(conn != null)
                {
                    conn.Close();
                }
            }
        }
    }
}
