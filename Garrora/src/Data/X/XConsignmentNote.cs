/*
 * Maps a row of the consignment note table onto an object, with its scalar columns, its linked
 * contact, companies and addresses, and its cylinders filled in by the XBase loading pipeline.
 * LoadDataSpecific copies the two own columns from the reader. BuildResultSpecific asks the base
 * class to read each child object or list by property name, so those string names must stay in
 * step with the XForeignKey properties. The name properties read those children and return an
 * empty string when a child is absent. A separate internal container gathers the notes found for
 * one foreign row without repeats.
 */
using Garrora.Search;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Text;

namespace Garrora.Data.X
{
    /// <summary>
    /// Collects the notes that belong to one foreign row, identified by table name and ID, keeping
    /// each note ID once, in the order first added.
    /// </summary>
    internal class NotesListPreloadContainer
    {
        /// <summary>
        /// Fixed at construction from the table name followed by the ID as text, so table "Job"
        /// with ID 12 hashes the string "Job12". ForeignID and ForeignTable are set only in the
        /// constructor here, so the value stays in step with them.
        /// </summary>
        private int hash;

        public int ForeignID { get; private set; }

        public string ForeignTable { get; private set; }

        public List<XNote> Notes { get; private set; }

        /// <summary>
        /// Note IDs already placed in Notes, so that a note read more than once is stored only
        /// once.
        /// </summary>
        private HashSet<int> _NoteHashes { get; set; }

        public NotesListPreloadContainer(int foreignID, string foreignTable)
        {
            _NoteHashes = new HashSet<int>();
            ForeignID = foreignID;
            ForeignTable = foreignTable;
            Notes = new List<XNote>();
            hash = (foreignTable + foreignID.ToString()).GetHashCode();
        }

        public override int GetHashCode()
        {
            return hash;
        }

        /// <summary>
        /// A note whose ID was added before is ignored, so the first instance with that ID is the
        /// one kept in Notes.
        /// </summary>
        public void AddToCache(XNote n)
        {
            if (!_NoteHashes.Contains(n.ID))
            {
                _NoteHashes.Add(n.ID);
                Notes.Add(n);
            }
        }
    }

    /// <summary>
    /// X database class for the ConsignmentNote type.
    /// </summary>
    public class XConsignmentNote : XBase
    {
        /// <summary>
        /// The table name comes from the metadata registered for TConsignmentNote, not for this
        /// class.
        /// </summary>
        protected override string GetDatabaseTableName { get { return TConst.ObjectMetadata[typeof(TConsignmentNote)].DatabaseTable; } }

        public override TSearch GetSearchObject() { return new ConsignementSearch(); }

        #region DBFields

        [GarroraReportOptions(true, true, "Consignment Code")]
        [XField("ConsignmentCode")]
        public string ConsignmentCode { get; private set; }

        [GarroraReportOptions(true, true, "Premises Code")]
        [XField("PremisesCode")]
        public string PremisesCode { get; private set; }

        #endregion

        #region Child Objects

