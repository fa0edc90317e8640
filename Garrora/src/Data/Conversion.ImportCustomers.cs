/*
 * Copies customer data from the v3 database into the v4 schema. Customers become Company rows with
 * addresses, contact items, notes, classification links, rates and spending limits; customer
 * branches become further Address rows with an optional contact; diary links become user interest
 * links. Each import counts its source rows, reports progress through _callback, and opens a v3
 * reader before switching TContext's connection spec to v4, so lookups and writes inside the loop
 * go to v4. Most rows are written by Builder objects, whose RunConversion returns the new v4 ID.
 * Branches whose customer has no v4 company are skipped, so ImportCustomers has to run before
 * ImportCustBranches.
 */
using System;
using System.Collections.Generic;
using IO=System.IO;
using Garrora.Scheduler;

using System.Linq.Expressions;
using System.Linq;

using Microsoft.Win32;
using System.Diagnostics.CodeAnalysis;
using Garrora.Printing;
using System.Windows.Forms;
using System.Drawing.Text;
namespace Garrora.Data
{
    public partial class Conversion
    {

        #region Public

        /// <summary>
        /// Runs two passes over the same branch query. The first pass counts, per customer, the
        /// branches whose first line and postcode equal the customer's own address. The second pass
        /// converts each branch. A branch that is the single such match for its customer reuses the
        /// customer's existing v4 address; any other branch gets a new Address row. Both passes
        /// work on the same rows, including any top limit from maxToImport.
        /// </summary>
        public void ImportCustBranches(int maxToImport)
        {
            // The count query and both readers must run against v3, so the spec is set before any
            // of them.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int v3ID;
            System.Data.Common.DbDataReader cdr;

            // The shared from/where text keeps the count and both selects on exactly the same join
            // of branches to their customer.
            string AFromPart = "";
            AFromPart += "from CustBranches,Cust  ";
            AFromPart += "where CustBranches.CustID = cust.ID  ";


            int count = 0;
            // The count ignores maxToImport, so with a limit of 50 on 1000 joined rows the
            // progress reports stop at 50 of 1000.
            int total = Sql.ExecuteGetFirstValue("select count(*) " + AFromPart).Value;
            // An initial report with count 0 lets the caller show the total before any row is
            // read.
            if (_callback != null)
            {
                _callback(count, total, "CustBranches");
            }


            string sql;
            // A positive maxToImport adds a top clause, for example "select top 50"; zero or a
            // negative value imports every joined row.
            if (maxToImport > 0)
            {
                // The customer's address columns are aliased with a cust__ prefix so they do not
                // clash with the branch's own add1, add2, add3 and postcode columns from
                // custbranches.*.
                sql = string.Format("select top {0} custbranches.*, cust.add1 as cust__add1, cust.add2 as cust__add2, cust.add3 as cust__add3, cust.postcode as cust__postcode  " + AFromPart, maxToImport);
            }
            else
            {
                sql = "select custbranches.*, cust.add1 as cust__add1, cust.add2 as cust__add2, cust.add3 as cust__add3, cust.postcode as cust__postcode   " + AFromPart;
            }

             // One entry per v3 customer: the ID of the first matching branch and how many
             // branches matched. The second pass reads this list to decide which branches reuse
             // the customer's address.
             List<ImportBranchesMatch> branchesMatching = new List<ImportBranchesMatch>();
            System.Data.Common.DbConnection conn = null;
            // The reader is opened through conn, which is passed by reference so the finally block
            // can close the connection.
            System.Data.Common.DbDataReader dr = Sql.ExecuteSQLGetDR(ref conn, sql);

            try
            {
               
                   
                // First pass: it only fills branchesMatching and writes nothing.
                while (dr.Read())
                    {
                        int v3AddressID = GetValueI(dr, "ID");
                    int __v3Custid = GetValueI(dr, "CustID");
                        var address = new v3Address()
                        {
                            add1 = GetValue(dr, "add1"),
                            add2 = GetValue(dr, "add2"),
                            add3 = GetValue(dr, "add3"),
                            postcode = GetValue(dr, "postcode"),
                        };
                        var custAddress = new v3Address()
                        {
                            add1 = GetValue(dr, "cust__add1"),
                            add2 = GetValue(dr, "cust__add2"),
                            add3 = GetValue(dr, "cust__add3"),
                            postcode = GetValue(dr, "cust__postcode"),
                        };

                        // Null first lines and postcodes become empty strings so that ToUpper and
                        // Trim below cannot fail, and two missing values compare as equal.
                        if (address.add1==null)
                        {
                            address.add1 = "";
                        }
                        if (address.postcode==null)
                        {
                            address.postcode = "";
                        }
                        if (custAddress.add1==null)
                        {
                            custAddress.add1 = "";
                        }
                        if (custAddress.postcode == null)
                        {
                            custAddress.postcode = "";
                        }

                        // Only the first line and postcode are compared, ignoring case and outer
                        // spaces. Branch " 1 high st " with postcode "x1 1xx" matches customer "1
                        // HIGH ST", "X1 1XX"; add2 and add3 play no part.
                        if (address.add1.ToUpper().Trim() == custAddress.add1.ToUpper().Trim() && address.postcode.ToUpper().Trim() == custAddress.postcode.ToUpper().Trim())
                        {
                            // The first match for a customer records that branch's ID with a count
                            // of 1. Later matches only raise the count, so the stored branch ID
                            // stays the first one.
                            var matchingBranches = branchesMatching.Find(o => o.V3CustID == __v3Custid);
                            if (matchingBranches == null)
                            {
                                matchingBranches = new ImportBranchesMatch() { V3CustID = __v3Custid, V3AddressID = v3AddressID, MatchCount = 1 };
                                branchesMatching.Add(matchingBranches);
                            }
                            else
                            {
                                matchingBranches.MatchCount = matchingBranches.MatchCount + 1;
                            }

                        }

                        
                    }

                
            }
            finally
            {
                // Closing the first connection ends the first pass before the same query is run
                // again.
                if (conn != null)
                {
                    conn.Close();
                }
            }

            {
                System.Data.Common.DbConnection conn2 = null;
                // The second pass re-runs the identical query, so it sees the same rows as the
                // first pass, in whatever order the server returns them.
                cdr = Sql.ExecuteSQLGetDR(ref conn2, sql);

                try
                {
                    // The spec is switched only after the v3 reader is open. From here on, the
                    // lookups and writes inside the loop use the v4 spec.
                    TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                   
                   
                    {
                        while (cdr.Read())
                        {
                            v3ID = GetValueI(cdr, "ID");
                            count = count + 1;
                            // Progress is reported every ModCounter rows; for example, with
                            // ModCounter 100 it is reported at rows 100, 200 and so on.
                            if (count % ModCounter == 0 && _callback != null)
                            {
                                _callback(count, total, "CustBranch: " + v3ID.ToString());
                            }

                            int v4CompanyID;
                            int v4CustAccountID;
                            int v4AddressID;
                            // The invoice account is the v3 CustInvID mapped to its v4 company. It
                            // is stored as InvoiceCompanyID on both the reused and the new
                            // address.
                            var custId = GetValueI(cdr, "CustInvID");
                            v4CustAccountID = GetV4CompanyIDFromV3CustID(custId);

                            var v3Custid = GetValueI(cdr, "CustID");
                            v4CompanyID = GetV4CompanyIDFromV3CustID(v3Custid);
                            // A branch whose customer has no v4 company produces nothing except
                            // the console message in the else branch.
                            if (v4CompanyID > 0)
                            {
                                int v4AddressGrouping;
                                Builder b;

                                var address = new v3Address()
                                {
                                    add1 = GetValue(cdr, "add1"),
                                    add2 = GetValue(cdr, "add2"),
                                    add3 = GetValue(cdr, "add3"),
                                    postcode = GetValue(cdr, "postcode"),
                                };
                                var custAddress = new v3Address()
                                {
                                    add1 = GetValue(cdr, "cust__add1"),
                                    add2 = GetValue(cdr, "cust__add2"),
                                    add3 = GetValue(cdr, "cust__add3"),
                                    postcode = GetValue(cdr, "cust__postcode"),
                                };

                                string TelNos = GetValue(cdr, "TelNos");
                                string FaxNos = GetValue(cdr, "FaxNos");

                                //test for duplicate...
                                var matchingBranches = branchesMatching.Find(o => o.V3CustID == v3Custid);


                                // The address is reused only when exactly one branch matched and
                                // this row is that branch. For example, if branches 10 and 11 both
                                // matched customer 7, the count is 2, so both get new Address
                                // rows.
                                if (matchingBranches != null && matchingBranches.MatchCount == 1 && matchingBranches.V3AddressID == v3ID)
                                {
                                    // This picks up the address already created for the customer
                                    // by ImportCustomers, instead of inserting a duplicate.
                                    v4AddressID = GetV4AddressIDFromV3CustID(v3Custid);
                                       
                                    string custBranchNotes = GetValue(cdr, "description");
                                      
                                    
                                    if (custBranchNotes != null && custBranchNotes != "")
                                    {
                                        // Single quotes and parentheses are removed because the
                                        // description is pasted directly into the UPDATE text
                                        // below.
                                        custBranchNotes = custBranchNotes.Replace("'", "").Replace("(", "").Replace(")", "");

                                        // Any exception from this update is caught and ignored, so
                                        // the lookup row below is still recorded for the branch.
                                        try
                                        {
                                            Sql.Execute(Sql.Format("UPDATE [Address] Set [Description]='" + custBranchNotes + "' , InvoiceCompanyID =  " + v4CustAccountID.ToString() + " WHERE ID = " + v4AddressID.ToString()));
                                        }
                                        catch
                                        {
                                        }
                                        
                                    }
                                    // This maps the v3 branch ID to the reused v4 address. The
                                    // new-address path records its mapping through RunConversion
                                    // instead.
                                    TDataConversionLookup.Add(v3ID, "custbranches", v4AddressID, "Address", "");


                                }
                                else
                                {
                                    // A new Address attached to the v4 company through foreignID
                                    // and foreignTable. Each AddColumn pairs a v4 column with a v3
                                    // column of the current row, and the site reference goes to
                                    // Reference.
                                    b = new Builder(cdr, "Address");
                                    b.AddColumn("description", "description");
                                    b.AddColumn("line1", "Add1");
                                    b.AddColumn("line2", "Add2");
                                    b.AddColumn("line3", "Add3");
                                    b.AddColumn("town", "town");
                                    b.AddColumn("county", "county");
                                    b.AddColumn("postcode", "postcode");
                                    b.AddColumn("Reference", "SiteRef");
                                    // A branch address is flagged as neither the main address nor
                                    // the invoice address; only the link to the invoice company is
                                    // set.
                                    b.AddValue("MainAddress", 0);
                                    b.AddValue("InvoiceAddress", 0);
                                    b.AddValue("InvoiceCompanyID", v4CustAccountID);
                                    b.AddValue("foreignID", v4CompanyID);
                                    b.AddValue("foreignTable", "[Company]");
                                    // RunConversion takes the source label and v3 ID and returns
                                    // the new v4 Address ID, which every later step in this row
                                    // attaches to.
                                    v4AddressID = b.RunConversion("custbranches", v3ID);
                                }

                               // The address ID doubles as the grouping value written on the
                               // ContactLink row below.
                               v4AddressGrouping = v4AddressID;
                                //Address Userfields
                                ProcessUserFields(cdr, TUserFieldV3.eModeleType.Site, v4AddressID, "Address");

                                //Addreess Notes
                                string Notes = GetValue(cdr, "Notes");
                                // The notes are added only when they are non-empty, against the
                                // Address table.
                                if (!string.IsNullOrEmpty(Notes))
                                {
                                    AddNotes(v4AddressID, TAddress.DatabaseTableName, Notes, "custbranches", v3ID);
                                }

                                // TelNos and FaxNos are each split by SortTelephones, and every
                                // resulting item becomes a separate telephone or fax contact item
                                // on the address.
                                var Tels = SortTelephones(TelNos, v3ID, "custbranches");
                                foreach (TContactItem tel in Tels)
                                {
                                    AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Telephone, tel.Value, v3ID, "custbranches");
                                }

                                var Faxes = SortTelephones(FaxNos, v3ID, "custbranches");
                                foreach (TContactItem fax in Faxes)
                                {
                                    AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Fax, fax.Value, v3ID, "custbranches");
                                }
                                

                                string email = GetValue(cdr, "Email");
                                // The email is stored as a single contact item, and only when it
                                // is non-empty.
                                if (!string.IsNullOrEmpty(email))
                                {
                                    AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Email, email, v3ID, "custbranches");
                                }

                                //contact
                                string contact = GetValue(cdr, "Contact");
                                // A non-empty Contact text becomes a Contact row plus a
                                // ContactLink that ties it to this address's grouping.
                                if (contact != null && contact != "")
                                {
                                    // split by space, allowing for a leading salutation
                                    b = new Builder(cdr, "Contact");
                                    string salutation = "";
                                    string firstname = "";
                                    string surname = "";

                                    // Indexing past the number of words throws, and the catch
                                    // leaves the remaining parts empty. "John Smith" gives
                                    // salutation "John", firstname "Smith" and surname "".
                                    try
                                    {
                                        salutation = contact.Split(new char[] { ' ' })[0];
                                        firstname = contact.Split(new char[] { ' ' })[1];
                                        surname = contact.Split(new char[] { ' ' })[2];
                                    }
                                    catch
                                    {
                                    }


                                    // With no third word and no recognised title, the words shift
                                    // right. "John Smith" ends as firstname "John", surname
                                    // "Smith". "Mr Smith" keeps salutation "Mr" and firstname
                                    // "Smith"; "John Paul Smith" is not shifted.
                                    if (surname == "" && salutation.ToUpper() != "MR" && salutation.ToUpper() != "MR." && salutation.ToUpper() != "MRS" && salutation.ToUpper() != "MRS." && salutation.ToUpper() != "MS" && salutation.ToUpper() != "MS." && salutation.ToUpper() != "MISS" && salutation.ToUpper() != "MISS.")
                                    {
                                        surname = firstname;
                                        firstname = salutation;
                                        salutation = "";
                                    }

                                    b.AddValue("salutation", salutation);
                                    b.AddValue("firstname", firstname);
                                    b.AddValue("surname", surname);
                                    // The new Contact ID is needed for the link row that follows.
                                    int v4ContactID = b.RunConversion("custbranches", v3ID);

                                    //linking
                                    b = new Builder(cdr, "ContactLink");
                                    // Linking goes through the address grouping, which was set to
                                    // this branch's v4 address ID.
                                    b.AddValue("AddressGrouping", v4AddressGrouping);
                                    b.AddValue("ContactID", v4ContactID);
                                    b.RunConversion("custbranches", v3ID);
                                }

                            }
                            else
                            {
                                // This only writes to the console; the row is counted but nothing
                                // is created for it.
                                Console.WriteLine("cannot find company with v3ID {0} in v4.Company", v3Custid);
                            }

                        }



                        // Runs once, after every branch row has been processed.
                        UpdateAddressGrouping();
                    }
                }
                finally
                {
                    // The second connection is closed even if a row throws partway through the
                    // loop.
                    if (conn2 != null)
                    {
                        conn2.Close();
                    }
                }
            }
        }

     

        /// <summary>
        /// Reads every v3 cust row and, for each one, creates a Company (a person or a company
        /// record), up to four classification links, four kinds of notes, rate rows with their
        /// links, factor-reference and D-number classifications, flagged spending limits, a main
        /// address with contact items, and an invoice address when it differs. AddRate shares one
        /// cached rate list across all customers.
        /// </summary>
        public void ImportCustomers()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
            var ownerCompany = new TOwnerCompany();

            // The count and the reader must run against v3. The spec is switched to v4 only once
            // the reader is open.
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            Builder b;

            int v3ID;
            int v4CompanyID;


            System.Data.Common.DbDataReader cdr;

            int count = 0;
            // The count has no filter and matches the unfiltered select below, so count can reach
            // total.
            int total = Sql.ExecuteGetFirstValue("select count(*) from cust").Value;
            if (_callback != null)
            {
                _callback(count, total, "Company");
            }


            string sql = "select * from cust";

            System.Data.Common.DbConnection conn = null;
            // Passing conn by reference lets the finally block close the connection used by this
            // reader.
            cdr = Sql.ExecuteSQLGetDR(ref conn, sql );

            try
            {

                // Everything from here on (classification lookups, rate lookups, all inserts) runs
                // against v4 while the v3 reader keeps supplying rows.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;

               
                List<TRate> rateCache;
                // Each root classification is found by its full description text exactly as
                // written, and its ID scopes the rate label lookups below.
                int RateclassificationID = TClassification.GetRootLevelDescriptionID("Work Rate Classification 1e895787-77aa-4009-a388-2b898c57519f");
                int TravelclassificationID = TClassification.GetRootLevelDescriptionID("Travel Rate Classification d283c01a-1620-44c4-a43e-7768e7a49c57");
                int MileageclassificationID = TClassification.GetRootLevelDescriptionID("Mileage Rate Classification 031f2cea-bfab-4500-b1e9-ae006ccc9410");
                int CalloutclassificationID = TClassification.GetRootLevelDescriptionID("Callout Classification 5155deef-ce22-48a6-9872-30637da3b690");
                // These rate label IDs are stored in fields, not locals, and are passed as the
                // classification of each RateLink that the loop creates.
                NormalChargeRateID = GetV4RateLabelID("Normal Rate", RateclassificationID);
                OvertimeRate1ID = GetV4RateLabelID("Overtime Rate 1", RateclassificationID);
                OvertimeRate2ID = GetV4RateLabelID("Overtime Rate 2", RateclassificationID);
                MileageRateID = GetV4RateLabelID("Mileage Rate", MileageclassificationID);
                TravelRateID = GetV4RateLabelID("Travel Rate", TravelclassificationID);
                CalloutChargeID = GetV4RateLabelID("Callout Rate", CalloutclassificationID);
                // The existing v4 rates are loaded once. AddRate then searches and extends this
                // list, so customers with the same rate and description share one rate row.
                rateCache = TRate.GetList();
                while (cdr.Read())
                {
                    v3ID = GetValueI(cdr, "ID");
                    count = count + 1;
                    // Progress is reported every ModCounter customers and shows the customer's
                    // name.
                    if (count % ModCounter == 0 && _callback != null)
                    {
                        _callback(count, total, "Customer: " + GetValue(cdr, "aname"));
                    }

                    int v4CurrencyID;
                    int v4AccountManagerID;
                    decimal PartsLimit;
                    bool WarnPartsLimit;
                    string PartsLimitMessage;
                    decimal LabourLimit;
                    bool WarnLabourLimit;
                    string LabourLimitMessage;
                    decimal TotalJobSheetLimit;
                    bool WarnTotalJobSheetLimit;
                    string TotalJobSheetLimitMessage;

                    string TelNos;
                    string FaxNos;
                    string MobNos;
                    string Email;
                    string Website;

                    string iTelNos;
                    string iEmail;
                    string iContact;
                    string iadd1;
                    string iadd2;
                    string iadd3;
                    string iTown;
                    string iCounty;
                    string iCountry;
                    string ipostcode;
                    string Products;
                    string techNotes;
                    string JobNotes;
                    string Notes;

                    decimal Rate1;
                    decimal Rate2;
                    decimal Rate3;
                    decimal Mkup1;
                    decimal Discount;
                    decimal RateMil;
                    decimal TravelRate;
                    decimal CallOutCharge;
                    string DNumber;
                    string FactorReference;


                    string add1;
                    string add2;
                    string add3;
                    string town;
                    string county;
                    string country;
                    string postcode;
                    //Fetch data from v3
                    int CurrencyID = GetValueI(cdr, "CurrencyID");
                    // The v3 currency and account manager IDs are translated to their v4
                    // equivalents before the company row is built.
                    v4CurrencyID = GetV4CurrencyIDFromV3CurrencyID(CurrencyID);
                    int AccountManagerID = GetValueI(cdr, "AccountManagerID");
                    v4AccountManagerID = GetV4UserIDFromV3UserID(AccountManagerID);
                    PartsLimit = GetValueDec(cdr, "PartsLimit");
                    WarnPartsLimit = GetValueB(cdr, "WarnPartsLimit");
                    PartsLimitMessage = GetValue(cdr, "PartsLimitMessage");
                    LabourLimit = GetValueDec(cdr, "LabourLimit");
                    WarnLabourLimit = GetValueB(cdr, "WarnLabourLimit");
                    LabourLimitMessage = GetValue(cdr, "LabourLimitMessage");
                    TotalJobSheetLimit = GetValueDec(cdr, "TotalJobSheetLimit");
                    WarnTotalJobSheetLimit = GetValueB(cdr, "WarnTotalJobSheetLimit");
                    TotalJobSheetLimitMessage = GetValue(cdr, "TotalJobSheetLimitMessage");

                    TelNos = GetValue(cdr, "TelNos", true);
                    FaxNos = GetValue(cdr, "FaxNo", true);
                    MobNos = GetValue(cdr, "MobNo", true);
                    Email = GetValue(cdr, "Email", true);
                    Website = GetValue(cdr, "WebSite", true);
                    // Note texts default to "" when null, so they can be passed to AddNotes and
                    // compared without null checks.
                    Products = GetValue(cdr, "Products") ?? "";
                    techNotes = GetValue(cdr, "techNotes") ?? "";
                    JobNotes = GetValue(cdr, "JobNotes") ?? "";
                    Notes = GetValue(cdr, "Notes") ?? "";
                    GetValue(cdr, "DeliveryAddress");


                    iTelNos = GetValue(cdr, "iTelNo");
                    iEmail = GetValue(cdr, "iEmail");

                    add1 = GetValue(cdr, "add1");
                    add2 = GetValue(cdr, "add2");
                    add3 = GetValue(cdr, "add3");
                    town = GetValue(cdr, "town");
                    county = GetValue(cdr, "county");
                    country = GetValue(cdr, "country");
                    postcode = GetValue(cdr, "postcode");

                    iadd1 = GetValue(cdr, "iadd1");
                    iadd2 = GetValue(cdr, "iadd2");
                    iadd3 = GetValue(cdr, "iadd3");
                    iTown = GetValue(cdr, "itown");
                    iCounty = GetValue(cdr, "icounty");
                    iCountry = GetValue(cdr, "icountry");
                    ipostcode = GetValue(cdr, "ipostcode");

                    Rate1 = GetValueDec(cdr, "Rate1");
                    Rate2 = GetValueDec(cdr, "Rate2");
                    Rate3 = GetValueDec(cdr, "Rate3");
                    Mkup1 = GetValueDec(cdr, "Mkup1");
                    Discount = GetValueDec(cdr, "Discount");
                    RateMil = GetValueDec(cdr, "RateMil");
                    TravelRate = GetValueDec(cdr, "TravelRate");
                    CallOutCharge = GetValueDec(cdr, "CallOutCharge");
                    DNumber = GetValue(cdr, "DNumber") ?? "";
                    FactorReference = GetValue(cdr, "FactorReference") ?? "";
                    iContact = GetValue(cdr, "icontact");

                    bool ConsiderInvAddressSeperate;
                    // This is true when all seven main and invoice address fields are equal; two
                    // nulls count as equal. When it is true, the main address is flagged as the
                    // invoice address and no separate invoice address is created. When any field
                    // differs, a second address is created.
                    ConsiderInvAddressSeperate = add1 == iadd1 && add2 == iadd2 && add3 == iadd3 && town == iTown && country == iCountry && county == iCounty && postcode == ipostcode;

                    // The company row: columns copied straight from the v3 row are added with
                    // AddColumn, and derived values with AddValue.
                    b = new Builder(cdr, "Company");
                    b.AddColumn("Customer", "Customer");
                    b.AddColumn("Supplier", "Supplier");
                    b.AddColumn("Other", "AOther");
                    b.AddColumn("Terms", "Terms");
                    b.AddColumn("NettMonthly", "NettMonthly");

                    string companyName = GetValue(cdr, "aname") ?? "";
                    string salutation = "";
                    string firstname = "";
                    string surname = "";

                    // Names such as "Mr John Smith" are stored as a PERSON with split name parts.
                    // Anything isName rejects is stored whole as CompanyName with record type
                    // COMPANY.
                    if (isName(companyName, out salutation, out firstname, out surname))
                    {
                        b.AddValue("Salutation", salutation);
                        b.AddValue("FirstName", firstname);
                        b.AddValue("Surname", surname);
                        b.AddValue("RecordType", "PERSON");
                    }
                    else
                    {
                        b.AddValue("CompanyName", companyName);
                        b.AddValue("RecordType", "COMPANY");
                    }


                    decimal CreditLimit = GetValueDec(cdr, "CreditLimit");
                    b.AddValue("CreditLimit", CreditLimit);


                    //start
                    // do I have a valid nominal code ?
                    string CustNomCode = GetValue(cdr, "NomCodeCust");



                    // The code is kept only if it has at most four characters, all digits. "4010"
                    // is kept; "40100" fails once i reaches 4, and "40A" fails the digit test. An
                    // empty string skips the loop and is kept as empty.
                    bool goodcustnomcode = true;
                    if (CustNomCode != null)
                    {
                        for (int i = 0; i < CustNomCode.Length; i++)
                        {
                            if (i >= 4)
                            {
                                goodcustnomcode = false;
                            }

                            if (!Char.IsDigit(CustNomCode[i]))
                            {
                                goodcustnomcode = false;
                            }
                        }
                    }
                    else
                    {
                        goodcustnomcode = false;
                    }
                    if (!goodcustnomcode)
                    {
                        // Null or invalid customer codes fall back to "4000".
                        CustNomCode = "4000";
                    }
                    b.AddValue("CustomerNominalCode2", CustNomCode);



                    string SuppNomCode = GetValue(cdr, "NomCodeSupp");



                    // The supplier code follows the same rules and falls back to "5000".
                    bool goodsuppnomcode = true;
                    if (SuppNomCode != null)
                    {
                        for (int i = 0; i < SuppNomCode.Length; i++)
                        {
                            if (i >= 4)
                            {
                                goodsuppnomcode = false;
                            }

                            if (!Char.IsDigit(SuppNomCode[i]))
                            {
                                goodsuppnomcode = false;
                            }
                        }
                    }
                    else
                    {
                        goodsuppnomcode = false;
                    }
                    if (!goodsuppnomcode)
                    {
                        SuppNomCode = "5000";
                    }
                    b.AddValue("SupplierNominalCode2", SuppNomCode);
                    //end

                    b.AddColumn("CustomerAccountCode", "SageCodeCust");
                    b.AddColumn("SupplierAccountCode", "SageCodeSupp");
                    b.AddColumn("VATNumber", "TaxRefNo");
                    b.AddColumn("OnHold", "OnHold");
                    b.AddColumn("OnHoldDate", "OnHoldDate");
                    b.AddColumn("Commissioned", "Commissioned");
                    b.AddColumn("CashOnly", "CashOnly");
                    b.AddValue("CurrencyID", v4CurrencyID);
                    b.AddValue("AccountManagerID", v4AccountManagerID);
                    // A positive markup is stored as it is. Otherwise the discount is stored
                    // negated, so Mkup1 0 and Discount 5 give -5, and both zero give 0.
                    if (Mkup1 > 0)
                    {
                        b.AddValue("MarkupDiscount", Mkup1);
                    }
                    else
                    {
                        b.AddValue("MarkupDiscount", -Discount);
                    }
                    b.AddColumn("LabourVATCode", "VATCodeLabour");
                    b.AddColumn("MaterialsVATCode", "VATCodeMaterials");
                    b.AddColumn("MiscVATCode", "VATCodeExpenses");
                    b.AddColumn("CarriageVATCode", "VATCodeCarriage");
                    b.AddColumn("CalloutVATCode", "VATCodeCallOut");
                    b.AddColumn("GeneralVATCode", "VATCodeGeneral");
                    b.AddColumn("OverrideProductVATCode", "OverrideProductVATCode");
                    b.AddColumn("TravelAtWorkRates", "TravelAtWorkRates");
                    // The new v4 company ID is the foreign key for every row created below for
                    // this customer.
                    v4CompanyID = b.RunConversion("cust", v3ID);

                    //Update Classifications..

                    int v3CompanyType = GetValueI(cdr, "Type");
                    int v3CompanyType2 = GetValueI(cdr, "Type2");
                    int v3CompanyBus = GetValueI(cdr, "BusType");
                    int v3CompanyDept = GetValueI(cdr, "Dept");
                    // Each v3 type, business type and department ID is mapped to a v4
                    // classification within its named group. A result of zero or less means there
                    // is nothing to link.
                    int v4CompanyType = GetV4Classification(v3CompanyType, "AddressTypes");
                    int v4CompanyType2 = GetV4Classification(v3CompanyType2, "AddressTypes2");
                    int v4CompanyBus = GetV4Classification(v3CompanyBus, "BusTypes");
                    int v4CompanyDept = GetV4Classification(v3CompanyDept, "StaffDepts");

                    // Each positive classification gets its own ClassificationLink row with a
                    // fresh GUID key, giving up to four links per company.
                    if (v4CompanyType > 0)
                    {
                        Builder b2 = new Builder(cdr, "ClassificationLink");
                        b2.AddValue("ForeignID", v4CompanyID);
                        b2.AddValue("ClassificationID", v4CompanyType);
                        b2.AddValue("ForeignTable", "Company");
                        b2.AddValue("Key", Guid.NewGuid().ToString());
                        b2.RunConversion("cust", v3ID);
                    }

                    if (v4CompanyType2 > 0)
                    {
                        Builder b3 = new Builder(cdr, "ClassificationLink");
                        b3.AddValue("ForeignID", v4CompanyID);
                        b3.AddValue("ClassificationID", v4CompanyType2);
                        b3.AddValue("ForeignTable", "Company");
                        b3.AddValue("Key", Guid.NewGuid().ToString());
                        b3.RunConversion("cust", v3ID);
                    }

                    if (v4CompanyBus > 0)
                    {
                        Builder b4 = new Builder(cdr, "ClassificationLink");
                        b4.AddValue("ForeignID", v4CompanyID);
                        b4.AddValue("ClassificationID", v4CompanyBus);
                        b4.AddValue("ForeignTable", "Company");
                        b4.AddValue("Key", Guid.NewGuid().ToString());
                        b4.RunConversion("cust", v3ID);
                    }


                    if (v4CompanyDept > 0)
                    {
                        Builder b5 = new Builder(cdr, "ClassificationLink");
                        b5.AddValue("ForeignID", v4CompanyID);
                        b5.AddValue("ClassificationID", v4CompanyDept);
                        b5.AddValue("ForeignTable", "Company");
                        b5.AddValue("Key", Guid.NewGuid().ToString());
                        b5.RunConversion("cust", v3ID);
                    }






                    // The four note texts go to the company with separate note types, so they stay
                    // distinguishable in v4.
                    AddNotes(v4CompanyID, TCompany.DatabaseTableName, Notes, "cust", v3ID, "", TNote.eNoteType.CustomerNotes);
                    AddNotes(v4CompanyID, TCompany.DatabaseTableName, techNotes, "cust", v3ID, "", TNote.eNoteType.CustomerTechNotes);
                    AddNotes(v4CompanyID, TCompany.DatabaseTableName, JobNotes, "cust", v3ID, "", TNote.eNoteType.CustomerJobNotes);
                    AddNotes(v4CompanyID, TCompany.DatabaseTableName, Products, "cust", v3ID, "", TNote.eNoteType.CustomerProductNotes);





                    // Each positive rate gets a rate row, found or created by AddRate, and a
                    // RateLink to the matching rate label. Zero or negative rates create nothing.
                    if (Rate1 > 0)
                    {
                        // The description includes the v3 value formatted with N2 under the
                        // current culture; for example, Rate1 45.5 gives "Work Rate 1 (v3 45.50)".
                        // Together with the amount, this description is what AddRate matches on.
                        int v4RateID = AddRate(cdr, Rate1, TRate.eRateType.WorkRate, v3ID, v4CompanyID, "Work Rate 1 (v3 " + Rate1.ToString("N2") + ")", rateCache);
                        AddRateLink(cdr, v4RateID, v3ID, v4CompanyID, NormalChargeRateID);
                    }
                    if (Rate2 > 0)
                    {
                        int v4RateID = AddRate(cdr, Rate2, TRate.eRateType.WorkRate, v3ID, v4CompanyID, "Work Rate 2 (v3 " + Rate2.ToString("N2") + ")", rateCache);
                        AddRateLink(cdr, v4RateID, v3ID, v4CompanyID, OvertimeRate1ID);
                    }
                    if (Rate3 > 0)
                    {
                        int v4RateID = AddRate(cdr, Rate3, TRate.eRateType.WorkRate, v3ID, v4CompanyID, "Work Rate 3 (v3 " + Rate3.ToString("N2") + ")", rateCache);
                        AddRateLink(cdr, v4RateID, v3ID, v4CompanyID, OvertimeRate2ID);
                    }
                    if (RateMil > 0)
                    {
                        int v4RateID = AddRate(cdr, RateMil, TRate.eRateType.MileageRate, v3ID, v4CompanyID, "Mileage Rate 1 (v3 " + RateMil.ToString("N2") + ")", rateCache);
                        AddRateLink(cdr, v4RateID, v3ID, v4CompanyID, MileageRateID);
                    }
                    if (TravelRate > 0)
                    {
                        int v4RateID = AddRate(cdr, TravelRate, TRate.eRateType.TravelRate, v3ID, v4CompanyID, "Travel Rate 1 (v3 " + TravelRate.ToString("N2") + ")", rateCache);
                        AddRateLink(cdr, v4RateID, v3ID, v4CompanyID, TravelRateID);
                    }
                    if (CallOutCharge > 0)
                    {
                        int v4RateID = AddRate(cdr, CallOutCharge, TRate.eRateType.CalloutCharge, v3ID, v4CompanyID, "Call Out Charge 1 (v3 " + CallOutCharge.ToString("N2") + ")", rateCache);
                        AddRateLink(cdr, v4RateID, v3ID, v4CompanyID, CalloutChargeID);
                    }
                    // A non-empty factor reference or D number is stored as a text value on a
                    // classification link under the parent given by FactorRefParentID or
                    // DNumberParentID.
                    if (FactorReference != "")
                    {
                        AddAsClassifications(cdr, v3ID, v4CompanyID, FactorRefParentID, FactorReference);
                    }
                    if (DNumber != "")
                    {
                        AddAsClassifications(cdr, v3ID, v4CompanyID, DNumberParentID, DNumber);
                    }

                    // A spending limit is created only when its warn flag is set; the limit value
                    // and message are ignored otherwise.
                    if (WarnPartsLimit)
                    {
                        AddFinancialLimit(cdr, PartsLimit, v3ID, v4CompanyID, PartsLimitMessage, "Parts Spending Limit");
                    }
                    if (WarnLabourLimit)
                    {
                        AddFinancialLimit(cdr, LabourLimit, v3ID, v4CompanyID, LabourLimitMessage, "Labour Spending Limit");
                    }
                    if (WarnTotalJobSheetLimit)
                    {
                        AddFinancialLimit(cdr, TotalJobSheetLimit, v3ID, v4CompanyID, TotalJobSheetLimitMessage, "Job Sheet Spending Limit");
                    }




                    // The main address. The country name is turned into a code, and InvoiceAddress
                    // comes from the equality test above.
                    b = new Builder(cdr, "Address");
                    b.AddValue("description", "Main address");
                    b.AddColumn("line1", "add1");
                    b.AddColumn("line2", "add2");
                    b.AddColumn("line3", "add3");
                    b.AddColumn("town", "town");
                    b.AddColumn("county", "county");
                    TCountry foundCountry = null;
                    // The country is looked up by name. Any exception from that lookup leaves
                    // foundCountry null, and the address is then written without a countrycode.
                    try
                    {
                        if (country != null)
                        {
                            foundCountry = new TCountry(country, TCountry.eCountryQueryType.countryName);
                        }
                    }
                    catch
                    {
                    }
                    if (foundCountry != null)
                    {
                        b.AddValue("countrycode", foundCountry.Code);
                    }
                    b.AddColumn("postcode", "postcode");
                    b.AddValue("MainAddress", 1);
                    // True here means the invoice address is identical to this one, so this row
                    // also serves as the invoice address.
                    b.AddValue("InvoiceAddress", ConsiderInvAddressSeperate);
                    b.AddValue("foreignID", v4CompanyID);
                    b.AddValue("foreignTable", "[Company]");

                    // Contact items below attach to this main address until v4AddressID is
                    // reassigned for the invoice address.
                    int v4AddressID = b.RunConversion("cust", v3ID);


                    //dual telephone sorting
                    var Tels = SortTelephones(TelNos, v3ID, "cust");
                    // Only TelNos is split into several items. Fax, email, mobile and website are
                    // each added whole as a single item, with the extra true argument.
                    foreach (TContactItem tel in Tels)
                    {
                        AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Telephone, tel.Value, v3ID, "cust");
                    }
                    if (FaxNos != null)
                    {
                        AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Fax, FaxNos, v3ID, "cust", true);
                    }
                    if (Email != null)
                    {
                        AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Email, Email, v3ID, "cust", true);
                    }
                    if (MobNos != null)
                    {
                        AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Mobile, MobNos, v3ID, "cust", true);
                    }
                    if (Website != null)
                    {
                        AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.URL, Website, v3ID, "cust", true);
                    }



                    // A separate invoice address exists only when at least one invoice field
                    // differs from the main address.
                    if (!ConsiderInvAddressSeperate)
                    {

                        b = new Builder(cdr, "Address");
                        b.AddValue("description", "Invoice address");
                        b.AddColumn("line1", "iAdd1");
                        b.AddColumn("line2", "iAdd2");
                        b.AddColumn("line3", "iAdd3");
                        b.AddColumn("town", "itown");
                        b.AddColumn("county", "icounty");
                        b.AddColumn("postcode", "ipostcode");

                        b.AddValue("MainAddress", 0);
                        b.AddValue("InvoiceAddress", 1);

                        b.AddValue("foreignID", v4CompanyID);
                        b.AddValue("foreignTable", "[Company]");

                        // The separate source label "cust (inv)" tells this conversion apart from
                        // the main address's, which was run under the same v3 ID.
                        v4AddressID = b.RunConversion("cust (inv)", v3ID);

                        // The invoice telephone and email attach to the invoice address, not the
                        // main one.
                        if (iTelNos != null)
                        {
                            AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Telephone, iTelNos, v3ID, "cust (inv)", true);
                        }
                        if (iEmail != null)
                        {
                            AddContactItem(cdr, v4AddressID, TAddress.DatabaseTableName, eContactMethod.Email, iEmail, v3ID, "cust (inv)", true);
                        }
                    }



                }
                // Runs once, after all customers and their addresses exist.
                UpdateAddressGrouping();
            }
            finally
            {
                // The v3 connection is closed even if a customer row throws partway through.
                if (conn != null)
                {
                    conn.Close();
                }
            }

        }

        /// <summary>
        /// Returns the ID of a rate with the same amount and description, taken from rateCache or
        /// newly created. New rates are predefined charge-out rates with no currency and no tiered
        /// first-X part, and are appended to the cache so later calls can find them. The reader, v3
        /// ID and company ID arguments are not used.
        /// </summary>
        private int AddRate(System.Data.Common.DbDataReader dr, decimal Rate, TRate.eRateType RateType, int v3id, int v4Companyid, string Description, List<TRate> rateCache)
        {
           int v4RateID=0;
            // A match needs both the exact decimal amount and the exact description. Because the
            // description embeds the formatted amount and the rate slot, Rate1 and Rate2 with
            // equal amounts still produce different rates.
            TRate recoveredRate = rateCache.Find(values => (values.Rate == Rate && values.Description==Description));
            if (recoveredRate != null)
            {
                v4RateID = recoveredRate.ID;
            }

            // No match, or a cached match with ID 0, leads to creating a new rate.
            if (v4RateID == 0)
            {
               
                TRate newRate = new TRate();
                // Add is called before the fields are set and Update after, so the field values
                // reach the stored rate through Update.
                newRate.Add(false);
                newRate.RateType = RateType;
                newRate.Description = Description;
                newRate.FirstX = 0;
                newRate.FirstXRate = 0;
                newRate.Rate = Rate;
                newRate.CurrencyID = 0;
                newRate.IsCostRate = false;
                newRate.IsPredefined = true;
                newRate.Update();
                // Caching the new rate means the next customer with the same amount and slot
                // reuses it.
                rateCache.Add(newRate);
                v4RateID = newRate.ID;
            }
            return v4RateID;
        }
        /// <summary>
        /// Links a charge-out rate to a company under a rate label classification, with no cost
        /// rate.
        /// </summary>
        private void AddRateLink(System.Data.Common.DbDataReader dr, int RateID, int v3id, int v4Companyid,int classificationID)
        {
            // A non-positive rate ID means there is no rate to link, so nothing is written.
            if (RateID > 0)
            {
                Builder b = new Builder(dr, "RateLink");
                b.AddValue("ChargeOutRateID", RateID);
                b.AddValue("CostRateID", 0);
                b.AddValue("ForeignID", v4Companyid);
                b.AddValue("ForeignTable", TCompany.DatabaseTableName);
                b.AddValue("ClassificationID", classificationID);
                b.RunConversion("cust", v3id);
            }
        }
        /// <summary>
        /// Creates a FinancialLimit row of type Total, then a Linker row that joins that limit's ID
        /// to the company's ID. The link has to follow the limit because it needs the new limit ID.
        /// </summary>
        private void AddFinancialLimit(System.Data.Common.DbDataReader dr, decimal Limit, int v3id, int v4Companyid, string LimitMessage, string Title)
        {
            Builder b = new Builder(dr, "FinancialLimit");
            b.AddValue("Limit", Limit);
            b.AddValue("LimitTitle", Title);
            b.AddValue("LimiWarningMessage", LimitMessage);
            b.AddValue("LimitType", TFinancialLimit.eLimitType.Total);


            int v4ID = b.RunConversion("cust", v3id);

            b = new Builder(dr, "Linker");
            b.AddValue("Table1", "FinancialLimit");
            b.AddValue("ID1", v4ID);
            b.AddValue("Table2", TCompany.DatabaseTableName);
            b.AddValue("ID2", v4Companyid);
            b.RunConversion("cust", v3id);
        }

        /// <summary>
        /// Writes one ClassificationLink that carries the given text value under the parent
        /// classification, with a fresh GUID key.
        /// </summary>
        private void AddAsClassifications(System.Data.Common.DbDataReader dr, int v3ID, int CompanyID, int ParentID, string Value)
        {

            Builder b = new Builder(dr, "ClassificationLink");
            b.AddValue("ForeignID", CompanyID);
            b.AddValue("ForeignTable", TCompany.DatabaseTableName);
            b.AddValue("ClassificationID", ParentID);
            b.AddValue("UserValueText", Value);
            b.AddValue("Key", Guid.NewGuid().ToString());
            // Any exception from the conversion is caught and ignored, so the customer import
            // carries on without this link.
            try
            {
                b.RunConversion("cust", v3ID);
            }
            catch
            {
            }

        }

        /// <summary>
        /// Creates a root-level free-text classification, with no parent and no user values, under
        /// the source label "cust" and v3 ID 0, and returns its new ID.
        /// </summary>
        private int AddClassificationParent(System.Data.Common.DbDataReader dr, string Value)
        {
            Builder b = new Builder(dr, "Classification");
            b.AddValue("ParentID", 0);
            b.AddValue("Description", Value);
            b.AddValue("ClassificationType", "Free");
            b.AddValue("FreeType", "Text");
            b.AddValue("FreeNumericFormat", "WholeNumber");
            b.AddValue("AllowUserValues", false);
            b.AddValue("Internal", false);
            return b.RunConversion("cust", 0);

        }

        /// <summary>
        /// Returns true, with the name parts filled in, when the text starts with Mr, Mr., Mrs,
        /// Mrs., Miss or Miss. followed by a space and has two or three space-separated words. "Mr
        /// John Smith" gives "Mr", "John", "Smith"; "Mrs Smith" gives "Mrs", "", "Smith". Any other
        /// input returns false with all parts empty.
        /// </summary>
        private bool isName(string companyName,out string salutation, out string firstname, out string surname)
        {
            bool isPerson = false;
            salutation = "";
            firstname = "";
            surname = "";
            try
            {
                // The prefixes are tested in order and the || stops at the first match. Text
                // shorter than a prefix being tested makes Substring throw, which lands in the
                // catch and returns false. For example, "Acme" fails the 3- and 4-character tests
                // and then throws on the 5-character test.
                if (((((((((companyName.ToLower().Substring(0, 3) == "mr ") ||
                      (companyName.ToLower().Substring(0, 4) == "mr. ")) ||
                                 (companyName.ToLower().Substring(0, 4) == "mrs ")) ||
                                            (companyName.ToLower().Substring(0, 5) == "mrs. ")) ||
                                                       (companyName.ToLower().Substring(0, 5) == "miss ")) ||
                                                                  (companyName.ToLower().Substring(0, 6) == "miss. ")))))
                {

                    // The split is on single spaces, so a double space adds an empty word and
                    // changes the word count.
                    var split = companyName.Split(' ');

                    // Two words mean a title and a surname. Four or more words, such as "Mr John
                    // Paul Smith", leave isPerson false, and the text is stored as a company name.
                    if (split.Length == 2)
                    {
                        salutation = split[0].Trim();
                        surname = split[1].Trim();
                        isPerson = true;
                    }
                    else if (split.Length == 3)
                    {
                        salutation = split[0].Trim();
                        firstname = split[1].Trim();
                        surname = split[2].Trim();
                        isPerson = true;
                    }

                }
            }
            catch
            {
            }
            return isPerson;
        }


        /// <summary>
        /// Converts each v3 diary link that points at an existing diary item into a
        /// UserObjectInterestLink. The link ties the mapped v4 user, or -1 when there is no
        /// employee, to the mapped v4 diary. Links whose diary has no v4 mapping are counted for
        /// progress but not written.
        /// </summary>
        public void ImportDiaryLinks()
        {
            TContext.Current.DbConfig.CurrentConnectionSpec = _v3Connection;

            int V3id;
            System.Data.Common.DbDataReader cdr;
            Builder b;
            int count = 0;
            // The same subquery filter is used in the count and in the select below, so total
            // matches the rows read.
            int total = Sql.ExecuteGetFirstValue("select count(*) from diarylink where DiaryID in (select ID from DiaryItems)").Value;
            if (_callback != null)
            {
                _callback(count, total, "DiaryLink");
            }


            System.Data.Common.DbConnection conn = null;
            cdr = Sql.ExecuteSQLGetDR(ref conn, "select * from diarylink where DiaryID in (select ID from DiaryItems)");

            try
            {
                // The spec is switched after the v3 reader is open, so the user and diary ID
                // lookups and the inserts use v4.
                TContext.Current.DbConfig.CurrentConnectionSpec = _v4Connection;
                while (cdr.Read())
                {
                    V3id = GetValueI(cdr, "ID");
                    count = count + 1;
                    if (count % ModCounter == 0 && _callback != null)
                    {
                        _callback(count, total, "DiaryLink ID: " + V3id.ToString());
                    }

                    b = new Builder(cdr, "UserObjectInterestLink");
                    b.AddValue("ForeignTable", TUser.DatabaseTableName);
                    int empID = GetValueI(cdr, "empID");
                    // An empty employee ID (0) is stored as ForeignID -1 rather than being passed
                    // through the user mapping.
                    if (empID == 0)
                    {
                        b.AddValue("ForeignID", -1);
                    }
                    else
                    {
                        b.AddValue("ForeignID", GetV4UserIDFromV3UserID(empID));
                    }

                    // The v3 diary ID is mapped to its v4 diary; a result of 0 means no v4 diary
                    // exists for it.
                    int DiaryId = GetV4DiaryIDFromV3DiaryID(GetValueI(cdr, "diaryid"));
                    // Without a v4 diary the builder is dropped and no row is written for this
                    // link.
                    if (DiaryId != 0)
                    {
                        b.AddValue("OwnerID", DiaryId);
                        b.AddValue("OwnerTable", TDiary.DatabaseTableName);
                        b.RunConversion("diarylink", V3id);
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
        #endregion
    }
}
