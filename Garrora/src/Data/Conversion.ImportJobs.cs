/*
 * Imports v3 jobmain rows as v4 Job records, then attaches related data to each new job. Before
 * the loop it caches rates, companies, tax codes and currencies. When any v3 job has an invoice
 * reference, it also creates an "Invoice Number" free-text classification, and it looks up the
 * rate label classification IDs kept in shared fields. Each row goes through a Builder whose
 * RunConversion returns the v4 job ID. That ID then drives the invoice classification link, the
 * project, contract visit and sales order links, the rate records, notes, user fields and
 * signature. Rates created along the way are added to the shared cache, so later jobs reuse them.
 */
using Garrora.Utilities;
using Core;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace Garrora.Data
{
    public partial class Conversion
    {
        /// <summary>
        /// Passing 0 imports every row, since only a positive limit adds a top clause.
        /// </summary>
        public void ImportJobs()
        {
            ImportJobs(0);
        }

        /// <param name="maxToImport"></param>
        public void ImportJobs(int maxToImport)
        {
            // First, cache all rates...
            List<TRate> Rates = TRate.GetList();

            // Companies, tax codes and currencies are loaded from v4 here so the loop can match
            // them in memory.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            List<TCompany> companyCache = TCompany.GetList();
            List<TTaxCode> TaxCodeCache = TTaxCode.GetList();
            List<TCurrency> CurrencyCache = TCurrency.GetList();

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int count = 0;
            int totalcount = Sql.ExecuteGetFirstValue("select count(*) from jobmain").Value;
            // Counts jobs with a non-empty invoice reference; when this is zero, no invoice-number
            // classification is created and InvRef is ignored for every row.
            int existingJobsCount = Sql.ExecuteGetFirstValue("select count(id) from jobmain where invref <> ''").Value;

            if (_callback != null)
                _callback(count, totalcount, "Jobs");
            
            // Read while the v3 connection is current, so it describes the source database and
            // later decides whether signatures are imported.
            bool v3IsSQl = TContext.Current.DbConfig.DatabaseType == Core.eDatabaseType.SQLServer;
            string SQL;

            // A positive limit adds a top clause: 50 gives "select top 50 * from jobmain"; zero or
            // a negative value selects all rows.
            if (maxToImport > 0)
            {
                SQL = string.Format("select top {0} * from jobmain ", maxToImport);             
            }
            else
            {
                SQL = "select * from jobmain ";
               
            }

            Conversion.Builder b;
            int Id;
            string jobno;

            DbConnection conn = null;
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref conn, SQL);
            int invRefClassificationId = -1;

            try
            {
                // From here on, lookups and writes go to v4 while the reader keeps returning v3
                // rows.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                try
                {
                    if (existingJobsCount > 0)
                    {
                        // Any exception while creating the classification or its table entry is
                        // caught and ignored; if the classification is not saved,
                        // invRefClassificationId stays -1.
                        TClassification invRefClassification = new TClassification(0, "Invoice Number", true);
                        invRefClassification.FreeType = eClassificationFreeType.Text;
                        invRefClassification.ClassificationType = eClassificationType.Free;
                        invRefClassification.Update();
                        invRefClassificationId = invRefClassification.ID;

                        // Add Classification to Classificationn Table...
                        TClassificationTable tbl = new TClassificationTable(invRefClassificationId, eClassificationTableName.JobSheet, true);
                        tbl.ShowByDefault = true;
                        // The table entry is updated only when its constructor produced a positive
                        // ID.
                        if (tbl.ID > 0) tbl.Update();

                    }

                }
                catch
                {

                }

                // The three root IDs are found by their full description strings and serve as
                // parents for the rate label lookups that follow; those label IDs are kept in
                // fields and passed to AddJobRateLink as each link's classification.
                int rootParent = TClassification.GetRootLevelDescriptionID("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                int rootTravelRateId = TClassification.GetRootLevelDescriptionID("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57");
                int rootMileageRateID = TClassification.GetRootLevelDescriptionID("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410");
                // Classification cache values.
              
                NormalChargeRateID = GetV4RateLabelID("Normal Rate", rootParent);
                OvertimeRate1ID = GetV4RateLabelID("Overtime Rate 1", rootParent);
                OvertimeRate2ID = GetV4RateLabelID("Overtime Rate 2", rootParent);
                MileageRateID = GetV4RateLabelID("Mileage Rate", rootMileageRateID);
                TravelRateID = GetV4RateLabelID("Travel Rate", rootTravelRateId);

                while (dr.Read())
                {
                    // Progress is reported only on every ModCounter-th row.
                    if (++count % Conversion.ModCounter == 0 && _callback != null)
                        _callback(count, totalcount, "Job: " + Conversion.GetValue(dr, "jobno"));

                    Id = Conversion.GetValueI(dr, "ID");
                    int custId = Conversion.GetValueI(dr, "custid");
                    int addressId = Conversion.GetValueI(dr, "branchid");
                    string Notes = GetValue(dr, "Notes");

                    int JCID = Conversion.GetValueI(dr, "JCID");
                    int ProjectId = 0;
                    if (JCID > 0)
                    {
                        ProjectId = GetV4ProjectIDFromV3JobCostID(JCID);
                    }

                    // If the company maps to 0 or is not in the cache, thisCustomer stays null, so
                    // both tax code IDs remain 0 and no company fields are written.
                    int v4CompanyID = Conversion.GetV4CompanyIDFromV3CustID(custId);
                    TCompany thisCustomer = companyCache.Find(o => o.ID == v4CompanyID);
                    int v4Address = 0;

                    jobno = Conversion.GetValue(dr, "jobaddress");
                    // A branch ID of 0 or less leaves v4Address at 0, so LocationAddressID is not
                    // set.
                    if (addressId > 0)
                    {
                        v4Address = GetV4AddressIDFromV3BranchID(addressId);
                    }

                    b = new Conversion.Builder(dr, "Job");
                    int v4CTaxCode = 0;

                    int v4CoTaxCode = 0;
                    if(thisCustomer != null)
                    {
                        // The customer's carriage and callout VAT codes are matched against the
                        // cached v4 tax codes, and a missing match keeps 0.
                        TTaxCode TaxCode = TaxCodeCache.Find(v4TaxCode => v4TaxCode.Code == thisCustomer.CarriageVATCode);
                        if(TaxCode != null)
                        {
                            v4CTaxCode = TaxCode.ID; 
                        }
                        
                        TaxCode = TaxCodeCache.Find(v4TaxCode => v4TaxCode.Code == thisCustomer.CalloutVATCode);
                        if(TaxCode != null)
                        {
                            v4CoTaxCode = TaxCode.ID;
                        }
                        
                    }

                    b.AddValue("CarriageTaxCodeID", v4CTaxCode);
                    b.AddValue("CalloutTaxCodeID", v4CoTaxCode);

                    b.AddColumn("v3Address", "JobAddress");

                    if (v4Address > 0)
                    {
                        b.AddValue("LocationAddressID", v4Address);
                    }

                    // The one v4 company fills the customer, invoice and location company fields.
                    if (v4CompanyID > 0)
                    {
                        b.AddValue("CompanyID", v4CompanyID);
                        b.AddValue("InvoiceCompanyID", v4CompanyID);
                        b.AddValue("LocationCompanyID", v4CompanyID);
                    }

                    // Job Status
                    int Root = GetV4ClassificationParentID("Job Status");
                    // Status, fault code and category each resolve a v3 ID through a named v3
                    // lookup table under its v4 classification root; when no classification is
                    // found, the field is left out.
                    int SheetStatus = GetValueI(dr, "Status");
                    TClassification v4ClassificationInfo = V4ClassificationObjectLookUp(SheetStatus, "JobSheetStatus", Root);
                    if (v4ClassificationInfo != null)
                    {
                        b.AddValue("StatusClassificationID", v4ClassificationInfo.ID);
                    }

                   
                    // Job Fault Code
                    Root = GetV4ClassificationParentID("Job Fault Code");
                    int FaultcodeId = GetValueI(dr, "FaultCodeID");
                    v4ClassificationInfo = V4ClassificationObjectLookUp(FaultcodeId, "JobSheetFaultCodes", Root);
                    if (v4ClassificationInfo != null)
                    {
                        b.AddValue("FaultCodeClassificationID", v4ClassificationInfo.ID);
                    }

                    // Job Category
                    Root = GetV4ClassificationParentID("Job Category");
                    int category = GetValueI(dr, "Category");
                    v4ClassificationInfo = V4ClassificationObjectLookUp(category, "JobSheetTypes", Root);
                    if (v4ClassificationInfo != null)
                    {
                        b.AddValue("CategoryClassificationID", v4ClassificationInfo.ID);
                    }

                    b.AddValue("IsTemplate", false);
                    b.AddColumn("jobnumber", "jobno");
                    b.AddColumn("startdate", "startdate");
                    b.AddColumn("title", "title");
                    b.AddColumn("enddate", "enddate");
                    b.AddColumn("ISChargeable", "Chargeable");
                    
                    DateTime callDate = GetValueDT(dr, "CallDate");
                    DateTime callTime = GetValueDT(dr, "CallTime");
                    // Date and time come from separate v3 columns and are merged into one
                    // CallDate.
                    DateTime finalCallDate = Conversion.CombineV3DateTime(callDate, callTime);
                    b.AddValue("CallDate", finalCallDate);

                    float? callOutCharge = GetValueF(dr, "CalloutCharge");
                    float? carriage = GetValueF(dr, "Carriage");
                    // Null charges are written as 0 rather than left out.
                    if (callOutCharge.HasValue)
                    {
                        b.AddValue("Callout", callOutCharge);
                    }
                    else
                    {
                        b.AddValue("Callout", 0);
                    }

                    if (carriage.HasValue)
                    {
                        b.AddValue("Carriage", carriage);
                    }
                    else
                    {
                        b.AddValue("Carriage", 0);
                    }

                    b.AddColumn("prefix", "prefix");
                    b.AddColumn("allday", "allday");
                    b.AddColumn("orderref", "orderref");
                    b.AddColumn("jobref", "jobref");
                    b.AddColumn("complete", "complete");
                    b.AddColumn("completedate", "completedate");

                    //Contact Name
                    string jobtakenBy = GetValue(dr, "TakenBy");
                    string ForeName = "";
                    string Surname = "";

                    // TakenBy is split on spaces: "Jane Smith" gives forename Jane and surname
                    // Smith. A single word, an empty string or null becomes the forename alone.
                    // Three or more words keep only the first as forename and leave the surname
                    // empty.
                    if (!string.IsNullOrEmpty(jobtakenBy) && jobtakenBy.Contains(" "))
                    {
                        string[] SplitStr = jobtakenBy.Split(new char[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);

                        if (SplitStr.Length >= 1)
                        {
                            ForeName = SplitStr[0].Trim();
                        }

                        if (SplitStr.Length == 2)
                        {
                            Surname = SplitStr[1].Trim();
                        }
                    }
                    else //if empty string it may have a space? so dont check if its empty
                    {
                        ForeName = jobtakenBy;
                    }

                    // The resolved contact ID is written as CreatedByContactID without any check.
                    int PersonName = GetV4ContactIDFromContactName(ForeName, Surname);
                    b.AddValue("CreatedByContactID", PersonName);
                    
                    // RunConversion returns the new v4 job ID, and every later step uses it, so
                    // the links, rates, notes and signature must come after this call.
                    int v4JobId = b.RunConversion("jobmain", Id);

                    if (existingJobsCount > 0)
                    {
                        string v3InvRef = GetValue(dr, "InvRef");
                        // An empty InvRef creates no link; a value is stored both as UserValueText
                        // and as UserValue under the invoice-number classification.
                        if (!string.IsNullOrEmpty(v3InvRef))
                        {
                            // ADD Classification link and values...
                            TClassificationLink cl = new TClassificationLink(v4JobId, eClassificationTableName.JobSheet, invRefClassificationId, true);
                            cl.UserValueText = v3InvRef;
                            cl.UserValue = v3InvRef;
                            cl.Update();
                        }

                    }

                    //Handle Project Link
                    if (ProjectId > 0)
                    {
                        // The link is made just by constructing a TLinker, with the project at one
                        // end and the job at the other.
                        TLinker l = new TLinker(TProject.DatabaseTableName, ProjectId, TJob.DatabaseTableName, v4JobId,
                            TLinker.eLinkReason.ProjectJS);
                    }

                    // Add Rates
                    decimal NormalRate = GetValueDec(dr, "NormalRate");
                    decimal OverTimeRate = GetValueDec(dr, "OverTimeRate");
                    decimal Overtimerate2 = GetValueDec(dr, "OverTimeRate2");
                    decimal mileageRate = GetValueDec(dr, "MileageRate");
                    decimal TravelRate = GetValueDec(dr, "TravelRate");

                    // Each positive v3 rate becomes a charge-out rate record plus a link tagged
                    // with the matching label classification; zero or negative rates are skipped.
                    // The label carries the v3 value, so 45.5 gives "Work Rate 1 (v3 45.50)", and
                    // that label is part of the reuse key in AddJobRate.
                    if (NormalRate > 0)
                    {
                        int id = AddJobRate(dr, NormalRate, TRate.eRateType.WorkRate, Id, v4JobId, "Work Rate 1 (v3 " + NormalRate.ToString("N2") + ")", Rates, false);
                        AddJobRateLink(dr, id, 0, Id, v4JobId, NormalChargeRateID);
                    }

                    if (OverTimeRate > 0)
                    {
                        int id = AddJobRate(dr, OverTimeRate, TRate.eRateType.WorkRate, Id, v4JobId, "Work Rate 2 (v3 " + OverTimeRate.ToString("N2") + ")", Rates, false);
                        AddJobRateLink(dr, id, 0, Id, v4JobId, OvertimeRate1ID);
                    }

                    if (Overtimerate2 > 0)
                    {
                        int id = AddJobRate(dr, Overtimerate2, TRate.eRateType.WorkRate, Id, v4JobId, "Work Rate 3 (v3 " + Overtimerate2.ToString("N2") + ")", Rates, false);
                        AddJobRateLink(dr, id, 0, Id, v4JobId, OvertimeRate2ID);
                    }

                    if (mileageRate > 0)
                    {
                        int id = AddJobRate(dr, mileageRate, TRate.eRateType.MileageRate, Id, v4JobId, "Mileage Rate 1 (v3 " + mileageRate.ToString("N2") + ")", Rates, false);
                        AddJobRateLink(dr, id, 0, Id, v4JobId, MileageRateID);
                    }

                    if (TravelRate > 0)
                    {
                        int id = AddJobRate(dr, TravelRate, TRate.eRateType.TravelRate, Id, v4JobId, "Travel Rate 1 (v3 " + TravelRate.ToString("N2") + ")", Rates, false);
                        AddJobRateLink(dr, id, 0, Id, v4JobId, TravelRateID);
                    }

                    //Associate PWitemId
                    int v3PwItemId = GetValueI(dr, "PWItemID");
                    // Contract visit and sales order IDs are mapped to v4 and linked to the job
                    // only when the v3 value is positive.
                    if (v3PwItemId > 0)
                    {
                        int v4PwItemId = GetV4ContractVisitIDFromv3ContractVisitID(v3PwItemId);
                        TLinker l = new TLinker(TContractVisit.DatabaseTableName, v4PwItemId, TJob.DatabaseTableName, v4JobId, TLinker.eLinkReason.CreateJobFromContractVisit);
                    }

                    //Associate SalesOrder
                    int v3SalesOrderId = GetValueI(dr, "SalesOrder");
                    if (v3SalesOrderId > 0)
                    {
                        int v4SalesOrderId = GetV4SOIDFromV3SOID(v3SalesOrderId);
                        TLinker l = new TLinker(TSalesOrder.DatabaseTableName, v4SalesOrderId, TJob.DatabaseTableName, v4JobId, TLinker.eLinkReason.CreateJobFromSO);
                    }

                    string ActualWorkDone = GetValue(dr, "descriptionWorkDone");
                    string WorkToBeCompleted = GetValue(dr, "description");

                    // Each non-empty text column becomes its own note, tagged ActualWorkDone,
                    // WorkToBeDone or Notes.
                    if (!string.IsNullOrEmpty(ActualWorkDone))
                    {
                        AddNotes(v4JobId, TJob.DatabaseTableName, ActualWorkDone, "jobmain", Id, "ActualWorkDone");
                    }

                    if (!string.IsNullOrEmpty(WorkToBeCompleted))
                    {
                        AddNotes(v4JobId, TJob.DatabaseTableName, WorkToBeCompleted, "jobmain", Id, "WorkToBeDone");
                    }

                    if (!string.IsNullOrEmpty(Notes))
                    {
                        AddNotes(v4JobId, TJob.DatabaseTableName, Notes, "jobmain", Id, "Notes");
                    }

                    //Add user field info if required...
                    ProcessUserFields(dr, Conversion.TUserFieldV3.eModeleType.Job, v4JobId, "JobSheet");

                    if (!v3IsSQl)
                    {
                        // Not available on V3 SQLDB, dont add signature
                        ProcessSignature(dr, v4JobId);
                    }
                }

                // Runs once after all rows and inside the try, so an exception in the loop skips
                // it.
                UpdateAddressGrouping(); // Update Address Groupings only required when there's jobs...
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
        /// Creates a signature only when the Signature column holds something other than null or
        /// DBNull. The value is cast to byte[], and any failure, including that cast, is recorded
        /// in errorMessages instead of stopping the import.
        /// </summary>
        private void ProcessSignature(DbDataReader dr, int jobId)
        {
            object signatureBytes = GetValueO(dr, "Signature");
            DateTime signatureDate = GetValueDT(dr, "SignatureDate");
            string signatureName = GetValue(dr, "SignatureName");

            if (signatureBytes != null && signatureBytes != System.DBNull.Value)
            {
                try
                {
                    TSignature sig = new TSignature();
                    sig.UseLockingForThisObject = false;
                    // Add is called before the fields are set and Update saves them; locking is
                    // turned off for this object.
                    sig.Add();
                    sig.SignatureData = (byte[])signatureBytes;
                    sig.ForeignID = jobId;
                    sig.ForeignTable = TJob.DatabaseTableName;
                    sig.SignatureDate = signatureDate;
                    sig.SignatureName = signatureName;
                    sig.Update();
                }
                catch (Exception ex)
                {
                    errorMessages.Add("Error Adding Signature: " + ex.Message);
                }
            }
        }
              

        /// <summary>
        /// Writes a RateLink that ties a charge-out rate and a cost rate to the job under a
        /// classification; a RateID of 0 or less writes nothing. The builder runs with the table
        /// name "cust" and the v3 job ID.
        /// </summary>
        private void AddJobRateLink(DbDataReader dr, int RateID, int CostRateID, int v3id, int v4JobID, int classificationID)
        {
            if (RateID > 0)
            {
                Conversion.Builder lb = new Conversion.Builder(dr, "RateLink");
                lb.AddValue("ChargeOutRateID", RateID);
                lb.AddValue("CostRateID", CostRateID);
                lb.AddValue("ForeignID", v4JobID);
                lb.AddValue("ForeignTable", TJob.DatabaseTableName);
                lb.AddValue("ClassificationID", classificationID);
                lb.RunConversion("cust", v3id);
            }
        }

        /// <summary>
        /// Returns the ID of a rate matching value, description and cost flag, creating one when
        /// the cache has none. New rates are added to rateCache, so a second job with the same v3
        /// rate and label reuses the first one's ID instead of creating another.
        /// </summary>
        private int AddJobRate(DbDataReader dr, decimal Rate, TRate.eRateType RateType, int v3id, int v4Jobid, string Description, List<TRate> rateCache, bool RateIsCost)
        {
         
            int rateID = 0;
            TRate thisRat = rateCache.Find(values => values.Rate == Rate && values.Description == Description && values.IsCostRate == RateIsCost);

            if (thisRat != null)
            {
                rateID = thisRat.ID;
            }

            if (rateID == 0)
            {
                TRate r = new TRate();
                // New rates have no first-X tier and currency 0, and are flagged predefined; the
                // ID is read only after Update saves the record.
                r.Add(false);
                r.RateType = RateType;
                r.Description = Description;
                r.FirstX = 0;
                r.FirstXRate = 0;
                r.Rate = Rate;
                r.CurrencyID = 0;
                r.IsCostRate = RateIsCost;
                r.IsPredefined = true;                
                
                r.Update();
                rateCache.Add(r);
                rateID = r.ID;
            }
            return rateID;
        }
    }
}
