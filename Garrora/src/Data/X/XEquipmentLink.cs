/*
 * Maps a row of the equipment-link table onto an object: a link from one piece of equipment to a
 * record named by ForeignTable and ForeignID. LoadDataSpecific copies the three plain columns from
 * the reader. BuildResultSpecific fills the joined Equipment and Job objects. The read-only
 * properties then expose fields of those two objects. When a join finds no row, they return empty
 * values instead of failing.
 */
#pragma warning disable CS1591, CS0419
using System;
using System.Collections.Generic;
using System.Data.Common;
#nullable enable annotations
namespace Garrora.Data.X
{
    public class XEquipmentLink : XBase
    {
        /// <summary>
        /// The table name is looked up in the metadata entry for TEquipmentLink, not for this
        /// class, so both types read and write the same table.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(Garrora.Data.TEquipmentLink)].DatabaseTable; } }
        [XField("ForeignID")]
        public int ForeignID { get; private set; }
        [XField("ForeignTable")]
        public string? ForeignTable { get; private set; }
        [XField("EquipmentID")]
        public int EquipmentID { get; private set; }
        /// <summary>
        /// A left join on EquipmentID, so a link whose equipment is not found under the Active read
        /// option still loads, with Equipment left null.
        /// </summary>
        [XForeignKey("Equipment", "ID", "EquipmentID", eXReadOption.Active, eXJoinType.LEFT)]
        public XEquipment? Equipment { get; private set; }
        /// <summary>
        /// Each Equipment-derived property names its source column through XPropertyDependency.
        /// Each one checks for null first: InstallDate gives null, and the string properties below
        /// give "" when Equipment is absent.
        /// </summary>
        [XPropertyDependency("Equipment", "InstallDate")]
        public DateTime? InstallDate
        {
            get
            {
                if (Equipment != null)
                {
                    return Equipment.InstallDate;
                }
                return null;
            }
        }
        [XPropertyDependency("Equipment", "RefNo")]
        public string EquipmentReference
        {
            get
            {
                if (Equipment != null)
                {
                    // The ! only silences the nullable warning. If Equipment is loaded but its
                    // RefNo is null, null is returned rather than "", and the same holds for the
                    // Make, Model, Serial, Description and PlantLocation properties.
                    return Equipment.RefNo!;
                }
                return "";
            }
        }
        [XPropertyDependency("Equipment", "Make")]
        public string EquipmentMake
        {
            get
            {
                if (Equipment != null)
                {
                    return Equipment.Make!;
                }
                return "";
            }
        }
        [XPropertyDependency("Equipment", "Model")]
        public string EquipmentModel
        {
            get
            {
                if (Equipment != null)
                {
                    return Equipment.Model!;
                }
                return "";
            }
        }
        [XPropertyDependency("Equipment", "Serial")]
        public string EquipmentSerial
        {
            get
            {
                if (Equipment != null)
                {
                    return Equipment.Serial!;
                }
                return "";
            }
        }
        [XPropertyDependency("Equipment", "Description")]
        public string EquipmentDescription
        {
            get
            {
                if (Equipment != null)
                {
                    return Equipment.Description!;
                }
                return "";
            }
        }
        [XPropertyDependency("Equipment", "PlantLocation")]
        public string EquipmentPlantLocation
        {
            get
            {
                if (Equipment != null)
                {
                    return Equipment.PlantLocation!;
                }
                return "";
            }
        }
        /// <summary>
        /// Job is joined on ForeignID, not on EquipmentID, and reads both active and archived jobs.
        /// Because the join is left, Job stays null when ForeignID matches no job row.
        /// </summary>
        [XForeignKey("Job", "ID", "ForeignID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT)]
        public XJob? Job { get; private set; }
        [XPropertyDependency("Job", "JobNumber")]
        public int JobNumber
        {
            get
            {
                // With no Job, JobNumber reports 0. The two cost properties below likewise report
                // 0m, so a missing job reads the same as a zero-valued one.
                if (this.Job == null)
                {
                    return 0;
                }
                return this.Job.JobNumber;
            }
        }
        [XPropertyDependency("Job", "TotalStoredCostNativeCurrency")]
        public decimal JobCostNativeCurrency
        {
            get
            {
                if (this.Job == null)
                {
                    return 0m;
                }
                return this.Job.TotalStoredCostNativeCurrency;
            }
        }
        [XPropertyDependency("Job", "TotalStoredNativeCurrency")]
        public decimal JobTotalNativeCurrency
        {
            get
            {
                if (this.Job == null)
                {
                    return 0m;
                }
                return this.Job.TotalStoredNativeCurrency;
            }
        }
        /// <summary>
        /// Fills the Equipment and Job singletons from the result at path. The string passed to
        /// each call is the name of the matching XForeignKey property.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            this.ReadSingleton<XEquipmentLink, XEquipment>(path, stuff, "Equipment");
            this.ReadSingleton<XEquipmentLink, XJob>(path, stuff, "Job");
        }
        /// <summary>
        /// Each non-base field is matched by column name and read from its ordinal. Names not
        /// listed in the switch are ignored. The property's current value is passed to XAssignValue
        /// alongside the raw reader value.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<Garrora.Data.X.XBase.FieldItem> nonXBaseFieldItems)
        {
            foreach (Garrora.Data.X.XBase.FieldItem fieldItem in nonXBaseFieldItems)
            {
                switch (fieldItem.FieldName)
                {
                    case "ForeignID":
                        ForeignID = Garrora.Data.X.XBase.XAssignValue(this.ForeignID, dr[fieldItem.Ordinal]);
                        break;
                    case "ForeignTable":
                        ForeignTable = Garrora.Data.X.XBase.XAssignValue(this.ForeignTable, dr[fieldItem.Ordinal])!;
                        break;
                    case "EquipmentID":
                        EquipmentID = Garrora.Data.X.XBase.XAssignValue(this.EquipmentID, dr[fieldItem.Ordinal]);
                        break;
                }
            }
        }
    }
}
