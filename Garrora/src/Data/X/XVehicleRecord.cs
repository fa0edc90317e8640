/*
 * Maps one vehicle record row, such as a mileage reading or a dated action, to a read-only report
 * object. LoadDataSpecific reads the record's columns, and BuildResultSpecific attaches the joined
 * vehicle and the active notes list used for preloading. The action type classification and the
 * Notes list are taken from precached data keyed by ActionTypeClassificationID and ID.
 * Notes_PlainText turns the notes into text once per instance and caches it.
 */
using System;
using System.Collections.Generic;
using Garrora.Search;


namespace Garrora.Data.X
{
    public class XVehicleRecord : XBase, IXPreloadNotes
    {
        /// <summary>
        /// State for Notes_PlainText: the flag passed by ref to BuildNote, the notes list behind
        /// Notes, and the cached text with its computed flag.
        /// </summary>
        private bool Notes_Sorted;
        private List<XNote> _Notes;
        private string _Notes_PlainText;
        private bool Notes_PlainText_CACHED;

        protected override string GetDatabaseTableName
        {
            get
            {
                return TConst.ObjectMetadata[typeof(TVehicleRecord)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TVehicleRecordSearch();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|VehicleRecord|ID";
            }
        }

        #region Specific Properties

        [GarroraReportOptions(true, true, "Record Date")]
        [XField("RecordDate")]
        public DateTime? RecordDate
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Mileage")]
        [XField("Mileage")]
        public int Mileage
        {
            get;
            private set;
        }
        #endregion
        #region System Properties

        [XForeignKey("Vehicle", "ID", "VehicleID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XVehicle Vehicle
        {
            get;
            private set;
        }

        /// <summary>
        /// These vehicle properties each return string.Empty when no vehicle was joined. Otherwise
        /// they return the vehicle's own value, which may itself be null.
        /// </summary>
        [GarroraReportOptions(true, true, "Make")]
        [XPropertyDependency("Vehicle", "Make")]
        public string VehicleMake
        {
            get
            {
                if (Vehicle != null)
                {
                    return Vehicle.Make;
                }
                return string.Empty;
            }
        }

        [GarroraReportOptions(true, true, "Model")]
        [XPropertyDependency("Vehicle", "Model")]
        public string VehicleModel
        {
            get
            {
                if (Vehicle != null)
                {
                    return Vehicle.Model;
                }
                return string.Empty;
            }
        }

        [GarroraReportOptions(true, true, "Registration")]
        [XPropertyDependency("Vehicle", "Registration")]
        public string VehicleRegistration
        {
            get
            {
                if (Vehicle != null)
                {
                    return Vehicle.Registration;
                }
                return string.Empty;
            }
        }

        [GarroraReportOptions(true, false, "Done")]
        [XField("Done")]
        public bool Done
        {
            get;
            private set;
        }

        [GarroraReportOptions(true, true, "Action Date")]
        [XField("ActionDate")]
        public DateTime? ActionDate
        {
            get;
            private set;
        }

        [XField("ActionTypeClassificationID")]
        public int ActionTypeClassificationID
        {
            get;
            private set;
        }

        /// <summary>
        /// Filled from the precached classifications, matched on ActionTypeClassificationID, not
        /// from a column or a join.
        /// </summary>
        [XPrecachedObjectProperty("ActionTypeClassificationID", "")]
        public XClassification ActionTypeClassification
        {
            get;
            private set;
        }

        /// <summary>
        /// Empty string when no classification matched the ID.
        /// </summary>
        [GarroraReportOptions(true, false, "Action Type")]
        [XPropertyDependency("this", "ActionTypeClassificationID", "ActionTypeClassification")]
        public string ActionTypeDescription
        {
            get
            {
                if (ActionTypeClassification != null)
                {
                    return ActionTypeClassification.Description;
                }
                return "";
            }
        }

        /// <summary>
        /// Filled from the precached notes whose key matches this record's ID under the
        /// [VehicleRecord] label. It is not filled from the Notes_FORPRELOAD join.
        /// </summary>
        [XPrecachedListProperty("ID", "[VehicleRecord]")]
        public List<XNote> Notes
        {
            get
            {
                return _Notes;
            }
            private set
            {
                _Notes = value;
            }
        }

        /// <summary>
        /// Joins notes whose ForeignID is this record's ID and whose ForeignTable is the literal
        /// [VehicleRecord]. Only active notes are read, and the LEFT join keeps records without
        /// notes.
        /// </summary>
        [XForeignKey("Note", "ForeignID|ForeignTable", "ID|#LITERAL_STRING#[VehicleRecord]", eXReadOption.Active, eXJoinType.LEFT, "")]
        public List<XNote> Notes_FORPRELOAD
        {
            get;
            private set;
        }

        /// <summary>
        /// Always false. Its dependency attribute lists the note columns needed by the preload
        /// join, so requesting it brings those columns into the query.
        /// </summary>
        [XPropertyDependency("Notes_FORPRELOAD", "ForeignID", "Notes_PlainText", "PropertyName", "DateAdded", "CreatedByUserName")]
        public bool Notes_FORPRELOAD_Thing
        {
            get
            {
                return false;
            }
        }

        [GarroraReportOptions(true, true, "Notes")]
        [XPropertyDependency("this", "Notes")]
        public string Notes_PlainText
        {
            get
            {
                // The text is built once, on the first read, and reused after that. Notes should
                // therefore be populated before this is read.
                if (!Notes_PlainText_CACHED)
                {
                    // Notes_Sorted goes by ref, so BuildNote can update the flag this instance
                    // keeps.
                    _Notes_PlainText = BuildNote(Notes, false, "", ref Notes_Sorted);
                    Notes_PlainText_CACHED = true;
                }
                return _Notes_PlainText;
            }
        }
        #endregion
        #region Generated Code

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XVehicleRecord, XVehicle>(path, stuff, "Vehicle", true);
            // Reads Notes_FORPRELOAD, not Notes. The name must match that XForeignKey property.
            ReadList<XVehicleRecord, XNote>(path, stuff, "Notes_FORPRELOAD", true);
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Handles the five record columns by their XField names. ActionTypeClassificationID
            // must be loaded here for the precached ActionTypeClassification to have a key.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "RecordDate": RecordDate = XAssignValue(RecordDate, dr[fi.Ordinal]); break;
                    case "Mileage": Mileage = XAssignValue(Mileage, dr[fi.Ordinal]); break;
                    case "Done": Done = XAssignValue(Done, dr[fi.Ordinal]); break;
                    case "ActionDate": ActionDate = XAssignValue(ActionDate, dr[fi.Ordinal]); break;
                    case "ActionTypeClassificationID": ActionTypeClassificationID = XAssignValue(ActionTypeClassificationID, dr[fi.Ordinal]); break;
                    default: break;
                }
            }
        }
        #endregion
    }
}
