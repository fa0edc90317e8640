/*
 * Copies records from a v3 database into the v4 schema, with one import method for each source
 * table: goods inward, documents, contracts with their rates, contract sites, visits, engineers
 * and equipment, and credit notes. Each method counts the rows and opens a reader on the v3 table
 * while the shared TContext connection spec points at _v3Connection. It then switches the spec to
 * _v4Connection, so every lookup and Builder write inside the read loop goes to v4 while the
 * already-open reader keeps streaming v3 rows. v3 keys become v4 IDs through GetV4...From...
 * lookups, so an import that depends on another, such as visits on contracts or engineers on
 * visits, must run after it. Progress goes to the optional _callback, and the reader's connection
 * is closed in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlClient;

namespace Garrora.Data
{
    public partial class Conversion
    {
        #region Variables

        /// <summary>
        /// Classification IDs for the six v4 rate labels. ImportPW resolves them before its read
        /// loop and passes them to the rate-link helpers as the ClassificationID of each RateLink
        /// row, so they hold the values from the latest ImportPW run.
        /// </summary>
        private int FactorRefParentID;
        private int DNumberParentID;
        private int NormalChargeRateID;
        private int OvertimeRate1ID;
        private int OvertimeRate2ID;
        private int MileageRateID;
        private int TravelRateID;
        private int CalloutChargeID;
        public List<v3CallHistory> v3CallHistoryList;

        private List<StaffContainer> CompanyStaff;

        #region Delegates
        /// <summary>
        /// Progress sink called as (rows done, total rows, label). Every call site in these imports
        /// checks it for null, so conversions run silently when it is unset.
        /// </summary>
        private FeedbackDelegate _callback;

        private SectionDelegate _sectionCallback;
        private NotesDelegate _notesCallback;
        private AddressDelegate _addressCallback;
        #endregion

        public bool ConvertNotes = true;

        const int TOTAL_SECTIONS = 73;

        #endregion

        #region Delegates

        public OnRequestCustomerDelegate OnRequestCustomer;
        #endregion



        #region Converted

        #region v3 connection settings
        /// <summary>
        /// Connection spec for the source v3 database. Each import assigns it to
        /// TContext.Current.DbConfig.CurrentConnectionSpec before counting rows and opening its
        /// reader.
        /// </summary>
        private string _v3Connection;
        #endregion

        #region v4 connection

        /// <summary>
        /// Connection spec for the target v4 database. It is assigned after the v3 reader is open,
        /// so lookups, Builder writes and TLinker creation inside the loop go to v4.
        /// </summary>
        private string _v4Connection;
        #endregion

        #region GoodsInward

        

        /// <summary>
        /// Converts each v3 GoodsInward row into a v4 GoodsInward row. The purchase order, PO item
        /// and product IDs are replaced with their v4 equivalents, and a PORef is built from the v4
        /// PO prefix and number. The PO, PO item and product imports need to have run first for
        /// these lookups to resolve.
        /// </summary>
        public void ImportGoodsInward()
        {
            string vTable = "GoodsInward";
            string v4Table = "GoodsInward";
            string legend = "Goods Inward";

            string fromClause = "from " + vTable;
            string selectClause = "select * " + fromClause;

            // The count and the reader must both be taken while the spec points at v3; switching
            // earlier would count and read the v4 table instead.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;

            int counter = 0;
            // The cast assumes count(*) yields a value. This total is the denominator for every
            // progress report of this import.
            int outOfCounter = (int)Sql.ExecuteGetFirstValue("select count(*) " + fromClause);

            if (_callback != null)
            {
                _callback(counter, outOfCounter, vTable);
            }

            DbConnection dbConn = null;
            // dbConn comes back by ref so the finally block can close the connection behind this
            // reader.
            DbDataReader dr = Sql.ExecuteSQLGetDR(ref dbConn, selectClause);

            try
            {
                // From here on, every Sql, lookup and Builder call targets v4, while dr keeps
                // reading v3 rows on its own connection.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");

                    int v3POID = GetValueI(dr, "POID");
                    int v3POItemID = GetValueI(dr, "POItemID");
                    int v3ProductID = GetValueI(dr, "ProductID");

                    // Each helper translates a v3 key into the v4 ID of the row converted from it
                    // earlier.
                    int v4POID = GetV4POIDFromV3POID(v3POID);
                    int v4POItemID = GetV4POItemIDFromV3POItemID(v3POItemID);
                    int v4ProductID = GetV4ProductDIDFromV3ProductID(v3ProductID);



                    // Both helpers are handed the v4 PO ID. The reference is the prefix followed
                    // by the number, so prefix PO and number 1042 give PO1042.
                    string v4Prefix = GetV4POPrefixFromV4POItemID(v4POID);
                    int v4Number = GetV4PONumberFromV4POItemID(v4POID);
                    string v4Ref = v4Prefix + v4Number.ToString();

                    // Progress is reported only on every ModCounter-th row. With a ModCounter of
                    // 50, rows 50, 100 and 150 report, and the rows in between do not.
                    if ((++counter) % ModCounter == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(counter, outOfCounter, legend + ": " + v3ID);
                        }
                    }

                    // Builder is fed the current reader row. AddValue sets a v4 column to a
                    // computed value, and AddColumn pairs a v4 column with a column of the v3 row.
                    // RunConversion is given the v3 table and ID and returns the new v4 ID, which
                    // ImportPW uses.
                    Builder b = new Builder(dr, v4Table);
                    b.AddValue("POID", v4POID);

                    b.AddValue("POItemID",   v4POItemID);
                    b.AddValue("PORef", v4Ref);
                    b.AddValue("ProductID", v4ProductID);
                    b.AddColumn("DateReceived", "DateReceived");
                    b.AddColumn("QtyReceived", "QtyReceived");
                    b.AddColumn("ReceivedBy", "ReceivedBy");
                    b.AddColumn("Carrier", "Carrier");

                    // Every GoodsInward row is written whatever the lookups returned; unlike the
                    // document import, there is no check for a positive ID.
                    b.RunConversion(vTable, v3ID);
                }
            }
            finally
            {
                // Runs even when a row throws, so a failed import does not leave the v3 connection
                // open.
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion

        #region Documents

        /// <summary>
        /// Converts v3 Documents rows into v4 Document rows that point at their owner through
        /// ForeignTable and ForeignID. BMDocType chooses the kind of owner. Customer documents
        /// resolve CustID to a company; every other kind resolves OwnerID against the matching
        /// converted table.
        /// </summary>
        public void ImportDocuments()
        {
            string vTable = "Documents";
            string v4Table = "Document";
            string legend = "Documents";

            string fromClause = "from " + vTable;
            string selectClause = "select * " + fromClause;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;

            int counter = 0;
            int outOfCounter = (int)Sql.ExecuteGetFirstValue("select count(*) " + fromClause);

            if (_callback != null)
            {
                _callback(counter, outOfCounter, vTable);
            }

            DbConnection dbConn = null;
            dr = Sql.ExecuteSQLGetDR(ref dbConn, selectClause);
            
            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");

                    int CustID = GetValueI(dr, "CustID");
                    int OwnerID = GetValueI(dr, "OwnerID");
                    string PathLocal = GetValue(dr, "PathLocal");

                    int BMDocType = GetValueI(dr, "BMDocType");

                    

                    // An empty table name and a zero ID mean no owner was found. They stay that
                    // way for a BMDocType outside 1 to 8, and the row is then skipped below.
                    string foreignTable = "";
                    int foreignID = 0;
                    string file = string.Empty;
                    string path = string.Empty;

                    // File.Exists returns false for a null, empty or malformed path instead of
                    // throwing.
                    if (System.IO.File.Exists(PathLocal))
                    {
                        file = System.IO.Path.GetFileName(PathLocal);
                        path = System.IO.Path.GetDirectoryName(PathLocal);
                    }
                    /*
                     * 1	Customer
                     * 2	JobCost
                     * 3	PW
                     * 4	Job
                     * 5	Product
                     * 6	PO
                     * 7	SO
                     * 8	Addr
                    */
                    if (BMDocType == 1)
                    {
                        foreignTable = TCompany.DatabaseTableName;
                        foreignID = GetV4CompanyIDFromV3CustID(CustID);
                    }
                    else if (BMDocType == 2)
                    {
                        foreignTable = TProject.DatabaseTableName;
                        foreignID = GetV4ProjectIDFromV3JobCostID(OwnerID);
                    }
                    else if (BMDocType == 3)
                    {
                        foreignTable = TContract.DatabaseTableName;
                        foreignID = GetV4ContractIDFromV3PWID(OwnerID);
                    }
                    else if (BMDocType == 4)
                    {
                        foreignTable = TJob.DatabaseTableName;
                        foreignID = GetV4JobIDFromV3JobID(OwnerID);
                    }
                    else if (BMDocType == 5)
                    {
                        foreignTable = TProduct.DatabaseTableName;
                        foreignID = GetV4ProductDIDFromV3ProductID(OwnerID);
                    }
                    else if (BMDocType == 6)
                    {
                        foreignTable = TPurchaseOrder.DatabaseTableName;
                        foreignID = GetV4POIDFromV3POID(OwnerID);
                    }
                    else if (BMDocType == 7)
                    {
                        foreignTable = TSalesOrder.DatabaseTableName;
                        foreignID = GetV4SOIDFromV3SOID(OwnerID);
                    }
                    else if (BMDocType == 8)
                    {
                        foreignTable = TAddress.DatabaseTableName;
                        foreignID = GetV4AddressIDFromV3BranchID(OwnerID);
                    }

                    // The counter advances before the owner check, so skipped documents still move
                    // progress forward in step with the count(*) total.
                    if ((++counter) % ModCounter == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(counter, outOfCounter, legend + ": " + v3ID);
                        }
                    }
                    // A document is written only when its owner kind is known and the lookup
                    // returned a positive v4 ID. For example, a row of type 4 whose job lookup
                    // gives 0 is read and counted, then dropped.
                    if (foreignTable != "" && foreignID > 0)
                    {
                        // This fallback text is kept if GetFileName throws, which Path methods can
                        // do on paths with invalid characters, so one bad path does not end the
                        // whole import.
                        string filenameOnly = "<illegal file name>";
                        try
                        {
                            filenameOnly = System.IO.Path.GetFileName(PathLocal);
                        }
                        catch
                        { }

                        string pathOnly = "<illegal folder name>";
                        try
                        {
                            pathOnly = System.IO.Path.GetDirectoryName(PathLocal);
                        }
                        catch
                        { }

                        // Filename and FileLocation come from splitting PathLocal; for example,
                        // C:\Docs\quote.pdf gives quote.pdf and C:\Docs.
                        Builder b = new Builder(dr, v4Table);
                        b.AddValue("ForeignID", foreignID);
                        b.AddValue("ForeignTable", foreignTable);
                        b.AddValue("Filename", filenameOnly);
                        b.AddValue("FileLocation", pathOnly);
                        b.AddColumn("Description", "Title");
                        
                        b.RunConversion(vTable, v3ID);
                    }
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        #endregion
        #region Contracts

        /// <summary>
        /// Converts v3 PWMain rows into v4 contracts, then gives each contract up to six rates
        /// taken from the row, then adds its notes. A preloaded TRate list is passed to every rate
        /// helper as a cache, so an equal rate with the same label is shared between contracts
        /// rather than created again.
        /// </summary>
        public void ImportPW()
        {
            // Loaded once, before any contract is read. The list grows as AddContractRate creates
            // rates, so later contracts see rates made for earlier ones.
            List<TRate> rateCache = TRate.GetList();

            string vTable = "PWMain";
            string v4Table = "Contract";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;

            int counter = 0;
            int outOfCounter = (int)Sql.ExecuteGetFirstValue("select count(*) from " + vTable);

            if (_callback != null)
            {
                _callback(counter, outOfCounter, "Contracts");
            }

            DbConnection dbConn = null;
            dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * from " + vTable);

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                // Each root classification is looked up by its full description string. The rate
                // label IDs below are then found under those roots and stored in the shared
                // fields.
                int workRateClassificationID = TClassification.GetRootLevelDescriptionID("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                int travelRateClassificationID = TClassification.GetRootLevelDescriptionID("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57");
                int mileageRateClassificationID = TClassification.GetRootLevelDescriptionID("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410");
                int calloutRateClassificationID = TClassification.GetRootLevelDescriptionID("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690");

                // These stored IDs become the ClassificationID of every RateLink this run writes.
                NormalChargeRateID = GetV4RateLabelID("Normal Rate", workRateClassificationID);
                OvertimeRate1ID = GetV4RateLabelID("Overtime Rate 1", workRateClassificationID);
                OvertimeRate2ID = GetV4RateLabelID("Overtime Rate 2", workRateClassificationID);
                MileageRateID = GetV4RateLabelID("Mileage Rate", mileageRateClassificationID);
                TravelRateID = GetV4RateLabelID("Travel Rate", travelRateClassificationID);
                CalloutChargeID = GetV4RateLabelID("Callout Rate", calloutRateClassificationID);

                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");

                    int v3CustID = GetValueI(dr, "CustID");
                    int v3UserID = GetValueI(dr, "UserID");

                    int pwType = GetValueI(dr, "PWType");

                    bool twentyFourHour = GetValueB(dr, "24hour");

                    bool weekends = GetValueB(dr, "Weekends");
                    bool chargeExtraWork = GetValueB(dr, "ChargeExtraWork");
                    bool travelAtworkRate = GetValueB(dr, "TravelAtWorkRates");
                    bool setReminder = GetValueB(dr, "Reminder");

                    string notes = GetValue(dr, "Notes");
                    string descriptionOld = GetValue(dr, "Description");
                    string titleOld = GetValue(dr, "Title");

                    string v3Ref = GetValue(dr, "OrderRef");
                    string signedBy = GetValue(dr, "SignedBy");

                    decimal v3MaterialMarkup = this.GetValueDec(dr, "MaterialMarkup");
                    decimal v3NormalRate = this.GetValueDec(dr, "NormalRate");
                    decimal v3OverTimeRate = this.GetValueDec(dr, "OverTimeRate");
                    decimal v3OverTimeRate2 = this.GetValueDec(dr, "OverTimeRate2");
                    decimal v3TravelRate = this.GetValueDec(dr, "TravelRate");
                    decimal v3MileageRate = this.GetValueDec(dr, "MileageRate");
                    decimal v3CalloutCharge = this.GetValueDec(dr, "CalloutCharge");
                    DateTime v3Signedon = this.GetValueDT(dr, "SignedDate");
                    DateTime v3ResponseTime = this.GetValueDT(dr, "ResponseTime");
                    int currencyID = GetValueI(dr, "Currency");
                    int ReminderDays = GetValueI(dr, "ReminderDays");


                    int v4CompanyID = GetV4CompanyIDFromV3CustID(v3CustID);
                    int v4ContactID = this.GetV4UserIDFromV3UserID(v3UserID);


                    string componentDef = "";

                    // pwType picks the component list. A value of 1 or 3 gives all six components,
                    // 0 gives rate, site, sla and visit, 2 gives everything except visit, and any
                    // other value leaves the list empty.
                    if (pwType == 1 || pwType == 3)
                    {
                        componentDef = "engineer|equipment|rate|site|sla|visit|";
                    }
                    else
                    {
                        if (pwType == 0)   // Base
                        {
                            componentDef = "rate|site|sla|visit|";
                        }
                        else
                        {
                            if (pwType == 2)   // Full
                            {
                                componentDef = "engineer|equipment|rate|site|sla|";
                            }
                        }
                    }

                    // A non-empty title is put in front of the description on its own line. Title
                    // Boiler and description Annual service become Boiler, a newline, then Annual
                    // service, and that text goes to both the HTML and plain-text columns.
                    if (titleOld != "")
                    {
                        descriptionOld = titleOld + Environment.NewLine + descriptionOld;
                    }


                    // Unlike the table imports above, contracts report progress on every row
                    // rather than every ModCounter-th row.
                    if (_callback != null)
                    {
                        _callback(++counter, outOfCounter, "Staff ID: " + v3ID);
                    }

                    // Create a contract

                    Builder bv4 = new Builder(dr, v4Table);

                    bv4.AddValue("TemplateGUID", "");
                    bv4.AddValue("CompanyID", v4CompanyID);
                    bv4.AddValue("Description_HTML", descriptionOld);
                    bv4.AddValue("Description_PlainText", descriptionOld);
                    bv4.AddValue("ContactID", v4ContactID);
                    bv4.AddValue("SuspendContract", false);
                    bv4.AddValue("Components", componentDef);
                    bv4.AddColumn("Prefix", "Prefix");
                    bv4.AddColumn("StartDate", "StartDate");
                    bv4.AddColumn("EndDate", "EndDate");
                    bv4.AddColumn("ContractNumber", "PWNo");
                    bv4.AddColumn("CustomerReference", "CustRef");
                    bv4.AddColumn("ContractValue", "ContractValue");
                    bv4.AddColumn("Title", "Title");

                    // The returned v4 contract ID keys the rate links and notes written below, so
                    // nothing else for this row can be written before this call.
                    int ctV4ContractId = bv4.RunConversion(vTable, v3ID);

                    #region Setup rates for contract


                    // A rate becomes a TRate and a link only when it is above zero; a zero or
                    // negative value adds nothing. The reader is still on the same row, so these
                    // reads see the row the contract came from.
                    decimal normalRate = GetValueDec(dr, "NormalRate");
                    decimal ot1Rate = GetValueDec(dr, "OverTimeRate");
                    decimal ot2Rate = GetValueDec(dr, "OverTimeRate2");
                    decimal mileageRate = GetValueDec(dr, "MileageRate");
                    decimal travelRate = GetValueDec(dr, "TravelRate");
                    decimal callout = GetValueDec(dr, "CallOutCharge");

                    if (normalRate > Decimal.Zero)
                    {
                        // The label carries the value to two decimals, so 45.5 gives Work Rate 1
                        // (v3 45.50). When both the label and the value match a cached rate, that
                        // rate is reused.
                        int newChargeRateID = AddContractRate(dr, normalRate,
                            TRate.eRateType.WorkRate,
                            v3ID,
                            ctV4ContractId,
                            "Work Rate 1 (v3 " + normalRate.ToString("N2") + ")",
                            rateCache,
                            false);

                        // Cost rate 0 and the contract ID tie the charge rate to this contract
                        // under the Normal Rate classification.
                        AddContractRateLink(dr, newChargeRateID, 0,
                            v3ID,
                            ctV4ContractId,
                            NormalChargeRateID);
                    }

                    if (ot1Rate > Decimal.Zero)
                    {
                        int newChargeRateID = AddContractRate(dr, ot1Rate,
                            TRate.eRateType.WorkRate,
                            v3ID,
                            ctV4ContractId,
                            "Work Rate 2 (v3 " + ot1Rate.ToString("N2") + ")", 
                            rateCache,
                            false);

                        AddContractRateLink(dr, newChargeRateID, 0,
                            v3ID,
                            ctV4ContractId,
                            OvertimeRate1ID);
                    }

                    if (ot2Rate > Decimal.Zero)
                    {
                        int newChargeRateID = AddContractRate(dr, ot2Rate,
                            TRate.eRateType.WorkRate,
                            v3ID,
                            ctV4ContractId,
                            "Work Rate 3 (v3 " + ot2Rate.ToString("N2") + ")",
                            rateCache,
                            false);

                        AddContractRateLink(dr, newChargeRateID, 0,
                            v3ID,
                            ctV4ContractId,
                            OvertimeRate2ID);
                    }

                    if (mileageRate > Decimal.Zero)
                    {
                        int newChargeRateID = AddContractRate(dr, mileageRate,
                            TRate.eRateType.MileageRate,
                            v3ID,
                            ctV4ContractId,
                            "Mileage Rate 1 (v3 " + mileageRate.ToString("N2") + ")",
                            rateCache,
                            false);

                        AddContractRateLink(dr, newChargeRateID, 0,
                            v3ID,
                            ctV4ContractId,
                            MileageRateID);
                    }

                    if (travelRate > Decimal.Zero)
                    {
                        int newChargeRateID = AddContractRate(dr, travelRate,
                            TRate.eRateType.TravelRate,
                            v3ID,
                            ctV4ContractId,
                            "Travel Rate 1 (v3 " + travelRate.ToString("N2") + ")",
                            rateCache,
                            false);

                        AddContractRateLink(dr, newChargeRateID, 0,
                            v3ID,
                            ctV4ContractId,
                            TravelRateID);
                    }

                    if (callout > Decimal.Zero)
                    {
                        // Callout charges go through AddRate and AddRateLink instead of the
                        // contract helpers, with the CalloutCharge type and the callout
                        // classification.
                        int newChargeRateID = AddRate(dr, callout,
                            TRate.eRateType.CalloutCharge,
                            v3ID,
                            ctV4ContractId,
                            "Call Out Charge 1 (v3 " + callout.ToString("N2") + ")",
                            rateCache);

                        AddRateLink(dr, newChargeRateID,
                            v3ID,
                            ctV4ContractId,
                            CalloutChargeID);
                    }



                    #endregion

                    // Add Notes
                    AddNotes(ctV4ContractId, TContract.DatabaseTableName,
                        notes, vTable, v3ID);
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Writes one RateLink row that ties a charge rate and a cost rate to a contract through
        /// ForeignTable and ForeignID. A RateID of 0 or less means no rate was created, and then
        /// nothing is written. Callers pass the contract ID as v4JobID and 0 as CostRateID.
        /// </summary>
        private void AddContractRateLink(DbDataReader dr,
            int RateID, int CostRateID, int v3id, int v4JobID, int classificationID)
        {
            if (RateID > 0)
            {
                Builder lv4 = new Builder(dr, "RateLink");

                lv4.AddValue("ChargeOutRateID", RateID);
                lv4.AddValue("CostRateID", CostRateID);
                lv4.AddValue("ForeignID", v4JobID);
                lv4.AddValue("ForeignTable", TContract.DatabaseTableName);
                lv4.AddValue("ClassificationID", classificationID);

                lv4.RunConversion("cust", v3id);
            }

        }

        /// <summary>
        /// Returns the ID of a TRate with this exact value, description and cost flag, creating and
        /// caching one when none is found. Because all three must match, two contracts with a 45.00
        /// normal rate share one rate, while 45.00 and 45.50 give two separate rates, since both
        /// the value and its label differ.
        /// </summary>
        private int AddContractRate(DbDataReader dr, decimal Rate,
            TRate.eRateType RateType, int v3id, int v4Jobid, string Description, List<TRate> rateCache, bool RateIsCost)
        {
            int ChargeRateID = 0;

            TRate tr = rateCache.Find(delegate(TRate values)
            {
                return ((values.Rate == Rate) && (values.Description == Description) && (values.IsCostRate == RateIsCost));
            });

            // A match whose ID is 0 falls through to the branch below and is created again, as if
            // it were missing.
            if (tr != null)
            {
                ChargeRateID = tr.ID;
            }

            if (ChargeRateID == 0)
            {
                TRate cr = new TRate();

                // The properties are set between Add(false) and Update, and the ID is read only
                // after Update, so the returned ID belongs to the saved record.
                cr.Add(false);
                cr.RateType = RateType;
                cr.Description = Description;
                cr.FirstX = Decimal.Zero;
                cr.FirstXRate = Decimal.Zero;
                cr.Rate = Rate;
                cr.CurrencyID = 0; // Default
                cr.IsCostRate = RateIsCost;
                cr.IsPredefined = true;

                cr.Update();

                // Cached so the next contract with the same rate, label and flag reuses this
                // record instead of making another.
                rateCache.Add(cr);

                ChargeRateID = cr.ID;
            }

            return ChargeRateID;
        }

        /// <summary>
        /// Links each v3 contract site to its contract in v4 with a ContractAddresses linker. Both
        /// IDs come from lookups, so contracts and branch addresses must be converted first.
        /// </summary>
        public void ImportPWSites() // import
        {
            string vTable = "ContractSites";
            DbConnection dbConn;
            DbDataReader dr;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            List<v3LinkerContianer> v3LinkedAddress = new List<v3LinkerContianer>();

            int counter = 0;
            int outOfCounter = (int)Sql.ExecuteGetFirstValue("select count(*) from " + vTable);

            if (_callback != null)
            {
                _callback(counter, outOfCounter, "Contract Sites");
            }

            dbConn = null;
            dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * from " + vTable);

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");
                    int v3ContractID = GetValueI(dr, "ContractID");
                    // The contract and address are resolved through the PWID and branch lookups
                    // filled by earlier imports.
                    int v4ContractID = GetV4ContractIDFromV3PWID(v3ContractID);

                    int v3BranchID = GetValueI(dr, "BranchID");
                    int v4AddressID = GetV4AddressIDFromV3BranchID(v3BranchID);

                    // Link contract to branch
                    if (v4ContractID > 0)
                    {
                        // Only the contract ID is checked before linking. The TLinker is built
                        // from the contract and address pair with the ContractAddresses reason and
                        // is not kept afterwards.
                        TLinker l = new TLinker(
                            TContract.DatabaseTableName, v4ContractID,
                            TAddress.DatabaseTableName, v4AddressID,
                            TLinker.eLinkReason.ContractAddresses);
                    }
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Converts PWDetails rows into v4 contract visits (ContractItem rows) with notes, then
        /// links each visited site to its contract once. The visit GUID is passed to RunConversion.
        /// ImportPWEngineer and ImportPWEquipment find visits by the same PWDetails GUID, so this
        /// import must run before them.
        /// </summary>
        public void ImportPWDetails() // import
        {
            int v3ID = 0;

            string vTable = "PWDetails";
            string v4Table = "ContractItem";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;

            List<v3LinkerContianer> v3LinkedAddress = new List<v3LinkerContianer>();

            int counter = 0;
            int outOfCounter = (int)Sql.ExecuteGetFirstValue("select count(*) from " + vTable);

            if (_callback != null)
            {
                _callback(counter, outOfCounter, "Contract Vists");
            }

            DbConnection dbConn = null;
            dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * from " + vTable);

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (dr.Read())
                {
                    v3ID = GetValueI(dr, "ID");
                    int v3ContractID = GetValueI(dr, "PWID");
                    int v3JobID = GetValueI(dr, "JobID");
                    int v3BranchID = GetValueI(dr, "BranchID");

                    int v3ReminderDays = GetValueI(dr, "ReminderDays");
                    DateTime v3Endtime = GetValueDT(dr, "CompleteDateTime");
                    DateTime v3ReminderTime = GetValueDT(dr, "ReminderTime");

                    string notesOld = GetValue(dr, "Notes");
                    string guid = GetValue(dr, "GUID");
                    string titleOld = GetValue(dr, "Title");

                    bool v3PubHol = GetValueB(dr, "PubHol");
                    bool v3AllDay = GetValueB(dr, "AllDay");
                    bool v3Reminder = GetValueB(dr, "Reminder");


                    // Both lookups need the contract and branch imports to have run already.
                    int v4AddressID = GetV4AddressIDFromV3BranchID(v3BranchID);

                    int v4ContractID = GetV4ContractIDFromV3PWID(v3ContractID);
                    GetV4JobIDFromV3JobID(v3JobID);

                    if (_callback != null)
                    {
                        _callback(++counter, outOfCounter, "Staff ID: " + v3ID);
                    }

                    // Create a contract visit

                    Builder bv4 = new Builder(dr, v4Table);

                    bv4.AddValue("ContractID", v4ContractID);
                    bv4.AddValue("SiteID", v4AddressID);
                    // Converted visits are written as real visits, never as templates, and AllDay
                    // is copied from the v3 flag.
                    bv4.AddValue("IsTemplate", false);
                    bv4.AddValue("AllDay", v3AllDay);
                    bv4.AddColumn("Complete", "Complete");
                    bv4.AddColumn("StartDate", "StartDate");
                    bv4.AddColumn("EndDate", "EndDate");
                    bv4.AddColumn("Title", "Title");

                    // The third argument carries the v3 GUID alongside the v3 ID, for the later
                    // GUID lookups.
                    int v4Id = bv4.RunConversion(vTable, v3ID, guid);

                    AddNotes(v4Id, TContractVisit.DatabaseTableName, notesOld,
                        vTable, v3ID);

                    // Now prepare the linker container.
                    // This is used to link the contract who has defined a site.
                    v3LinkerContianer ct = new v3LinkerContianer();
                    ct.contractID = v4ContractID;
                    ct.v4AddressID = v4AddressID;

                    // Pairs are collected over the whole table, and a pair already in the list is
                    // not added again. For example, three visits of contract 12 at address 40
                    // leave a single entry.
                    if (v3LinkedAddress.Find(delegate(v3LinkerContianer ct1)
                    {
                        return ct1.v4AddressID == v4AddressID && ct1.contractID == v4ContractID;
                    }) == null)
                    {
                        v3LinkedAddress.Add(ct);
                    }
                }

                // Now create linkers making sure we only have one link per contract/address pair.
                foreach (v3LinkerContianer v3ConContainer in v3LinkedAddress)
                {
                    // Linkers are made only after the reader is exhausted, one for each distinct
                    // contract and address pair.
                    new TLinker(
                        TContract.DatabaseTableName, v3ConContainer.contractID,
                        TAddress.DatabaseTableName, v3ConContainer.v4AddressID,
                        TLinker.eLinkReason.ContractAddresses);

                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Converts PWEngineer rows into engineer assignments. Each row can give a
        /// contract-to-contact linker with the ContractEngineer reason, and always gives an
        /// EngineerPlanning row on the visit with the estimated start and end. The visit is found
        /// by its PWDetails GUID and the contract through that visit, so ImportPWDetails has to
        /// have run.
        /// </summary>
        public void ImportPWEngineer() // import
        {
            string vTable = "PWEngineer";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;

            int counter = 0;
            int outOfCounter = (int)Sql.ExecuteGetFirstValue("select count(*) from " + vTable);

            if (_callback != null)
            {
                _callback(counter, outOfCounter, "Contract Engineers");
            }

            DbConnection dbConn = null;
            dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * from " + vTable);

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");

                    string v3ContractGuid = GetValue(dr, "PWDetailsGUID");

                    int v3EngineerID = GetValueI(dr, "EngineerID");

                    int v3ReminderDays = GetValueI(dr, "ReminderDays");
                    DateTime EstStart2 = GetValueDT(dr, "EstStart");
                    DateTime EstEnd2 = GetValueDT(dr, "EstEnd");
                    DateTime v3Date = GetValueDT(dr, "ReminderTime"); // datetime, missing precision

                    bool v3AllDay = GetValueB(dr, "AllDay");
                    bool v3Reminder = GetValueB(dr, "Reminder");

                    int v4ContactID = GetV4UserIDFromV3UserID(v3EngineerID);
                    int v4ContractVisitID = GetV4IDFromV3GUID(v3ContractGuid);
                    // The contract is taken from the converted visit, not from the v3 row.
                    int v4ContractID = GetV4ContractIDFromV4ContractItem(v4ContractVisitID);

                    if (_callback != null)
                    {
                        _callback(++counter, outOfCounter, "Staff ID: " + v3ID);
                    }

                    // Add the contract engineer as a linker
                    if (v4ContractID > 0 && v4ContactID > 0)
                    {
                        // Written only when both the contract and the engineer resolved to
                        // positive v4 IDs.
                        Builder b = new Builder(dr, "Linker");


                        b.AddValue("Table1", TContract.DatabaseTableName);
                        b.AddValue("ID1", v4ContractID);
                        b.AddValue("Table2", TContact.DatabaseTableName);
                        b.AddValue("ID2", v4ContactID);
                        b.AddValue("Reason", TLinker.eLinkReason.ContractEngineer.ToString());

                        // A key violation is ignored so the import continues, for example when the
                        // same engineer on several visits of one contract produces the same linker
                        // again. Other exceptions still propagate.
                        try
                        {
                            b.RunConversion(vTable, v3ID);
                        }
                        catch (Core.Exceptions.GarroraKeyViolation)
                        { }
                    }

                    // Written for every row, whether or not the linker was, with CompanyID 0 and
                    // the estimated times as the planned start and end.
                    Builder ebv4 = new Builder(dr, "EngineerPlanning");

                    ebv4.AddValue("ForeignID", v4ContractVisitID);
                    ebv4.AddValue("ForeignTable", TContractVisit.DatabaseTableName);
                    ebv4.AddValue("ContactID", v4ContactID);
                    ebv4.AddValue("CompanyID", 0);
                    ebv4.AddValue("StartDate", EstStart2);
                    ebv4.AddValue("EndDate", EstEnd2);
                    ebv4.AddValue("AllDay", v3AllDay);

                    ebv4.RunConversion(vTable, v3ID);
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        /// <summary>
        /// Converts PWEquipment rows into EquipmentLink rows on each contract visit. It also links
        /// the equipment to the visit's contract when that pair has no link yet. Visits are found
        /// by PWDetails GUID, so ImportPWDetails and the equipment import must both have run first.
        /// </summary>
        public void ImportPWEquipment() // import
        {
            string vTable = "PWEquipment";

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;

            int counter = 0;
            int outOfCounter = (int)Sql.ExecuteGetFirstValue("select count(*) from " + vTable);

            if (_callback != null)
            {
                _callback(counter, outOfCounter, "Contract Equipment");
            }

            DbConnection dbConn = null;
            dr = Sql.ExecuteSQLGetDR(ref dbConn, "select * from " + vTable);

            try
            {
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                while (dr.Read())
                {
                    int v3ID = GetValueI(dr, "ID");
                    string v3ContractVisitGuid = GetValue(dr, "PWDetailsGUID");
                    int v3EquipmentID = GetValueI(dr, "EquipmentID");

                    int v4ContractVisitID = GetV4IDFromV3GUID(v3ContractVisitGuid);
                    int v4ContractID = GetV4ContractIDFromV4ContractItem(v4ContractVisitID);
                    int v4EquipmentID = GetV4EquipmentIDFromV3EquipmentID(v3EquipmentID);

                    if (_callback != null)
                    {
                        _callback(++counter, outOfCounter, "Staff ID: " + v3ID);
                    }

                    Builder bv4 = new Builder(dr, "EquipmentLink");

                    bv4.AddValue("ForeignTable", TContractVisit.DatabaseTableName);
                    bv4.AddValue("ForeignID", v4ContractVisitID);
                    bv4.AddValue("EquipmentID", v4EquipmentID);

                    // The visit-level link is written for every row, before the contract-level
                    // check.
                    bv4.RunConversion(vTable, v3ID);

                    // Counts the existing contract-level links for this equipment, and a null
                    // result counts as none. The first visit of a contract therefore adds the
                    // contract link, and later visits with the same equipment find it and add
                    // nothing.
                    string qryString = Sql.Format("select count(id) from EquipmentLink where ForeignTable='{0}' and ForeignID={1} and EquipmentID={2}", TContract.DatabaseTableName, v4ContractID, v4EquipmentID);
                    int? cnt = Sql.ExecuteGetFirstValue(qryString);
                    if (cnt.GetValueOrDefault() < 1) 
                    { 
                    
                        Builder bv4_2 = new Builder(dr, "EquipmentLink");

                        bv4_2.AddValue("ForeignID", v4ContractID);
                        bv4_2.AddValue("ForeignTable", TContract.DatabaseTableName);
                        bv4_2.AddValue("EquipmentID", v4EquipmentID);

                        // Written under the same v3 table and ID as the visit link above.
                        bv4_2.RunConversion(vTable, v3ID);
                    
                    }
                }
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }

        #endregion

        #region POCred
        /// <summary>
        /// Converts v3 credit notes into v4 Credit rows. Each credit gets totals built from the v3
        /// detail lines plus carriage, a currency, a carriage tax code, notes, and a link back to
        /// the invoice when one resolves. Any exception stops the whole import and records a
        /// message naming the last v3 ID read, instead of propagating.
        /// </summary>
        public void ImportCredit() // import
        {
            // The tax code and currency caches must be read from v4, so the spec is set to v4
            // before they are loaded and switched to v3 only afterwards.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

            List<TTaxCode> codeCache = TTaxCode.GetList();

            List<TCurrency> curCache = TCurrency.GetList();

            string vTable = "CreditMain";
            string v4Table = "Credit";

            string legend = "Credit";

            string fromClause = "from " + vTable;
            string selectClause = "select * " + fromClause;
            // Starts at -1, so an error before the first row is reported with -1.
            int v3id = -1;

            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            DbDataReader dr;
            Builder b;

            int counter = 0;
            // A null count becomes 0 here instead of failing a cast.
            int outOfCounter = Sql.ExecuteGetFirstValue("select count(*) " + fromClause) ?? 0;

            if (_callback != null)
            {
                _callback(counter, outOfCounter, vTable);
            }

            DbConnection dbConn = null;
            dr = Sql.ExecuteSQLGetDR(ref dbConn, selectClause);

            try
            {
                List<v3TotalCreditValues> v3CreditValues = new List<v3TotalCreditValues>();
                // Totals for each credit, read from v3 before the switch to v4. Each line's nett
                // is Qty / UnitOfSale * NettPriceEa, and its VAT is that nett times TaxRate / 100,
                // rounded to 2 places before summing. For example, Qty 3, UnitOfSale 1,
                // NettPriceEa 10.00 and TaxRate 20 give nett 30.00 and VAT 6.00.
                string selectStr = "SELECT CreditID, SUM(ROUND(((Qty /UnitOfSale * (CreditDetails.NettPriceEa) * CreditDetails.TaxRate / 100)), 2)) AS VATAmount, SUM (CreditDetails.Qty/CreditDetails.unitOfSale*(CreditDetails.NettPriceEa)) AS TotalNett FROM CreditDetails GROUP BY CreditID";

                DbDataReader sqlDR = Sql.ExecuteSQLGetDR(ref dbConn, selectStr);
                while (sqlDR.Read())
                {
                    var creditID = GetValueI(sqlDR, "CreditID");
                    var totalNett = GetValueDec(sqlDR, "TotalNett");
                    var vatAmount = GetValueDec(sqlDR, "VATAmount");

                    v3CreditValues.Add(new v3TotalCreditValues(creditID, vatAmount, totalNett));
                }

                // Switched only after the totals are read, because the detail query has to run
                // against v3.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

                ClassificationBuilder customerType = new ClassificationBuilder(dr, v4Table, vTable);

                while (dr.Read())
                {
                    v3id = GetValueI(dr, "ID");
                    int v3custid = GetValueI(dr, "CustID");
                    int v3CustBranchID = GetV4AddressIDFromV3CustID(v3custid);
                    int v3CustInvoiceAddressID = GetV4InvoiceAddressIDFromV3CustID(v3custid);
                    int v4CompanyID = GetV4CompanyIDFromV3CustID(v3custid);

                    int v3category = GetValueI(dr, "Category");
                    int v3InvoiceID = GetValueI(dr, "InvoiceID");
                    int v4InvoiceID = GetV4InvoiceIDFromV3InvoiceID(v3InvoiceID);

                    if (((++counter) % ModCounter) == 0)
                    {
                        if (_callback != null)
                        {
                            _callback(counter, outOfCounter, legend + ": " + v3id);
                        }
                    }

                    // InvoiceCategory ClassificationID

                    b = new Builder(dr, v4Table);
                    // The currency is matched on the v4 record's V3ID. With no match, neither
                    // CurrencyID nor ExchangeRate is added to the row.
                    int v3CurrencyID = GetValueI(dr, "CurrencyID");
                    TCurrency v4Currency = curCache.Find(delegate(TCurrency cValues) { return cValues.V3ID == v3CurrencyID; });
                    int defaultCurrencyID = 0;
                    if (v4Currency != null)
                    {
                        defaultCurrencyID = v4Currency.ID;
                        b.AddValue("CurrencyID", defaultCurrencyID);
                        b.AddValue("ExchangeRate", 1);
                    }


                    // Split into classification

                    int ticID = GetV4Classification(v3category, "InvTypes");
                    b.AddValue("InvoiceCategoryClassificationID", ticID);

                    int v3TaxCode = GetValueI(dr, "CarriageVATCode");
                    // Tax codes are matched on their Code number; with no match, the carriage tax
                    // code ID stays 0.
                    TTaxCode code = codeCache.Find(delegate(TTaxCode v4TaxCode) { return v4TaxCode.Code == v3TaxCode; });

                    int v4TaxCodeID = 0;
                    if (code != null)
                    {
                        v4TaxCodeID = code.ID;
                    }

                    decimal carriage = GetValueDec(dr, "Carriage");
                    decimal rate = this.GetValueDec(dr, "CarriageVATRate");
                    // Carriage tax is added to the item VAT for TotalTax, and the carriage itself
                    // is added to the item nett. For example, carriage 12.50 at rate 20 gives 2.50
                    // of tax.
                    decimal tax = Garrora.Utilities.Rounding.Round(carriage * rate / 100);

                    v3TotalCreditValues tc = v3CreditValues.Find(
                        delegate(v3TotalCreditValues value)
                        {
                            return value.ID == v3id;
                        });
                    // Credits with no detail lines have no entry in the totals, so TotalNett and
                    // TotalTax are not set for them at all.
                    if (tc !=null)
                    {
                        b.AddValue("TotalNett", tc.TotalItemsNett + carriage);
                        b.AddValue("TotalTax", tc.TotalItemsVATAmount + tax);
                    }
                    b.AddValue("RoundItemTax", true);

                    // The carriage tax is worked out again through GetValueFNN. CarriageTaxAmount
                    // stores it rounded to 2 places and CarriageTaxAmountNotRounded keeps the full
                    // value, so carriage 12.345 at rate 20 gives 2.47 and 2.469.
                    decimal CarriageVATRate = (decimal)this.GetValueFNN(dr, "CarriageVATRate");
                    decimal CarriageTax = (decimal)this.GetValueFNN(dr, "Carriage") * (CarriageVATRate / 100);

                    b.AddValue("CompanyID", v4CompanyID);
                    b.AddValue("CreditAddressID", v3CustInvoiceAddressID); //ok
                    b.AddColumn("v3DeliveryAddress", "DeliveryAddress"); // name, so will unpack automatically
                    b.AddValue("CarriageTaxCodeID", v4TaxCodeID);
                    b.AddValue("CarriageTaxAmount", Garrora.Utilities.Rounding.Round(CarriageTax, 2));
                    b.AddValue("CarriageTaxAmountNotRounded", CarriageTax);
                    b.AddColumn("InvoiceReference", "OurRef"); //ok
                    b.AddColumn("OrderReference", "OrderRef");
                    b.AddColumn("CreditNumber", "CreditNo");
                    b.AddColumn("CreditDate", "CreditDate");
                    b.AddColumn("Prefix", "Prefix");
                    b.AddColumn("Carriage", "Carriage");
                    b.AddValue("CarriageTaxRate", CarriageVATRate);
                    b.AddColumn("PostedAccounts", "PostedSage");
                    b.AddColumn("PostedAccountsDate", "PostedSageDate");

                    // The returned v4 credit ID is needed by both the invoice linker and the notes
                    // below.
                    int v4id = b.RunConversion(vTable, v3id);

                    // A linker from the invoice to the new credit is made only when the v3 invoice
                    // resolved to a positive v4 ID.
                    if (v4InvoiceID > 0)
                    {
                        TLinker l = new TLinker(TInvoice.DatabaseTableName, v4InvoiceID,
                                TCredit.DatabaseTableName, v4id,
                                TLinker.eLinkReason.CreateCreditFromInvoice);
                    }
                    string oldNotes = GetValue(dr, "Notes");
                    AddNotes(v4id, TCredit.DatabaseTableName, oldNotes, vTable, v3id);

                }
            }
            catch (Exception)
            {
                // Errors are collected in the errorMessages list shared on the class instead of
                // being thrown, so the caller has to check that list to learn that the credit
                // import stopped early.
                Conversion.errorMessages.Add("Error in Credits v3id = " + v3id.ToString());
            }
            finally
            {
                if (dbConn != null)
                {
                    dbConn.Close();
                }
            }
        }
        #endregion


        #endregion
    }
}
