/*
 * Maps one vehicle row onto a read-only object used by lists and reports. LoadDataSpecific copies
 * the row's columns into private-set properties by matching each field item's name, and
 * BuildResultSpecific then reads the assigned Contact. The description getters turn the three
 * pre-cached classifications and the contact into display text, falling back to empty strings when
 * a related object is missing. RunReport forwards to the generic base version typed as XVehicle.
 * Every stored property has a private setter, so its value comes only from the load path.
 */
using Garrora.ReportClasses;
using Garrora.Search;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Common;

namespace Garrora.Data.X
{
    public class XVehicle : XBase
    {
        /// <summary>
        /// The table name comes from the metadata registered for TVehicle.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TVehicle)].DatabaseTable; } }

        /// <summary>
        /// Each call returns a new TVehicleSearch instance.
        /// </summary>
        public override TSearch GetSearchObject() { return new TVehicleSearch(); }
        /// <summary>
        /// Overrides the base value with a fixed pipe-separated string of four parts.
        /// </summary>
        public override string GetSearchIDFieldName { get { return "ID|(int)|Vehicle|ID"; } }

        /// <summary>
        /// Passes every argument through unchanged to the generic RunReport with XVehicle as its
        /// type argument.
        /// </summary>
        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings) { return RunReport<XVehicle>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings); }
        #region Fields
        /// <summary>
        /// Registration, Make and Model are plain string columns; VehicleDescription near the end
        /// combines them.
        /// </summary>
        [GarroraReportOptions(true, true, "Registration")]
        [XField("Registration")]
        public string Registration { get; private set; }

        [GarroraReportOptions(true, true, "Make")]
        [XField("Make")]
        public string Make { get; private set; }

        [GarroraReportOptions(true, true, "Model")]
        [XField("Model")]
        public string Model { get; private set; }

        /// <summary>
        /// Date columns are nullable DateTime, so a date can be absent. The integer and boolean
        /// columns are non-nullable and have no separate missing state in this class.
        /// </summary>
        [GarroraReportOptions(true, false, "First Registration Date")]
        [XField("FirstRegistrationDate")]
        public DateTime? FirstRegistrationDate { get; private set; }

        [GarroraReportOptions(true, false, "Doors")]
        [XField("Doors")]
        public int Doors { get; private set; }

        [GarroraReportOptions(true, false, "Purchase Mileage")]
        [XField("PurchaseMileage")]
        public int PurchaseMileage { get; private set; }

        [GarroraReportOptions(true, false, "Purchase Date")]
        [XField("PurchaseDate")]
        public DateTime? PurchaseDate { get; private set; }

        /// <summary>
        /// Declared with money formatting and a Sum summary; P11dValue below is declared the same
        /// way.
        /// </summary>
        [GarroraReportOptions(true, false, "Purchase Cost", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XField("PurchaseCost")]
        public decimal PurchaseCost { get; private set; }

        [GarroraReportOptions(true, false, "P11d Value", GarroraReportOptions.eDisplayFormat.Money, GarroraReportOptions.eSummaryType.Sum, GarroraReportOptions.eUsage.ListsAndReports, GarroraReportOptions.eAlignment.Default)]
        [XField("P11dValue")]
        public decimal P11dValue { get; private set; }

        /// <summary>
        /// The property is named DocumnentRef while its column is DocumentRef; the XField name and
        /// the switch case in LoadDataSpecific both use the column spelling.
        /// </summary>
        [GarroraReportOptions(true, false, "Document Ref")]
        [XField("DocumentRef")]
        public string DocumnentRef { get; private set; }

        [GarroraReportOptions(true, false, "Colour")]
        [XField("Colour")]
        public string Colour { get; private set; }

        [GarroraReportOptions(true, false, "Tyre Details")]
        [XField("TyreDetails")]
        public string TyreDetails { get; private set; }

        [GarroraReportOptions(true, false, "Tax Class")]
        [XField("TaxClass")]
        public string TaxClass { get; private set; }

        [GarroraReportOptions(true, false, "Asset No")]
        [XField("AssetNo")]
        public string AssetNo { get; private set; }

        /// <summary>
        /// TaxPeriod and InsurancePeriod are plain integers. Nothing in this class combines them
        /// with LastTaxDate or LastInsuranceRenewal, and the due dates are read as their own
        /// columns.
        /// </summary>
        [GarroraReportOptions(true, false, "Tax Period")]
        [XField("TaxPeriod")]
        public int TaxPeriod { get; private set; }

        [GarroraReportOptions(true, false, "Last Tax Date")]
        [XField("LastTaxDate")]
        public DateTime? LastTaxDate { get; private set; }

        [GarroraReportOptions(true, false, "Engine Capacity")]
        [XField("EngineCapacity")]
        public string EngineCapacity { get; private set; }

        [GarroraReportOptions(true, false, "Engine Number")]
        [XField("EngineNumber")]
        public string EngineNumber { get; private set; }

        [GarroraReportOptions(true, false, "VIN")]
        [XField("VIN")]
        public string VIN { get; private set; }

        [GarroraReportOptions(true, false, "CO2")]
        [XField("CO2")]
        public string CO2 { get; private set; }

        [GarroraReportOptions(true, false, "Key No")]
        [XField("KeyNo")]
        public string KeyNo { get; private set; }

        [GarroraReportOptions(true, false, "Radio Code")]
        [XField("RadioCode")]
        public string RadioCode { get; private set; }

        /// <summary>
        /// The four due dates are stored columns, each paired further down with an enable flag, a
        /// reminder day count and a reminder time.
        /// </summary>
        [GarroraReportOptions(true, false, "MOT Due")]
        [XField("MOTDue")]
        public DateTime? MOTDue { get; private set; }

        [GarroraReportOptions(true, false, "Insurance Due")]
        [XField("InsuranceDue")]
        public DateTime? InsuranceDue { get; private set; }

        [GarroraReportOptions(true, false, "Service Due")]
        [XField("ServiceDue")]
        public DateTime? ServiceDue { get; private set; }

        [GarroraReportOptions(true, false, "Tax Due")]
        [XField("TaxDue")]
        public DateTime? TaxDue { get; private set; }

        [GarroraReportOptions(true, false, "Insurance Period")]
        [XField("InsurancePeriod")]
        public int InsurancePeriod { get; private set; }

        [GarroraReportOptions(true, false, "Last Insurance Renewal")]
        [XField("LastInsuranceRenewal")]
        public DateTime? LastInsuranceRenewal { get; private set; }

        [GarroraReportOptions(true, false, "Mech Warranty Expires")]
        [XField("MechWarrantyExpires")]
        public DateTime? MechWarrantyExpires { get; private set; }

        [GarroraReportOptions(true, false, "Body Warranty Expires")]
        [XField("BodyWarrantyExpires")]
        public DateTime? BodyWarrantyExpires { get; private set; }

        [GarroraReportOptions(true, false, "Next Service Mileage")]
        [XField("NextServiceMileage")]
        public int NextServiceMileage { get; private set; }

        /// <summary>
        /// Sold and RetiredOrScrapped are each stored next to their own nullable date, and each
        /// flag and its date are separate columns loaded independently.
        /// </summary>
        [GarroraReportOptions(true, false, "Sold")]
        [XField("Sold")]
        public bool Sold { get; private set; }

        [GarroraReportOptions(true, false, "Sold Date")]
        [XField("SoldDate")]
        public DateTime? SoldDate { get; private set; }

        [GarroraReportOptions(true, false, "Retired Or Scrapped Date")]
        [XField("RetiredScrappedDate")]
        public DateTime? RetiredScrappedDate { get; private set; }

        [GarroraReportOptions(true, false, "Retired Or Scrapped")]
        [XField("RetiredOrScrapped")]
        public bool RetiredOrScrapped { get; private set; }

        /// <summary>
        /// The reminder settings come in four sets, for MOT, insurance, tax and service: an on flag
        /// here, plus a day count and a time below.
        /// </summary>
        [GarroraReportOptions(true, false, "MOT Reminder ON")]
        [XField("EnableMOTReminder")]
        public bool EnableMOTReminder { get; private set; }

        [GarroraReportOptions(true, false, "Insurance Reminder ON")]
        [XField("EnableInsuranceReminder")]
        public bool EnableInsuranceReminder { get; private set; }

        [GarroraReportOptions(true, false, "Tax Reminder ON")]
        [XField("EnableTaxReminder")]
        public bool EnableTaxReminder { get; private set; }

        [GarroraReportOptions(true, false, "Service Reminder ON")]
        [XField("EnableServiceReminder")]
        public bool EnableServiceReminder { get; private set; }

        [GarroraReportOptions(true, false, "MOT Reminder Days")]
        [XField("MOTReminderDays")]
        public int MOTReminderDays { get; private set; }

        [GarroraReportOptions(true, false, "Insurance Reminder Days")]
        [XField("InsuranceReminderDays")]
        public int InsuranceReminderDays { get; private set; }

        [GarroraReportOptions(true, false, "Tax Reminder Days")]
        [XField("TaxReminderDays")]
        public int TaxReminderDays { get; private set; }

        [GarroraReportOptions(true, false, "Service Reminder Days")]
        [XField("ServiceReminderDays")]
        public int ServiceReminderDays { get; private set; }

        /// <summary>
        /// Held as a nullable DateTime but declared with the TimeOnly display format in its report
        /// options.
        /// </summary>
        [GarroraReportOptions(true, false, "MOT Reminder Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [XField("MOTReminderTime")]
        public DateTime? MOTReminderTime { get; private set; }

        [GarroraReportOptions(true, false, "Insurance Reminder Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [XField("InsuranceReminderTime")]
        public DateTime? InsuranceReminderTime { get; private set; }

        [GarroraReportOptions(true, false, "Tax Reminder Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [XField("TaxReminderTime")]
        public DateTime? TaxReminderTime { get; private set; }

        [GarroraReportOptions(true, false, "Service Reminder Time", GarroraReportOptions.eDisplayFormat.TimeOnly)]
        [XField("ServiceReminderTime")]
        public DateTime? ServiceReminderTime { get; private set; }
        #endregion

        /// <summary>
        /// Returns an empty string when Contact is null, which is the case until
        /// BuildResultSpecific has filled Contact.
        /// </summary>
        [GarroraReportOptions(true, false, "Staff Member")]
        [XPropertyDependency("Contact", "FullName")]
        public string ContactName { get { return Contact != null ? Contact.FullName : ""; } }

        /// <summary>
        /// Declared as a LEFT join from ContactID to Contact.ID that reads active and archived
        /// contacts. The property name Contact is the string BuildResultSpecific passes to
        /// ReadSingleton.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact Contact { get; private set; }

        #region Pre-cached
        /// <summary>
        /// Each pre-cached classification names an ID field declared in the Foreign Key IDs region
        /// below, which LoadDataSpecific fills from the row.
        /// </summary>
        [XPrecachedObjectProperty("VehicleTypeClassificationID", "")]
        public XClassification VehicleTypeClassification { get; private set; }

        [XPrecachedObjectProperty("FuelTypeClassificationID", "")]
        public XClassification FuelTypeClassification { get; private set; }

        [XPrecachedObjectProperty("PurchaseTypeClassificationID", "")]
        public XClassification PurchaseTypeClassification { get; private set; }
        #endregion

        #region Foreign Keys as strings
        /// <summary>
        /// Returns the classification's Description, or an empty string when it was not resolved;
        /// the fuel and purchase type getters follow the same rule.
        /// </summary>
        [GarroraReportOptions(true, false, "Vehicle Type")]
        [XPropertyDependency("this", "VehicleTypeClassificationID", "VehicleTypeClassification")]
        public string VehicleTypeDescription { get { return VehicleTypeClassification != null ? VehicleTypeClassification.Description : ""; } }

        [GarroraReportOptions(true, false, "Fuel Type")]
        [XPropertyDependency("this", "FuelTypeClassificationID", "FuelTypeClassification")]
        public string FuelTypeDescription { get { return FuelTypeClassification != null ? FuelTypeClassification.Description : ""; } }

        [GarroraReportOptions(true, false, "Purchase Type")]
        [XPropertyDependency("this", "PurchaseTypeClassificationID", "PurchaseTypeClassification")]
        public string PurchaseTypeDescription { get { return PurchaseTypeClassification != null ? PurchaseTypeClassification.Description : ""; } }
        #endregion

        #region Foreign Key IDs
        /// <summary>
        /// These IDs are loaded in the first block of the LoadDataSpecific switch, and they are the
        /// fields the pre-cached classifications above are resolved from.
        /// </summary>
        [XField("VehicleTypeClassificationID")]
        public int VehicleTypeClassificationID { get; private set; }

        [XField("FuelTypeClassificationID")]
        public int FuelTypeClassificationID { get; private set; }

        [XField("PurchaseTypeClassificationID")]
        public int PurchaseTypeClassificationID { get; private set; }
        #endregion

        /// <summary>
        /// Formats as the registration, a dash, then make and model; for example R1, M and Q give
        /// "R1 - M Q". A null Make or Model is formatted as empty, leaving a double space or a
        /// trailing space.
        /// </summary>
        [XPropertyDependency("this", "Registration", "Make", "Model")]
        public string VehicleDescription { get { return string.Format("{0} - {1} {2}", Registration, Make, Model); } }

        #region X methods
        /// <summary>
        /// Only the Contact singleton is read after the main row; the classification properties are
        /// not read here. The string must match the property name Contact exactly.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XVehicle, XContact>(path, stuff, "Contact", true);
        }

        /// <summary>
        /// Walks the field items and copies each recognised column into its property, using the
        /// item's ordinal to read the reader value, and XAssignValue also receives the property's
        /// current value. Unrecognised names hit default and change nothing. Because matching is by
        /// name, the case order need not follow the declaration order.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    #region Foreign keys
                    // The classification IDs are handled first; the pre-cached classification
                    // properties name these fields.
                    case "VehicleTypeClassificationID":
                        VehicleTypeClassificationID = XAssignValue(VehicleTypeClassificationID, dr[item.Ordinal]);
                        break;
                    case "FuelTypeClassificationID":
                        FuelTypeClassificationID = XAssignValue(FuelTypeClassificationID, dr[item.Ordinal]);
                        break;
                    case "PurchaseTypeClassificationID":
                        PurchaseTypeClassificationID = XAssignValue(PurchaseTypeClassificationID, dr[item.Ordinal]);
                        break;
                    #endregion
                    case "Registration":
                        Registration = XAssignValue(Registration, dr[item.Ordinal]);
                        break;
                    case "Make":
                        Make = XAssignValue(Make, dr[item.Ordinal]);
                        break;
                    case "Model":
                        Model = XAssignValue(Model, dr[item.Ordinal]);
                        break;
                    case "FirstRegistrationDate":
                        FirstRegistrationDate = XAssignValue(FirstRegistrationDate, dr[item.Ordinal]);
                        break;
                    case "Doors":
                        Doors = XAssignValue(Doors, dr[item.Ordinal]);
                        break;
                    case "PurchaseMileage":
                        PurchaseMileage = XAssignValue(PurchaseMileage, dr[item.Ordinal]);
                        break;
                    case "PurchaseDate":
                        PurchaseDate = XAssignValue(PurchaseDate, dr[item.Ordinal]);
                        break;
                    case "PurchaseCost":
                        PurchaseCost = XAssignValue(PurchaseCost, dr[item.Ordinal]);
                        break;
                    case "P11dValue":
                        P11dValue = XAssignValue(P11dValue, dr[item.Ordinal]);
                        break;
                    // Case labels follow the XField column names, which is why this one reads
                    // DocumentRef while the property is DocumnentRef.
                    case "DocumentRef":
                        DocumnentRef = XAssignValue(DocumnentRef, dr[item.Ordinal]);
                        break;
                    case "Colour":
                        Colour = XAssignValue(Colour, dr[item.Ordinal]);
                        break;
                    case "TyreDetails":
                        TyreDetails = XAssignValue(TyreDetails, dr[item.Ordinal]);
                        break;
                    case "TaxClass":
                        TaxClass = XAssignValue(TaxClass, dr[item.Ordinal]);
                        break;
                    case "AssetNo":
                        AssetNo = XAssignValue(AssetNo, dr[item.Ordinal]);
                        break;
                    case "TaxPeriod":
                        TaxPeriod = XAssignValue(TaxPeriod, dr[item.Ordinal]);
                        break;
                    case "LastTaxDate":
                        LastTaxDate = XAssignValue(LastTaxDate, dr[item.Ordinal]);
                        break;
                    case "EngineCapacity":
                        EngineCapacity = XAssignValue(EngineCapacity, dr[item.Ordinal]);
                        break;
                    case "EngineNumber":
                        EngineNumber = XAssignValue(EngineNumber, dr[item.Ordinal]);
                        break;
                    case "VIN":
                        VIN = XAssignValue(VIN, dr[item.Ordinal]);
                        break;
                    case "CO2":
                        CO2 = XAssignValue(CO2, dr[item.Ordinal]);
                        break;
                    case "KeyNo":
                        KeyNo = XAssignValue(KeyNo, dr[item.Ordinal]);
                        break;
                    case "RadioCode":
                        RadioCode = XAssignValue(RadioCode, dr[item.Ordinal]);
                        break;
                    // Each nullable date property is passed to XAssignValue the same way as the
                    // non-nullable ones; the loop does no separate null handling of its own.
                    case "MOTDue":
                        MOTDue = XAssignValue(MOTDue, dr[item.Ordinal]);
                        break;
                    case "InsuranceDue":
                        InsuranceDue = XAssignValue(InsuranceDue, dr[item.Ordinal]);
                        break;
                    case "ServiceDue":
                        ServiceDue = XAssignValue(ServiceDue, dr[item.Ordinal]);
                        break;
                    case "TaxDue":
                        TaxDue = XAssignValue(TaxDue, dr[item.Ordinal]);
                        break;
                    case "InsurancePeriod":
                        InsurancePeriod = XAssignValue(InsurancePeriod, dr[item.Ordinal]);
                        break;
                    case "LastInsuranceRenewal":
                        LastInsuranceRenewal = XAssignValue(LastInsuranceRenewal, dr[item.Ordinal]);
                        break;
                    case "MechWarrantyExpires":
                        MechWarrantyExpires = XAssignValue(MechWarrantyExpires, dr[item.Ordinal]);
                        break;
                    case "BodyWarrantyExpires":
                        BodyWarrantyExpires = XAssignValue(BodyWarrantyExpires, dr[item.Ordinal]);
                        break;
                    case "NextServiceMileage":
                        NextServiceMileage = XAssignValue(NextServiceMileage, dr[item.Ordinal]);
                        break;
                    case "Sold":
                        Sold = XAssignValue(Sold, dr[item.Ordinal]);
                        break;
                    case "SoldDate":
                        SoldDate = XAssignValue(SoldDate, dr[item.Ordinal]);
                        break;
                    // RetiredOrScrapped is matched here before RetiredScrappedDate, the reverse of
                    // their declaration order, which has no effect because each case is chosen by
                    // name.
                    case "RetiredOrScrapped":
                        RetiredOrScrapped = XAssignValue(RetiredOrScrapped, dr[item.Ordinal]);
                        break;
                    case "RetiredScrappedDate":
                        RetiredScrappedDate = XAssignValue(RetiredScrappedDate, dr[item.Ordinal]);
                        break;
                    // The reminder flags, day counts and times follow as three groups of four, one
                    // each for MOT, insurance, tax and service.
                    case "EnableMOTReminder":
                        EnableMOTReminder = XAssignValue(EnableMOTReminder, dr[item.Ordinal]);
                        break;
                    case "EnableInsuranceReminder":
                        EnableInsuranceReminder = XAssignValue(EnableInsuranceReminder, dr[item.Ordinal]);
                        break;
                    case "EnableTaxReminder":
                        EnableTaxReminder = XAssignValue(EnableTaxReminder, dr[item.Ordinal]);
                        break;
                    case "EnableServiceReminder":
                        EnableServiceReminder = XAssignValue(EnableServiceReminder, dr[item.Ordinal]);
                        break;
                    case "MOTReminderDays":
                        MOTReminderDays = XAssignValue(MOTReminderDays, dr[item.Ordinal]);
                        break;
                    case "InsuranceReminderDays":
                        InsuranceReminderDays = XAssignValue(InsuranceReminderDays, dr[item.Ordinal]);
                        break;
                    case "TaxReminderDays":
                        TaxReminderDays = XAssignValue(TaxReminderDays, dr[item.Ordinal]);
                        break;
                    case "ServiceReminderDays":
                        ServiceReminderDays = XAssignValue(ServiceReminderDays, dr[item.Ordinal]);
                        break;
                    // The reminder times are loaded into nullable DateTime properties; showing
                    // only the time comes from their report options, not from anything done here.
                    case "MOTReminderTime":
                        MOTReminderTime = XAssignValue(MOTReminderTime, dr[item.Ordinal]);
                        break;
                    case "InsuranceReminderTime":
                        InsuranceReminderTime = XAssignValue(InsuranceReminderTime, dr[item.Ordinal]);
                        break;
                    case "TaxReminderTime":
                        TaxReminderTime = XAssignValue(TaxReminderTime, dr[item.Ordinal]);
                        break;
                    case "ServiceReminderTime":
                        ServiceReminderTime = XAssignValue(ServiceReminderTime, dr[item.Ordinal]);
                        break;
                    // Any other field name, such as a column this class has no property for, is
                    // ignored without error.
                    default:
                        break;
                }
            }
        }
        #endregion
    }
}
