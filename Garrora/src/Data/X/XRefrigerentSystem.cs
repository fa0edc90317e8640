/*
 * Maps a refrigeration system record and its related rows into report-ready properties.
 * LoadDataSpecific fills the plain columns, and BuildResultSpecific attaches the companies,
 * address, refrigerant type, allocations, equipment, action lists and job links. The computed
 * getters then derive totals, carbon dioxide, the next leak test, the warranty date and job
 * numbers from those values. DatabaseType decides where allocations and action lists come from: on
 * SQL Server they are the joined lists, while on other databases allocations are queried on every
 * read and action lists are null. Several getters cache their first result behind paired _CACHED
 * flags.
 */
using Garrora.ReportClasses;
using Garrora.Search;
using Core;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Text;

namespace Garrora.Data.X
{
    public class XRefrigerentSystem : XBase
    {
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TRefrigerentSystem)].DatabaseTable; } }

        /// <summary>
        /// Pipe-separated descriptor in the same form as the TSearchCriteriaItem field strings in
        /// AccessRefrigerantAllocations: label, type in brackets, table, column.
        /// </summary>
        public override string GetSearchIDFieldName { get { return "ID|(int)|RefrigerationSystem|ID"; } }
        public override TSearch GetSearchObject() { return new RefrigerentSystemSearch(); }
        /// <summary>
        /// Forwards every argument unchanged to the generic RunReport, with this class as the row
        /// type.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings) { return RunReport<XRefrigerentSystem>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings); }

        /// <summary>
        /// Its value at read time decides the branches in RefrigerentTransactions and ActionLists,
        /// and it is named in several XPropertyDependency attributes below.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DatabaseType)]
        public eDatabaseType DatabaseType { get; internal set; }

        [GarroraReportOptions(true, false, "Notes")]
        [XField("SystemNotes")]
        public string SystemNotes { get; private set; }

        /// <summary>
        /// Filled through the private setter on the SQL Server path, and replaced by
        /// AccessRefrigerantAllocations on every read elsewhere.
        /// </summary>
        private List<XRefrigerentAllocation> _RefrigerentTransactions;

        /// <summary>
        /// The attribute pairs RefrigerantAllocation.OriginID with this ID and OriginTable with the
        /// literal [RefrigerationSystem], so only allocations whose origin is a refrigeration
        /// system are joined.
        /// </summary>
        [XForeignKey("RefrigerantAllocation", "OriginID|OriginTable", "ID|#LITERAL_STRING#[RefrigerationSystem]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XRefrigerentAllocation> RefrigerentTransactions
        {
            get
            {
                // Any database other than SQL Server runs a fresh query on every read, so each
                // getter below that touches this property queries again.
                if (DatabaseType == eDatabaseType.SQLServer)
                    return _RefrigerentTransactions;
                else
                    return AccessRefrigerantAllocations();
            }
            private set
            {
                _RefrigerentTransactions = value;
            }
        }

        /// <summary>
        /// Applies the same filter as the SQL Server join, OriginTable equal to
        /// [RefrigerationSystem] and OriginID equal to this ID, and loads only the five named
        /// fields. Each call replaces the stored list with a new one.
        /// </summary>
        private List<XRefrigerentAllocation> AccessRefrigerantAllocations()
        {
            var searchGroup = new TSearchCriteriaGroup();
            searchGroup.Items.Add(new TSearchCriteriaItem("Type (to)|(string)|RefrigerantAllocation|OriginTable|FGAS_ORIGIN_TYPE_DROPDOWN", eSearchOperator.EQUALS, "[RefrigerationSystem]"));
            searchGroup.Items.Add(new TSearchCriteriaItem("OriginID|(int)|RefrigerantAllocation|OriginID", eSearchOperator.EQUALS, ID));
            _RefrigerentTransactions = new XRefrigerentAllocation().GetList<XRefrigerentAllocation>(new List<string>() { "AmountPositive", "AllocationDate", "TransationGroupingTypeString", "AllocationNotes", "EngineerName" }, searchGroup);
            return _RefrigerentTransactions;
        }


        private List<XActionList> _ActionLists;

        [XField("ActionListsCompleteStored")]
        public int? ActionListsCompleteStored { get; private set; }

        [XForeignKey("ActionList", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[RefrigerationSystem]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XActionList> ActionLists {
            get
            {
                // No query is made for other databases, so ActionLists, and with it
                // LastActionListAdded, is null there.
                if (DatabaseType == eDatabaseType.SQLServer)
                    return _ActionLists;
                else
                    return null;
            }
            private set
            {
                _ActionLists = value;
            }
        }

        [XPropertyDependency("ActionLists", new string[] { "Description" })]
        public string LastActionListAdded
        { 
            get
            {
                // With ActionLists null, the null-conditional yields a null Count, and null > 0 is
                // false, so a missing list and an empty list both return null. Otherwise the
                // newest DateAdded wins; OrderByDescending is stable, so among equal dates the
                // earlier list entry is returned.
                if (ActionLists?.Count > 0)
                    return ActionLists.OrderByDescending(al => al.DateAdded).First().Description;
                else
                    return null;
            }
        }

        [GarroraReportOptions(true, false, "Reference")]
        [XField("Reference")]
        public string Reference { get; private set; }

        [GarroraReportOptions(true, true, "GWP")]
        [XField("GWP")]
        public decimal GWP { get; private set; }

        [GarroraReportOptions(true, true, "Initial Charge (kg)")]
        [XField("InitialCharge")]
        public decimal InitialCharge { get; private set; }

        [GarroraReportOptions(true, true, "Design Charge (kg)")]
        [XField("DesignCharge")]
        public decimal DesignCharge { get; private set; }

        [GarroraReportOptions(true, true, "Actual Charge (kg)")]
        [XPropertyDependency("RefrigerentTransactions", new string[] { "Amount" })]
        public decimal? ActualSystemChargeCalculated
        {
            get
            {
                // Starts at 0 and adds non-nullable decimal amounts, so despite the nullable type
                // it returns 0, never null, for a null or empty list, the same sum as
                // TotalAllocationAmount.
                decimal? rtnVal = 0;

                if (RefrigerentTransactions != null)
                {
                    foreach (XRefrigerentAllocation transaction in RefrigerentTransactions)
                    {
                        rtnVal += transaction.Amount;
                    }
                }

                return rtnVal;
            }
        }

        [XField("RefrigerentTypeID")]
        public int RefrigerentTypeID { get; private set; }

        [XForeignKey("RefrigerentType", "ID", "RefrigerentTypeID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XRefirgerentType RefrigerentType { get; private set; }

        /// <summary>
        /// Once cached, the value stays for the life of the instance; a read before RefrigerentType
        /// is attached caches an empty string.
        /// </summary>
        private bool Refrigerant_CACHED = false;
        private string _Refrigerant;
        [GarroraReportOptions(true, true, "Refrigerant")]
        [XPropertyDependency("RefrigerentType", new string[] { "Description", "Colour", "GWP" })]
        public string Refrigerant
        {
            get
            {
                if (!Refrigerant_CACHED)
                {
                    _Refrigerant = "";
                    if (RefrigerentType != null)
                    {
                        _Refrigerant = RefrigerentType.Description;
                    }
                    Refrigerant_CACHED = true;
                }
                return _Refrigerant;
            }
        }

        [GarroraReportOptions(true, true, "Log Total (kg)")]
        [XPropertyDependency("this", new string[] { "DatabaseType" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "RefrigerentTransactions", new string[] { "Amount" })]
        public decimal TotalAllocationAmount
        {
            get
            {
                // Returns 0 when the list is null or empty; on other databases each read runs one
                // allocation query.
                decimal tot = 0;

                if (RefrigerentTransactions != null)
                {
                    foreach (XRefrigerentAllocation s in RefrigerentTransactions)
                    {
                        tot += s.Amount;
                    }
                }
                return tot;
            }
        }

        [GarroraReportOptions(true, true, "Log Count")]
        [XPropertyDependency("this", new string[] { "DatabaseType" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "this", new string[] { "RefrigerentTransactions" })]
        public decimal TotalAllocationCount
        {
            get
            {
                // The count is returned as a decimal; a null list gives 0.
                if (RefrigerentTransactions != null)
                    return RefrigerentTransactions.Count;
                else
                    return 0;
            }
        }


        [XForeignKey("Equipment", "RefrigerentSystemID", "ID", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XEquipment> Equipment { get; private set; }

        [GarroraReportOptions(true, false, "Equipment")]
        [XPropertyDependency("Equipment", new string[] { "Description" })]
        public string EquipmentDescriptions
        {
            get
            {
                string val = "";
                if (Equipment != null)
                {
                    int count = 0;
                    // Example: descriptions A, B, C give count 1 ≤ 2 and count 2 ≤ 2, so each of
                    // the first two is followed by MULTIPLE_SEPARATOR, and count 3 is not, giving
                    // A, separator, B, separator, C. A null or empty list gives an empty string.
                    foreach (XEquipment equipment in Equipment)
                    {
                        val = val + equipment.Description;
                        count = count + 1;
                        if (count <= Equipment.Count - 1)
                            val = val + MULTIPLE_SEPARATOR;
                    }
                }
                return val;
            }

        }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        public string Description { get; private set; }

        [GarroraReportOptions(true, true, "Plant Location")]
        [XField("PlantLocation")]
        public string PlantLocation { get; private set; }

        /// <summary>
        /// Matches Address.Grouping against the LocationAddressID value, together with a literal
        /// true paired with CurrentVersion.
        /// </summary>
        [XForeignKey("Address", "Grouping|#LITERAL_BOOL#{true}", "LocationAddressID|CurrentVersion", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress LocationAddress { get; private set; }

        /// <summary>
        /// Filled from the LocationAddressID column; LoadDataSpecific maps it by that column name,
        /// not by this property's name.
        /// </summary>
        [XField("LocationAddressID")]
        public int LocationAddressGrouping { get; private set; }

        [GarroraReportOptions(true, false, "Location Description")]
        [XPropertyDependency("LocationAddress", new string[] { "Description" })]
        public string LocationAddressDescription
        {
            get
            {
                if (LocationAddress != null)
                {
                    return LocationAddress.Description;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Location")]
        [XPropertyDependency("LocationAddress", new string[] { "DescriptionAndAddressOneLine" })]
        public string LocationAddressDescriptionAndAddressOneLine
        {
            get
            {
                if (LocationAddress != null)
                {
                    return LocationAddress.DescriptionAndAddressOneLine;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, false, "Location Address")]
        [XPropertyDependency("LocationAddress", new string[] { "AddressOneLine" })]
        public string LocationAddressOneLine
        {
            get
            {
                if (LocationAddress != null)
                {
                    return LocationAddress.AddressOneLine;
                }
                return "";
            }
        }        

        [XForeignKey("Company", "ID", "CompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Company { get; private set; }

        [XForeignKey("Company", "ID", "InstallerID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany Installer { get; private set; }

        [XForeignKey("Company", "ID", "CommissioningCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany CommissioningCompany { get; private set; }

        /// <summary>
        /// Each of the three company-name getters returns an empty string rather than null when its
        /// company was not joined.
        /// </summary>
        [GarroraReportOptions(true, true, "Company")]
        [XPropertyDependency("Company", new string[] { "DisplayName" })]
        public string CompanyName
        {
            get
            {
                if (Company != null)
                {
                    return Company.DisplayName;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Commissioning Company")]
        [XPropertyDependency("CommissioningCompany", new string[] { "DisplayName" })]
        public string CommissioningCompanyName
        {
            get
            {
                if (CommissioningCompany != null)
                {
                    return CommissioningCompany.DisplayName;
                }
                return "";
            }
        }

        [GarroraReportOptions(true, true, "Installer")]
        [XPropertyDependency("Installer", new string[] { "DisplayName" })]
        public string InstallerCompanyName
        {
            get
            {
                if (Installer != null)
                {
                    return Installer.DisplayName;
                }
                return "";
            }
        }

        [XField("LeakTestInterval")]
        [GarroraReportOptions(true, true, "Leak Test Interval (Months)")]
        public int LeakTestInterval { get; private set; }
       
        /// <summary>
        /// The getter overwrites this only when it can compute a date, so it otherwise keeps its
        /// previous value, null at first.
        /// </summary>
        private DateTime? _NextLeakTest = null; // Date the next leak test is expected 

        [GarroraReportOptions(true, true, "Next Leak Test")]
        [XPropertyDependency("this", new string[] { "CommissioningDate", "DatabaseType", "LeakTestInterval" })]
        [XPropertyDependency(eDatabaseType.SQLServer, "RefrigerentTransactions", new string[] { "AllocationDate", "TransactionGroupingType" })]
        public DateTime? NextLeakTest
        {
            get
            {
                // A null transaction list skips the calculation and returns whatever _NextLeakTest
                // already holds.
                if (RefrigerentTransactions != null)
                {
                    XRefrigerentAllocation lastLeakTest = null;
                    // On databases other than SQL Server, the null check above and this copy each
                    // read RefrigerentTransactions, so each runs its own query.
                    List<XRefrigerentAllocation> lastLeakTests = new List<XRefrigerentAllocation>(RefrigerentTransactions);
                    DateTime lastLeakTestDate = DateTime.MinValue; // lowest range date time value
                    foreach (XRefrigerentAllocation transaction in lastLeakTests)
                    {
                        // Only LeakTest entries count. The strict > keeps the first of several
                        // equal dates and ignores any entry dated DateTime.MinValue.
                        if (transaction.TransactionGroupingType == TRefrigerentAllocation.eTransactionGroupingType.LeakTest && transaction.AllocationDate > lastLeakTestDate) // Last leak test
                        {
                            lastLeakTest = transaction;
                            lastLeakTestDate = lastLeakTest.AllocationDate;
                        }
                    }

                    if (lastLeakTest != null)
                    {
                        // Example: LeakTestInterval 12 gives the same day one year after the last
                        // leak test. AddMonths moves a day missing from the target month to that
                        // month's last day, and an interval of 0 returns the test date itself.
                        _NextLeakTest = lastLeakTest.AllocationDate.AddMonths(LeakTestInterval);
                    }
                    else if (CommissioningDate.HasValue)
                    {
                        // With no leak test the commissioning date is the base; with neither,
                        // _NextLeakTest keeps its earlier value.
                        _NextLeakTest = CommissioningDate.Value.AddMonths(LeakTestInterval);
                    }
                }
                return _NextLeakTest;
            }
        }

        [GarroraReportOptions(true, false, "Warranty Period")]
        [XField("WarrantyPeriod")]
        public int WarrantyPeriod { get; private set; }

        private DateTime? _NextWarranty = null; // Date the system's warranty expires 
        [XPropertyDependency("this", new string[] { "CommissioningDate", "WarrantyPeriod" })]
        [GarroraReportOptions(true, false, "Warranty Date")]
        public DateTime? NextWarranty
        {
            get 
            {
                // Example: WarrantyPeriod 24 gives two years after commissioning. Without a
                // commissioning date the field keeps its initial null.
                if (CommissioningDate.HasValue)
                {
                    _NextWarranty = CommissioningDate.Value.AddMonths(WarrantyPeriod); 
                }
                return _NextWarranty; 
            }
        }

        [GarroraReportOptions(true, false, "Carbon Dioxide tonnes")]
        [XPropertyDependency("this", new string[] { "TotalAllocationAmount", "GWP" })]
        public decimal Co2Tonnes
        {
            //Amt(kg)/1000*GWP
            get { return TotalAllocationAmount / 1000.0m * GWP; }
        }

        /// <summary>
        /// Read straight from the database; nothing in this class ties it to Co2Tonnes.
        /// </summary>
        [XField("CarbonDioxideTonnes")]
        public decimal CarbonDioxideTonnes { get; private set; }

        [XField("CommissioningDate")]
        [GarroraReportOptions(true, false, "Commissioning Date")]
        public DateTime? CommissioningDate { get; private set; }

        private bool JobNumber_CACHED = false;
        private string _JobNumber = null;
        [XGroupable]
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.MIN, PropertyContainer.eAggregateFunctionType.MAX)]
        [XPropertyDependency(eDatabaseType.SQLServer, "JobLinkers", new string[] { "JobNumber" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers1", new string[] { "JobNumber" })]
        [XPropertyDependency(eDatabaseType.Access, "JobLinkers2", new string[] { "JobNumber" })]
        [GarroraReportOptions(true, false, "Job No")]
        public string JobNumber
        {
            get
            {
                // Cache this! It is called multiple times on the report page
                if (!JobNumber_CACHED)
                {
                    StringBuilder jobNumbers = new StringBuilder();

                    if (EffectiveJobLinkers != null)
                    {
                        foreach (XVJobLinker jobLinker in EffectiveJobLinkers)
                        {
                            if (jobLinker.JobNumber != null)
                            {
                                // Example: JobLinkers holding 101 and JobLinkers2 holding 205 give
                                // 101, then the separator, then 205. Linkers with a null JobNumber
                                // are skipped without an empty slot, and no linkers give an empty
                                // string, which is then cached.
                                jobNumbers.Append(jobNumbers.Length == 0 ? jobLinker.JobNumber.ToString() : MULTIPLE_SEPARATOR + jobLinker.JobNumber.ToString());
                            }
                        }
                    }

                    _JobNumber = jobNumbers.ToString();
                    JobNumber_CACHED = true;
                }
                return _JobNumber;
            }
        }

        [XForeignKey("VJobLinker", "ForeignTable|ForeignID", "#LITERAL_STRING#[RefrigerationSystem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers { get; private set; }
        [XForeignKey("VJobLinker1", "ForeignTable|ForeignID", "#LITERAL_STRING#[RefrigerationSystem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers1 { get; private set; }
        [XForeignKey("VJobLinker2", "ForeignTable|ForeignID", "#LITERAL_STRING#[RefrigerationSystem]|ID", eXReadOption.NONE_UseWithCare, eXJoinType.LEFT, "")]
        public List<XVJobLinker> JobLinkers2 { get; private set; }

        private bool EffectiveJobLinkers_CACHED;
        private List<XVJobLinker> _EffectiveJobLinkers;
        /// <summary>
        /// Null only when all three lists are null; otherwise a new list holding JobLinkers, then
        /// JobLinkers1, then JobLinkers2, with duplicates kept. It is cached on first read, so
        /// lists attached afterwards are not seen.
        /// </summary>
        public List<XVJobLinker> EffectiveJobLinkers
        {
            get
            {
                if (!EffectiveJobLinkers_CACHED)
                {
                    _EffectiveJobLinkers = null;
                    if (JobLinkers != null || JobLinkers1 != null || JobLinkers2 != null)
                    {
                        _EffectiveJobLinkers = new List<XVJobLinker>();
                        if (JobLinkers != null)
                            _EffectiveJobLinkers.AddRange(JobLinkers);
                        if (JobLinkers1 != null)
                            _EffectiveJobLinkers.AddRange(JobLinkers1);
                        if (JobLinkers2 != null)
                            _EffectiveJobLinkers.AddRange(JobLinkers2);
                    }
                    EffectiveJobLinkers_CACHED = true;
                }
                return _EffectiveJobLinkers;
            }
        }


        /// <summary>
        /// Matches each requested column by its database name and ignores unlisted names;
        /// LocationAddressID fills LocationAddressGrouping. Foreign-key lists and singletons are
        /// not set here but in BuildResultSpecific.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (XBase.FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "Description":
                        this.Description = XAssignValue(this.Description, dr[fi.Ordinal]);
                        break;

                    case "GWP":
                        this.GWP = XAssignValue(this.GWP, dr[fi.Ordinal]);
                        break;

                    case "InitialCharge":
                        this.InitialCharge = XAssignValue(this.InitialCharge, dr[fi.Ordinal]);
                        break;

                    case "DesignCharge":
                        this.DesignCharge = XAssignValue(this.DesignCharge, dr[fi.Ordinal]);
                        break;

                    case "RefrigerentTypeID":
                        this.RefrigerentTypeID = XAssignValue(this.RefrigerentTypeID, dr[fi.Ordinal]);
                        break;

                    case "CommissioningDate":
                        this.CommissioningDate = XAssignValue(this.CommissioningDate, dr[fi.Ordinal]);
                        break;

                    case "LeakTestInterval":
                        this.LeakTestInterval = XAssignValue(this.LeakTestInterval, dr[fi.Ordinal]);
                        break;

                    case "WarrantyPeriod":
                        this.WarrantyPeriod = XAssignValue(this.WarrantyPeriod, dr[fi.Ordinal]);
                        break;

                    case "CarbonDioxideTonnes":
                        this.CarbonDioxideTonnes = XAssignValue(this.CarbonDioxideTonnes, dr[fi.Ordinal]);
                        break;

                    case "Reference":
                        this.Reference = XAssignValue(this.Reference, dr[fi.Ordinal]);
                        break;

                    case "LocationAddressID":
                        this.LocationAddressGrouping = XAssignValue(this.LocationAddressGrouping, dr[fi.Ordinal]);
                        break;

                    case "SystemNotes":
                        this.SystemNotes = XAssignValue(this.SystemNotes, dr[fi.Ordinal]);
                        break;

                    case "PlantLocation":
                        this.PlantLocation = XAssignValue(this.PlantLocation, dr[fi.Ordinal]);
                        break;

                    case "ActionListsCompleteStored":
                        this.ActionListsCompleteStored = XAssignValue(this.ActionListsCompleteStored, dr[fi.Ordinal]);
                        break;

                }
            }
        }

        /// <summary>
        /// Every XForeignKey property declared above has exactly one call here, five singletons and
        /// six lists, each named by its property name. A foreign-key property without a call here
        /// is not read by this method.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XRefrigerentSystem, XAddress>(path, stuff, "LocationAddress");
            ReadSingleton<XRefrigerentSystem, XCompany>(path, stuff, "Company");
            ReadSingleton<XRefrigerentSystem, XCompany>(path, stuff, "Installer");
            ReadSingleton<XRefrigerentSystem, XCompany>(path, stuff, "CommissioningCompany");
            ReadSingleton<XRefrigerentSystem, XRefirgerentType>(path, stuff, "RefrigerentType");
            ReadList<XRefrigerentSystem, XRefrigerentAllocation>(path, stuff, "RefrigerentTransactions");
            ReadList<XRefrigerentSystem, XEquipment>(path, stuff, "Equipment");
            ReadList<XRefrigerentSystem, XActionList>(path, stuff, "ActionLists");
            ReadList<XRefrigerentSystem, XVJobLinker>(path, stuff, "JobLinkers");
            ReadList<XRefrigerentSystem, XVJobLinker>(path, stuff, "JobLinkers1");
            ReadList<XRefrigerentSystem, XVJobLinker>(path, stuff, "JobLinkers2");
        }


    }
}
