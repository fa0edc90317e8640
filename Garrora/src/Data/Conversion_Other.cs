/*
 * Copies purchase order links, sales orders and their items, equipment and job-equipment links,
 * call history and call backs from a v3 database into v4. Each import counts the v3 rows and opens
 * a reader on the v3 connection. It then switches TContext's current connection spec to v4, so
 * every lookup and conversion inside the loop runs against v4 while the reader keeps streaming v3
 * rows. Rows are mapped through a Builder, and the ID returned by RunConversion is what later
 * links, notes and items attach to. Progress goes to _callback every ModCounter rows, and each
 * reader's connection is closed in a finally block; ImportSOItems reads each order's SODate from
 * the v4 SalesOrder table, so ImportSOs must run before it.
 */
using Garrora.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.Data.SqlTypes;
using System.Linq;
using System.Web.Compilation;
using System.Web.UI.WebControls;

namespace Garrora.Data {
    public partial class Conversion {

        #region Feature-WorkflowApprovals

        /// <summary>
        /// Turns each v3 POLink row into a link between the mapped v4 purchase order and a sales
        /// order, job or invoice, chosen by LinkType 0, 1 or 2. Rows with any other LinkType, or
        /// whose foreign ID does not map to a positive v4 ID, produce no link.
        /// </summary>
        public void ImportPOLinks() {
            string tableName = "POLink";
            string fromClause = "from " + tableName;
            string sqlImport = "select * " + fromClause;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3Id;
            int current = 0;
            // The count runs on the v3 connection before the reader opens, and max is the total
            // the progress bar is measured against.
            int max = Sql.ExecuteGetFirstValue("select count(*) " + fromClause).Value;

            if (_callback != null) // Callback for importer bar
            {
                // This first callback reports 0 of max before any row is read.
                _callback(current, max, tableName);
            }

			System.Data.Common.DbConnection connection = null;
			// ExecuteSQLGetDR passes the open connection back through the ref argument so the
			// finally block can close it once the loop ends or throws.
			System.Data.Common.DbDataReader reader = Sql.ExecuteSQLGetDR(ref connection, sqlImport);
			try
			{
				// Switching to v4 only after the reader exists lets the loop keep reading v3 rows
				// while the ID lookups below run with the v4 spec current.
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				while (reader.Read())
				{
					v3Id = GetValueI(reader, "ID"); // Id in v3
					current++;           //Update the importBar

					// Progress is reported only on every ModCounter-th row; with ModCounter 50 and
					// 120 rows, the callback fires at rows 50 and 100 and not for the last 20.
					if ((current % ModCounter) == 0)
					{
						if (_callback != null) // Callback for importer bar
						{
							_callback(current, max, "PO Links: " + v3Id.ToString());
						}
					}

					int linkType = GetValueI(reader, "LinkType");
					int v3PurchaseOrderID = GetValueI(reader, "POID");
					int v3ForeignID = GetValueI(reader, "LinkID");

					int v4PurchaseID = GetV4POIDFromV3POID(v3PurchaseOrderID);

					// -1 and an empty table name mean no target was chosen; they stay that way for
					// any LinkType other than 0, 1 or 2, and the check below then skips the row.
					int v4ForeignID = -1;
					string foreignTable = string.Empty;
					TLinker.eLinkReason linkReason = TLinker.eLinkReason.UNKNOWN;

					if (linkType == 0) //SO Link
					{
						v4ForeignID = GetV4SOIDFromV3SOID(v3ForeignID);
						foreignTable = TSalesOrder.DatabaseTableName;
						linkReason = TLinker.eLinkReason.CreatePOFromSO;
					} else if (linkType == 1) //Job Link
					  {
						v4ForeignID = GetV4JobIDFromV3JobID(v3ForeignID);
						foreignTable = TJob.DatabaseTableName;
						linkReason = TLinker.eLinkReason.CreatePOFromJob;

					} else if (linkType == 2) //Invoice Link
					  {
						v4ForeignID = GetV4InvoiceIDFromV3InvoiceID(v3ForeignID);
						foreignTable = TInvoice.DatabaseTableName;
						linkReason = TLinker.eLinkReason.CreatePOFromInvoice;
					}

					// A link is built only when a table was chosen and the mapped foreign ID is
					// positive; the mapped purchase order ID is not checked here.
					if (!String.IsNullOrEmpty(foreignTable)
						&& v4ForeignID > 0) {
						// The foreign record is passed first and the purchase order second, with
						// the reason matching the LinkType branch taken above.
						TLinker linker = new TLinker(
							foreignTable, v4ForeignID,
						   TPurchaseOrder.DatabaseTableName, v4PurchaseID,
						   linkReason);
					}
				}
			} finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
        }
        #endregion

        #region Feature-Sales

        /// <summary>
        /// Imports every sales order; a limit of 0 means no TOP clause is added to the query.
        /// </summary>
        public void ImportSOs() {
            this.ImportSOs(0);
        }

