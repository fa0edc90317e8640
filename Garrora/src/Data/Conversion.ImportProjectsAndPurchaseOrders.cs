/*
 * Copies job-costing projects and purchase orders from the v3 database into v4 records through
 * Builder objects. Every method switches the shared TContext connection spec between _v3Connection
 * and _v4Connection, so each query runs against whichever side was set last. ImportProject fills
 * V3Groups and V3QuoteGroups with the v4 IDs of the groups it creates, and ImportProjectItems
 * reads those lists, so projects must be imported before their items. ImportPOMain, ImportPOItems
 * and ImportPODetailsLinks then build purchase orders, their lines, and links from those lines to
 * job, sales order and invoice items, using IDs written by earlier conversions. Progress goes to
 * _callback once at the start and then every ModCounter rows.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Diagnostics;
using System.Windows.Forms;
using System.Data.SqlClient;
using Garrora.Utilities;
using System.Text.RegularExpressions;
using System.Web.Services.Description;

namespace Garrora.Data
{
	public partial class Conversion
	{

		#region Project

		/// <summary>
		/// Collects every JCMain ID first, then loads the groups and the per-job item sums. For
		/// each ID it re-reads the row and writes a project, its item groups, its notes, a matching
		/// quote with copies of the groups, and a linker joining the quote to the project.
		/// </summary>
		public void ImportProject()
		{
			string sTable = "JCMain";
			string sChildTable = "JGGroups";
			string sV4Table = "Project";
			string sV4ChildTable = "ItemGroup";
			string sV4Module = "Project";
			string sFrom = "from " + sTable;
			string sSQL = "select id " + sFrom;

			// Row counting and all source reads below need the v3 side; the spec is shared state,
			// so it must be set before each query.
			TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

			int iCounter = 0;
			int iRowCount = Sql.ExecuteGetFirstValue("select count(*) " + sFrom).Value;

			if (_callback != null)
			{
				_callback(iCounter, iRowCount, sTable);
			}

			DbConnection oConnection = null;

			// Group rows go to BuildGroupsForJCAndQuote before any job is read, because the loops
			// below select entries from V3Groups by JCID.
			DbDataReader oGroups = Sql.ExecuteSQLGetDR(ref oConnection, "select * from JCGroups");

			BuildGroupsForJCAndQuote(oGroups);

			DbDataReader oDR = Sql.ExecuteSQLGetDR(ref oConnection, sSQL);

			// The IDs are buffered so that each job can be fetched on its own while the spec flips
			// to v4 for lookups and inserts between rows.
			List<int> jobIDs = new List<int>();

			while (oDR.Read())
			{
				jobIDs.Add(Convert.ToInt32(oDR["ID"]));
			}

			try
			{
				List<v3JobCostingValues> jcValues = new List<v3JobCostingValues>();

				// Sums item charge and cost per job and item Type; for example CostEach 10, Markup
				// 20 and Qty 3 give charge ROUND(12 * 3, 2) = 36 and cost 30.
				string chargeCostSql = "select JCID, Type, SUM(ROUND(((JCItems.CostEach + ((JCItems.Markup / 100) * JCItems.CostEach)) * Qty), 2)) AS charge, SUM(ROUND((JCItems.CostEach *  Qty), 2)) AS cost FROM JCItems GROUP BY JCID, Type";

				DbDataReader chargeCostDr = Sql.ExecuteSQLGetDR(ref oConnection, chargeCostSql);

				while (chargeCostDr.Read())
				{
					int jcID = GetValueI(chargeCostDr, "JCID");
					int type = GetValueI(chargeCostDr, "Type");
					decimal charge = GetValueDec(chargeCostDr, "charge");
					decimal cost = GetValueDec(chargeCostDr, "cost");

					jcValues.Add(new v3JobCostingValues(jcID, type, cost, charge));
				}

				// The lookups and the classification list below are read from the v4 side.
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				ClassificationBuilder oCBuilder = new ClassificationBuilder(oDR, sV4Module, sTable);

				List<TClassification> v4Classifications = TClassification.GetList();

				for (int i = 0; i < jobIDs.Count; i++)
				{
					int v3ID = jobIDs[i];

					string sSQL2 = "select * from JCMain where id = " + v3ID.ToString();

					TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

					// An exception for one job is caught here, so the loop carries on with the
					// next ID.
					try
					{
						oDR = Sql.ExecuteSQLGetDR(ref oConnection, sSQL2);

						// A missing row (an ID removed since the list was built) makes Read return
						// false and the job is skipped.
						if (oDR.Read())
						{
							TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

							v3ID = GetValueI(oDR, "ID");

							int v3CustID = GetValueI(oDR, "CustID");
							// The company comes from the customer, and the address from the site
							// (branch) if it maps to a v4 address.
							int v4CompanyID = GetV4CompanyIDFromV3CustID(v3CustID);
							int v3BranchID = GetValueI(oDR, "SiteID");
							int v4AddressID = GetV4AddressIDFromV3BranchID(v3BranchID);

							// A result of 0 means the site had no converted address, so the
							// customer's address is used for both address fields.
							if (v4AddressID == 0)
							{
								v4AddressID = GetV4AddressIDFromV3CustID(v3CustID);
							}

							// Type and status are matched under their own classification roots, so
							// the same v3 number under a different root is never picked.
							int typeRootID = GetV4ClassificationParentID("Project Type");
							int typeID = GetValueI(oDR, "Type");

							int statusRootID = GetV4ClassificationParentID("Project Status");
							int statusID = GetValueI(oDR, "Status");

							if (++iCounter % ModCounter == 0 && _callback != null)
							{
								_callback(iCounter, iRowCount, sV4Module + ": " + v3ID.ToString());
							}

							Builder oBuilder = new Builder(oDR, sV4Table);

							oBuilder.AddValue("CompanyID", v4CompanyID);
							oBuilder.AddValue("AddressGrouping", v4AddressID);
							oBuilder.AddValue("LocationAddressID", v4AddressID);

							oBuilder.AddColumn("v3Address", "JCAddress");
							oBuilder.AddColumn("v3LocationAddress", "Location");

							// Only a classification with the same v3 number, the JobCostTypes
							// source table and the Project Type root qualifies; with no match the
							// type field is left unset.
							TClassification V4Type = v4Classifications.Find(delegate(TClassification values)
							{
								return values.V3ID == typeID && values.V3Table == "JobCostTypes" && values.ParentID == typeRootID;
							});

							if (V4Type != null)
							{
								oBuilder.AddValue("ProjectTypeClassificationID", V4Type.ID);
							}

							TClassification V4Status = v4Classifications.Find(delegate(TClassification values)
							{
								return values.V3ID == statusID && values.V3Table == "JobCostStatus" && values.ParentID == statusRootID;
							});

							if (V4Status != null)
							{
								oBuilder.AddValue("ProjectStatusClassificationID", V4Status.ID);
							}

							decimal markup = (decimal)GetValueFNN(oDR, "OverallMarkup");
							decimal totalCost = 0;
							decimal totalCharge = 0;
							// jcValues holds one entry per job and item type, and Find returns the
							// first entry whose ID matches this job.
							v3JobCostingValues values = jcValues.Find(delegate(v3JobCostingValues vals)
							{
								return vals.ID == v3ID;
							});

							if (values != null)
							{
								// The overall markup is applied on top of the summed charge; for
								// example a charge of 36 with OverallMarkup 10 gives 36 + 3.6 =
								// 39.6. With no sums for the job both totals stay 0 and the
								// estimate fields are not set.
								totalCharge = values.Charge + values.Charge * (markup / 100);
								totalCost = values.Cost;

								oBuilder.AddValue("TotalEstimatedCost", totalCost);
								oBuilder.AddValue("TotalEstimatedCharge", totalCharge);
							}

							oBuilder.AddColumn("ProjectNumber", "JCNo");

							oBuilder.AddColumn("Revision", "Revisions");

							oBuilder.AddColumn("Description", "Description");
							oBuilder.AddColumn("ActiveProject", "Active");
							oBuilder.AddColumn("Direct", "Direct");
							oBuilder.AddColumn("ProjectDate", "CreationDate");
							oBuilder.AddColumn("StartDate", "ProjectedStartDate");
							oBuilder.AddColumn("EndDate", "ProjectedEndDate");
							oBuilder.AddColumn("TenderDate", "TenderDate");
							oBuilder.AddColumn("CustomerRef", "CustRef");
							oBuilder.AddColumn("Ref", "Ref");

							//Setup default Markup
							oBuilder.AddColumn("DefaultLabourMarkup", "MarkupLabour");
							oBuilder.AddColumn("DefaultMaterialsMarkup", "MarkupMaterials");
							oBuilder.AddColumn("DefaultMiscMarkup", "MarkupMisc");
							oBuilder.AddValue("OverallMarkup", markup);

							oBuilder.AddColumn("Contribution", "OHeadContribution");

							// RunConversion returns the new v4 project ID, which becomes the
							// ForeignID of each group and the target of the notes and linker.
							int v4ID = oBuilder.RunConversion(sTable, v3ID);

							// Each v3 group of this job becomes an ItemGroup owned by the project,
							// and its V4ID is stored on the shared JCGroup entry so that
							// ImportProjectItems can place job-costing items in it.
							foreach (JCGroup thisGroup in this.V3Groups.FindAll(delegate(JCGroup o)
							{
								return o.JCID == v3ID;
							}))
							{
								Builder oChild = new Builder(sV4ChildTable);

								oChild.AddValue("ForeignTable", TProject.DatabaseTableName);
								oChild.AddValue("ForeignID", v4ID);

								oChild.AddValue("Description", thisGroup.Description);
								oChild.AddValue("Qty", thisGroup.Qty);

								int v4ChildID = oChild.RunConversion(sChildTable, thisGroup.V3ID);

								thisGroup.V4ID = v4ChildID;
							}

							string notes = "";
							notes = GetValue(oDR, "Notes");

							// The project notes are also reused below for the quote.
							AddNotes(v4ID, TProject.DatabaseTableName, notes, sTable, v3ID);

							/////////////////////////////////////////////////////////////////////////////////						
							//Now create a quote for it too
							/////////////////////////////////////////////////////////////////////////////////

							oBuilder = new Builder(oDR, "Quote");

							// The quote takes the same JCMain row, with totalCharge as its total
							// and carriage set to 0.
							oBuilder.AddValue("Active", true);

							oBuilder.AddValue("QuoteAddressID", v4AddressID);
							oBuilder.AddValue("LocationAddressID", v4AddressID);

							oBuilder.AddColumn("v3Address", "JCAddress");
							oBuilder.AddColumn("v3LocationAddress", "Location");

							oBuilder.AddValue("CompanyID", v4CompanyID);
							oBuilder.AddValue("Total", totalCharge);
							oBuilder.AddValue("TravelAtWorkRates", true);
							oBuilder.AddValue("Commissioned", false);
							oBuilder.AddValue("Callout", 0); //Don't include callout for Project->Quote conversion
							oBuilder.AddValue("Carriage", 0);

							oBuilder.AddColumn("QuoteNumber", "JCNo");

							oBuilder.AddColumn("Title", "Description");
							oBuilder.AddColumn("QuoteDate", "CreationDate");

							oBuilder.AddColumn("CustRef", "CustRef");

							// The quote is converted with the same source table and v3 ID as the
							// project.
							int v4QuoteID = oBuilder.RunConversion("JCMain", v3ID);

							AddNotes(v4QuoteID, TQuote.DatabaseTableName, notes);

							//Setup Quote Group Items
							foreach (JCGroup thisGroup in this.V3Groups.FindAll(delegate(JCGroup o)
							{
								return o.JCID == v3ID;
							}))
							{
								// Each group is cloned so that setting the quote group's V4ID
								// leaves the project group's V4ID in V3Groups unchanged.
								JCGroup thisQuoteGroup = (JCGroup)thisGroup.Clone();

								Builder oQuoteGroup = new Builder(sV4ChildTable);

								oQuoteGroup.AddValue("ForeignTable", TQuote.DatabaseTableName);
								oQuoteGroup.AddValue("ForeignID", v4QuoteID);

								oQuoteGroup.AddValue("Description", thisQuoteGroup.Description);
								oQuoteGroup.AddValue("Qty", thisQuoteGroup.Qty);

								int v4ChildID = oQuoteGroup.RunConversion(sChildTable, thisQuoteGroup.V3ID);

								thisQuoteGroup.V4ID = v4ChildID;

								// V3QuoteGroups is the list ImportProjectItems uses to place quote
								// items in their groups.
								this.V3QuoteGroups.Add(thisQuoteGroup);
							}


							/////////////////////////////////////////////////////////////////////////////////						
							//Now create a Linker
							/////////////////////////////////////////////////////////////////////////////////

							oBuilder = new Builder(oDR, "Linker");

							oBuilder.AddValue("Table1", TQuote.DatabaseTableName);
							oBuilder.AddValue("ID1", v4QuoteID);

							oBuilder.AddValue("Table2", TProject.DatabaseTableName);
							oBuilder.AddValue("ID2", v4ID);

							// The linker ties the new quote (Table1/ID1) to the new project
							// (Table2/ID2) with the ProjectQuote reason.
							oBuilder.AddValue("Reason", TLinker.eLinkReason.ProjectQuote);

							oBuilder.RunConversion(sTable, v3ID);
						}
					}
					catch (Exception Error)
					{
						System.Console.WriteLine("");
					}
				}
			}
			finally
			{
				// Every reader above was opened through oConnection, so closing it here ends all
				// of them, even when an exception leaves the loop.
				if (oConnection != null)
					oConnection.Close();
			}
		}

		/// <summary>
		/// Converts each JCItems row twice: once as a QuoteItem under the job's converted quote and
		/// once as a JobCostingItem under its converted project. Both copies get the same pricing,
		/// tax and time values.
		/// </summary>
		public void ImportProjectItems()
		{
			string sTable = "JCItems";
			string sV4Table = "Job Costing Item";
			string sFrom = "from " + sTable;
			string sSQL = "select * " + sFrom;

			TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

			int counter = 0;
			int iCounter = 0;
			int iRowCount = Sql.ExecuteGetFirstValue("select count(*) " + sFrom).Value;

			if (_callback != null)
			{
				_callback(counter, iRowCount, sTable);
			}

			DbConnection oConnection = null;

			DbDataReader oDR = Sql.ExecuteSQLGetDR(ref oConnection, sSQL);

			try
			{
				// The reader stays open on the v3 connection while the spec switches to v4, so the
				// lookups and inserts inside the loop go to v4.
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				while (oDR.Read())
				{
					int v3ID = GetValueI(oDR, "ID");

					if (++iCounter % ModCounter == 0 && _callback != null)
					{
						_callback(iCounter, iRowCount, sV4Table + ": " + v3ID.ToString());
					}

					int v3JCID = GetValueI(oDR, "JCID");
					int v3ProductID = GetValueI(oDR, "ProductID");

					// These lookups depend on ImportProject having already written the quote,
					// project and products for this job.
					int v4QuoteID = GetV4QuoteIDFromV3JobCostID(v3JCID);

					int v4ProductID = GetV4ProductDIDFromV3ProductID(v3ProductID);

					int v4ProjectID = GetV4ProjectIDFromV3JobCostID(v3JCID);

					string notes = GetValue(oDR, "Notes");
					string description = GetValue(oDR, "Description");
					string fullDescription;

					// The item date is taken from the converted quote's date rather than from the
					// item row.
					DateTime itemDate = GetV4QuoteDate(v4QuoteID);

					decimal markup = GetValueDec(oDR, "Markup");
					decimal qty = GetValueDec(oDR, "Qty");
					decimal costEach = GetValueDec(oDR, "CostEach");
					decimal priceEach = 0M;
					string itemType = "";
					string itemTypeProj = "";

					int type = GetValueI(oDR, "Type");

					// Types 0, 1, 2 and 3 map to Time, Material, Misc and Misc. Any other value
					// leaves itemType empty, so no ItemType is written for that row.
					if (type == 0)
					{
						itemType = eItemType.Time.ToString().ToUpper();
						itemTypeProj = eItemType.Time.ToString().ToUpper();
					}
					else if (type == 1)
					{
						itemType = eItemType.Material.ToString().ToUpper();
						itemTypeProj = eItemType.Material.ToString().ToUpper();
					}
					else if (type == 2)
					{
						itemType = eItemType.Misc.ToString().ToUpper();
						itemTypeProj = eItemType.Misc.ToString().ToUpper();
					}
					else if (type == 3)
					{
						itemType = eItemType.Misc.ToString().ToUpper();
						itemTypeProj = eItemType.Misc.ToString().ToUpper();
					}

					// For example, CostEach 50 with Markup 20 gives priceEach 50 + 10 = 60, and
					// with Qty 2 the total is 120 and costTotal is 100.
					priceEach = costEach + costEach * (markup / 100);

					// RTF notes are turned into HTML and then into plain text before being
					// appended, giving "description: notes"; with empty notes the description
					// alone is used.
					if (notes != "")
					{
						string n = notes;

						if (Utils.IsTextRTF(notes))
						{
							n = Utils.HTMLToPlain(Utils.RTFtoHTML(notes));
						}

						fullDescription = description + ": " + n;
					}
					else
					{
						fullDescription = description;
					}


					decimal total = default(decimal);
					decimal costTotal = default(decimal);

					total = qty * priceEach;
					costTotal = qty * costEach;

					counter++;

					Builder quoteItem = new Builder(oDR, "QuoteItem");

					Builder jobCostingItem = new Builder(oDR, "JobCostingItem");

					quoteItem.AddValue("QuoteID", v4QuoteID);
					jobCostingItem.AddValue("ProjectID", v4ProjectID);

					quoteItem.AddValue("ProductID", v4ProductID);
					jobCostingItem.AddValue("ProductID", v4ProductID);

					if (itemType != "")
					{
						quoteItem.AddValue("ItemType", itemType);
						jobCostingItem.AddValue("ItemType", itemTypeProj);
					}

					// Markup is written only for Material items, the only type whose Price comes
					// straight from CostEach below.
					if (itemType == eItemType.Material.ToString().ToUpper())
					{
						quoteItem.AddValue("Markup", markup);
						jobCostingItem.AddValue("Markup", markup);
					}

					quoteItem.AddValue("Total", total);

					jobCostingItem.AddValue("Total", total);

					quoteItem.AddValue("ItemDate", itemDate);

					jobCostingItem.AddValue("ItemDate", itemDate);

					quoteItem.AddValue("Description_HTML", fullDescription);

					jobCostingItem.AddValue("Description_HTML", fullDescription);

					quoteItem.AddValue("Description_PlainText", fullDescription);

					quoteItem.AddColumn("Quantity", "Qty");
					jobCostingItem.AddColumn("Quantity", "Qty");

					quoteItem.AddColumn("PartRef", "ProductCode");
					jobCostingItem.AddColumn("PartRef", "ProductCode");

					quoteItem.AddColumn("UnitOfSale", "UnitOfSale");
					jobCostingItem.AddColumn("UnitOfSale", "UnitOfSale");

					//If we've got a material, don't add any markup onto the cost because the v3 costeach
					//is just the marked up cost amount
					if (itemType == eItemType.Material.ToString().ToUpper())
					{
						quoteItem.AddColumn("Price", "CostEach");
						jobCostingItem.AddColumn("Price", "CostEach");
					}
					else
					{
						quoteItem.AddValue("Price", priceEach);
						jobCostingItem.AddValue("Price", priceEach);
					}

					quoteItem.AddColumn("CostEach", "CostEach");
					jobCostingItem.AddColumn("CostEach", "CostEach");

					quoteItem.AddValue("CostTotal", costTotal);
					jobCostingItem.AddValue("CostTotal", costTotal);

					int v3GroupID = GetValueI(oDR, "JCGroupID");

					// The row's JCGroupID is matched against the v3 IDs recorded by ImportProject,
					// which gives the v4 group for the job-costing item and, from the quote list,
					// the one for the quote item; with no match GroupID is not set.
					JCGroup jcGroup = V3Groups.Find(delegate(JCGroup o) { return o.V3ID == v3GroupID; });

					if (jcGroup != null)
					{
						jobCostingItem.AddValue("GroupID", jcGroup.V4ID);
					}

					int jcGroupID = GetValueI(oDR, "JCGroupID");

					JCGroup quoteGroup = V3QuoteGroups.Find(delegate(JCGroup o) { return o.V3ID == v3GroupID; });

					if (quoteGroup != null)
					{
						quoteItem.AddValue("GroupID", quoteGroup.V4ID);
					}

					int v4QuoteId = GetV4QuoteIDFromV3JobCostID(v3JCID);

					try
					{
						// Tax comes from the quote's company's general VAT code. Any failure in
						// this lookup is swallowed and the item is written without tax fields.
						TQuote quote = new TQuote(v4QuoteId, TBase.eReadOptions.Archived);

						if (quote.Company != null)
						{
							int taxCodeID = TTaxCode.GetIDFromCode(quote.Company.GeneralVATCode);

							TTaxCode taxCode = new TTaxCode(taxCodeID, TBase.eReadOptions.Archived);

							decimal taxRate = taxCode.TaxRate;

							quoteItem.AddValue("TaxCodeID", taxCodeID);
							jobCostingItem.AddValue("TaxCodeID", taxCodeID);
							quoteItem.AddValue("TaxRate", taxCode.TaxRate);
							jobCostingItem.AddValue("TaxRate", taxCode.TaxRate);

							// Tax is worked out on the cost total; for example, costTotal 100 at a
							// rate of 20 gives 20, written both rounded to two places and
							// unrounded.
							if (taxRate > 0)
							{
								decimal taxAmt = costTotal * (taxRate / 100);
								quoteItem.AddValue("TaxAmount", Garrora.Utilities.Rounding.Round(taxAmt, 2));
								jobCostingItem.AddValue("TaxAmount", Garrora.Utilities.Rounding.Round(taxAmt, 2));

								quoteItem.AddValue("TaxAmountNotRounded", taxAmt);
								jobCostingItem.AddValue("TaxAmountNotRounded", taxAmt);
							}
						}
					}
					catch
					{
					}

					//If it's a time item, set time fields.
					if (type == 0)
					{
						// For time items the quantity is read as hours: the start is midnight of
						// the day the conversion runs, so Qty 1.5 ends at 01:30.
						DateTime startTime = new DateTime(DateTime.Now.Year, DateTime.Now.Month, DateTime.Now.Day, 0, 0, 0);
						DateTime endTime = startTime.AddHours((double)qty);

						int v4UserID = GetV4UserIDFromV3UserID(v3ProductID);

						quoteItem.AddValue("StartTime", startTime);
						jobCostingItem.AddValue("StartTime", startTime);

						quoteItem.AddValue("EndTime", endTime);
						jobCostingItem.AddValue("EndTime", endTime);

						quoteItem.AddValue("ChargeOutRate_Rate", priceEach);
						jobCostingItem.AddValue("ChargeOutRate_Rate", priceEach);

						quoteItem.AddValue("CostRate_Rate", costEach);
						jobCostingItem.AddValue("CostRate_Rate", costEach);

						quoteItem.AddValue("ContactID", v4UserID);
						jobCostingItem.AddValue("ContactID", v4UserID);

						jobCostingItem.AddValue("HoursDurationDecimal", qty);
						quoteItem.AddValue("HoursDurationDecimal", qty);
					}

					// Each source row produces two v4 records, both tagged with the same JCItems
					// table and v3 ID.
					quoteItem.RunConversion(sTable, v3ID);
					jobCostingItem.RunConversion(sTable, v3ID);
				}
			}
			finally
			{
				if (oConnection != null)
					oConnection.Close();
			}
		}
		#endregion

		#region PurchaseOrder

		/// <summary>
		/// Creates one PurchaseOrder per POMain row, with net and tax totals built from the summed
		/// PODetails lines plus carriage. It also sets the category classification, a project link
		/// when the order had a job, and any notes.
		/// </summary>
		public void ImportPOMain()
		{
			string sTable = "POMain";
			string sV4Table = "PurchaseOrder";
			string sV4ReadableTable = "Purchase Order Main";
			string sFrom = "from " + sTable;
			string sSQL = "select * " + sFrom;

			// Tax codes and currencies are read from v4 once, before the spec moves to v3 for the
			// source queries.
			TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

			List<TTaxCode> taxCodes = TTaxCode.GetList();

			List<TCurrency> currencies = TCurrency.GetList();

			TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

			int iCounter = 0;
			int iRowCount = Sql.ExecuteGetFirstValue("select count(*) " + sFrom).Value;

			if (_callback != null)
			{
				_callback(iCounter, iRowCount, sTable);
			}

			DbConnection oConnection = null;

			DbDataReader oDR = Sql.ExecuteSQLGetDR(ref oConnection, sSQL);

			try
			{
				List<v3TotalPurchaseOrderValues> totalItemValues = new List<v3TotalPurchaseOrderValues>();

				DbDataReader chargeCostDr = null;
				string chargeCostSql = "";

				try
				{
					// Sums each order's line net and VAT; for example Qty 10, UnitOfSale 5,
					// NettPriceEa 4, Discount 25 and TaxRate 20 give a net of 10 / 5 * 3 = 6 and
					// VAT of 1.2.
					chargeCostSql = "SELECT POID, SUM(ROUND(((Qty /UnitOfSale * (PODetails.NettPriceEa - PODetails.NettPriceEa * PODetails.Discount / 100) * PODetails.TaxRate / 100)), 2)) AS VATAmount, ";
					chargeCostSql += "SUM (PODetails.Qty/PODetails.unitOfSale*(PODetails.NettPriceEa-(PODetails.NettPriceEa*PODetails.Discount/100))) AS TotalNett FROM PODetails GROUP BY POID";

					chargeCostDr = Sql.ExecuteSQLGetDR(ref oConnection, chargeCostSql);

					while (chargeCostDr.Read())
					{
						int poID = GetValueI(chargeCostDr, "POID");
						decimal totalGoodsNett = GetValueDec(chargeCostDr, "TotalNett");
						decimal totalVAT = GetValueDec(chargeCostDr, "VATAmount");

						totalItemValues.Add(new v3TotalPurchaseOrderValues(poID, totalVAT, totalGoodsNett));
					}
				}
				catch (SqlException Ex)
				{
					// When a UnitOfSale of zero makes the query fail with a divide-by-zero error,
					// it is rerun without dividing by UnitOfSale; any other SQL error is rethrown.
					if (Ex.Message.ToLower().Contains("divide by zero"))
					{
						chargeCostSql = "SELECT POID, SUM(ROUND(((Qty * (PODetails.NettPriceEa - PODetails.NettPriceEa * PODetails.Discount / 100) * PODetails.TaxRate / 100)), 2)) AS VATAmount, ";
						chargeCostSql += "SUM (PODetails.Qty*(PODetails.NettPriceEa-(PODetails.NettPriceEa*PODetails.Discount/100))) AS TotalNett FROM PODetails GROUP BY POID";

						chargeCostDr = Sql.ExecuteSQLGetDR(ref oConnection, chargeCostSql);

						while (chargeCostDr.Read())
						{
							int poID = GetValueI(chargeCostDr, "POID");
							decimal totalGoodsNett = GetValueDec(chargeCostDr, "TotalNett");
							decimal totalVAT = GetValueDec(chargeCostDr, "VATAmount");

							totalItemValues.Add(new v3TotalPurchaseOrderValues(poID, totalVAT, totalGoodsNett));
						}
					}
					else
					{
						throw Ex;
					}
				}

				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				ClassificationBuilder oCBuilder = new ClassificationBuilder(oDR, sV4Table, sTable);

				while (oDR.Read())
				{
					int v3ID = GetValueI(oDR, "ID");

					if (++iCounter % ModCounter == 0 && _callback != null)
					{
						_callback(iCounter, iRowCount, sV4ReadableTable + ": " + v3ID.ToString());
					}

					Builder oBuilder = new Builder(oDR, sV4Table);

					int v3ProjectID = GetValueI(oDR, "JCID");

					int v4ProjectID = 0;

					// A JCID of 0 or less means no project, so v4ProjectID stays 0 and no link is
					// created.
					if (v3ProjectID > 0)
					{
						v4ProjectID = GetV4ProjectIDFromV3JobCostID(v3ProjectID);
					}

					int v3CurrencyID = GetValueI(oDR, "CurrencyID");
					int v4CurrencyID = GetV4CurrencyIDFromV3CurrencyID(v3CurrencyID);
					// The exchange rate is looked up from the mapped currency, while the
					// ExchangeRate column written below comes from the source row.
					decimal v4CurrencyExchangeRate = GetV4ExchangeRateFromV4CurrencyID(v4CurrencyID);

					decimal carriageCost = GetValueDec(oDR, "Carriage");
					decimal carriageTaxRate = GetValueDec(oDR, "CarriageVATRate");
					decimal carriageTaxAmount = 0;

					decimal totalCost = 0;
					decimal totalVAT = 0;

					// Carriage tax is charged only when both carriage and rate are positive; for
					// example carriage 50 at 20 gives 10.
					if (carriageCost > 0M && carriageTaxRate > 0M)
					{
						carriageTaxAmount = carriageCost * (carriageTaxRate / 100);
					}


					int v3TaxCode = GetValueI(oDR, "CarriageVATCode");

					// The v3 carriage VAT code is matched against the v4 Code values; with no
					// match CarriageTaxCodeID is written as 0.
					TTaxCode v4TaxCode = taxCodes.Find(delegate(TTaxCode v4TaxCode2) { return v4TaxCode2.Code == v3TaxCode; });

					int v4TaxCodeID = 0;

					if (v4TaxCode != null)
					{
						v4TaxCodeID = v4TaxCode.ID;
					}

					oBuilder.AddValue("CurrencyID", v4CurrencyID);

					oBuilder.AddColumn("ExchangeRate", "ExchangeRate");

					oBuilder.AddValue("CarriageTaxCodeID", v4TaxCodeID);
					oBuilder.AddValue("CarriageTaxRate", carriageTaxRate);
					oBuilder.AddValue("CarriageTaxAmountNotRounded", carriageTaxAmount);
					oBuilder.AddValue("CarriageTaxAmount", carriageTaxAmount);

					int catagory = GetValueI(oDR, "Catagory");

					int poCategoryRoot = GetV4ClassificationParentID("PO Category");

					int catagoryId = GetV4ClassificationFromClassifications(catagory, poCategoryRoot, "ProductCats");

					oBuilder.AddValue("CategoryClassificationID", catagoryId);

					v3TotalPurchaseOrderValues totalValues = totalItemValues.Find(delegate(v3TotalPurchaseOrderValues values)
					{
						return values.ID == v3ID;
					});

					// Totals add carriage to the summed lines, for example 6 + 50 = 56 net and 1.2
					// + 10 = 11.2 tax. An order with no detail rows keeps both at 0, carriage
					// included.
					if (totalValues != null)
					{
						totalCost = totalValues.TotalItemsNett + carriageCost;

						totalVAT = totalValues.TotalItemsVATAmount + carriageTaxAmount;
					}

					oBuilder.AddValue("TotalNett", totalCost);
					oBuilder.AddValue("TotalTax", totalVAT);

					string invoiceAddress = GetValue(oDR, "POAddress");
					string deliveryAddress = GetValue(oDR, "DeliveryAddress");

					int v3CompanyID = GetValueI(oDR, "CustID");
					int v4CompanyID = GetV4CompanyIDFromV3CustID(v3CompanyID);

					// The delivery address ID is always written as 0, while the v3 address texts
					// are kept in their own fields.
					int v4DeliveryAddressID = 0;

					oBuilder.AddValue("v3DeliveryAddress", deliveryAddress);
					oBuilder.AddValue("v3InvoiceAddress", invoiceAddress);

					oBuilder.AddValue("DeliveryAddressID", v4DeliveryAddressID);

					oBuilder.AddValue("CompanyID", v4CompanyID);

					oBuilder.AddColumn("SupplierRef", "OrderRef");

					oBuilder.AddColumn("PONumber", "PONo");

					oBuilder.AddColumn("Prefix", "Prefix");
					oBuilder.AddColumn("OrderDate", "PODate");
					oBuilder.AddColumn("OurRef", "PORef");
					oBuilder.AddColumn("Carriage", "Carriage");
					oBuilder.AddColumn("RequiredBy", "RequiredBy");
					oBuilder.AddColumn("OrderPlaced", "OrderPlaced");
					oBuilder.AddColumn("PostedAccounts", "PostedSage");
					oBuilder.AddColumn("PostedAccountsDate", "PostedSageDate");

					string createdBy = GetValue(oDR, "CreatedBy");
					if (createdBy == null)
						createdBy = "";
					// CreatedBy is split on spaces and the first two words are used as first name
					// and surname; a single word or an empty value sets no contact.
					string[] createdBySplit = createdBy.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
					if (createdBySplit.Length > 1)
					{
						string receiveFirstName = createdBySplit[0];
						string receiveSurname = createdBySplit[1];
						int receiveContactID = GetV4ContactIDFromContactName(receiveFirstName, receiveSurname);
						oBuilder.AddValue("CreatedByContactID", receiveContactID);
					}

					int v4ID = oBuilder.RunConversion(sTable, v3ID);

					// The TLinker constructor is called with the project first and the new order
					// second, using the ProjectPO reason.
					if (v4ProjectID > 0)
					{
						TLinker oV4Linker = new TLinker(TProject.DatabaseTableName, v4ProjectID, TPurchaseOrder.DatabaseTableName, v4ID, TLinker.eLinkReason.ProjectPO);
					}

					string notes = "";
					notes = GetValue(oDR, "Notes");

					if (notes != "")
					{
						AddNotes(v4ID, TPurchaseOrder.DatabaseTableName, notes, sTable, v3ID);
					}

					// The classification builder is pointed at the new order before it records the
					// Catagory value for it.
					oCBuilder.v4ID = v4ID;

					oCBuilder.AddClassificationValueFromColumn("Catagory");
				}
			}
			finally
			{
				if (oConnection != null)
					oConnection.Close();

			}
		}

		/// <summary>
		/// Creates one PurchaseOrderItem per PODetails row, under its converted order.
		/// Goods-received quantities are first summed from GoodsInward, so each line gets the
		/// quantity received against it.
		/// </summary>
		public void ImportPOItems()
		{
			string sTable = "PODetails";
			string sV4Table = "PurchaseOrderItem";
			string sV4ReadableTable = "Purchase Order Items";
			string sFrom = "from " + sTable;
			string sSQL = "select * " + sFrom;

			TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

			int iCounter = 0;
			int iRowCount = Sql.ExecuteGetFirstValue("select count(*) " + sFrom).Value;

			if (_callback != null)
			{
				_callback(iCounter, iRowCount, sTable);
			}

			DbConnection oConnection = null;

			// grQtys sums received quantity per PO line, and grQtysProduct sums it per line and
			// product under a "lineID|productID" key.
			Dictionary<int, decimal> grQtys = new Dictionary<int, decimal>();

			Dictionary<string, decimal> grQtysProduct = new Dictionary<string, decimal>();

			DbDataReader oGR = Sql.ExecuteSQLGetDR(ref oConnection, "SELECT * FROM [GoodsInward] ORDER BY POItemID, ProductID");

			try
			{

				while (oGR.Read())
				{
					int poItemID = GetValueI(oGR, "POItemID");
					decimal qtyReceived = GetValueDec(oGR, "QtyReceived");
					int productID = GetValueI(oGR, "ProductID");

					if (grQtys.ContainsKey(poItemID))
					{
						grQtys[poItemID] = grQtys[poItemID] + qtyReceived;
					}
					else
					{
						grQtys.Add(poItemID, qtyReceived);
					}

					string key = poItemID.ToString() + "|" + productID.ToString();

					if (grQtysProduct.ContainsKey(key))
					{
						grQtysProduct[key] = grQtysProduct[key] + qtyReceived;
					}
					else
					{
						grQtysProduct.Add(key, qtyReceived);
					}
				}
			}
			finally
			{
				// The receipts reader is closed before the detail reader is opened on the same
				// connection.
				oGR.Close();
				oGR.Dispose();
				oGR = null;
			}

			TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

			List<TTaxCode> taxCodes = TTaxCode.GetList();

			TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

			DbDataReader oDR = Sql.ExecuteSQLGetDR(ref oConnection, sSQL);

			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				ClassificationBuilder oCBuilder = new ClassificationBuilder(oDR, sV4Table, sTable);

				while (oDR.Read())
				{
					int v3ID = GetValueI(oDR, "ID");

					if (++iCounter % ModCounter == 0 && _callback != null)
					{
						_callback(iCounter, iRowCount, sV4ReadableTable + ": " + v3ID.ToString());
					}

					Builder oBuilder = new Builder(oDR, sV4Table);

					// The parent order is found through the v4 ID that ImportPOMain recorded for
					// the POMain row.
					int v4PurchaseOrderID = GetV4GenericIDFromV3GenericID(GetValueI(oDR, "POID"), "POMain", "PurchaseOrder");

					// Missing values read as 0, so a line with no price or quantity gets a total
					// of 0.
					float priceEach = GetValueF(oDR, "NettPriceEa").GetValueOrDefault();
					float taxRate = GetValueF(oDR, "TaxRate").GetValueOrDefault();
					float qty = GetValueF(oDR, "Qty").GetValueOrDefault();
					float taxAmount = 0;
					float total = 0;
					float discount = GetValueF(oDR, "Discount").GetValueOrDefault();

					// For example price 4, discount 25 and qty 10 give (4 - 1) * 10 = 30, and a
					// tax rate of 20 then gives 6.
					total = (priceEach - (priceEach * (discount / 100))) * qty;

					if (taxRate > 0)
					{
						taxAmount = total * (taxRate / 100);
					}

					oBuilder.AddValue("Total", total);
					oBuilder.AddValue("TaxAmount", Garrora.Utilities.Rounding.Round((decimal)taxAmount, 2));
					oBuilder.AddValue("TaxAmountNotRounded", taxAmount);

					oBuilder.AddValue("PurchaseOrderID", v4PurchaseOrderID);

					oBuilder.AddColumn("PartReference", "PartRef");
					oBuilder.AddColumn("Description_HTML", "Description");
					oBuilder.AddColumn("Description_PlainText", "Description");
					oBuilder.AddColumn("Quantity", "Qty");

					oBuilder.AddColumn("Discount", "Discount");
					oBuilder.AddColumn("TaxRate", "TaxRate");
					oBuilder.AddColumn("SageNominalCode2", "SageNominalCode");

					int v3ProductID = GetValueI(oDR, "ProductID");
					if (v3ProductID > 0)
					{
						oBuilder.AddValue("ProductID", GetV4ProductDIDFromV3ProductID(v3ProductID));
					}

					oBuilder.AddColumn("UnitOfPurchase", "UnitOfSale");

					oBuilder.AddColumn("PriceEach", "NettPriceEa");

					int v3TaxCode = GetValueI(oDR, "VATCode");

					// Tax codes are matched by v3 code against the cached v4 list; with no match
					// the ID is 0.
					TTaxCode v4TaxCode = taxCodes.Find(delegate(TTaxCode v4TaxCode2) { return v4TaxCode2.Code == v3TaxCode; });

					int v4TaxCodeID = 0;

					if (v4TaxCode != null)
					{
						v4TaxCodeID = v4TaxCode.ID;
					}

					oBuilder.AddValue("TaxCodeID", v4TaxCodeID);

					//If we have a product ID against this line
					if (v3ProductID > 0)
					{
						// Lines with a product take the sum for that line and product; if nothing
						// was received, QuantityReceived is 0.
						string key = v3ID.ToString() + "|" + v3ProductID.ToString();

						if (grQtysProduct.ContainsKey(key))
						{
							oBuilder.AddValue("QuantityReceived", grQtysProduct[key]);
						}
						else
						{
							oBuilder.AddValue("QuantityReceived", 0);
						}
					}
					else
					{
						//Lines without a linked product take the received quantity totalled per line
						if (grQtys.ContainsKey(v3ID))
						{
							oBuilder.AddValue("QuantityReceived", grQtys[v3ID]);
						}
						else
						{
							oBuilder.AddValue("QuantityReceived", 0);
						}
					}



					oBuilder.RunConversion(sTable, v3ID);
				}
			}
			finally
			{
				if (oConnection != null)
					oConnection.Close();
			}
		}

		/// <summary>
		/// Links each converted PO line to the job item, sales order item and invoice item it was
		/// raised from, when the row names one, using IDs written by the earlier conversions.
		/// </summary>
		public void ImportPODetailsLinks()
		{
			string sTable = "PODetails";
			string sFrom = "from " + sTable;
			string sSQL = "select * " + sFrom;

			TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

			int iCounter = 0;
			int iRowCount = Sql.ExecuteGetFirstValue("select count(*) " + sFrom).Value;

			if (_callback != null)
			{
				_callback(iCounter, iRowCount, sTable);
			}

			DbConnection oConnection = null;

			DbDataReader oDR = Sql.ExecuteSQLGetDR(ref oConnection, sSQL);

			try
			{
				TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

				while (oDR.Read())
				{
					int v3ID = GetValueI(oDR, "ID");

					int v3JSPOItemID = GetValueI(oDR, "JSItemID");
					int v3SOPOItemID = GetValueI(oDR, "SOItemID");
					int v3InvoicePOItemID = GetValueI(oDR, "InvItemID");

					// The v4 PO line ID is looked up at most once per row and shared by all three
					// link kinds; if a lookup throws, v4ID stays null and the next link kind tries
					// again.
					int? v4ID = null;

					if (v3JSPOItemID > 0)
					{
						// Each link kind has its own try, so a failure is logged and the remaining
						// links for the row are still attempted.
						try
						{
							if (v4ID == null)
							{
								v4ID = GetV4POItemIDFromV3POItemID(v3ID);
							}

							// The job item is linked to the PO line with the CreatePOFromJob
							// reason; the sales order and invoice blocks below follow the same
							// pattern with their own reasons.
							new TLinker(TJobItem.DatabaseTableName, GetV4JobItemIDFromV3JobItemID(v3JSPOItemID), TPurchaseOrderItem.DatabaseTableName, (int)v4ID, TLinker.eLinkReason.CreatePOFromJob);
						}
						catch
						{
							Debug.WriteLine("- FAILED TO CREATE JS PO => Job Link: " + v3JSPOItemID);
						}
					}

					if (v3SOPOItemID > 0)
					{
						try
						{
							if (v4ID == null)
							{
								v4ID = GetV4POItemIDFromV3POItemID(v3ID);
							}

							new TLinker(TSalesOrderItem.DatabaseTableName, GetV4SOItemIDFromV3SOItemID(v3SOPOItemID), TPurchaseOrderItem.DatabaseTableName, (int)v4ID, TLinker.eLinkReason.CreatePOFromSO);
						}
						catch
						{
							Debug.WriteLine("- FAILED TO CREATE SO PO => SO Link: " + v3SOPOItemID);
						}
					}

					if (v3InvoicePOItemID > 0)
					{
						try
						{
							if (v4ID == null)
							{
								v4ID = GetV4POItemIDFromV3POItemID(v3ID);
							}

							new TLinker(TInvoiceItem.DatabaseTableName, GetV4InvoiceItemIDFromV3InvoiceItemID(v3InvoicePOItemID), TPurchaseOrderItem.DatabaseTableName, (int)v4ID, TLinker.eLinkReason.CreatePOFromInvoice);
						}
						catch
						{
							Debug.WriteLine(" - FAILED TO CREATE Invoice PO => Invoice Link: " + v3InvoicePOItemID);
						}
					}
				}
			}
			finally
			{
				if (oConnection != null)
					oConnection.Close();
			}
		}
		#endregion
	}
}
