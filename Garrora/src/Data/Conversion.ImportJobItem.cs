/*
 * Imports v3 job items into v4 JobItem rows, optionally stopping after a given number of rows. Tax
 * codes and companies are cached from v4 first; the count and the joined reader then run on v3,
 * and the context is switched to v4 before the loop. For each row, the code resolves the v4 job
 * and contact, picks a tax code from the parent job's customer according to the item type, and can
 * create a product allocation. It then copies the common columns, adds the travel and mileage
 * fields for labour items only, looks up a status classification, and calls RunConversion.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Garrora.Utilities;

namespace Garrora.Data
{
    public partial class Conversion
    {
        /// <summary>
        /// Passing 0 selects the query with no TOP clause, so every joined row is imported.
        /// </summary>
        public void ImportJobItems()
        {
            ImportJobItems(0);
        }

        /// <param name="maxToImport"></param>
        public void ImportJobItems(int maxToImport)
        {

            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            List<TTaxCode> TaxCodeCache = TTaxCode.GetList();
            // Companies are cached so each row can find its customer's VAT codes without running a
            // query per row.
            List<TCompany> companyCache = TCompany.GetList();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int count = 0;
            // The total counts every jobitems row, ignoring maxToImport and the join, so with a
            // limit the progress total is larger than the number of rows read.
            int totalcount = Sql.ExecuteGetFirstValue("select count(*) from jobitems").Value;
            if (_callback != null)
                _callback(count, totalcount, "Job Items");
            string SQL;

            // Only a positive value adds TOP; zero or a negative value falls through to the query
            // with no limit.
            if (maxToImport > 0)
            {
                // The query has no ORDER BY, so which rows TOP picks is left to the database.
                SQL = string.Format("select top {0} jobitems.*, jobMain.CustID AS __JOB_CUSTID from jobitems INNER JOIN jobmain ON (jobItems.JobID=jobMain.ID)", maxToImport);
            }
            else
            {
                // The join brings in the parent job's customer, so the tax code can be chosen from
                // that customer's per-type VAT codes.
                SQL = "select jobitems.*, jobMain.CustID AS __JOB_CUSTID from jobitems INNER JOIN jobmain ON (jobItems.JobID=jobMain.ID)";
            }
            Conversion.Builder b;
            int Id, jobId, itemType;

            DbConnection conn = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref conn, SQL);
            try
            {
                // Switching after the reader is open keeps the reader on v3 while every write in
                // the loop goes to v4.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    if (++count % Conversion.ModCounter == 0 && _callback != null)
                        _callback(count, totalcount, "Jobitem: " + Conversion.GetValue(dr, "ID"));

                    Id = Conversion.GetValueI(dr, "ID");
                    jobId = Conversion.GetValueI(dr, "JobID");
                    // Jobs must already be imported so that each item can resolve its v4 job ID.
                    int v4JobId = GetV4JobIDFromV3JobID(jobId);
                    itemType = Conversion.GetValueI(dr, "itemtype");
                    int StaffId = Conversion.GetValueI(dr, "StaffID");
                    // The v3 staff member is resolved to a v4 contact and stored as ContactID.
                    int v4ContactId = GetV4ContactIDFromV3StaffID(StaffId);

                    // This one decimal quantity fills Quantity, QuantityDispatched and the
                    // allocation quantity.
                    decimal Quantity = GetValueDec(dr, "Qty");

                    b = new Conversion.Builder(dr, "JobItem");
                    int v4taxCodeId = 0;
                    // A missing customer leaves TaxCodeID at 0.
                    int? custId = GetValueINull(dr, "__JOB_CUSTID");
                    

                    if(custId.HasValue)
                    {
                        int v4CustID = Conversion.GetV4CompanyIDFromV3CustID(custId.Value);
                        // A customer that resolves to no cached v4 company also leaves TaxCodeID
                        // at 0.
                        TCompany thisCustomer = companyCache.Find(o => o.ID == v4CustID);

                        if(thisCustomer != null)
                        {
                            // Item types 0, 1 and 2 map to labour, materials and misc VAT codes.
                            // Any other type gets no tax code and no itemtype value.
                            if (itemType == 0)
                            {
                                // For example, a labour item whose customer has LabourVATCode 5
                                // gets the ID of the cached v4 tax code whose Code is 5; if none
                                // matches, it stays 0.
                                TTaxCode TaxCode = TaxCodeCache.Find(v4TaxCode => v4TaxCode.Code == thisCustomer.LabourVATCode);
                                if (TaxCode != null)
                                {
                                    v4taxCodeId = TaxCode.ID;
                                }
                            }
                            else if (itemType == 1)
                            {
                                TTaxCode TaxCode = TaxCodeCache.Find(v4TaxCode => v4TaxCode.Code == thisCustomer.MaterialsVATCode);
                                if (TaxCode != null)
                                {
                                    v4taxCodeId = TaxCode.ID;
                                }
                            }
                            else if (itemType == 2)
                            {
                                TTaxCode TaxCode = TaxCodeCache.Find(v4TaxCode => v4TaxCode.Code == thisCustomer.MiscVATCode);
                                if (TaxCode != null)
                                {
                                    v4taxCodeId = TaxCode.ID;
                                }
                            }
                        }
                    }

                  
                    b.AddValue("TaxCodeID", v4taxCodeId);

                    // The numeric v3 item type is written as text: 0 becomes TIME, 1 MATERIAL and
                    // 2 EXPENSES.
                    if (itemType == 0)
                    {
                        b.AddValue("itemtype", "TIME");
                    }
                    else if (itemType == 1)
                    {
                        b.AddValue("itemtype", "MATERIAL");
                    }
                    else if (itemType == 2)
                    {
                        b.AddValue("itemtype", "EXPENSES");
                    }

                    b.AddValue("JobID", v4JobId);
                    b.AddValue("ContactID", v4ContactId);
                    
                    b.AddValue("Quantity", Quantity);
                    b.AddValue("QuantityDispatched", Quantity);


                    //Sort Product Linking
                    TProductAllocation pa = null;
                    int productId = Conversion.GetValueI(dr, "ProductID");
                    if (productId > 0)
                    {
                        // An allocation is made only when the v3 product resolves to a positive v4
                        // ID; otherwise ProductAllocationID is not set.
                        int v4ProductId = Conversion.GetV4ProductDIDFromV3ProductID(productId);
                        if (v4ProductId > 0)
                        {
                            pa = new TProductAllocation();
                            // The allocation is saved by Update before its ID is added to the
                            // builder.
                            pa.Add(false);
                            pa.ProductID = v4ProductId;
                            pa.V3ID = Id;
                            pa.V3Table = "jobItems";
                            pa.ControlsStock = false;
                            // The allocation uses the item quantity and never controls stock.
                            pa.Quantity = Convert.ToDecimal(Quantity);
                            pa.Update();
                            b.AddValue("ProductAllocationID", pa.ID);
                        }
                    }
                              
                    // ItemDate comes from the item's own aDate column, not from the job.
                    b.AddColumn("ItemDate", "aDate");
                    b.AddColumn("ItemOrder", "ord");
                    b.AddColumn("PartRef", "partref");
                    b.AddColumn("Description_HTML", "description");
                    b.AddColumn("Description_PlainText", "description");
                    b.AddColumn("Markup", "Markup");
                    b.AddColumn("StartTime", "StartTime");                    
                    b.AddColumn("EndTime", "EndTime");
                    b.AddColumn("HoursDurationDecimal", "Hrs");
                    b.AddColumn("CostEach", "CostEach");
                    b.AddColumn("CostRate","CostRate");

                    // The travel and mileage columns are copied only for labour items.
                    if (itemType == 0)//labour
                    {
                        // For labour items, CostRate fills both CostRate and CostRate_Rate, and
                        // WorkRate becomes the charge-out rate.
                        b.AddColumn("CostRate_Rate", "CostRate");
                        b.AddColumn("ChargeOutRate_Rate", "WorkRate");
                        // For V3 Travel Time is actually Hours Travelled and we ''hide'' travel time and cost but we store it in the row.
                        b.AddColumn("TravelChargeOutRate_Rate", "TravelRate");
                        b.AddColumn("TravelCostRate_Rate", "TravelCostRate");

                        //For V3 Travel Time is the Hours Travelled..
                        DateTime TravelTime = GetValueDT(dr, "TravelTime");
                        // The time-of-day value is turned into decimal hours. For example, 01:30
                        // gives 1 + 30/60 = 1.5.
                        decimal HoursTravelled = Garrora.Utilities.Rounding.Round(( (decimal)TravelTime.Hour + Convert.ToDecimal(TravelTime.Minute) / 60) );
                        // TravelTime is written as the decimal hours worked out above, not as the
                        // raw v3 time value.
                        b.AddValue("TravelTime", HoursTravelled);

                        //Have to move Mileage to the JobItem..
                        b.AddColumn("MileageChargeOutRate_Rate", "MileageRate");
                        b.AddColumn("MileageCostRate_Rate", "MileageCostRate");
                        b.AddColumn("Mileage", "Mileage");
                    }

                    b.AddColumn("CostTotal", "CostTotal");

                    b.AddColumn("UnitOfSale", "UnitOfSale");
                   
                    b.AddColumn("Total", "Total");
                    b.AddColumn("Price", "PriceEa");
                    // The v3 total is also kept in its own column next to Total.
                    b.AddColumn("v3Total", "Total");

                    //Sort Status...
                    int root = GetV4ClassificationParentID("Job Item Status");
                    // The v3 status ID is matched under the root found for "Job Item Status"; when
                    // no match is found, StatusClassificationID is left unset.
                    int jobItemStatusId = GetValueI(dr, "JobItemStatusID");
                    TClassification v4ClassificationInfo = V4ClassificationObjectLookUp(jobItemStatusId, "JobSheetItemStatus", root);
                    if (v4ClassificationInfo != null)
                    {
                        b.AddValue("StatusClassificationID", v4ClassificationInfo.ID);
                    }

                    // Each row is recorded under the v3 table name jobitems and its v3 ID.
                    b.RunConversion("jobitems", Id);

                }
            }
            finally
            {
                // The connection returned through ref is closed here whether the loop finishes or
                // throws.
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
    }
}
