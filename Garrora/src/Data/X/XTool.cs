/*
 * Maps one tool row to a read-only report object, including its purchase, warranty, service and
 * calibration dates and the reminder settings for each. LoadDataSpecific copies the tool's own
 * columns from a data reader, and BuildResultSpecific attaches whichever vehicle, contact or
 * address the tool's ForeignID and ForeignTable pair points at. The precached DatabaseType decides
 * how LocationText is built. LocationText then picks the first attached holder and keeps the
 * result in a per-instance cache.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Garrora.ReportClasses;
using Garrora.Search;


namespace Garrora.Data.X
{
    public class XTool : XBase
    {
        /// <summary>
        /// Backing store and flag for the once-only computation in LocationText. The flag is set
        /// only once, after the first read, and nothing in this class clears it.
        /// </summary>
        private string _LocationText;
        private bool LocationText_CACHED;

        protected override string GetDatabaseTableName
        {
            get
            {
                // Resolves the table from the metadata registered for TTool, so both types share
                // one table.
                return TConst.ObjectMetadata[typeof(TTool)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TToolSearch();
        }

        public override IList RunReport(TReportTemplate report, string cacheGuid, Core.eMinorFlavour minorFlavour, int customerID, int userID, int contactID, IEnumerable<int> siteGroupings)
        {
            // Closes the generic base RunReport over XTool and passes every argument through
            // unchanged.
            return RunReport<XTool>(report, cacheGuid, minorFlavour, customerID, userID, contactID, siteGroupings);
        }

        /// <summary>
        /// The ID field spec names the tool's own table, like the other records here.
        /// </summary>
        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|Tool|ID";
            }
        }

        #region Specific Properties

        [GarroraReportOptions(true, false, "BIN Ref")]
        [XField("BINRef")]
        public string BINRef
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Description")]
        [XField("Description")]
        public string Description
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Make")]
        [XField("Make")]
        public string Make
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Model")]
        [XField("Model")]
        public string Model
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Serial No")]
        [XField("SerialNo")]
        public string SerialNo
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Asset Ref")]
        [XField("AssetRef")]
        public string AssetRef
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Not In Use")]
        [XField("NotInUse")]
        public bool NotInUse
        {
            get;
            private set;
        }

        /// <summary>
        /// The dates from here down to ReturnDate, together with NextService and CalibrationDate,
        /// are nullable. A tool can lack any of them, unlike the bool and int reminder settings,
        /// which only ever hold a value.
        /// </summary>
        [GarroraReportOptions(true, false, "Purchase Date")]
        [XField("PurchaseDate")]
        public DateTime? PurchaseDate
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Warranty Date")]
        [XField("WarrantyDate")]
        public DateTime? WarrantyDate
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Issue Date")]
        [XField("IssueDate")]
        public DateTime? IssueDate
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Return Date")]
        [XField("ReturnDate")]
        public DateTime? ReturnDate
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Next Service")]
        [XField("NextService")]
        public DateTime? NextService
        {
            get;
            private set;
        }

        /// <summary>
        /// The column is spelled CallibrationDate while the property is CalibrationDate. The XField
        /// name and the case label in LoadDataSpecific must keep the column's spelling, or the
        /// value will not load.
        /// </summary>
        [GarroraReportOptions(true, false, "Calibration Date")]
        [XField("CallibrationDate")]
        public DateTime? CalibrationDate
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Recurring Calibration")]
        [XField("RecurringCalibration")]
        public bool RecurringCalibration
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Warranty Reminders ON")]
        [XField("EnableWarrantyReminders")]
        public bool EnableWarrantyReminders
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Calibration Reminders ON")]
        [XField("EnableCalibrationReminders")]
        public bool EnableCalibrationReminders
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Next Service Reminders ON")]
        [XField("EnableNextServiceReminders")]
        public bool EnableNextServiceReminders
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Remind All Users")]
        [XField("RemindAllUsers")]
        public bool RemindAllUsers
        {
            get;
            private set;
        }

        /// <summary>
        /// The three reminder groups follow one pattern: an Enable flag, a day count, a time and a
        /// start. Each day count is a plain int, so a tool whose column was not loaded reads 0.
        /// </summary>
        [GarroraReportOptions(true, false, "Warranty Reminder Days")]
        [XField("WarrantyReminderDays")]
        public int WarrantyReminderDays
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Warranty Reminder Time")]
        [XField("WarrantyReminderTime")]
        public DateTime? WarrantyReminderTime
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Warranty Reminder Start")]
        [XField("WarrantyReminderStart")]
        public DateTime? WarrantyReminderStart
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Calibration Reminder Days")]
        [XField("CalibrationReminderDays")]
        public int CalibrationReminderDays
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Calibration Reminder Time")]
        [XField("CalibrationReminderTime")]
        public DateTime? CalibrationReminderTime
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Calibration Reminder Start")]
        [XField("CalibrationReminderStart")]
        public DateTime? CalibrationReminderStart
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Next Service Reminder Days")]
        [XField("NextServiceReminderDays")]
        public int NextServiceReminderDays
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Next Service Reminder Time")]
        [XField("NextServiceReminderTime")]
        public DateTime? NextServiceReminderTime
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Next Service Reminder Start")]
        [XField("NextServiceReminderStart")]
        public DateTime? NextServiceReminderStart
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, false, "Supplier")]
        [XField("Supplier")]
        public string Supplier
        {
            get;
            private set;
        }

        /// <summary>
        /// Set through the internal setter from the precached database type, not from a column, so
        /// LoadDataSpecific never touches it.
        /// </summary>
        [XSpecialPrecachedObject(eXPrecachedSpecialType.DatabaseType)]
        public Core.eDatabaseType DatabaseType
        {
            get;
            internal set;
        }
        #endregion
        #region Calculated Properties

        /// <summary>
        /// Location is built only for the Garrora database type. For any other type the text names
        /// the unsupported type instead of a place.
        /// </summary>
        [XPropertyDependency("this", "DatabaseType")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "Vehicle", "VehicleDescription")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "Contact", "FullName")]
        [XPropertyDependency(Core.eDatabaseType.SQLServer, "Address", "DescriptionAndAddressOneLine")]
        [GarroraReportOptions(true, false, "Location")]
        public string LocationText
        {
            get
            {
                // The value is computed on the first read and then frozen for this instance. It
                // must not be read before BuildResultSpecific has attached Vehicle, Contact and
                // Address, or an empty result is cached for good.
                if (!LocationText_CACHED)
                {
                    // The dependency attributes request the Vehicle, Contact and Address joins
                    // only for SQLServer, so those objects are consulted only in this branch.
                    if (DatabaseType == Core.eDatabaseType.SQLServer)
                    {
                        // Starts empty so a tool with no attached holder yields "" rather than
                        // null.
                        _LocationText = "";
                        // The priority is vehicle, then contact, then address. Because each join
                        // also matches ForeignTable against its own table label, normally at most
                        // one is attached. The order decides only if several are.
                        if (Vehicle != null)
                        {
                            _LocationText = Vehicle.VehicleDescription;
                        }
                        else if (Contact != null)
                        {
                            _LocationText = Contact.FullName;
                        }
                        else if (Address != null)
                        {
                            _LocationText = Address.DescriptionAndAddressOneLine;
                        }
                    }
                    else
                    {
                        // For any other DatabaseType, the text is the message followed by the enum
                        // member name. The three joins are not read in this branch.
                        _LocationText = "Not supported : DB type " + DatabaseType.ToString();
                    }
                    // Set after either branch, so the fallback message is cached as well.
                    LocationText_CACHED = true;
                }
                return _LocationText;
            }
        }
        #endregion
        #region System Properties

        /// <summary>
        /// Polymorphic join. The extra select text supplies WhatIAm as the literal '[Vehicle]', and
        /// the key pairs ID and WhatIAm with the tool's ForeignID and ForeignTable. A vehicle is
        /// attached only when ForeignTable carries that label, and archived vehicles are included.
        /// </summary>
        [XForeignKey("Vehicle", "ID|WhatIAm", "ForeignID|ForeignTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Vehicle]' AS [WhatIAm]")]
        public XVehicle Vehicle
        {
            get;
            private set;
        }

        /// <summary>
        /// Same pattern as Vehicle, with WhatIAm set to the literal '[Contact]', so only a tool
        /// whose ForeignTable names a contact gets one.
        /// </summary>
        [XForeignKey("Contact", "ID|WhatIAm", "ForeignID|ForeignTable", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Contact]' AS [WhatIAm]")]
        public XContact Contact
        {
            get;
            private set;
        }

        /// <summary>
        /// Addresses match on Grouping rather than ID. The third key pair ties CurrentVersion to
        /// the literal true, so only the current version of the address grouping is attached.
        /// </summary>
        [XForeignKey("Address", "Grouping|WhatIAm|CurrentVersion", "ForeignID|ForeignTable|#LITERAL_BOOL#{true}", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, ", '[Address]' AS [WhatIAm]")]
        public XAddress Address
        {
            get;
            private set;
        }
        #endregion
        #region Generated Code

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Each name must match one of the three XForeignKey-attributed properties.
            ReadSingleton<XTool, XVehicle>(path, stuff, "Vehicle", true);
            ReadSingleton<XTool, XContact>(path, stuff, "Contact", true);
            ReadSingleton<XTool, XAddress>(path, stuff, "Address", true);
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Matches each leftover field on its XField name and assigns the corresponding
            // property. The order of the cases has no effect. Field names without a case, such as
            // any column not listed, are skipped and leave their properties unchanged.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "Description": Description = XAssignValue(Description, dr[fi.Ordinal]); break;
                    case "Make": Make = XAssignValue(Make, dr[fi.Ordinal]); break;
                    case "Model": Model = XAssignValue(Model, dr[fi.Ordinal]); break;
                    case "SerialNo": SerialNo = XAssignValue(SerialNo, dr[fi.Ordinal]); break;
                    case "AssetRef": AssetRef = XAssignValue(AssetRef, dr[fi.Ordinal]); break;
                    case "NotInUse": NotInUse = XAssignValue(NotInUse, dr[fi.Ordinal]); break;
                    case "PurchaseDate": PurchaseDate = XAssignValue(PurchaseDate, dr[fi.Ordinal]); break;
                    case "ReturnDate": ReturnDate = XAssignValue(ReturnDate, dr[fi.Ordinal]); break;
                    case "WarrantyDate": WarrantyDate = XAssignValue(WarrantyDate, dr[fi.Ordinal]); break;
                    case "IssueDate": IssueDate = XAssignValue(IssueDate, dr[fi.Ordinal]); break;
                    case "NextService": NextService = XAssignValue(NextService, dr[fi.Ordinal]); break;
                    case "CallibrationDate": CalibrationDate = XAssignValue(CalibrationDate, dr[fi.Ordinal]); break;
                    case "RecurringCalibration": RecurringCalibration = XAssignValue(RecurringCalibration, dr[fi.Ordinal]); break;
                    case "EnableCalibrationReminders": EnableCalibrationReminders = XAssignValue(EnableCalibrationReminders, dr[fi.Ordinal]); break;
                    case "EnableNextServiceReminders": EnableNextServiceReminders = XAssignValue(EnableNextServiceReminders, dr[fi.Ordinal]); break;
                    case "EnableWarrantyReminders": EnableWarrantyReminders = XAssignValue(EnableWarrantyReminders, dr[fi.Ordinal]); break;
                    case "RemindAllUsers": RemindAllUsers = XAssignValue(RemindAllUsers, dr[fi.Ordinal]); break;
                    case "WarrantyReminderDays": WarrantyReminderDays = XAssignValue(WarrantyReminderDays, dr[fi.Ordinal]); break;
                    case "WarrantyReminderTime": WarrantyReminderTime = XAssignValue(WarrantyReminderTime, dr[fi.Ordinal]); break;
                    case "WarrantyReminderStart": WarrantyReminderStart = XAssignValue(WarrantyReminderStart, dr[fi.Ordinal]); break;
                    case "CalibrationReminderDays": CalibrationReminderDays = XAssignValue(CalibrationReminderDays, dr[fi.Ordinal]); break;
                    case "CalibrationReminderTime": CalibrationReminderTime = XAssignValue(CalibrationReminderTime, dr[fi.Ordinal]); break;
                    case "CalibrationReminderStart": CalibrationReminderStart = XAssignValue(CalibrationReminderStart, dr[fi.Ordinal]); break;
                    case "NextServiceReminderDays": NextServiceReminderDays = XAssignValue(NextServiceReminderDays, dr[fi.Ordinal]); break;
                    case "NextServiceReminderTime": NextServiceReminderTime = XAssignValue(NextServiceReminderTime, dr[fi.Ordinal]); break;
                    case "NextServiceReminderStart": NextServiceReminderStart = XAssignValue(NextServiceReminderStart, dr[fi.Ordinal]); break;
                    case "Supplier": Supplier = XAssignValue(Supplier, dr[fi.Ordinal]); break;
                    case "BINRef": BINRef = XAssignValue(BINRef, dr[fi.Ordinal]); break;
                    default: break;
                }
            }
        }
        #endregion
    }
}
