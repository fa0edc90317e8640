/*
 * Represents one cylinder as a mostly read-only record. LoadDataSpecific copies the plain columns
 * from a data reader by field name, and BuildResultSpecific then fills the allocation list,
 * consignment note, refrigerant type, site and vehicle. The computed report properties (location
 * text, return state, refrigerant summary, fill level and colour) read only those loaded members.
 * Until or unless the related objects are present, they report an empty string, zero, false or a
 * fallback colour. Most setters are private, so values come from the load path rather than from
 * callers; Description is the exception.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Garrora.Search;
using System.Data.Common;
using System.Drawing;
using Garrora.Interfaces;

namespace Garrora.Data.X
{
    /// <summary>
    /// Cylinder record read through the X data layer; related vehicle, site, consignment note,
    /// refrigerant type and allocations are filled by BuildResultSpecific, so any of them may be
    /// null.
    /// </summary>
    public class XCylinder : XBase
    {
        /// <summary>
        /// Forwards to the inherited SetId, giving callers outside the class hierarchy a way to
        /// assign the identifier.
        /// </summary>
        public void SetID(int id)
        {
            SetId(id);
        }

        /// <summary>
        /// The table name is looked up from the metadata registered for TCylinder, so this record
        /// reads the same table that TCylinder is mapped to.
        /// </summary>
        protected override string GetDatabaseTableName
        {
            get { return TConst.ObjectMetadata[typeof(TCylinder)].DatabaseTable; }
        }

        #region Location
        /// <summary>
        /// The vehicle is matched on its ID against this record's VehicleID column, and archived
        /// vehicles are read too, so a cylinder still shows a location on an archived vehicle.
        /// </summary>
        [XForeignKey("Vehicle", "ID", "VehicleID", eXReadOption.ActiveAndArchived)]
        public XVehicle LocationVehicle { get; private set; }

        /// <summary>
        /// The site is joined through two paired keys: the address Grouping against SiteGroupingID,
        /// and CurrentVersion against a literal true. Only the current version of the grouped
        /// address is therefore picked up.
        /// </summary>
        [XForeignKey("Address", "Grouping|CurrentVersion", "SiteGroupingID|#LITERAL_BOOL#{true}", eXReadOption.ActiveAndArchived)]
        public XAddress LocationSite { get; private set; }

        /// <summary>
        /// The dependency attributes name the vehicle and site fields the getter reads, so those
        /// fields must be loaded for the text to be complete.
        /// </summary>
        [GarroraReportOptions(true, true, "Location")]
        [XPropertyDependency("LocationVehicle", new string[] { "Registration", "Make", "Model" })]
        [XPropertyDependency("LocationSite", new string[] { "AddressOneLine" })]
        public string LocationDescription
        {
            get
            {
                // A site location takes precedence over a vehicle; with neither set the
                // description is empty.
                if (LocationSite != null)
                {
                    return LocationSite.AddressOneLine;
                } 
                else if (LocationVehicle != null)
                {
                    StringBuilder sb = new StringBuilder();

                    // Brackets are added only when make or model exists, so a vehicle with neither
                    // shows just its registration.
                    if ((!string.IsNullOrEmpty(LocationVehicle.Make)) || (!string.IsNullOrEmpty(LocationVehicle.Model)))
                    {
                        if (!string.IsNullOrEmpty(LocationVehicle.Make))
                        {
                            sb.Append(LocationVehicle.Make);
                        }
                        if (!string.IsNullOrEmpty(LocationVehicle.Model))
                        {
                            // Example: make "Ford", model "Transit", registration "AB12" gives
                            // "AB12 (Ford Transit)".
                            sb.Append((sb.Length == 0)?LocationVehicle.Model:" " + LocationVehicle.Model);
                        }
                        // Inserting " (" at index 0 puts it before whatever make and model text
                        // was appended. For example, a model of "Transit" with no make becomes "
                        // (Transit)" before the closing bracket.
                        sb.Insert(0, " (");
                        sb.Append(")");
                    }
                    
                    // Registration is inserted last at position 0, ahead of the bracketed make and
                    // model built above.
                    sb.Insert(0, LocationVehicle.Registration);

                    return sb.ToString();
                }
                else
                {
                    return string.Empty;
                }

            }
        }

        /// <summary>
        /// This is the raw key column. ConsignmentNote below is joined on it with the Active read
        /// option, unlike the location keys, which also allow archived records.
        /// </summary>
        [XField("ConsignmentNoteID")]
        public int ConsignmentNoteID { get; private set; }

        [XForeignKey("ConsignmentNote", "ID", "ConsignmentNoteID", eXReadOption.Active)]
        public XConsignmentNote ConsignmentNote { get; private set; }

        /// <summary>
        /// Returns an empty string when no note is loaded, so a report gets a blank value instead
        /// of null.
        /// </summary>
        [GarroraReportOptions(true, false, "Consignement Note Code")]
        [XPropertyDependency("ConsignmentNote", new string[] { "ConsignmentCode" })]
        public string ConsignmentNoteConsignmentCode
        {
            get
            {
                if (ConsignmentNote != null)
                {
                    return ConsignmentNote.ConsignmentCode;
                }
                return "";
            }
        }

        #endregion

        #region Details

        [GarroraReportOptions(true, false, "Description")]
        [XField("Description")]
        public string Description { get; set; }

        [GarroraReportOptions(true, false, "Serial Number")]
        [XField("SerialNumber")]
        public string SerialNumber { get; private set; }

        [GarroraReportOptions(true, false, "Capacity (kg)")]
        [XField("CapacityKG")]
        public decimal Capacity { get; private set; }

        [GarroraReportOptions(true, false, "Tare (kg)")]
        [XField("Tare")]
        public decimal Tare { get; private set; }

        [GarroraReportOptions(true, false, "Initial Charge (kg)")]
        [XField("InitialCharge")]
        public decimal InitialCharge { get; private set; }

        [GarroraReportOptions(true, false, "Purchase Date")]
        [XField("SupplyDate")]
        public DateTime? SupplyDate { get; private set; }

        /// <summary>
        /// Not a stored column: the return date is the date the consignment note was added, and it
        /// is null when no note is loaded.
        /// </summary>
        [GarroraReportOptions(true, false, "Return Date")]
        [XPropertyDependency("ConsignmentNote", new string[] { "DateAdded" })]
        public DateTime? ReturnDate
        {
            get
            {
                if (ConsignmentNote != null)
                {
                    return ConsignmentNote.DateAdded;
                }
                return null;
            }
        }

        /// <summary>
        /// A cylinder counts as returned whenever a consignment note is loaded, regardless of its
        /// date.
        /// </summary>
        [GarroraReportOptions(true, false, "Returned")]
        [XPropertyDependency("ConsignmentNote", new string[] { "DateAdded" })]
        public bool Returned
        {
            get
            {
                if (ConsignmentNote != null)
                {
                    return true;
                }
                return false;
            }
        }

        [GarroraReportOptions(true, false, "Rental Start Date")]
        [XField("RentalStartDate")]
        public DateTime? RentalStartDate { get; private set; }

        [GarroraReportOptions(true, false, "Rental End Date")]
        [XField("RentalEndDate")]
        public DateTime? RentalEndDate { get; private set; }

        #region Refrigerant Info

        /// <summary>
        /// Built from the allocation list rather than the default refrigerant type. It therefore
        /// names what the allocations record, which can differ from the Refrigerant property below.
        /// </summary>
        [GarroraReportOptions(true, true, "Refrigerant")]
        [XPropertyDependency("RefrigerentTransactions", new string[] { "RefrigerentTypeID", "RefrigerentTypeDescription", "Amount" })]
        public string RefrigerantContentsString
        {
            get
            {
                // A null list means allocations were not loaded. An empty list still reaches the
                // helper, and the loop then produces an empty string. ConvertAll only hands the
                // list over as the interface type the helper takes.
                if (RefrigerentTransactions == null) return string.Empty;

                // Only the keys of the grouped result are listed; amounts per refrigerant are not
                // shown here.
                Dictionary<string, TCylinder.RefInfo> resultDict = TCylinder.GetTransactionRefrigerantInfo(RefrigerentTransactions.ConvertAll<IRefrigerentAllocation>(o => o));

                StringBuilder sb = new StringBuilder();
                foreach(KeyValuePair<string, TCylinder.RefInfo> kvp in resultDict)
                {
                    // The separator goes between entries only, so a single refrigerant produces no
                    // separator.
                    if (sb.Length > 0) { sb.Append(MULTIPLE_SEPARATOR); }
                    sb.Append(kvp.Key);
                }

                return sb.ToString();
            }
            
        }

        /// <summary>
        /// The colour is held on the refrigerant type as a packed ARGB integer and unpacked with
        /// Color.FromArgb(int).
        /// </summary>
        [GarroraReportOptions(true, false, "Refrigerent Colour")]
        [XPropertyDependency("RefrigerentType", new string[] { "Description", "Colour", "GWP" })]
        public Color RefrigerentColour
        {
            get
            {
                if (RefrigerentType != null)
                {
                    return Color.FromArgb(RefrigerentType.Colour);
                }

                // Fallback colour used when no refrigerant type is loaded.
                return Color.FromArgb(255, 150, 165, 172);
            }
        }

        /// <summary>
        /// Joined on the refrigerant type ID against RefrigerantID with archived types included, so
        /// a cylinder whose default refrigerant was archived still shows its name and colour.
        /// </summary>
        [XForeignKey("RefrigerentType", "ID", "RefrigerantID", eXReadOption.ActiveAndArchived)]
        public XRefirgerentType RefrigerentType { get; private set; }

        [XField("RefrigerantID")]
        public int RefrigerantID { get; private set; }

        
        [GarroraReportOptions(true, true, "Default Refrigerant")]
        [XPropertyDependency("RefrigerentType", new string[] { "Description", "Colour", "GWP" })]
        public string Refrigerant 
        {
            get
            {
                // The description is computed once per instance and then reused; later changes to
                // RefrigerentType will not be reflected.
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
        /// <summary>
        /// Backing state for Refrigerant. _Refrigerant stays null until the first read sets it to
        /// the description or to an empty string. If Refrigerant is read before BuildResultSpecific
        /// has loaded RefrigerentType, the empty string is what stays.
        /// </summary>
        private bool Refrigerant_CACHED = false;
        private string _Refrigerant = null;

        /// <summary>
        /// Allocations are matched by OriginID against this cylinder's ID and by OriginTable
        /// against the literal string Cylinder, and only active allocations are read.
        /// </summary>
        [XForeignKey("RefrigerantAllocation", "OriginID|OriginTable", "ID|#LITERAL_STRING#[Cylinder]", eXReadOption.Active)]
        public List<XRefrigerentAllocation> RefrigerentTransactions { get; private set; }

        /// <summary>
        /// True only when allocations span more than one refrigerant description; the summed
        /// amounts are not otherwise used, so a type whose allocations net to zero still counts.
        /// </summary>
        [GarroraReportOptions(true, true, "Mixed Gasses")]
        [XPropertyDependency("RefrigerentTransactions", new string[] { "RefrigerentTypeDescription", "Amount" })]
        public bool MixedGasses
        {
            get
            {
                // Amounts are grouped by description using the dictionary's default string
                // comparison, so names differing only in letter case count as separate gases.
                Dictionary<string, decimal> amounts = new Dictionary<string, decimal>();
                if (RefrigerentTransactions != null)
                {
                    foreach (XRefrigerentAllocation a in RefrigerentTransactions)
                    {
                        if (amounts.ContainsKey(a.RefrigerentTypeDescription))
                        {
                            amounts[a.RefrigerentTypeDescription] += a.Amount;
                        }
                        else
                        {
                            amounts.Add(a.RefrigerentTypeDescription, a.Amount);
                        }
                    }
                    // Example: allocations of 10 kg "A" and 5 kg "B" give two keys and return
                    // true. Two allocations both described "A" give one key and return false. With
                    // no list loaded the result is false.
                    return amounts.Count > 1;
                }
                return false;
            }
        }

        [GarroraReportOptions(true, true, "Contents (kg)")]
        [XPropertyDependency("RefrigerentTransactions", new string[] { "Amount" })]
        public decimal TotalAllocationAmount
        {
            get
            {
                // Sums every loaded allocation amount, and any negative amounts reduce the total.
                // With no list loaded, or an empty one, the total is 0.
                decimal result = 0;
                if (RefrigerentTransactions != null)
                {
                    foreach (XRefrigerentAllocation a in RefrigerentTransactions)
                    {
                        result += a.Amount;
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// Not given report options, unlike FreeSpaceKG; it depends only on two other members of
        /// this same object.
        /// </summary>
        [XPropertyDependency("this", new string[] { "TotalAllocationAmount", "Capacity" })]
        public double ActualFreeSpacePercentage
        {
            get
            {
                // Returns 0 for an empty cylinder as well as for zero capacity, so empty and
                // unknown capacity read the same, not 100%.
                if ((Capacity > 0) && (TotalAllocationAmount > 0))
                {
                    // Example: capacity 50 kg holding 20 kg gives (50 - 20) / 50 * 100 = 60.
                    // Overfilled cylinders give a negative value.
                    return (double)(((double)Capacity - (double)TotalAllocationAmount) / (double)Capacity) * 100.0;
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Unlike the percentage, this has no special cases. A capacity of 50 kg holding 20 kg
        /// gives 30. An empty cylinder gives its full capacity, and zero capacity holding 5 kg
        /// gives -5.
        /// </summary>
        [GarroraReportOptions(true, false, "Free Space (kg)")]
        public decimal FreeSpaceKG { get { return Capacity - TotalAllocationAmount; } }

        #endregion

        /// <summary>
        /// Depends on the refrigerant type only, matching RefrigerentColour which it returns.
        /// </summary>
        [XPropertyDependency("RefrigerentType", new string[] { "Colour" })]
        public Color CylinderDrawColour
        {
            get
            {
                return RefrigerentColour;
            }
        }

        /// <summary>
        /// Only a getter is declared, so the value is set through the backing field in
        /// LoadDataSpecific, not through a setter.
        /// </summary>
        [XField("CylinderType")]
        [GarroraReportOptions(true, false, "Type")]
        public TCylinder.eCylinderType CylinderType
        {
            get
            {
                return _CylinderType;
            }
        }
        /// <summary>
        /// Stays at the enum's default value when the CylinderType column is not among the loaded
        /// fields.
        /// </summary>
        private TCylinder.eCylinderType _CylinderType;

        #endregion

        /// <summary>
        /// Each field item is matched by its column name and read from the reader at its ordinal.
        /// Names not handled by the switch are skipped, and XAssignValue receives the property's
        /// current value alongside the raw cell.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            foreach (FieldItem item in nonXBaseFieldItems)
            {
                switch (item.FieldName)
                {
                    case "Description": { Description = XAssignValue(Description, dr[item.Ordinal]); break; }

                    case "SerialNumber": { SerialNumber = XAssignValue(SerialNumber, dr[item.Ordinal]); break; }

                    case "CapacityKG": { Capacity = XAssignValue(Capacity, dr[item.Ordinal]); break; }

                    case "SupplyDate": { SupplyDate = XAssignValue(SupplyDate, dr[item.Ordinal]); break; }

                    case "Tare": { Tare = XAssignValue(Tare, dr[item.Ordinal]); break; }

                    case "InitialCharge": { InitialCharge = XAssignValue(InitialCharge, dr[item.Ordinal]); break; }

                    case "ConsignmentNoteID": { ConsignmentNoteID = XAssignValue(ConsignmentNoteID, dr[item.Ordinal]); break; }

                    case "RentalStartDate": { RentalStartDate = XAssignValue(RentalStartDate, dr[item.Ordinal]); break; }

                    case "RentalEndDate": { RentalEndDate = XAssignValue(RentalEndDate, dr[item.Ordinal]); break; }

                    case "RefrigerantID": { RefrigerantID = XAssignValue(RefrigerantID, dr[item.Ordinal]); break; }

                    // The stored integer is cast to the enum; unknown values are kept as the raw
                    // number, and the cast itself does not throw.
                    case "CylinderType":
                        // A local int is passed so XAssignValue reads the cell as an integer
                        // before the enum cast below.
                        int cylType = 0;
                        cylType = XAssignValue(cylType, dr[item.Ordinal]);
                        try
                        {
                            _CylinderType = (TCylinder.eCylinderType)cylType;
                        }
                        catch { }
                        break;
                }
            }
        }

        /// <summary>
        /// Searches on cylinders use CylinderSearch, with a new instance created on each call.
        /// </summary>
        public override TSearch GetSearchObject()
        {
            return new CylinderSearch();
        }


        /// <summary>
        /// Loads the related objects declared by the foreign keys above so the derived properties
        /// can read them.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each name passed here matches a property whose foreign-key attribute describes the
            // join, and every related read is passed true as its final argument. The derived
            // properties only return real values after these calls, and Refrigerant's one-time
            // cache relies on RefrigerentType already being set.
            this.ReadList<XCylinder, XRefrigerentAllocation>(path, stuff, "RefrigerentTransactions", true);
            this.ReadSingleton<XCylinder, XConsignmentNote>(path, stuff, "ConsignmentNote", true);
            this.ReadSingleton<XCylinder, XRefirgerentType>(path, stuff, "RefrigerentType", true);
            this.ReadSingleton<XCylinder, XAddress>(path, stuff, "LocationSite", true);
            this.ReadSingleton<XCylinder, XVehicle>(path, stuff, "LocationVehicle", true);
        }
    }
}
