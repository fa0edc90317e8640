/*
 * A read-only report row for one equipment record, read from the same table as TEquipment. It
 * exposes flat text, date and money properties that reports can show, group or total.
 * LoadDataSpecific copies the row's own columns, matching by property name. BuildResultSpecific
 * attaches the joined site address, supplier company, refrigeration system, classification links
 * and job links named by the XForeignKey attributes. Every derived property only reads those
 * loaded values and falls back to an empty string or zero when a join found nothing, and its
 * XPropertyDependency attribute lists the fields and joins it reads.
 */
#pragma warning disable CS1591, CS0419
using System;
using System.Linq;
using System.Collections.Generic;
using System.Data.Common;
using Garrora.Search;
using Garrora.ReportClasses;
using Garrora.Data.X.Interfaces;
#nullable enable annotations
namespace Garrora.Data.X
{
    /// <summary>
    /// Read-only equipment record for reports: site address, supplier, refrigeration system,
    /// classifications and job totals from linked jobsheets.
    /// </summary>
    [System.ComponentModel.TypeDescriptionProvider(typeof(XClassificationTypeDescriptionProvider<Garrora.Data.X.XEquipment>))]
    public class XEquipment : XBase, IXClassifications
    {
        /// <summary>
        /// The table name comes from the metadata of TEquipment, not of this type, so both read the
        /// same table.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(Garrora.Data.TEquipment)].DatabaseTable; } }
        /// <summary>
        /// Returns the TEquipment search type, so filtering matches the table named above and the
        /// type returned by GetTBaseType.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new TEquipmentSearch();
        }
        /// <summary>
        /// Only supplies XEquipment as the type argument to the shared generic report runner; every
        /// argument is passed through unchanged, including a null cacheGuid or siteGroupings.
        /// </summary>
        public override System.Collections.IList RunReport(
            Garrora.ReportClasses.TReportTemplate report, 
            string? cacheGuid, 
            Core.eMinorFlavour minorFlavour, 
            int customerID, 
            int userID, 
            int contactID, 
            IEnumerable<int>? siteGroupings
        )
        {
            return XBase.RunReport<Garrora.Data.X.XEquipment>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }
        /// <summary>
        /// Pairs this read-only type with TEquipment, the same type whose metadata supplies the
        /// table name.
        /// </summary>
        public override System.Type GetTBaseType()
        {
            return typeof(TEquipment);
        }
        /// <summary>
        /// Fixed to Equipment, matching the XFoxyClassificationContainer attribute below and the
        /// literal used to join ClassificationLinks; all three must name the same table.
        /// </summary>
        public eClassificationTableName ClassificationTable { get { return eClassificationTableName.Equipment; } }
        /// <summary>
        /// Nothing in this class assigns the container; the dependency list names
        /// ClassificationLinks and the link and value columns the container draws on.
        /// </summary>
        [Garrora.Data.X.XFoxyClassificationContainer(eClassificationTableName.Equipment)]
        [Garrora.Data.X.XPropertyDependency("ClassificationLinks", "ClassificationThing", "Key", "ForeignID", "ForeignGrouping", "ForeignTable", "ClassificationID", "UserValueText", "UserValueNumber", "UserValueYesNo", "UserValueDateTime", "UserValueMemo_HTML", "UserValueMemo_PlainText")]
        public TClassificationContainer? ClassificationContainer { get; set; }
        /// <summary>
        /// Links are matched on ForeignID against this ID and on ForeignTable equal to the literal
        /// Equipment, so classifications of other record types with the same ID are not picked up.
        /// </summary>
        [XForeignKey("ClassificationLink", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#Equipment", eXReadOption.Active, eXJoinType.LEFT)]
        public List<Garrora.Data.X.XClassificationLink>? ClassificationLinks { get; set; }
        /// <summary>
        /// Carries the same ID column that XBase reads, under a report-friendly name and caption.
        /// </summary>
        [GarroraReportOptions(true, false, "Equipment ID")]
        [XField("ID")]
        public int EquipmentID { get; set; }
        [XField("CategoryClassificationID")]
        public int CategoryClassificationID { get; private set; }
        /// <summary>
        /// Filled from precached classifications keyed by CategoryClassificationID rather than
        /// through a join, which is why BuildResultSpecific has no read for it.
        /// </summary>
        [XPrecachedObjectProperty("CategoryClassificationID")]
        public XClassification? CategoryClassification { get; private set; }
        [GarroraReportOptions(true, true, "Category")]
        [XGroupable()]
        [XPropertyDependency("this", "CategoryClassificationID", "CategoryClassification")]
        public string? Category
        {
            get
            {
                // Null when the category classification was not found in the precache.
                return CategoryClassification?.Description;
            }
        }
        /// <summary>
        /// Loaded from its column but not used by any join here; the Address join goes through
        /// AddressGrouping instead.
        /// </summary>
        [XField("AddressID")]
        public int AddressID { get; private set; }
        [XField("AddressGrouping")]
        public int AddressGrouping { get; private set; }
        /// <summary>
        /// Joined on the address grouping with CurrentVersion true, so the current version of the
        /// site address is shown even when it is archived.
        /// </summary>
        [XForeignKey("Address", "Grouping|CurrentVersion", "AddressGrouping|#LITERAL_BOOL#{true}", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        [XPropertyDependency("this", "AddressGrouping")]
        public XAddress? Address { get; private set; }
        [GarroraReportOptions(true, false, "Company")]
        [XGroupable()]
        [XPropertyDependency("Address", "CompanyName")]
        public string CompanyName
        {
            get
            {
                // Each address-based text property returns an empty string when no address was
                // joined, so reports and grouping never see null here.
                if (Address == null)
                {
                    return "";
                }
                // An address can be joined without a company, so this second check is needed; for
                // example, a joined address whose Company is null gives an empty company name
                // rather than an exception.
                if (Address.Company == null)
                {
                    return "";
                }
                return Address.Company.DisplayName;
            }
        }
        [GarroraReportOptions(true, false, "Site Description")]
        [XGroupable()]
        [XPropertyDependency("Address", "Description")]
        public string AddressSiteDescription
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.Description;
            }
        }
        /// <summary>
        /// Unlike Site Description, this reads the one-line description plus address text and is
        /// not marked groupable.
        /// </summary>
        [GarroraReportOptions(true, false, "Site")]
        [XPropertyDependency("Address", "DescriptionAndAddressOneLine")]
        public string AddressDescription
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.DescriptionAndAddressOneLine;
            }
        }
        /// <summary>
        /// Each site address property below reads one field of the joined address and falls back to
        /// an empty string only when no address was joined; a null field on a joined address is
        /// returned unchanged.
        /// </summary>
        [GarroraReportOptions(true, false, "Site Address Line 1")]
        [XPropertyDependency("Address", "Line1")]
        public string AddressSiteLine1
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.Line1;
            }
        }
        [GarroraReportOptions(true, false, "Site Address Line 2")]
        [XPropertyDependency("Address", "Line2")]
        public string AddressSiteLine2
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.Line2;
            }
        }
        [GarroraReportOptions(true, false, "Site Address Line 3")]
        [XPropertyDependency("Address", "Line3")]
        public string AddressSiteLine3
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.Line3;
            }
        }
        [GarroraReportOptions(true, false, "Site Address Town")]
        [XPropertyDependency("Address", "Town")]
        public string AddressSiteTown
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.Town;
            }
        }
        [GarroraReportOptions(true, false, "Site Address Postcode")]
        [XPropertyDependency("Address", "Postcode")]
        public string AddressSitePostcode
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.Postcode;
            }
        }
        [GarroraReportOptions(true, false, "Site Address Country")]
        [XGroupable()]
        [XPropertyDependency("Address", "CountryCode")]
        public string AddressSiteCountry
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.CountryCode;
            }
        }
        [GarroraReportOptions(true, false, "Site Address County")]
        [XGroupable()]
        [XPropertyDependency("Address", "County")]
        public string AddressSiteCounty
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.County;
            }
        }
        [GarroraReportOptions(true, false, "Site Ref")]
        [XPropertyDependency("Address", "Reference")]
        public string AddressSiteRef
        {
            get
            {
                if (Address == null)
                {
                    return "";
                }
                return Address.Reference;
            }
        }
        [XField("SupplierCompanyID")]
        public int SupplierCompanyID { get; private set; }
        /// <summary>
        /// The join includes archived companies, so a supplier that has since been archived still
        /// shows its name.
        /// </summary>
        [XForeignKey("Company", "ID", "SupplierCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        [XPropertyDependency("SupplierCompanyID")]
        public XCompany? Supplier { get; private set; }
        /// <summary>
        /// The LEFT join leaves Supplier null when no company matches SupplierCompanyID, and the
        /// name is then an empty string.
        /// </summary>
        [GarroraReportOptions(true, false, "Supplier")]
        [XGroupable()]
        [XPropertyDependency("Supplier", "DisplayName")]
        public string SupplierName
        {
            get
            {
                if (Supplier == null)
                {
                    return "";
                }
                return Supplier.DisplayName;
            }
        }
        /// <summary>
        /// This and the following plain column properties are set only in LoadDataSpecific; their
        /// private setters keep them read-only to callers.
        /// </summary>
        [GarroraReportOptions(true, true, "Description")]
        [XGroupable()]
        [XField("Description")]
        public string? Description { get; private set; }
        [GarroraReportOptions(true, true, "Make")]
        [XField("Make")]
        [XGroupable()]
        public string? Make { get; private set; }
        [GarroraReportOptions(true, true, "Model")]
        [XField("Model")]
        [XGroupable()]
        public string? Model { get; private set; }
        [GarroraReportOptions(true, true, "Serial")]
        [XField("Serial")]
        public string? Serial { get; private set; }
        [GarroraReportOptions(true, true, "Plant Location")]
        [XField("PlantLocation")]
        [XGroupable()]
        public string? PlantLocation { get; private set; }
        /// <summary>
        /// RefNo is free text; a value that does not parse as a whole number, or is null, gives 0,
        /// for example "A12" gives 0 and "0012" gives 12.
        /// </summary>
        [GarroraReportOptions(true, false, "Ref No (as number)")]
        [XPropertyDependency("this", "RefNo")]
        public int RefNoInteger
        {
            get
            {
                int toReturn = 0;
                // The bool result is ignored because TryParse writes 0 on failure, which is the
                // wanted fallback; surrounding spaces and a sign are accepted, so " -5 " gives -5,
                // while "1,000" gives 0.
                int.TryParse(RefNo, out toReturn);
                return toReturn;
            }
        }
        [XGroupable()]
        [GarroraReportOptions(true, true, "Ref No")]
        [XField("RefNo")]
        public string? RefNo { get; private set; }
        /// <summary>
        /// The date columns are nullable, so a missing date stays null rather than turning into a
        /// default date.
        /// </summary>
        [GarroraReportOptions(true, false, "Install Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XGroupable()]
        [XField("InstallDate")]
        public DateTime? InstallDate { get; private set; }
        /// <summary>
        /// Non-nullable, so each row has a definite true or false; this flag and DecommissionedDate
        /// are loaded separately and are not checked against each other.
        /// </summary>
        [GarroraReportOptions(true, false, "Decommissioned")]
        [XGroupable()]
        [XField("Decommissioned")]
        public bool Decommissioned { get; private set; }
        [XGroupable()]
        [GarroraReportOptions(true, false, "Decommissioned Date", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("DecommissionedDate")]
        public DateTime? DecommissionedDate { get; private set; }
        [XGroupable()]
        [GarroraReportOptions(true, false, "Warranty Expiry", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("WarrantyExpiry")]
        public DateTime? WarrantyExpiry { get; private set; }
        [XGroupable()]
        [GarroraReportOptions(true, false, "Next Service Due", GarroraReportOptions.eDisplayFormat.DateOnly)]
        [XField("NextServiceDue")]
        public DateTime? NextServiceDue { get; private set; }
        /// <summary>
        /// The spelling follows the column name; the XField, the case label in LoadDataSpecific and
        /// the join key on RefrigerationSystem all use it exactly as written.
        /// </summary>
        [XField("RefrigerentSystemID")]
        public int RefrigerentSystemID { get; private set; }
        /// <summary>
        /// Only active refrigeration systems are joined, so an archived system leaves this null and
        /// its description and reference read as empty strings, unlike the address and supplier
        /// joins, which include archived rows.
        /// </summary>
        [XForeignKey("RefrigerationSystem", "ID", "RefrigerentSystemID", eXReadOption.Active, eXJoinType.LEFT)]
        public XRefrigerentSystem? RefrigerationSystem { get; private set; }
        [GarroraReportOptions(true, false, "Refrigeration System")]
        [XPropertyDependency("RefrigerationSystem", "Description")]
        public string RefrigerationSystemDescription
        {
            get
            {
                if (RefrigerationSystem != null)
                {
                    return RefrigerationSystem.Description;
                }
                return "";
            }
        }
        [GarroraReportOptions(true, false, "Refrigeration System Ref")]
        [XPropertyDependency("RefrigerationSystem", "Reference")]
        public string RefrigerationSystemReference
        {
            get
            {
                if (RefrigerationSystem != null)
                {
                    return RefrigerationSystem.Reference;
                }
                return "";
            }
        }
        [GarroraReportOptions(true, false, "Refrigeration Design Charge")]
        [XPropertyDependency("RefrigerationSystem", "DesignCharge")]
        public decimal? RefrigerationSystemDesignCharge
        {
            get
            {
                // Unlike the text properties, a missing system gives 0 rather than null; null is
                // returned only when the joined system holds no charge.
                return (RefrigerationSystem == null ? 0.0m : RefrigerationSystem.DesignCharge);
            }
        }
        /// <summary>
        /// Only links whose ForeignTable is the literal [Job] are loaded, with brackets, so links
        /// to other record types are not counted as jobsheets.
        /// </summary>
        [XForeignKey("EquipmentLink", "EquipmentID|ForeignTable", "ID|#LITERAL_STRING#[Job]", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        [XPropertyDependency("ID")]
        public List<Garrora.Data.X.XEquipmentLink>? JobEquipmentLinks { get; private set; }
        /// <summary>
        /// Counts only links whose Job was found; for example, three [Job] links where one found no
        /// job give 2, and an unloaded list gives 0.
        /// </summary>
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.SUM, PropertyContainer.eAggregateFunctionType.AVG)]
        [GarroraReportOptions(true, false, "Jobsheet Count")]
        [XPropertyDependency("JobEquipmentLinks", "JobNumber")]
        public int JobsheetCount { get { return JobEquipmentLinks?.FindAll(l => l.Job != null)?.Count ?? 0; } }
        /// <summary>
        /// Declared nullable but always returns a number: ?? 0m covers an unloaded list, and an
        /// empty or all-jobless list already sums to 0. Costs are added as stored, with no
        /// conversion step here.
        /// </summary>
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Jobsheet Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [XPropertyDependency("JobEquipmentLinks", "JobCostNativeCurrency")]
        public decimal? JobsheetCost { get { return JobEquipmentLinks?.FindAll(l => l.Job != null)?.Select(l => l.JobCostNativeCurrency)?.Sum() ?? 0m; } }
        /// <summary>
        /// Same rule as JobsheetCost over each job's total; for example, links with totals 100 and
        /// 250 plus one with no Job give 350.
        /// </summary>
        [XAggregateFuntion(PropertyContainer.eAggregateFunctionType.SUM)]
        [GarroraReportOptions(true, false, "Jobsheet Total", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum)]
        [XPropertyDependency("JobEquipmentLinks", "JobTotalNativeCurrency")]
        public decimal? JobsheetTotal { get { return JobEquipmentLinks?.FindAll(l => l.Job != null)?.Select(l => l.JobTotalNativeCurrency)?.Sum() ?? 0m; } }
        /// <summary>
        /// Each name here must match the property behind its foreign key; the related properties
        /// stay null or empty if the read is left out.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Collection properties go through ReadList and single references through
            // ReadSingleton, matching each property's declared type.
            this.ReadList<Garrora.Data.X.XEquipment, Garrora.Data.X.XClassificationLink>(path, stuff, "ClassificationLinks");
            this.ReadSingleton<Garrora.Data.X.XEquipment, Garrora.Data.X.XRefrigerentSystem>(path, stuff, "RefrigerationSystem");
            this.ReadSingleton<XEquipment, XAddress>(path, stuff, "Address");
            this.ReadSingleton<Garrora.Data.X.XEquipment, Garrora.Data.X.XCompany>(path, stuff, "Supplier");
            this.ReadList<Garrora.Data.X.XEquipment, Garrora.Data.X.XEquipmentLink>(path, stuff, "JobEquipmentLinks");
        }
        /// <summary>
        /// Walks only the fields XBase passes beyond its own, matching on property name rather than
        /// column name; names not listed are ignored. Each case passes the property's current value
        /// as the first argument, and that argument's type decides what XAssignValue returns for
        /// the value at the field's ordinal.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<Garrora.Data.X.XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (Garrora.Data.X.XBase.FieldItem fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "EquipmentID":
                        // The current ID is passed as the existing value, so the column read under
                        // the EquipmentID name is assigned through the same type as ID.
                        EquipmentID = Garrora.Data.X.XBase.XAssignValue(this.ID, dr[fieldItem.Ordinal]);
                        break;
                    case "AddressID":
                        AddressID = Garrora.Data.X.XBase.XAssignValue(this.AddressID, dr[fieldItem.Ordinal]);
                        break;
                    case "CategoryClassificationID":
                        CategoryClassificationID = Garrora.Data.X.XBase.XAssignValue(this.CategoryClassificationID, dr[fieldItem.Ordinal]);
                        break;
                    case "AddressGrouping":
                        AddressGrouping = Garrora.Data.X.XBase.XAssignValue(this.AddressGrouping, dr[fieldItem.Ordinal]);
                        break;
                    case "SupplierCompanyID":
                        SupplierCompanyID = Garrora.Data.X.XBase.XAssignValue(this.SupplierCompanyID, dr[fieldItem.Ordinal]);
                        break;
                    case "Description":
                        Description = Garrora.Data.X.XBase.XAssignValue(this.Description, dr[fieldItem.Ordinal]);
                        break;
                    case "Make":
                        Make = Garrora.Data.X.XBase.XAssignValue(this.Make, dr[fieldItem.Ordinal]);
                        break;
                    case "Model":
                        Model = Garrora.Data.X.XBase.XAssignValue(this.Model, dr[fieldItem.Ordinal]);
                        break;
                    case "Serial":
                        Serial = Garrora.Data.X.XBase.XAssignValue(this.Serial, dr[fieldItem.Ordinal]);
                        break;
                    case "RefNo":
                        RefNo = Garrora.Data.X.XBase.XAssignValue(this.RefNo, dr[fieldItem.Ordinal]);
                        break;
                    case "InstallDate":
                        // The ! on a nullable date only quiets compiler null warnings; at run time
                        // the nullable value is passed unchanged.
                        InstallDate = Garrora.Data.X.XBase.XAssignValue(this.InstallDate!, dr[fieldItem.Ordinal]);
                        break;
                    case "Decommissioned":
                        Decommissioned = Garrora.Data.X.XBase.XAssignValue(this.Decommissioned, dr[fieldItem.Ordinal]);
                        break;
                    case "DecommissionedDate":
                        DecommissionedDate = Garrora.Data.X.XBase.XAssignValue(this.DecommissionedDate!, dr[fieldItem.Ordinal]);
                        break;
                    case "WarrantyExpiry":
                        WarrantyExpiry = Garrora.Data.X.XBase.XAssignValue(this.WarrantyExpiry!, dr[fieldItem.Ordinal]);
                        break;
                    case "NextServiceDue":
                        NextServiceDue = Garrora.Data.X.XBase.XAssignValue(this.NextServiceDue!, dr[fieldItem.Ordinal]);
                        break;
                    case "PlantLocation":
                        PlantLocation = Garrora.Data.X.XBase.XAssignValue(this.PlantLocation, dr[fieldItem.Ordinal]);
                        break;
                    // The case label must use the property's spelling, which differs from that of
                    // the RefrigerationSystem property it keys.
                    case "RefrigerentSystemID":
                        RefrigerentSystemID = Garrora.Data.X.XBase.XAssignValue(this.RefrigerentSystemID, dr[fieldItem.Ordinal]);
                        break;
                }
            }
        }
    }
}
