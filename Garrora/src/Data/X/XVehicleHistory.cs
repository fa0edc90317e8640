/*
 * Maps one vehicle history row to a read-only report object holding the date of the change. It
 * exposes the description of the vehicle it concerns and the name of the contact involved.
 * LoadDataSpecific reads the date column, and BuildResultSpecific attaches the joined contact and
 * vehicle. The name and description properties read those attached objects on each access.
 */
using System;
using System.Collections.Generic;
using Garrora.Search;


namespace Garrora.Data.X
{
    public class XVehicleHistory : XBase
    {
        protected override string GetDatabaseTableName
        {
            get
            {
                // Uses the table registered for TVehicleHistory in the shared metadata.
                return TConst.ObjectMetadata[typeof(TVehicleHistory)].DatabaseTable;
            }
        }

        public override TSearch GetSearchObject()
        {
            return new TVehicleHistorySearch();
        }

        public override string GetSearchIDFieldName
        {
            get
            {
                return "ID|(int)|VehicleHistory|ID";
            }
        }

        #region Specific Properties

        [GarroraReportOptions(true, false, "Date of Change")]
        [XField("DateOfChange")]
        public DateTime? DateOfChange
        {
            get;
            private set;
        }

        /// <summary>
        /// Empty string when the LEFT join found no contact, instead of dereferencing null.
        /// </summary>
        [GarroraReportOptions(true, false, "Contact Name")]
        [XPropertyDependency("Contact", "FullName")]
        public string ContactName
        {
            get
            {
                if (Contact != null)
                {
                    return Contact.FullName;
                }
                return "";
            }
        }

        /// <summary>
        /// Falls back to an empty string in the same way when no vehicle was joined.
        /// </summary>
        [GarroraReportOptions(true, false, "Vehicle")]
        [XPropertyDependency("Vehicle", "VehicleDescription")]
        public string VehicleFullDescription
        {
            get
            {
                if (Vehicle != null)
                {
                    return Vehicle.VehicleDescription;
                }
                return "";
            }
        }
        #endregion
        #region System Properties

        /// <summary>
        /// Both joins include archived rows, so history still names contacts and vehicles that have
        /// since been archived.
        /// </summary>
        [XForeignKey("Contact", "ID", "ContactID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact Contact
        {
            get;
            private set;
        }

        [XForeignKey("Vehicle", "ID", "VehicleID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XVehicle Vehicle
        {
            get;
            private set;
        }
        #endregion
        #region Generated Code

        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            ReadSingleton<XVehicleHistory, XContact>(path, stuff, "Contact", true);
            ReadSingleton<XVehicleHistory, XVehicle>(path, stuff, "Vehicle", true);
        }

        protected override void LoadDataSpecific(System.Data.Common.DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // DateOfChange is the only column handled here. Every other field name is ignored.
            foreach (FieldItem fi in nonXBaseFieldItems)
            {
                switch (fi.FieldName)
                {
                    case "DateOfChange": DateOfChange = XAssignValue(DateOfChange, dr[fi.Ordinal]); break;
                    default: break;
                }
            }
        }
        #endregion
    }
}