        /// <summary>
        /// Imports v3 somain rows as v4 sales orders, with maxToImport above zero limiting the
        /// query to the first n rows. Before reading orders it totals each order's v3 lines; then,
        /// per order, it resolves company, category, carriage tax code, currency and branch address
        /// in v4. It maps the columns through Builder, links the order to a project when its job
        /// cost maps to one, and copies notes. UpdateAddressGrouping runs once at the end.
        /// </summary>
        public void ImportSOs(int maxToImport) {

            int v3id;

            // Tax codes and currencies are loaded once from v4 and searched in memory for every
            // order, so the loop makes no per-row queries for them.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            List<TTaxCode> v4TaxCodes = TTaxCode.GetList();
            List<TCurrency> v4Currencies = TCurrency.GetList();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            Builder builder;
            int foreignId;

            int current = 0;
            // max counts every somain row even when maxToImport limits the import, so a limited
            // run's progress may stop short of max.
            int max = Sql.ExecuteGetFirstValue("select count(*) from somain").Value;

            if (_callback != null) {
                _callback(current, max, "Sales Orders"); //Callback for importer bar
            }

            string sqlImport;
            if (maxToImport > 0) {
                sqlImport = string.Format("select top {0} * from somain ", maxToImport); //top for testing
            } else {
                sqlImport = "select * from somain ";
            }

            //Need to ensure all items have a markup, as the Markup was added in v4, but is zero in v3
            Sql.Execute("update sodetails set markup = 0 where markup is null ");

            System.Data.Common.DbConnection connection = null;
            System.Data.Common.DbDataReader reader = Sql.ExecuteSQLGetDR(ref connection, sqlImport);
            DbDataReader soTotalAndVATReader;
			try
			{
				// Per-order line totals from v3, matched to each order by its SOID further down.
				List<v3TotalSalesOrderValues> v3SOTotals = new List<v3TotalSalesOrderValues>();
				//Select SO values before we've changed the database connection. As we want to update VATAmount
				//but it's not stored at either SO level and SOItem level in v4
				//i.e. the SUM of SO item total tax is VATAmount
				string sqlImportCalculateVAT = "SELECT SOID, SUM(ROUND(((Qty /UnitOfSale * (SODetails.NettPriceEa + SODetails.NettPriceEa * SODetails.Markup / 100) * SODetails.TaxRate / 100)), 2)) AS VATAmount, ";
				// Per line, nett is Qty / UnitOfSale times the marked-up price, and VAT is that
				// nett times TaxRate / 100, rounded to 2 places before summing; Qty 10, UnitOfSale
				// 1, NettPriceEa 5, Markup 20 and TaxRate 20 add 60 to TotalNett and 12.00 to
				// VATAmount.
				sqlImportCalculateVAT += "SUM (SODetails.Qty/SODetails.unitOfSale*(SODetails.NettPriceEa+(SODetails.NettPriceEa*SODetails.Markup/100))) AS TotalNett ";
				sqlImportCalculateVAT += "FROM SODetails GROUP BY SOID";
				// This query has to run while the v3 spec is still current; the switch to v4 comes
				// only after all totals are read.
				soTotalAndVATReader = Sql.ExecuteSQLGetDR(ref connection, sqlImportCalculateVAT);
				while (soTotalAndVATReader.Read())
				{
					int currentSOID = GetValueI(soTotalAndVATReader, "SOID");
					// TotalNett is read as a float and then cast to decimal, while VATAmount is
					// read straight as a decimal.
					decimal totalItemsNett = (decimal)GetValueF(soTotalAndVATReader, "TotalNett");
					// VATAmount is read as a decimal so the pence are kept.
					decimal totalItemsVAT = GetValueDec(soTotalAndVATReader, "VATAmount"); // getValueF gave the wrong figures (wrong DP?), as such GetValueDec it is
					v3SOTotals.Add(new v3TotalSalesOrderValues(currentSOID, totalItemsVAT, totalItemsNett));
				}

				// From here every lookup and conversion in the loop runs with v4 current, while
				// the orders reader still streams v3 rows.
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				while (reader.Read())
				{
					current++; //Update the importBar

					if ((current % ModCounter) == 0) {
						if (_callback != null) // Callback for importer bar
						{
							_callback(current, max, "Sales Order: " + GetValue(reader, "sono"));
						}
					}

					v3id = GetValueI(reader, "ID"); // Id in v3
					int jobCostId = GetValueI(reader, "JCID");
					int projectId = 0;

					// Only orders with a positive JCID look up a project; otherwise projectId
					// stays 0 and no project link is made.
					if (jobCostId > 0) {
						projectId = GetV4ProjectIDFromV3JobCostID(jobCostId);
					}

					builder = new Builder(reader, "SalesOrder");

					//Invoice Address
					int v3Category = GetValueI(reader, "Category");
					string v3InvoiceAddress = GetValue(reader, "SOAddress");
					string v3DeliveryAddress = GetValue(reader, "DeliveryAddress");
					int terms = Convert.ToInt32(GetValueI(reader, "Terms"));

					int v3CustID = GetValueI(reader, "CustID");
					int companyID = GetV4CompanyIDFromV3CustID(v3CustID);
					int invoiceAddress = GetV4AddressIDFromV3CustID(v3CustID);
					int invoiceAddressID = GetV4InvoiceAddressIDFromV3CustID(v3CustID);
					// The category is searched under the 'Sales Order Category' parent using the
					// v3 Category value and the InvTypes table; with no match,
					// CategoryClassificationID is written as 0.
					int categoryParentID = GetV4ClassificationParentID("Sales Order Category");
					int v4Category = 0;
					TClassification v4Class = V4ClassificationObjectLookUp(v3Category, "InvTypes", categoryParentID);
					if (v4Class != null) {
						v4Category = v4Class.ID;
					}
					int soInvoiceAddressID = 0;

					// ExchangeRateDate is the time the import runs, not a date read from v3.
					DateTime exchangeRateDate = DateTime.Now;

					string txtInvoiceAddress = GetConcatedAddressFromAddressID(invoiceAddress);
					string txtDeliveryAddress = GetConcatedAddressFromAddressID(invoiceAddressID);

					int v3TaxCode = GetValueI(reader, "CarriageVATCode");

					// The carriage tax code is matched on the v3 code number and the currency on
					// its stored V3ID; when either lookup finds nothing, its ID stays 0.
					TTaxCode v4TaxCode = v4TaxCodes.Find(delegate(TTaxCode obj) {
						return obj.Code == v3TaxCode;
					});
					int v4taxCodeID = 0;
					if (v4TaxCode != null) {
						v4taxCodeID = v4TaxCode.ID;
					}


					int v3CurrencyID = GetValueI(reader, "CurrencyID");

					TCurrency v4Currency = v4Currencies.Find(delegate(TCurrency obj) {
						return obj.V3ID == v3CurrencyID;
					});
					int v4CurrencyID = 0;
					if (v4Currency != null) {
						v4CurrencyID = v4Currency.ID;
					}

					int v3BranchID = GetValueI(reader, "BranchID");
					// The invoice address comes from the branch only when BranchID is positive;
					// otherwise SOInvoiceAddressID is written as 0.
					if (v3BranchID > 0) {
						soInvoiceAddressID = GetV4AddressIDFromV3BranchID(v3BranchID);
					}

					builder.AddValue("SOInvoiceAddressID", soInvoiceAddressID);
					builder.AddColumn("v3InvoiceAddress", "SOAddress");
					builder.AddColumn("v3DeliveryAddress", "DeliveryAddress");

					builder.AddValue("CompanyID", companyID);
					builder.AddValue("RoundItemTax", true);
					builder.AddValue("Terms", terms);
					builder.AddValue("CurrencyID", v4CurrencyID);
					builder.AddValue("CarriageTaxCodeID", v4taxCodeID);
					decimal carriageToRound = GetValueDec(reader, "Carriage");
					decimal carriageRateToRound = GetValueDec(reader, "CarriageVATRate");
					// Carriage tax is Carriage times CarriageVATRate over 100, passed through
					// Rounding.Round; Carriage 15 at rate 20 gives 3. The same figure goes to both
					// the rounded and the not-rounded carriage tax columns.
					decimal taxCalc = Garrora.Utilities.Rounding.Round((carriageToRound * carriageRateToRound) / 100);
					builder.AddValue("CarriageTaxAmount", taxCalc);
					builder.AddValue("CarriageTaxAmountNotRounded", taxCalc);
					builder.AddValue("ExchangeRateDate", exchangeRateDate);

					v3TotalSalesOrderValues v3SOTotalObj = v3SOTotals.Find(delegate(v3TotalSalesOrderValues obj) { 
						return obj.ID == v3id; 
					});
					// Orders with no SODetails lines have no entry in v3SOTotals, so TotalNett and
					// TotalTax are not set for them.
					if (v3SOTotalObj != null) {
						//v3 totals are T_T_Nett_V3 and T_T_VAT_V3
						//If we want these totals in v4, they are the calculated fields 'Item Net Total' and 'Item Tax Total'
						builder.AddValue("TotalNett", v3SOTotalObj.TotalItemsNett);
						builder.AddValue("TotalTax", v3SOTotalObj.TotalItemsVATAmount);
					}

					builder.AddValue("CategoryClassificationID", v4Category);

					// AddColumn pairs a v4 column with the v3 reader column it is taken from,
					// while AddValue supplies a value worked out here.
					builder.AddColumn("SONumber", "SONo");
					builder.AddColumn("SODate", "SODate");
					builder.AddColumn("OurRef", "SORef");
					builder.AddColumn("ExchangeRate", "ExchangeRate");
					builder.AddColumn("Prefix", "Prefix");
					builder.AddColumn("DespatchDate", "DespatchDate");
					builder.AddColumn("PostedSage", "PostedSage");
					builder.AddColumn("PostedSageDate", "PostedSageDate");
					builder.AddColumn("Commissioned", "Commissioned");
					builder.AddColumn("CustomerRef", "OrderRef");
					builder.AddColumn("Carriage", "Carriage");
					builder.AddColumn("CarriageTaxRate", "CarriageVATRate");
					builder.AddColumn("OrderCancelled", "Cancelled");
					builder.AddColumn("NettMonthly", "NettMonthly");

					// The returned v4 order ID is what the project link and the notes below attach
					// to.
					foreignId = builder.RunConversion("SOMain", v3id);

					// Links the project to the new order, with the project passed first and the
					// ProjectSO reason.
					if (projectId > 0) {
						TLinker linker = new TLinker(
							TProject.DatabaseTableName, projectId,
							TSalesOrder.DatabaseTableName, foreignId,
							TLinker.eLinkReason.ProjectSO
						);
					}

					string v3Notes = GetValue(reader, "Notes");
					// Notes are copied only when the v3 text is not empty.
					if (v3Notes != "") {
						AddNotes(foreignId, TSalesOrder.DatabaseTableName, v3Notes, "SOMain", v3id);
					}
				}

				// Runs once after all orders are converted, not once per order.
				UpdateAddressGrouping();
			} finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
        }

