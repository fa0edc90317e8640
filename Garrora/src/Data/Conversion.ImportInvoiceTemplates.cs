




/*
 * Converts v3 invoice templates from invmaintemplate into v4 Invoice rows flagged as templates. v4
 * tax codes and currencies are loaded first. The spec then switches to v3 to count templates, open
 * the template reader and gather per-template line totals from InvDetailsTemplate into a list. The
 * spec moves to v4 for the save loop, where each template's carriage VAT code and currency are
 * mapped through the preloaded lists and its totals are looked up by ID. Notes go to the audit
 * through AddNotes, and address grouping is refreshed once all templates are saved.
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

namespace Garrora.Data
{
    public partial class Conversion
    {
        public void ImportInvoiceTemplates()
        {
            //Get Item V4 Values
            Int32 xDeliveryAddressID;
            Int32 xInvoiceAddressID;


            // prefetch all v4 tax codes
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            // Both lists are read while the v4 spec is current, so they hold v4 rows. They are
            // searched in memory for each template instead of querying per row.
            var xTaxCodes = TTaxCode.GetList();
            var xCurrencies = TCurrency.GetList();
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;
            //Get Total Number to Import
            int TotalNum = Sql.ExecuteGetFirstValue("select count(*) from invMainTemplate").Value;
            Int32 TicksCounter = 0;

            string sql = "select * from invmaintemplate ";

            DbConnection conn = null;

            DbDataReader xdbr = Sql.ExecuteSQLGetDR(ref conn, sql);

            try
            {
                //Get the the total invoice values for each invoice
                List<v3TotalInvoiceValues> TotalInvoiceValues = new List<v3TotalInvoiceValues>();
                // Per InvID, VATAmount sums each line's tax rounded to 2 places, and TotalNett
                // sums the unrounded marked-up line value. For example, Qty 2, NettPriceEa 10,
                // Markup 20 and TaxRate 20 give a marked-up price of 12, TotalNett 24 and
                // VATAmount ROUND(4.8, 2) = 4.80.
                string TotalQuery = "SELECT InvID, SUM(ROUND(((Qty * (InvDetailsTemplate.NettPriceEa + InvDetailsTemplate.NettPriceEa * InvDetailsTemplate.Markup / 100) * InvDetailsTemplate.TaxRate / 100)), 2)) AS VATAmount, ";
                TotalQuery += "SUM (InvDetailsTemplate.Qty*(InvDetailsTemplate.NettPriceEa+(InvDetailsTemplate.NettPriceEa*InvDetailsTemplate.Markup/100))) AS TotalNett FROM InvDetailsTemplate GROUP BY InvID";
                // The totals reader is opened through the same conn variable while the template
                // reader is still open. The finally block closes whatever connection conn holds at
                // the end.
                DbDataReader InvTotals = Sql.ExecuteSQLGetDR(ref conn, TotalQuery);

                while (InvTotals.Read())
                {
                    int xInvID = GetValueI(InvTotals, "InvID");
                    decimal xTotalNett = GetValueDec(InvTotals, "TotalNett");
                    decimal xTotalVatAmount = GetValueDec(InvTotals, "VATAmount");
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
                            _callback(TicksCounter, TotalNum, "Invoice Template: " + GetValue(xdbr, "invno"));
                        }
                    }
                    Int32 xID = GetValueI(xdbr, "ID");
                    Builder xBuilder = new Builder(xdbr, "Invoice");
                    Int32 xv3CustID = GetValueI(xdbr, "CustID");
                    Int32 xv3Category = GetValueI(xdbr, "Category");
                    int terms = Convert.ToInt32(GetValueI(xdbr, "Terms"));

                    xDeliveryAddressID = GetV4AddressIDFromV3CustID(xv3CustID);

                    xInvoiceAddressID = GetV4InvoiceAddressIDFromV3CustID(xv3CustID);

                    int v4CompanyId = GetV4CompanyIDFromV3CustID(xv3CustID);
                    DateTime ExchDate = DateTime.Now;
                    int v4Classification = GetV4Classification(xv3Category, "InvTypes");

                    int v3TaxCode = GetValueI(xdbr, "CarriageVATCode");
                    // A tax code matches when the v4 TaxCode's Code equals the v3 CarriageVATCode;
                    // no match leaves the tax code ID at 0. The currency below is matched by V3ID
                    // in the same way.
                    var xnew = xTaxCodes.Find((TTaxCode v4TaxCode) => v4TaxCode.Code == v3TaxCode);
                    int v4TaxCode = 0;
                    if (xnew != null)
                        v4TaxCode = xnew.ID;

                    int v3CurrencyID = GetValueI(xdbr, "CurrencyID");
                    var xNewCurrency = xCurrencies.Find(cValues => cValues.V3ID == v3CurrencyID);
                    int xV4CurrencyID = 0;
                    if (xNewCurrency != null)
                        xV4CurrencyID = xNewCurrency.ID;
                    

                    xBuilder.AddColumn("v3InvoiceAddress", "InvAddress");
                    xBuilder.AddColumn("v3DeliveryAddress", "DeliveryAddress");
                    xBuilder.AddValue("IsTemplate", true);
                    xBuilder.AddValue("InvoiceNumber", 0);
                    // Each template gets a new GUID on every run, so importing the same template
                    // twice gives two different GUIDs. InvoiceNumber is always 0 for templates.
                    xBuilder.AddValue("TemplateGUID", Guid.NewGuid().ToString());
                    xBuilder.AddColumn("TemplateDescription", "Description");
                    xBuilder.AddValue("CompanyID", v4CompanyId);
                    xBuilder.AddValue("ExchangeRateDate", ExchDate);
                    xBuilder.AddValue("CurrencyID", xV4CurrencyID);
                    xBuilder.AddValue("CarriageTaxCodeID", v4TaxCode);
                    xBuilder.AddColumn("CarriageTaxRate", "CarriageVATRate");

                    decimal xCarriageValueNotRounded = GetValueDec(xdbr, "Carriage");
                    decimal xCarriageTaxRate = GetValueDec(xdbr, "CarriageVATRate");
                    // Carriage tax is carriage times rate over 100, then rounded: Carriage 15 at a
                    // rate of 20 gives 3.
                    decimal xCarriageTaxAmount = Garrora.Utilities.Rounding.Round((xCarriageValueNotRounded * xCarriageTaxRate) / 100);

                    v3TotalInvoiceValues xTotals = TotalInvoiceValues.Find((v3TotalInvoiceValues v3InvTotals) => v3InvTotals.ID == xID);
                    {
                        // A template with no InvDetailsTemplate rows has no entry, so TotalNett
                        // and TotalTax are left out of its row. Otherwise both add carriage: items
                        // nett 24 plus carriage 15 gives 39, and VAT 4.80 plus 3 gives 7.80.
                        if (xTotals != null)
                        {
                            xBuilder.AddValue("TotalNett", xTotals.TotalItemsNett + xCarriageValueNotRounded);
                            xBuilder.AddValue("TotalTax", xTotals.TotalItemsVATAmount + xCarriageTaxAmount);
                        }
                    }

                    xBuilder.AddValue("RoundItemtax", true);
                    xBuilder.AddValue("CarriageTaxAmount", xCarriageTaxAmount);
                    // Both carriage tax columns receive the same figure computed above.
                    xBuilder.AddValue("CarriageTaxAmountNotRounded", xCarriageTaxAmount);
                    xBuilder.AddValue("Terms", terms);
                    xBuilder.AddValue("InvoiceCategoryClassificationID", v4Classification);
                    xBuilder.AddColumn("NettMonthly", "NettMonthly");
                    xBuilder.AddColumn("Commissioned", "Commissioned");
                    xBuilder.AddColumn("InvoiceReference", "InvRef");
                    xBuilder.AddColumn("OrderReference", "OrderRef");
                    xBuilder.AddColumn("Prefix", "Prefix");
                    xBuilder.AddColumn("Carriage", "Carriage");
                    xBuilder.AddColumn("SageDescription", "sageDesc");


                    //finally save
                    int id = xBuilder.RunConversion("invmaintemplate", xID); //save item
                    string xNotes = GetValue(xdbr, "Notes");
                    // Notes go to the audit against the new v4 invoice ID, along with the v3 table
                    // name and row ID.
                    if (xNotes != "")
                    {
                        //Add comments to audit
                        AddNotes(id, TInvoice.DatabaseTableName, xNotes, "invmaintemplate", xID);
                    }
                }

                // Runs once after the loop, inside the try, so it is skipped when any template
                // throws.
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

    }

}