        /// <summary>
        /// Engineer
        /// </summary>
        [XForeignKey("Contact", "ID", "EngineerID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XContact Engineer { get; private set; }

        /// <summary>
        /// Removed From GarroRa.Data.X.XCompany
        /// </summary>
        [XForeignKey("Company", "ID", "RemovedFromCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany RemovedFromCompany { get; private set; }

        /// <summary>
        /// Taken To Company
        /// </summary>
        [XForeignKey("Company", "ID", "TakenToCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany TakenToCompany { get; private set; }

        /// <summary>
        /// Waste Producer Company
        /// </summary>
        [XForeignKey("Company", "ID", "WasteProducerCompanyID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XCompany WasteProducerCompany { get; private set; }

        /// <summary>
        /// Removed From Location
        /// </summary>
        [XForeignKey("Address", "ID", "RemovedFromLocationID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress RemovedFromLocation { get; private set; }

        /// <summary>
        /// Taken To Location
        /// </summary>
        [XForeignKey("Address", "ID", "TakenToLocationID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress TakenToLocation { get; private set; }

        /// <summary>
        /// Waste Producer Location
        /// </summary>
        [XForeignKey("Address", "ID", "WasteProducerLocationID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public XAddress WasteProducerLocation { get; private set; }

        #endregion

        #region Convenience Functions     
        
        /// <summary>
        /// Engineer Name
        /// </summary>
        [GarroraReportOptions(true, true, "Engineer Name")]
        [XPropertyDependency("Engineer", nameof(XContact.FullName))]
        public string EngineerName { get { if (Engineer != null) { return Engineer.FullName; } return ""; } }

        /// <summary>
        /// Removed From Company Name
        /// </summary>
        [GarroraReportOptions(true, true, "Removed From (Company)")]
        [XPropertyDependency("RemovedFromCompany", nameof(XCompany.DisplayName))]
        public string RemovedFromCompanyName { get { if (RemovedFromCompany != null) { return RemovedFromCompany.DisplayName; } return ""; } }

        /// <summary>
        /// Taken To Company Name
        /// </summary>
        [GarroraReportOptions(true, true, "Taken To (Company)")]
        [XPropertyDependency("TakenToCompany", nameof(XCompany.DisplayName))]
        public string TakenToCompanyName { get { if (TakenToCompany != null) { return TakenToCompany.DisplayName; } return ""; } }

        /// <summary>
        /// Waste Producer Company Name
        /// </summary>
        [GarroraReportOptions(true, true, "Waste Producer (Company)")]
        [XPropertyDependency("WasteProducerCompany", nameof(XCompany.DisplayName))]
        public string WasteProducerCompanyName { get { if (WasteProducerCompany != null) { return WasteProducerCompany.DisplayName; } return ""; } }

        /// <summary>
        /// Cylinder Serial Numbers
        /// </summary>
        [GarroraReportOptions(true, false, "Cylinder Serial No/s")]
        [XPropertyDependency("Cylinders", nameof(XCylinder.SerialNumber))]
        public string CylinderSerialNumbers
        {
            // Joins the serial numbers of the linked cylinders in list order, skipping null or
            // empty ones. For serials A1, empty and B2 the result is A1, then MULTIPLE_SEPARATOR,
            // then B2. The separator is appended only when the builder already holds text, so
            // there is no leading or doubled separator. A null or empty Cylinders list gives an
            // empty string.
            get
            {
                StringBuilder result = new StringBuilder();
                if (Cylinders != null)
                {
                    foreach (XCylinder c in Cylinders)
                    {
                        if (!String.IsNullOrEmpty(c.SerialNumber))
                        {
                            if (result.Length > 0)
                            {
                                result.Append(MULTIPLE_SEPARATOR);
                            }
                            result.Append(c.SerialNumber);
                        }
                    }
                }
                return result.ToString();
            }
        }
        #endregion
        #region Multiple objects
        /// <summary>
        /// Cylinders
        /// </summary>
        [XForeignKey("Cylinder", "ConsignmentNoteID", "ID", eXReadOption.ActiveAndArchived, eXJoinType.LEFT, "")]
        public List<XCylinder> Cylinders { get; private set; }

        #endregion

        /// <summary>
        /// Each string passed here must equal the name of an XForeignKey property of the matching
        /// child type. The singletons are read first, then the Cylinders list.
        /// </summary>
        internal override void BuildResultSpecific(string path, XStuff stuff)
        {
            // Load Child Objects
            ReadSingleton<XConsignmentNote, XContact>(path, stuff, "Engineer", true);
            ReadSingleton<XConsignmentNote, XCompany>(path, stuff, "RemovedFromCompany", true);
            ReadSingleton<XConsignmentNote, XCompany>(path, stuff, "TakenToCompany", true);
            ReadSingleton<XConsignmentNote, XCompany>(path, stuff, "WasteProducerCompany", true);
            ReadSingleton<XConsignmentNote, XAddress>(path, stuff, "RemovedFromLocation", true);
            ReadSingleton<XConsignmentNote, XAddress>(path, stuff, "TakenToLocation", true);
            ReadSingleton<XConsignmentNote, XAddress>(path, stuff, "WasteProducerLocation", true);
            // Load multiple objects
            ReadList<XConsignmentNote, XCylinder>(path, stuff, "Cylinders", true);
        }

        /// <summary>
        /// Case labels must match the XField names; a field item whose name has no case is passed
        /// over without error.
        /// </summary>
        protected override void LoadDataSpecific(DbDataReader dr, List<FieldItem> nonXBaseFieldItems)
        {
            // Load database fields into the XBase instance fields
            foreach (FieldItem f in nonXBaseFieldItems)
            {
                switch (f.FieldName)
                {
                    case "ConsignmentCode":
                        ConsignmentCode = XAssignValue(ConsignmentCode, dr[f.Ordinal]);
                        break;
                    case "PremisesCode":
                        PremisesCode = XAssignValue(PremisesCode, dr[f.Ordinal]);
                        break;
                }
            }
        }

    }
}