        /// <summary>
        /// Imports v3 SODetails lines as v4 sales order items. It first loads every return that has
        /// an SOID. Then, for each line, it finds the v4 order and its SODate and reduces the
        /// quantity by that line's returns. It may create a product allocation, recomputes total
        /// and tax from price, markup and rate, and converts the row.
        /// </summary>
        public void ImportSOItems() {
            int v3id;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            // Tax codes are loaded once from v4 and matched on Code for each line.
            List<TTaxCode> v4TaxCodes = TTaxCode.GetList();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            Builder builder;
            int foreignId;

            int current = 0;
            int max = Sql.ExecuteGetFirstValue("select count(*) from SODetails").Value;

            if (_callback != null) {
                _callback(current, max, "Sales Order Items"); //Callback for importer bar
            }

            string sqlImport = "select * from SODetails ";
            List<SOReturn> soReturns = new List<SOReturn>();

            System.Data.Common.DbConnection returnsConnection = null;
            // Returns are read through their own connection, which is closed before the details
            // reader opens.
            System.Data.Common.DbDataReader returnsReader = Sql.ExecuteSQLGetDR(ref returnsConnection, "select * from returns where SOID > 0");
			try
			{
				while (returnsReader.Read())
				{
					int soid = GetValueI(returnsReader, "SOID");
					int itemID = GetValueI(returnsReader, "ItemID");
					//Read as a double, so fractional quantities are not rounded off
					double qty = GetValueD(returnsReader, "Qty");

					soReturns.Add(new SOReturn(soid, itemID, qty));
				}
			} finally
			{
				if (returnsConnection != null)
				{
					returnsConnection.Close();
				}
			}

			System.Data.Common.DbConnection connection = null;
			System.Data.Common.DbDataReader reader = Sql.ExecuteSQLGetDR(ref connection, sqlImport);
			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				while (reader.Read())
				{
					current++; //Update the importBar

					if ((current % ModCounter) == 0) {
						if (_callback != null) // Callback for importer bar
						{
							_callback(current, max, "SalesOrderItem: " + GetValue(reader, "ID"));
						}
					}

					v3id = GetValueI(reader, "ID"); // Id in v3
					// foreignId holds the v3 soid here and is later overwritten by the ID that
					// RunConversion returns.
					foreignId = GetValueI(reader, "soid"); // Id in v3 reference (soid)

					int v4SOId = GetV4SOIDFromV3SOID(foreignId);

					// This query runs with v4 current and reads the order created by ImportSOs, so
					// that import must have run first; the result becomes the item's ItemDate.
					DateTime soDate = Sql.ExecuteSQLGetFirstValueDateTime("SELECT SODate FROM SalesOrder WHERE ID = " + v4SOId.ToString());

					int soStatus = GetV4SOStatusFromV3Types(GetValueI(reader, "SOItemStatusID"));

					builder = new Builder(reader, "SalesOrderItem");

					// Missing price, rate or quantity become 0 through GetValueOrDefault, which
					// makes the computed total or tax 0.
					float price = GetValueF(reader, "NettPriceEa").GetValueOrDefault();
					float rate = GetValueF(reader, "taxrate").GetValueOrDefault();
					float qty = GetValueF(reader, "qty").GetValueOrDefault();
					//Subtract any returns from the qty, otherwise the total will be wrong
					foreach (SOReturn sr in soReturns.FindAll(delegate(SOReturn o) { return o.SOItemID == v3id; })) {
						qty = (qty - Convert.ToSingle(sr.ReturnQty));
					}
					float tax = 0;
					float total = 0;
					bool bShipped = GetValueB(reader, "Shipped");

					//Create Product allocation
					TProductAllocation pa = null;
					int v3productID = GetValueI(reader, "ProductID");
					// An allocation is made only when the v3 product is set and maps to a positive
					// v4 product. It is added, given the return-adjusted quantity and marked as
					// not controlling stock, then updated, and its ID is stored on the item.
					if (v3productID > 0) {
						int v4ProductDID = GetV4ProductDIDFromV3ProductID(v3productID);
						if (v4ProductDID > 0) {
							pa = new TProductAllocation();
							pa.Add(false);
							pa.ProductID = v4ProductDID;
							pa.ControlsStock = false;
							pa.V3ID = v3id;
							pa.V3Table = "SODetails";
							pa.Quantity = Convert.ToDecimal(qty);
							pa.Update();
							builder.AddValue("ProductAllocationID", pa.ID);
						}
					}

					int v3TaxCode = GetValueI(reader, "VATCode");

					TTaxCode v4TaxCode = v4TaxCodes.Find(delegate(TTaxCode obj) {
						return obj.Code == v3TaxCode;
					});
					int v4taxCodeID = 0;
					if (v4TaxCode != null) {
						v4taxCodeID = v4TaxCode.ID;
					}

					builder.AddValue("TaxCodeID", v4taxCodeID);

					builder.AddValue("SOItemStatusID", soStatus);

					float markup = GetValueF(reader, "Markup").GetValueOrDefault();
					// Total is the marked-up price times quantity, and tax is added only when rate
					// is positive; price 5, markup 20, qty 6.5 and rate 20 give total 39, tax 7.8
					// and a stored Total of 46.8.
					total = (price + (price * (markup / 100f))) * qty;
					if (rate > 0) {
						tax = total * (rate / 100f);
					}

					// The stored Total includes tax, unlike the local total computed above.
					builder.AddValue("Total", total + tax);
					builder.AddValue("TaxAmount", Garrora.Utilities.Rounding.Round((decimal)tax, 2));
					// Only TaxAmount goes through Rounding.Round to 2 places.
					// TaxAmountNotRounded stays as the raw float.
					builder.AddValue("TaxAmountNotRounded", tax);
					builder.AddValue("CostFromPOItem", false);
					builder.AddValue("SOID", v4SOId);
					builder.AddValue("ItemDate", soDate);

					builder.AddColumn("ItemOrder", "ord");
					builder.AddColumn("PartReference", "partref");
					builder.AddColumn("Description_PlainText", "description");
					// The v3 description feeds both the plain text and the HTML description
					// columns.
					builder.AddColumn("Description_HTML", "description");

					// Quantity is the return-adjusted figure, and QuantityDispatched is set to it
					// only for lines marked Shipped.
					builder.AddValue("Quantity", qty);
					if (bShipped) {
						builder.AddValue("QuantityDispatched", qty);
					}
					builder.AddColumn("UnitOfSale", "UnitOfSale");
					builder.AddColumn("Price", "NettPriceEa");
					// Markup is written from the value read above, so a null v3 markup lands as 0.
					builder.AddValue("Markup", markup);
					builder.AddColumn("TaxRate", "taxrate");
					builder.AddColumn("CostEach", "CostEach");
					builder.AddColumn("CommissionRate", "CommissionRate");
					builder.AddColumn("SageNominalCode2", "SageNominalCode");
					builder.AddColumn("AccountsDepartment", "SageDept");

					foreignId = builder.RunConversion("sodetails", v3id);
				}
			} finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
		}

        #endregion

        #region Feature-Raising Quotes

        /// <summary>
        /// Imports v3 equipment rows. Address, address grouping and supplier company are resolved
        /// from BranchID and SupplierID, and the refrigerant type and equipment category are mapped
        /// to v4 classifications. Notes and user fields are then added against the new equipment
        /// ID.
        /// </summary>
        public void ImportEquipment() {
            string tableName = "equipment";
            string v4TableName = "Equipment";
            string v4Spec = "Equipment";

            string fromClause = "from " + tableName;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3id;
            int current = 0;
            int max = Sql.ExecuteGetFirstValue("select count(*) " + fromClause).Value;

            if (_callback != null) // Callback for importer bar
            {
                _callback(current, max, tableName);
            }

            DbDataReader reader;
            string sqlImport = "select * ";
            sqlImport += fromClause;

            System.Data.Common.DbConnection connection = null;
            reader = Sql.ExecuteSQLGetDR(ref connection, sqlImport);

			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				while (reader.Read())
				{
					v3id = GetValueI(reader, "ID"); // Id in v3
					current++; //Update the importBar

					if ((current % ModCounter) == 0) {
						if (_callback != null) // Callback for importer bar
						{
							_callback(current, max, v4Spec + ": " + v3id.ToString());
						}
					}

					Builder builder = new Builder(reader, v4TableName);
					int v4AddressId = GetV4AddressIDFromV3BranchID(GetValueI(reader, "BranchID"));
					int v4CompanyId = GetV4CompanyIDFromV3CustID(GetValueI(reader, "SupplierID"));
					int v4AddressGrouping = GetV4AddressGroupingFromV3BranchID(GetValueI(reader, "BranchID"));
					builder.AddValue("AddressID", v4AddressId);
					builder.AddValue("AddressGrouping", v4AddressGrouping);
					// SupplierCompanyID is set only when the supplier maps to a non-zero company.
					if (v4CompanyId != 0) {
						builder.AddValue("SupplierCompanyID", v4CompanyId);
					}
					builder.AddColumn("Description", "Description");
					builder.AddColumn("Make", "Make");
					builder.AddColumn("Model", "Model");
					builder.AddColumn("Serial", "Serial");
					builder.AddColumn("RefNo", "RefNo");
					builder.AddColumn("InstallDate", "InstallDate");
					builder.AddColumn("Decommissioned", "Decommissioned");
					builder.AddColumn("DecommissionedDate", "DecommissionedDate");
					builder.AddColumn("WarrantyExpiry", "WarrantyExpiry");
					builder.AddColumn("NextServiceDue", "NextServiceDue");
					builder.AddColumn("IsSystem", "IsSystem");
					// RefrigerantCharge feeds both ActualCharge and InitialSystemCharge.
					builder.AddColumn("ActualCharge", "RefrigerantCharge");
					builder.AddColumn("RefrigerantCapacity", "RefrigerationCapacity");
					builder.AddColumn("DesignCharge", "DesignSystemCharge");
					builder.AddColumn("InitialSystemCharge", "RefrigerantCharge");
					builder.AddColumn("PlantLocation", "PlantLocation");
					builder.AddColumn("CoolingLoadsServed", "CoolingLoadsServed");
					builder.AddColumn("FGasReferenceNo", "RefNumber");
					string fgasClassification = GetValue(reader, "RefrigerantType");

					// The refrigerant parent is found by the description 'Refrigerant' on every
					// row; when it or the v3 type is missing, the classification stays 0.
					TClassification v4parent = TClassification.GetList().Find(delegate (TClassification obj) {
						return obj.Description == "Refrigerant";
					});
					int fgasCategory = 0;
					if (v4parent != null && fgasClassification != null) {
						TClassification classif = TClassification.GetChildList(v4parent.ID).Find(delegate (TClassification obj) {
							return obj.Description == fgasClassification;
						});
						try {
							// An existing child with the same description is reused; otherwise a
							// new one is inserted under the parent. A key violation from the
							// insert leaves fgasCategory at 0, and the row still imports.
							fgasCategory = classif == null ? TClassification.InsertDefaultItem(fgasClassification, v4parent.ID) : classif.ID;
						} catch (Core.Exceptions.GarroraKeyViolation) {
							// Duplicate classif name - do nothing
						}
					}
					builder.AddValue("RefrigerantClassificationID", fgasCategory);
					string sEquipCategory = GetValue(reader, "Category");
					// The equipment category is resolved from the v3 equipmentcategories table by
					// the text in Category.
					int iEquipCategory = GetClassificationFromV3TableAndDescription("equipmentcategories", sEquipCategory);
					builder.AddValue("CategoryClassificationID", iEquipCategory);
					int v4id = builder.RunConversion(tableName, v3id);
					string v3Notes = GetValue(reader, "notes");
					// AddNotes is called for every equipment row, without the empty-text check
					// used for sales orders.
					AddNotes(v4id, TEquipment.DatabaseTableName, v3Notes, tableName, v3id);

					// ExtraFields
					ProcessUserFields(reader, TUserFieldV3.eModeleType.Equip, v4id, "Equipment".ToString());
				}
			} finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
		}

		/// <summary>
		/// Converts v3 jobequipment rows into v4 EquipmentLink rows that tie a piece of equipment
		/// to a job. A row produces a link only when both its job and its equipment map to non-zero
		/// v4 IDs.
		/// </summary>
		public void ImportJobEquipment() {

            string tableName = "jobequipment";
            string linkTable = "EquipmentLink";
            string v4Spec = "JobEquipment";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3id;
            int current = 0;
            string fromClause = "from " + tableName;
            int max = Sql.ExecuteGetFirstValue("select count(*) " + fromClause).Value;

            if (_callback != null) // Callback for importer bar
            {
                _callback(current, max, tableName);
            }

            DbDataReader reader;
            string sqlImport = "select * " + fromClause;

            System.Data.Common.DbConnection connection = null;
            reader = Sql.ExecuteSQLGetDR(ref connection, sqlImport);

			try {
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
				ClassificationBuilder classificationBuilder = new ClassificationBuilder(reader, linkTable, tableName);
            	
				while (reader.Read())
				{
					v3id = GetValueI(reader, "ID"); // Id in v3
					current++; //Update the importBar

					if ((current % ModCounter) == 0) {
						if (_callback != null) // Callback for importer bar
						{
							_callback(current, max, v4Spec + ": " + v3id.ToString());
						}
					}

					int v3JobID = GetValueI(reader, "JobID");
					int v3EquipmentID = GetValueI(reader, "EquipID");

					int v4JobID = GetV4JobIDFromV3JobID(v3JobID);
					int v4EquipmentID = GetV4EquipmentIDFromV3EquipmentID(v3EquipmentID);

					if (v4JobID != 0 && v4EquipmentID != 0) {
						Builder builder = new Builder(reader, linkTable);
						builder.AddValue("ForeignID", v4JobID);
						// The link records the job's table name and ID rather than a job-specific
						// column.
						builder.AddValue("ForeignTable", TJob.DatabaseTableName);
						builder.AddValue("EquipmentID", v4EquipmentID);
						builder.RunConversion(tableName, v3id);
					}
				}
			} finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
		}
        #endregion

        #region Feature-Tech Calls
        /// <summary>
        /// Converts v3 CallHist rows into v4 incidents, incident items, calls and linker rows. Rows
        /// are sorted by custid so each customer's calls are consecutive, and one Incident is
        /// created per customer run. Each row without a technician adds an incident item, a
        /// telephone call with notes and a Linker row between the item and the call. Sales
        /// call-backs (CallType 4) also get a sales process of their own.
        /// </summary>
        public void CallHistory()
        {
            string tableName = "CallHist";
            string linkTable = "Call";
            string v4Spec = "Call History";

            string fromClause = "from " + tableName;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3id;
            int current = 0;
            int max = Sql.ExecuteGetFirstValue("select count(*) " + fromClause).Value;

            if (_callback != null) // Callback for importer bar
            {
                _callback(current, max, tableName);
            }

            //There is no link from Call to Incident to SalesOrder, the Call History has the Call Type, which we need to make link in v4
            //Need to create a sales process to increment the SalesProcessRef, else it will very quickly clash

            string sqlImport = "select * " + fromClause + " order by custid, calltype desc";

            DbDataReader reader;
            System.Data.Common.DbConnection connection = null;
            reader = Sql.ExecuteSQLGetDR(ref connection, sqlImport);

            //hack create a sales process, so updates salesprocessref, prevents clashes
            int salesProcessID = CreateSalesProcess(true, 0);
            // All classifications are loaded once and searched in memory for each row's call type.
            List<TClassification> classifications = TClassification.GetList();

			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
				ClassificationBuilder classificationBuilder = new ClassificationBuilder(reader, linkTable, tableName);

				// These values carry over between rows: address, company and user are resolved
				// again only when the customer or user changes, and incidentID is reused for every
				// row of the same customer.
				int addressLinkID = 0;
				int iCallType = 0;
				int v4UserID = 0;
				int companyID = 0;
				int incidentID = 0;
				int incidentItemID = 0;
				int v3CallType = 0;
				int newCust;
				int newUser;
				// Starting at -99 makes the first row count as a change, so its customer and user
				// are looked up.
				int oldCust = -99;
				int oldUser = -99;
				string incidentTitle;
				int techID;
				string notes;
				bool isSalesCall;
				bool newIncident = true;
				// The next incident and item numbers are fetched once, then incremented locally
				// for each record created.
				int incidentItemNumber = new TIncidentItem().GetNextIncidentNumber();
				int incidentNumber = new TIncident().GetNextIncidentNumber();
				int v4CatClassificationID = GetV4ClassificationParentID("Sales Call Type");

				while (reader.Read())
				{
					v3id = GetValueI(reader, "ID"); // Id in v3
					techID = GetValueI(reader, "TechID");

					//Title can be null or empty - tie down in v4 TCall.Incident
					incidentTitle = GetValue(reader, "ContactName");
					if (string.IsNullOrEmpty(incidentTitle)) {
						incidentTitle = "V3 Call History";
					}

					v3CallType = GetValueI(reader, "CallType");
					// Only CallType 4 is treated as a sales call; it gets IncidentType Sales and a
					// sales process, and all other types get General.
					if (v3CallType == 4)
					{
						//Sales call-back
						isSalesCall = true;
					} else
					{
						isSalesCall = false;
					}

					// The call type is matched on the v3 CallTypes ID under the 'Sales Call Type'
					// parent.
					TClassification found = classifications.Find(delegate(TClassification values) {
						return values.V3ID == v3CallType && values.V3Table == "CallTypes" 
						&& values.ParentID == v4CatClassificationID;
					});
					if (found != null) {
						iCallType = found.ID;
					}

					current++; //Update the importBar

					if ((current % ModCounter) == 0)
					{
						if (_callback != null) // Callback for importer bar
						{
							_callback(current, max, v4Spec + ": " + v3id.ToString());
						}
					}

					newCust = GetValueI(reader, "CustID");
					if (newCust != oldCust)
					{
						addressLinkID = GetV4AddressLinkIDFromV3CustID(newCust);
						companyID = GetV4CompanyIDFromV3CustID(newCust);
						// A change of customer forces a new Incident on this row.
						newIncident = true;
					}

					newUser = GetValueI(reader, "UserId");

					if (newUser != oldUser)
					{
						v4UserID = GetV4UserIDFromV3UserID(newUser);
					}

					notes = GetValue(reader, "Notes");
					DateTime callDate = GetValueDT(reader, "ADate");
					DateTime callTime = GetValueDT(reader, "ATime");
					// Takes the date part of ADate and the time of day from ATime, without
					// milliseconds; ATime 14:30:15 places the call at 14:30:15 on the ADate day.
					DateTime callDateAndTime = callDate.Date.Add(new TimeSpan(callTime.Hour, callTime.Minute, callTime.Second));
					
					oldUser = newUser;
					oldCust = newCust;

					//Match the contact name against the company's contacts
					int contactID = 0;
					string firstName = "";
					string surname = "";
					// The title is split at its first space, so 'First Second Third' gives first
					// name First and surname 'Second Third'. A title with no space, or one that
					// starts with a space, is used whole as the first name, with an empty surname.
					int spaceIndex = incidentTitle.IndexOf(" ");
					int firstNameMatchID = 0;
					if (spaceIndex > 0) {
						firstName = incidentTitle.Substring(0, spaceIndex);
						surname = incidentTitle.Substring(spaceIndex + 1);
					} else {
						firstName = incidentTitle;
					}
					TCompany company = new TCompany(companyID, TBase.eReadOptions.AnyButDraft);
					// An exact first name and surname match wins and stops the search; failing
					// that, the last contact seen with a matching first name is used, and with
					// neither, ContactID is 0.
					foreach (TContact contact in company.Contacts) {
						if (contact.FirstName == firstName && contact.Surname == surname) {
							contactID = contact.ID;
							break;
						}
						if (contact.FirstName == firstName) {
							firstNameMatchID = contact.ID;
						}
					}
					if (contactID == 0 && firstNameMatchID > 0) {
						contactID = firstNameMatchID;
					}

					//One incident per customer
					if (newIncident) {
						// Only the first row of each customer run gets here; its ID becomes
						// incidentID for every later row of that customer.
						Builder incidentBuilder = new Builder(reader, "Incident");
						incidentBuilder.AddValue("IncidentNumber", incidentNumber++);
						incidentBuilder.AddValue("AddressLinkID", addressLinkID);
						incidentBuilder.AddValue("LocationAddressID", addressLinkID);
						incidentBuilder.AddValue("LocationAddressLinkID", addressLinkID);
						incidentBuilder.AddValue("CreatedByID", v4UserID);
						incidentBuilder.AddValue("CreatedDateTime", callDateAndTime);
						incidentBuilder.AddValue("CompanyID", companyID);
						incidentBuilder.DCUserID = v4UserID;
						incidentID = incidentBuilder.RunConversion(tableName, v3id);
						newIncident = false;
					}

					// Rows with a positive TechID create no item, call or linker, but they can
					// still create the customer's Incident above.
					if (incidentID > 0 && techID <= 0) {
						Builder builder = new Builder(reader, "IncidentItem");
						builder.AddValue("IncidentItemNumber", incidentItemNumber++);
						builder.AddValue("AddressLinkID", addressLinkID);
						builder.AddValue("LocationAddressID", addressLinkID);
						builder.AddValue("LocationAddressLinkID", addressLinkID);
						builder.AddValue("ResponsibleUserID", v4UserID);
						builder.AddValue("Description_PlainText", notes ?? "");
						builder.AddValue("Description_HTML", notes ?? "");
						if (isSalesCall) {
							builder.AddValue("IncidentType", "Sales");
						} else {
							builder.AddValue("IncidentType", "General");
						}
						builder.AddValue("Outgoing", true);
						builder.AddValue("TypeClassificationID", iCallType);
						builder.AddValue("CompanyID", companyID);
						builder.AddValue("IncidentID", incidentID);
						builder.AddValue("Title", incidentTitle ?? "");
						builder.AddValue("InProgress", false);
						builder.AddValue("DateCreated", callDateAndTime);
						builder.AddValue("IsTemplate", false);
						builder.AddValue("Open", true);
						if (isSalesCall) {
							// Each sales call item calls CreateSalesProcess with the process made
							// before the loop and stores the returned ID.
							builder.AddValue("SalesProcessID", CreateSalesProcess(false, salesProcessID));
						}
						builder.DCUserID = v4UserID;
						incidentItemID = builder.RunConversion(tableName, v3id);

						//Create the call against the incident item
						builder = new Builder(reader, linkTable);
						builder.AddValue("CommunicationType", "Telephone");
						builder.AddValue("CallDateAndTime", callDateAndTime);
						builder.AddValue("IncidentID", incidentItemID);
						builder.AddValue("Outgoing", true);
						builder.AddValue("Complete", true);
						builder.AddValue("AssignedUserID", v4UserID);
						builder.AddValue("CompanyID", companyID);
						builder.AddValue("EnableReminders", false);
						builder.AddValue("RemindAllUsers", false);
						builder.AddValue("ReminderDays", 0);
						builder.AddValue("ContactID", contactID);
						builder.DCUserID = v4UserID;
						int callID = builder.RunConversion(tableName, v3id);

						AddNotes(callID, TCall.DatabaseTableName, notes, tableName, v3id, "");

						// The Linker row pairs the incident item with the call and stores the
						// CreateCallFromIncident reason as its name string.
						Builder linkerBuilder = new Builder(reader, "Linker");
						linkerBuilder.AddValue("Table1", TIncidentItem.DatabaseTableName);
						linkerBuilder.AddValue("ID1", incidentItemID);
						linkerBuilder.AddValue("Table2", TCall.DatabaseTableName);
						linkerBuilder.AddValue("ID2", callID);
						linkerBuilder.AddValue("Reason", TLinker.eLinkReason.CreateCallFromIncident.ToString());
						linkerBuilder.RunConversion(tableName, v3id);
					}
				}
			} finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
		}

        /// <summary>
        /// Converts v3 CallBacks rows into v4 call-back Call records with no incident, one per row,
        /// and copies their notes. Customer and user lookups are cached across consecutive rows as
        /// in CallHistory. Reminders are switched on only for users whose staff entry has
        /// CallBackReminders set.
        /// </summary>
        public void CallBacks()
        {
            string tableName = "CallBacks";
            string linkTable = "Call";
            string v4Spec = "Call Backs";

            string fromClause = "from " + tableName;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3id;
            int current = 0;
            int max = Sql.ExecuteGetFirstValue("select count(*) " + fromClause).Value;

            if (_callback != null) // Callback for importer bar
            {
                _callback(current, max, tableName);
            }

            // Sorting by custid keeps each customer's rows together, so the cached company lookup
            // runs once per customer run.
            string sqlImport = "select * " + fromClause + " order by custid, CallType desc";

            DbDataReader reader;
            System.Data.Common.DbConnection connection = null;
            reader = Sql.ExecuteSQLGetDR(ref connection, sqlImport);

			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
				ClassificationBuilder classificationBuilder = new ClassificationBuilder(reader, linkTable, tableName);
				int v4UserID = 0;
				int companyID = 0;

				int iCallType = 0;

				int iSalesType = 0;
				int oldCust = -99;
				int oldUser = -99;

				int v4CatClassificationID = GetV4ClassificationParentID("Sales Call Type");

				while (reader.Read())
				{
					v3id = GetValueI(reader, "ID"); // Id in v3

					string v3IncidentTitle = GetValue(reader, "Contact");
					bool complete = GetValueB(reader, "Done");

					iSalesType = GetValueI(reader, "CallType");

					// The parent is looked up again on each row under the same name as
					// v4CatClassificationID; the call type is then matched by CallType with
					// 'ProductCats' as the v3 table.
					int catID = GetV4ClassificationParentID("Sales Call Type");
					iCallType = GetV4ClassificationFromClassifications(iSalesType, catID, "ProductCats");

					current++; //Update the importBar

					if ((current % ModCounter) == 0)
					{
						if (_callback != null) // Callback for importer bar
						{
							_callback(current, max, v4Spec + ": " + v3id.ToString());
						}
					}

					int newCust = GetValueI(reader, "CustID");

					// Company and user IDs are looked up again only when they differ from the
					// previous row's.
					if (newCust != oldCust)
					{
						companyID = GetV4CompanyIDFromV3CustID(newCust);
					}

					int newUser = GetValueI(reader, "UserId");
					if (newUser != oldUser)
					{
						v4UserID = GetV4UserIDFromV3UserID(newUser);
					}

					string notes = GetValue(reader, "Notes");
					DateTime callDate = GetValueDT(reader, "CBDate");
					DateTime callTime = GetValueDT(reader, "CBTime");
					DateTime callDateAndTime = callDate.Date.Add(new TimeSpan(callTime.Hour, callTime.Minute, callTime.Second));

					oldUser = newUser;
					oldCust = newCust;

					//Create call against the network, as the imported calls have no link mechanism (call back from an order or job that doesn't exist in v4)
					Builder builder = new Builder(reader, linkTable);
					builder.AddValue("CommunicationType", "Telephone");
					builder.AddValue("CallDateAndTime", callDateAndTime);
					builder.AddValue("IncidentID", 0);
					builder.AddValue("Outgoing", true);
					builder.AddValue("Complete", complete);
					builder.AddValue("AssignedUserID", v4UserID);
					// AssignedUserID and AssignedContactID both receive the v4 user ID.
					builder.AddValue("AssignedContactID", v4UserID);
					builder.AddValue("InternalCallType", (int)TCall.eCallType.CallBack);
					builder.AddValue("TypeClassificationID", iCallType);
					builder.AddValue("CompanyID", companyID);

					bool BookDiaryEntry = false;
					// With no CompanyStaff list, or no staff entry for this user, BookDiaryEntry
					// stays false and reminders are off.
					if (CompanyStaff != null)
					{
						StaffContainer staff = CompanyStaff.Find(delegate(StaffContainer o) { return o.Staff != null && o.Staff.ID == v4UserID; });
						if (staff != null)
							BookDiaryEntry = staff.CallBackReminders;
					}

					if (!BookDiaryEntry)
					{
						builder.AddValue("EnableReminders", false);
						builder.AddValue("RemindAllUsers", false);
						builder.AddValue("ReminderDays", 0);
					}
					else
					{
						builder.AddValue("EnableReminders", true);
						builder.AddValue("ReminderTime", callDateAndTime);
						// The reminder starts 15 minutes before the call: a call at 09:00 gets
						// ReminderTime 09:00 and ReminderStart 08:45.
						builder.AddValue("ReminderStart", callDateAndTime.AddMinutes(-15));
						builder.AddValue("RemindAllUsers", false);
						builder.AddValue("ReminderDays", 0);
					}

					builder.DCUserID = v4UserID;
					// The returned call ID is what the notes added next attach to.
					int fromincidentItem = builder.RunConversion(tableName, v3id);

					AddNotes(fromincidentItem, TCall.DatabaseTableName, notes, tableName, v3id, "");
				}
			} finally
			{
				if (connection != null)
				{
					connection.Close();
				}
			}
		}

		#endregion

    }
}
